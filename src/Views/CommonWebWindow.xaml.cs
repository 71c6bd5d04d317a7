/*
 * Hosts a caller-supplied CommonWebView as the window content and keeps a reference to it, so
 * NavigeteToUrl can forward navigation and OnClosed can dispose the view. Until ShowContentView
 * has been called, navigation requests are ignored.
 */
using System.Windows;

namespace Tortabex.Views
{
    /// <summary>
    /// CommonWebWindow.xaml
    /// </summary>
    public partial class CommonWebWindow : Window
    {
        private CommonWebView mCommonWebView;

        public CommonWebWindow()
        {
            InitializeComponent();
        }
        public void ShowContentView(CommonWebView webView)
        {
            mCommonWebView = webView;
            ContentPage.Content = webView;
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);
            System.Console.WriteLine($"CommonWebWindow OnClosed() enter");

            if (null != mCommonWebView)
            {
                // The view is disposed first and then detached from the window content.
                mCommonWebView.Dispose();
            }
            ContentPage.Content = null;
        }

        public void NavigeteToUrl(string urlStr, RouterBack routerBack)
        {
            // With no view assigned yet, the request is dropped without error.
            if(mCommonWebView!=null)
            mCommonWebView.NavigateToUrl(urlStr, routerBack);
        }
    }
}
