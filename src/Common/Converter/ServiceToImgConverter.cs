/*
 * Maps a boolean service state to an icon. True gives the service-on image, and false, null, or
 * text that bool.TryParse rejects gives the service-off image. Each call creates a new BitmapImage
 * from a pack URI, and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// サービスの状態のアイコン表示
    /// </summary>
    class ServiceToImgConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool type;
            if (value == null || !bool.TryParse(value.ToString(), out type))
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_serviceOff.png"));
            }

            if (type)
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_serviceOn.png"));
            }
            return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_serviceOff.png"));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
