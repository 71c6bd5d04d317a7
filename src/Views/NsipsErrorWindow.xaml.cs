/*
 * Shows a stack of animated alert items in a small topmost window near the bottom-right corner of
 * the primary screen. Callers add items with AddNewItem or AddNewItemEndFalg, and each new item
 * starts above the panel and falls into place. DeleteAll empties the panel and leaves the window
 * open. Dispose empties it and then closes the window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Tortabex.Common;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    /// <summary>
    /// NsipsErrorWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class NsipsErrorWindow : Window
    {
        public NsipsErrorWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Clears the items before Close. Unlike DeleteAll, this ends the window, and WPF cannot
        /// show a closed window again.
        /// </summary>
        public void Dispose()
        {

            int ItemCount = NsipsStackPanel.Children.Count;
            if (ItemCount > 0)
            {
                NsipsStackPanel.Children.RemoveRange(0, ItemCount);
            }

            Close();
        }

        public void DeleteAll()
        {

            int ItemCount = NsipsStackPanel.Children.Count;
            if (ItemCount > 0)
            {
                NsipsStackPanel.Children.RemoveRange(0, ItemCount);
            }

        }

        /// <summary>
        /// Both kinds of item share this panel, so the count includes alert items and end-flag
        /// items together.
        /// </summary>
        public int GetPanelChildrenCount()
        {

            return NsipsStackPanel.Children.Count;

   
        }


        /// <summary>
        /// Each new alert is inserted at index 0, so the newest sits at the bottom of the panel
        /// (BottomToTop) and pushes the older ones up; it starts at Canvas top -100 so the fall
        /// animation brings it in from above.
        /// </summary>
        public void AddNewItem(NsipsErrorViewModel viewModel)
        {
            Console.WriteLine("AddNewItem " + viewModel.PatientId + " ," + viewModel.PatientName);
            Template.NsipsErrorItem item = new Template.NsipsErrorItem();
            item.DataContext = viewModel;

            Canvas.SetLeft(item, 0);
            Canvas.SetTop(item, -100);

            AnimationUtils.FallAnimation(item, AnimationUtils.kBottonToTopTime);

            //ビューモデルをウィンドウに登録
            NsipsStackPanel.Children.Insert(0, item);

        }
        /// <summary>
        /// Only an end flag of exactly 2 produces an item; any other value returns without changing
        /// the panel. Placement and animation are the same as in AddNewItem.
        /// </summary>
        public void AddNewItemEndFalg(NoEndFlagViewModel viewModel)
        {
            Console.WriteLine("AddNewItemEndFalg");
           
            if (viewModel.endFlag != 2) {
                return;
            }
            
            Console.WriteLine(string.Format("AddNewItemEndFalg {0} ,{1}",viewModel.endFlag,viewModel.PreId));
            
            Template.NoEndFlagItem item = new Template.NoEndFlagItem();
            item.DataContext = viewModel;

            Canvas.SetLeft(item, 0);
            Canvas.SetTop(item, -100);

            AnimationUtils.FallAnimation(item, AnimationUtils.kBottonToTopTime);

            //ビューモデルをウィンドウに登録
            NsipsStackPanel.Children.Insert(0, item);

        }

        private void ErrorWindow_loaded(object sender, RoutedEventArgs e)
        {
            //ウィンドウ設定
            MaxHeight = 312;
            Width = 228;
            Topmost = true;
            // For a 1920×1080 primary screen, Left = 1920 − 228 − 18 = 1674 and Top = 1080 − 312 −
            // 45 = 723. The window's bottom edge at full height therefore sits 45 units above the
            // screen's bottom edge.
            Left = SystemParameters.PrimaryScreenWidth - Width - 18;
            Top = SystemParameters.PrimaryScreenHeight - MaxHeight - 45;
        }
    }
}
