/*
 * Chooses a toggle button icon from a boolean. True gives img_shouQi, while false, null or
 * unparsable text gives img_zhanKai, so a null binding source shows the same image as false. The
 * value is parsed through ToString and bool.TryParse, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// 筋を折り畳んで,来店対象者で処方判定を表注ボタンのアイコン的に変換
    /// </summary>
    class ShouQiToImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool type;
            if (value == null || !bool.TryParse(value.ToString(), out type))
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_zhanKai.png"));
            }

            if (type)
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_shouQi.png"));
            }
            return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_zhanKai.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
