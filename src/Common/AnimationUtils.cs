using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Tortabex.Common
{
    /// <summary>
    /// Card animations of the QR window and the alert window (times in ms).
    /// </summary>
    public static class AnimationUtils
    {
        public static int kFallTime = 900;
        public static int kFallMiddleTime = 700;
        public static int kFallTopTime = 500;
        public static int kBottonToTopTime = 500;

        /// <summary>
        /// The caller removes the card after this time.
        /// </summary>
        public static int kRemoveTime = 300;

        /// <summary>
        /// Slides the card in from its Canvas.Top offset (above or below its place) to its place.
        /// </summary>
        public static void FallAnimation(FrameworkElement item, int ms)
        {
            double from = System.Windows.Controls.Canvas.GetTop(item);
            TranslateTransform transform = new TranslateTransform(0, double.IsNaN(from) ? 0 : from);
            item.RenderTransform = transform;
            DoubleAnimation animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(ms))
            {
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
            };
            transform.BeginAnimation(TranslateTransform.YProperty, animation);
        }

        /// <summary>
        /// Fades the card out within kRemoveTime.
        /// </summary>
        public static void RemoveAnimation(FrameworkElement item)
        {
            DoubleAnimation animation = new DoubleAnimation(0, TimeSpan.FromMilliseconds(kRemoveTime * 0.8));
            item.BeginAnimation(UIElement.OpacityProperty, animation);
        }
    }
}
