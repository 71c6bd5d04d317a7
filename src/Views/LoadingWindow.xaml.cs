/*
 * Shows a loading overlay in one of three ways: sized to a given parent window, centred on the
 * main tab window or on the screen, or covering the main tab window with a white background for
 * web content. Each show method sets text, ownership and placement before calling Show and
 * Activate. Any exception is caught and passed to Utils.UploadHandleError instead of being thrown
 * to the caller.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Tortabex.Common;

namespace Tortabex.Views
{
    /// <summary>
    /// Interaction logic for LoadingWindow.xaml
    /// </summary>
    public partial class LoadingWindow : Window
    {
        public LoadingWindow()
        {
            InitializeComponent();
        }

        public void ShowInParentWindow(Window window, string loadingText = "読込み中...")
        {
            try
            {
                // A null parent returns silently, before any text or style has been changed.
                if (window == null) return;
                // Only the default text clears the border background; any other text keeps the
                // background set in XAML.
                if (loadingText == "読込み中...")
                {
                    border.Background = new SolidColorBrush(Colors.Transparent);
                }
                loadingBlock.Text = loadingText;
                // Size follows the parent's rendered size.
                this.Height = window.ActualHeight;
                this.Width = window.ActualWidth;
                // A LoadingWindow is never made the owner, although its size is still copied.
                if (window.GetType() != typeof(LoadingWindow))
                {
                    Owner = window;
                }
                Show();
                Activate();
            }
            catch (Exception ex)
            {
                Utils.UploadHandleError("LoadingWindow", "ShowInParentWindow", ex);
            }
        }

        public void ShowLoading(string loadingText = "読込み中...")
        {
            try
            {
                if (loadingText == "読込み中...")
                {
                    border.Background = new SolidColorBrush(Colors.Transparent);
                }
                loadingBlock.Text = loadingText;
                // CenterOwner needs an owner, so it is used only when the main window is a
                // MainTabWindow; any other main window falls back to screen centring.
                if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(MainTabWindow))
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    Owner = Application.Current.MainWindow;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                Show();
                Activate();
            }
            catch (Exception ex)
            {
                Utils.UploadHandleError("LoadingWindow", "ShowLoading", ex);
            }
        }



        public void ShowLoadingInWeb()
        {
            try
            {
                if (Application.Current.MainWindow != null && Application.Current.MainWindow.GetType() == typeof(MainTabWindow))
                {
                    var mainTabWindow = Application.Current.MainWindow as MainTabWindow;
                    Console.WriteLine(String.Format("Loading GlobalValues.MarginLeft = {0}", GlobalValues.MarginLeft));
                    // A maximized window's Left and Top report its restored position, so the
                    // overlay is placed at 0,0 instead.
                    if (mainTabWindow.WindowState == WindowState.Maximized)
                    {
                        Console.WriteLine("mainTabWindow.WindowState == WindowState.Maximized");
                        Left = 0;
                        Top = 0;
                        Width = mainTabWindow.ActualWidth;
                        Height = mainTabWindow.ActualHeight;
                    }
                    else
                    {
                        Console.WriteLine("mainTabWindow.WindowState == WindowState.normal");
                        Left = mainTabWindow.Left;
                        Top = mainTabWindow.Top;
                        Width = mainTabWindow.ActualWidth;
                        Height = mainTabWindow.ActualHeight;
                    }
                    // Shifts the content by GlobalValues.MarginLeft and 60 from the top inside the
                    // covered area.
                    BgGrid.Margin = new Thickness(GlobalValues.MarginLeft, 60, 0, 0);
                    // Manual startup keeps WPF from moving the window away from the Left and Top
                    // set above.
                    WindowStartupLocation = WindowStartupLocation.Manual;
                    Owner = mainTabWindow;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                // Replaces the default look with a white background, no border and a white shadow.
                BgGrid.Background = new SolidColorBrush(Colors.White);
                border.BorderThickness = new Thickness(0);
                ShadowEffect.Color = Color.FromRgb(255, 255, 255);
                Show();
                Activate();
            }
            catch (Exception ex)
            {
                Utils.UploadHandleError("LoadingWindow", "ShowLoadingInWeb", ex);
            }
        }
        /// <summary>
        /// Only writes a log line when the window closes.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Console.WriteLine("Loadingwindow OnClosed");
        }
    }
}
