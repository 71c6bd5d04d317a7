/*
 * Handles the dialog that the folder setup dialog switches to when its close command runs. Both
 * commands ask the host to close the window through kSelectDirWindowCloseToken. Setting also sends
 * kToSetting on kToHistorySettingPageToken.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

namespace Tortabex.ViewModels
{
    public class SelectDirAgainDialogViewModel : ViewModelBase
    {
        private RelayCommand<object> closeCommand;
        private RelayCommand<object> settingCommand;

        public RelayCommand<object> CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand<object>((t) => { CloseAction(t); }, false);
                }
                return closeCommand;
            }
        }

        private void CloseAction(object t)
        {
            Console.WriteLine("----------------CloseAction");
            Messenger.Default.Send<string>("", MessengerConfig.kSelectDirWindowCloseToken);
        }

        public RelayCommand<object> SettingCommand
        {
            get
            {
                if (settingCommand == null)
                {
                    settingCommand = new RelayCommand<object>((t) => { SettingAction(t); }, false);
                }
                return settingCommand;
            }
        }

        private void SettingAction(object t)
        {
            Console.WriteLine("-----------------SettingAction");
            // The close message goes out first, and the settings message follows in the same call.
            Messenger.Default.Send<string>("", MessengerConfig.kSelectDirWindowCloseToken);
            Messenger.Default.Send<string>(MessengerConfig.kToSetting, MessengerConfig.kToHistorySettingPageToken);
        }
    }
}
