/*
 * Obtains a device ID from the server when the window loads. If no domain has been chosen yet, it
 * tries each configured domain in turn. On success it stores the ID, closes the window and
 * requests merchant info. On failure it shows a message and then shuts the application down. The
 * network work runs on a background task, and the results are applied back on the UI thread.
 */
using System.Windows;
using Tortabex.Models;
using Tortabex.Service;

namespace Tortabex.Views
{
    /// <summary>
    /// CredentialWindow.xaml 的交互逻辑
    /// </summary>
    public partial class CredentialWindow : Window
    {
        public CredentialWindow()
        {
            InitializeComponent();
        }

        private void Credential_Load(object sender, System.Windows.RoutedEventArgs e)
        {
            RequestDeviceID();
        }

        private void RequestDeviceID()
        {
            LoadingIndicator.Visibility = this.Visibility;

            // The requests block on .Result inside a thread-pool task rather than on the UI
            // thread, and the outcome is marshalled back through the Dispatcher.
            System.Threading.Tasks.Task.Run(() =>
            {
                DeviceModel credentialResult = null;
                // The first domain whose response has a non-empty deviceId wins and is saved in
                // Config.kDomain, so later calls skip the loop. For example, if the first domain
                // fails and the second succeeds, kDomain becomes the second. If all fail,
                // credentialResult keeps the last response's result, or stays null if there are no
                // domains.
                if (string.IsNullOrEmpty(Config.kDomain))
                {
                    foreach (string domain in Config.kUrlDomains)
                    {
                        Common.Utils.LoggerDebug("Start to RequestData " + domain);
                        credentialResult = NetworkApi<DeviceModel>
                            .Instance.RequestData(domain + Config.kGetDeviceIDUrl).Result.result;
                        if (credentialResult != null && !string.IsNullOrEmpty(credentialResult.deviceId))
                        {
                            Config.kDomain = domain;
                            break;
                        }
                    }
                }
                else
                {
                    credentialResult = NetworkApi<DeviceModel>
                            .Instance.RequestData(Config.kDomain + Config.kGetDeviceIDUrl).Result.result;
                }

                Application.Current.Dispatcher.Invoke(() =>
                {
                    // This check is repeated because either branch can end with a null result or
                    // an empty ID.
                    if (credentialResult != null && !string.IsNullOrEmpty(credentialResult.deviceId))
                    {
                        Config.CredentialStr = credentialResult.deviceId;
                        Common.CredentialUtils.SaveCredentialToAppdata(credentialResult.deviceId);

                        Close();
                        Common.Utils.RequestMerchantInfo();
                    }
                    else
                    {
                        LoadingIndicator.Visibility = Visibility.Hidden;
                        ShowAgainDialog();
                    }
                });
            });
        }

        void ShowAgainDialog()
        {
            // Both OK and any other result lead to ExitApplication, so the dialog only informs the
            // user before shutdown.
            MessageBoxResult result = MessageBox.Show(this, I18nStrings.CredentialDialogMessage, I18nStrings.CredentialDialogTip, MessageBoxButton.OK);
            if (result == MessageBoxResult.OK)
            {
                ExitApplication();
            }
            else
            {
                ExitApplication();
            }
        }

        void ExitApplication()
        {
            // When a main window exists it is closed first, then the application shutdown is
            // requested.
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Close();
            }

            Common.Utils.LoggerDebug("CredentialWindow show error,Shutdown");
            Common.Utils.ApplicationShutDown();
        }
    }
}
