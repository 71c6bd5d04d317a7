using System.Collections.Generic;
using System.Linq;
using Tortabex.Models;

namespace Tortabex.Common
{
    /// <summary>
    /// Server task ids, shared by the timers and the upload threads: the ids the fast poll asks
    /// about, the pages of each file kept for re-upload, and the ids already delivered.
    /// </summary>
    public static class TaskIdUtils
    {
        private static readonly object mLock = new object();
        private static readonly List<string> mTaskIds = new List<string>();
        private static readonly Dictionary<string, Dictionary<string, QRInfoModel>> mFileDic = new Dictionary<string, Dictionary<string, QRInfoModel>>();
        private static readonly HashSet<string> mFinishIds = new HashSet<string>();

        public static void AddTaskId(string taskId)
        {
            lock (mLock)
            {
                if (!mTaskIds.Contains(taskId))
                {
                    mTaskIds.Add(taskId);
                }
            }
        }

        public static List<string> GetTaskIds()
        {
            lock (mLock)
            {
                return new List<string>(mTaskIds);
            }
        }

        public static bool IsEmpty()
        {
            lock (mLock)
            {
                return mTaskIds.Count == 0;
            }
        }

        /// <summary>
        /// Ids handled locally are confirmed to the server and only then deleted.
        /// </summary>
        public static void Delete(List<string> ids)
        {
            lock (mLock)
            {
                mTaskIds.RemoveAll(ids.Contains);
            }
        }

        /// <summary>
        /// False when the id was delivered before, so a result sent again is not shown twice.
        /// </summary>
        public static bool AddToFinishTimeDic(string id)
        {
            lock (mLock)
            {
                return mFinishIds.Add(id);
            }
        }

        public static void AddToDicWithInfoModel(string fileId, string taskId, QRInfoModel model)
        {
            lock (mLock)
            {
                if (!mFileDic.TryGetValue(fileId, out var pages))
                {
                    pages = new Dictionary<string, QRInfoModel>();
                    mFileDic[fileId] = pages;
                }
                pages[taskId] = model;
            }
        }

        public static bool IsInDic(string fileId)
        {
            lock (mLock)
            {
                return mFileDic.ContainsKey(fileId);
            }
        }

        public static void RemoveFromDic(string fileId)
        {
            lock (mLock)
            {
                mFileDic.Remove(fileId);
            }
        }

        /// <summary>
        /// The pages of the file that the server still misses.
        /// </summary>
        public static List<QRInfoModel> GetInfoModels(string fileId, List<string> taskIds)
        {
            lock (mLock)
            {
                if (!mFileDic.TryGetValue(fileId, out var pages))
                {
                    return new List<QRInfoModel>();
                }
                return taskIds.Where(pages.ContainsKey).Select(id => pages[id]).ToList();
            }
        }

        /// <summary>
        /// Counts one more query for each page of the file; sent as retryTimes on re-upload.
        /// </summary>
        public static void UpdateRetryTimeDic(string fileId)
        {
            lock (mLock)
            {
                if (mFileDic.TryGetValue(fileId, out var pages))
                {
                    foreach (var model in pages.Values)
                    {
                        model.retryTime++;
                    }
                }
            }
        }
    }
}
