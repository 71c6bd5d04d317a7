/*
 * Backs the floating panel: it keeps a queue of recognised codes fed by OCRRegService and moves
 * them into the code window, adding one only while the window holds fewer than three items. Codes
 * still pending are saved to text files when the panel deletes all, leaves mode 0 or is disposed.
 * Messenger tokens drive mode switches, item removal and delete-all, and service state and
 * registration counts arrive through OCRRegService delegates. Two timers run alongside: one polls
 * the server for status, maintenance and code lists, and the other advances the shared server
 * clock one second per tick. Dispose must be called to save pending codes, stop both timers and
 * drop every subscription.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Management;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.Service;
using Tortabex.Template;
using Tortabex.Views;

namespace Tortabex.ViewModels
{
    /// <summary>
    /// Holds no reference to its windows; each action finds FloatWindow, FloatQRWindow or
    /// UsageWindow again by scanning Application.Current.Windows for an exact type match, so a
    /// window closed elsewhere simply yields null.
    /// </summary>
    public class FloatViewModel : ViewModelBase
    {
        /// <summary>
        /// Codes waiting for a free slot in the code window, oldest first: AddQRTextModelList
        /// appends, AddModelToQRImgList takes from the front, and the delete, mode and quit paths
        /// save and then clear it. Dispose sets it to null, and the dispatcher callbacks check for
        /// that.
        /// </summary>
        private List<FloatQRViewModel> QRTextModelList = new List<FloatQRViewModel>();
        /// <summary>
        /// Raised only while RemoveFloatQRAction copies to the clipboard and starts the removal
        /// animation; a removal request arriving in that span is ignored.
        /// </summary>
        private bool isScaning = false;

        public FloatViewModel()
        {
            // MvvmLight Messenger calls these handlers on the sender's thread; Dispose removes all
            // three with a single Unregister call.
            Messenger.Default.Register<string>(this, MessengerConfig.kQRIndexToken, ChangeModeToAction);
            Messenger.Default.Register<Object>(this, MessengerConfig.kRemoveFloatQRToken, RemoveFloatQRAction);
            Messenger.Default.Register<string>(this, MessengerConfig.kDeleteAllToken, DeleteAllAction);

            // Copies the global mode at construction; ChangeModeToAction later compares this copy
            // with GlobalValues.QRIndexMode to decide whether a switch is needed.
            QRIndexMode = GlobalValues.QRIndexMode;
            // The code window is opened only when a FloatWindow already exists and the mode is 0;
            // otherwise no code window is opened here.
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(FloatWindow))
                {
                    if (QRIndexMode == 0)
                    {
                        FloatQRWindow floatQRWindow = new FloatQRWindow();
                        floatQRWindow.Show();
                    }
                    break;
                }
            }

            // Starting the poll timer also runs one poll synchronously, so the constructor waits
            // until the first status request completes.
            StartListenNetworkState();
            StartUpdateServerTimer();
            // OCR
            OCRRegService ocrRegService = OCRRegService.Instance;
            // From here on OCRRegService can push codes, service state and registration status at
            // any time; Dispose removes these same three handlers.
            ocrRegService.FloatQRDelegate += AddQRTextModelList;
            ocrRegService.ServiceStateDelegate += UpdateServiceState;
            ocrRegService.RegStatusDelegate += UpdateRegStatus;
        }

        public void Dispose()
        {
            // Runs first, while the queue and the code window still exist, so pending codes in
            // mode 0 are saved before the queue is set to null below.
            ChangeAndQuitAction();
            StopListenNetworkState();
            StopUpdateServerTimer();

            Messenger.Default.Unregister(this);
            OCRRegService.Instance.FloatQRDelegate -= AddQRTextModelList;
            OCRRegService.Instance.ServiceStateDelegate -= UpdateServiceState;
            OCRRegService.Instance.RegStatusDelegate -= UpdateRegStatus;

            // With the queue null, late AddQRTextModelList and AddModelToQRImgList callbacks do
            // nothing instead of refilling a disposed panel.
            QRTextModelList = null;
        }

        private void UpdateServiceState(bool fromServiceState)
        {
            ServiceState = fromServiceState;
        }

        private void UpdateRegStatus(HomeRegStatusModel fromRegStatusModel)
        {
            // A null status, or a total of zero or less, leaves the last count in place; only
            // DeleteAllAction resets RegNum to 0.
            if (fromRegStatusModel != null && fromRegStatusModel.totalNum > 0)
            {
                RegNum = fromRegStatusModel.totalNum;
            }
        }

        /// <summary>
        /// Clears the count in every mode but touches codes only in mode 0 and only when a code
        /// window exists. Pending codes, those shown in the window plus those still queued, go
        /// through RegService.SaveToTxt before the window is emptied; unlike ChangeAndQuitAction,
        /// the window stays open.
        /// </summary>
        private void DeleteAllAction(string pageName)
        {
            RegNum = 0;
            if (GlobalValues.QRIndexMode == 0)
            {
                FloatQRWindow floatQRWindow = GetFloatQRWindow();
                if (floatQRWindow == null)
                {
                    return;
                }
                if (NotScanedNum > 0)
                {
                    List<FloatQRViewModel> noHandleModels = floatQRWindow.GetNotHandleQRModels();
                    noHandleModels.AddRange(QRTextModelList);
                    foreach (FloatQRViewModel viewModel in noHandleModels)
                    {
                        Service.RegService.SaveToTxt(viewModel.qrContent, viewModel.filename, viewModel.id);
                    }
                }
                floatQRWindow.DeleteAll();
                NotScanedNum = 0;
                // Emptying the queue together with the window keeps NotScanedNum at 0 until new
                // codes arrive.
                QRTextModelList.RemoveRange(0, QRTextModelList.Count);
            }
        }

        /// <summary>
        /// Returns the first open window whose runtime type is exactly FloatQRWindow, or null; a
        /// subclass would not match because GetType is compared directly.
        /// </summary>
        public FloatQRWindow GetFloatQRWindow()
        {
            FloatQRWindow floatQRWindow = null;
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(FloatQRWindow))
                {
                    floatQRWindow = window as FloatQRWindow;
                    break;
                }
            }
            return floatQRWindow;
        }

        public Tortabex.Views.FloatWindow GetFloatWindow()
        {
            FloatWindow floatWindow = null;
            foreach (Window window in System.Windows.Application.Current.Windows)
            {
                if (window.GetType() == typeof(FloatWindow))
                {
                    System.Console.WriteLine("window == floatWindow");
                    floatWindow = window as FloatWindow;
                    break;
                }
            }
            return floatWindow;
        }

        private bool isShouQi = false;
        public bool IsShouQi
        {
            get { return isShouQi; }
            set
            {
                isShouQi = value;
                RaisePropertyChanged("IsShouQi");
            }
        }

        private RelayCommand shouQiCommand;
        public RelayCommand ShouQiCommand
        {
            get
            {
                if (shouQiCommand == null)
                {
                    shouQiCommand = new RelayCommand(() =>
                    {
                        ShouQiAction();
                    });
                }
                return shouQiCommand;
            }
        }

        private void ShouQiAction()
        {
            IsShouQi = !IsShouQi;
        }

        private int qrIndexMode = 0;
        public int QRIndexMode
        {
            get { return qrIndexMode; }
            set
            {
                qrIndexMode = value;
                RaisePropertyChanged("QRIndexMode");
            }
        }

        private bool serviceState = false;
        public bool ServiceState
        {
            get { return serviceState; }
            set
            {
                serviceState = value;
                RaisePropertyChanged("ServiceState");
            }
        }

        private bool netState = true;
        public bool NetState
        {
            get { return netState; }
            set
            {
                netState = value;
                RaisePropertyChanged("NetState");
            }
        }

        private RelayCommand changeStateCommand;
        public RelayCommand ChangeStateCommand
        {
            get
            {
                if (changeStateCommand == null)
                {
                    changeStateCommand = new RelayCommand(() =>
                    {
                        ChangeStateAction();
                    });
                }
                return changeStateCommand;
            }
        }

        /// <summary>
        /// Stopping asks for confirmation and sends kStopService only on OK; starting sends
        /// kStartService without asking. ServiceState is not changed here and follows the service's
        /// own report through UpdateServiceState.
        /// </summary>
        public void ChangeStateAction()
        {
            if (ServiceState)
            {
                MessageBoxResult result = System.Windows.MessageBox.Show(I18nStrings.kStopServiceInfo, I18nStrings.MainQuitTip,
                    MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    Utils.LoggerDebug("In FloatViewModel,send stop service message");
                    Messenger.Default.Send(MessengerConfig.kStopService, MessengerConfig.kServiceToken);
                }
            }
            else
            {
                Utils.LoggerDebug("In FloatViewModel,send start service message");
                Messenger.Default.Send(MessengerConfig.kStartService, MessengerConfig.kServiceToken);
            }
        }

        private int regNum = 0;
        public int RegNum
        {
            get { return regNum; }
            set
            {
                regNum = value;
                RaisePropertyChanged("RegNum");
            }
        }

        /// <summary>
        /// Codes not yet scanned: items in the code window plus codes queued. AddModelToQRImgList
        /// recomputes it and the mode, delete and quit paths set it to zero. Those paths save only
        /// when it is above 0.
        /// </summary>
        private int notQRScanNum = 0;
        public int NotScanedNum
        {
            get { return notQRScanNum; }
            set
            {
                notQRScanNum = value;
                RaisePropertyChanged("NotScanedNum");
            }
        }

        /// <summary>
        /// Switches between mode 0, with the code window open and the float window at HasQRHeight,
        /// and mode 1, with the code window disposed and the float window at NoQRHeight. It does
        /// nothing when the local copy already equals GlobalValues.QRIndexMode or when no
        /// FloatWindow is open; the copy then stays unchanged, so a later message tries the switch
        /// again.
        /// </summary>
        private void ChangeModeToAction(string o)
        {
            Console.WriteLine("-----ChangeModeToAction-----------------");
            if (GlobalValues.QRIndexMode == QRIndexMode)
            {
                return;
            }

            foreach (Window window in Application.Current.Windows)
            {
                System.Console.WriteLine("window == {0}", window.ToString());
                if (window.GetType() == typeof(FloatWindow))
                {
                    System.Console.WriteLine("window == floatWindow");

                    if (GlobalValues.QRIndexMode == 1)
                    {
                        FloatQRWindow floatQRWindow = GetFloatQRWindow();
                        if (floatQRWindow == null)
                        {
                            return;
                        }
                        bool savedPending = false;
                        // Pending codes are saved only when there are some, the output directory
                        // path is non-empty and Utils.CheckOutputDir returns an empty string for
                        // it; otherwise they are cleared below without being written.
                        if (NotScanedNum > 0 && string.IsNullOrEmpty(Utils.CheckOutputDir(GlobalValues.OutputDirPath)) && !string.IsNullOrEmpty(GlobalValues.OutputDirPath))
                        {
                            List<FloatQRViewModel> noHandleModels = floatQRWindow.GetNotHandleQRModels();
                            noHandleModels.AddRange(QRTextModelList);
                            foreach (FloatQRViewModel viewModel in noHandleModels)
                            {
                                Service.RegService.SaveToTxt(viewModel.qrContent, viewModel.filename, viewModel.id);
                            }
                            savedPending = true;
                        }
                        // The local mode changes only after the code window is found, so a missing
                        // window leaves the switch to be tried again.
                        QRIndexMode = 1;
                        floatQRWindow.Dispose();
                        NotScanedNum = 0;
                        QRTextModelList.RemoveRange(0, QRTextModelList.Count);

                        FloatWindow floatWindow = window as FloatWindow;
                        if (floatWindow != null)
                        {
                            floatWindow.Height = FloatWindowValue.NoQRHeight;
                        }

                        // The message comes after the window work and appears only when codes were
                        // actually written out.
                        if (savedPending)
                        {
                            System.Windows.MessageBox.Show(Application.Current.MainWindow, I18nStrings.QRNotHandleMessage);
                        }
                    }
                    else
                    {
                        // NotScanedNum drops to 0 even if the reopened window still holds items;
                        // the next AddModelToQRImgList call recomputes it from the panel and the
                        // queue.
                        QRIndexMode = 0;
                        NotScanedNum = 0;

                        FloatWindow floatWindow = window as FloatWindow;
                        if (floatWindow != null)
                        {
                            floatWindow.Height = FloatWindowValue.HasQRHeight;
                        }

                        // An open code window is shown again rather than a second one being
                        // created; a new window is built only when none is found.
                        FloatQRWindow openQRWindow = GetFloatQRWindow();
                        if (openQRWindow == null)
                        {
                            FloatQRWindow floatQRWindow = new FloatQRWindow();
                            floatQRWindow.Show();
                        }
                        else
                        {
                            openQRWindow.Show();
                        }
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Used when leaving the panel. In mode 0 it saves every pending code without checking the
        /// output directory, disposes the code window and clears the queue. In mode 1, or when no
        /// code window is open, it does nothing.
        /// </summary>
        public void ChangeAndQuitAction()
        {
            if (GlobalValues.QRIndexMode == 0)
            {
                FloatQRWindow floatQRWindow = GetFloatQRWindow();
                if (floatQRWindow == null)
                {
                    return;
                }
                if (NotScanedNum > 0)
                {
                    List<FloatQRViewModel> noHandleModels = floatQRWindow.GetNotHandleQRModels();
                    noHandleModels.AddRange(QRTextModelList);
                    foreach (FloatQRViewModel viewModel in noHandleModels)
                    {
                        Service.RegService.SaveToTxt(viewModel.qrContent, viewModel.filename, viewModel.id);
                    }
                }
                // Disposal comes after GetNotHandleQRModels because the pending items are read
                // from the window first.
                floatQRWindow.Dispose();

                NotScanedNum = 0;
                QRTextModelList.RemoveRange(0, QRTextModelList.Count);
            }
        }

        private RelayCommand showCommand;
        /// <summary>
        /// 显示窗口
        /// </summary>
        public RelayCommand ShowCommand
        {
            get
            {
                if (showCommand == null)
                {
                    showCommand = new RelayCommand(() =>
                    {
                        ShowAction(); ;
                    });
                }
                return showCommand;
            }
        }

        public void ShowAction()
        {
            System.Console.WriteLine("ShowAction");
            Utils.ShowAction();
        }

        private RelayCommand useCommand;
        /// <summary>
        /// 显示使用说明窗口
        /// </summary>
        public RelayCommand UseCommand
        {
            get
            {
                if (useCommand == null)
                {
                    useCommand = new RelayCommand(() =>
                    {
                        UseAction();
                    });
                }
                return useCommand;
            }
        }

        /// <summary>
        /// Reuses an open UsageWindow if one exists, so repeated clicks bring one window forward.
        /// Any exception is passed to UploadHandleError instead of escaping the command.
        /// </summary>
        public void UseAction()
        {
            try
            {
                System.Console.WriteLine("UseAction ==");
                UsageWindow usageWindow = null;
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType() == typeof(UsageWindow))
                    {
                        usageWindow = window as UsageWindow;
                        break;
                    }
                }
                if (usageWindow == null)
                {
                    usageWindow = new UsageWindow();
                }
                System.Console.WriteLine("usageWindow != null");
                // Restoring from Minimized before Show and Activate makes a minimized usage window
                // visible again.
                usageWindow.WindowState = WindowState.Normal;
                usageWindow.Show();
                usageWindow.Activate();
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("FloatViewModel", "UseAction", e);
            }
        }

        private RelayCommand quitCommand;
        /// <summary>
        /// 退出
        /// </summary>
        public RelayCommand QuitCommand
        {
            get
            {
                if (quitCommand == null)
                {
                    quitCommand = new RelayCommand(() =>
                    {
                        QuitAction(); ;
                    });
                }
                return quitCommand;
            }
        }

        /// <summary>
        /// Quits only after the user confirms in a box owned by the FloatWindow; with no
        /// FloatWindow open the command does nothing. On OK it disposes every FloatQRWindow, closes
        /// the main window if there is one, then calls Utils.ApplicationShutDown.
        /// </summary>
        public void QuitAction()
        {
            try
            {
                FloatWindow floatWindow = null;
                foreach (Window window in Application.Current.Windows)
                {
                    if (window.GetType() == typeof(FloatWindow))
                    {
                        System.Console.WriteLine("window == floatWindow");
                        floatWindow = window as FloatWindow;
                        break;
                    }
                }
                Utils.LoggerDebug("Click the QuitAction");
                if (floatWindow != null)
                {
                    MessageBoxResult result = System.Windows.MessageBox.Show(floatWindow, I18nStrings.MainQuitMessageTip, I18nStrings.MainQuitTip, MessageBoxButton.OKCancel);
                    if (result == MessageBoxResult.OK)
                    {
                        // The loop has no break, so every FloatQRWindow found is disposed, not
                        // just the first.
                        foreach (Window window in Application.Current.Windows)
                        {
                            System.Console.WriteLine("window == {0}", window.ToString());
                            if (window.GetType() == typeof(FloatQRWindow))
                            {
                                System.Console.WriteLine("window == floatWindow");
                                ((FloatQRWindow)window).Dispose();
                            }
                        }

                        if (Application.Current.MainWindow != null)
                        {
                            Application.Current.MainWindow.Close();
                        }

                        Utils.LoggerDebug("Shutdown");
                        Utils.ApplicationShutDown();
                    }
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "QuitAction error", e);
            }
        }

        /// <summary>
        /// The payload must be a FloatQRItem whose DataContext is a FloatQRViewModel, otherwise it
        /// is ignored. The code text goes to the clipboard and the item animates out. After
        /// AnimationUtils.kRemoveTime it leaves its panel and the next queued code takes its place,
        /// while the code's id is reported to the server in the background.
        /// </summary>
        private void RemoveFloatQRAction(Object o)
        {
            FloatQRItem qRItem = o as FloatQRItem;
            if (qRItem == null)
            {
                return;
            }

            FloatQRViewModel viewModel = qRItem.DataContext as FloatQRViewModel;
            if (viewModel == null)
            {
                return;
            }

            if (isScaning)
            {
                return;
            }
            isScaning = true;
            try
            {
                // A clipboard failure is reported and swallowed, so the item is still removed and
                // reported.
                Clipboard.SetText(viewModel.qrContent, TextDataFormat.Text);
            }
            catch (Exception e)
            {
                Tortabex.Common.Utils.UploadHandleError("FloatViewModel", "RemoveFloatQRAction", e);
            }

            AnimationUtils.RemoveAnimation(qRItem);
            isScaning = false;
            // Read now: the removal below clears viewModel while the report may still be queued.
            string scanId = viewModel.id;

            // A separate thread waits out the animation so the UI thread is not blocked; the panel
            // change itself is marshalled back through the dispatcher.
            Thread thread = new Thread(() =>
            {
                 Thread.Sleep(AnimationUtils.kRemoveTime);
                Application.Current.Dispatcher.Invoke(delegate
                {
                    Panel panel = qRItem.Parent as Panel;
                    if (panel != null)
                    {
                        panel.Children.Remove(qRItem);
                    }
                    qRItem = null;
                    viewModel = null;
                    // Removing the item frees a slot, so the front of the queue can move into the
                    // window and NotScanedNum is recomputed.
                    AddModelToQRImgList();
                });
            });
            thread.Start();

            // 非阻塞的方法
            System.Threading.Tasks.Task.Run(() =>
            {
                // Runs on the thread pool, so blocking on Result here waits only for this request.
                // A null result is only logged and is not retried.
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["id"] = scanId;
                WebResponse<List<NoneResult>> response = NetworkApi<List<NoneResult>>.Instance.ExecuteFunc(() =>
                {
                    return NetworkApi<List<NoneResult>>.Instance.RequestData(Config.kAsyncQRScanURL(), data);
                }).Result;
                if (response.result == null)
                {
                    Utils.LoggerDebug("QRScan fail");
                    return;
                }
                return;
            });
        }

        /// <summary>
        /// OCRRegService calls this with a batch. Each code is queued on the UI thread and offered
        /// to the window, then the calling thread waits 1.5 seconds. A batch of three returns after
        /// about 4.5 seconds, and while slots are free the codes appear roughly 1.5 seconds apart.
        /// </summary>
        public void AddQRTextModelList(List<FloatQRViewModel> models)
        {
            foreach (FloatQRViewModel viewModel in models)
            {
                // Added on the UI thread, where the window takes codes from the list and Dispose
                // nulls it; a code arriving after Dispose is dropped.
                Application.Current.Dispatcher.Invoke(delegate { QRTextModelList?.Add(viewModel); });
                AddModelToQRImgList();
                Task.Run(TaskDelay).Wait();
            }
        }

        /// <summary>
        /// Fixed 1500 ms pause that spaces out incoming codes.
        /// </summary>
        public static async Task TaskDelay()
        {
            await Task.Delay(1500);
        }

        /// <summary>
        /// Moves at most one code per call from the front of the queue into the window. It then
        /// sets NotScanedNum to the items shown plus the items queued: three shown and two queued
        /// gives 5, and those two wait for removals to free a slot.
        /// </summary>
        private void AddModelToQRImgList()
        {
            Application.Current.Dispatcher.Invoke(delegate
                {
                    Tortabex.Views.FloatQRWindow floatQRWindow = GetFloatQRWindow();
                    // After Dispose the list is null; a code window found then belongs to a newer
                    // panel.
                    if (floatQRWindow == null || QRTextModelList == null)
                    {
                        return;
                    }
                    if (QRTextModelList.Count > 0 && floatQRWindow.GetPanelChildrenCount() < 3)
                    {
                        FloatQRViewModel viewModel = QRTextModelList.First();
                        QRTextModelList.RemoveAt(0);
                        if (floatQRWindow != null)
                        {
                            floatQRWindow.AddNewItem(viewModel);

                            // 提置顶层
                            FloatWindow floatWindow = GetFloatWindow();
                            if (floatWindow != null)
                            {
                                // Clearing Topmost and setting it again re-applies the top-most
                                // state to the float window after the new item is shown.
                                floatWindow.Topmost = false;
                            }
                            if (floatWindow != null)
                            {
                                floatWindow.Topmost = true;
                            }
                        }
                    }
                    NotScanedNum = floatQRWindow.GetPanelChildrenCount() + QRTextModelList.Count;
                });
        }

        // 监测网络
        private System.Timers.Timer NetworkOKTimer;
        /// <summary>
        /// Keeps ticks from overlapping: a tick that finds a poll still running returns at once,
        /// and the flag is cleared when each poll ends.
        /// </summary>
        private bool isNetworkOKRequesting = false;
        private void StartListenNetworkState()
        {
            try
            {
                NetworkOKTimer = new System.Timers.Timer();
                // Starts at one minute; a reply with pollSelfMs above 100 replaces this interval.
                NetworkOKTimer.Interval = 60 * 1000;
                NetworkOKTimer.Elapsed += new ElapsedEventHandler(NetworkOKTimer_Elapsed);
                NetworkOKTimer.Enabled = true;
                NetworkOKTimer.AutoReset = true;
                NetworkOKTimer.Start();
                // Polls once right away on the calling thread instead of waiting for the first
                // interval.
                NetworkOKTimer_Elapsed(NetworkOKTimer, null);
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("FloatViewModel", "StartListenNetworkState", e);
            }
        }

        /// <summary>
        /// Does nothing when no timer exists, so calling it again after Dispose has no effect.
        /// </summary>
        private void StopListenNetworkState()
        {
            System.Console.WriteLine("-=-----StopListenNetworkState");
            if (NetworkOKTimer != null)
            {
                NetworkOKTimer.Close();
                NetworkOKTimer.Dispose();
                NetworkOKTimer = null;
            }
        }

        private void NetworkOKTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on pool threads, so without this check a slow
            // request could overlap the next tick.
            if (isNetworkOKRequesting)
            {
                return;
            }
            isNetworkOKRequesting = true;
            try
            {
                // Blocks this pool thread until the status request finishes. Dispatcher.Invoke
                // then handles the reply on the UI thread and also waits, so the flag stays raised
                // until handling ends.
                NetworkStatusModel statusModel = NetworkApi<NetworkStatusModel>.Instance.RequestData(Config.kPollURL(), null).Result.result;

                System.Windows.Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    // NetState becomes false for a missing reply, a missing maintenance block or
                    // maintenance status true. It returns to true only when a later reply has
                    // maintenance status false. A normal reply while it is already true changes
                    // nothing and raises no notification.
                    if (statusModel == null)
                    {
                        NetState = false;


                        Tortabex.Common.Utils.LoggerDebug("The statusModel is null,NetState is false");
                    }
                    else if (statusModel.maintenance == null)
                    {
                        NetState = false;

                        Tortabex.Common.Utils.LoggerDebug("The statusModel.maintenance is null,  NetState is false");
                    }
                    else if (statusModel.maintenance.status == true)
                    {
                        NetState = false;

                        Tortabex.Common.Utils.LoggerDebug("The statusModel.maintenance.status is true, NetState is false");
                    }
                    else if (NetState == false)
                    {
                        NetState = true;

                        Tortabex.Common.Utils.LoggerDebug("The statusModel.maintenance.status is false, NetState from false to true");
                    }
                
                    // With a maintenance block present, a non-empty error message is broadcast,
                    // and otherwise an empty string is sent on the same token; with no maintenance
                    // block nothing is sent.
                    if(statusModel != null && statusModel.maintenance != null)
                    {
                        if (statusModel.maintenance.errorMsg != null && !string.IsNullOrEmpty(statusModel.maintenance.errorMsg.content))
                        {
                            Tortabex.Common.Utils.LoggerDebug("The errMsg content is " + statusModel.maintenance.errorMsg.content);
                            Messenger.Default.Send(statusModel.maintenance.errorMsg.content, MessengerConfig.kErrorMessageToken);
                        }
                        else
                        {
                            Messenger.Default.Send("", MessengerConfig.kErrorMessageToken);
                        }
                    }
                

                    // Logs are uploaded only when the server lists at least one log date.
                    if (statusModel != null && statusModel.logDate != null && statusModel.logDate.Count > 0)
                    {
                        Utils.UploadLogFiles(statusModel.logDate);
                    }

                    // 根据活跃时间，修改自己的刷新时间
                    if (statusModel != null && statusModel.activeMs >= 100)
                    {
                        System.Console.WriteLine(string.Format("statusModel.activeMs = {0}", statusModel.activeMs));
                        Tortabex.Service.OCRRegService.Instance.UpdateRegIntervalAction(statusModel.activeMs);
                    }

                    // 修改Timerinterval
                    if (statusModel != null && statusModel.pollSelfMs > 100)
                    {
                        System.Console.WriteLine(string.Format("statusModel.pollSelfMs = {0}", statusModel.pollSelfMs));
                        if (NetworkOKTimer != null)
                        {
                            if (NetworkOKTimer.Interval != statusModel.pollSelfMs)
                            {
                                NetworkOKTimer.Interval = statusModel.pollSelfMs;
                                Utils.LoggerDebug(string.Format("The new pollSelf is  {0}", statusModel.pollSelfMs));
                            }
                        }
                    }

                    // 更新时间
                    if (statusModel != null && statusModel.serverTimeMs != 0)
                    {
                        // A nonzero server time replaces the shared clock, and ServerTimer then
                        // adds 1000 each second until the next poll.
                        GlobalValues.kUseServerTimeMs = statusModel.serverTimeMs;
                    }

                    // 判断是否上传失败的PDF
                    if (statusModel != null && statusModel.failedUploadSwitch)
                    {
                        UploadErrorPdfService.UploadErrorPdf();
                    }

                    if (statusModel != null && statusModel.qrList != null && statusModel.qrList.Count > 0)
                    {
                        SecretService.ZipImgFile(statusModel.merge);
                        Tortabex.Common.Utils.LoggerDebug(string.Format("In passive, qrList count is  {0}", statusModel.qrList.Count));
                        // HandleQRListResponse returns the ids it handled; only those are
                        // acknowledged to the server and then removed through TaskIdUtils.
                        List<string> successIds = OCRRegService.Instance.HandleQRListResponse(statusModel.qrList);
                        Tortabex.Common.Utils.LoggerDebug("In passive, noticeDownload successIds  is  " + Newtonsoft.Json.JsonConvert.SerializeObject(successIds));
                    
                        if (successIds.Count > 0)
                        {
                            // 更新下统计和月度统计
                            OCRRegService.Instance.RefreashStatisticsAndHistory(false);
                            // The acknowledgement carries the ids, the current shared server time
                            // and isFast set to false.
                            Dictionary<string, object> noticeDownloadedData = new Dictionary<string, object>() {
                                        { "ids", successIds },
                                        { "serverTimeMs", GlobalValues.kUseServerTimeMs},
                                        {"isFast", false},
                                    };
                            // 通知服务器已下载成功了
                            WebResponse<List<NoneResult>> noticeDownloadResponse = NetworkApi<List<NoneResult>>.Instance.ExecuteFunc(() =>
                            {
                                return NetworkApi<List<NoneResult>>.Instance.RequestData(
                                  Config.kAsyncNoticeDownloadURL(), noticeDownloadedData);

                            }).Result;
                            // If the acknowledgement gets no result, the task ids are not deleted.
                            if (noticeDownloadResponse.result == null)
                            {
                                isNetworkOKRequesting = false;
                                return;
                            }

                            // 删除掉taskid
                            isNetworkOKRequesting = false;
                            Tortabex.Common.Utils.LoggerDebug("In passive, delete taskIds, taskIds is  " + Newtonsoft.Json.JsonConvert.SerializeObject(successIds));
                            // Ids are deleted only after the server has acknowledged them.
                            TaskIdUtils.Delete(successIds);
                            return;
                        }
                        else
                        {
                            isNetworkOKRequesting = false;
                            return;
                        }
                    }
                    else
                    {
                        isNetworkOKRequesting = false;
                        return;
                    }
                }));
            }
            finally
            {
                // Cleared also when the request or the handling throws, so later polls still run.
                isNetworkOKRequesting = false;
            }
        }


        // 修改当前的时间
        private System.Timers.Timer ServerTimer;
        /// <summary>
        /// Ticks every second on a pool thread and keeps running until StopUpdateServerTimer.
        /// </summary>
        private void StartUpdateServerTimer()
        {
            try
            {
                ServerTimer = new System.Timers.Timer();
                ServerTimer.Interval = 1000;
                ServerTimer.Elapsed += new ElapsedEventHandler(ServerTimer_Elapsed);
                ServerTimer.Enabled = true;
                ServerTimer.Start();
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("FloatViewModel", "StartUpdateServerTimer", e);
            }
        }

        private void StopUpdateServerTimer()
        {
            Utils.LoggerDebug("StopUpdateServerTimer");
            if (ServerTimer != null)
            {
                ServerTimer.Close();
                ServerTimer.Dispose();
                ServerTimer = null;
            }
        }

        private void ServerTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Adds a fixed 1000 per tick whatever time actually passed; a server time of 1,000,000
            // becomes 1,003,000 after three ticks.
            GlobalValues.kUseServerTimeMs = GlobalValues.kUseServerTimeMs + 1000;
        }
    }
}
