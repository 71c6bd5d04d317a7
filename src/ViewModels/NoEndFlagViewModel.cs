/*
 * Backs one NoEndFlagItem with a detail command and a close command. Detail removes the item from
 * its panel on the UI thread, brings the application forward, sends detailsLink through the
 * messenger and then calls NsipsService.AddModelToQRImgList. Close passes its argument to
 * NsipsService.CloseWithViewModel. NsipsErrorResultModel just wraps an error view model.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Tortabex.Common;
using Tortabex.Service;
using Tortabex.Views;

namespace Tortabex.ViewModels
{
    public class NoEndFlagViewModel : ViewModelBase
    {
        public int endFlag { get; set; } = 1;

        private string preId;
        public string PreId
        {
            get { return preId; }
            set
            {
                preId = value;
                RaisePropertyChanged("PreId");
            }
        }

        /// <summary>
        /// Sent as the kNoEndFlagIdToken payload when the detail command runs, and it stays an
        /// empty string unless something sets it.
        /// </summary>
        public string detailsLink { get; set; } = "";

        private RelayCommand<object> detailCommand;
        public RelayCommand<object> DetailCommand
        {
            get
            {
                if (detailCommand == null)
                {
                    detailCommand = new RelayCommand<object>((object o) =>
                    {
                        DetailAction(o); ;
                    });
                }
                return detailCommand;
            }
        }

        /// <summary>
        /// The argument is printed first, so it must not be null. It is expected to be the item
        /// itself; any other object stops once the cast fails.
        /// </summary>
        private void DetailAction(object o)
        {
            System.Console.WriteLine("DetailAction-= {0} ", o.ToString());
            Application.Current.Dispatcher.Invoke(delegate
            {
                Tortabex.Template.NoEndFlagItem errorItem = o as Tortabex.Template.NoEndFlagItem;
                if (errorItem == null)
                {
                    System.Console.WriteLine("errorItem == null");
                    return;
                }
                Panel panel = errorItem.Parent as Panel;
                if (panel != null)
                {
                    System.Console.WriteLine("panel != null");
                    panel.Children.Remove(errorItem);
                }
                errorItem = null;
                System.Console.WriteLine(" errorItem = null;");
                Utils.ShowAction();
                // 传递数据过去
                Messenger.Default.Send(detailsLink, MessengerConfig.kNoEndFlagIdToken);
                // Runs after the item is removed and the link is sent, still on the UI thread.
                Tortabex.Service.NsipsService.AddModelToQRImgList();
            });
        }

        private RelayCommand<object> closeCommand;
        public RelayCommand<object> CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand<object>((object o) =>
                    {
                        CloseAction(o); ;
                    });
                }
                return closeCommand;
            }
        }

        private void CloseAction(object obj)
        {
            System.Console.WriteLine(string.Format("CloseAction-= {0} {1}", 0, obj.ToString()));
            // Closing is handed to NsipsService together with the command argument, with no panel
            // handling here.
            Tortabex.Service.NsipsService.CloseWithViewModel(obj);
        }

    }

    /// <summary>
    /// Wraps a single NsipsErrorViewModel under the property name error.
    /// </summary>
    public class NsipsErrorResultModel
    {
        public NsipsErrorViewModel error { get; set; }
    }
}
