/*
 * Derives a visibility, a badge background and a row background for a history row from its end
 * flag. The ConverterParameter selects which, by comparison against EndFlagText values. Each
 * branch has two outcomes: the flag equals EndFlagType.End, or it is anything else. Null or
 * non-numeric input and any parameter that matches no branch give null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Tortabex.Common.Enums;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// 履歴一覧のExcel出力アイコン制御Converter
    /// </summary>
    class EndFlagConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int endFlags;
            int desType;
            // The parameter has to be the integer form of an EndFlagText member, since it is
            // parsed as an int and compared against the casts below.
            if (value == null || !int.TryParse(value.ToString(), out endFlags) || !int.TryParse(parameter.ToString(), out desType))
            {
                return null;
            }
            if (desType == (int)EndFlagText.Visibility)//Visibility値を取得する
            {
                // Any flag other than End, including unknown numbers, counts as not ended and
                // makes the element visible.
                return endFlags == (int)EndFlagType.End ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (desType == (int)EndFlagText.Background)//背景色を取得する
            {
                return endFlags == (int)EndFlagType.End ? new SolidColorBrush(Color.FromRgb(165, 189, 206)) : new SolidColorBrush(Color.FromRgb(250, 80, 81));
            }
            else if (desType == (int)EndFlagText.RowBackground)//行背景色を取得する
            {
                return endFlags == (int)EndFlagType.End ? new SolidColorBrush(Color.FromRgb(255, 255, 255)) : new SolidColorBrush(Color.FromRgb(255, 240, 240));
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
