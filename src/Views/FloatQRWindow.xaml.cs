/*
 * Shows a topmost, draggable column of QR cards pinned near the top-right of the primary screen,
 * holding at most three positioned slots. On load the window is sized from the shared image side
 * GlobalValues.QRImageWH, clamped to limits taken from the screen, and placed
 * GlobalValues.MarRight from the right edge. AddNewItem wraps each view model in a FloatQRItem,
 * sets its drop position and fall animation from how many cards are already shown, and subscribes
 * to the card's resize callback. That callback resizes every card image and the window and writes
 * the new side back to GlobalValues, and dragging writes the new right margin back the same way.
 */
using Tortabex.Common;
using Tortabex.Template;
using Tortabex.ViewModels;
using System; 
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Messaging;
using System.Collections.Generic;
using System.Windows.Input;

namespace Tortabex.Views
{
    /// <summary>
    /// FloatQRWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class FloatQRWindow : Window
    {
        public FloatQRWindow()
        {
            InitializeComponent();
        } 

        /// <summary>
        /// Clears every card before closing the window; DeleteAll clears the cards the same way but
        /// leaves the window open.
        /// </summary>
        public void Dispose()
        {
            var count = BgStackPanel.Children.Count;
            if (count > 0)
            {
                BgStackPanel.Children.RemoveRange(0, count);
            }
            Close();
        }

        public void DeleteAll()
        {
            var count = BgStackPanel.Children.Count;
            if (count > 0)
            {
                BgStackPanel.Children.RemoveRange(0, count);
            }
        }

        private void FloatQRWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Console.WriteLine("MarRight = {0}  QRImageWH = {1}  ScreenW = {2}  ScreenH = {3}",
                GlobalValues.MarRight,
                GlobalValues.QRImageWH,
                SystemParameters.PrimaryScreenWidth,
                SystemParameters.PrimaryScreenHeight
            );
            // Height and width limits come from the primary screen height alone, so the width cap
            // depends on QRItemValue constants rather than on the screen width.
            var maxH = SystemParameters.PrimaryScreenHeight / QRItemValue.ScaleFactor;
            var maxW = maxH - QRItemValue.ItemHToW;

            this.MaxHeight = SystemParameters.PrimaryScreenHeight;
            this.MaxWidth = maxW;

            Console.WriteLine("QRItemMaxH = {0} QRItemMaxW = {1} ", maxH, maxW);

            // 40 pads the image width, and ItemHToImage per card leaves room beside the image; the
            // window holds three cards, so a 200 image gives 240 x 906 before clamping.
            var tempwidth = GlobalValues.QRImageWH + 40;
            var tempH = (GlobalValues.QRImageWH + QRItemValue.ItemHToImage) * 3;

            if (tempwidth > this.MaxWidth)
            {
                tempwidth = this.MaxWidth;
            }

            if (tempH > this.MaxHeight)
            {
                tempH = this.MaxHeight;
            }

            this.Width = tempwidth;
            this.Height = tempH;

            Topmost   = true;
            // Aligns the right edge to the stored margin, e.g. a 1920 screen, 240 width and a
            // margin of 20 give Left 1660.
            Left      = SystemParameters.PrimaryScreenWidth - this.Width - GlobalValues.MarRight;
            Top       = 0;

            BgStackPanel.MaxHeight = SystemParameters.PrimaryScreenHeight;
            Console.WriteLine(
                "left = {0}  Width = {1} tempH = {2}  MaxHeight = {3} MaxWidth = {4} ",
                Left, this.Width, this.Height, this.MaxHeight, this.MaxWidth
            );
        }

        public int GetPanelChildrenCount()
        {
            return BgStackPanel.Children.Count;
        }

        /// <summary>
        /// Reads each card's DataContext back in child order, which is the order the cards were
        /// added.
        /// </summary>
        public List<FloatQRViewModel> GetNotHandleQRModels()
        {
            List<FloatQRViewModel> datas = new List<FloatQRViewModel>();
            foreach (FloatQRItem item in BgStackPanel.Children)
            {
                datas.Add(item.DataContext as FloatQRViewModel); 
            }
            return datas;
        }

        public void AddNewItem(FloatQRViewModel viewModel)
        {
            var qritem = new FloatQRItem();
            viewModel.SetQRImgSour();
            qritem.DataContext = viewModel;
            // The lambda below removes this handler once the card is unloaded, so a removed card
            // no longer resizes the window.
            qritem.UpdateDelegate += QRItem_updateDelegate;//追加
            qritem.Unloaded += (object sender, RoutedEventArgs e) =>
            {
                qritem.UpdateDelegate -= QRItem_updateDelegate;//解除
                Utils.LoggerDebug("qRItem.Unloaded");
            };
            Canvas.SetLeft(qritem, 0);

            // One card slot is the image side plus ItemHToImage; with a 302 slot the first three
            // cards get Top values of 910, 608 and 302.
            var tempOffsetY = GlobalValues.QRImageWH + QRItemValue.ItemHToImage;

            if (BgStackPanel.Children.Count == 0)
            {
                Canvas.SetTop(qritem, tempOffsetY * 3 + 4);
                AnimationUtils.FallAnimation(qritem, AnimationUtils.kFallTime);
            }
            else if (BgStackPanel.Children.Count == 1)
            {
                Canvas.SetTop(qritem, tempOffsetY * 2 + 4);
                AnimationUtils.FallAnimation(qritem, AnimationUtils.kFallMiddleTime);
            }
            else if(BgStackPanel.Children.Count == 2)
            {
                Canvas.SetTop(qritem, tempOffsetY);
                AnimationUtils.FallAnimation(qritem, AnimationUtils.kFallTopTime);
            }
            // With three or more existing children the card is still added, but it gets no Top
            // value and no animation.
            BgStackPanel.Children.Add(qritem);
        }

        /// <summary>
        /// Keeps the image square, updates the shared GlobalValues.QRImageWH so that later loads
        /// and new cards use the new size, then recomputes the window size with the same 40 padding
        /// and three-slot height used on load.
        /// </summary>
        private void QRItem_updateDelegate(double destW)
        {
            var destH = destW ;
            GlobalValues.QRImageWH = destH;
            var windowWidth = destW + 40 ;
            var cardHeight = destH + QRItemValue.ItemHToImage;
            foreach (FloatQRItem child in BgStackPanel.Children)
            {
                child.ImageBorder.Width = destW;
                child.ImageBorder.Height = destH;
            } 

            this.Height = cardHeight * 3;
            this.Width = windowWidth;
            // Recomputes Left so the window keeps its distance from the right edge after its width
            // changes.
            Left = SystemParameters.PrimaryScreenWidth - this.Width - GlobalValues.MarRight;

            Console.WriteLine(
                "SystemParameters.PrimaryScreenHeight = {0}  this.Height = {1} maxHeight{2}  top = {3}",
                SystemParameters.PrimaryScreenHeight,
                this.Height,
                this.MaxHeight,
                this.Top
            );
            Console.WriteLine("suoxiao   width = {0} height = {1} x3 = {2} ",
                    windowWidth, cardHeight, cardHeight * 3);
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove returns only after the mouse button is released, so the lines below read
            // the final position.
            DragMove();
            Console.WriteLine("left == {0}  width = {1}", Left, this.Width);
            // Stores the distance from the right edge, e.g. screen 1920, Left 1600, width 240
            // gives 80, so later loads and resizes keep this spot.
            GlobalValues.MarRight = SystemParameters.PrimaryScreenWidth - Left - this.Width;
            Config.QRlocationChange = true;
        }
    }
}
