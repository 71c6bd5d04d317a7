/*
 * Chooses between two list icons from a boolean. True shows the frequently-used image, while
 * false, null, or text that bool.TryParse rejects shows the history image. A new BitmapImage is
 * created on each call, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// 履歴欄とよく使用するフィルタリストのアイコン切り替え
    /// </summary>
    class ListFrequentlyImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool type;
            // bool.TryParse accepts "True" or "false" in any letter case, so a string value works
            // as well as a bool, but "1" does not parse.
            if (value == null || !bool.TryParse(value.ToString(), out type))
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_historyEmpty.png"));
            }

            if (type)
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_frequently.png"));
            }
            return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_historyEmpty.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
