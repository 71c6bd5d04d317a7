/*
 * Watches an input folder for scanned PDF, TIFF, JPEG and PNG files and pushes each one through QR
 * reading, a server apply request and per-page image uploads. A watcher event waits until the file
 * is unlocked and then queues a task. That task picks the image, TIFF or PDF path, which recognize
 * each kept page, group QR fragments and queue uploads on UploadTaskQueue. Page and task ids live
 * in the static TaskIdUtils, where UploadQuery re-uploads missing pages and a timer polls finished
 * QR results into text files or the float window. InitServiceAction must run first to start the
 * watcher, the timers and the messenger registration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.ViewModels;
using Tortabex.Views;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Newtonsoft.Json;
using GalaSoft.MvvmLight.Messaging;
using System.Drawing;
using System.Threading.Tasks;
using Spire.Pdf;
using System.Threading;
using Application = System.Windows.Application;
using System.Linq;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Net.NetworkInformation;
using System.Security.Principal;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Windows.Threading;
namespace Tortabex.Service
{
    /// <summary>
    /// There is a single shared instance, built by the private constructor and the static readonly
    /// field. Its events are the only channel to the view layer: log lines, totals, float QR
    /// entries, refresh, service state and registration status. Several of these events are raised
    /// from pool, timer or watcher threads, so a handler that touches WPF controls has to marshal
    /// to the UI thread itself.
    /// </summary>
    public class OCRRegService
    {
        /// <summary>
        /// Raised for each file or page step with a display name, a time string from Utils, a
        /// localized message from I18nStrings and an optional patient name, which defaults to an
        /// empty string.
        /// </summary>
        public delegate void AddToLogDelegate(string fileName, string timeStamp, String message, String patient = "");
        public event AddToLogDelegate LogDelegate;
        /// <summary>
        /// Receives the prescription-count model from every apply response that carries one,
        /// through HandlePrescriptionNumModel, and again from ReloadPrescriptionNumModel.
        /// </summary>
        public delegate void ShowRegTotalDelegate(PrescriptionNumModel numModel);
        public event ShowRegTotalDelegate RegTotalDelegate;
        /// <summary>
        /// Gets a batch of QR entries: a single entry from SaveQRContent in QR mode, or every newly
        /// taken entry from HandleQRListResponse, which raises it even when the batch is empty.
        /// </summary>
        public delegate void AddFloatQRDelegate(List<FloatQRViewModel> qrViewModels);
        public event AddFloatQRDelegate FloatQRDelegate;
        /// <summary>
        /// Raised by RefreashStatisticsAndHistory on a pool thread right after it starts a new
        /// status request, so it can fire before the new statistics have arrived.
        /// </summary>
        public delegate void NoticeRefreashDelegate();
        public event NoticeRefreashDelegate RefreashDelegate;
        /// <summary>
        /// Carries true when a watcher is running, either after StartServiceAction or after a
        /// successful FileErrTimer retry. Carries false after a stop, a failed folder check or a
        /// watcher error.
        /// </summary>
        public delegate void UpdateServiceStateDelegate(bool serviceState);
        public event UpdateServiceStateDelegate ServiceStateDelegate;
        /// <summary>
        /// Raised on the UI thread by RequestRegStatus with the statistics it has just stored in
        /// mRegStatusModel.
        /// </summary>
        public delegate void UpdateRegStatusDelegate(HomeRegStatusModel regStatusModel);
        public event UpdateRegStatusDelegate RegStatusDelegate;
        /// <summary>
        /// Holds the last statistics received from the server. It keeps its previous value when a
        /// request returns null, and DisposeAction clears it.
        /// </summary>
        public HomeRegStatusModel mRegStatusModel;
        // 处理失败之后的pdf文件
        public Dictionary<String, SpliteErrorModel> mSpliteErrorDic = new Dictionary<String, SpliteErrorModel>();
        /// <summary>
        /// Hourly timer created in InitServiceAction. A DispatcherTimer ticks on the dispatcher of
        /// the thread that created it; each tick hands RemoveFileInInputDir to the thread pool.
        /// </summary>
        DispatcherTimer mDeleteTimer = null;
        /// <summary>
        /// Polling timer for finished QR results. StartQRListTimer creates it, which
        /// InitServiceAction does only when ReceiveSelf is 1. Its Elapsed handler runs on pool
        /// threads every mRegInterval milliseconds.
        /// </summary>
        System.Timers.Timer regOKTimer;
        /// <summary>
        /// Interval for regOKTimer in milliseconds. UpdateRegIntervalAction stores any value here,
        /// but applies only values of 100 or more to a timer that is already running.
        /// </summary>
        int mRegInterval = 2000;//default 2000ms
        /// <summary>
        /// Set while one RegOKTimer_Elapsed tick is waiting on the server, so overlapping ticks
        /// return early instead of posting the same ids a second time.
        /// </summary>
        bool isRegOKRequesting = false;
        /// <summary>
        /// Created when the type is first used; the private constructor below keeps it the only
        /// instance.
        /// </summary>
        static readonly OCRRegService instance = new OCRRegService();
        /// <summary>
        /// Set while StartServiceAction's background work runs, and cleared on the UI thread when
        /// the loading window closes. A second start or stop request that arrives in the meantime
        /// is dropped.
        /// </summary>
        private bool isServiceStaring = false;  //检查到后请求中
        /// <summary>
        /// Keeps FileErrTimer_Elapsed ticks from overlapping; StartServiceAction also resets it
        /// before it reconfigures the watcher.
        /// </summary>
        private bool isHandling = false; //检查到后正在处理中
        /// <summary>
        /// Null whenever the service is stopped. StopWatch disposes and clears it, and
        /// FileListenerServer replaces it.
        /// </summary>
        private FileSystemWatcher _watcher; // 监视文件操作状态
        /// <summary>
        /// Exists only after a watcher error. It retries creating the watcher every 10 seconds
        /// until the input folder is usable again.
        /// </summary>
        private System.Timers.Timer FileErrTimer; //起一个timer.目的是监测文件是否正常
        private OCRRegService() {}
        /// <summary>
        /// Lower-case extensions with their leading dot. They are matched against Path.GetExtension
        /// or FileInfo.Extension after ToLower, so SCAN.JPG matches .jpg.
        /// </summary>
        public static List<string> SupportPNGFormatList = new List<string>() { ".jpg", ".jpeg", ".png" };
        public static List<string> TiffFormat = new List<string>() { ".tif", ".tiff" };
        /// <summary>
        /// The union of the two lists above plus .pdf. It decides which watched files are taken at
        /// all and which input files the delayed deletion may remove.
        /// </summary>
        public static List<string> SupportFormatList = new List<string>() { ".pdf", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };
        public static OCRRegService Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Starts everything in a fixed order: the statistics request, the QR library load in the
        /// background, the result poller when ReceiveSelf is 1, the watcher, the cleanup of
        /// week-old DestPdf files, the messenger registration for later start and stop requests,
        /// and the hourly input-folder cleanup. It creates a loading window and a DispatcherTimer,
        /// so it has to be called on the UI thread.
        /// </summary>
        public void InitServiceAction()
        {
            RequestRegStatus();
            // InitDll is not awaited, so the watcher setup below goes ahead without waiting for
            // it.
            Task.Run(() => QRDeteRegService.InitDll());
            Console.WriteLine($"GlobalValues.InputDirPath = {GlobalValues.InputDirPath}, outputDir = {GlobalValues.OutputDirPath} qrMode = {GlobalValues.QRIndexMode} ReceiveSelf == {GlobalValues.ReceiveSelf}");
            if (GlobalValues.ReceiveSelf == 1)
            {
                StartQRListTimer();
            }
            Utils.LoggerDebug("In HomeViewModel，StartServiceAction");
            // Called directly with kStartService instead of through the messenger, because the
            // registration for messenger requests only happens a few lines below.
            StartServiceAction(MessengerConfig.kStartService);
            Task.Run(() => RemoveLongTimePdf());// 删除destPdf 中一周以上的pdf文件
            // 监听
            Utils.LoggerDebug("OCRRegService init");
            // Later start and stop requests arrive as a string on kServiceToken. Any value other
            // than kStartService stops the watcher.
            Messenger.Default.Register<string>(this, MessengerConfig.kServiceToken, StartServiceAction);
            mDeleteTimer = new DispatcherTimer();
            // There is one hour between sweeps. Each sweep does nothing unless PdfDelete and
            // DelayDelete are both 1.
            mDeleteTimer.Interval = TimeSpan.FromHours(1);
            mDeleteTimer.Tick += (a, b) =>
            {
                // The file deletion runs on a pool thread so the UI dispatcher does not wait on
                // file I/O.
                Task.Run(() => RemoveFileInInputDir());
            };
            mDeleteTimer.Start();
        }

        /// <summary>
        /// Undoes InitServiceAction's messenger registration, the QR result poller and the hourly
        /// timer, and drops the cached statistics.
        /// </summary>
        public void DisposeAction()
        {
            Utils.LoggerDebug("OCRRegService dispose");
            Messenger.Default.Unregister(this);
            StopQRListTimer();
            if (mDeleteTimer != null)
            {
                mDeleteTimer.Stop();
                mDeleteTimer = null;
            }
            mRegStatusModel = null;
        }

        #region 开始服务，控制相关
        /// <summary>
        /// Handles both start and stop: a Name equal to kStartService starts the service, and any
        /// other value stops it. The loading window is created on the calling thread, and every
        /// branch closes it, clears isServiceStaring and reports the state through
        /// Dispatcher.Invoke. On start, a valid folder and QR configuration keeps an existing
        /// watcher on the same path, restarts it on a new path, or creates one. An invalid
        /// configuration reports false and reopens the folder dialog with the current values.
        /// </summary>
        private void StartServiceAction(String Name)
        {
            //根据当前的状态来处理
            try
            {
                Utils.LoggerDebug("StartServiceAction," + Name);
                // A request that arrives while another one is in progress is ignored, not queued.
                if (isServiceStaring)
                {
                    return;
                }
                isServiceStaring = true;
                LoadingWindow loadingWindow = new LoadingWindow();
                loadingWindow.ShowLoading("読込み中...");
                // Any pending watcher-error retry is cancelled here, so it cannot build a second
                // watcher next to the one set up below.
                StopFileErrTimer();
                isHandling = false;
                Console.WriteLine("Task.Run(() =>");
                Task.Run(() =>
                {
                    if (Name == MessengerConfig.kStartService)
                    {
                        if (Utils.CheckInputOutputQRIndexAllRight(GlobalValues.InputDirPath, GlobalValues.OutputDirPath, GlobalValues.QRIndexMode))
                        {
                            Utils.LoggerDebug("Check dir all  OK, Now start service");
                            if (_watcher == null)
                            {
                                Utils.LoggerDebug("Watcher == null");
                                FileListenerServer(GlobalValues.InputDirPath);
                            }
                            else
                            {
                                // A changed input folder in the settings needs a new watcher; the
                                // same path leaves the running watcher alone.
                                if (_watcher.Path != GlobalValues.InputDirPath)
                                {
                                    StopWatch(); // 先停止监听
                                    Utils.LoggerDebug("Has StopWatch,then start watch");
                                    FileListenerServer(GlobalValues.InputDirPath);
                                }
                                else
                                {
                                    Utils.LoggerDebug("Ever the watch is runing, not handle");
                                }
                            }
                            // Dispatcher.Invoke waits for the UI thread, so the window is closed
                            // and ServiceStateDelegate handlers run there, before this background
                            // task logs success.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                
                                loadingWindow.Close();
                                isServiceStaring = false;
                                ServiceStateDelegate?.Invoke(true);
                            });
                            Utils.LoggerDebug("Check dir all  OK ,Service OK");
                          
                        }
                        else
                        {
                            Utils.LoggerDebug("In StartServiceAction, but intput,or output ,qr is not right");
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                
                                loadingWindow.Close();
                                isServiceStaring = false;
                                ServiceStateDelegate?.Invoke(false);
                                // Runs on the UI thread after the loading window has closed, so
                                // the user can correct the input folder, the output folder or the
                                // QR mode.
                                Utils.ShowSelectDirDialogtWithValue(GlobalValues.InputDirPath, GlobalValues.OutputDirPath, GlobalValues.QRIndexMode);
                            });
                        }
                    }
                    else
                    {
                        Utils.LoggerDebug("StopService");
                        StopWatch();
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            loadingWindow.Close();
                            isServiceStaring = false;
                            ServiceStateDelegate?.Invoke(false);
                        });
                    }
                });
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("OCRRegService", "StartServiceAction", e);
            }
        }
        /// <summary>
        /// Creates a watcher on path that raises only file-name events for top-level files. It
        /// returns false instead of throwing when the path cannot be watched. It overwrites
        /// _watcher without stopping the previous one, so callers run StopWatch first.
        /// </summary>
        public bool FileListenerServer(string path)
        {
            try
            {
                Console.WriteLine("FileListenerServer ---start init  ");
                _watcher = new FileSystemWatcher();
                _watcher.Path = path;
                // Only name changes are watched. A new file, or a rename to a supported name,
                // starts processing; writes to an existing file do not.
                _watcher.NotifyFilter = NotifyFilters.FileName;
                _watcher.IncludeSubdirectories = false;
                _watcher.Created += new FileSystemEventHandler(FileWatcher_Created);
                _watcher.Renamed += new RenamedEventHandler(FileWatcher_Renamed);
                _watcher.Error += new ErrorEventHandler(OnError);
                // Events are switched on only after all three handlers are attached.
                _watcher.EnableRaisingEvents = true;
                Console.WriteLine("FileListenerServer ---success  ");
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine("FileListenerServer，Error = " + e.ToString());
                Utils.UploadHandleError("HomeViewModel", "FileListenerServer", e);
                return false;
            }
        }

        /// <summary>
        /// Events are switched off before Dispose so no new notification is raised while the
        /// watcher is torn down. With no watcher, the method does nothing.
        /// </summary>
        public void StopWatch()
        {
            try
            {
                if (_watcher != null)
                {
                    _watcher.EnableRaisingEvents = false;
                    _watcher.Dispose();
                    _watcher = null;
                    Utils.LoggerDebug("Successful StopWatch");
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("HomeViewModel", "StopWatch", e);
            }
        }

        /// <summary>
        /// Created and Renamed both go through the same check-and-queue path, so a file copied in
        /// and a temporary file renamed to its final name are handled alike.
        /// </summary>
        protected void FileWatcher_Created(object sender, FileSystemEventArgs e)
        {
            Utils.LoggerDebug("1. FileWatcher_Created = " + e.FullPath);
            CreateAndRenameWatch(e);
        }
        protected void FileWatcher_Renamed(object sender, FileSystemEventArgs e)
        {
            Utils.LoggerDebug("1. FileWatcher_Renamed = " + e.FullPath);
            CreateAndRenameWatch(e);
        }
        /// <summary>
        /// Runs when the FileSystemWatcher reports an error, such as an internal buffer overflow.
        /// The watcher is dropped, the view is told the service stopped, and FileErrTimer retries
        /// every 10 seconds. This runs on the watcher's thread, not the UI thread.
        /// </summary>
        private void OnError(object sender, ErrorEventArgs e)
        {
            Console.WriteLine("watch On Error = "+e.GetException());
            Utils.UploadHandleError("HomeViewModel", "watch On Error", e.GetException());
            Utils.LoggerDebug("StopWatch and Start FileErrTimer");
            Console.WriteLine(string.Format($"OnError  ThreadId = {Thread.CurrentThread.ManagedThreadId}"));
            StopWatch();
            ServiceStateDelegate?.Invoke(false);
            StartFileErrTimer();
        }
        // 启动文件监听的定时器
        private void StartFileErrTimer()
        {
            // Creates the retry timer on first use with a 10,000 ms interval (10 seconds); if a
            // timer already exists, it is only restarted. Elapsed runs on pool threads.
            try
            {
                if (FileErrTimer == null)
                {
                    Console.WriteLine("FileErrTimerStart  FileErrTimer == null");
                    FileErrTimer = new System.Timers.Timer();
                    FileErrTimer.Interval = 10000;
                    FileErrTimer.Enabled = true; //当Enabled属性设置为true时,设置的间隔时间生效,即enabled = true开启定时器    
                    FileErrTimer.Elapsed += new System.Timers.ElapsedEventHandler(FileErrTimer_Elapsed);
                    FileErrTimer.Start();
                }
                else
                {
                    Console.WriteLine("FileErrTimerStart != null,  Start");
                    FileErrTimer.Start();
                }
              
            }
            catch(Exception e)
            {
                Utils.UploadHandleError("HomeViewModel", "StartFileErrTimer", e);
            }
        }

        /// <summary>
        /// Disposes and clears the timer, so the next StartFileErrTimer builds a new one. It does
        /// nothing when no retry is pending.
        /// </summary>
        private void StopFileErrTimer()
        {
            try
            {
                if (FileErrTimer != null)
                {
                    FileErrTimer.Enabled = false;  //当Enabled属性设置为true时,设置的间隔时间生效,即enabled = true开启定时器 
                    FileErrTimer.Stop();
                    FileErrTimer.Close();
                    FileErrTimer.Dispose();
                    FileErrTimer = null;
                    Utils.LoggerDebug("FileWatchService  stop");
                }
            }
            catch(Exception e)
            {
                Utils.UploadHandleError("HomeViewModel", "StopFileErrTimer", e);
            }
        }

        /// <summary>
        /// Each tick tries to rebuild the watcher on the current InputDirPath. When the folder
        /// exists and the watcher starts, the timer is torn down and the view is told the service
        /// is running; otherwise the timer keeps ticking. isHandling is cleared on every branch so
        /// the next tick can try again.
        /// </summary>
        private void FileErrTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Console.WriteLine($"FileErrTimer_Elapsed ----------时间到了");
            if (isHandling)
            {
                Console.WriteLine($"FileErrTimer_Elapsed ---------正在处理中---");
                return;
            }
            isHandling = true; // 防止重复请求
            if (Directory.Exists(GlobalValues.InputDirPath))
            {
                if (FileListenerServer(GlobalValues.InputDirPath))
                {
                    Utils.LoggerDebug("FileErrTime stop and show runing");
                    StopFileErrTimer();
                    ServiceStateDelegate?.Invoke(true);
                }
                else
                {
                    Utils.LoggerDebug("FileListenerServer  is not start OK");
                }
                isHandling = false; // 处理完成，后设置为false
            }
            else
            {
                Utils.LoggerDebug($"FileErrTimer is reached, but inputPath is not OK ThreadId = {Thread.CurrentThread.ManagedThreadId} ");
                isHandling = false;
            }
        }

        /// <summary>
        /// Ignores paths with an unsupported extension or a file that no longer exists. Otherwise
        /// it polls Utils.IsFileLocked on a pool thread until the writer releases the file. times
        /// counts the locked checks: 0 when the file was free at once, and 40 when it stayed
        /// locked, in which case the file is only logged and never queued.
        /// </summary>
        private void CreateAndRenameWatch(FileSystemEventArgs e)
        {
            if (IsSupportFormat(e.FullPath))
            {
                Task.Run(() =>
                {
                    FileInfo a_file = new FileInfo(e.FullPath);
                    Utils.LoggerDebug("CreateAndRenameWatch, fileName is " + a_file.Name + ", CreationTime = " + a_file.CreationTime.ToString());
                    int times = 0;
                    Boolean isfilelock = false;
                    for (int i = 0; i < 40; i++) //检查500毫秒 * 40 = 20s 直到文件生成成功
                    {
                        // Queuing waits until the lock clears, so processing starts only on a file
                        // that no other process holds open.
                        isfilelock = Utils.IsFileLocked(e.FullPath);
                        if (!isfilelock)
                        {
                            break;
                        }
                        else
                        {
                            Utils.Delay(500);
                        }
                        times++;
                    }
                    if (isfilelock)
                    {
                        Utils.LoggerDebug($"2. File is not OK = {e.FullPath},  times = {times}");
                    }
                    else
                    {
                        Utils.LoggerDebug($"2. File is  OK = {e.FullPath},  times = {times}");
                        AddToPreFileTaskQueue(a_file);
                    }
                });
            }
        }
        #endregion
        #region 获取登记信息和历史数据
        /// <summary>
        /// Fetches the statistics on a pool thread, which blocks on the request, then stores and
        /// publishes them on the UI thread. A null result leaves mRegStatusModel and the experience
        /// info unchanged.
        /// </summary>
        public void RequestRegStatus()
        {
            Task.Run(() =>
            {
                HomeRegStatusResult statusResult = NetworkApi<HomeRegStatusResult>.Instance.RequestData(Config.kAsyncStatisticsURL(), null).Result.result;
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (statusResult != null)
                    {
                        Console.WriteLine("homeRegStatusResult != null  ");
                        mRegStatusModel = statusResult.statistics;
                        RegStatusDelegate?.Invoke(mRegStatusModel);
                        // The experience info from the same response is broadcast separately to
                        // kExperienceInfoToken subscribers.
                        Messenger.Default.Send<ExperienceInfoModel>(statusResult.statistics.experience_info, MessengerConfig.kExperienceInfoToken);
                    }
                });
            });
        }

        /// <summary>
        /// Starts a new statistics request and raises RefreashDelegate without waiting for it.
        /// RegOKTimer_Elapsed calls this once some finished ids need acknowledging.
        /// </summary>
        public void RefreashStatisticsAndHistory(bool isDelay)
        {
            Task.Run(() =>
            {
                RequestRegStatus();
                RefreashDelegate?.Invoke();
                Console.WriteLine("RefreashHistory-------IsShowNew = true;-------------");
            });
        }
        #endregion

        #region 获取QRlist,然后做地址替换操作
        /// <summary>
        /// 向server请求获取能上传的txt
        /// </summary>
        public void StartQRListTimer()
        {
            // Builds regOKTimer with the current mRegInterval on first use; otherwise it restarts
            // the existing timer. A System.Timers.Timer repeats by default (AutoReset), so it
            // keeps ticking until StopQRListTimer.
            try
            {
                if (regOKTimer == null)
                {
                    Utils.LoggerDebug("RegOKTimer is null,init");
                    regOKTimer = new System.Timers.Timer();
                    regOKTimer.Interval = mRegInterval;
                    regOKTimer.Elapsed += new System.Timers.ElapsedEventHandler(RegOKTimer_Elapsed);//到达时间的时候执行事件；
                    regOKTimer.Start();
                }
                else
                {
                    Utils.LoggerDebug("RegOKTimer is not null");
                    regOKTimer.Start();
                }
            }catch(Exception e)
            {
                Utils.UploadHandleError("OCRRegService", "StartQRListTimer", e);
            }
        }

        /// <summary>
        /// Closes and clears the poller. A later StartQRListTimer creates a new one using whatever
        /// value mRegInterval holds at that time.
        /// </summary>
        public void StopQRListTimer()
        {
            try
            {
                if (regOKTimer != null)
                {
                    regOKTimer.Close();
                    regOKTimer.Dispose();
                    regOKTimer = null;
                    Utils.LoggerDebug("RegOKTimer Close");
                }
            }catch(Exception e)
            {
                Utils.UploadHandleError("OCRRegService", "StopQRListTimer", e);
            }
        }

        /// <summary>
        /// Example: a value of 1500 replaces a running 2000 ms interval at once. A value of 50 is
        /// stored in mRegInterval, but the running timer keeps its old interval.
        /// </summary>
        public void UpdateRegIntervalAction(int intervalTime)
        {
            mRegInterval = intervalTime;
            if (regOKTimer != null && regOKTimer.Interval != intervalTime && intervalTime >= 100)
            {
                regOKTimer.Interval = intervalTime;
                Utils.LoggerDebug($"UpdateRegIntervalAction OK,the new intervalTime is  {intervalTime}");
            }
        }

        /// <summary>
        /// Runs one poll. When TaskIdUtils holds ids, it posts all of them and receives qrList,
        /// finish and merge. Entries in qrList go through HandleQRListResponse. Its accepted ids,
        /// plus every id in finish, are acknowledged through the notice-download request. They are
        /// deleted from TaskIdUtils only if that request returns non-null, so after a failed notice
        /// they are posted again on the next tick.
        /// </summary>
        private void RegOKTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (TaskIdUtils.IsEmpty())
            {
                return;
            }
            else
            {
                if (isRegOKRequesting)
                {
                    return;
                }
                // Set before the blocking request; every normal path below resets it before
                // returning.
                isRegOKRequesting = true;
                // ids is the whole current list from TaskIdUtils, not just the new ones.
                Dictionary<string, dynamic> par = new Dictionary<string, dynamic>()
                        {
                            {"ids", TaskIdUtils.GetTaskIds() },
                            {"serverTimeMs", GlobalValues.kUseServerTimeMs}
                        };
                QRListModel regOKListModel = NetworkApi<QRListModel>.Instance.RequestData(Config.kQrlistIdsURL(), par).Result.result;
                // The response and both lists must be present. A response missing any of them is
                // treated like an empty one, and nothing is acknowledged.
                if (regOKListModel!=null && regOKListModel.qrList != null && regOKListModel.finish != null)
                {
                    if (regOKListModel.qrList.Count > 0 || regOKListModel.finish.Count > 0)
                    {
                        Utils.LoggerDebug($"In fast, qrList count is  {regOKListModel.qrList.Count}, finish count is {regOKListModel.finish.Count}  ");
                        // merge from the same response goes to SecretService.ZipImgFile before the
                        // QR entries are handled.
                        SecretService.ZipImgFile(regOKListModel.merge);
                        List<String> successIds = HandleQRListResponse(regOKListModel.qrList);
                        List<String> cancelIds = regOKListModel.finish;
                        // Example: qrList yields accepted ids [a, b] and finish is [c], so [a, b,
                        // c] are acknowledged together. Entries that HandleQRListResponse did not
                        // accept are left out.
                        successIds.AddRange(cancelIds);
                        Utils.LoggerDebug($"In fast,noticeDownload  successIds = " + JsonConvert.SerializeObject(successIds));
                        if (successIds.Count > 0)
                        {
                            RefreashStatisticsAndHistory(false);
                            Dictionary<String, dynamic> noticeDownloadedPar = new Dictionary<string, dynamic>()
                        {
                            {"ids", successIds},
                            {"serverTimeMs", GlobalValues.kUseServerTimeMs},
                            {"isFast", true},
                        };
                            // ExecuteFunc wraps the notice request; only a null result counts as a
                            // failure here.
                            var response = NetworkApi<List<NoneResult>>.Instance.ExecuteFunc(() =>
                            {
                                return NetworkApi<List<NoneResult>>.Instance.RequestData(Config.kAsyncNoticeDownloadURL(), noticeDownloadedPar);
                            }).Result.result;
                            if (response == null)
                            {
                                isRegOKRequesting = false;
                                return;
                            }
                            else
                            {
                                Utils.LoggerDebug($"In fast, delete taskIds, taskIds is " + JsonConvert.SerializeObject(successIds));
                                // Removing the ids after the acknowledgement keeps later ticks
                                // from posting them again.
                                TaskIdUtils.Delete(successIds);
                            }
                            isRegOKRequesting = false;

                        }
                        else
                        {
                            Console.WriteLine($"successIds.Count == 0, isRegOKRequesting = false");
                            isRegOKRequesting = false;
                        }
                    }
                    else
                    {
                        isRegOKRequesting = false;
                    }
                }
                else
                {
                    isRegOKRequesting = false;
                }
            }
        }
        /// <summary>
        /// Turns polled QR entries into local output and returns the ids to acknowledge.
        /// TaskIdUtils.AddToFinishTimeDic decides whether an entry is taken; an entry it refuses is
        /// skipped and is not acknowledged. QRIndexMode 0 sends all taken entries to the float
        /// window in one FloatQRDelegate call. Any other mode writes each entry's qrContent to a
        /// text file and acknowledges only the writes that succeed. On an exception, the ids
        /// gathered so far are still returned.
        /// </summary>
        public List<string> HandleQRListResponse(List<FloatQRViewModel> txtModels)
        {
            // 成功的id数组，传给服务器
            List<string> successIds = new List<string>();
            try
            {
                if (GlobalValues.QRIndexMode == 0)
                {
                    Console.WriteLine($"Current mode is  QR ");
                    List<FloatQRViewModel> floatQRViews = new List<FloatQRViewModel>();
                    foreach (var txtModel in txtModels)
                    {
                        if (TaskIdUtils.AddToFinishTimeDic(txtModel.id))
                        {
                            successIds.Add(txtModel.id);
                            Utils.LoggerDebug($"successIds count is {successIds.Count}");
                            // In QR mode an entry counts as done as soon as it is taken, without
                            // any file being written.
                            LogDelegate?.Invoke(txtModel.originFileName, txtModel.completedTimeFormat, I18nStrings.MainLogSaveTxtOK, txtModel.patientName);
                            floatQRViews.Add(txtModel);
                            // An endFlag of 2 (出力終了) is also recorded in NsipsService's list.
                            if (txtModel.endFlag == 2) //出力終了
                            {
                                NsipsService.AddNoEndFlagList(new NoEndFlagViewModel()
                                {
                                    PreId = txtModel.id,
                                    endFlag = txtModel.endFlag,
                                    detailsLink = txtModel.detailsLink,

                                });
                            }
                        }
                    }
                    FloatQRDelegate?.Invoke(floatQRViews);
                }
                else
                {
                    Console.WriteLine($"Current mode is index   ---------- ");
                    foreach (var txtModel in txtModels)
                    {
                        if (TaskIdUtils.AddToFinishTimeDic(txtModel.id))
                        {
                            // A failed write is logged, but its id is not returned, so the server
                            // is not told the entry was downloaded.
                            if (RegService.SaveToTxt(txtModel.qrContent, txtModel.filename, txtModel.id))
                            {
                                successIds.Add(txtModel.id);
                                LogDelegate?.Invoke(txtModel.originFileName, txtModel.completedTimeFormat, I18nStrings.MainLogSaveTxtOK, txtModel.patientName);
                                // Same endFlag handling as in QR mode, but it happens only after
                                // the text file was written.
                                if (txtModel.endFlag == 2) //出力終了
                                {
                                    NsipsService.AddNoEndFlagList(new NoEndFlagViewModel()
                                    {
                                        PreId = txtModel.id,
                                        endFlag = txtModel.endFlag,
                                        detailsLink = txtModel.detailsLink,

                                    });
                                }
                            }
                            else
                            {
                                LogDelegate?.Invoke(txtModel.originFileName, Utils.GetCurrentTime(), I18nStrings.MainLogSaveTxtFalse, txtModel.patientName);
                            }
                        }
                    }
                }
                return successIds;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("OCRRegServices", "HandleQRListResponse", e);
                return successIds;
            }
        }

        #endregion
        /// <summary>
        /// 复制源文件到QuesPdf文件夹
        /// </summary>
        private void CopyOriginPdfToQuesDir(String pdfPath, int type)
        {
            try
            {
                // Keeps one copy in QuesPdf of a file that could not be processed, once per key
                // from Utils.GetNameTimeStamp. The type goes into the copy's name: 1 for a single
                // page that could not be rendered, 2 when some split pages failed, and 3 when the
                // file could not be opened or processing threw.
                if (String.IsNullOrEmpty(pdfPath))
                {
                    return;
                }
                if (!File.Exists(pdfPath))
                {
                    return;
                }
                var fileInfo = new FileInfo(pdfPath);
                if (fileInfo == null)
                {
                    return;
                }
                var nameKey = Utils.GetNameTimeStamp(fileInfo);
                Utils.LoggerDebug($"Path is {pdfPath}, type is {type}, nameTime is {nameKey}");
                // The key is recorded before copying, so the same file is not copied twice even if
                // this copy fails or QuesPdf is missing.
                if (mSpliteErrorDic.ContainsKey(nameKey))
                {
                    Utils.LoggerDebug("The dic has contain key ,is " + nameKey + ",then return");
                    return;
                }
                else
                {
                    mSpliteErrorDic.Add(nameKey, new SpliteErrorModel(pdfPath, type));
                }
                String quesDir = GetQuesDir();
                if (Directory.Exists(quesDir))
                {
                    var extName = Path.GetExtension(pdfPath);
                    // Example: scan.pdf with type 2 is copied as scan_<current time>_2.pdf.
                    // File.Copy does not overwrite, so a name clash throws, and the catch below
                    // only reports it.
                    var destName = Path.GetFileNameWithoutExtension(pdfPath) + "_" + Utils.GetCurrentTimeFormat() + "_" + type.ToString() + extName;
                    var destPath = Path.Combine(quesDir, destName);
                    Console.WriteLine("destPdfPath = " + destPath);
                    File.Copy(pdfPath, destPath);
                    Utils.LoggerDebug("Splite error, handle file success,the origin path is " + pdfPath);
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("OCRRegService", "CopyOriginPdfToQuesDir", e);
            }
        }

        /// <summary>
        /// 外部请求刷新
        /// </summary>
        public void ReloadPrescriptionNumModel(bool isApply = false)
        {
           
            // Re-raises RegTotalDelegate with the stored model but passes false, so no notice
            // dialog appears. Nothing happens while no model has been stored yet.
            HandlePrescriptionNumModel(mPrescriptionNumModel, false);
        }

        /// <summary>
        /// The last prescription-count model received from an apply response.
        /// </summary>
        public PrescriptionNumModel mPrescriptionNumModel { get; set; }
        /// <summary>
        /// Every apply response passes through here. A null model is ignored and the previous one
        /// is kept. Otherwise the model is stored and published, and the dialog opens only when
        /// display is set, dialogNotice is not empty and isApply is true.
        /// </summary>
        public void HandlePrescriptionNumModel(PrescriptionNumModel model, bool isApply = true)
        {
            if (model != null)
            {
                Console.WriteLine("model != null");
                this.mPrescriptionNumModel = model;
                RegTotalDelegate?.Invoke(model);
                if (model.display && !String.IsNullOrEmpty(model.dialogNotice) && isApply)
                {
                    ShowPrescriptionNumDialog(model.dialogNotice);
                }
            }
        }

        /// <summary>
        /// Kept apart from HandlePrescriptionNumModel so that only showing the dialog needs the
        /// UI.
        /// </summary>
        private void ShowPrescriptionNumDialog(string dialogNotice)
        {
            // Dispatcher.Invoke is synchronous and MessageBox.Show is modal, so a worker thread
            // that reaches this point waits until the user closes the message. An upload in
            // progress waits with it.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // 在登记的时候，处方上限弹出
                FloatWindow fw = null;
                // An open FloatWindow is preferred as the owner, so the message appears over it;
                // otherwise the main window owns the message.
                foreach (Window item in Application.Current.Windows)
                {
                    if (item.GetType() == typeof(FloatWindow))
                    {
                        fw = item as FloatWindow;
                        break;
                    }
                }

                if (fw != null)
                {
                    MessageBox.Show(fw, dialogNotice);
                }
                else
                {
                    MessageBox.Show(Application.Current.MainWindow, dialogNotice);
                }
            });
        }

        /// <summary>
        /// Delivers one recognized QR result at once, without waiting for the poller. It acts only
        /// when ReceiveSelf and QRReg are both 1 and the model has a text name, an id and a
        /// jahisValue longer than one character. Mode 0 shows the result in the float window; any
        /// other mode writes it with RegService.SaveToTxt. Exceptions, including a null field read
        /// by the log line, are reported and swallowed.
        /// </summary>
        private void SaveQRContent(QRInfoModel infoModel, int qrIndexMode)
        {
            try
            {
                Utils.LoggerDebug($"QRReg ={GlobalValues.QRReg}  qrIndexMode = {qrIndexMode} txtName = {infoModel.txtName}  patientName = {infoModel.patientName}  infoModel.jahisValue = {infoModel.jahisValue.Length} ");
                if (GlobalValues.ReceiveSelf == 1 && GlobalValues.QRReg == 1 && infoModel.txtName.Length > 0 && infoModel.jahisValue.Length > 1 && infoModel.id.Length > 0)
                {
                    

                    if (qrIndexMode == 0)
                    { // QRコードモード
                        Utils.LoggerDebug("QRContent is OK, " + infoModel.id + " show qr");
                        FloatQRViewModel floatQRViewModel = new FloatQRViewModel();
                        floatQRViewModel.id = infoModel.id;
                        floatQRViewModel.hospitalName = infoModel.hospitaltName;
                        floatQRViewModel.patientName = infoModel.patientName;
                        floatQRViewModel.filename = infoModel.txtName;
                        floatQRViewModel.qrContent = infoModel.jahisValue;
                        FloatQRDelegate?.Invoke(new List<FloatQRViewModel>() { floatQRViewModel }); //显示在Float上
                        LogDelegate?.Invoke(infoModel.imgName, Utils.GetCurrentTime(), I18nStrings.MainLogSaveTxtOK, infoModel.patientName);
                    }
                    else
                    { // 保存在本机
                        Utils.LoggerDebug("QRContent is OK, SaveToTxt satrt");
                        if (RegService.SaveToTxt(infoModel.jahisValue, infoModel.txtName, infoModel.id))
                        {
                            Utils.LoggerDebug("QRContent is OK, SaveToTxt  success ");
                            LogDelegate?.Invoke(infoModel.imgName, Utils.GetCurrentTime(), I18nStrings.MainLogSaveTxtOK, infoModel.patientName);
                        }
                        else
                        {
                            Utils.LoggerDebug("QRContent is OK, SaveToTxt faild ");
                            LogDelegate?.Invoke(infoModel.imgName, Utils.GetCurrentTime(),I18nStrings.MainLogSaveTxtFalse, infoModel.patientName);
                        }
                    }
                }
            }catch(Exception e)
            {
                Utils.UploadHandleError("HomeViewModel", "SaveQRContent", e);
            }
        }

        #region 上传

        /// <summary>
        /// Queues one input file. The callback runs after handling and deletes the source when
        /// PdfDelete is 0 and the file was handled, so a file that was not registered stays; when
        /// PdfDelete is 1, RemoveFileInInputDir removes it later. A file that is gone is not queued.
        /// </summary>
        void AddToPreFileTaskQueue(System.IO.FileInfo fileInfo)
        {
            if(fileInfo==null || !fileInfo.Exists)
            {
                return;
            }
            TaskData model = new TaskData();
            // HanldeWatchedFile returns a task that is created but not started; nothing in this
            // method starts it. The callback below reads that task's Result.
            model.Tasks = HanldeWatchedFile(fileInfo);
            model.Name = "Image_" + fileInfo.Name;
            model.CallBack = (String res) =>
            {
                Console.WriteLine("【OCRRegService】AddToTaskQueue，callBack result is， " + res + " ");
                Utils.LoggerDebug("SplitApplyAndUpload finish, path is " + fileInfo.FullName);
                // 删除 pdf
                if (GlobalValues.PdfDelete == 0 && ((Task<bool>)model.Tasks).Result)
                {
                    try
                    {
                        fileInfo.Delete();
                        Utils.LoggerDebug("Delete file success, path is " + fileInfo.FullName);
                    }
                    catch
                    {
                        Utils.LoggerDebug("Delete file fail, path is " + fileInfo.FullName);
                    }
                }
                // A full collection with a finalizer wait after each file reclaims the bitmaps and
                // PDF objects the file no longer references, before the memory use is logged.
                System.GC.Collect();
                GC.WaitForPendingFinalizers();
                Utils.GetCpuMemNow("End hanlde one file, Name is " + fileInfo.Name);
            };
            PreFileHandleTaskQueue.Instance.AddTaskAndRuning(model);
        }

        /// <summary>
        /// 开始处理监测到的文件
        /// </summary>
        /// <param name="fileInfo">File info.</param>
        Task<bool> HanldeWatchedFile(System.IO.FileInfo fileInfo)
        {
            // The returned task does nothing until it is started. It checks that the input folder
            // is set, that the output folder passes Utils.CheckOutputDir and that the file still
            // exists. Then it picks a branch by lower-case extension: jpg, jpeg and png are loaded
            // through JpgHelper, tif and tiff are split by frame, and every other file goes down
            // the PDF path. The result is true only when that branch reports the file as handled;
            // any exception gives false.
            return new Task<bool>(() =>
            {
                bool handled = false;
                try
                {
                    var path = GlobalValues.InputDirPath;
                    if (path == null || path.Length == 0)
                    {
                        return false;
                    }
                    // CheckOutputDir returns a message on failure, and any non-empty text stops
                    // processing with false.
                    var checkOutputResult = Utils.CheckOutputDir(GlobalValues.OutputDirPath);
                    if (!String.IsNullOrEmpty(checkOutputResult))
                    {
                        return false;
                    }
                    if (fileInfo == null)
                    {
                        LogDelegate?.Invoke("", Utils.GetCurrentTime(), I18nStrings.ErrorFileNameEmptyTip);
                        return false;
                    }
                    if (!fileInfo.Exists)
                    {
                        LogDelegate?.Invoke("", Utils.GetCurrentTime(), I18nStrings.DetailFileNoExits);
                        return false;
                    }
                    Utils.GetCpuMemNow("Start hanlde one file,Name is " + fileInfo.Name);
                    if (SupportPNGFormatList.Contains(fileInfo.Extension.ToLower()))
                    {
                        Utils.GetCpuMemNow("Start handle img，Name is " + fileInfo.Name);
                        System.Drawing.Bitmap img = JpgHelper.HandleImgWithPathThan(fileInfo.FullName);
                        // A null image from JpgHelper leaves handled false, so the source file is
                        // kept.
                        if (img != null)
                        {
                            handled = OneImgRegApplyUploadWithImgData(fileInfo, img);
                        }
                        Utils.GetCpuMemNow("End handle img, Name is " + fileInfo.Name);
                    }
                    else if (TiffFormat.Contains(fileInfo.Extension.ToLower()))
                    {
                        Utils.GetCpuMemNow("Start handle tiff, Name is " + fileInfo.Name);
                        handled = TiffSpliteApplyRegUpload(fileInfo);
                        Utils.GetCpuMemNow("Start handle tiff,Name is " + fileInfo.Name);
                    }
                    else
                    {
                        Utils.GetCpuMemNow("Start handle pdf, Name is " + fileInfo.Name);
                        handled = PDFSpliteApplyRegUpload(fileInfo);
                        Utils.GetCpuMemNow("End handle pdf, Name is " + fileInfo.Name + " ");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("SplitApplyAndUpload Error {0}", e.ToString());
                    Utils.UploadHandleError("HomeViewModel", "SplitApplyAndUpload", e);
                }
                return handled;
            });
        }

        /// <summary>
        /// Runs the full pipeline for one image that stands for the whole file. HandleImg returns
        /// the QR text, the rotated image bytes and a state. The apply request is sent with
        /// pageCount 1. When a fileId comes back, the image is registered under it, any QR result
        /// the server already has is saved, and the image is uploaded synchronously. The id is then
        /// scheduled for polling, and UploadQuery repeats until it returns true or the fileId
        /// leaves the task dictionary.
        /// </summary>
        private bool OneImgRegApplyUploadWithImgData(FileInfo oriFileInfo, Bitmap imageData)
        {
            var orginFile = oriFileInfo.Name;
            var imgNameWithoutExt = Path.GetFileNameWithoutExtension(oriFileInfo.FullName);
            var timestamp = Utils.GetCreationTimestamp(oriFileInfo.CreationTime);

            Utils.LoggerDebug($"apply  fileName is {oriFileInfo.Name}, CreationTime = {oriFileInfo.CreationTime}, creatTimestamp = {timestamp}");
            Utils.GetCpuMemNow("Start HandleImg in dll，Name is " + imgNameWithoutExt);
            byte[] imgRotateData;
            int imgRotateState;
            var qrContent = QRDeteRegService.HandleImg(imageData, true, out imgRotateData, out imgRotateState);
            System.GC.Collect();
            GC.WaitForPendingFinalizers();
            Utils.GetCpuMemNow("End HandleImg in dll，Name is " + imgNameWithoutExt);
            Utils.LoggerDebug($"name is {imgNameWithoutExt}, rotation is {imgRotateState}");
            // A state of -2 is the case RegAndUploadWithImgData treats as an empty page. Here it
            // drops the whole file with false and no apply request, so with PdfDelete 0 the source
            // file stays.
            if (imgRotateState != -2)
            { // 有写错误时，舍弃这张图片
                LogDelegate?.Invoke(imgNameWithoutExt, Utils.GetCurrentTime(), I18nStrings.MainLogProgress);
                Dictionary<string, dynamic> applyData = new Dictionary<string, dynamic>();
                // The TIFF and PDF paths send the same keys; they differ only in pageCount and in
                // sending no qrContent. timestamp is the file's creation time from
                // Utils.GetCreationTimestamp.
                applyData["shootType"] = 5;
                applyData["originFileName"] = string.IsNullOrEmpty(orginFile) ? "" : orginFile;
                applyData["pageCount"] = 1;
                applyData["qrContent"] = qrContent;
                applyData["qrIndexMode"] = GlobalValues.QRIndexMode;
                applyData["timestamp"] = timestamp;
                applyData["serverTimeMs"] = GlobalValues.kUseServerTimeMs;
                var response = NetworkApi<ApplyModel>.Instance.ExecuteFunc(() =>
                {
                    return NetworkApi<ApplyModel>.Instance.RequestData(Config.kAsyncApplyURL(), applyData);

                }).Result.result;
                if (response == null)
                {
                    Utils.UploadHandleError("HomeViewModel", "AsyncApplyURL", new Exception(orginFile + "  Failed to  request  AsyncApplyURL"));
                    LogDelegate?.Invoke(imgNameWithoutExt, Utils.GetCurrentTime(), I18nStrings.ErrorRequestTip);
                    return false;
                }
                else
                {
                    Utils.LoggerDebug(orginFile + " apply sucess");
                    // A null prescriptionNum is ignored. A notice dialog opened from here holds
                    // this thread until the user closes it.
                    HandlePrescriptionNumModel(response.prescriptionNum);
                    if (response.applyResult != null && !String.IsNullOrEmpty(response.applyResult.fileId))
                    {
                        var applyResult = response.applyResult;
                        var fileId = applyResult.fileId;

                        // The index is 1 because the image is the file's only page, and the fileId
                        // also serves as the task key in TaskIdUtils.
                        QRInfoModel infoModel = new QRInfoModel(imgNameWithoutExt, imgRotateData, qrContent, 1);
                        infoModel.id = fileId;
                        TaskIdUtils.AddToDicWithInfoModel(applyResult.fileId, fileId, infoModel);
                        // When the server has already matched the QR content, its id, text name,
                        // parsed hospital and patient names and content replace the local values
                        // before the upload. The result is delivered at once, using the
                        // qrIndexMode from the server.
                        if (GlobalValues.QRReg == 1 && applyResult.qrResult != null
                                && !string.IsNullOrEmpty(applyResult.qrResult.id)
                                && !string.IsNullOrEmpty(applyResult.qrResult.qrContent)
                                && !string.IsNullOrEmpty(applyResult.qrResult.txtName)
                            )
                        {
                            var qrResult = applyResult.qrResult;
                            infoModel.txtName = qrResult.txtName;
                            infoModel.id = qrResult.id;
                            // The parsed result is read at index 0 for the hospital name and at
                            // index 1 for the patient name.
                            var hospitalPatientNameArr = Utils.ParseHospitalPatientWithJahisValue(qrResult.qrContent);
                            infoModel.hospitaltName = hospitalPatientNameArr[0];
                            infoModel.patientName = hospitalPatientNameArr[1];
                            infoModel.jahisValue = qrResult.qrContent;
                            SaveQRContent(infoModel, applyResult.qrIndexMode);
                        }
                        // The upload is started and waited for here instead of being queued, so
                        // the image is up before the query loop below begins.
                        var uploadTask = SingleUploadTask(infoModel, applyResult.fileId); // 最开始的都是ImgOk
                        uploadTask.Start();
                        uploadTask.Wait();
                        // The id becomes visible to RegOKTimer_Elapsed only after the 9-second
                        // delay inside AddToTaskIdListWithOne.
                        AddToTaskIdListWithOne(applyResult.fileId);
                        // 向server发请求，看看上传有没有失败
                        Utils.LoggerDebug("Start upload query. FileId is " + applyResult.fileId);
                        bool isContinue = false;
                        // UploadQuery returns false after re-uploading pages the server lacks, or
                        // when its request fails, so the loop asks again. It ends when UploadQuery
                        // returns true or when TaskIdUtils no longer holds the fileId.
                        while (!isContinue && TaskIdUtils.IsInDic(applyResult.fileId))
                        {
                           isContinue = UploadQuery(applyResult.fileId).Result;
                        }
                    }
                    // Returns true once the apply request succeeded, even when the response
                    // carried no fileId and nothing was uploaded.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Queues one page upload on UploadTaskQueue under its file's fileId, which lets the
        /// queue's CallBack report that file later. The per-task callback schedules model.id for
        /// result polling. It reads the id when it runs, so an id that UploadQR replaced in the
        /// meantime is the one added.
        /// </summary>
        private void AddToTaskQueue(QRInfoModel model, String fileId) //上传模型
        {
            TaskData t = new TaskData();
            t.Tasks = SingleUploadTask(model, fileId);
            t.Name = "Upload_" + model.imgName;
            t.CallBack = (String res) =>
            {
                Console.WriteLine("【OCRRegService】AddToTaskQueue，单个执行完后的回调， " + res + " ");
                AddToTaskIdListWithOne(model.id);
            };
            UploadTaskQueue.Instance.AddTaskAndRuning(t,fileId);
        }

        /// <summary>
        /// Adds a task id to TaskIdUtils after a 9000 ms delay on a pool thread; the caller does
        /// not wait for it. Null or empty ids are dropped.
        /// </summary>
        private void AddToTaskIdListWithOne(String taskId)
        {
            Task.Run(async () => 
            {
                if (!String.IsNullOrEmpty(taskId))
                {
                    Console.WriteLine("start add");
                    await Task.Delay(9000);
                    Console.WriteLine("end add,after 9000ms");
                    TaskIdUtils.AddTaskId(taskId);
                }
            });
        }

        //Task==> bool
        Task<bool> UploadQR(Dictionary<string, dynamic> par, QRInfoModel infoModel)
        {
            // Sends the merged QR content of a group and blocks the pool thread on the reply. A
            // complete qrResult, with id, content and text name all present, overwrites the
            // model's id, text name, names and content, and is delivered through SaveQRContent.
            // Returns false only for a null reply or an exception; a reply without a usable
            // qrResult still returns true.
            return Task.Run(() =>
            {
                try
                {
                    Console.WriteLine("UploadQR par = " + JsonConvert.SerializeObject(par));
                    var response = NetworkApi<UploadQRResult>.Instance.ExecuteFunc(() =>
                    {
                        return NetworkApi<UploadQRResult>.Instance.RequestData(Config.kUploadQRURL(), par);

                    }).Result.result;
                    if (response == null)
                    {
                        Utils.UploadHandleError("OCRRegService", "UploadQR", new Exception(infoModel.imgName + "  Failed to request UploadFile"));
                        return false;
                    }
                    if (response.qrResult != null && !string.IsNullOrEmpty(response.qrResult.id) && !string.IsNullOrEmpty(response.qrResult.qrContent) && !string.IsNullOrEmpty(response.qrResult.txtName))
                    {
                        Console.WriteLine("qr check OK");
                        infoModel.id = response.qrResult.id;
                        infoModel.txtName = response.qrResult.txtName;
                        var hospitalPatientNameArr = Utils.ParseHospitalPatientWithJahisValue(response.qrResult.qrContent);
                        infoModel.hospitaltName = hospitalPatientNameArr[0];
                        infoModel.patientName = hospitalPatientNameArr[1];
                        infoModel.jahisValue = response.qrResult.qrContent;
                        SaveQRContent(infoModel, GlobalValues.QRIndexMode);
                    }
                    return true;
                }
                catch (Exception e)
                {
                    Utils.UploadHandleError("HomeViewModel", "SingleUpload ", e);
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns an unstarted task that uploads one page. A page whose fileStatus is not OKImg,
        /// such as EmptyImg or ConvertToImg, is reported with its status and no image. An OKImg
        /// page needs imgData and is sent with its QR content and include list under multiPages.
        /// After a successful image upload the bytes are saved as &lt;fileId&gt;.jpeg, using the
        /// fileId from the reply. Failures are only logged and the task completes normally, so
        /// callers learn of missing pages only through UploadQuery.
        /// </summary>
        private Task SingleUploadTask(QRInfoModel infoModel, String uploadId)
        {
            return new Task(() =>{
                try
                {
                    Console.WriteLine("【OCRRegService】SingleUploadTask，taskId = "+ infoModel.id + ", name =" + infoModel.imgName );
                    if (infoModel.fileStatus != UploladFileStatus.OKImg)
                    {
                        Console.WriteLine("infoModel.fileErrorType != UploladFileError.ImgOK");
                        Dictionary<String, dynamic> uploadPar = new Dictionary<String, dynamic>()
                    {
                        { "id", infoModel.id }, { "originFileName", infoModel.imgName }, { "retryTimes", infoModel.retryTime }, { "fileStatus", (int)infoModel.fileStatus }
                    };
                        Console.WriteLine("uploadPar = " + JsonConvert.SerializeObject(uploadPar));
                        // The status is also passed as the last UploadImage argument, where the
                        // image branch below passes 1.
                        var response = NetworkApi<UploadFileModel>.Instance.UploadImage(Config.kUploadFileURL(), uploadPar, null, (int)infoModel.fileStatus).Result.result;
                        if (response == null)
                        {
                            Utils.UploadHandleError("HomeViewModel", "UploadFile", new Exception(infoModel.imgName + "  Failed to request UploadFile"));
                        }
                        else
                        {
                            Utils.LoggerDebug($"{infoModel.imgName} upload success， FileErrorType is {infoModel.fileStatus}");
                        }
                    }
                    else
                    {
                        if (infoModel.imgData == null)
                        {
                            Utils.LoggerDebug("In upload, imgData is null");
                        }
                        else
                        {
                            Dictionary<string, dynamic> qrPar = new Dictionary<string, dynamic>(){
                            { "qrContent", infoModel.jahisValue }, { "include", infoModel.include }
                        };
                            Dictionary<String, dynamic> uploadPar = new Dictionary<String, dynamic>()
                        {
                        { "id", infoModel.id },
                        { "originFileName", infoModel.imgName },
                        { "retryTimes", infoModel.retryTime },
                        { "fileStatus", (int)infoModel.fileStatus },
                        { "multiPages", qrPar },
                        };
                            var response = NetworkApi<UploadFileModel>.Instance.UploadImage(Config.kUploadFileURL(), uploadPar, infoModel.imgData, 1).Result.result;
                            if (response == null)
                            {
                                LogDelegate?.Invoke(infoModel.imgName, Utils.GetCurrentTime(), I18nStrings.ErrorRequestTip);
                                Utils.UploadHandleError("HomeViewModel", "UploadFile", new Exception(infoModel.imgName + "  Failed to request UploadFile"));
                            }
                            else
                            {
                                Utils.LoggerDebug(infoModel.imgName + " upload success");
                                //这里是图片正常的状态，这里是保存源文件到destpdf文件夹中
                                SaveImgBytesToDestPath(infoModel.imgData, response.fileId);
                            }
                        }
                    }

                }
                catch (Exception e)
                {
                    Utils.UploadHandleError("HomeViewModel", "SingleUpload ", e);
                }
            });
        }

        /// <summary>
        /// Asks the server whether any page of fileId is still missing, and returns true when
        /// polling can stop. It returns true for an empty fileId, when no upload is needed or no
        /// ids are listed, or when none of the listed ids is known locally; the last two cases also
        /// remove fileId from TaskIdUtils. It returns false when the request failed, or after the
        /// listed pages were re-uploaded and need checking again. Every call with a fileId raises
        /// its retry count.
        /// </summary>
        private Task<bool> UploadQuery(String fileId)
        {
            return Task.Run(() =>
            {
                if(String.IsNullOrEmpty(fileId))
                {
                    Utils.LoggerDebug("fileId is null,true");
                    return true;
                }
                Dictionary<string, dynamic> par = new Dictionary<string, dynamic>()
                        {
                            {"taskId", fileId},
                            {"serverTimeMs", GlobalValues.kUseServerTimeMs}
                        };
                Console.WriteLine("UploadQuery = fileId = " + fileId);
                var response = NetworkApi<UploadQueryModel>.Instance.ExecuteFunc(() =>
                {
                    return NetworkApi<UploadQueryModel>.Instance.RequestData(Config.kUploadQueryURL(), par);

                }).Result.result;
                TaskIdUtils.UpdateRetryTimeDic(fileId);
                if (response != null)
                {
                    if (response.needUpload && response.ids != null && response.ids.Count > 0)
                    {
                        Utils.LoggerDebug("queryModel.ids = " + JsonConvert.SerializeObject(response.ids));
                        // GetInfoModels maps the server's ids back to the models stored when each
                        // page was registered.
                        var models = TaskIdUtils.GetInfoModels(fileId, response.ids);
                        if (models != null && models.Count > 0)
                        {
                            Utils.LoggerDebug($"Get models count is {models.Count}, start upload again");
                            List<Task<bool>> taskList = new List<Task<bool>>();
                            foreach (QRInfoModel item in models)
                            {
                                Utils.LoggerDebug($"Upload again，fileId is  {fileId} , taskId = {item.id} index = {item.index}");
                               // Re-uploads run one at a time on this pool thread and bypass
                               // UploadTaskQueue, so the queue's CallBack does not fire for them.
                               var reUploadTask = SingleUploadTask(item, fileId);
                               reUploadTask.Start();
                               reUploadTask.Wait();
                               Console.WriteLine("Finish Upload again, taskId is " + item.id);
                            }
                            
                            Utils.LoggerDebug("Upload again completed,fileId is " + fileId);
                            return false;
                        }
                        else
                        {
                            Utils.LoggerDebug("Get models count is  0, remove fileId, true");
                            TaskIdUtils.RemoveFromDic(fileId);
                            return true;
                        }
                    }
                    else
                    {
                        Utils.LoggerDebug($"Upload query can't needUpload or count is 0，remove fileId, true");
                        TaskIdUtils.RemoveFromDic(fileId);
                        return true;
                    }
                }
                else
                {
                    Utils.LoggerDebug("Upload query result is null, false");
                    return false;
                }

            });
        }

        #endregion

        /// <summary>
        /// 判断是否支持改格式的文件
        /// </summary>
        /// <returns><c>true</c>, if support format was ised, <c>false</c> otherwise.</returns>
        /// <param name="filePath">File path.</param>
        public bool IsSupportFormat(string filePath)
        {
            // Example: SCAN.PDF passes as .pdf. A .gif, a name with no extension, an empty path or
            // a file that is already gone returns false.
            if (String.IsNullOrEmpty(filePath))
            {
                return false;
            }
            if (!System.IO.File.Exists(filePath))
            {
                return false;
            }
            var extName = System.IO.Path.GetExtension(filePath).ToLower();
            return SupportFormatList.Contains(extName);
        }

        /// <summary>
        /// 检查文件是否是占用中
        /// </summary>
        /// <returns><c>true</c>, if IO exception check, <c>false</c> otherwise.</returns>
        public bool IsFileLockedAgain(FileInfo file)
        {
            // Tries an exclusive read-write open. An IOException counts as locked and is reported;
            // other exceptions, such as a denied access, are not caught. The stream is closed in
            // finally either way.
            FileStream stream = null;
            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException e)
            {
                Utils.UploadHandleError("Check again，{0} This file is using", file.Name, e);
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
            //file is not locked
            return false;
        }

        #region 8个文件夹相关
        /// <summary>
        /// パスを取得する（△コンターフォルダ）
        /// </summary>
        /// <returns>△フォルダ</returns>
        public string GetDestDir()
        {
            // Returns the DestPdf folder under the ProgramData path, creating it and any missing
            // parents on demand. Returns null after a reported failure. RemoveDestPdf and
            // RemoveLongTimePdf clean this folder.
            try
            {
                var destPDFPath = Path.Combine(Utils.GetTortabexInProgramDataPath(), "DestPdf");
                if (!Directory.Exists(destPDFPath))
                {
                    Directory.CreateDirectory(destPDFPath);
                }
                return destPDFPath;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "GetDestDir", e);
                return null;
            }
        }

        /// <summary>
        /// Unlike GetDestDir, this returns null when the ProgramData base folder itself is missing,
        /// instead of creating it. The PDF path then skips splitting.
        /// </summary>
        public string GetSplitDir()
        {
            try
            {
                var programDataPath = Utils.GetTortabexInProgramDataPath();
                if (Directory.Exists(programDataPath))
                {
                    var path = Path.Combine(programDataPath, "SplitPdf");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    return path;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "GetSplitDir", e);
                return null;
            }
        }

        /// <summary>
        /// Follows the same rules as GetSplitDir, for the QuesPdf folder. When it returns null,
        /// CopyOriginPdfToQuesDir records the file's key without making a copy.
        /// </summary>
        public string GetQuesDir()
        {
            try
            {
                var programDataPath = Utils.GetTortabexInProgramDataPath();
                if (Directory.Exists(programDataPath))
                {
                    var path = Path.Combine(programDataPath, "QuesPdf");
                    if (!Directory.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }
                    return path;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "GetQuesDir", e);
                return null;
            }
        }
        /// <summary>
        /// 予備
        /// </summary>
        public void RemoveDestPdf()
        {
            try
            {
                // Deletes every file in DestPdf on a pool thread after a one-second wait. Files
                // that cannot be deleted are skipped silently, and the method returns before any
                // file is removed.
                Task.Run(async () =>
                {
                    await Task.Delay(1000);// 暂时延迟的目的是为了防止视图占用该图片
                    var destDir = GetDestDir();
                    if (!string.IsNullOrEmpty(destDir) && Directory.Exists(destDir))
                    {
                        DirectoryInfo dicInfo = new DirectoryInfo(destDir);
                        FileInfo[] files = dicInfo.GetFiles();
                        foreach (FileInfo item in files)
                        {
                            try
                            {
                                File.Delete(item.FullName);
                            }
                            catch
                            {

                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "RemoveDestPdf", e);
            }
        }
        /// <summary>
        /// Deletes DestPdf files created more than seven days ago; files that cannot be deleted are
        /// skipped. InitServiceAction calls it once per start.
        /// </summary>
        public void RemoveLongTimePdf()
        {
            try
            {
                var destDir = GetDestDir();
                if (!string.IsNullOrEmpty(destDir) && Directory.Exists(destDir))
                {
                    DirectoryInfo dicInfo = new DirectoryInfo(destDir);
                    FileInfo[] files = dicInfo.GetFiles();
                    DateTime now = System.DateTime.Now;
                    // Seven days in milliseconds: 24 × 60 × 60 × 1000 × 7 = 604,800,000, which
                    // still fits in int before it is widened to long. Example: a file created 8
                    // days ago is 691,200,000 ms old and is deleted.
                    long deleteTime = 24 * 60 * 60 * 1000 * 7;
                    foreach (FileInfo item in files)
                    {
                        DateTime creatTime = item.CreationTime;
                        if ((now - creatTime).TotalMilliseconds > deleteTime)
                        {
                            try
                            {
                                File.Delete(item.FullName);
                            }
                            catch
                            {

                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "RemoveLongTimePdf", e);
            }
        }

        /// <summary>
        /// Deletes source files later instead of right after processing. It runs only when
        /// PdfDelete is 1 and DelayDelete is 1, and removes only files with a supported extension
        /// created more than one day ago. It is called hourly, so a file goes within about an hour
        /// after passing the one-day mark.
        /// </summary>
        public void RemoveFileInInputDir()
        {
            try
            {
                Utils.LoggerDebug("Timer is reached, RemoveFileInInputDir");
                if (GlobalValues.PdfDelete == 1)
                {
                    if (GlobalValues.DelayDelete == 1)
                    {
                        if (!string.IsNullOrEmpty(GlobalValues.InputDirPath) && Directory.Exists(GlobalValues.InputDirPath))
                        {
                            DirectoryInfo dicInfo = new DirectoryInfo(GlobalValues.InputDirPath);
                            FileInfo[] files = dicInfo.GetFiles();
                            DateTime now = System.DateTime.Now;
                            // One day is 86,400,000 ms. Example: a file created 25 hours ago is
                            // 90,000,000 ms old and is deleted; one created 23 hours ago stays.
                            long deleteTime = 24 * 60 * 60 * 1000 * 1;
                            foreach (var item in files)
                            {
                                if (SupportFormatList.Contains(item.Extension.ToLower()))
                                {
                                    DateTime creatTime = item.CreationTime;
                                    if ((now - creatTime).TotalMilliseconds > deleteTime)
                                    {
                                        try
                                        {
                                            File.Delete(item.FullName);
                                            Utils.LoggerDebug("RemoveFileInInputDir,file is " + item.FullName);
                                        }
                                        catch
                                        {

                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "RemoveFileInInputDir", e);
            }
        }
        #endregion
        #region 拆分上传
        /// <summary>
        /// n % 2 is 1 for odd positive n and 0 for even n, and Convert.ToBoolean maps non-zero to
        /// true. The page loops pass zero-based indexes, so PdfMode 1 keeps indexes 0, 2, 4 (pages
        /// 1, 3, 5) and PdfMode 2 keeps indexes 1, 3 (pages 2, 4).
        /// </summary>
        public bool IsOdd(int n)
        {
            return Convert.ToBoolean(n % 2);
        }

        /// <summary>
        /// PDFのパスから、Bitmapに変換する
        /// </summary>
        /// <returns></returns>
        /// <param name="filePath">File path.</param>
        public Bitmap PDFToBitmap(String filePath)
        {
            // Renders a single-page PDF through Spire.Pdf at 300 dpi in both directions and
            // converts the result with JpgHelper. Returns null for an empty path, a missing file,
            // an extension other than .pdf, a page count other than one, or any exception, which
            // is reported.
            Spire.Pdf.PdfDocument doc = null;
            try
            {
                if (String.IsNullOrEmpty(filePath))
                {
                    return null;
                }
                if (!File.Exists(filePath))
                {
                    return null;
                }
                if (Path.GetExtension(filePath).ToLower() != ".pdf")
                {
                    return null;
                }
                doc = new Spire.Pdf.PdfDocument(filePath);
                // Multi-page files are split into one-page PDFs by PDFSpliteApplyRegUpload first,
                // so only page 0 is ever rendered here.
                if (doc.Pages.Count != 1)
                {
                    return null;
                }
                Image bitmap = doc.SaveAsImage(0, 300, 300);
                Console.WriteLine(string.Format($"PDF to Img,Image format is  {bitmap.PixelFormat}, dpi is {bitmap.HorizontalResolution}"));
                Bitmap bm = JpgHelper.GetBitmapFromImage(bitmap);
                doc.Close();
                doc.Dispose();
                doc = null;
                bitmap.Dispose();
                return bm;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "PDFToBitmap", e);
                return null;
            }
            finally
            {
                // A document still open after a return or a throw above is closed here.
                doc?.Dispose();
            }
        }

        /// <summary>
        /// Writes a page's rotated image bytes to the dest folder as &lt;imgFileId&gt;.jpeg and
        /// keeps any existing file with that name. Empty bytes, an empty id or a missing folder
        /// only log a line. Null bytes throw inside the try and are reported.
        /// </summary>
        public void SaveImgBytesToDestPath(Byte[] imgData, String imgFileId)
        {
            try
            {
                var destDir = Utils.GetDestDir();
                if (!string.IsNullOrEmpty(destDir) && Directory.Exists(destDir) && imgData.Length > 0 && !string.IsNullOrEmpty(imgFileId))
                {
                    var destName = imgFileId + ".jpeg";
                    var destPath = Path.Combine(destDir, destName);
                    if (!File.Exists(destPath))
                    {
                        Tortabex.Common.JpgHelper.SaveToDestPathWithImgData(imgData, destPath);
                    }
                    Utils.LoggerDebug("Save ImgData to destPath = " + destName);
                }
                else
                {
                    Utils.LoggerDebug("Save ImgData  to dest path error");
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("OCRRegService", "SaveImgDataToDestPath", e);
            }
        }
        #endregion

        #region 分割pdf文件，TIFF文件
        /// <summary>
        /// A one-frame TIFF goes down the single-image path. With more frames, the frames that
        /// PdfMode keeps are counted, and one apply request announces that count. Each kept frame
        /// is then recognized and grouped through RegAndUploadWithImgData, using the server's task
        /// ids in order. After the loop, a handler waits for UploadTaskQueue to report the fileId
        /// and then polls UploadQuery. Returns true once the apply request succeeded.
        /// </summary>
        public bool TiffSpliteApplyRegUpload(FileInfo fileInfo)
        {
            try
            {
                if (fileInfo == null)
                {
                    return false;
                }
                if (!fileInfo.Exists)
                {
                    return false;
                }
                var extName = fileInfo.Extension.ToLower();
                if (!TiffFormat.Contains(extName))
                {
                    return false;
                }
                Utils.LoggerDebug("Start conver tiff to jpeg");
                // using disposes the TIFF image on every exit, including the early return after a
                // single frame.
                using (var tiffImage = Image.FromFile(fileInfo.FullName))
                {
                    // The first frame dimension is used both to count frames and to select them.
                    var frameDimension = new FrameDimension(tiffImage.FrameDimensionsList[0]);
                    var frameCount = tiffImage.GetFrameCount(frameDimension);
                    var imgNameWithoutExt = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                    if (frameCount == 1)
                    {
                        tiffImage.SelectActiveFrame(frameDimension, 0);
                        // new Bitmap(tiffImage) copies the frame that is currently active into a
                        // separate bitmap.
                        var bitmap = new Bitmap(tiffImage);
                        if (bitmap != null)
                        {
                            ///上传
                            return OneImgRegApplyUploadWithImgData(fileInfo, bitmap);
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        var orginFile = fileInfo.Name;
                        int pageCount = 0;
                        // This first pass only counts the kept frames, so pageCount can go into
                        // the apply request before any frame is processed. Example: with 5 frames,
                        // PdfMode 1 keeps indexes 0, 2, 4 and gives 3, while PdfMode 2 keeps 1, 3
                        // and gives 2. Any other PdfMode keeps none.
                        for (int i = 0; i < frameCount; i++)
                        {
                            bool isOK = false;
                            if (GlobalValues.PdfMode == 0)
                            {
                                isOK = true;
                            }
                            else if (GlobalValues.PdfMode == 1)
                            {
                                if (!IsOdd(i))
                                {
                                    isOK = true;
                                }
                            }
                            else if (GlobalValues.PdfMode == 2)
                            {
                                if (IsOdd(i))
                                {
                                    isOK = true;
                                }
                            }
                            if (isOK)
                            {
                                pageCount++;
                            }
                        }

                        Dictionary<string, dynamic> applyData = new Dictionary<string, dynamic>();
                        applyData["shootType"] = 5;
                        applyData["originFileName"] = string.IsNullOrEmpty(orginFile) ? "" : orginFile;
                        applyData["pageCount"] = pageCount;
                        applyData["qrIndexMode"] = GlobalValues.QRIndexMode;
                        applyData["timestamp"] = Utils.GetCreationTimestamp(fileInfo.CreationTime);
                        applyData["serverTimeMs"] = GlobalValues.kUseServerTimeMs;
                        var response = NetworkApi<ApplyModel>.Instance.ExecuteFunc(() =>
                        {
                            return NetworkApi<ApplyModel>.Instance.RequestData(Config.kAsyncApplyURL(), applyData);

                        }).Result.result;
                        if (response == null)
                        {
                            Utils.UploadHandleError("HomeViewModel", "AsyncApplyURL", new Exception(orginFile + "  Failed to  request  AsyncApplyURL"));
                            LogDelegate?.Invoke(imgNameWithoutExt, Utils.GetCurrentTime(), I18nStrings.ErrorRequestTip);
                            return false;
                        }
                        else
                        {
                            Utils.LoggerDebug(orginFile + " apply sucess");
                            HandlePrescriptionNumModel(response.prescriptionNum);
                            if (response.applyResult != null)
                            {
                                var applyResult = response.applyResult;
                                var taskIds = new List<string>();
                                if (applyResult.taskIds != null)
                                {
                                    foreach (var taskItem in applyResult.taskIds)
                                    {
                                        taskIds.Add(taskItem.taskId);
                                    }
                                }
                                List<QRInfoModel> needMergeList = new List<QRInfoModel>();//傳票＋処方せん分割合併するModelList 分割のカウンタ
                                int index = 0;
                                // The second pass repeats the same selection. index counts kept
                                // frames only, so taskIds[index] and the 1-based page number index
                                // + 1 follow the kept order, while the name suffix i + 1 follows
                                // the frame's position in the file.
                                for (int i = 0; i < frameCount; i++)
                                {

                                    bool isOK = false;
                                    if (GlobalValues.PdfMode == 0)
                                    {
                                        isOK = true;
                                    }else if (GlobalValues.PdfMode == 1)
                                    {
                                        if (!IsOdd(i))
                                        {
                                            isOK = true;
                                        }
                                    }
                                    else if (GlobalValues.PdfMode == 2)
                                    {
                                        if (IsOdd(i))
                                        {
                                            isOK = true;
                                        }
                                    }
                                    if (isOK)
                                    {
                                        tiffImage.SelectActiveFrame(frameDimension, i);
                                        var bitmap = new Bitmap(tiffImage);
                                        var taskId = taskIds[index];
                                        // Example: for scan.tif with PdfMode 2, frame index 3 is
                                        // the second kept frame, so it is named scan_4, takes
                                        // taskIds[1] and gets page number 2.
                                        var currentImgFileName = String.Format("{0}_{1}", imgNameWithoutExt, i + 1);
                                        if (bitmap != null)
                                        {
                                                // isLast marks the last selected frame, which
                                                // closes the open group.
                                                bool isLast = (index == pageCount - 1);
                                                RegAndUploadWithImgData(applyResult.fileId, currentImgFileName, bitmap, taskId, index + 1, isLast, needMergeList);
                                        }
                                        else
                                        {
                                            // Fallback that registers the page as ConvertToImg and
                                            // uploads it without an image.
                                            var modelEmpty = new QRInfoModel(currentImgFileName, null, "", index);
                                            modelEmpty.id = taskId;
                                            modelEmpty.fileStatus = UploladFileStatus.ConvertToImg;
                                            TaskIdUtils.AddToDicWithInfoModel(applyResult.fileId, taskId, modelEmpty);
                                            AddToTaskQueue(modelEmpty, applyResult.fileId);
                                        }
                                        index++;
                                    }
                                }

                                // The handler is added to the shared queue callback and reacts
                                // only to this file's fileId, removing itself then. When the queue
                                // reports the file, UploadQuery is polled until the server reports
                                // nothing missing or the id leaves the task dictionary.
                                Action<string> uploadedCallBack = null;
                                uploadedCallBack = (String fileId) =>
                                {
                                    if (fileId == applyResult.fileId)
                                    {
                                        UploadTaskQueue.Instance.CallBack -= uploadedCallBack;
                                        Utils.LoggerDebug($"【OCRRegService】PDFSpliteApplyRegUpload，Start upload query. FileId is {applyResult.fileId}");
                                        bool isContinue = false;
                                        while (!isContinue && TaskIdUtils.IsInDic(applyResult.fileId))
                                        {
                                            isContinue = UploadQuery(applyResult.fileId).Result;
                                        }
                                        Utils.LoggerDebug($"【OCRRegService】PDFSpliteApplyRegUpload，After query, all the files were uploaded successfully .FileId is {applyResult.fileId}");
                                    }
                                };
                                // Subscribed only after every kept frame has been handed on for
                                // recognition and queuing.
                                UploadTaskQueue.Instance.CallBack += uploadedCallBack;

                            }
                        }
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "ConvertTiffToJpeg", e);
                return false;
            }
        }

        /// <summary>
        /// PDF counterpart of the TIFF path. The file is opened with PdfSharp, with retries; if it
        /// cannot be opened it is copied to QuesPdf as type 3 and false is returned. A one-page
        /// file is rendered directly and handled like an image; if rendering fails it is copied as
        /// type 1 and still reported handled. Longer files are split into
        /// SplitPdf\&lt;name&gt;\&lt;name&gt;_&lt;n&gt;.pdf, and each kept page is rendered,
        /// recognized and grouped. Pages that fail to render are uploaded as ConvertToImg and send
        /// the original to QuesPdf as type 2.
        /// </summary>
        public bool PDFSpliteApplyRegUpload(FileInfo fileInfo)
        {
            PdfSharp.Pdf.PdfDocument inputDocument = null;
            try
            {
                if (fileInfo == null)
                {
                    return false;
                }
                if (!fileInfo.Exists)
                {
                    return false;
                }
                if (fileInfo.Extension.ToLower() != ".pdf")
                {
                    return false;
                }
                // ExecuteSplitPdfFunc retries a null result up to three more times, two seconds
                // apart, blocking this thread meanwhile.
                inputDocument = ExecuteSplitPdfFunc(() =>
                {
                    return PdfReaderOpenPdf(fileInfo);
                });
                if (inputDocument != null)
                {
                    if (inputDocument.PageCount == 1)
                    {
                        // Disposed before rendering, because Spire.Pdf renders the single page
                        // from the file path, not from this document.
                        inputDocument.Dispose();
                        Utils.LoggerDebug("OCRRegService," + fileInfo.Name + " is one page, inputDocument dispose");
                        Utils.GetCpuMemNow("Start PDFToBitmap,Name is " + fileInfo.Name + " ");
                        var img = PDFToBitmap(fileInfo.FullName);
                        Utils.GetCpuMemNow("End PDFToBitmap,Name is " + fileInfo.Name);

                        if (img != null)
                        {
                            return OneImgRegApplyUploadWithImgData(fileInfo, img);
                        }
                        else
                        { // 报错文件拷贝
                            CopyOriginPdfToQuesDir(fileInfo.FullName, 1);
                            // Returning true lets the source be deleted when PdfDelete is 0; the
                            // copy in QuesPdf keeps the content.
                            return true;
                        }
                    }
                    else
                    { // 分页面处理
                        var splitDir = GetSplitDir();
                        int haveErrorCount = 0;
                        // When SplitPdf cannot be provided, no page is processed and the method
                        // still returns true further down.
                        if (!string.IsNullOrEmpty(splitDir) && Directory.Exists(splitDir))
                        {
                            var destNameWithoutExt = Path.GetFileNameWithoutExtension(fileInfo.FullName);
                            var currentDirPath = Path.Combine(splitDir, destNameWithoutExt);
                            // CreateDirectory does nothing when the folder already exists, for
                            // example one left behind by an earlier file with the same name.
                            Directory.CreateDirectory(currentDirPath);
                            int pageCount = 0;
                            for (int i = 0; i < inputDocument.PageCount; i++)
                            {
                                bool isOK = false;
                                if (GlobalValues.PdfMode == 0)
                                {
                                    isOK = true;
                                }
                                else if (GlobalValues.PdfMode == 1)
                                {
                                    if (!IsOdd(i))
                                    {
                                        isOK = true;
                                    }
                                }
                                else if (GlobalValues.PdfMode == 2)
                                {
                                    if (IsOdd(i))
                                    {
                                        isOK = true;
                                    }
                                }
                                if (isOK)
                                {
                                    pageCount++;
                                }
                            }


                            var oriFileName = fileInfo.Name;
                            Dictionary<string, dynamic> applyData = new Dictionary<string, dynamic>();
                            applyData["shootType"] = 5;
                            applyData["originFileName"] = string.IsNullOrEmpty(oriFileName) ? "" : oriFileName;
                            applyData["pageCount"] = pageCount;
                            applyData["qrIndexMode"] = GlobalValues.QRIndexMode;
                            applyData["timestamp"] = Utils.GetCreationTimestamp(fileInfo.CreationTime);
                            applyData["serverTimeMs"] = GlobalValues.kUseServerTimeMs;
                            Console.WriteLine("【OCRRegService】PDFSpliteApplyRegUpload, applyRequest is " + JsonConvert.SerializeObject(applyData));
                            var response = NetworkApi<ApplyModel>.Instance.ExecuteFunc(() =>
                            {
                                return NetworkApi<ApplyModel>.Instance.RequestData(Config.kAsyncApplyURL(), applyData);

                            }).Result.result;
                            if (response == null)
                            {
                                Utils.UploadHandleError("OCRRegService", "AsyncApplyURL", new Exception(oriFileName + "  Failed to  request  AsyncApplyURL"));
                                LogDelegate?.Invoke(destNameWithoutExt, Utils.GetCurrentTime(), I18nStrings.ErrorRequestTip);
                                inputDocument.Dispose();
                                Utils.LoggerDebug("OCRRegService," + fileInfo.Name + "  apply fail, inputDocument dispose");
                                return false;
                            }
                            else
                            {
                                HandlePrescriptionNumModel(response.prescriptionNum);
                                if (response.applyResult != null)
                                {
                                    var applyResult = response.applyResult;
                                    Utils.LoggerDebug("【OCRRegService】PDFSpliteApplyRegUpload，" + oriFileName + " apply sucess");
                                    var taskIds = new List<string>();
                                    if (applyResult.taskIds != null)
                                    {
                                        foreach (var taskItem in applyResult.taskIds)
                                        {
                                            taskIds.Add(taskItem.taskId);// 有序个
                                        }
                                    }
                                    List<QRInfoModel> needMergeList = new List<QRInfoModel>();//傳票＋処方せん分割合併するModelList 分割のカウンタ
                                    int index = 0;
                                    for (int i = 0; i < inputDocument.PageCount; i++)
                                    {
                                        bool isOK = false;
                                        if (GlobalValues.PdfMode == 0)
                                        {
                                            isOK = true;
                                        }
                                        else if (GlobalValues.PdfMode == 1)
                                        {
                                            if (!IsOdd(i))
                                            {
                                                isOK = true;
                                            }
                                        }
                                        else if (GlobalValues.PdfMode == 2)
                                        {
                                            if (IsOdd(i))
                                            {
                                                isOK = true;
                                            }
                                        }
                                        Console.WriteLine(String.Format("pdfMode = {0}  idx = {1}  isOK = {2}", GlobalValues.PdfMode, i, isOK));

                                        if (isOK)
                                        {
                                            // taskIds[index] pairs the n-th kept page with the
                                            // n-th id the server returned.
                                            var taskId = taskIds[index];
                                            using (PdfSharp.Pdf.PdfDocument outputDocument = new PdfSharp.Pdf.PdfDocument())
                                            {//新建pdf文件使用
                                                // Each kept page is copied into a new document of
                                                // its own, so Spire.Pdf can render it as a one-page
                                                // file.
                                                outputDocument.Version = inputDocument.Version;
                                                outputDocument.Info.Title = $"Page {i + 1} of {inputDocument.Info.Title}";
                                                outputDocument.Info.Creator = inputDocument.Info.Creator;
                                                // Example: page index 2 of rx.pdf is saved as
                                                // rx_3.pdf in SplitPdf\rx, and its image is named
                                                // rx_3.
                                                var outputFileName = $"{destNameWithoutExt}_{i + 1}.pdf";
                                                var currentSplitCompletePath = Path.Combine(currentDirPath, outputFileName);
                                                // Adding a page from another document works because
                                                // PdfReaderOpenPdf opened the source in Import mode.
                                                outputDocument.AddPage(inputDocument.Pages[i]);
                                                outputDocument.Save(currentSplitCompletePath);
                                                var currentImgName = String.Format("{0}_{1}", destNameWithoutExt, i + 1);
                                                var bitmap = PDFToBitmap(currentSplitCompletePath);
                                                if (bitmap != null)
                                                {
                                                    var isLast = (index == pageCount - 1); // the last selected page
                                                    Console.WriteLine($"【OCRRegService】PDFSpliteApplyRegUpload，Start RegAndUpload {currentImgName}，taskid = {taskId}, isLast {isLast}");
                                                    RegAndUploadWithImgData(applyResult.fileId, currentImgName, bitmap, taskId, index + 1, isLast, needMergeList);
                                                    // outputDocument 是直接切割的pdf文件，在转Jpeg之后就没有用了，需要删除
                                                    try
                                                    {
                                                        // Only a split file that rendered is deleted. A page
                                                        // that failed to render leaves its split file
                                                        // behind, and with it the folder.
                                                        File.Delete(currentSplitCompletePath);
                                                    }
                                                    catch
                                                    {
                                                    }
                                                }
                                                else
                                                {
                                                    var modelEmpty = new QRInfoModel(currentImgName, null, "", index); // 空白
                                                    modelEmpty.id = taskId;
                                                    modelEmpty.fileStatus = UploladFileStatus.ConvertToImg;
                                                    TaskIdUtils.AddToDicWithInfoModel(applyResult.fileId, taskId, modelEmpty);
                                                    AddToTaskQueue(modelEmpty, applyResult.fileId);
                                                    // haveErrorCount only decides whether the original
                                                    // file is copied to QuesPdf after the loop.
                                                    haveErrorCount++;//报错，则会拷贝原文件；

                                                   
                                                }
                                            }
                                        index++;
                                        }
                                    }
                                    Console.WriteLine("Finish for ,add callback");
                                    // Queue中任务的回调; it removes itself once its file is reported.
                                    Action<string> uploadedCallBack = null;
                                    // The query loop runs inside the queue's callback, so it
                                    // occupies the thread that raises CallBack until polling ends.
                                    // The fileId check keeps other files' completions from
                                    // starting it.
                                    uploadedCallBack = (String fileId) =>
                                    {
                                        if (fileId == applyResult.fileId)
                                        {
                                            UploadTaskQueue.Instance.CallBack -= uploadedCallBack;
                                            Console.WriteLine("【OCRRegService】PDFSpliteApplyRegUpload，fileId = " + fileId + " ，Queue中的全部上传完毕");
                                            Utils.LoggerDebug($"【OCRRegService】PDFSpliteApplyRegUpload，Start upload query. FileId is {applyResult.fileId}");
                                            bool isContinue = false;
                                            while (!isContinue && TaskIdUtils.IsInDic(applyResult.fileId))
                                            {
                                                isContinue = UploadQuery(applyResult.fileId).Result;
                                            }
                                            Utils.LoggerDebug($"【OCRRegService】PDFSpliteApplyRegUpload，After query, all the files were uploaded successfully .FileId is {applyResult.fileId}");
                                        }
                                    };
                                    UploadTaskQueue.Instance.CallBack += uploadedCallBack;
                                    // 放在所有文件做完后处理
                                    DirectoryInfo directoryInfo = new DirectoryInfo(currentDirPath);// 当存在切割文件和图片时，仅删除，原分割的文件，保留原分割
                                    // The per-file split folder is removed only when it is empty
                                    // and is not SplitPdf itself.
                                    if (directoryInfo.Exists && directoryInfo.FullName != splitDir && directoryInfo.GetFiles().Count() == 0)
                                    {
                                        Utils.LoggerDebug("Delete dir that include pdf files in splite,Dir name  is " + directoryInfo.FullName);
                                        directoryInfo.Delete();
                                    }
                                }
                            }
                        }

                        if (haveErrorCount>0)
                        {
                            Utils.LoggerDebug(String.Format("Path is {0}, error count is {1}", fileInfo.FullName, haveErrorCount));
                            CopyOriginPdfToQuesDir(fileInfo.FullName, 2);
                        }
                        // Reached after a successful apply and also when splitting was skipped; no
                        // page is read from the document after this point.
                        inputDocument.Dispose();
                        Utils.LoggerDebug("OCRRegService," + fileInfo.Name + " handle finish, inputDocument dispose");
                        return true;
                    }
                }
                else
                {
                    Utils.LoggerDebug("OCRRegService,inputDocument is null,the filePath is " + fileInfo.FullName);
                    CopyOriginPdfToQuesDir(fileInfo.FullName, 3);
                    return false;
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "SplitPDF ERROR ,the filePath is " + fileInfo.FullName, e);
                // The catch closes the document and keeps a type 3 copy, whatever stage failed.
                inputDocument?.Dispose();
                CopyOriginPdfToQuesDir(fileInfo.FullName, 3);
                return false;
            }
        }

        /// <summary>
        /// 原始方法不需要进行错误的处理
        /// </summary>
        /// <returns>The file document.</returns>
        /// <param name="fileInfo">File info.</param>
        public PdfSharp.Pdf.PdfDocument PdfReaderOpenPdf(FileInfo fileInfo)
        {
            // Returns null instead of throwing for a null, missing or non-.pdf file, or for any
            // open error; ExecuteSplitPdfFunc treats null as a reason to retry. Import mode is
            // what allows pages to be copied into the per-page documents.
            try
            {
                if (fileInfo == null)
                {
                    return null;
                }
                if (!fileInfo.Exists)
                {
                    return null;
                }
                if (fileInfo.Extension.ToLower() != ".pdf")
                {
                    return null;
                }
                PdfSharp.Pdf.PdfDocument inputDocument = PdfReader.Open(fileInfo.FullName, PdfDocumentOpenMode.Import);//可以使用ModifyOpen,然后使用修改（oriFile执行bat修改）
                return inputDocument;

            }
            catch (Exception e)
            {
                Utils.UploadHandleError("OCRRegService", "PdfReaderOpenPdf", e);
                return null;
            }
        }

        /// <summary>
        ///  执行 拆分pdf 文件，会有3次重试机制
        /// </summary>
        /// <returns>The split pdf func.</returns>
        /// <param name="target">Target.</param>
        /// <param name="retryCount">Retry count.</param>
        /// <param name="current">Current.</param>
        public PdfSharp.Pdf.PdfDocument ExecuteSplitPdfFunc(Func<PdfSharp.Pdf.PdfDocument> target, int retryCount = 3, int current = 0)
        {
            // Calls target and retries recursively on a null result until retryCount - current
            // reaches 0. With the defaults, attempts run at current 0, 1, 2 and 3: four calls and
            // three waits of 2000 ms, 6 seconds in all, before null is returned. The sleep blocks
            // the calling thread.
            var pdfDocument = target.Invoke();
            if (pdfDocument != null)
            {
                return pdfDocument;
            }
            else
            {
                if (retryCount - current <= 0)
                {
                    Console.WriteLine("ExecuteSplitPdfFunc, try than three times, return null");
                    return null;
                }
                current++;
                Utils.LoggerDebug($"ExecuteSplitPdfFunc, try {current}, waiting 2s");
                Thread.Sleep(2000);
                Utils.LoggerDebug("ExecuteSplitPdfFunc, finish wait, invoke");
                return ExecuteSplitPdfFunc(target, retryCount, current); // 直到返回null或者返回document
            }
        }

        /// <summary>
        /// Recognizes one page and registers it in TaskIdUtils under fileId and taskId. It then
        /// decides whether the page starts a new QR group or continues the open group in
        /// needMergeList, a list the caller keeps across all pages of one file. A page whose QR
        /// text contains "JAHIS", or is exactly one character, closes the open group; other pages
        /// with text extend it. A first page without "JAHIS" is uploaded on its own. A state of -2
        /// is handled as an empty page.
        /// </summary>
        private bool RegAndUploadWithImgData(string fileId, string imageName, Bitmap imageData, string taskId, int index, bool isLast, List<QRInfoModel> needMergeList)
        {
            Utils.GetCpuMemNow("Start HandleImg in dll，Name is " + imageName);
            byte[] imgRotate;
            int imgRotateState;
            var qrStr = QRDeteRegService.HandleImg(imageData, true, out imgRotate, out imgRotateState);
            System.GC.Collect();
            GC.WaitForPendingFinalizers();
            Utils.GetCpuMemNow("End HandleImg in dll，Name is " + imageName);
            Utils.LoggerDebug($"【OCRRegService】RegAndUploadWithImgData，name is {imageName}, rotation is {imgRotateState}");

            // Example: p1 contains "JAHIS", p2 has plain text, and p3 contains "JAHIS" and is the
            // last page. p1 opens [p1], p2 joins to give [p1, p2], p3 flushes [p1, p2], and p3 is
            // then added and flushed on its own.
            if (imgRotateState != -2)
            {
                LogDelegate?.Invoke(imageName, Utils.GetCurrentTime(), I18nStrings.MainLogProgress); // log
                QRInfoModel infoModel = new QRInfoModel(imageName, imgRotate, qrStr, index);
                infoModel.id = taskId;
                TaskIdUtils.AddToDicWithInfoModel(fileId, taskId, infoModel);
                // isLast is set by the caller only for the last selected page of the file. The open
                // group must be flushed here, or its pages would never be queued for upload.
                if (isLast)
                { // 最后一个前，处理之前的倒数第二个
                    // On the last page, a page that starts a group first flushes the open group,
                    // while any other page simply joins it. Either way the list is flushed again
                    // after the page is added, so no group stays open.
                    if (qrStr.Contains("JAHIS") || qrStr.Length == 1)
                    {
                        Console.WriteLine("【OCRRegService】RegAndUploadWithImgData. Merge,isLast next Contain Jahis or isEmpty, then UploadQR、 add、UploadQR");
                        // 如果qr是空白的话，就可能收到，如果不上传Qr的话，就早最后上传，如果上传的话，放在添加list中上传
                        UploadQRImgWithList(needMergeList, fileId);
                    }
                    else
                    {
                        Console.WriteLine("【OCRRegService】RegAndUploadWithImgData. Merge, isLast, next not Contain Jahis, then add、UploadQR");
                    }

                    needMergeList.Add(infoModel);
                    UploadQRImgWithList(needMergeList, fileId);

                }
                else
                {
                    // Not the last page, and a group is open: a page that starts a group flushes
                    // the old group and opens a new one with itself; any other page joins the open
                    // group.
                    if (needMergeList.Count > 0)
                    {
                        if (qrStr.Contains("JAHIS") || qrStr.Length == 1)
                        {
                            Console.WriteLine("【OCRRegService】RegAndUploadWithImgData. Merge, next Contain Jahis or is empty,  then UploadQR 、add");
                            UploadQRImgWithList(needMergeList, fileId);
                            needMergeList.Add(infoModel);
                        }
                        else
                        {
                            Console.WriteLine("【OCRRegService】RegAndUploadWithImgData. Merge, next not Contain Jahis， then add  ");
                            needMergeList.Add(infoModel);
                        }
                    }
                    else
                    {
                        // No group is open: a "JAHIS" page opens one and waits for continuations,
                        // while any other page, including a one-character result, is flushed on
                        // its own at once.
                        if (qrStr.Contains("JAHIS"))
                        {
                            Console.WriteLine("【OCRRegService】RegAndUploadWithImgData. Merge, list is 0，Contain Jahis， then add");
                            needMergeList.Add(infoModel);
                        }
                        else
                        {
                            Console.WriteLine("【OCRRegService】RegAndUploadWithImgData. Merge, list is 0， not Contain Jahis ,then add、UploadQR");
                            needMergeList.Add(infoModel);
                            UploadQRImgWithList(needMergeList, fileId);
                        }
                    }
                }
                return true;
            }
            else
            {
                Console.WriteLine("【OCRRegService】RegAndUploadWithImgData. The img is empty");
                // An empty last page would otherwise leave the open group unflushed. An empty page
                // in the middle leaves the group open for the pages that follow.
                if (isLast && needMergeList.Count > 0)
                {
                    Console.WriteLine("【OCRRegService】RegAndUploadWithImgData. The img is empty 、is Last、needMergeList count > 0, uploadQR");
                    UploadQRImgWithList(needMergeList, fileId);
                }
                // completion network request and count
                var emptyModel = new QRInfoModel(imageName, null, "", index);
                // Empty pages are still registered and queued, with status EmptyImg, so every page
                // counted in pageCount gets an upload.
                emptyModel.id = taskId;
                emptyModel.fileStatus = UploladFileStatus.EmptyImg;
                TaskIdUtils.AddToDicWithInfoModel(fileId, taskId, emptyModel);
                AddToTaskQueue(emptyModel, fileId);
                return true;
            }
        }

        /// <summary>
        /// Flushes one group. Walking the pages in order, a page containing "JAHIS" resets the
        /// merged text to its own content, and any other page with more than one character appends
        /// to it; each such page's id goes into include. Pages containing "JAHIS" then get the
        /// merged text and the whole include list, and other contributing pages an include of their
        /// own id only. If the merged text contains "JAHIS", the first page goes through UploadQR.
        /// Every page is then queued, and the shared list is cleared.
        /// </summary>
        private void UploadQRImgWithList(List<QRInfoModel> needMergeList, String applyId)
        {
            String mergedStr = "";
            List<string> include = new List<string>();
            //先把所有的Jahis拼接成整体，并把id返回，用于校正jahis
            foreach (var item in needMergeList)
            {
                // Example: [p1 "JAHIS-a", p2 "bc"] gives mergedStr "JAHIS-abc" and include [p1.id,
                // p2.id]. p1 then carries both the merged text and both ids, and p2 carries
                // [p2.id].
                if (item.jahisValue.Contains("JAHIS"))
                {
                    mergedStr = item.jahisValue;
                    include.Add(item.id);
                }
                else if (item.jahisValue.Length > 1)
                { //可能存在某一页的QR为乱码，或者有点不一样
                    mergedStr += item.jahisValue;
                    include.Add(item.id);
                }
            }
            //拼接好后，需要赋值给各个
            foreach (var item in needMergeList)
            {
                if (item.jahisValue.Contains("JAHIS"))
                {
                    item.jahisValue = mergedStr;
                    item.include = include;
                }
                else if (item.jahisValue.Length > 1)
                {
                    item.include = new List<string>() { item.id };
                }
            }
            Console.WriteLine("【OCRRegService】UploadQRImgWithList， mergedStr  = " + mergedStr);
            //就做后上传就好了。
            if (mergedStr.Contains("JAHIS") && needMergeList.Count > 0)
            {
                // The first page of the group is the one sent. Its content is the merged text only
                // when it is itself a "JAHIS" page.
                var uploadModel = needMergeList[0];
                Dictionary<string, dynamic> qrPar = new Dictionary<string, dynamic>(){
                            { "id", uploadModel.id},{ "qrContent", uploadModel.jahisValue}, { "include", uploadModel.include }
                        };
                // Awaited, so the result's id is set on the model before its image upload reads it.
                UploadQR(qrPar, uploadModel).Wait(); // 遍历一遍，取出merge的结果，重新赋值给对象，然后上传，
            }
            Console.WriteLine($"【OCRRegService】UploadQRImgWithList  数量为{needMergeList.Count}，在Queue中开始按照顺序上传");
            //遍历一下，需要添加在QUeue中去执行SingleUpload（除了取出来的，其他都要上传)
            foreach (var item in needMergeList)
            {
                // Pages are queued in list order under the file's applyId, after UploadQR may have
                // replaced the first page's id.
                AddToTaskQueue(item, applyId);
            }
            // Clearing the caller's list in place is what resets the group. Assigning a new list
            // here would leave the caller still holding the old pages.
            needMergeList.Clear();
        }
        #endregion

    }

}
