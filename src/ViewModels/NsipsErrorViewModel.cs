/*
 * Backs one error card that shows a patient and offers two actions. Detail takes the card's view
 * as its parameter and removes it from its parent panel. It then sends detailsLink over the
 * messenger and asks NsipsService to add the model to its QR image list. Close hands its parameter
 * to NsipsService.CloseWithViewModel.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Controls;
using Tortabex.Template;
using Tortabex.Common;
using Tortabex.Service;
using Tortabex.Views;
using System.Windows;

namespace Tortabex.ViewModels
{
    public class NsipsErrorViewModel: ViewModelBase
    {
        /// <summary>
        /// Empty until set; Detail sends whatever value it holds, including an empty one.
        /// </summary>
        public string detailsLink { get; set; } = "";

        private string patientName;
        private string patientId;
        private string nsipsId;
        private RelayCommand<object> detailCommand;
        private RelayCommand<object> closeCommand;

        public NsipsErrorViewModel()
        {
        }

        public string PatientName
        {
            // The getter decorates the stored name, so a null name reads as "氏名： 様"; the setter
            // stores the bare value.
            get => "氏名：" + patientName + " 様";
            set
            {
                patientName = value;
                RaisePropertyChanged("PatientName");
            }
        }

        public string PatientId
        {
            // Also decorated on read: an id of 123 reads as "ID：123".
            get => "ID：" + patientId;
            set
            {
                patientId = value;
                RaisePropertyChanged("PatientId");
            }
        }

        public string NsipsId
        {
            get => nsipsId;
            set
            {
                nsipsId = value;
                RaisePropertyChanged("NsipsId");
            }
        }
        public RelayCommand<object> DetailCommand
        {
            get
            {
                if (detailCommand == null)
                {
                    detailCommand = new RelayCommand<object>(
                        (o) => { DetailAction(o);}, false);
                }
                return detailCommand;
            }
        }

        /// <summary>
        /// The parameter must not be null, since the log line calls ToString on it before the type
        /// check.
        /// </summary>
        private void DetailAction(object o)
        {
            Console.WriteLine("DetailAction-= {0} ", o.ToString());
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Only an NsipsErrorItem is handled; any other parameter returns before the card
                // is removed or any message is sent.
                NsipsErrorItem errorItem = o as NsipsErrorItem;
                if (errorItem == null)
                {
                    Console.WriteLine("errorItem == null");
                    return;
                }

                // The card is removed only when its parent is a Panel. Otherwise it stays in
                // place, but the steps below still run.
                Panel parent = errorItem.Parent as Panel;
                if (parent != null)
                {
                    Console.WriteLine("panel != null");
                    parent.Children.Remove(errorItem);
                }
                errorItem = null;
                Console.WriteLine(" errorItem = null;");

                // These three steps run in order on the UI thread, after the card has left the
                // panel.
                Utils.ShowAction();
                Messenger.Default.Send<string>(detailsLink, MessengerConfig.kNsipsErrorIdToken);
                //model表示後、QR表示
                NsipsService.AddModelToQRImgList();
            }));
        }

        public RelayCommand<object> CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand<object>(
                        (o) => { CloseAction(o);}, false);
                }
                return closeCommand;
            }
        }

        private void CloseAction(object obj)
        {
            Console.WriteLine(string.Format("CloseAction-= {0} {1}", 0, obj.ToString()));
            // The parameter is passed on unchanged; the log line above needs it to be non-null.
            NsipsService.CloseWithViewModel(obj);
        }
    }
}
