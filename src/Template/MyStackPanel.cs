using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Template
{
    /// <summary>
    /// 实现StackPanel功能的自定义Panel控件
    /// </summary>
    public class MyStackPanel : Panel
    {
        /// <summary>
        /// Registered with AffectsMeasure and AffectsArrange, so a new Orientation re-runs both
        /// MeasureOverride and ArrangeOverride.
        /// </summary>
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register(nameof(Orientation), typeof(Orientation), typeof(MyStackPanel), new FrameworkPropertyMetadata(Orientation.LeftToRight, FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// 该面板中子元素的堆叠方向
        /// </summary>
        [System.ComponentModel.Category("Layout")]
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        /// <summary>
        /// 测量子元素在指定布局下所需要的大小。
        /// </summary>
        /// <param name="availableSize">可为所有子元素提供的布局大小</param>
        /// <returns>该面板需要的大小</returns>
        protected override Size MeasureOverride(Size availableSize)
        {
            var desiredSize = new Size(0, 0);

            // Children are measured with infinite space, so each reports its natural size whatever
            // the panel is given.
            foreach (UIElement item in this.Children)
            {
                //  Measure()方法的参数如果是无穷大（double.PositiveInfinity），相应方向想子元素不提供任何布局约束
                item.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

                //  根据布局方式计算出需要的大小
                if (this.Orientation == Orientation.LeftToRight || this.Orientation == Orientation.RightToLeft)
                {
                    // Horizontally, widths add up and the height is that of the tallest child.
                    // Children of 40x20 and 30x10 give 70x20.
                    desiredSize.Width += item.DesiredSize.Width;
                    desiredSize.Height = System.Math.Max(desiredSize.Height, item.DesiredSize.Height);
                }
                else
                {
                    desiredSize.Width = System.Math.Max(desiredSize.Width, item.DesiredSize.Width);
                    desiredSize.Height += item.DesiredSize.Height;
                }
            }
            // Only the height is capped, at the primary screen height. The width is not capped.
            if (desiredSize.Height > SystemParameters.PrimaryScreenHeight)
            {
                desiredSize.Height = SystemParameters.PrimaryScreenHeight;
            }
            //  返回需要的大小
            return desiredSize;
        }

        ///	<summary>
        ///	根据控件获取的大小重新定位该面板中子元素的位置。该方法的参数为给定该控件的大小
        /// </summary>
        /// <param name="finalSize">控件获取的大小</param>
        /// <returns>为实际需要的大小</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            switch (this.Orientation)
            {
                // Each child gets its desired width and the full panel height, placed right after
                // the previous child's rendered width.
                case Orientation.LeftToRight:
                    var offsetH = new Point(0, 0);

                    foreach (UIElement item in this.Children)
                    {
                        item.Arrange(new Rect(offsetH, new Size(item.DesiredSize.Width, finalSize.Height)));

                        //after each arragne
                        //using the rendersize can fit child width
                        offsetH.X = offsetH.X + item.RenderSize.Width;
                    }
                    break;
                case Orientation.RightToLeft:
                    // Placement starts from the right edge, each child ending where the one before
                    // it begins. With a final width of 100 and children 20 and 30 wide, the first
                    // child goes at X 80 and the second at X 50.
                    var offsetW = new Point(finalSize.Width, 0);
                    foreach (UIElement item in this.Children)
                    {
                        offsetW.X = offsetW.X - item.DesiredSize.Width;
                        item.Arrange(new Rect(offsetW, new Size(item.DesiredSize.Width, finalSize.Height)));
                    }
                    break;
                // Each child spans the full panel width and takes its own desired height.
                case Orientation.TopToBottom:
                    var offSetV = new Point(0, 0);

                    foreach (UIElement item in this.Children)
                    {
                        //	调整子元素的位置，无论该子元素需要的大小是多少，宽度总是使用为该控件的宽度，高度则使用子元素自己需要的高度
                        item.Arrange(new Rect(offSetV, new Size(finalSize.Width, item.DesiredSize.Height)));

                        //	子元素下一个的定位Y坐标需要为紧挨着它的子元素的Y坐标+该子元素的高度+该面板此子元素的Y坐标。下面的代码采用了累加的方式。
                        //after each arragne
                        //using the rendersize can fit child width
                        offSetV.Y = offSetV.Y + item.RenderSize.Height;
                    }
                    break;
                case Orientation.BottomToTop:
                    //offset为Point类型，用来保存此次定位子元素的位置。初始化为底边
                    var offsetH2 = new Point(0, finalSize.Height);
                    // Mirrors RightToLeft vertically. With a final height of 100 and children 10
                    // and 25 high, the first goes at Y 90 and the second at Y 65.
                    foreach (UIElement item in this.Children)
                    {
                        offsetH2.Y = offsetH2.Y - item.DesiredSize.Height;
                        //	调整子元素的位置，无论该子元素需要的大小是多少，宽度总是使用为该控件的宽度，高度则使用子元素自己需要的高度
                        item.Arrange(new Rect(offsetH2, new Size(finalSize.Width, item.DesiredSize.Height)));
                    }
                    break;
                default:
                    break;
            }


            // The full size given is reported back, whatever the children actually used.
            return finalSize;//	返回控件得到的布局大小
        }
    }
}
