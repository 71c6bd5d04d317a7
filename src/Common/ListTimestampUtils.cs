using System;

namespace Tortabex.Common
{
    /// <summary>
    /// Stamps of the latest list and detail requests. NetworkApi compares them as strings, so they
    /// are fixed-width and strictly increasing.
    /// </summary>
    public static class ListTimestampUtils
    {
        private static readonly object mLock = new object();
        private static long mLastTicks = 0;

        public static string homeTimestamp = "";
        public static string historyTimestamp = "";
        public static string detailTimestamp = "";

        private static string NewTimestamp()
        {
            lock (mLock)
            {
                mLastTicks = Math.Max(mLastTicks + 1, DateTime.UtcNow.Ticks);
                return mLastTicks.ToString("D20");
            }
        }

        public static string GetHomeTimestamp()
        {
            homeTimestamp = NewTimestamp();
            return homeTimestamp;
        }

        public static string GetHistoryTimestamp()
        {
            historyTimestamp = NewTimestamp();
            return historyTimestamp;
        }

        public static string GetDetailTimestamp()
        {
            detailTimestamp = NewTimestamp();
            return detailTimestamp;
        }
    }
}
