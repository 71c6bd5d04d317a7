using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using Tortabex.Models;
using Tortabex.Persistence;
using Tortabex.Service;
using Tortabex.ViewModels;
using Tortabex.Views;

namespace Tortabex.Common
{
    /// <summary>
    /// Moving between the login, device registration and main windows, and the session's end.
    /// </summary>
    public static partial class Utils
    {
        /// <summary>
        /// Set while a return to login is under way, so a burst of 401 replies runs it once.
        /// </summary>
        private static Task mBackToLoginTask;
        private static readonly object mBackToLoginLock = new object();

        public static void ApplicationShutDown()
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// After login or at launch: with no device id yet the device is registered first,
        /// else the merchant info is requested.
        /// </summary>
        public static void ToCredentialOrMainWindow()
        {
            string deviceId = PersistenceUtils.GetDeviceId();
            if (string.IsNullOrEmpty(deviceId))
            {
                new CredentialWindow().Show();
                return;
            }
            Config.CredentialStr = deviceId;
            RequestMerchantInfo();
        }

        /// <summary>
        /// Fills GlobalValues from the merchant settings. Null when the request failed. With no
        /// domain chosen yet (a launch with a stored session), the candidates are tried in order,
        /// as CredentialWindow does, and the first whose merchant info answers is kept; when none
        /// answers, kDomain stays empty, so the next login probes again.
        /// </summary>
        public static MerchantResult LoadMerchantInfo()
        {
            MerchantResult result = null;
            if (string.IsNullOrEmpty(Config.kDomain))
            {
                foreach (string domain in Config.kUrlDomains)
                {
                    Config.kDomain = domain;
                    result = NetworkApi<MerchantResult>.Instance.RequestData(Config.kMerchantInfo()).Result.result;
                    if (result != null)
                    {
                        break;
                    }
                    Config.kDomain = "";
                }
            }
            else
            {
                result = NetworkApi<MerchantResult>.Instance.RequestData(Config.kMerchantInfo()).Result.result;
            }
            if (result == null)
            {
                return null;
            }
            GlobalValues.MerchantModel = result;
            SettingModel setting = result.setting;
            if (setting != null)
            {
                GlobalValues.InputDirPath = setting.path_source ?? "";
                GlobalValues.OutputDirPath = setting.path_destination ?? "";
                GlobalValues.PreZipDirPath = setting.path_image_encrypted ?? "";
                GlobalValues.NsipsDirPath = setting.nsips_folder ?? "";
                GlobalValues.QRIndexMode = SelectedIndex(setting.switch_show_qr_mode, GlobalValues.QRIndexMode);
                GlobalValues.PdfMode = SelectedIndex(setting.pdf_selection_mode, GlobalValues.PdfMode);
                GlobalValues.PdfDelete = SelectedIndex(setting.switch_pdf_delete, GlobalValues.PdfDelete);
                GlobalValues.DelayDelete = SelectedIndex(setting.switch_pdf_delay_delete, GlobalValues.DelayDelete);
                GlobalValues.QRReg = SelectedIndex(setting.switch_qr_recognition, GlobalValues.QRReg);
                GlobalValues.ReceiveSelf = SelectedIndex(setting.jahis_receive_self, GlobalValues.ReceiveSelf);
                GlobalValues.JahisOutput = setting.jahis_output;
                GlobalValues.JahisData = setting.jahis_data;
                GlobalValues.JahisIndex = setting.jahis_index;
            }
            return result;
        }

        private static int SelectedIndex(List<SettingItemModel> items, int current)
        {
            SettingItemModel selected = items?.FirstOrDefault(item => item.selected);
            return selected != null ? selected.index : current;
        }

        /// <summary>
        /// Merchant info, then the main window, the float panel and the read service.
        /// </summary>
        public static void RequestMerchantInfo()
        {
            Task.Run(() =>
            {
                MerchantResult result = LoadMerchantInfo();
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (result == null)
                    {
                        MessageBox.Show(I18nStrings.NetError);
                        BackToLogin();
                        return;
                    }
                    MainTabWindow mainTabWindow = new MainTabWindow(result);
                    Application.Current.MainWindow = mainTabWindow;
                    mainTabWindow.Show();
                    OCRRegService.Instance.HandlePrescriptionNumModel(result.prescriptionNum, false);
                    new FloatWindow().Show();
                    OCRRegService.Instance.InitServiceAction();
                });
            });
        }

        /// <summary>
        /// Ends the session: stops the services, clears the stored token and shows the login
        /// window. Runs once until SetBackToLoginTaskNull (after the next login).
        /// </summary>
        public static void BackToLogin()
        {
            lock (mBackToLoginLock)
            {
                if (mBackToLoginTask != null)
                {
                    return;
                }
                mBackToLoginTask = Task.Run(() =>
                {
                    LoggerDebug("BackToLogin");
                    OCRRegService.Instance.DisposeAction();
                    OCRRegService.Instance.StopWatch();
                    NsipsService.Stop();
                    NetworkApi<List<NoneResult>>.Instance.Logout(Config.kLogoutURL(), GlobalValues.TokenStr).Wait();
                    PersistenceUtils.SetLoginCredential("");
                    try
                    {
                        ShowLoginWindow();
                    }
                    catch (Exception e)
                    {
                        UploadHandleError("Utils", "BackToLogin", e);
                    }
                });
            }
        }

        private static void ShowLoginWindow()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                LoginWindow loginWindow = new LoginWindow();
                foreach (Window window in Application.Current.Windows.Cast<Window>().ToList())
                {
                    if (window != loginWindow)
                    {
                        window.Close();
                    }
                }
                Application.Current.MainWindow = loginWindow;
                loginWindow.Show();
                loginWindow.Activate();
            });
        }

        public static void SetBackToLoginTaskNull()
        {
            lock (mBackToLoginLock)
            {
                mBackToLoginTask = null;
            }
        }

        /// <summary>
        /// Brings the main window back, or creates it again after it was closed.
        /// </summary>
        public static void ShowAction()
        {
            Window mainWindow = Application.Current.Windows.OfType<MainTabWindow>().FirstOrDefault();
            if (mainWindow == null)
            {
                mainWindow = new MainTabWindow(GlobalValues.MerchantModel);
                Application.Current.MainWindow = mainWindow;
            }
            mainWindow.Show();
            if (mainWindow.WindowState == WindowState.Minimized)
            {
                mainWindow.WindowState = WindowState.Normal;
            }
            mainWindow.Activate();
        }

        /// <summary>
        /// The error banner stays on top only while this app is active.
        /// </summary>
        public static void SetErrorWindowTopMost(bool topMost)
        {
            foreach (ErrorMessageWindow window in Application.Current.Windows.OfType<ErrorMessageWindow>())
            {
                window.Topmost = topMost;
            }
        }

        /// <summary>
        /// Asks before everything on screen and in the lists is deleted.
        /// </summary>
        public static void ShowDeleteAllDialog()
        {
            if (MessageBox.Show(Application.Current.MainWindow, I18nStrings.DeleteAllTip, I18nStrings.MainQuitTip, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                Messenger.Default.Send("", MessengerConfig.kDeleteAllToken);
            }
        }

        /// <summary>
        /// Shown when the service starts with folders that fail the checks.
        /// </summary>
        public static void ShowSelectDirDialogtWithValue(string input, string output, int qrIndexMode)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                MainTabWindow mainTabWindow = Application.Current.MainWindow as MainTabWindow;
                mainTabWindow?.ShowRightView(new SelectDirDialogView(input, output, qrIndexMode));
            });
        }
    }
}
