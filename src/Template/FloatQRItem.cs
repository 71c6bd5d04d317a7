/*
 * A templated WPF control that shows a QR image with patient and hospital name text, and lets the
 * user resize the image with the mouse wheel. OnApplyTemplate finds the two named Borders in the
 * template. It caps the image border's size using the primary screen height and the QRItemValue
 * constants, lowers the shared GlobalValues.QRImageWH to that cap if needed, and hooks up the
 * mouse handlers. The wheel handler never resizes the border itself: it sets
 * Config.QRlocationChange, computes a target width and passes it to UpdateDelegate subscribers.
 * The cursor is a hand over the outer border and a size-all arrow over the image.
 */
using System;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace Tortabex.Template
{
    /// <summary>
    /// These attributes declare the named parts the template is expected to supply, and
    /// OnApplyTemplate looks them up by the same constants.
    /// </summary>
    [TemplatePart(Name = ElementImageBorder, Type = typeof(Border))]
    [TemplatePart(Name = ElementBorder, Type = typeof(Border))]
    public class FloatQRItem : Control
    {
        /// <summary>
        /// Both fields stay null until the template is applied, and remain null if the template
        /// lacks a part of that name.
        /// </summary>
        public Border ImageBorder;
        public Border OutBorder;

        private const string ElementImageBorder = "PART_ImageBorder";
        private const string ElementBorder = "PART_Border";

        /// <summary>
        /// Subscribers receive the width computed by the wheel handler; with none attached,
        /// scrolling only sets the Config flag.
        /// </summary>
        public event UpdateWindowDelegate UpdateDelegate;
        public delegate void UpdateWindowDelegate(double destW);

        #region 依赖属性
        /// <summary>
        /// Text properties default to an empty string, so bound text starts out empty rather than
        /// null.
        /// </summary>
        public static readonly DependencyProperty PatientNameProperty =
                DependencyProperty.Register("patientName", typeof(string), typeof(FloatQRItem), new PropertyMetadata(""));

        public static readonly DependencyProperty HospitalNameProperty =
           DependencyProperty.Register("hospitalName", typeof(string), typeof(FloatQRItem), new PropertyMetadata(""));

        public static readonly DependencyProperty QRImgSourProperty =
                DependencyProperty.Register("QRImgSour", typeof(ImageSource), typeof(FloatQRItem), new PropertyMetadata());

        /// <summary>
        /// The flag defaults to 1 when no value is set.
        /// </summary>
        public static readonly DependencyProperty EndFlagProperty =
               DependencyProperty.Register("endFlag", typeof(int), typeof(FloatQRItem), new PropertyMetadata(1));


        /// <summary>
        /// It is registered without metadata, so the command is null until one is assigned.
        /// </summary>
        public static readonly DependencyProperty QRScanCommandProperty =
            DependencyProperty.Register(
        nameof(QRScanCommand),
        typeof(RelayCommand),
        typeof(FloatQRItem));


        public ImageSource QRImgSour
        {
            get { return (ImageSource)GetValue(QRImgSourProperty); }
            set { SetValue(QRImgSourProperty, value); }
        }

        public string patientName
        {
            get { return (string)GetValue(PatientNameProperty); }
            set { SetValue(PatientNameProperty, value); }
        }

        public string hospitalName
        {
            get { return (string)GetValue(HospitalNameProperty); }
            set { SetValue(HospitalNameProperty, value); }
        }

        public int endFlag
        {
            get { return (int)GetValue(EndFlagProperty); }
            set { SetValue(EndFlagProperty, value); }
        }
        public RelayCommand QRScanCommand
        {
            get { return (RelayCommand)GetValue(QRScanCommandProperty); }
            set { SetValue(QRScanCommandProperty, value); }
        }

        #endregion

        /// <summary>
        /// Overriding the default style key makes WPF look up the style keyed by FloatQRItem rather
        /// than by Control.
        /// </summary>
        static FloatQRItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FloatQRItem), new FrameworkPropertyMetadata(typeof(FloatQRItem)));
        }


        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            OutBorder = this.GetTemplateChild(ElementBorder) as Border;//获取引用
            ImageBorder = this.GetTemplateChild(ElementImageBorder) as Border;//获取引用
            try
            {
                if (ImageBorder != null)
                {
                    Tortabex.Common.Utils.LoggerDebug("OnApplyTemplate ImageBorder != null  ");
                    // For example, a screen 1080 high with a ScaleFactor of 2 gives baseH 540, and
                    // the image cap is 540 minus ItemHToImage.
                    var baseH = (SystemParameters.PrimaryScreenHeight / QRItemValue.ScaleFactor);
                    // baseW is only written to the console trace below.
                    var baseW = baseH - QRItemValue.ItemHToW;
                    var basePictureItemWH = baseH - QRItemValue.ItemHToImage;
                    Console.WriteLine($"OnApplyTemplate QRItemMaxH = {baseH} QRItemMaxW = {baseW}  ImageMaxWH = {basePictureItemWH}");
                    ImageBorder.MaxWidth = basePictureItemWH;
                    ImageBorder.MaxHeight = basePictureItemWH;
                    // The clamp writes back to the shared global, so every reader of QRImageWH
                    // sees the lowered size, not just this control.
                    if (Common.GlobalValues.QRImageWH > basePictureItemWH)
                    {
                        Common.GlobalValues.QRImageWH = basePictureItemWH;
                    }
                    // Width and Height both take the same value, which keeps the image border
                    // square.
                    ImageBorder.Width = Tortabex.Common.GlobalValues.QRImageWH;
                    ImageBorder.Height = Tortabex.Common.GlobalValues.QRImageWH;

                    ImageBorder.MouseWheel += new MouseWheelEventHandler(ImageBorder_MouseWheel);
                    ImageBorder.MouseEnter += new MouseEventHandler(ImageBorder_MouseEnter);
                    ImageBorder.MouseLeave += new MouseEventHandler(ImageBorder_MouseLeave);
                    OutBorder.MouseEnter += new MouseEventHandler(OutBorder_MouseEnter);
                }
                else
                {
                    Common.Utils.LoggerDebug("OnApplyTemplate ImageBorder == null  ");
                }
            }
            catch (Exception ex)
            {
                // Errors are reported through UploadHandleError instead of propagating, so
                // applying the template does not fail outright.
                Common.Utils.UploadHandleError("FloatQRItems", "OnApplyTemplate", ex);
            }
        }

        private void OutBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// The size-all cursor over the image hints that the wheel resizes it; leaving restores the
        /// hand cursor.
        /// </summary>
        private void ImageBorder_MouseEnter(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.SizeAll;
        }
        private void ImageBorder_MouseLeave(object sender, MouseEventArgs e)
        {
            this.Cursor = Cursors.Hand;
        }

        /// <summary>
        /// 鼠标滑动
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ImageBorder_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // The flag is set on every wheel step, in either direction, before the new width is
            // known.
            Config.QRlocationChange = true;//设置有鼠标滚轮值修改
            Border border = sender as Border;
            // Each notch scales by 1.1. A 200-wide border gives 220 when growing, limited to
            // MaxWidth, or about 181.8 when shrinking, floored at MinWidth.
            float ratio = 1.1f;
            //鼠标滑轮往前  放大
            if (e.Delta > 0)
            {
                double destw = border.ActualWidth * ratio;
                if (destw > border.MaxWidth)
                {
                    destw = border.MaxWidth;
                }

                // Only the width is passed; the subscriber decides how to apply it.
                UpdateDelegate?.Invoke(destw);
            }
            else//鼠标滑轮往后  缩小
            {
                // A Delta of exactly 0 also lands in this shrinking branch.
                double destw = border.ActualWidth / ratio;
                if (destw < border.MinWidth)
                {
                    destw = border.MinWidth;
                }
                UpdateDelegate?.Invoke(destw);
            }

        }



    }
}
