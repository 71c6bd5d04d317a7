/*
 * Scans a configured folder every 5 seconds for new files, uploads their Shift-JIS text to a
 * server, and shows returned error entries in a WPF window. Start checks the path, restores the
 * last creation-timestamp mark from PersistenceUtils and starts the timer. Each tick, under
 * mScanLock, looks for data and index subfolders directly under the path or one level down, picks
 * files created after the mark, advances and persists the mark, and queues one upload task per
 * file on NsipsUploadTaskQueue. A successful upload deletes the data file and its namesake in the
 * sibling index folder, and error results flow through ErrorNsipsEndFlagList into NsipsErrorWindow
 * on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using Tortabex.Persistence;
using Tortabex.Common;
using Tortabex.ViewModels;
using Tortabex.Views;
using Tortabex.Template;
using System.Windows;
using System.Windows.Controls;


namespace Tortabex.Service
{
    public class NsipsService
    {

        /// <summary>
        /// Created by StartListenNsipsDir, then disposed and set to null by Stop; being static, one
        /// timer serves the whole process.
        /// </summary>
        static System.Timers.Timer NsipsDirTimer = null;
       
        /// <summary>
        /// Creation timestamp of the newest file queued so far; only files created strictly later
        /// are picked up. It advances when files are queued, before their uploads finish, so later
        /// scans never queue a file again, even if its upload failed. A file found locked is queued
        /// again by its upload task.
        /// </summary>
        static long mUploadedTimestamp = 0;
        /// <summary>
        /// Root folder read on every tick; Start assigns it even when it then rejects the path.
        /// </summary>
        static string mNsipsPath = "";
        /// <summary>
        /// Serializes scans from overlapping timer ticks, so only one scan at a time reads and
        /// advances mUploadedTimestamp.
        /// </summary>
        static readonly object mScanLock = new object();


        /// <summary>
        /// Returns true once the timer runs; an empty or rejected path stops any running timer and
        /// returns false. The mark restored from PersistenceUtils lets a restart skip files queued
        /// before the last shutdown; a stored value of zero or less resets the mark to zero, so any
        /// file with a positive creation timestamp qualifies.
        /// </summary>
        public static bool Start(string path)
        {
            mNsipsPath = path;
            if (string.IsNullOrEmpty(path))
            {
                Utils.LoggerDebug("NsipsService path is empty");
                Stop();
                return false;
            }
            else
            {
                // Any non-empty result from CheckNsipsPath is treated as a rejection of the path.
                if (string.IsNullOrEmpty(Utils.CheckNsipsPath(path)))
                {
                    Utils.LoggerDebug("NsipsService  starting ");
                    long lastTime = PersistenceUtils.GetLastTime();
                    if (lastTime > 0)
                    {
                        mUploadedTimestamp = lastTime;
                    }
                    else
                    {
                        mUploadedTimestamp = 0;
                    }
                    
                    Utils.LoggerDebug($"NsipsService start, mLoadedTimestamp is {mUploadedTimestamp}");

                    // When a timer already exists it is only restarted; the new path still takes
                    // effect on the next tick because the handler reads mNsipsPath.
                    StartListenNsipsDir();

                    Utils.LoggerDebug("NsipsService  start running success ");
                    return true;
                }
                else {
                    Utils.LoggerDebug("NsipsService path is not right");
                    Stop();
                    return false;
                }
            }
        }


        /// <summary>
        /// AutoReset stays true, so Elapsed fires every 5 s on a thread-pool thread even while an
        /// earlier scan is still running; the handler then waits for that scan to end.
        /// </summary>
        private static void StartListenNsipsDir()
        {
            if (NsipsDirTimer == null)
            {
                NsipsDirTimer = new System.Timers.Timer();
                NsipsDirTimer.Interval = 5000 ;
                NsipsDirTimer.Elapsed += new System.Timers.ElapsedEventHandler(NsipsDirTimer_Elapsed);
                NsipsDirTimer.Enabled = true;
                NsipsDirTimer.Start();
                Utils.LoggerDebug("NsipsService is null,init ");
            }
            else
            {
                NsipsDirTimer.Start();
                Utils.LoggerDebug("NsipsService is not null ");
            }
        }

        /// <summary>
        /// Does nothing when no timer exists, and swallows errors raised while closing; the next
        /// Start then builds a fresh timer.
        /// </summary>
        public static void Stop()
        {
            try
            {
                if (NsipsDirTimer != null)
                {
                    NsipsDirTimer.Close();
                    NsipsDirTimer.Dispose();
                    NsipsDirTimer = null;
                    Utils.LoggerDebug("Nsips service stop");
                }
            }
            catch
            {

            }
        }

        #region 获取data文件夹下 的最新文件添加到异步处理队列中
        /// <summary>
        /// Folder names data and index are matched case-insensitively. When both sit directly under
        /// mNsipsPath, new files are found by listing index and uploaded from data by the same file
        /// name; when either is missing, the search moves one level down.
        /// </summary>
        private static void GetDataFilesAndUpload()
        {
            if (!Directory.Exists(mNsipsPath))
            {
                return;
            }
            DirectoryInfo tempDirInfo = new DirectoryInfo(mNsipsPath);
            DirectoryInfo[] subDirs = tempDirInfo.GetDirectories();
            if (subDirs.Length == 0)
            {
                return;
            }
            string dataDir = "";
            string indexDir = "";
            foreach (DirectoryInfo dirInfo in subDirs)
            {
                if (dirInfo.Name.ToLower().Equals("data"))
                {
                    dataDir = dirInfo.FullName;
                }
                if (dirInfo.Name.ToLower().Equals("index"))
                {
                    indexDir = dirInfo.FullName;
                }
            }

            if (Directory.Exists(dataDir) && Directory.Exists(indexDir))
            {
                DirectoryInfo indexDirInfo = new DirectoryInfo(indexDir);
                FileInfo[] indexFiles = indexDirInfo.GetFiles();
                List<FileInfo> noUploadFiles = new List<FileInfo>();
                foreach (FileInfo indexFileInfo in indexFiles)
                {
                    // The comparison is strict, so a file whose timestamp equals the mark is
                    // skipped.
                    long creatTime = Utils.GetCreationTimestamp(indexFileInfo.CreationTime);
                    if (creatTime - mUploadedTimestamp > 0)
                    {
                        noUploadFiles.Add(indexFileInfo);
                    }
                }
                if (noUploadFiles.Count > 0)
                {
                    // Sorting by creation time makes Last() the newest file, whose timestamp
                    // becomes the new mark. Example: index files at timestamps 100, 250 and 180
                    // with mark 120 select 180 and 250, which are queued in that order, and the
                    // mark becomes 250.
                    noUploadFiles.Sort((a, b) => (a.CreationTime.CompareTo(b.CreationTime)));
                    FileInfo lastTimeFileInfo = noUploadFiles.Last();
                    Console.WriteLine($"lastTimeFileInfo.CreationTime = {lastTimeFileInfo.CreationTime}");
                    mUploadedTimestamp = Utils.GetCreationTimestamp(lastTimeFileInfo.CreationTime);

                    Console.WriteLine($"mUploadedTime.ToString() = {mUploadedTimestamp.ToString()}");
                    // The mark is persisted before any upload runs, so the stored value already
                    // covers these files even if the program exits mid-upload.
                    PersistenceUtils.SetLastTime(mUploadedTimestamp);
                    foreach (FileInfo needUploadFileInfo in noUploadFiles)
                    {
                        // An index entry with no matching data file is not queued, but the
                        // advanced mark still passes it.
                        string needUploadFilePath = Path.Combine(dataDir, needUploadFileInfo.Name);
                        if (File.Exists(needUploadFilePath))
                        {
                            AddToTaskQueue(new FileInfo(needUploadFilePath));
                        }
                    }
                }
            }
            else
            {
                // Fallback layout: each immediate subfolder may hold its own data and index
                // folders.
                SecActionWithDirInfos(subDirs);
            }
        }


        /// <summary>
        /// Unlike the top-level scan, this one selects by the data files' own creation times rather
        /// than index files, and merges files from every subfolder into one list, so a single mark
        /// covers all subfolders.
        /// </summary>
        static void SecActionWithDirInfos(DirectoryInfo[] subDirs) {
            if (subDirs == null || subDirs.Length == 0)
            {
                return;
            }
            List<FileInfo> secNoUploadFiles = new List<FileInfo>();
            foreach (DirectoryInfo secDir in subDirs)
            {
                DirectoryInfo[] tempSubDirs = secDir.GetDirectories();
                if (tempSubDirs.Length == 0)
                {
                    continue;
                }
                string dataDir = "";
                string indexDir = "";
                foreach (DirectoryInfo dirInfo in tempSubDirs)
                {
                    if (dirInfo.Name.ToLower().Equals("data"))
                    {
                        dataDir = dirInfo.FullName;
                    }
                    if (dirInfo.Name.ToLower().Equals("index"))
                    {
                        indexDir = dirInfo.FullName;
                    }
                }

                if (Directory.Exists(dataDir) && Directory.Exists(indexDir))
                {
                    DirectoryInfo dataDirInfo = new DirectoryInfo(dataDir);
                    FileInfo[] dataFiles = dataDirInfo.GetFiles();

                    foreach (FileInfo dataFileInfo in dataFiles)
                    {
                        long creatTime = Utils.GetCreationTimestamp(dataFileInfo.CreationTime);
                        if (creatTime - mUploadedTimestamp > 0)
                        {
                            secNoUploadFiles.Add(dataFileInfo);
                        }
                    }
                }
            }
            if (secNoUploadFiles.Count > 0)
            {
                // Example: a data file at timestamp 300 in folder A and one at 200 in folder B,
                // with mark 100, queue B's file first, then A's, and set the mark to 300.
                secNoUploadFiles.Sort((a, b) => (a.CreationTime.CompareTo(b.CreationTime)));

                FileInfo lastTimeFileInfo = secNoUploadFiles.Last();
                Console.WriteLine($"lastTimeFileInfo.CreationTime = {lastTimeFileInfo.CreationTime}");
                mUploadedTimestamp = Utils.GetCreationTimestamp(lastTimeFileInfo.CreationTime);

                Console.WriteLine($"mUploadedTime.ToString() = {mUploadedTimestamp.ToString()}");
                PersistenceUtils.SetLastTime(mUploadedTimestamp);

                Console.WriteLine($"---secNoUploadFiles = {secNoUploadFiles.Count}");
                foreach (FileInfo secNeedUploadFileInfo in secNoUploadFiles)
                {
                    
                    // The data folder is found again through the file's grandparent, so the
                    // rebuilt path is the file's own path, checked for existence just before
                    // queueing.
                    DirectoryInfo[] temSubDirs = secNeedUploadFileInfo.Directory.Parent.GetDirectories();
                    foreach (DirectoryInfo temSubInfo in temSubDirs)
                    {
                        if (temSubInfo.Name.ToLower() == "data")
                        {
                            string needUploadFilePath = Path.Combine(temSubInfo.FullName, secNeedUploadFileInfo.Name);
                            if (File.Exists(needUploadFilePath))
                            {
                                AddToTaskQueue(new FileInfo(needUploadFilePath));
                            }
                        }
                    }
                }

            }

        }

        /// <summary>
        /// Runs on a thread-pool thread; ticks that arrive during a slow scan each hold a thread
        /// until the lock frees, and then each of them scans again.
        /// </summary>
        static void NsipsDirTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            lock (mScanLock)
            {
                GetDataFilesAndUpload();
            }
        }
        #endregion

        #region 上传到服务器
        /// <summary>
        /// Returns a Task that is created but not started; AddToTaskQueue hands it to
        /// NsipsUploadTaskQueue.AddTaskAndRuning.
        /// </summary>
        static Task UploadFileTask(FileInfo fileInfo)
        {
            return new Task(() =>
            {
                try
                {

                    // The whole file is read as Shift-JIS text in one call; an empty file is
                    // neither uploaded nor deleted, and the mark has already passed it.
                    string fileStr = File.ReadAllText(fileInfo.FullName, Encoding.GetEncoding("shift_jis"));
                    {
                        if (!string.IsNullOrEmpty(fileStr))
                        {
                            Dictionary<string, object> par = new Dictionary<string, object>();
                            par["content"] = fileStr;
                            // ExecuteFunc runs the request with up to 3 retries and no delay
                            // between them; .Result blocks this worker thread until the call
                            // completes.
                            var uploadNsipsFileResult = NetworkApi<NsipsErrorResultModel>.Instance.ExecuteFunc(()
                                =>
                            {
                                return NetworkApi<NsipsErrorResultModel>.Instance.RequestData(Config.kNsipsTxt(), par);
                            },
                                    maxRetries: 3,
                                    retryDelayMs: 0).Result.result;
                            // The local files are deleted only when the result has a non-null
                            // error member, so any other outcome leaves the file on disk, where
                            // later scans will not queue it again.
                            if (uploadNsipsFileResult != null && uploadNsipsFileResult.error != null)
                            {
                                Utils.LoggerDebug("NSIPS file load sueess， " + fileInfo.Name);

                                // Only an error with a non-empty NsipsId is queued for display in
                                // the error window.
                                if (!string.IsNullOrEmpty(uploadNsipsFileResult.error.NsipsId))
                                {
                                    AddNsipsErrorModelList(uploadNsipsFileResult.error);
                                }

                                try
                                {
                                     // The data file and the index file are deleted in separate
                                     // try blocks, so failing to delete one still attempts the
                                     // other.
                                     fileInfo.Delete();
                                     Utils.LoggerDebug(fileInfo.FullName + " delete OK");
                                }
                                catch (Exception ex)
                                {
                                    Utils.UploadHandleError("NsipsService", "LoadFileTask", ex);
                                }

                                #region 删除同级目录下index文件夹下的同名文件
                                try
                                {
                                    // The index folder is looked up as a sibling of the file's
                                    // folder, matching the data/index pairing the scan relies on.
                                    DirectoryInfo[] subDirs = fileInfo.Directory.Parent.GetDirectories();
                                    string indexDir = "";
                                    foreach (DirectoryInfo dirInfo in subDirs)
                                    {
                                        if (dirInfo.Name.ToLower() == "index")
                                        {
                                            indexDir = dirInfo.FullName;
                                            break;
                                        }
                                    }
                                    if (Directory.Exists(indexDir))
                                    {
                                        string textPath = Path.Combine(indexDir, fileInfo.Name);
                                        if (File.Exists(textPath))
                                        {
                                            File.Delete(textPath);
                                            Utils.LoggerDebug(textPath + " delete OK");
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    Utils.UploadHandleError("NsipsService", "LoadFileTask", ex);
                                }
                                #endregion
                            }
                            else
                            {
                                Utils.LoggerDebug("NSIPS file load fail， " + fileInfo.Name);

                            }
                        }
                    }
                }
                catch (IOException iOException) {

                    // Only IOException is caught here, such as a sharing violation while the
                    // producer still writes the file; other exception types are not handled inside
                    // the task.
                    Utils.UploadHandleError("Check again，{0} This file is using", fileInfo.Name, iOException);
                    // A file still being written is locked. The mark has passed it, so it is
                    // queued again after a short wait; a file that is gone is not.
                    if (!(iOException is FileNotFoundException))
                    {
                        // Each attempt waits 1.5 s on this worker thread before a fresh FileInfo
                        // is queued, so a file keeps cycling for as long as it stays locked.
                        TaskDelay().Wait();
                        AddToTaskQueue(new FileInfo(fileInfo.FullName));
                    }
                }
                

            });
        }

        /// <summary>
        /// Ignores null and files that no longer exist. Each file becomes a TaskData named
        /// NsipsFile_ plus the file name, and its callback only writes the result string to the
        /// console.
        /// </summary>
        static void AddToTaskQueue(FileInfo fileInfo)
        {

            if (fileInfo == null || !fileInfo.Exists)
            {
                return;
            }
            TaskData taskData = new TaskData()
            {
                Tasks = UploadFileTask(fileInfo),
                Name = "NsipsFile_" + fileInfo.Name,
                CallBack = (string res) =>
                {
                    Console.WriteLine("【NsipsService】AddToTaskQueue，callBack result is  " + res + " ");
                }
            };

            NsipsUploadTaskQueue.Instance.AddTaskAndRuning(taskData);
        }

        #endregion

        #region 异常标志处理
        /// <summary>
        /// Holds NsipsErrorViewModel or NoEndFlagViewModel items waiting for display. Upload
        /// threads add to it, and the UI thread drains it, each under a lock on the list.
        /// </summary>
        static List<Object> ErrorNsipsEndFlagList = new List<object>();


        /// <summary>
        /// Either add method may be called from any thread; display goes through
        /// AddModelToQRImgList, which marshals onto the UI thread.
        /// </summary>
        public static void AddNsipsErrorModelList(NsipsErrorViewModel model)
        {
            lock (ErrorNsipsEndFlagList)
            {
                ErrorNsipsEndFlagList.Add(model);
            }
            AddModelToQRImgList();
        }
        public static void AddNoEndFlagList(NoEndFlagViewModel model)
        {
            lock (ErrorNsipsEndFlagList)
            {
                ErrorNsipsEndFlagList.Add(model);
            }
            AddModelToQRImgList();
        }
        


        /// <summary>
        /// Dispatcher.Invoke runs the body on the UI thread and blocks the caller until it ends.
        /// Each call moves at most one queued model into the window, and only while the window
        /// holds fewer than three children. Example: two items shown and five queued leads to one
        /// item added and four left queued until the user closes an entry and CloseWithViewModel
        /// calls this again.
        /// </summary>
        public static void AddModelToQRImgList()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                NsipsErrorWindow errorWindow = GetErrorWindow();
                if (errorWindow == null)
                {
                    return;
                }
                // Show runs even when nothing is queued, so every call makes the window visible.
                errorWindow.Show();

                if (ErrorNsipsEndFlagList.Count > 0 && errorWindow.GetPanelChildrenCount() < 3)
                {
                    Object errorViewModel;
                    // Only the UI thread removes, so the count checked above still holds.
                    lock (ErrorNsipsEndFlagList)
                    {
                        errorViewModel = ErrorNsipsEndFlagList.First();
                        ErrorNsipsEndFlagList.RemoveAt(0);
                    }

                    if (errorWindow != null)
                    {
                        Console.WriteLine("errorWindow.AddNewItem(errorViewModel);");
                        // Exact type checks choose the window method; an object of any other type
                        // leaves the queue without being shown.
                        if (errorViewModel.GetType() == typeof(NsipsErrorViewModel))
                        {
                            errorWindow.AddNewItem((errorViewModel as NsipsErrorViewModel));
                        }
                        else if (errorViewModel.GetType() == typeof(NoEndFlagViewModel))
                        {
                            Console.WriteLine("errorViewModel.GetType() == typeof(NoEndFlagViewModel");
                            errorWindow.AddNewItemEndFalg((errorViewModel as NoEndFlagViewModel));
                        }
                    }
                }
            });

        }

        /// <summary>
        /// Reuses the first open NsipsErrorWindow, or else creates one without showing it, which is
        /// left to the caller. It enumerates Application.Current.Windows and builds a window, so it
        /// has to run on the UI thread.
        /// </summary>
        public static NsipsErrorWindow GetErrorWindow()
        {
            Console.WriteLine("GetErrorWindow");
            NsipsErrorWindow errorWindow = null;
            foreach (Window window in Application.Current.Windows)
            {
                if (window.GetType() == typeof(NsipsErrorWindow))
                {
                    errorWindow = (window as NsipsErrorWindow);
                    break;
                }
            }
            if (errorWindow == null)
            {
                errorWindow = new NsipsErrorWindow();
                Console.WriteLine("qrWindow = new NsipsErrorWindow();");
            }
            return errorWindow;
        }

        /// <summary>
        /// Takes the item control to remove from its parent panel, on the UI thread, and then pulls
        /// in the next queued model; objects of any other type do nothing.
        /// </summary>
        public static void CloseWithViewModel(Object o)
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                if (o.GetType() == typeof(NsipsErrorItem))
                {
                    NsipsErrorItem errorItem = (o as NsipsErrorItem);
                    if (errorItem == null)
                    {
                        Console.WriteLine("errorItem == null");
                        return;
                    }

                    Panel panel = errorItem.Parent as Panel;
                    if (panel != null)
                    {
                        Console.WriteLine("panel != null");
                        // Removing the child lowers the panel count below three again, which lets
                        // AddModelToQRImgList add the next queued item.
                        panel.Children.Remove(errorItem);
                    }

                    errorItem = null;
                    Console.WriteLine(" errorItem = null;");
                    AddModelToQRImgList();
                }
                else if(o.GetType() == typeof(NoEndFlagItem))
                {
                    NoEndFlagItem errorItem = (o as NoEndFlagItem);
                    if (errorItem == null)
                    {
                        Console.WriteLine("errorItem == null");
                        return;
                    }
                    Panel panel = errorItem.Parent as Panel;
                    if (panel != null)
                    {
                        Console.WriteLine("panel != null");
                        panel.Children.Remove(errorItem);
                    }

                    errorItem = null;
                    Console.WriteLine(" errorItem = null;");
                    AddModelToQRImgList();
                }

            });

        }
        #endregion
        /// <summary>
        /// Non-blocking 1.5 s delay; a caller that Waits on it blocks its own thread for that time.
        /// </summary>
        public static async Task TaskDelay()
        {
            await Task.Delay(1500);
        }

    }

    /// <summary>
    /// Holds an integer error code and a message, both set through the constructor.
    /// </summary>
    public class RegErrorModel
    {
        public int ErrorCode { get; set; }
        public string ErrorMsg { get; set; }

        public RegErrorModel(int code, string msg)
        {
            this.ErrorCode = code;
            ErrorMsg = msg;
        }
    }
    /// <summary>
    /// Holds a file path and an integer type, both set through the constructor.
    /// </summary>
    public class SpliteErrorModel
    {
        public int Type { get; set; } = 0;

        public string FilePath { get; set; }

        public SpliteErrorModel(string path, int type)
        {
            FilePath = path;
            Type = type;
        }
    }

}
