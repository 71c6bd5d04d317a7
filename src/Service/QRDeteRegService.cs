/*
 * Wraps a native image library that reads text from a picture and can return a re-oriented copy of
 * it. InitDll must succeed before HandleImg passes pixels to the library; until then HandleImg
 * only re-encodes the input as JPEG. HandleImg flattens the bitmap into a 24bpp BGR byte buffer
 * with GetBGRValues and hands it to the library. It decodes the returned bytes as Shift_JIS, minus
 * their trailing NUL, and rebuilds a rotated bitmap with Byte2Bitmap when the library reports a
 * rotation. RegWithFilePath is a file-based variant that passes four model files from the program
 * folder. The three Synchronized static methods lock the type, so they never run at the same time.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Tortabex.Common;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Tortabex.Service
{
    class QRDeteRegService
    {
        /// <summary>
        /// Set only by InitDll, and only to the value TortabexInit returns; HandleImg skips the
        /// native call entirely until this is true.
        /// </summary>
        private static bool InitOK = false;

        /// <summary>
        /// Returns a pointer to decodeLength bytes of text; the model files and the image are
        /// passed as paths.
        /// </summary>
        [DllImport(@"lib\TortabexDll.dll", EntryPoint = "HanldeImgPath", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr HanldeImgPath(
                    string dePrototxt,
                    string deCaffemodel,
                    string srPrototxt,
                    string srCaffemodel,
                    string imgPath,
                    ref int decodeLength,
                    ref int rotaionNum,
                    bool isDebug);

        [DllImport(@"lib\TortabexDll.dll", EntryPoint = "TortabexInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern bool TortabexInit(bool isRegQr, bool isEM);

        /// <summary>
        /// Reads height rows of stride bytes from imageData and can write a re-oriented image into
        /// imageResult, reporting its size through destWidth and destHeight; the returned pointer
        /// holds decodeLength bytes of text.
        /// </summary>
        [DllImport(@"lib\TortabexDll.dll", EntryPoint = "HanldeImgData", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr HanldeImgData(bool isRegQr,
            byte[] imageData,
            int width,
            int height,
            int stride,
            ref int decodeLength,
            ref int rotaionNum,
            byte[] imageResult,
            ref int destWidth,
            ref int destHeight,
            bool isDebug);

        /// <summary>
        /// Returns the decoded text, or an empty string when any model file or the image is
        /// missing, when the text lacks a trailing NUL, or on any exception. Example: 6 returned
        /// bytes "ABCDE" plus NUL give "ABCDE".
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string RegWithFilePath(string imgPath)
        {
            string sjText = "";
            try
            {

                System.Console.WriteLine("RegWithFilePath  Thread  = {0} ", Thread.CurrentThread.ManagedThreadId);

                // The four model files are looked up in the program's folder, so a launch from
                // another working directory still finds them.
                var currentPath = AppDomain.CurrentDomain.BaseDirectory;
                var dePrototxt = Path.Combine(currentPath, "detect.prototxt");
                var deCaffemodel = Path.Combine(currentPath, "detect.caffemodel");

                var srPrototxt = Path.Combine(currentPath, "sr.prototxt");
                var srCaffemodel = Path.Combine(currentPath, "sr.caffemodel");

                if
                    (File.Exists(dePrototxt) && File.Exists(deCaffemodel)
                    && File.Exists(srPrototxt) && File.Exists(srCaffemodel)
                    && !string.IsNullOrEmpty(imgPath) && File.Exists(imgPath))
                {
                    int decodeLength = 0;
                    int rotaionNum = -1;
                    var intptr = HanldeImgPath(dePrototxt, deCaffemodel, srPrototxt, srCaffemodel, imgPath, ref decodeLength, ref rotaionNum, false);
                    byte[] textBytes = new byte[decodeLength];
                    // Copies the native text bytes into managed memory before they are decoded.
                    Marshal.Copy(intptr, textBytes, 0, decodeLength);
                    string resultStr = Encoding.GetEncoding("shift_jis").GetString(textBytes);

                    // Only NUL-terminated results are accepted, and the ordinal comparison matches
                    // the single "\0" character exactly; anything else leaves sjText empty.
                    byte[] b = new byte[] { 0x00 };
                    string tmp = Encoding.ASCII.GetString(b);
                    if (resultStr.EndsWith(tmp, StringComparison.Ordinal))
                    {
                        sjText = resultStr.Remove(resultStr.Length - 1, 1);
                    }
                    Console.WriteLine("格式正确的 sjText  =  " + sjText);
                }
                return sjText;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "RegWithFilePath", e);
                return sjText;
            }
        }

        /// <summary>
        /// A successful TortabexInit runs at most once, and after it further calls do nothing. A
        /// false or throwing init leaves InitOK false, so a later call tries again. Errors are
        /// reported and swallowed.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void InitDll()
        {
            try
            {
                if (!InitOK)
                {
                    Utils.LoggerDebug("Start init Tortabexdll");
                    InitOK = TortabexInit(true, false);
                    Utils.LoggerDebug(string.Format("TortabexInit {0}", InitOK));
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("QRDeteRegService", "InitDll", e);
            }
        }


        /// <summary>
        /// Returns the decoded text (empty when there is none) and, through destBmp, a quality-92
        /// JPEG of either the original or the re-oriented image. destRotation echoes the library's
        /// rotation value and stays -1 when the library is not called. bmp is disposed whenever
        /// destBmp is already set on reaching the finally block; otherwise that block encodes bmp
        /// and does not dispose it.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static string HandleImg(Bitmap bmp, bool isRegQR, out byte[] destBmp, out int destRotation)
        {
            string sjText = "";
            destBmp = null;
            destRotation = -1;
            try
            {
                if (bmp == null)
                {
                    return sjText;
                }

                if (!InitOK)
                {
                    // Without a working library the caller still gets a JPEG of the original
                    // image, with empty text.
                    destBmp = JpgHelper.CompressImage(bmp, 92);
                    return sjText;
                }
                Console.WriteLine(string.Format("bmp w= {0} h={1} hor = {2}", bmp.Width, bmp.Height, bmp.HorizontalResolution));
                byte[] bmpData = GetBGRValues(bmp, out var stride);
                if (bmpData != null)
                {
                    int decodeLength = 0;
                    int rotaionNum = -1;
                    int destWidth, destHeight;
                    destWidth = 0;
                    destHeight = 0;
                    // The output buffer is the input array itself, so a re-oriented image
                    // overwrites the source pixels and has only the input buffer's capacity.
                    byte[] imageResult = bmpData;
                    var intptr = HanldeImgData(isRegQR, bmpData, bmp.Width, bmp.Height, stride, ref decodeLength, ref rotaionNum, imageResult, ref destWidth, ref destHeight, false);


                    Console.WriteLine(string.Format("After HanldeImgData， decodeLength = {0}", decodeLength));

                    try
                    {
                        // Lengths of 0 or 1 carry no text, because a single byte can at most be
                        // the terminating NUL.
                        if (decodeLength > 1)
                        {
                            byte[] textBytes = new byte[decodeLength];
                            Marshal.Copy(intptr, textBytes, 0, decodeLength);

                            string resultStr = System.Text.Encoding.GetEncoding("shift_jis").GetString(textBytes);
                            byte[] b = new byte[] { 0x00 };
                            string tmp = System.Text.Encoding.ASCII.GetString(b);
                            if (resultStr.EndsWith(tmp, StringComparison.Ordinal))
                            {
                                sjText = resultStr.Remove(resultStr.Length - 1, 1);
                            }
                            Console.WriteLine("格式正确的 sjText  =  " + sjText);
                        }

                    }
                    catch (Exception ex)
                    {
                        // A text-decoding failure is reported but does not stop the image handling
                        // below.
                        Utils.UploadHandleError("QRDeteRegService", "HandleImg", ex);
                    }

                    destRotation = rotaionNum;

                    // For -2 no JPEG is made here, so destBmp stays null and the finally block
                    // encodes the original. -1 and 0 encode the original directly, and any other
                    // value rebuilds the image from imageResult at destWidth by destHeight.
                    if (rotaionNum != -2)
                    {
                        if (rotaionNum == -1 || rotaionNum == 0)
                        {
                            destBmp = JpgHelper.CompressImage(bmp, 92);
                        }
                        else
                        {
                            Console.WriteLine(string.Format("start Byte2Bitmap,destW = {0},destH = {1} ", destWidth, destHeight));
                            // Carries the source DPI onto the rebuilt bitmap, which is disposed
                            // once it has been encoded.
                            var rotatedBmp = Byte2Bitmap(imageResult, destWidth, destHeight, bmp.HorizontalResolution, bmp.VerticalResolution);
                            if (rotatedBmp != null)
                            {
                                destBmp = JpgHelper.CompressImage(rotatedBmp, 92);
                                Utils.LoggerDebug(string.Format("Byte2Bitmap OK,the width is {0}", rotatedBmp.Width));
                                rotatedBmp.Dispose();
                            }
                        }
                    }

                    bmpData = null;
                    imageResult = null;
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("Utils", "RegWithImg", e);
            }
            finally
            {
                // If no branch set destBmp, including after an exception, the original is encoded
                // here so the caller still receives an image.
                if (destBmp == null)
                {
                    destBmp = JpgHelper.CompressImage(bmp, 92);
                }
                else
                {
                    bmp?.Dispose();
                }
            }
            return sjText;
        }

        /// <summary>
        /// 图片转换成数组
        /// </summary>
        public static byte[] GetBGRValues(Bitmap sourBmp, out int stride)
        {
            try
            {
                // Any non-24bpp input is redrawn into a 24bpp copy, so the buffer always holds 3
                // bytes per pixel in BGR order, as GDI+ stores 24bpp RGB.
                Bitmap bmp = Convert32bppTo24bpp(sourBmp);
                Console.WriteLine(string.Format("Convert32bppTo24bpp sourBmp = {0}, sour = {1},   bmp = {2}  = {3} ",
                    sourBmp.HorizontalResolution, sourBmp.PixelFormat, bmp.HorizontalResolution, bmp.PixelFormat));
                if (bmp != null)
                {
                    var Rectangle = new Rectangle(0, 0, bmp.Width, bmp.Height);
                    BitmapData bmpData = bmp.LockBits(Rectangle, ImageLockMode.ReadWrite, bmp.PixelFormat);
                    IntPtr Ptr = bmpData.Scan0;
                    // The buffer keeps each row's padding. Stride is the row length rounded up to
                    // 4 bytes and can be negative for bottom-up bitmaps, hence Math.Abs. Example:
                    // 10 pixels wide is 30 data bytes and a stride of 32, so 2 rows need 64 bytes.
                    int bytes = Math.Abs(bmpData.Stride) * bmp.Height;
                    byte[] BGRValues = new byte[bytes];
                    System.Runtime.InteropServices.Marshal.Copy(Ptr, BGRValues, 0, bytes);
                    bmp.UnlockBits(bmpData);
                    // The signed stride goes back to the caller, which passes it to the native
                    // side so the padded rows can be walked.
                    stride = bmpData.Stride;
                    // A converted copy belongs to this method; the source stays with the caller.
                    if (bmp != sourBmp)
                    {
                        bmp.Dispose();
                    }
                    return BGRValues;
                }
                stride = 0;
                return null;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("QRDeteRegService", "GetBGRValues", e);
                stride = 0;
                return null;
            }
        }

        /// <summary>
        /// 数组转Bitmap
        /// </summary>
        public static Bitmap Byte2Bitmap(byte[] data, int width, int height, float horRes, float verRes)
        {
            Bitmap bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            // libgdiplus gives a copied bitmap 0 dpi, which SetResolution refuses.
            if (horRes > 0 && verRes > 0)
                bmp.SetResolution(horRes, verRes);
            Rectangle Rectangle = new Rectangle(0, 0, bmp.Width, bmp.Height);
            BitmapData bmpData = bmp.LockBits(Rectangle, ImageLockMode.ReadWrite, bmp.PixelFormat);
            IntPtr Ptr = bmpData.Scan0;
            Console.WriteLine(string.Format("bmpData stride == {0}", bmpData.Stride));

            // data is read as tightly packed rows of width*3 bytes, each copied into the bitmap's
            // padded row, so data must hold at least width*height*3 bytes. Example: width 10
            // copies 30 bytes per row and then moves the pointer by a stride of 32.
            for (int i = 0; i < bmp.Height; i++)
            {
                Marshal.Copy(data, i * bmp.Width * 3, Ptr, bmp.Width * 3);
                Ptr = (IntPtr)(Ptr.ToInt64() + bmpData.Stride);
            }
            bmp.UnlockBits(bmpData);
            return bmp;
        }

        /// <summary>
		/// 将Bitmap从32bpp转换到24bpp
		/// </summary>
		public static Bitmap Convert32bppTo24bpp(Bitmap bmpSource)
        {
            // Returns null for null input, and the same instance when the input is already 24bpp
            // RGB. Otherwise it returns a new bitmap that the caller must dispose. Every non-24bpp
            // format is redrawn, not only 32bpp.
            Bitmap bmp = null;
            if (bmpSource != null)
            {
                if (bmpSource.PixelFormat != PixelFormat.Format24bppRgb)
                {
                    bmp = new Bitmap(bmpSource.Width, bmpSource.Height, PixelFormat.Format24bppRgb);
                    // libgdiplus gives a copied bitmap 0 dpi, which SetResolution refuses.
                    if (bmpSource.HorizontalResolution > 0 && bmpSource.VerticalResolution > 0)
                        bmp.SetResolution(bmpSource.HorizontalResolution, bmpSource.VerticalResolution);
                    using (Graphics graph = Graphics.FromImage(bmp))
                    {
                        // Drawing onto the 24bpp surface performs the pixel-format conversion.
                        graph.DrawImage(bmpSource, new Rectangle(0, 0, bmpSource.Width, bmpSource.Height));
                    }
                }
                else
                {
                    bmp = bmpSource;
                }
            }
            return bmp;
        }


        public static string String2Unicode(string source)
        {

            string unicodeStr = "";
            try
            {

                if (!string.IsNullOrEmpty(source))
                {
                    Encoding sjisEnc = Encoding.GetEncoding("shift_jis");
                    //string原文编码，转化成byte数组； 
                    byte[] bytes = sjisEnc.GetBytes(source);
                    //byte数组，转换成Unicode编码
                    byte[] unicodeBytes = Encoding.Convert(sjisEnc, Encoding.Unicode, bytes);
                    StringBuilder sb = new StringBuilder();
                    for (int i = 0; i < unicodeBytes.Length; i += 2)
                    {
                        // In little-endian order unicodeBytes[i + 1] is the high byte, so it is
                        // printed first.
                        sb.AppendFormat("\\u{0:x2}{1:x2}", unicodeBytes[i + 1], unicodeBytes[i]);
                    }
                    unicodeStr = sb.ToString();
                }
            }
            catch (Exception e)
            {
                Utils.LoggerDebug("String2Unicode,e = " + e.ToString());
            }
            Console.WriteLine("UnicodeStr = " + unicodeStr);
            return unicodeStr;                       
        }

    }
}
