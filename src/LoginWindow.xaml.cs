/*
 * Hosts the login screen. The constructor builds the view, stretches the window to the work area
 * on screens narrower than 1280 pixels, binds a LoginViewModel and waits for Loaded to attach a
 * Win32 message hook. The hook is added on Loaded because the native window handle is not usable
 * before then, and OnClosed detaches it. The hook brings the window back into view when one
 * particular system message arrives, and the title-bar handlers minimize it, toggle maximize, or
 * confirm before shutting down the whole application.
 */
using System;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using Tortabex.Common;
using Tortabex.Service;
using Tortabex.ViewModels;

namespace Tortabex
{
    /// <summary>
    /// Logica di interazione per LoginWindow.xaml
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Set in Window_Loaded and cleared in OnClosed, so the window must have loaded before it
        /// closes.
        /// </summary>
        HwndSource _source;

        public LoginWindow()
        {
            Console.WriteLine(string.Format("InitializeComponent start"));
            InitializeComponent();
            Console.WriteLine(string.Format("InitializeComponent end"));
            double width = SystemParameters.PrimaryScreenWidth;
            // For example, a 1024-pixel-wide screen gets the full work area (the screen minus the
            // taskbar) as width and height, while 1280 or wider keeps the size from the XAML.
            if (width < 1280.0)
            {
                Console.WriteLine(string.Format("PrimaryScreenWidth < 1280 = {0}", SystemParameters.PrimaryScreenWidth));
                this.Width = SystemParameters.WorkArea.Width;
                this.Height = SystemParameters.WorkArea.Height;
            }
            this.DataContext = new LoginViewModel(); //设置datacontext跟管理model里的数据绑定
            this.Loaded += Window_Loaded;
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void btn_max_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Maximized)
            {
                this.WindowState = WindowState.Normal;
            }
            else
            {
                this.WindowState = WindowState.Maximized;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Cancel or dismissing the box leaves everything running; OK shuts down the whole
            // application, not just this window.
            MessageBoxResult result = MessageBox.Show(this, I18nStrings.MainQuitMessageTip, I18nStrings.MainQuitTip, MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK)
            {
                Common.Utils.LoggerDebug("In LoginWindow,Click Close, MessagreBox OK");
                Common.Utils.ApplicationShutDown();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The handle is read here rather than in the constructor, since it is zero until the
            // window's native source exists.
            WindowInteropHelper wih = new WindowInteropHelper(this);
            _source = HwndSource.FromHwnd(wih.Handle);
            _source.AddHook(new HwndSourceHook(LoginWindowProc));
        }

        public void CloseWindow()
        {
            Close();
        }

        protected override void OnClosed(EventArgs e)
        {
            // A new delegate for the same method and instance compares equal to the one that was
            // added, so this removes the hook that was installed.
            _source.RemoveHook(new HwndSourceHook(LoginWindowProc));
            _source = null;
        }

        private IntPtr LoginWindowProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case 0x0112:
                    // Only message 0x0112 with wParam 0x000C is acted on: the window is made
                    // visible, put back in the taskbar, activated and restored from minimized.
                    if (wParam.ToInt32() == 0x000C)
                    {
                        Common.Utils.LoggerDebug("recervie msg in LoginWindowProc");
                        Visibility = Visibility.Visible;
                        ShowInTaskbar = true;
                        this.Show();
                        this.Activate();
                        if (this.WindowState == WindowState.Minimized)
                        {
                            this.WindowState = WindowState.Normal;
                        }
                    }
                    break;
                default:
                    break;
            }

            // Returning zero without setting handled lets WPF keep processing every message,
            // including the one acted on above.
            return IntPtr.Zero;
        }
    }
}
