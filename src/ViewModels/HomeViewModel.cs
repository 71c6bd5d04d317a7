/*
 * Drives the home screen: a short log console, the OCR registration status, a usage and quota
 * banner, and a prescription list fetched from the server and filtered by read state. The
 * constructor starts a list request, copies any status the OCRRegService singleton already holds,
 * attaches four handlers to that service, and then asks it to reload the prescription counts.
 * Handler work that touches the bound collections or the banner properties is queued onto the WPF
 * dispatcher. Dispose nulls the collections before detaching the handlers, and the dispatcher
 * callbacks for the log and the list check for that null before they touch anything.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.Service;
using Tortabex.Views;

namespace Tortabex.ViewModels
{
    using AddToLogDelegate = OCRRegService.AddToLogDelegate;
    using UpdateRegStatusDelegate = OCRRegService.UpdateRegStatusDelegate;
    using NoticeRefreashDelegate = OCRRegService.NoticeRefreashDelegate;
    using ShowRegTotalDelegate = OCRRegService.ShowRegTotalDelegate;

    public class HomeViewModel : ViewModelBase
    {
        private RelayCommand listRefreashCommand;
        private RelayCommand<String> listConditionCommand;

        /// <summary>
        /// -1 means no row is selected; the RowSelectedIndx setter opens nothing for -1 or for any
        /// index past the end of ItemModels.
        /// </summary>
        private int rowSelectedIndex = -1;

        private ObservableCollection<HomeLogModel> logList = new ObservableCollection<HomeLogModel>();

        //閲覧済みか未読みか
        private StatusType mStatusType = StatusType.NotRead;

        //listItemModel的入口文件
        private ObservableCollection<ListItemModel> itemModels = new ObservableCollection<ListItemModel>();

        /// <summary>
        /// Set true when the list request gets FrequentlyCode back, and reset to false after any
        /// other reply that is handled to the end.
        /// </summary>
        private bool listFrequently;//リクエストが多いか

        //OCRの処理状態
        private HomeRegStatusModel regStatusModel = new HomeRegStatusModel();

        private bool isShowNew;
        /// <summary>
        /// These flags and the "枚" texts below keep their defaults until RegTotalDelegate receives
        /// a model whose display is true.
        /// </summary>
        private bool isDisplay,isShowBanner;
        private string bannerMess = "";
        private string usedNum = "0枚";
        /// <summary>
        /// Starts true, so the quota row shows until a model with a quota of 0 arrives.
        /// </summary>
        private bool isShowQuota = true;
        private string quotaNum = "0枚";

        /****  OCR regsitor console  ***/
        public PrescriptionNumModel mPreNumModel { set; get; }

        public HomeViewModel()
        {
            Utils.LoggerDebug("HomeViewModel init");
            // The request runs on a pool thread, so the constructor continues at once; the reply
            // fills ItemModels later on the dispatcher.
            RequestList();
            //それからOcrConsole
            if (OCRRegService.Instance.mRegStatusModel != null)
            {
                // Starts the status panel from the service's current numbers instead of the empty
                // default model. If the service holds no model yet, the default stays until the
                // first status callback.
                UpdateRegStatus(OCRRegService.Instance.mRegStatusModel);
            }
            Console.WriteLine(string.Format("GlobalValues.InputDirPath = {0}, outputDir = {1} qrMode = {2} ",
                GlobalValues.InputDirPath, GlobalValues.OutputDirPath, GlobalValues.QRIndexMode));

            // Each handler attached here is detached in Dispose; until then the singleton's
            // delegates keep this instance reachable.
            OCRRegService mService = OCRRegService.Instance;
            //コンソールのログUIリフレッシュの受付
            mService.LogDelegate += new AddToLogDelegate(AddToLogList);
            //ステータスUIリフレッシュの受付
            mService.RegStatusDelegate += new UpdateRegStatusDelegate(UpdateRegStatus);
            //処方箋状態リフレッシュの受付
            mService.RefreashDelegate += new NoticeRefreashDelegate(RefreashHistory);


            //38残の枚数
            mService.RegTotalDelegate += new ShowRegTotalDelegate(RegTotalDelegate);
            // Called after RegTotalDelegate is attached, so a count it reports through that
            // delegate reaches this instance.
            mService.ReloadPrescriptionNumModel();
        }

        //主要用来显示用的
        public void RegTotalDelegate(PrescriptionNumModel model)
        {
            // A null model leaves the banner and quota properties as they were.
            if (model == null)
            {
                return;
            }
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                IsDisplay = model.display;
                // When display is false only IsDisplay changes, and the banner and quota values
                // keep whatever the previous model set. Example: used 12 and quota 0 give UsedNum
                // "12枚", IsShowQuota false and QuotaNum "0枚".
                if (IsDisplay)
                {
                    IsShowBanner = !string.IsNullOrEmpty(model.bannerNotice);
                    BannerMess = model.bannerNotice;
                    UsedNum = string.Format("{0}枚", model.used);
                    IsShowQuota = model.quota != 0 ? true : false;
                    QuotaNum = string.Format("{0}枚", model.quota);
                }
            });
        }


        //ログコンソールに仕事ログを返す
        private void AddToLogList(String fileName, String timeString, String message, String patient = "")
        {
            // The try covers only queuing the work; the lambda runs later on the dispatcher,
            // outside this block.
            try
            {
                Application.Current.Dispatcher.InvokeAsync(() =>
                {


                    // A callback queued before Dispose finds the list nulled and is dropped.
                    if (!String.IsNullOrEmpty(message) && LogList != null)
                    {

                        // Keeps at most 15 entries, newest first. At 15 the last and oldest entry
                        // is dropped before the new one goes in at index 0, so the count stays at
                        // 15. An empty message adds nothing.
                        if (LogList.Count == 15)
                        {
                            LogList.RemoveAt(LogList.Count - 1);
                        }
                        HomeLogModel model = new HomeLogModel(fileName, timeString, message);
                        //患者の名前
                        if (string.IsNullOrEmpty(patient))
                        {
                            // A missing patient gives an empty name; any other value is shown with
                            // a prefix, so patient X becomes 患者：X.
                            model.patientName = "";
                        }
                        else
                        {
                            model.patientName = "患者：" + patient;
                        }
                        LogList.Insert(0, model);
                    }
                });
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("HomeViewModel", "AddToLogList", e);
            }
        }

        //通知画面排列状态刷新
        private void RefreashHistory()
        {
            // Only raises the new-items flag; the list itself is not reloaded here, and the next
            // RequestList clears the flag.
            IsShowNew = true;
        }


        //上のステータスの更新
        public void UpdateRegStatus(HomeRegStatusModel fromRegStatusModel)
        {
            Console.WriteLine(string.Format("UpdateRegStatus ==  {0}", fromRegStatusModel.totalNum));
            // Replacing the whole model raises one change for RegStatusModel, so bindings reread
            // every field of the new object.
            RegStatusModel = fromRegStatusModel;
        }


        /// <summary>
        /// Call this once, when the view goes away. Afterwards LogList, ItemModels and
        /// RegStatusModel are null, so DeleteAll and selecting a row can no longer be used.
        /// </summary>
        public void Dispose()
        {
            // The collections are nulled before the handlers are removed; a callback already
            // queued on the dispatcher finds them null and does nothing.
            LogList = null;
            ItemModels = null;
            RegStatusModel = null;

            //viewがunloaded時、一つごとに做し掃除
            Messenger.Default.Unregister(this);
            OCRRegService mService = OCRRegService.Instance;

            // A new delegate over the same target and method compares equal to the one added in
            // the constructor, so each removal detaches the original.
            mService.LogDelegate -= new AddToLogDelegate(AddToLogList);
            mService.RefreashDelegate -= new NoticeRefreashDelegate(RefreashHistory);
            mService.RegStatusDelegate -= new UpdateRegStatusDelegate(UpdateRegStatus);

            mService.RegTotalDelegate -= new ShowRegTotalDelegate(RegTotalDelegate);
        }

        /// <summary>
        /// Empties the log and the list and swaps in a blank status model; it needs the collections
        /// that exist before Dispose.
        /// </summary>
        public void DeleteAll()
        {

            LogList.Clear();

            ItemModels.Clear();
            RegStatusModel = new HomeRegStatusModel();
        }

        public int RowSelectedIndx
        {
            set
            {
                
                rowSelectedIndex = value;
                // The change is raised before the checks, so the view sees the new index even when
                // nothing opens.
                RaisePropertyChanged("RowSelectedIndx");
                if (rowSelectedIndex != -1 && rowSelectedIndex < ItemModels.Count)
                {
                    ListItemModel model = ItemModels[rowSelectedIndex];
                    // Skeleton rows are the loading placeholders added by RefreashAction and
                    // ConditionAction, and selecting one opens nothing.
                    if (!model.IsShowSkeleton)
                    {
                        // A status of 4 is changed to 5 on the item before its detail page opens;
                        // any other status stays as it is.
                        if (model.Status == 4)
                        {
                            model.Status = 5;
                        }

                        (Application.Current.MainWindow as MainTabWindow).ShowWebViewDetail(model.detailsLink, RouterBack.Close);

                    }
                }
            }
            get => rowSelectedIndex;
        }


        public ObservableCollection<HomeLogModel> LogList
        {
            set
            {
                logList = value;
                RaisePropertyChanged("LogList");
            }
            get => logList;
        }

        //记录列表的列表
        public ObservableCollection<ListItemModel> ItemModels
        {
            set
            {
                itemModels = value;
                RaisePropertyChanged("ItemModels");
            }
            get => itemModels;
        }

        public RelayCommand ListRefreashCommand
        {
            get
            {
                if (listRefreashCommand == null)
                {
                    // Built on the first read and reused for every later binding.
                    listRefreashCommand = new RelayCommand(() =>
                    {
                        RefreashAction();
                    }, false);
                }
                return listRefreashCommand;
            }
        }
        private void RefreashAction()
        {

            // Ten placeholder rows stand in until the reply clears the list. If the reply is
            // discarded or carries the cancel code, they stay.
            ItemModels.Clear();
            for (int i = 0; i < 10; i++)
            {
                ListItemModel item = new ListItemModel();
                item.IsShowSkeleton = true;
                ItemModels.Add(item);
            }
            RequestList();
        }

        public RelayCommand<String> ListConditionCommand
        {
            get
            {
                if (listConditionCommand == null)
                {
                    listConditionCommand = new RelayCommand<String>((t) => { ConditionAction(t); }, false);
                }
                return listConditionCommand;
            }
        }

        /// <summary>
        /// The literal 閲覧済 selects read items; any other value, null included, selects unread ones.
        /// </summary>
        private void ConditionAction(String par)
        {
            if (par == "閲覧済")
            {
                mStatusType = StatusType.HasRead;
            }
            else
            {
                mStatusType = StatusType.NotRead;
            }
            ItemModels.Clear();
            for (int i = 0; i < 10; i++)
            {
                ListItemModel item = new ListItemModel();
                item.IsShowSkeleton = true;
                ItemModels.Add(item);
            }
            // This request captures the new filter, so a reply still pending for the old filter is
            // discarded when it arrives.
            RequestList();
        }


        //0枚、処理中枚数
        public HomeRegStatusModel RegStatusModel
        {
            set
            {
                regStatusModel = value;
                RaisePropertyChanged("RegStatusModel");
            }
            get => regStatusModel;
        }

        //リクエストが多いか
        public bool ListFrequently
        {
            set
            {
                listFrequently = value;
                RaisePropertyChanged("ListFrequently");
            }
            get => listFrequently;
        }

        //新しい処方箋
        public bool IsShowNew
        {
            set
            {
                isShowNew = value;
                RaisePropertyChanged("IsShowNew");
            }
            get => isShowNew;
        }

        /********* request api *********/
        //リストリクエスト
        public void RequestList()
        {
            // Each request clears the new-prescriptions flag that RefreashHistory raises.
            IsShowNew = false;
            // The filter is read here, on the calling thread, so the reply can be matched to it.
            StatusType status = mStatusType;
            //リクエストパラメータ
            System.Threading.Tasks.Task.Run(() =>
            {
                // status goes out as the StatusType value captured above, and sortTime is set to
                // desc.
                Dictionary<string, object> data = new Dictionary<string, object> {
                    { "status", status},
                    { "sortTime", "desc"},
                };
                // Result blocks this pool thread until the reply arrives; the UI thread is not
                // held.
                WebResponse<PrescriptionListResult> rsp = NetworkApi<PrescriptionListResult>.Instance
                    .RequestData(Config.kAsyncListURL(), data).Result;

                // Invoke is synchronous, so the pool thread waits until the list has been updated.
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // A reply arriving after Dispose has no list to fill, and a reply for a filter
                    // changed since is left to the request that change started.
                    if (ItemModels == null || status != mStatusType)
                    {
                        return;
                    }
                    // A cancelled request leaves both the list and ListFrequently as they are.
                    if (rsp.code == ErrorCode.CancelRequestCode) //取消网络请求
                    {
                        Utils.LoggerDebug("Home List ErrorCode is CancelRequestCode");
                        return;
                    }
                    else if (rsp.code == ErrorCode.FrequentlyCode)
                    {
                        Utils.LoggerDebug("Home List ErrorCode is FrequentlyCode");
                        // When there have been too many requests, the list is emptied and
                        // ListFrequently is raised instead of showing rows.
                        ItemModels.Clear();
                        ListFrequently = true;
                        return;
                    }
                    PrescriptionListResult result = rsp.result;
                    // A null result keeps the current rows, placeholders included, and is only
                    // logged; ListFrequently still drops to false below.
                    if (result != null)
                    {
                        List<ListItemModel> models = result.list;
                        // A null or empty list from the server leaves ItemModels empty.
                        ItemModels.Clear();
                        if (models != null && models.Count > 0)
                        {
                            foreach (ListItemModel item in models)
                            {
                                ItemModels.Add(item);
                            }
                        }
                    }
                    else
                    {
                        Console.WriteLine("---model 返回为空");
                    }
                    ListFrequently = false;
                }));
            });
        }

        /// <summary>
        /// In this class the banner properties from here down are written only by RegTotalDelegate.
        /// </summary>
        public bool IsDisplay
        {
            set
            {
                isDisplay = value;
                RaisePropertyChanged("IsDisplay");
            }
            get => isDisplay;
        }
        public bool IsShowBanner
        {
            set
            {
                isShowBanner = value;
                RaisePropertyChanged("IsShowBanner");
            }
            get => isShowBanner;
        }

        public string BannerMess
        {
            set {
                bannerMess = value;
                RaisePropertyChanged("BannerMess");
            }
            get => bannerMess;
        }

        public string UsedNum
        {
            set
            {
                usedNum = value;
                RaisePropertyChanged("UsedNum");
            }
            get => usedNum;
        }

        public bool IsShowQuota
        {
            set
            {
                isShowQuota = value;
                RaisePropertyChanged("IsShowQuota");
            }
            get => isShowQuota;
        }

        public string QuotaNum
        {
            set
            {
                quotaNum = value;
                RaisePropertyChanged("QuotaNum");
            }
            get => quotaNum;
        }

    }
}
