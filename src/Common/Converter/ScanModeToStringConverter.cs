/*
 * Chooses the scan mode button image from a mode value compared as text. "1" shows the index mode
 * image, and "0", null or any other text shows the QR mode image. ConvertBack throws, so the
 * binding has to be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Converter
{
    /// <summary>
    /// Convert button info according to HamburgerScanMode
    /// </summary>
    class ScanModeToStringConverter : IValueConverter
    {
        /// <summary>
        /// Convert
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_qrMode.png"));
            }

            // An enum value passed in is matched by its name through ToString, so only a value
            // whose text is exactly "1" selects the index image.
            switch (value.ToString())
            {
                case "0":
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_qrMode.png"));
                case "1":
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_indexMode.png"));
                default:
                    return new BitmapImage(new Uri("Pack://application:,,,/Resources/Imgs/img_qrMode.png"));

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
