/*
 * Hosts whatever UserControl the caller passes to ShowContentView. On close, it detaches that
 * control from the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Views
{
    /// <summary>
    /// SelectDirWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class SelectDirWindow : Window
    {
        public SelectDirWindow()
        {
            InitializeComponent();
        }

        public void ShowContentView(UserControl contentControl)
        {

            ContentPage.Content = contentControl;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Console.WriteLine("SelDirWindow OnClosed() enter");
            // Clearing Content releases the hosted control as this window's child, so that
            // instance can later be given another parent.
            ContentPage.Content = null;
        }
    }
}
