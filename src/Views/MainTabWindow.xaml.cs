/*
 * Hosts the main tabbed shell: a left bar of radio buttons swaps the page shown in ContentPage
 * between the home page, a shared CommonWebView (used for both the history list and the respond
 * list) and the settings page. Other parts of the program drive it through MvvmLight Messenger
 * tokens registered on Loaded and through public methods such as ShowRightView, ShowWebViewDetail
 * and ShowLoading. Detail pages, error messages, directory-selection dialogs and loading overlays
 * open as separate owned windows, and the location, state and size handlers keep their bounds
 * aligned with this window. Window_sizeChanged sets GlobalValues.MarginLeft and application-wide
 * size resources from the window width, and the positioning code reads that margin. OnClosed
 * unregisters messages, disposes the pages and closes the windows this one still tracks.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.ViewModels;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls;
using NLog;
using System.Windows.Documents;
using System.Runtime.InteropServices;
using System.Net.Http;
using ICSharpCode.SharpZipLib.Zip;
using System.Drawing.Printing;
using QRCoder;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Windows.Markup;
using System.Windows.Controls.Primitives;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using Microsoft.Web.WebView2.Core;
using System.Windows.Markup.Localizer;

namespace Tortabex.Views
{
    /// <summary>
    /// MainTabWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainTabWindow : Window
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// The home page is created in the constructor and kept for the window's lifetime;
        /// Home_Click reuses the same instance rather than rebuilding it.
        /// </summary>
        private HomePageView homePage = null;
        /// <summary>
        /// Shared by the history and respond tabs: one instance is navigated between the two list
        /// URLs. It is disposed and set back to null when the user switches to Home or Settings, so
        /// it must be null-checked before use.
        /// </summary>
        private CommonWebView commonWebviewPage = null;
        /// <summary>
        /// Created in Window_Loaded, not in the constructor, so it stays null until the window has
        /// loaded.
        /// </summary>
        private SettingPageView settingPageView = null;

        private MainTabViewModel viewModel = null;

        /// <summary>
        /// Merchant data passed in at construction and handed to the settings page once that page
        /// exists on Loaded.
        /// </summary>
        MerchantResult mResultModel = null;

        /// <summary>
        /// The single error window; null means none is shown. ShowErrorMessageAction creates,
        /// updates or closes it.
        /// </summary>
        ErrorMessageWindow mErrMessagewindow;

        /// <summary>
        /// The open detail web window, or null. Only one is tracked at a time, and it is closed on
        /// tab changes and on OnClosed.
        /// </summary>
        CommonWebWindow mWebWindow;

        /// <summary>
        /// The directory-selection window opened by ShowRightView; it stays non-null until the
        /// close message arrives in CloseSelWindowAction.
        /// </summary>
        SelectDirWindow selectDirWindow;

        /// <summary>
        /// Builds the window with the home page in ContentPage and a MainTabViewModel as
        /// DataContext; message registration and the settings page wait until Window_Loaded.
        /// </summary>
        public MainTabWindow(MerchantResult resultModel)
        {
            InitializeComponent();
            mResultModel = resultModel;

            // On a primary screen narrower than 1280 the window is sized to fill the work area
            // instead of keeping its XAML size; wider screens keep the XAML size.
            if (SystemParameters.PrimaryScreenWidth < 1280)
            {
                Console.WriteLine(string.Format("MainWindow PrimaryScreenWidth < 1280 = {0}", SystemParameters.PrimaryScreenWidth));
                Width = SystemParameters.WorkArea.Width;
                Height = SystemParameters.WorkArea.Height;
            }
            Utils.LoggerDebug("MainTabWindow init");
            viewModel = new MainTabViewModel();
            DataContext = viewModel;

            homePage = new HomePageView();
            ContentPage.Content = homePage;
        }

        /// <summary>
        /// Registers the six Messenger handlers this window answers, keyed by tokens, then creates
        /// the settings page and gives it the merchant result. Registration happens here rather
        /// than in the constructor, so messages sent before Loaded are not received.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("MainTabWindow loaded----");
            Messenger.Default.Register<string>(this, MessengerConfig.kToHistorySettingPageToken, ToHistorySettingPage);
            Messenger.Default.Register<string>(this, MessengerConfig.kDeleteAllToken, DeleteAllAction);
            Messenger.Default.Register<string>(this, MessengerConfig.kErrorMessageToken, ShowErrorMessageAction);
            Messenger.Default.Register<string>(this, MessengerConfig.kNsipsErrorIdToken, ChangeToNsipsViewAction);
            Messenger.Default.Register<string>(this, MessengerConfig.kNoEndFlagIdToken, ChangeToPreDetailAction);
            Messenger.Default.Register<string>(this, MessengerConfig.kSelectDirWindowCloseToken, CloseSelWindowAction);

            // The settings page must exist before SetMerchantResultModel below and before any
            // Setting_Click or kToSetting message, because those put settingPageView straight into
            // ContentPage.
            settingPageView = new SettingPageView();
            UpdateInfoUtils.ShowUpdateInfo();

            if (mResultModel != null && settingPageView != null)
            {
                settingPageView.SetMerchantResultModel(mResultModel);
            }

            Console.WriteLine("Config.kDomain = " + Config.kDomain);
            // DebugImg is shown only when Config.kDomain equals this exact fixed string; for any
            // other value it keeps its XAML visibility.
            if (Config.kDomain == "https://medical-dev.example")
            {
                Console.WriteLine("Config.kDomain = equal");
                this.DebugImg.Visibility = Visibility.Visible;
            }
            Utils.GetCpuMemNow("MainWindow_Loaded");
        }

        /// <summary>
        /// Routes a view to one of two places. The two directory-selection dialog types go into a
        /// separate SelectDirWindow that covers this window, and any other control goes into the
        /// right-hand RightContentPage panel, which is made visible.
        /// </summary>
        public void ShowRightView(UserControl contentControl)
        {
            if (contentControl.GetType() == typeof(SelectDirDialogView)
                || contentControl.GetType() == typeof(SelectDirAgainDialogView))
            {
                // Only one selection window exists at a time: while selectDirWindow is non-null, a
                // further dialog view passed here is dropped and not shown.
                if (selectDirWindow == null)
                {
                    // The dialog's Top gets this.Top and its Left gets this.Left. When maximized,
                    // both are 0, the work-area origin.
                    double selectTop = this.Top;
                    double selectLeft = this.Left;
                    if (this.WindowState == WindowState.Maximized)
                    {
                        selectTop = 0;
                        selectLeft = 0;
                    }

                    Console.WriteLine(string.Format("new SelectDirWindow() this.ActualWidth  = {0}", this.ActualWidth));
                    selectDirWindow = new SelectDirWindow();
                    selectDirWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    selectDirWindow.Top = selectTop;
                    selectDirWindow.Left = selectLeft;

                    // The dialog takes the main window's full actual size, so at the same origin
                    // it covers the whole window.
                    selectDirWindow.Width = this.ActualWidth;
                    selectDirWindow.Height = this.ActualHeight;
                    // Setting Owner keeps the dialog above this window and lets the move, state
                    // and size handlers below keep it aligned.
                    selectDirWindow.Owner = this;
                    selectDirWindow.ShowContentView(contentControl);
                    selectDirWindow.Show();
                }
            }
            else
            {
                // Replaces whatever was in the right panel; CloseRightView empties and collapses
                // it again.
                RightContentPage.Visibility = Visibility.Visible;
                RightContentPage.Content = contentControl;
            }

        }

        /// <summary>
        /// Opens or reuses a single detail window for urlStr. A tracked window is navigated in
        /// place; otherwise any CommonWebWindow already open in the application is adopted; only if
        /// none exists is a new one built. routerBack is passed along and is later handed to
        /// CloseWebDetailWindow to choose which list to return to.
        /// </summary>
        public void ShowWebViewDetail(String urlStr, RouterBack routerBack)
        {
            if (mWebWindow == null)
            {
                CommonWebWindow commWindow = null;
                // Looks through every open application window so that a CommonWebWindow not
                // tracked in mWebWindow is reused instead of a second one being opened.
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType() == typeof(CommonWebWindow))
                    {
                        Utils.LoggerDebug("In ShowWebViewDetail, find CommonWebWindow");
                        commWindow = window as CommonWebWindow;
                        break;
                    }
                }

                if (commWindow == null)
                {
                    Console.WriteLine("ShowWebViewDetail webWindow == null");
                    CommonWebView commonWebView = new CommonWebView(urlStr, Visibility.Visible, routerBack);
                    commWindow = new CommonWebWindow();
                    // The window sits to the right of the left bar and 60 units below the top.
                    // Example, normal state: Left 100, Top 50, ActualWidth 1400, ActualHeight 900,
                    // MarginLeft 86 gives Left 186, Top 110, Width 1314, Height 840. When
                    // maximized the same offsets are taken from the work-area origin and size.
                    if (this.WindowState == WindowState.Maximized)
                    {
                        commWindow.Left = GlobalValues.MarginLeft;
                        commWindow.Top = 60;
                        commWindow.Width = SystemParameters.WorkArea.Width - GlobalValues.MarginLeft;
                        commWindow.Height = SystemParameters.WorkArea.Height - 60;
                    }
                    else
                    {
                        commWindow.Left = this.Left + GlobalValues.MarginLeft;
                        commWindow.Top = this.Top + 60;
                        commWindow.Width = this.ActualWidth - GlobalValues.MarginLeft;
                        commWindow.Height = this.ActualHeight - 60;
                    }
                    commWindow.WindowStartupLocation = WindowStartupLocation.Manual;
                    commWindow.Owner = this;
                    commWindow.ShowContentView(commonWebView);
                    commWindow.Show();
                }
                else
                {
                    Console.WriteLine("ShowWebViewDetail webWindow != null");
                    // An adopted existing window is navigated instead of getting a new
                    // CommonWebView.
                    commWindow.NavigeteToUrl(urlStr, routerBack);
                }
                // Tracking the window here is what lets later calls, moves, resizes and tab
                // changes reach it.
                mWebWindow = commWindow;
            }
            else
            {
                mWebWindow.NavigeteToUrl(urlStr, routerBack);
            }
        }

        /// <summary>
        /// Brings this window forward, closes the detail window and then reopens the list chosen by
        /// routerBack: HistoryList shows the history page and NsipsList the respond list. Any other
        /// value leaves the current page as it is.
        /// </summary>
        public void CloseWebDetailWindow(RouterBack routerBack)
        {
            this.Show();
            this.Activate();
            if (mWebWindow != null)
            {
                mWebWindow.Close();
                mWebWindow = null;
            }


            switch (routerBack)
            {
                case RouterBack.HistoryList:
                    ShowHistoryPage();
                    break;
                case RouterBack.NsipsList:
                    ShowRespondView();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Clears and collapses the right panel that ShowRightView filled; calling it when the
        /// panel is already empty has no further effect.
        /// </summary>
        public void CloseRightView()
        {
            Console.WriteLine("CloseRightView--------------");
            RightContentPage.Content = null;
            RightContentPage.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Handler for the selection-window close message. The string argument is ignored; clearing
        /// the field allows ShowRightView to open a new selection window.
        /// </summary>
        private void CloseSelWindowAction(string str)
        {
            if (selectDirWindow != null)
            {
                selectDirWindow.Close();
                selectDirWindow = null;
            }
        }

        /// <summary>
        /// Shows the loading overlay with the given text. Only the default text sets the border
        /// background to transparent; any other text leaves the background as it currently is,
        /// which is not reset here.
        /// </summary>
        public void ShowLoading(string loadingText="読込み中...")
        {
            LoadingContentPage.Visibility = Visibility.Visible;
            if (loadingText == "読込み中...")
            {
                border.Background = new SolidColorBrush(Colors.Transparent);
            }
            loadingBlock.Text = loadingText;

        }

        public void CloseLoading()
        {
            LoadingContentPage.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Message handler that forwards to the home page's DeleteAll; the page name carried by the
        /// message is not used.
        /// </summary>
        private void DeleteAllAction(string pageName)
        {
            homePage.DeleteAll();
        }

        /// <summary>
        /// A null or empty message closes and forgets the error window; a non-empty one opens it on
        /// first use or replaces the text of the one already shown, so repeated errors reuse a
        /// single window.
        /// </summary>
        private void ShowErrorMessageAction(string errorMsg) {
            if (string.IsNullOrEmpty(errorMsg)) {
                if (mErrMessagewindow != null) {
                    mErrMessagewindow.Close();
                    mErrMessagewindow = null;
                }
            } else {
                if (mErrMessagewindow == null) {
                    mErrMessagewindow = new ErrorMessageWindow();
                    mErrMessagewindow.Owner = this;
                    mErrMessagewindow.UpdateErrorMsg(errorMsg);
                    mErrMessagewindow.Show();
                } else {
                    mErrMessagewindow.UpdateErrorMsg(errorMsg);
                }
            }
        }

        /// <summary>
        /// Switches tabs on a message: kToHistory shows the shared web view at the search URL and
        /// kToSetting shows the settings page. Any other value changes nothing.
        /// </summary>
        private void ToHistorySettingPage(string pageName)
        {
            if (pageName == MessengerConfig.kToHistory)
            {
                this.homeRadioBtn.IsChecked = false;
                this.historyRadioBtn.IsChecked = true;
                // The shared web view is created only when missing; an existing instance is shown
                // as it is and is not navigated back to the search URL here.
                if (commonWebviewPage == null)
                {
                    commonWebviewPage = new CommonWebView(Config.kMedicalSearchUrl, Visibility.Collapsed, RouterBack.Close);
                }

                this.ContentPage.Content = commonWebviewPage;
            }
            if (pageName == MessengerConfig.kToSetting)
            {
                this.homeRadioBtn.IsChecked = false;
                this.settingRadioBtn.IsChecked = true;
                this.ContentPage.Content = settingPageView;
            }
        }

        /// <summary>
        /// Message handler that selects the history tab and, when a link is given, opens it in the
        /// detail window with HistoryList as the return target. ContentPage is emptied only when
        /// history was not already the checked tab, so an open history list stays behind the detail
        /// window.
        /// </summary>
        private void ChangeToPreDetailAction(string detailsLink)
        {

            if (this.historyRadioBtn.IsChecked != true)
            {
                this.ContentPage.Content = null;
            }
            this.homeRadioBtn.IsChecked = false;

            this.historyRadioBtn.IsChecked = true;
            this.settingRadioBtn.IsChecked = false;
            this.responRadioBtn.IsChecked = false;
            Console.WriteLine("detailsLink = " + detailsLink);
            // An empty link only changes the tab selection and opens no detail window. The call
            // goes through Application.Current.MainWindow cast to MainTabWindow, not through this.
            if (!string.IsNullOrEmpty(detailsLink))
            {
                (Application.Current.MainWindow as MainTabWindow).ShowWebViewDetail(detailsLink, RouterBack.HistoryList);
            }

        }

        /// <summary>
        /// Same flow as ChangeToPreDetailAction, but for the respond tab, with NsipsList as the
        /// return target so closing the detail reopens the respond list.
        /// </summary>
        private void ChangeToNsipsViewAction(string detailsLink)
        {

            if (this.responRadioBtn.IsChecked != true)
            {
                this.ContentPage.Content = null;
            }
            this.homeRadioBtn.IsChecked = false;

            this.historyRadioBtn.IsChecked = false;
            this.settingRadioBtn.IsChecked = false;
            this.responRadioBtn.IsChecked = true;
            Console.WriteLine("nsips detailLink = " + detailsLink);
            if (!string.IsNullOrEmpty(detailsLink))
            {
                (Application.Current.MainWindow as MainTabWindow).ShowWebViewDetail(detailsLink, RouterBack.NsipsList);
            }

        }

        #region MainWindow id Click Method
        /// <summary>
        /// Shows the home page, closes any detail window and disposes the shared web view, so the
        /// next history or respond visit creates a fresh CommonWebView.
        /// </summary>
        private void Home_Click(object sender, RoutedEventArgs e)
        {
            this.ContentPage.Content = homePage;
            CloseWebWindow();
            DisposeHistoryOrRespond();
        }

        /// <summary>
        /// Unlike Home and Settings, this keeps the shared web view and renavigates it inside
        /// ShowHistoryPage.
        /// </summary>
        private void History_Click(object sender, RoutedEventArgs e)
        {
            ShowHistoryPage();
            CloseWebWindow();

            Console.WriteLine("History_Click -------");
        }

        /// <summary>
        /// Checks only the history radio button and shows the shared web view at the search URL.
        /// This is also the target of CloseWebDetailWindow for HistoryList.
        /// </summary>
        public void ShowHistoryPage()
        {
            Console.WriteLine("ShowHistoryPage");
            this.homeRadioBtn.IsChecked = false;

            this.historyRadioBtn.IsChecked = true;
            this.settingRadioBtn.IsChecked = false;
            this.responRadioBtn.IsChecked = false;
            // A new view starts at the search URL; an existing one, possibly left on the respond
            // list, is navigated back to it.
            if (commonWebviewPage == null)
            {
                commonWebviewPage = new CommonWebView(Config.kMedicalSearchUrl, Visibility.Collapsed, RouterBack.Close);
            }
            else
            {
                commonWebviewPage.NavigateToUrl(Config.kMedicalSearchUrl, RouterBack.Close);
            }

            this.ContentPage.Content = commonWebviewPage;
        }


        private void Respond_Click(object sender, RoutedEventArgs e)
        {
            ShowRespondView();
            CloseWebWindow();
        }

        /// <summary>
        /// Mirror of ShowHistoryPage for the respond list URL, reusing the same shared web view
        /// instance, and the target of CloseWebDetailWindow for NsipsList.
        /// </summary>
        public void ShowRespondView()
        {
            Console.WriteLine("ShowRespondView");
            this.homeRadioBtn.IsChecked = false;

            this.historyRadioBtn.IsChecked = false;
            this.settingRadioBtn.IsChecked = false;
            this.responRadioBtn.IsChecked = true;
            if (commonWebviewPage == null)
            {
                commonWebviewPage = new CommonWebView(Config.kNsipsListUrl, Visibility.Collapsed, RouterBack.Close);
            }
            else
            {
                commonWebviewPage.NavigateToUrl(Config.kNsipsListUrl, RouterBack.Close);
            }

            this.ContentPage.Content = commonWebviewPage;
        }

        /// <summary>
        /// Same teardown as Home_Click, with the settings page shown instead.
        /// </summary>
        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            this.ContentPage.Content = settingPageView;
            CloseWebWindow();
            DisposeHistoryOrRespond();
        }

        /// <summary>
        /// Closes and forgets the tracked detail window; does nothing when none is open.
        /// </summary>
        private void CloseWebWindow()
        {
            if (mWebWindow != null)
            {
                mWebWindow.Close();
                mWebWindow = null;
            }
        }

        #region MainWindow  窗口大小 关闭最大最小化  Click Method
        /// <summary>
        /// ShowInTaskbar is set true before minimizing so the minimized window can be restored from
        /// the taskbar.
        /// </summary>
        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            this.ShowInTaskbar = true;
            this.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Toggles between maximized and normal; a minimized window goes to maximized, since only
        /// Maximized maps to Normal.
        /// </summary>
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
            Close();
        }

        /// <summary>
        /// Public entry so other code can close this window, which runs the same OnClosed cleanup
        /// as the close button.
        /// </summary>
        public  void CloseWindow()
        {
            Close();
        }
        #endregion
        #endregion

        /// <summary>
        /// Disposes and clears the shared history/respond view; safe to call when it is already
        /// null.
        /// </summary>
        private void DisposeHistoryOrRespond()
        {
            if (commonWebviewPage != null)
            {
                commonWebviewPage.Dispose();
                commonWebviewPage = null;
            }
        }

        /// <summary>
        /// Tears down in order: messages first, so handlers no longer run on disposed pages, then
        /// the view model, pages, detail window and any open SelectDirWindow, then a forced garbage
        /// collection before the memory reading.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            Console.WriteLine("MainTabWindow OnClosed() enter");

            // Removes every Messenger registration this window made in Window_Loaded.
            Messenger.Default.Unregister(this);
            if (this.viewModel != null)
            {
                // DataContext is cleared before the view model is disposed, so bindings stop
                // reading from it.
                DataContext = null;
                viewModel.Dispose();
                viewModel = null;
            }
            mResultModel = null;
            homePage.Dispose();
            homePage = null;
            if (commonWebviewPage != null)
            {
                commonWebviewPage.Dispose();
                commonWebviewPage = null;
            }
            settingPageView.Dispose();
            settingPageView = null;
            if (mWebWindow != null)
            {
                mWebWindow.Close();
                mWebWindow = null;
            }

            // The selection window is looked up among all application windows, not taken from
            // selectDirWindow, and the first SelectDirWindow found is closed.
            SelectDirWindow resultWindow = null;
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(SelectDirWindow))
                {
                    Console.WriteLine("SelectDirWindow");
                    resultWindow = window as SelectDirWindow;
                    break;
                }
            }
            if (resultWindow != null)
            {
                resultWindow.Close();
            }
            // Forces a collection and waits for it so that the Utils.GetCpuMemNow call below runs
            // after the released pages have been collected.
            GC.Collect();
            GC.WaitForFullGCComplete();

            Utils.GetCpuMemNow("MainWindow_Close");
        }

        #region 用户信息
        /// <summary>
        /// Opens the user popup; any exception is passed to Utils.UploadHandleError with this class
        /// and method name and is not rethrown.
        /// </summary>
        private void User_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.UserPop.IsOpen = true;
            }
            catch (System.Exception ex)
            {
                Utils.UploadHandleError("MainTabWindow", "User_Click", ex);
            }
        }

        /// <summary>
        /// Keeps the popup's IsOpen in step when the popup closes itself, with the same exception
        /// handling as User_Click.
        /// </summary>
        private void UserPopClosed(object sender, EventArgs e)
        {
            try
            {
                this.UserPop.IsOpen = false;
            }
            catch (System.Exception ex)
            {
                Utils.UploadHandleError("MainTabWindow", "UserPopClosed", ex);
            }
        }
        #endregion

        /// <summary>
        /// On every move, the satellite windows are placed again relative to this window's new Left
        /// and Top.
        /// </summary>
        private void Window_locationChanged(object sender, EventArgs e)
        {
            if (mErrMessagewindow != null)
            {

                // Centres the error window horizontally along this window's top edge. Example:
                // Left 100, ActualWidth 1400 and an error width of 600 give Left 100 + (1400 -
                // 600) / 2 = 500.
                mErrMessagewindow.Left = Left + (this.ActualWidth - mErrMessagewindow.ActualWidth) / 2;
                mErrMessagewindow.Top = Top;
            }

            if (selectDirWindow != null)
            {
                selectDirWindow.Left = this.Left;
                selectDirWindow.Top = this.Top;
                selectDirWindow.Width = this.ActualWidth;
                selectDirWindow.Height = this.ActualHeight;
            }

            if (mWebWindow != null)
            {
                mWebWindow.Left = Left + GlobalValues.MarginLeft;
                mWebWindow.Top = Top + 60;
                mWebWindow.Width = this.ActualWidth - GlobalValues.MarginLeft;
                mWebWindow.Height = this.ActualHeight - 60;
            }

            // Loading windows are looked up fresh each time, since several may be open and they
            // are not tracked in a field.
            var  loadingWindows = GetLoadingWindow();
            foreach (var window in loadingWindows)
            {
                window.Left = this.Left;
                window.Top = this.Top;
                window.Width = this.ActualWidth;
                window.Height = this.ActualHeight;
            }
        }

        /// <summary>
        /// When the window is maximized, satellite windows are placed from the work-area origin and
        /// size; when it returns to normal they follow this window's position again. A minimized
        /// state changes nothing here.
        /// </summary>
        private void Window_stateChanged(object sender, EventArgs e)
        {
            Console.WriteLine(string.Format("Window_stateChanged GlobalValues.MarginLeft = {0}", GlobalValues.MarginLeft));
            if (WindowState == WindowState.Maximized)
            {
                Utils.LoggerDebug("Window_stateChanged === ，now is max");

                // When maximized the error window is centred on the work-area width rather than on
                // this window's width.
                double maxWidth = SystemParameters.WorkArea.Width;

                Console.WriteLine(string.Format("ActualWidth ===   {0}",ActualWidth));
                if (mErrMessagewindow != null)
                {
                    Console.WriteLine(string.Format("maxWidth = {0}    errAcw = {1}  width = {2} ", maxWidth, mErrMessagewindow.ActualWidth, mErrMessagewindow.Width));
                    mErrMessagewindow.Left = (maxWidth - mErrMessagewindow.ActualWidth) / 2;
                    mErrMessagewindow.Top = 0;
                }

                if (mWebWindow != null)
                {
                    mWebWindow.Left = GlobalValues.MarginLeft;
                    mWebWindow.Top = 60;
                    mWebWindow.Width = SystemParameters.WorkArea.Width - GlobalValues.MarginLeft;
                    mWebWindow.Height = SystemParameters.WorkArea.Height - 60;
                }

                var loadingWindows = GetLoadingWindow();
                foreach (var window in loadingWindows)
                {
                    window.Top = 0;
                    window.Left = 0;
                    window.Width = SystemParameters.WorkArea.Width;
                    window.Height = SystemParameters.WorkArea.Height;
                    // The margin keeps the loading window's background grid clear of the left bar
                    // and the top 60 units, using the current MarginLeft.
                    window.BgGrid.Margin = new Thickness(GlobalValues.MarginLeft,60,0,0);
                }
            }
            else if (WindowState == WindowState.Normal)
            {
                // On return to normal only the detail and loading windows are moved here; the
                // location and size handlers handle the rest.
                if (mWebWindow != null)
                {
                    mWebWindow.Top = Top + 60;
                    mWebWindow.Left = Left + GlobalValues.MarginLeft;
                    mWebWindow.Width = this.ActualWidth - GlobalValues.MarginLeft;
                    mWebWindow.Height = this.ActualHeight - 60;
                }
                var loadingWindows = GetLoadingWindow();
                foreach (var window in loadingWindows)
                {
                    window.Top = this.Top;
                    window.Left = this.Left;
                    window.Width = this.ActualWidth;
                    window.Height = this.ActualHeight;
                    window.BgGrid.Margin = new Thickness(GlobalValues.MarginLeft, 60, 0, 0);
                }

            }
        }

        /// <summary>
        /// Returns every open LoadingWindow in the application, in Application.Current.Windows
        /// order; the list is empty when none is open.
        /// </summary>
        private List<LoadingWindow> GetLoadingWindow() {
            List<LoadingWindow> loadingWindows = new List<LoadingWindow>();
            foreach (Window window in Application.Current.Windows) {
                if (window.GetType() == typeof(LoadingWindow)) {
                    Console.WriteLine("GetLoadingWindow");
                    var loadingWindow = window as LoadingWindow;
                    loadingWindows.Add(loadingWindow);
                }
            }
            Console.WriteLine(string.Format("loadingWindows.count = {0} ", loadingWindows.Count));

            return loadingWindows;
        }

        /// <summary>
        /// Picks one of three layout bands from the new width and publishes its font sizes and
        /// control widths as application resources, so the whole UI can read them. It then updates
        /// GlobalValues.MarginLeft and the left bar before repositioning the satellite windows, so
        /// that they use the new margin.
        /// </summary>
        private void Window_sizeChanged(object sender, SizeChangedEventArgs e)
        {

            double text12Font = 12;
            double text14Font = 14;
            double text16Font = 16;
            double text18Font = 18;
            double text20Font = 20;
            double text22Font = 22;
            double text28Font = 28;
            double textBoxWidth = 400;
            double comboBoxWidth = 300;
            double comboBoxHeight = 30;
            double postLeftWidth = 480;
            double jahisPreviewWidth = 545;
            double leftTipWidth = 170;

            // Band limits: below 1280 is compact (margin 70), 1280 up to but not including 1600 is
            // the middle band (margin 86), and 1600 or more is the wide band (margin 110).
            // Example: a width of 1280 takes the middle band and 1600 takes the wide band.
            if (e.NewSize.Width < 1280)
            {
                text12Font = 10;
                text14Font = 12;
                text16Font = 14;
                text18Font = 16;
                text20Font = 18;
                text22Font = 20;
                text28Font = 26;
                textBoxWidth = 300;
                comboBoxWidth = 170;
                comboBoxHeight = 30;
                postLeftWidth = 320;
                jahisPreviewWidth = 400;
                leftTipWidth = 140;
                // The left bar width and GlobalValues.MarginLeft are kept equal in each band, so
                // the windows placed at MarginLeft start exactly at the bar's right edge.
                this.LeftBar.Width = new GridLength(70);
                GlobalValues.MarginLeft = 70;
            }
            else if (e.NewSize.Width >= 1280 && e.NewSize.Width < 1600)
            {
                text12Font = 12;
                text14Font = 14;
                text16Font = 16;
                text18Font = 18;
                text20Font = 20;
                text22Font = 22;
                text28Font = 28;
                textBoxWidth = 400;
                comboBoxWidth = 300;
                comboBoxHeight = 32;
                postLeftWidth = 480;
                jahisPreviewWidth = 545;
                leftTipWidth = 170;
                this.LeftBar.Width = new GridLength(86);
                GlobalValues.MarginLeft = 86;
            }
            else
            {
                text12Font = 14;
                text14Font = 16;
                text16Font = 18;
                text18Font = 20;
                text20Font = 22;
                text22Font = 24;
                text28Font = 30;
                textBoxWidth = 400;
                comboBoxWidth = 270;
                comboBoxHeight = 40;
                postLeftWidth = 500;
                jahisPreviewWidth = 545;
                leftTipWidth = 210;
                this.LeftBar.Width = new GridLength(110);
                GlobalValues.MarginLeft = 110;
            }

            Console.WriteLine(string.Format("Window_sizeChanged GlobalValues.MarginLeft = {0}", GlobalValues.MarginLeft));
            // Writing into Application.Current.Resources replaces these keys for the whole
            // application, not just for this window.
            Application.Current.Resources["FontSizeTwelve"] = text12Font;     
            Application.Current.Resources["FontSizeFourteen"] = text14Font;
            Application.Current.Resources["FontSizeSixteen"] = text16Font;
            Application.Current.Resources["FontSizeEighteen"] = text18Font;
            Application.Current.Resources["FontSizeTwenty"] = text20Font;
            Application.Current.Resources["FontSizeTwentyTwo"] = text22Font;
            Application.Current.Resources["FontSizeTwentyEight"] = text28Font;

            Application.Current.Resources["TextBoxWidth"] = textBoxWidth;
            Application.Current.Resources["ComboBoxWidth"] = comboBoxWidth;
            Application.Current.Resources["ComboBoxHeight"] = comboBoxHeight;
            Application.Current.Resources["SettingPostLeftWidth"] = postLeftWidth;
            Application.Current.Resources["JahisPreviewWidth"] = jahisPreviewWidth;
            Application.Current.Resources["SettingLeftTipWidth"] = leftTipWidth;

            // In the normal state the satellite windows follow this window's Left and Top, using
            // the new size from the event rather than ActualWidth, which may not yet be updated.
            if (WindowState == WindowState.Normal)
            {
                if (mErrMessagewindow != null)
                {
                    mErrMessagewindow.Left = Left + (this.ActualWidth - mErrMessagewindow.ActualWidth) / 2;
                    mErrMessagewindow.Top = Top;
                }

                if (selectDirWindow != null)
                {
                    selectDirWindow.Left = this.Left;
                    selectDirWindow.Top = this.Top;
                    selectDirWindow.Width = e.NewSize.Width;
                    selectDirWindow.Height = e.NewSize.Height;
                }

                if (mWebWindow != null)
                {
                    mWebWindow.Left = Left + GlobalValues.MarginLeft;
                    mWebWindow.Top = Top + 60;
                    mWebWindow.Width = e.NewSize.Width - GlobalValues.MarginLeft;
                    mWebWindow.Height = e.NewSize.Height - 60;
                }

                var loadingWindows = GetLoadingWindow();
                foreach (var window in loadingWindows)
                {
                    window.Left = this.Left;
                    window.Top = this.Top;
                    window.Width = e.NewSize.Width;
                    window.Height = e.NewSize.Height;
                    window.BgGrid.Margin = new Thickness(GlobalValues.MarginLeft, 60, 0, 0);
                }
            }
            else if (WindowState == WindowState.Maximized)
            {
               
                // When maximized the selection window is placed at the origin; the error window is
                // left to Window_stateChanged.
                if (selectDirWindow != null)
                {
                    selectDirWindow.Left = 0;
                    selectDirWindow.Top = 0;
                    selectDirWindow.Width = e.NewSize.Width;
                    selectDirWindow.Height = e.NewSize.Height;
                }

                if (mWebWindow != null)
                {
                    mWebWindow.Left = GlobalValues.MarginLeft;
                    mWebWindow.Top = 60;
                    mWebWindow.Width = e.NewSize.Width - GlobalValues.MarginLeft;
                    mWebWindow.Height = e.NewSize.Height - 60;
                }

                var loadingWindows = GetLoadingWindow();
                foreach (var window in loadingWindows)
                {
                    window.Left = 0;
                    window.Top = 0;
                    window.Width = e.NewSize.Width;
                    window.Height = e.NewSize.Height;
                    window.BgGrid.Margin = new Thickness(GlobalValues.MarginLeft, 60, 0, 0);
                }

            }
        }


        /// <summary>
        /// Opens the version window as a modal dialog owned by this window, so input here is
        /// blocked until it closes.
        /// </summary>
        private void VersionBtnClick(object sender, RoutedEventArgs e)
        {
            var versionLibWindow  = new VersionThirdLibWindow();
            versionLibWindow.Owner = this;
            versionLibWindow.ShowDialog();
        }
    }
}
