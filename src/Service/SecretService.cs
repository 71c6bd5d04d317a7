/*
 * Keeps page images in password-protected zip archives, one per prescriptionId, and reads them
 * back. GetStr fetches the password from a native library using the prescription id and its
 * creation timestamp, so zipping and unzipping derive the same password from the same pair.
 * GetYearMonthDayPath builds the year/month/day folder from that timestamp. ZipImgFileWithOne
 * moves each task's JPEG from the destination folder into an archive with AES-256 entries. Unzip
 * and UnzipAndBase64 open it with the same password and return each entry as a WPF image or a JPEG
 * data URI. Errors are reported and turned into empty results.
 */
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Media.Imaging;
using Tortabex.Common;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using System.IO;
using Path = System.IO.Path;

namespace Tortabex.Service
{
    public class SecretService
    {
        /// <summary>
        /// Takes one input string and returns a pointer to size bytes of UTF-8 text.
        /// </summary>
        [DllImport(@"lib\TortabexSecret.dll", EntryPoint = "GetStr", CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetStrFromDll(string str1, ref int size);

        /// <summary>
        /// Joins str1 and str2 with no separator, passes the result to the native call, and returns
        /// its UTF-8 text minus the trailing NUL. Returns empty when either input is empty, when
        /// size is 0 or 1, when the text lacks a trailing NUL, or on an exception. Callers treat
        /// empty as no password.
        /// </summary>
        public static string GetStr(string str1, string str2)
        {
            var result = string.Empty;
            if (string.IsNullOrEmpty(str1) || string.IsNullOrEmpty(str2))
            {
                Console.WriteLine("str1 str2 ,return");
                return result;
            }
            try
            {
                Console.WriteLine("GetStrFromDll = ");
                int resultLength = 0;
                var intptr = GetStrFromDll(str1 + str2, ref resultLength);
                Console.WriteLine(string.Format("resultLength = {0}", resultLength));
                if (resultLength > 1)
                {
                    byte[] resultBytes = new byte[resultLength];
                    Marshal.Copy(intptr, resultBytes, 0, resultLength);
                    string resultStr = System.Text.Encoding.UTF8.GetString(resultBytes);

                    byte[] b = new byte[] { 0x00 };
                    string tmp = System.Text.Encoding.ASCII.GetString(b);
                    if (resultStr.EndsWith(tmp))
                    {
                        result = resultStr.Remove(resultStr.Length - 1, 1);
                    }
                    Console.WriteLine("resultStr length =  " + result.Length);
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("SecretService","GetStr",e);
            }

            return result;
        }

        /// <summary>
        /// Archives each model in turn. ZipImgFileWithOne catches its own errors, so one failing
        /// model does not stop the rest, and the returned paths are discarded.
        /// </summary>
        public static void ZipImgFile(List<MergeModel> mergeModels)
        {
            try
            {
                Console.WriteLine(string.Format("mergeModels = {0}", mergeModels?.Count ?? 0));

                if (mergeModels == null || mergeModels.Count == 0)
                {
                    Utils.LoggerDebug("In ZipImgFile, merges is null");
                    return;
                }
                foreach (var item in mergeModels)
                {
                    ZipImgFileWithOne(item);
                }

            }
            catch (Exception e)
            {
                Utils.UploadHandleError("SecretService","ZipImgFile", e);
            }
        }


        /// <summary>
        /// Returns the new archive's path. Returns an empty string when the input is incomplete,
        /// when no password or destination folder is available, when the timestamp gives no folder,
        /// or when the archive already exists; an existing archive is never overwritten or
        /// extended.
        /// </summary>
        public static string ZipImgFileWithOne(MergeModel mergeModel)
        {
            var zipPath = "";
            try
            {
                if (mergeModel == null)
                {
                    return zipPath;
                }
                // Every field is required: the id names the archive, the id and timestamp together
                // give the password, and taskIds name the images.
                if (mergeModel.taskIds == null || mergeModel.taskIds.Count == 0 || string.IsNullOrEmpty(mergeModel.prescriptionId) || string.IsNullOrEmpty(mergeModel.prescriptionCreatedAt))
                {
                    Utils.LoggerDebug("In ZipImgFile, mergeModel.taskIds == null return");
                    return zipPath;
                }
                var prescriptionIdQR = mergeModel.prescriptionId;
                var timestamp = mergeModel.prescriptionCreatedAt;
                var taskIds = mergeModel.taskIds;

                var pass = SecretService.GetStr(prescriptionIdQR, timestamp);
                if (string.IsNullOrEmpty(pass))
                {
                    Utils.LoggerDebug("In ZipImgFile, pass is empty, return");
                    return zipPath;
                }

                var destPdf = Utils.GetDestDir();
                if (string.IsNullOrEmpty(destPdf) || !Directory.Exists(destPdf))
                {
                    Utils.LoggerDebug("In ZipImgFile, destPdf is null, return");
                    return zipPath;
                }

                // An invalid timestamp gives an empty path, which fails the Directory.Exists check
                // below, so nothing is written.
                var zipPrescriptionDir = GetYearMonthDayPath(timestamp);
                Console.WriteLine("In ZipImgFile, zipPrescriptionDir= " + zipPrescriptionDir);
                if (Directory.Exists(zipPrescriptionDir))
                {
                    var zipFile = Path.Combine(zipPrescriptionDir, prescriptionIdQR + ".zip");
                    if (File.Exists(zipFile))
                    {
                        Utils.LoggerDebug("In ZipImgFile, " + zipFile + " is exist, return");
                        return zipPath;
                    }
                    using (ZipOutputStream zipStream = new ZipOutputStream(File.Create(zipFile)))
                    {
                        // Level 9 is maximum compression. With Password set and AESKeySize 256 on
                        // each entry, every entry is AES-256 encrypted.
                        zipStream.SetLevel(9);

                        zipStream.Password = pass;
                        byte[] buffer = new byte[4096];
                        // Each task maps to destPdf/taskId.jpeg, stored under its bare file name.
                        // Missing files are skipped, so the archive can hold fewer entries than
                        // taskIds, or none at all.
                        foreach (string taskId in taskIds)
                        {
                            string imgName = taskId + ".jpeg";
                            var onePageFile = Path.Combine(destPdf, imgName);
                            if (File.Exists(onePageFile))
                            {
                                Utils.LoggerDebug("In ZipImgFile, imgName = " + imgName + " is Exist");
                                ZipEntry entry = new ZipEntry(imgName);
                                entry.DateTime = DateTime.Now;
                                entry.AESKeySize = 256;
                                zipStream.PutNextEntry(entry);

                                using (FileStream fileStream = File.OpenRead(onePageFile))
                                {
                                    int bytesRead;
                                    // The loop ends after a zero-length read; that last Write of
                                    // zero bytes adds nothing.
                                    do
                                    {
                                        bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                                        zipStream.Write(buffer, 0, bytesRead);
                                    }
                                    while (bytesRead > 0);
                                }

                                // The loose image is deleted only after it has been written into
                                // the archive. A failed delete is ignored and leaves the file in
                                // place.
                                try
                                {
                                    File.Delete(onePageFile);
                                    Utils.LoggerDebug("In ZipImgFile, " + onePageFile + " has zip and delete ok");

                                }
                                catch
                                {

                                }
                            }
                            else
                            {
                                Utils.LoggerDebug("In ZipImgFile, " + onePageFile + " is not eixst, continue");
                            }
                        }
                    }
                    // Reached only after the zip stream is disposed, which finishes the archive,
                    // so the returned path points to a complete file.
                    zipPath = zipFile;
                    Utils.LoggerDebug("In ZipImgFile, " + prescriptionIdQR + " zip file success");
                }

                return zipPath;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("SecretService", "ZipImgFile", e);
                return zipPath;
            }
        }


        /// <summary>
        /// Returns one BitmapImage per archive entry, in archive order. A missing folder, archive
        /// or password gives an empty list. An exception partway through, such as from a wrong
        /// password, returns the images decoded so far.
        /// </summary>
        public static List<System.Windows.Media.Imaging.BitmapImage> Unzip(string prescriptionId, string timestamp)
        {
            List<System.Windows.Media.Imaging.BitmapImage> bitmaps = new List<System.Windows.Media.Imaging.BitmapImage>();
            try
            {
                if (string.IsNullOrEmpty(prescriptionId) || string.IsNullOrEmpty(timestamp))
                {
                    Utils.LoggerDebug("In unzip, preId is empty");
                    return bitmaps;
                }
                // This lookup also creates the year/month/day folders when they are missing.
                var zipPrescriptionDir = GetYearMonthDayPath(timestamp);
                if (Directory.Exists(zipPrescriptionDir))
                {
                    var zipFilePath = Path.Combine(zipPrescriptionDir, prescriptionId + ".zip");
                    if (!File.Exists(zipFilePath))
                    {
                        Utils.LoggerDebug("In unzip, zipFilePath is not exist");
                        return bitmaps;
                    }

                    var pass = Tortabex.Service.SecretService.GetStr(prescriptionId, timestamp);
                    if (string.IsNullOrEmpty(pass))
                    {
                        Utils.LoggerDebug("In unzip, pass is empty");
                        return bitmaps;
                    }
                    using (FileStream zipStream = File.OpenRead(zipFilePath))
                    {
                        // ZipFile reads AES entries, which ZipInputStream cannot, and the older
                        // ZipCrypto ones.
                        using (ZipFile zip = new ZipFile(zipStream))
                        {
                            zip.Password = pass;
                            foreach (ZipEntry entry in zip)
                            {
                                using (Stream input = zip.GetInputStream(entry))
                                using (MemoryStream memoryStream = new MemoryStream())
                                {
                                    // 读取条目到MemoryStream
                                    byte[] buffer = new byte[4096];
                                    int bytesRead;
                                    while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        memoryStream.Write(buffer, 0, bytesRead);
                                    }

                                    memoryStream.Position = 0; // 重置MemoryStream的位置 

                                    var bi = new System.Windows.Media.Imaging.BitmapImage();
                                    bi.BeginInit();
                                    bi.StreamSource = memoryStream;
                                    // OnLoad decodes the whole image during EndInit, so the
                                    // MemoryStream can be disposed straight afterwards.
                                    bi.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                                    bi.EndInit();
                                    bitmaps.Add(bi);
                                }
                            }
                        }
                    }
                    Utils.LoggerDebug(zipFilePath + " unzip OK");
                }
                else
                {
                    Utils.LoggerDebug(zipPrescriptionDir + " is  not exist");
                }
                return bitmaps;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("SecretService", "Unzip", e);
                return bitmaps;
            }
        }

        /// <summary>
        /// Uses the same lookup, password and partial-result behaviour as Unzip, but turns each
        /// entry into a "data:image/jpeg;base64," string whatever the entry's actual format.
        /// </summary>
        public static List<string> UnzipAndBase64(string prescriptionId, string timestamp)
        {
            List<string> base64s = new List<string>();
            try
            {
                if (string.IsNullOrEmpty(prescriptionId) || string.IsNullOrEmpty(timestamp))
                {
                    Utils.LoggerDebug("In unzip, preId is empty");
                    return base64s;
                }
                var zipPrescriptionDir = GetYearMonthDayPath(timestamp);
                if (Directory.Exists(zipPrescriptionDir))
                {
                    var zipFilePath = Path.Combine(zipPrescriptionDir, prescriptionId + ".zip");
                    if (!File.Exists(zipFilePath))
                    {
                        Utils.LoggerDebug("In unzip, zipFilePath is not exist");
                        return base64s;
                    }

                    var pass = Tortabex.Service.SecretService.GetStr(prescriptionId, timestamp);
                    if (string.IsNullOrEmpty(pass))
                    {
                        Utils.LoggerDebug("In unzip, pass is empty");
                        return base64s;
                    }
                    using (FileStream zipStream = File.OpenRead(zipFilePath))
                    {
                        // ZipFile reads AES entries, which ZipInputStream cannot, and the older
                        // ZipCrypto ones.
                        using (ZipFile zip = new ZipFile(zipStream))
                        {
                            zip.Password = pass;
                            foreach (ZipEntry entry in zip)
                            {
                                using (Stream input = zip.GetInputStream(entry))
                                using (MemoryStream memoryStream = new MemoryStream())
                                {
                                    // 读取条目到MemoryStream
                                    byte[] buffer = new byte[4096];
                                    int bytesRead;
                                    while ((bytesRead = input.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        memoryStream.Write(buffer, 0, bytesRead);
                                    }

                                    memoryStream.Position = 0; // 重置MemoryStream的位置 

                                    // ToArray copies the whole stream content regardless of
                                    // Position.
                                    byte[] imageData = memoryStream.ToArray();
                                    string base64Str = "data:image/jpeg;base64," + Convert.ToBase64String(imageData);
                                    Console.WriteLine("base64Str =" + base64Str);
                                    base64s.Add(base64Str);
                                }
                            }
                        }
                    }
                    Utils.LoggerDebug(zipFilePath + " unzip OK");
                }
                else
                {
                    Utils.LoggerDebug(zipPrescriptionDir + " is  not exist");
                }
                return base64s;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("SecretService", "UnzipAndBase64", e);
                return base64s;
            }
        }

        /// <summary>
        /// Maps a 13-digit Unix time in milliseconds to PreZipDirPath/year/month/day, creating any
        /// missing folders, and returns that path. Any other length, a non-numeric string or an
        /// exception gives an empty string.
        /// </summary>
        public static string GetYearMonthDayPath(string timestamp)
        {
            var result = string.Empty;
            try
            {
                // A 10-digit value in seconds is rejected by this length check.
                if (string.IsNullOrEmpty(timestamp) || timestamp.Length != 13)
                {
                    return result;
                }

                if (long.TryParse(timestamp, out long time))
                {
                    // The DateTime of a DateTimeOffset from FromUnixTimeMilliseconds holds UTC
                    // values, so the folder follows the UTC calendar day, which can differ from
                    // the local date near midnight.
                    var dateTime = DateTimeOffset.FromUnixTimeMilliseconds(time).DateTime;
                    var year = dateTime.Year;
                    var month = dateTime.Month;
                    var day = dateTime.Day;

                    if (!Directory.Exists(GlobalValues.PreZipDirPath))
                    {
                        Directory.CreateDirectory(GlobalValues.PreZipDirPath);
                    }

                    if (Directory.Exists(GlobalValues.PreZipDirPath))
                    {
                        // Month and day are not zero-padded: month 3 and day 5 give folders 3 and
                        // 5, not 03 and 05.
                        var oneYearMonthDayPath = Path.Combine(GlobalValues.PreZipDirPath, year.ToString(), month.ToString(), day.ToString());
                        if (!Directory.Exists(oneYearMonthDayPath))
                        {
                            Directory.CreateDirectory(oneYearMonthDayPath);
                        }
                        result = oneYearMonthDayPath;
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("SecretService", "GetYearMonthDayPath", e);
                return string.Empty;
            }
        }
    }
}
