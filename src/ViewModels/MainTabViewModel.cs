/*
 * Backs the main tab: the constructor fills in the merchant display name, the version string and
 * an empty trial-info model, subscribes to two messenger tokens, then starts an update check.
 * Trial info and the update-available flag change later only through those subscriptions, and
 * every bindable property raises change notification under its own name. The logout command asks
 * for confirmation, reports the event and returns to the login window. Calling Dispose removes the
 * subscriptions, so messages stop reaching this instance.
 */
namespace Tortabex.ViewModels
{
    using GalaSoft.MvvmLight;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using System;
    using System.Windows;
    using Tortabex.Common;
    using Tortabex.Models;

    /// <summary>
    /// MainTab对应的ViewModel
    /// </summary>
    public class MainTabViewModel : ViewModelBase
    {
        /// <summary>
        /// 版本号
        /// </summary>
        private string versionNum;

        /// <summary>
        /// 登出按钮命令
        /// </summary>
        private RelayCommand<object> clickCommand;

        /// <summary>
        /// Starts as an empty string so the name binding shows blank when no merchant or no display
        /// name is available.
        /// </summary>
        private string displayName = "";

        private ExperienceInfoModel experInfoModel = new ExperienceInfoModel();

        /// <summary>
        /// Initializes a new instance of the <see cref="MainTabViewModel"/> class.
        /// </summary>
        public MainTabViewModel()
        {
            Console.WriteLine("MainTabViewModel  init data,显示名字、版本号、试用信息");
            // 显示名字
            if (GlobalValues.MerchantModel != null && !string.IsNullOrEmpty(GlobalValues.MerchantModel.display_name))
            {
                // Set through the property rather than the field so any view already bound gets
                // the change notification.
                DisplayName = GlobalValues.MerchantModel.display_name;
            }

            // 显示版本号
            VersionNum = Utils.GetVersionStr();

            // 试用信息
            ExperInfoModel = new ExperienceInfoModel();
            // Each handler receives only messages sent with its matching token, and stays
            // registered until Dispose unregisters this instance.
            Messenger.Default.Register<ExperienceInfoModel>(this, MessengerConfig.kExperienceInfoToken, UpdateExperienceInfoAction);
            Messenger.Default.Register<bool>(this, MessengerConfig.kShowUpdateToken, ShowUpdateAction);

            Utils.LoggerDebug("MainTabViewModel init,Version is " + VersionNum);
            Console.WriteLine("MainTabViewModel          UpdateAction()-----------");
            // Registration happens before this first check, so a show-update message sent while
            // the check runs already reaches ShowUpdateAction.
            UpdateAction();
        }

        public void InitData()
        {        
        }

        public void Dispose()
        {
            // Unregister with only the recipient removes both token registrations made in the
            // constructor.
            Messenger.Default.Unregister(this);
            // After this, ExperInfoModel reads null and bound views are notified of that null
            // value.
            ExperInfoModel = null;
        }

        private void ShowUpdateAction(bool isHasUpdate)
        {
            IsShowUpdate = isHasUpdate;
        }

        /// <summary>
        /// Gets or sets 版本号
        /// </summary>
        public string VersionNum
        {
            get
            {
                return versionNum;
            }

            set
            {
                versionNum = value;
                RaisePropertyChanged("VersionNum");
            }
        }

        /// <summary>
        /// Gets 退出登录command
        /// </summary>
        public RelayCommand<object> ClickCommand
        {
            get
            {
                // Created on first read and cached, so every later read returns the same command
                // instance.
                if (null == clickCommand)
                {
                    clickCommand = new RelayCommand<object>((t) =>
                    {
                        ClickAction(t);
                    });
                }

                return clickCommand;
            }
        }

        private void ClickAction(object t)
        {
            // Only OK continues; Cancel or closing the box leaves the session as it is.
            if (MessageBox.Show(I18nStrings.kLogoutInfo, I18nStrings.MainQuitTip, MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The logout is reported through the error-upload path with a constructed
                // exception naming this class and method, before the login window is shown.
                Utils.UploadHandleError("MainTabViewModel", "ClickAction", new Exception("In main tab,Click action to BackToLogin"));
                // 显示登录窗口
                Utils.BackToLogin();
            }
        }

        /// <summary>
        /// Gets or sets 显示名
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                displayName = value;
                RaisePropertyChanged("DisplayName");
            }
        }

        /// <summary>
        /// Gets or sets 试用信息
        /// </summary>
        public ExperienceInfoModel ExperInfoModel
        {
            get
            {
                return experInfoModel;
            }

            set
            {
                experInfoModel = value;
                RaisePropertyChanged("ExperInfoModel");
            }
        }

        private void UpdateExperienceInfoAction(ExperienceInfoModel fromModel)
        {
            ExperInfoModel = fromModel;
        }

        private bool isShowUpdate = false;
        public bool IsShowUpdate
        {
            get
            {
                return isShowUpdate;
            }

            set
            {
                isShowUpdate = value;
                RaisePropertyChanged("IsShowUpdate");
            }
        }

        private RelayCommand updateCommand;
        public RelayCommand UpdateCommand
        {
            get
            {
                if (null == updateCommand)
                {
                    updateCommand = new RelayCommand(() =>
                    {
                        UpdateAction();
                    });
                }

                return updateCommand;
            }
        }

        private void UpdateAction()
        {
            // Reached both from the constructor and from UpdateCommand, so the same check runs
            // automatically at start-up and again on demand.
            AutoCheckUpdate.RequestUpdate();
        }
    }
}
