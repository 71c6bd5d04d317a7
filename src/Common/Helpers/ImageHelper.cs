/*
 * Loads an image file into a frozen BitmapImage. Freeze makes the image read-only so it can be
 * used from threads other than the one that created it. The name has to form an absolute URI, such
 * as a full file path, or the Uri constructor throws.
 */
using System;
using System.Windows.Media.Imaging;

namespace Tortabex.Common.Helpers
{
    public class ImageHelper
    {
        /// <summary>
        /// Convert file to image
        /// </summary>
        public static BitmapImage ConvertToImage(string fileName)
        {
            BitmapImage wpfImg = new BitmapImage();
            wpfImg.BeginInit();
            wpfImg.UriSource = new System.Uri(fileName);
            wpfImg.EndInit();
            wpfImg.Freeze();
            return wpfImg;
        }
    }
}
