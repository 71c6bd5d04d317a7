using System;
using System.Windows;
using AutoUpdaterDotNET;
using GalaSoft.MvvmLight.Messaging;
using Tortabex.Views;

namespace Tortabex.Common
{
    /// <summary>
    /// Update check through AutoUpdater: the result goes to the main window as a bool on
    /// kShowUpdateToken, and an available update is offered in UpdateWindow.
    /// </summary>
    public static class AutoCheckUpdate
    {
        /// <summary>
        /// How long "later" waits before the prompt shows again.
        /// </summary>
        private static readonly TimeSpan kLaterTime = TimeSpan.FromHours(1);
        private static System.Threading.Timer mLaterTimer;
        private static UpdateWindow mUpdateWindow;

        public static void InitUpdate()
        {
            AutoUpdater.InstalledVersion = typeof(AutoCheckUpdate).Assembly.GetName().Version;
            AutoUpdater.CheckForUpdateEvent += CheckForUpdateEvent;
        }

        public static void RequestUpdate()
        {
            AutoUpdater.Start(Config.kUpdateFeedURL());
        }

        private static void CheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            bool hasUpdate = args.Error == null && args.IsUpdateAvailable;
            if (args.Error != null)
            {
                Utils.UploadHandleError("AutoCheckUpdate", "CheckForUpdateEvent", args.Error);
            }
            Application.Current.Dispatcher.Invoke(() =>
            {
                Messenger.Default.Send(hasUpdate, MessengerConfig.kShowUpdateToken);
                if (!hasUpdate || mUpdateWindow != null)
                {
                    return;
                }
                mUpdateWindow = new UpdateWindow();
                mUpdateWindow.Closed += (s, e) => mUpdateWindow = null;
                mUpdateWindow.SetUpdateData(args);
                if (args.Mandatory != null && args.Mandatory.Value)
                {
                    mUpdateWindow.ShowMustUpdate();
                }
                mUpdateWindow.Show();
            });
        }

        /// <summary>
        /// The prompt was closed without updating: ask again after kLaterTime.
        /// </summary>
        public static void ShowLater()
        {
            mLaterTimer?.Dispose();
            mLaterTimer = new System.Threading.Timer(_ => RequestUpdate(), null, kLaterTime, System.Threading.Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Downloads and starts the installer, then ends the app so it can be replaced.
        /// </summary>
        public static void UpdateNow(UpdateInfoEventArgs args)
        {
            if (AutoUpdater.DownloadUpdate(args))
            {
                Utils.ApplicationShutDown();
            }
        }
    }
}
