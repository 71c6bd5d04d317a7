/*
 * Chooses the PDF-area image from a numeric client type. Null, unparsable input and type 5 show
 * the not-found image, and every other parsed number shows the mobile-type image. As in the client
 * type icon converter, the value is parsed from its text, a new BitmapImage is created per call,
 * and ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// Client Type To PDF Image Converter
    /// </summary>
    class ClientTypeToPDFImageConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int type;
            if (value == null || !int.TryParse(value.ToString(), out type))
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_pdfNoFound.png"));
            }

            // Only 5 is singled out here, so 1, 2, 3 or an unknown value such as 9 all reach the
            // default branch.
            switch (type)
            {
                case 5://WindowsContainer
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_pdfNoFound.png"));
                default:
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_mobileType.png"));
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
