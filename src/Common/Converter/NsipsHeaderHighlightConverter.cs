/*
 * Supplies either a background brush or a Visibility for an NSIPS result tab header from a numeric
 * state, with the ConverterParameter choosing which: 2 for the brush, 1 for visibility. State 1 is
 * the only state that makes the header visible. States 1 and 2 each get their own background,
 * while 0 and unknown states stay white.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// NSIPS検索結果タブヘッダ変更Converter
    /// </summary>
    class NsipsHeaderHighlightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int newType;
            int desType;
            // Unlike the other converters this one checks the parameter for null, and bad input
            // gives Collapsed where a Visibility is bound and a white brush otherwise.
            if (value == null || !int.TryParse(value.ToString(), out newType) || parameter == null || !int.TryParse(parameter.ToString(), out desType))
            {
                // The cast to object lets the conditional expression mix a Visibility value with a
                // Brush.
                return targetType == typeof(Visibility) ? (object)Visibility.Collapsed : Brushes.White;
            }

            // Brushes.White is the shared frozen system brush, while the other two cases build a
            // new brush on each call.
            if (desType == 2)//Background値を取得する
            {
                switch (newType)
                {
                    case 0:
                        return Brushes.White;
                    case 1:
                        return new SolidColorBrush(Color.FromRgb(241, 243, 248));
                    case 2:
                        return new SolidColorBrush(Color.FromRgb(250, 224, 224));
                    default:
                        return Brushes.White;
                }
            }
            else if (desType == 1)//Visibility値を取得する
            {
                switch(newType)
                {
                    case 0:
                        return Visibility.Collapsed;
                    case 1:
                        return Visibility.Visible;
                    case 2:
                        return Visibility.Collapsed;
                    default:
                        return Visibility.Collapsed;
                }
            }

            // Any other parameter, such as 3, still falls through to a Visibility result: state 1
            // gives Visible and every other state gives Collapsed.
            return newType == 1 ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
