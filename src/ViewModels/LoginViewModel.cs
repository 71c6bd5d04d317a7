namespace Tortabex.ViewModels
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using Newtonsoft.Json;
    using NLog;
    using Tortabex.Common;
    using Tortabex.Models;
    using Tortabex.Persistence;
    using Tortabex.Service;
    using Tortabex.Views;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;

    /// <summary>
    /// 登录ViewModel
    /// </summary>
    public class LoginViewModel : ViewModelBase
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// 登录中label开关
        /// </summary>
        private bool isLogining = false;

        /// <summary>
        /// 用户名
        /// </summary>
        private string userName;

        /// <summary>
        /// 密码
        /// </summary>
        private string passwordStr;

        /// <summary>
        /// 登录按钮command
        /// </summary>
        private RelayCommand<Window> loginCommand;

        /// <summary>
        /// Initializes a new instance of the <see cref="LoginViewModel"/> class.
        /// 初始化构造
        /// </summary>
        public LoginViewModel()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether 是否登录中
        /// </summary>
        public bool IsLogining
        {
            get
            {
                return isLogining;
            }

            set
            {
                isLogining = value;
                RaisePropertyChanged("IsLogining");
            }
        }

        /// <summary>
        /// Gets or sets 用户名
        /// </summary>
        public string UserName
        {
            get
            {
                return userName;
            }

            set
            {
                userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Gets or sets 登录密码
        /// </summary>
        public string PasswordStr
        {
            get
            {
                return passwordStr;
            }

            set
            {
                passwordStr = value;
                RaisePropertyChanged("PasswordStr");
            }
        }

        /// <summary>
        /// Gets 登录按钮command
        /// </summary>
        public RelayCommand<Window> LoginCommand
        {
            get
            {
                if (null == loginCommand)
                {
                    loginCommand = new RelayCommand<Window>((t) =>
                    {
                        DoLoginAction(t);
                    });
                }

                return loginCommand;
            }
        }

        /// <summary>
        /// 点击登录按钮的响应方法
        /// </summary>
        /// <param name="o">持有的Window，此窗口为LoginWindow</param>
        private void DoLoginAction(Window o)
        {
            // Blank name or password does nothing: no request is sent and no message is shown.
            if (string.IsNullOrEmpty(UserName) || string.IsNullOrEmpty(PasswordStr))
            {
                return;
            }

            // Stops a second click from starting a parallel login while one is still running. The
            // flag is set here on the UI thread, before the task starts, so two very fast clicks
            // cannot both get past this check.
            if (IsLogining)
            {
                return;
            }
            IsLogining = true;

            Task.Run(() =>
            {
                Dictionary<string, object> parameters = new Dictionary<string, object> { { "username", UserName }, { "password", PasswordStr } };

                Utils.LoggerDebug("Start to login");

                //// 调用接口，登录结果
                WebResponse<UserInfoModel> webResponse = null;
                // With no remembered domain, each address in kUrlDomains is tried in order. The
                // first one whose response has a non-null result is stored in Config.kDomain, so
                // later logins go straight to it.
                if (string.IsNullOrEmpty(Config.kDomain))
                {
                    foreach (var itemDomain in Config.kUrlDomains)
                    {
                        Utils.LoggerDebug($"Start to login {itemDomain}");
                        // .Result blocks this worker thread until the request finishes. That is
                        // acceptable here only because the code runs inside Task.Run, off the UI
                        // thread.
                        webResponse = NetworkApi<UserInfoModel>.Instance.RequestData($"{itemDomain}{Config.kLoginURL}", parameters).Result;
                        // If every domain returns a null result, webResponse keeps the last
                        // domain's response, and the failure branch shows that response's msg. If
                        // kUrlDomains is empty, webResponse stays null.
                        if (webResponse.result != null)
                        {
                            Config.kDomain = itemDomain;
                            break;
                        }
                    }
                }
                else
                {
                    webResponse = NetworkApi<UserInfoModel>.Instance.RequestData($"{Config.kDomain}{Config.kLoginURL}", parameters).Result;
                }

                // Everything below touches windows and MessageBox, so it must run on the UI
                // thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    IsLogining = false;
                    UserInfoModel uim = webResponse.result;

                    // 登录成功，界面跳转
                    if (uim != null && uim.access_token != null)
                    {
                        Utils.LoggerDebug("Login success,access_token is available,to serialize");
                        // The stored header value has the form "<token_type> <access_token>", for
                        // example "Bearer abc123".
                        GlobalValues.TokenStr = uim.token_type + " " + uim.access_token;
                        PersistenceUtils.SetLoginCredential(GlobalValues.TokenStr);

                        // 登录成功置空登录任务
                        Utils.SetBackToLoginTaskNull();

                        // The certificate step runs only while the persisted status is false.
                        // After it is set to true, later logins go straight to the next window.
                        if (!PersistenceUtils.GetCredentialStatus())
                        {
                            //// 需要安装证书，关闭登录窗口，打开关联窗口
                            LoadingWindow loadingWindow = new LoadingWindow();
                            loadingWindow.ShowInParentWindow(Application.Current.MainWindow, I18nStrings.CerInstalling);
                            Task.Run(async () =>
                            {
                                // The loading window stays up for a fixed 10 seconds. This step
                                // waits on nothing else before the status is marked installed.
                                await Task.Delay(10000);
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    loadingWindow.Close();
                                    Utils.LoggerDebug("InstallCerState is true,to serialize");
                                    // The status is set to true only after the delay, so closing
                                    // the app during those 10 seconds leaves it false and the step
                                    // repeats on the next login.
                                    PersistenceUtils.SetCredentialStatus(true);
                                    MessageBox.Show(Application.Current.MainWindow, I18nStrings.CerInstallOK);
                                    ((LoginWindow)o).CloseWindow();
                                    Utils.ToCredentialOrMainWindow();
                                });
                            });
                        }
                        else
                        {
                            ((LoginWindow)o).CloseWindow();
                            Utils.ToCredentialOrMainWindow();
                        }
                    }
                    else
                    {
                        // Any response without an access_token, including a null result, counts as
                        // a failed login and shows the server's msg.
                        Utils.LoggerDebug($"Login fail,the msg is {webResponse.msg}");
                        MessageBox.Show(Application.Current.MainWindow, webResponse.msg);
                    }
                });
            });
        }
    }
}
