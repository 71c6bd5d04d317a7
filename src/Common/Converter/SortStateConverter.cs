/*
 * Picks a sort indicator image from a numeric sort state. State 1 gives img_sortUp and state 2
 * gives img_sortDown. State 0, any other number, null or non-numeric input gives the neutral
 * img_upDown image.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// 折り畳み-並び替え表示状態
    /// </summary>
    class SortStateConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int type;
            if (value == null || !int.TryParse(value.ToString(), out type))
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_upDown.png"));
            }

            // The value's text is parsed, so the string "2" works like the int 2, and a value such
            // as 3 is treated as unsorted.
            if (type == 2)
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_sortDown.png"));
            }
            else if (type == 1)
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_sortUp.png"));
            }
            return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_upDown.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
