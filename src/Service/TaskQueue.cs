using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tortabex.Common;

namespace Tortabex.Service
{
    /// <summary>
    /// Runs queued TaskData tasks one at a time, in the order they were added, on one worker, and
    /// calls each one's CallBack after it finished.
    /// </summary>
    public abstract class TaskQueue
    {
        private readonly Queue<TaskData> mQueue = new Queue<TaskData>();
        private bool mRunning = false;

        public void AddTaskAndRuning(TaskData taskData)
        {
            lock (mQueue)
            {
                mQueue.Enqueue(taskData);
                // A busy worker will dequeue this item itself. mRunning is tested here and cleared
                // in RunAll under the same lock, so an item added just as the worker empties the
                // queue still gets a new worker.
                if (mRunning)
                {
                    return;
                }
                mRunning = true;
            }
            // Started outside the lock. The Wait in RunAll blocks this pool thread, never the
            // caller.
            Task.Run(() => RunAll());
        }

        private void RunAll()
        {
            while (true)
            {
                TaskData taskData;
                lock (mQueue)
                {
                    if (mQueue.Count == 0)
                    {
                        mRunning = false;
                        return;
                    }
                    taskData = mQueue.Dequeue();
                }
                try
                {
                    taskData.Tasks.Start();
                    // Wait rethrows a fault or cancellation, so CallBack is reached only after a
                    // run to completion. Start also throws for a task already started, and the
                    // catch reports it.
                    taskData.Tasks.Wait();
                    taskData.CallBack?.Invoke(taskData.Tasks.Status.ToString());
                }
                catch (Exception e)
                {
                    Utils.UploadHandleError(GetType().Name, taskData.Name, e);
                }
                // Runs after success and failure alike, so subclass bookkeeping for every dequeued
                // item is released.
                TaskDone(taskData);
            }
        }

        /// <summary>
        /// Called on the worker thread, outside the queue lock, once per dequeued item.
        /// </summary>
        protected virtual void TaskDone(TaskData taskData)
        {
        }
    }

    /// <summary>
    /// Input files, handled one after another.
    /// </summary>
    public class PreFileHandleTaskQueue : TaskQueue
    {
        public static PreFileHandleTaskQueue Instance { get; } = new PreFileHandleTaskQueue();
    }

    /// <summary>
    /// NSIPS text uploads.
    /// </summary>
    public class NsipsUploadTaskQueue : TaskQueue
    {
        public static NsipsUploadTaskQueue Instance { get; } = new NsipsUploadTaskQueue();
    }

    /// <summary>
    /// Page uploads; CallBack is raised with the fileId once all queued uploads of that file are
    /// done.
    /// </summary>
    public class UploadTaskQueue : TaskQueue
    {
        public static UploadTaskQueue Instance { get; } = new UploadTaskQueue();

        public event Action<string> CallBack;

        private readonly Dictionary<TaskData, string> mFileIds = new Dictionary<TaskData, string>();
        private readonly Dictionary<string, int> mPending = new Dictionary<string, int>();

        public void AddTaskAndRuning(TaskData taskData, string fileId)
        {
            // The count is raised before the task is queued, so TaskDone never meets this task
            // before its entry exists.
            lock (mPending)
            {
                mFileIds[taskData] = fileId;
                mPending.TryGetValue(fileId, out int count);
                mPending[fileId] = count + 1;
            }
            AddTaskAndRuning(taskData);
        }

        protected override void TaskDone(TaskData taskData)
        {
            string fileId;
            lock (mPending)
            {
                // Tasks added through the base overload have no file id and raise no CallBack.
                if (!mFileIds.TryGetValue(taskData, out fileId))
                {
                    return;
                }
                mFileIds.Remove(taskData);
                if (--mPending[fileId] > 0)
                {
                    return;
                }
                mPending.Remove(fileId);
            }
            // Raised outside the lock on the worker thread. A handler's exception is reported so
            // the worker keeps draining.
            try
            {
                CallBack?.Invoke(fileId);
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("UploadTaskQueue", "CallBack", e);
            }
        }
    }
}
