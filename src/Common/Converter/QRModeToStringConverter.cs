/*
 * Chooses the QR toggle button image from a mode value compared as text. "0" shows the on image,
 * and "1", null or any other text shows the off image. An enum value would be compared by its name
 * through ToString, not by its number.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// Convert button info according to HamburgerQRMode
    /// </summary>
    class QRModeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_qrOff.png"));
            }

            // Matching is on the exact string, so " 0" or "00" falls to the default off image.
            switch (value.ToString())
            {
                case "0":
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_qrOn.png"));
                case "1":
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_qrOff.png"));
                default:
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_qrOff.png"));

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
