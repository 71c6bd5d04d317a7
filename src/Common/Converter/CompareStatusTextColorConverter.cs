/*
 * Turns a compare status code into one of four display forms, chosen by the binding's
 * ConverterParameter: 1 gives a Japanese status text, 2 a brush, 3 an icon and 4 a Visibility.
 * Status codes 0, 1, 2 and -1 each have their own entry in the first three forms. A null or
 * non-numeric value gives null, and so does a parameter that parses but lies outside 1 to 4.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// トレース用チャート一覧の行背景変更Converter
    /// </summary>
    class CompareStatusTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int type;
            int desType;
            // Both the value and the parameter are read through ToString. A XAML
            // ConverterParameter=2 arrives as the string "2" and parses to 2.
            if (value == null || !int.TryParse(value.ToString(), out type) || !int.TryParse(parameter.ToString(), out desType))
            {
                return null;
            }
            if (desType == 1)//获取text值
            {
                // Unknown codes give an empty string rather than null, so the bound text is blank.
                switch (type)
                {
                    case 0:
                        return "未突合";
                    case 1:
                        return "一致";
                    case 2:
                        return "不一致";
                    case -1:
                        return "処方情報無し";
                    default:
                        return "";
                }
            }
            else if (desType == 2)//获取Color值
            {
                // The default brush uses the same RGB values as status 1, so an unknown code such
                // as 7 is drawn like status 1.
                SolidColorBrush defaultColor = new SolidColorBrush(Color.FromRgb(80, 144, 255));
                switch (type)
                {
                    case 0:
                        return new SolidColorBrush(Color.FromRgb(238, 136, 72));
                    case 1:
                        return new SolidColorBrush(Color.FromRgb(80, 144, 255));
                    case 2:
                        return new SolidColorBrush(Color.FromRgb(250, 80, 81));
                    case -1:
                        return new SolidColorBrush(Color.FromRgb(56, 56, 56));
                    default:
                        return defaultColor;
                }
            }
            else if (desType == 3)//获取Icon值
            {
                // Unknown codes reuse the status 1 image, img_equal.
                switch (type)
                {
                    case 0:
                        return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_notCompare.png"));
                    case 1:
                        return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_equal.png"));
                    case 2:
                        return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_notEqual.png"));
                    case -1:
                        return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_notFound.png"));
                    default:
                        return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_equal.png"));
                }
            }
            else if (desType == 4)//获取Visibility值
            {
                // Only status 2 is shown. For example, status 0 or -1 gives Collapsed.
                if (type == 2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }

            // Reached when the parameter parses but is not 1, 2, 3 or 4, for example 5.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
