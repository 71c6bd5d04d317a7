/*
 * Picks a network status icon from a boolean. False gives the error image, while true, null and
 * unparsable input all give the normal image, so a missing value never shows the error icon. The
 * value is read through ToString and bool.TryParse, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// 網络接続状態のアイコン表示済み
    /// </summary>
    class NetToImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool type;
            if (value == null || !bool.TryParse(value.ToString(), out type))
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_netNormal.png"));
            }

            if (type)
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_netNormal.png"));
            }
            return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_netError.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
