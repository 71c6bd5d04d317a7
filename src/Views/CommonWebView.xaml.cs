/*
 * Wraps a WebView2 control that shows one page, addressed as Config.kDomain plus a relative path,
 * with a native loading overlay and a retry panel. Construction checks for a WebView2 runtime and
 * runs a bundled installer if that check throws. InitWebview then creates an environment whose
 * user data lives in the folder from Utils.GetTortabexInProgramDataPath, and the
 * initialization-completed handler configures the browser, seeds localStorage and navigates.
 * Navigation results switch between the page and the refresh panel, and WebMessageReceived
 * dispatches JSON messages from the page. mUrlStr and mRouterBack are read by all of these steps
 * and replaced by NavigateToUrl.
 */
using Microsoft.Web.WebView2.Core;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.Service;

namespace Tortabex.Views
{
    /// <summary>
    /// Logica di interazione per CommonWebView.xaml
    /// </summary>
    public partial class CommonWebView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Passed to MainTabWindow.CloseWebDetailWindow when the page or the close button closes
        /// this view.
        /// </summary>
        private RouterBack mRouterBack;
        /// <summary>
        /// Path relative to Config.kDomain. It also prefixes log lines, and NavigateToUrl compares
        /// against it to avoid reloading the same path.
        /// </summary>
        private string mUrlStr = "";
        /// <summary>
        /// Created with the control and shown while pages load. It is hidden on failures or on the
        /// page's hiddenNativeLoading message, and closed in Dispose.
        /// </summary>
        LoadingWindow mLoadingWindow = new LoadingWindow();
        /// <summary>
        /// Only read when the refresh panel is shown, to decide whether DetailCloseBtn appears on
        /// it.
        /// </summary>
        Visibility mLeftVisibility = Visibility.Collapsed;
        public CommonWebView(string urlStr, Visibility leftVisibility = Visibility.Collapsed, RouterBack routerBack = RouterBack.Close)
        {
            InitializeComponent();
            mUrlStr = urlStr;
            mRouterBack = routerBack;
            mLeftVisibility = leftVisibility;
            Console.WriteLine(string.Format("计时开始 = {0}", Utils.GetTimeStamp()));

            // Called from the constructor, so if the installer runs, construction waits until it
            // exits.
            AvailableWebviewVersion();
        }

        private void Control_loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("Control_loaded, ShowLoadingInWeb");
            // Skips the overlay when the refresh panel is already up, so a failed page is not
            // covered by a spinner.
            if (this.RefreashBgPanel.Visibility != Visibility.Visible)
            {
                this.mLoadingWindow.ShowLoadingInWeb();
            }
        }
        

        public void NavigateToUrl(string urlStr, RouterBack routerBack = RouterBack.Close)
        {
            Console.WriteLine("NavigateToUrl urlStr = " + urlStr +" ");
            // Before the core is initialized the call does nothing, and the new path and
            // routerBack are not stored; an unchanged path also does nothing, so selecting the
            // same page again does not reload it.
            if (webView.CoreWebView2 != null)
            {
                if (mUrlStr != urlStr)
                {
                    mLoadingWindow.ShowLoadingInWeb();
                    mUrlStr = urlStr;
                    mRouterBack = routerBack;
                    // The domain and path are joined with no separator, so any slash between them
                    // must come from one of the two strings.
                    webView.CoreWebView2.Navigate(Config.kDomain + urlStr);
                }
            }
        }


        /// <summary>
        /// After this, webView is null, which makes later InitWebview and ShowHideRefreash calls
        /// return without doing anything.
        /// </summary>
        public void Dispose()
        {
            if (webView != null)
            {
                webView.Dispose();
                webView = null;
                Common.Utils.LoggerDebug(mUrlStr + " WebView dispose");
            }          
            mLoadingWindow.Close();
        }

        public void AvailableWebviewVersion()
        {
            Common.Utils.LoggerDebug(mUrlStr + " Start AvailableWebviewVersion");
            string wevviewVersion = string.Empty;
            try
            {
                // Only an exception leads to the installer branch; an empty result still goes on
                // to InitWebview.
                wevviewVersion = CoreWebView2Environment.GetAvailableBrowserVersionString(null); //获取webview版本号，如果返回空则未安装webview，需要安装
                Common.Utils.LoggerDebug(mUrlStr + " WebView2 AvailableBrowserVersion  = " + wevviewVersion);
                InitWebview();
            }
            catch (Exception e)
            {
                Common.Utils.LoggerDebug(mUrlStr + " AvailableWebviewVersion, e = " + e.ToString());
                // Resolved against the executable's folder, not the working directory.
                string setupExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lib/MicrosoftEdgeWebview2Setup.exe");
                if (File.Exists(setupExe))
                {
                    Common.Utils.LoggerDebug(mUrlStr + " MicrosoftEdgeWebview2Setup is exist, and install");
                    var proc = System.Diagnostics.Process.Start(setupExe);
                    // WaitForExit blocks the calling thread until the installer finishes, and then
                    // initialization is tried once more.
                    proc.WaitForExit();
                    Common.Utils.LoggerDebug(mUrlStr + " AvailableWebviewVersion, MicrosoftEdgeWebview2Setup  install OK and exit");

                    InitWebview();
                }
                else
                {
                    Common.Utils.LoggerDebug("AvailableWebviewVersion, setupExe is not exist");
                    // With no installer the overlay is hidden but the refresh panel is not raised,
                    // so the control shows neither page nor retry button.
                    mLoadingWindow.Hide();
                }
            }
        }

        /// <summary>
        /// This is async void, so callers do not wait for it, and its own catch turns any failure
        /// into the refresh panel. If the core already exists, as on a refresh after a successful
        /// initialization, it just reloads mUrlStr; otherwise it creates the environment and leaves
        /// the first navigation to WebView_CoreWebView2InitializationCompleted.
        /// </summary>
        private async void InitWebview()
        {
            try
            {
                if (webView != null)
                {
                    if (webView.CoreWebView2 == null)
                    {
                        Console.WriteLine("InitWebview, webView.CoreWebView2 == null");
                        string userDataStr = Utils.GetTortabexInProgramDataPath();
                        //开发环境下开启远程调试端口，便于使用Chrome DevTools检查页面
                        CoreWebView2EnvironmentOptions options = null;
                        // This is an exact string match; for every other domain, options stays
                        // null and the environment uses default browser arguments.
                        if (Config.kDomain == "https://dev.example")
                        {
                            options = new CoreWebView2EnvironmentOptions();
                            options.AdditionalBrowserArguments = "--remote-debugging-port=9515";
                        }
                        var env = await CoreWebView2Environment.CreateAsync(null, userDataStr, options);
                        await webView.EnsureCoreWebView2Async(env);
                        Common.Utils.LoggerDebug(mUrlStr + " webview init OK");
                    }
                    else
                    {
                        Console.WriteLine("InitWebview, webView.CoreWebView2 != null");
                        this.mLoadingWindow.ShowLoadingInWeb();
                        webView.CoreWebView2.Navigate(Config.kDomain + mUrlStr);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Every view reports under the same "HistoryPageWebview" tag, with the URL in the
                // message to tell them apart.
                Common.Utils.UploadHandleError("HistoryPageWebview", "InitWebview url =  " + mUrlStr, e);
                mLoadingWindow.Hide();
                ShowHideRefreash(true);
            }
        }


        /// <summary>
        /// On failure nothing is set up and the loading overlay stays up. On success every setting
        /// and startup script is applied before the first Navigate call, so they take effect from
        /// the first page.
        /// </summary>
        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            Common.Utils.LoggerDebug(mUrlStr + " webView_CoreWebView2InitializationCompleted  enter");
            Console.WriteLine(string.Format("InitializationCompleted {0}", Utils.GetTimeStamp()));
            if (e.IsSuccess)
            {
                if (webView.CoreWebView2 == null) return;
                Common.Utils.LoggerDebug(mUrlStr + "  webView_CoreWebView2InitializationCompleted");

                //设置虚拟域和Resources文件夹的映射关系
                string absoluteFolderPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\");
                // Pages can load files from the Resources folder under the host tortabex.resources.
                webView.CoreWebView2.SetVirtualHostNameToFolderMapping("tortabex.resources", absoluteFolderPath, CoreWebView2HostResourceAccessKind.Allow);
                //关闭右键菜单
                webView.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false;
                //关闭页面对不同分辨率的适配功能
                webView.CoreWebView2.Settings.IsZoomControlEnabled = false;
                //允许axios访问本地Cpp解决跨域
                webView.CoreWebView2.Settings.AreHostObjectsAllowed = true;
                //允许从h5发postMessage。
                webView.CoreWebView2.Settings.IsWebMessageEnabled = true;
                webView.CoreWebView2.WebMessageReceived += WebMessageReceived;
                webView.CoreWebView2.Settings.IsStatusBarEnabled = false;
                // Pages see " TORTABEX" at the end of the user agent string.
                string UserAgent = webView.CoreWebView2.Settings.UserAgent + " TORTABEX";
                webView.CoreWebView2.Settings.UserAgent = UserAgent;

                string tokenStr = GlobalValues.TokenStr;
                // Runs in each new document before the page's own scripts, storing
                // GlobalValues.TokenStr as it was when the core initialized.
                webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("localStorage.setItem('YIBSKSHDSYSSBSMAS_PC_DATACENTER','" + tokenStr + "' )");
                string theme = "common";
                webView.CoreWebView2.AddScriptToExecuteOnDocumentCreatedAsync("localStorage.setItem('theme','" + theme + "')");
                
                webView.CoreWebView2.Navigate(Config.kDomain + mUrlStr);
            }
        }


        private void Webview_navCompleted(object sender, CoreWebView2NavigationCompletedEventArgs e)
        {
            Console.WriteLine(string.Format("Webview_navCompleted e.WebErrorStatus = {0}", e.WebErrorStatus));

            // ConnectionAborted is only logged and leaves the view as it is. Other failures show
            // the refresh panel, and success hides it but leaves the loading overlay for the page
            // to dismiss with hiddenNativeLoading.
            if (e.IsSuccess == false)
            {
                if (e.WebErrorStatus == CoreWebView2WebErrorStatus.ConnectionAborted)
                {
                    Common.Utils.LoggerDebug(mUrlStr + ", load fail, CoreWebView2WebErrorStatus.ConnectionAborted");
                }
                else
                {
                    Common.Utils.LoggerDebug(mUrlStr + ", load fail");
                    ShowHideRefreash(true);
                }
                
            }
            else
            {
                Console.WriteLine(mUrlStr + "   webview_navCompleted isSuccess");
                ShowHideRefreash(false);
            }
        }

        /// <summary>
        /// TryGetWebMessageAsString throws when the page posts a non-string value. That error, a
        /// JSON parse failure, or a main window that is not a MainTabWindow (mainTab is null) all
        /// end in the catch, where they are reported. Unknown funcName values are ignored.
        /// </summary>
        private void WebMessageReceived(object sender, CoreWebView2WebMessageReceivedEventArgs args)
        {
            try
            {
                //webMessage = { "funcName":"getPrescriptionDetailsById","parameter":{"id":128,"a":{"aa":2,"bb":"str","cc":[1,2,3]}}}
                string webMessage = args.TryGetWebMessageAsString();
                if (string.IsNullOrEmpty(webMessage)) return;

                Console.WriteLine("webMessage = " + webMessage);
                var model = JsonConvert.DeserializeObject<JSCallNativeModel>(webMessage);
                // This case only logs the id.
                if (model.funcName == "getPrescriptionDetailsById")
                {
                    if (model.parameter != null && !string.IsNullOrEmpty(model.parameter.id))
                    {
                        Console.WriteLine("model.parameter.id = " + model.parameter.id);
                    }
                    
                }
                else if (model.funcName == "webLogInfo")
                {
                    if (model.parameter != null && !string.IsNullOrEmpty(model.parameter.message))
                    {
                        Utils.LoggerDebug("web:" + model.parameter.message);
                    }
                }
                else if (model.funcName == "openNewWindow")
                {
                    if (model.parameter != null && !string.IsNullOrEmpty(model.parameter.url))
                    {
                        MainTabWindow mainTab = System.Windows.Application.Current.MainWindow as MainTabWindow;
                        // Always opened with RouterBack.Close, whatever this view's mRouterBack
                        // is.
                        mainTab.ShowWebViewDetail(model.parameter.url, RouterBack.Close);
                    }
                    
                }
                else if (model.funcName == "colseCurrentWindow")
                {
                    MainTabWindow mainTab = System.Windows.Application.Current.MainWindow as MainTabWindow;
                    mainTab.CloseWebDetailWindow(mRouterBack);
                }
                else if (model.funcName == "hiddenNativeLoading")
                {
                    this.mLoadingWindow.Hide();
                }
                else if (model.funcName == "loadImgs")
                {
                    if (model.parameter != null && !string.IsNullOrEmpty(model.parameter.id)
                        && !string.IsNullOrEmpty(model.parameter.timestamp))
                    {
                        // Both id and timestamp must be non-empty; the reply echoes the id so the
                        // page can match it to its request.
                        var base64List = SecretService.UnzipAndBase64(model.parameter.id , model.parameter.timestamp);
                        Dictionary<string, object> retDic = new Dictionary<string, object>()
                        {
                            ["id"] = model.parameter.id ,
                            ["images"] = base64List
                        };
                        var jsonStr = JsonConvert.SerializeObject(retDic);
                        // Serializing twice turns jsonStr into a JavaScript string literal, so the
                        // page gets a string such as
                        // loadImgsCallback("{\"id\":\"7\",\"images\":[...]}") and has to parse it
                        // itself.
                        webView.CoreWebView2.ExecuteScriptAsync("loadImgsCallback(" + JsonConvert.SerializeObject(jsonStr) + ")");
                    }
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("HistoryPageWebview", "WebMessageReceived", e);
            }
        }

        /// <summary>
        /// Queued on the Dispatcher so callers need not be on the UI thread; the change happens
        /// after this method returns. If Dispose has already run, it does nothing.
        /// </summary>
        private void ShowHideRefreash(bool isShow)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                if (webView == null) return;
                if (isShow)
                {
                    this.mLoadingWindow.Hide();
                    webView.Visibility = Visibility.Hidden;
                    RefreashBgPanel.Visibility = Visibility.Visible;
                    Common.Utils.LoggerDebug(mUrlStr + " In Webview, show try");
                    // Any value other than Collapsed shows the button; for example, a view built
                    // with Visibility.Hidden gets a visible close button.
                    if (this.mLeftVisibility == Visibility.Collapsed)
                    {
                        this.DetailCloseBtn.Visibility = Visibility.Collapsed ;
                    }
                    else
                    {
                        this.DetailCloseBtn.Visibility = Visibility.Visible;
                    }
                }
                else
                {
                    // Success does not touch the loading overlay; the page hides it through
                    // hiddenNativeLoading.
                    webView.Visibility = Visibility.Visible;
                    RefreashBgPanel.Visibility = Visibility.Collapsed;
                }

            });
        }


        private void RefreashAction(object sender, RoutedEventArgs e)
        {
            Common.Utils.LoggerDebug(mUrlStr + "  click refreash");
            this.mLoadingWindow.ShowLoadingInWeb();
            // Repeats the runtime check from the start. With an existing core this reloads
            // mUrlStr; otherwise the environment is created again, and the panel stays until a
            // navigation succeeds.
            AvailableWebviewVersion();
        }

        private void DetailCloseAction(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("DetailCloseAction--");
            // Same effect as the page's colseCurrentWindow message, passing the routerBack this
            // view was given.
            MainTabWindow mainTab = System.Windows.Application.Current.MainWindow as MainTabWindow;
            mainTab.CloseWebDetailWindow(mRouterBack);
        }
    }
}
