/*
 * After a random wait of 2 to 58 minutes, uploads each top-level .pdf file in the OCR service's
 * question directory to a failed-PDF endpoint, then clears the service's split-error dictionary. A
 * static flag stops a second call from starting while one is in progress. Files under 5 MB are
 * sent whole as section 1 of 1. Larger files are cut into 500 KB temporary part files beside the
 * original, and each part is uploaded with its section number and the total count. Each uploaded
 * file is deleted, and a large original is deleted only when all of its parts were accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Tortabex;
using System.Windows.Annotations;
using ICSharpCode.SharpZipLib.Zip;
using Tortabex.Common;
using System.Linq;

namespace Tortabex.Service
{
    public class UploadErrorPdfService
    {
        /// <summary>
        /// Set before the long wait and cleared after the folder pass and the dictionary clear, so
        /// calls made during the wait return at once.
        /// </summary>
        private static bool mIsUploading = false;//是否在上传错误pdf

        /// <summary>
        /// 里面有延时，不要放到主线程
        /// </summary>
        public static async void UploadErrorPdf()
        {
            try
            {
                if (mIsUploading)
                {
                    return;
                }
                mIsUploading = true;

                //智能识别的打开单个，有时存在一直占用的情况，导致调取该接口，将智能识别的PDF 拆分为多个PDF，导致重新入队，重新打开文件，还是不行，也就是死循环。
                Random awaitRandomTime = new Random();
                // Next(2, 59) yields 2 to 58 inclusive; for example, 10 gives a delay of
                // 10*1000*60 = 600000 ms.
                int awaitMin = awaitRandomTime.Next(2, 59);

                Utils.LoggerDebug($"In error pdf, await {awaitMin} mins");

                await Task.Delay(awaitMin * 1000 * 60);

                Utils.LoggerDebug($"In error pdf, after {awaitMin} mins");

                // The dictionary is cleared after this pass whether or not individual files were
                // uploaded.
                await UploadPdfFolderAsync(OCRRegService.Instance.GetQuesDir());

                OCRRegService.Instance.mSpliteErrorDic.Clear();
                Utils.LoggerDebug($"In error pdf,clear SpliteErrorDic ");
                mIsUploading = false;

            }
            catch (Exception e)
            {
                Utils.UploadHandleError("loadErrorPdfService", "loadErrorPdf", e);
            }


        }


        private static async Task UploadPdfFolderAsync(string folderPath)
        {
            try
            {
                // A missing folder does nothing and returns normally, so the caller still clears
                // the dictionary.
                if (Directory.Exists(folderPath))
                {
                    var directory = new System.IO.DirectoryInfo(folderPath);
                    var directoryInfos = directory.GetFiles();
                    foreach (var item in directoryInfos)
                    {
                        // An error on one file, such as a lock held by another process, leaves
                        // it for the next pass and the other files are still sent.
                        try
                        {
                            // The extension check ignores case, and files with any other extension
                            // are left untouched.
                            if (item.Extension.ToLower() == ".pdf")
                            {
                                // The threshold is 5*1024*1024 = 5242880 bytes, so a file of
                                // exactly that size takes the split path.
                                if (item.Length < 5 * 1024 * 1024)
                                {
                                    await UploadFilePath(item.FullName, 1, 1);
                                    Console.WriteLine("File.Length < 5M");
                                }
                                else
                                {
                                    Console.WriteLine("zipFile.Length > 5M");
                                    await SplitAndUploadPdfFileAsync(item);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Utils.UploadHandleError("loadErrorPdfService", "loadPdfFolderAsync", e);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("loadErrorPdfService", "loadPdfFolderAsync", e);
            }
        }

        //分割大文件，分段发送.
        private static async Task SplitAndUploadPdfFileAsync(FileInfo oriPdfFile)
        {
            // Each part holds at most 500*1024 = 512000 bytes; for example, a 6291456-byte file
            // gives ceil(12.288) = 13 sections, and the last part holds 147456 bytes.
            const long maxFileSize = 500 * 1024;
            byte[] buffer = new byte[maxFileSize];
            int sectionIndex = 1;//第几片1,2....
            int okCount = 0;
            int totalSections = 1;              //总片数/段数

            using (FileStream fileStream = oriPdfFile.OpenRead())
            {
                totalSections = (int)Math.Ceiling(1.0 * fileStream.Length / maxFileSize);
                Console.WriteLine($"totalSections is {totalSections}");
                while (fileStream.Position < fileStream.Length)
                {
                    // Part names append .temp_N to the original name, so their extension is not
                    // .pdf and the folder scan does not treat them as PDFs.
                    string shardFileName = $"{oriPdfFile.Name}.temp_{sectionIndex}";
                    string partFilePath = Path.Combine(oriPdfFile.Directory.FullName, shardFileName);
                    // FileMode.Create overwrites a leftover part with the same name.
                    using (FileStream outputFileStream = new FileStream(partFilePath, FileMode.Create))
                    {
                        int bytesRead = 0;
                        long remainingBytes = maxFileSize;
                        // Read can return fewer bytes than requested, so the loop repeats until
                        // the part reaches 512000 bytes or Read returns 0 at the end of the
                        // source.
                        while (bytesRead < maxFileSize && remainingBytes > 0 &&
                               (bytesRead = fileStream.Read(buffer, 0, (int)Math.Min(buffer.Length, remainingBytes))) > 0)
                        {
                            outputFileStream.Write(buffer, 0, bytesRead);
                            remainingBytes -= bytesRead;
                        }
                    }
                    Console.WriteLine("partFilePath = " + partFilePath);
                    // Parts are uploaded one at a time, in order, and a failed part does not stop
                    // the parts after it.
                    bool isOk = await UploadFilePath(partFilePath, sectionIndex, totalSections);
                    if (isOk)
                    {
                        okCount++;
                    }

                    sectionIndex++;

                }
            }
            Console.WriteLine($"OKCount = {okCount}");
            // The original stays on disk unless every part succeeded, and a later run splits it
            // again from section 1.
            if (okCount == totalSections)
            {
                try
                {
                    if (oriPdfFile.Exists)
                        oriPdfFile.Delete();
                }
                catch
                {
                    Utils.LoggerDebug(oriPdfFile.FullName + "  delete   error");
                }
            }

        }
        private static Task<bool> UploadFilePath(string filePath, int section, int totalSection)
        {
            // The upload blocks on .Result inside Task.Run, which keeps the waiting off the
            // caller's thread.
            return Task.Run(() =>
            {
                if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                {
                    Dictionary<string, object> par = new Dictionary<string, object>()
                {
                    {"section" ,section },
                    {"sectionCount" ,totalSection },
                    { "filename",Path.GetFileName(filePath)}
                };

                    BoolResult uploadResult = NetworkApi<BoolResult>.Instance.ExecuteFunc(() =>
                    {
                        return NetworkApi<BoolResult>.Instance.UploadFile(Config.kUploadFailPdf(), par, filePath);
                    }, 3).Result.result;

                    // A null result is reported as an error, while a non-null result with result
                    // false is only logged; both cases return false.
                    if (uploadResult == null)
                    {
                        Utils.UploadHandleError("loadErrorPdfService", "loadZip", new Exception($"{filePath} Try three times,load pdf error "));
                        return false;
                    }
                    else if (uploadResult.result)
                    {

                        Utils.LoggerDebug($"{filePath}  load success");
                        ///删除文件
                        try
                        {
                            // A failed delete is only logged and the method still returns true,
                            // because the upload itself succeeded.
                            if (File.Exists(filePath))
                            {
                                File.Delete(filePath);
                            }
                        }
                        catch
                        {
                            Utils.LoggerDebug($"{filePath}  delete   error");
                        }
                        return true;
                    }
                    else
                    {
                        Utils.LoggerDebug($"{filePath} load faild");
                    }
                }


                return false;
            });

        }




    }
}
