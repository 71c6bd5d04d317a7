/*
 * Maps a confirm status code to text, a brush or a flag, depending on the ConverterParameter.
 * Parameter 1 gives a Japanese label for status 0 or 1 and an empty string otherwise. Parameter 2
 * gives a brush, and parameter 3 gives a boolean that is true only for status 0. Null or
 * non-numeric input, or a parameter other than 1, 2 or 3, gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// 対象履歴一覧の行背景変更Converter
    /// </summary>
    class ConfirmStatusTextColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int type;
            int desType;
            if (value == null || !int.TryParse(value.ToString(), out type) || !int.TryParse(parameter.ToString(), out desType))
            {
                return null;
            }
            if (desType == 1)//获取text值
            {
                switch (type)
                {
                    case 0:
                        return "未確認";
                    case 1:
                        return "確認済";
                    default:
                        return "";
                }
            }
            else if (desType == 2)//获取Color值
            {
                // Status 0 and every unknown code share one RGB value, so only status 1 is drawn
                // differently.
                SolidColorBrush defaultColor = new SolidColorBrush(Color.FromRgb(250, 80, 81));
                switch (type)
                {
                    case 0:
                        return new SolidColorBrush(Color.FromRgb(250, 80, 81));
                    case 1:
                        return new SolidColorBrush(Color.FromRgb(82, 202, 83));
                    default:
                        return defaultColor;
                }
            }
            else if (desType == 3)//获取Visibility值
            {
                // The result is a bool, not a Visibility, so the bound target has to accept a
                // boolean. Status 1 and status 9 both give false.
                if (type == 0)
                {
                    return true;
                }
                return false;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
