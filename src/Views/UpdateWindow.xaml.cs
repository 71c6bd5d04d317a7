/*
 * Shows an available update described by AutoUpdater.NET's UpdateInfoEventArgs. SetUpdateData must
 * run before the update button is used, because ButtonClickUpdate reads the stored args. Closing
 * by any route except the update button calls AutoCheckUpdate.ShowLater. ShowMustUpdate hides both
 * dismiss buttons, leaving update as the only choice.
 */
using AutoUpdaterDotNET;
using System;
using System.Windows;
using System.Windows.Input;
using Tortabex.Common;
using Tortabex.Models;

namespace Tortabex.Views
{
    /// <summary>
    /// UpdateWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private UpdateInfoEventArgs args;
        /// <summary>
        /// Read by OnClosed to decide whether to call ShowLater; only ButtonClickUpdate sets it.
        /// </summary>
        private bool isToUpdate = false;

        public UpdateWindow()
        {
            InitializeComponent();
        }

        public void SetUpdateData(UpdateInfoEventArgs args)
        {
            this.args = args;
            Version version = args.InstalledVersion;

            TBCurrentVersion.Text = "現在のバージョン" + version;
            TBNewVersion.Text = "最新バージョン" + args.CurrentVersion;
            
            // The changelog URL is shown as plain text; nothing here loads it.
            TBUpdateInfo.Text = args.ChangelogURL;
        }

        public void ShowMustUpdate()
        {
            // Hidden keeps the close button's layout space, while Collapsed removes the later
            // button's space entirely.
            BtnUpdateClose.Visibility = Visibility.Hidden;
            BtnUpdateLater.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 閉じる
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ButtonClickClose(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// あとで
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ButtonClickLater(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// アップデータ実行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void ButtonClickUpdate(object sender, RoutedEventArgs e)
        {
            // Must be set before Close, because Close raises OnClosed before returning, and
            // OnClosed checks this flag.
            isToUpdate = true;
            Close();
            UpdateInfoUtils.SaveUpdateInfoToAppdata(args.ChangelogURL, args.CurrentVersion);

            AutoCheckUpdate.UpdateNow(args);

        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            // DragMove requires the left button to be down, so moves without it pressed are
            // ignored.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Console.WriteLine("UpdateWindow OnClosed() enter");
            if (!isToUpdate)
            {
                Console.WriteLine("--AutoCheckUpdate.ShowLater();----");
                AutoCheckUpdate.ShowLater();
            }
        }
    }
}
