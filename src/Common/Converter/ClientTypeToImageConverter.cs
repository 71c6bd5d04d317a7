/*
 * Maps a numeric client type to a platform icon for WPF bindings, loading a new BitmapImage from a
 * pack URI on each call. Values 1, 2 and 3 pick the web, iOS and Android images, while null,
 * non-numeric input, 5 and every other number fall back to the Windows image. ConvertBack throws,
 * so only one-way bindings can use it.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// Client Type To Image Converter
    /// </summary>
    class ClientTypeToImageConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int type;
            // The value is parsed from its ToString text, so both an int 3 and the string "3" give
            // type 3.
            if (value == null || !int.TryParse(value.ToString(), out type))
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_windows.png"));
            }

            switch (type)
            {
                case 1://Web
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_web.png"));
                case 2://IOS
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_ios.png"));
                case 3://Android
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_android.png"));
                case 5://WindowsContainer
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_windows.png"));
                default:
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_windows.png"));
            }
        }

        /// <summary>
        /// ConvertBack
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
