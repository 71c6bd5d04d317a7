using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

namespace Tortabex.Common
{
    /// <summary>
    /// System.Drawing helpers for the page images.
    /// </summary>
    public static class JpgHelper
    {
        /// <summary>
        /// Loads a jpg/png file as a Bitmap that does not keep the file open.
        /// </summary>
        public static Bitmap HandleImgWithPathThan(string path)
        {
            using (var stream = new MemoryStream(File.ReadAllBytes(path)))
            using (var img = Image.FromStream(stream))
            {
                return GetBitmapFromImage(img);
            }
        }

        /// <summary>
        /// A copy of the image, so the caller may dispose the source.
        /// </summary>
        public static Bitmap GetBitmapFromImage(Image img)
        {
            return new Bitmap(img);
        }

        /// <summary>
        /// JPEG bytes at the given quality (0-100).
        /// </summary>
        public static byte[] CompressImage(Bitmap bmp, int quality)
        {
            ImageCodecInfo codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
            using (var parameters = new EncoderParameters(1))
            using (var stream = new MemoryStream())
            {
                parameters.Param[0] = new EncoderParameter(Encoder.Quality, (long)quality);
                bmp.Save(stream, codec, parameters);
                return stream.ToArray();
            }
        }

        public static void SaveToDestPathWithImgData(byte[] data, string destPath)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destPath));
            File.WriteAllBytes(destPath, data);
        }
    }
}
