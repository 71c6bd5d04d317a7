using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.Service;
using Tortabex.ViewModels;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// Results delivered by the fast poll, the index-mode text files and the page archives.
    /// </summary>
    [Collection("Server")]
    public class ResultDeliveryTests : IDisposable
    {
        /// <summary>
        /// Output files are compared as Shift_JIS bytes, the encoding the program writes them in.
        /// </summary>
        private static readonly Encoding kSjis = Encoding.GetEncoding("shift_jis");
        private const string kJahis = "JAHIS7\r\n1,1,1310000001,13,テスト病院\r\n11,P001,山田太郎,ヤマダタロウ\r\n201,1,ロキソニン錠６０ｍｇ,3,錠";
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, deleted in
        /// Dispose.
        /// </summary>
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "tortabex-delivery-" + Guid.NewGuid().ToString("N"));

        private readonly ServerFixture mFixture;

        public ResultDeliveryTests(ServerFixture fixture)
        {
            mFixture = fixture;
            Directory.CreateDirectory(mDir);
            // Archives are sent into the temporary folder so they go when it is deleted.
            GlobalValues.PreZipDirPath = Path.Combine(mDir, "prezip");
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
        }

        /// <summary>
        /// A one-page prescription registered as OCRRegService does it (apply with the QR text,
        /// upload, page image kept in DestPdf); returns its task id.
        /// </summary>
        private static string Register()
        {
            // The third byte follows the tick count, so pages registered at different ticks have
            // different bytes.
            byte[] jpeg = { 0xFF, 0xD8, (byte)Environment.TickCount, 0xFF, 0xD9 };
            var apply = new Dictionary<string, object> { { "shootType", 5 }, { "originFileName", "scan.jpg" }, { "pageCount", 1 }, { "qrContent", kJahis }, { "qrIndexMode", 1 }, { "timestamp", 0 }, { "serverTimeMs", 0 } };
            string id = NetworkApi<ApplyModel>.Instance.RequestData(Config.kAsyncApplyURL(), apply).Result.result.applyResult.fileId;
            var upload = new Dictionary<string, object> { { "id", id }, { "originFileName", "scan" }, { "retryTimes", 0 }, { "fileStatus", 1 } };
            NetworkApi<UploadFileModel>.Instance.UploadImage(Config.kUploadFileURL(), upload, jpeg).Wait();
            // An existing <id>.jpeg in DestPdf is kept, so a leftover from an earlier run is
            // removed before this page is saved.
            File.Delete(Path.Combine(Utils.GetDestDir(), id + ".jpeg"));
            OCRRegService.Instance.SaveImgBytesToDestPath(jpeg, id);
            // Only ids in this list are polled.
            TaskIdUtils.AddTaskId(id);
            return id;
        }

        private static bool Polled(string id)
        {
            // At most 50 × 200 ms = 10 s for the poll to drop the id.
            for (int i = 0; i < 50 && TaskIdUtils.GetTaskIds().Contains(id); i++)
            {
                Thread.Sleep(200);
            }
            return !TaskIdUtils.GetTaskIds().Contains(id);
        }

        [Fact]
        public void FastPollFinishesRepliedResultsAndListedOnesAreDeliveredByMode()
        {
            string output = Path.Combine(mDir, "out");
            Directory.CreateDirectory(output);
            GlobalValues.OutputDirPath = output;
            GlobalValues.JahisOutput = 1;
            // With -1 no Data or index file is expected, as the index-mode test shows for
            // JahisIndex.
            GlobalValues.JahisData = -1;
            GlobalValues.JahisIndex = -1;
            GlobalValues.QRIndexMode = 1;
            var cards = new List<FloatQRViewModel>();
            OCRRegService.AddFloatQRDelegate onCards = list => cards.AddRange(list);
            OCRRegService.Instance.FloatQRDelegate += onCards;
            bool failed = false;
            // |= keeps the flag set once a failed text save has been logged, whatever is logged
            // after it.
            OCRRegService.AddToLogDelegate onLog = (file, time, message, patient) => failed |= message == I18nStrings.MainLogSaveTxtFalse;
            OCRRegService.Instance.LogDelegate += onLog;
            // The timer starts only after both handlers are attached, so no card or log line is
            // missed.
            OCRRegService.Instance.StartQRListTimer();
            try
            {
                // A result the apply reply carried is not listed again: the poll acknowledges its
                // id as finished and archives its pages, and writes no second text file.
                string replied = Register();
                Assert.True(Polled(replied));
                var rx = mFixture.Server.Prescriptions.Single(p => p.Id == replied);
                Assert.False(File.Exists(Path.Combine(output, rx.TxtName)));
                Assert.Contains(Directory.GetFiles(GlobalValues.PreZipDirPath, "*.zip", SearchOption.AllDirectories), f => f.EndsWith(Path.DirectorySeparatorChar + rx.Id + ".zip"));

                // With QR recognition off the reply carries no result: the poll lists it, writes
                // it as text and acknowledges it; one that can't be written is not acknowledged.
                SetQRReg(0);
                string listed = Register();
                Assert.True(Polled(listed));
                rx = mFixture.Server.Prescriptions.Single(p => p.Id == listed);
                Assert.True(rx.Delivered);
                Assert.Equal(kSjis.GetBytes(kJahis + Environment.NewLine), File.ReadAllBytes(Path.Combine(output, rx.TxtName)));
                // The folder does not exist, so writing the next result's text fails.
                GlobalValues.OutputDirPath = Path.Combine(mDir, "missing");
                string unwritten = Register();
                // Waits up to 10 s for the failed save to be logged.
                for (int i = 0; i < 50 && !failed; i++)
                {
                    Thread.Sleep(200);
                }
                Assert.True(failed);
                Assert.Contains(unwritten, TaskIdUtils.GetTaskIds());
                Assert.False(mFixture.Server.Prescriptions.Single(p => p.Id == unwritten).Delivered);
                // Removed by hand: an unacknowledged id would otherwise stay in the polled list
                // for later tests.
                TaskIdUtils.Delete(new List<string> { unwritten });

                // QR mode: the result becomes a card whose symbol carries the Shift_JIS of the
                // content, as read by the program.
                GlobalValues.QRIndexMode = 0;
                string shown = Register();
                Assert.True(Polled(shown));
                FloatQRViewModel card = cards.Single(c => c.id == shown);
                Type reader = typeof(OCRRegService).Assembly.GetType("Tortabex.Service.QRDeteRegService");
                // InitDll has to run before HandleImg can read a symbol.
                reader.GetMethod("InitDll").Invoke(null, null);
                using (var symbol = new Bitmap(Image.FromStream(new MemoryStream(card.CreateQRPng()))))
                {
                    Assert.Equal(kJahis, reader.GetMethod("HandleImg").Invoke(null, new object[] { symbol, true, null, 0 }));
                }
            }
            finally
            {
                OCRRegService.Instance.StopQRListTimer();
                OCRRegService.Instance.FloatQRDelegate -= onCards;
                OCRRegService.Instance.LogDelegate -= onLog;
                // QR recognition is switched back on, on the server and locally, for the other
                // tests sharing the server.
                SetQRReg(1);
            }
        }

        /// <summary>
        /// Saves switch_qr_recognition as the settings page does, and sets QRReg as login reads it.
        /// </summary>
        private static void SetQRReg(int value)
        {
            // The server keeps the switch; QRReg is set too because login, which would read it, is
            // not run again.
            NetworkApi<List<NoneResult>>.Instance.RequestData(Config.kUpdateMerchantInfo(), new Dictionary<string, object> { { "switch_qr_recognition", value } }).Wait();
            GlobalValues.QRReg = value;
        }

        [Fact]
        public void IndexModeWritesEachDestinationByItsTypeAndLogsAFailedWrite()
        {
            string output = Path.Combine(mDir, "out");
            Directory.CreateDirectory(Path.Combine(output, "Data"));
            Directory.CreateDirectory(Path.Combine(output, "index"));
            GlobalValues.OutputDirPath = output;
            GlobalValues.JahisOutput = 1;
            GlobalValues.JahisData = 0;
            GlobalValues.JahisIndex = -1;
            UploadTests.ProgramLog();

            // Type "1" writes the text to the output folder and, with JahisData 0, an empty file
            // under Data.
            Assert.True(RegService.SaveToTxt(kJahis, "rx.txt", "1"));
            Assert.Equal(kSjis.GetBytes(kJahis + Environment.NewLine), File.ReadAllBytes(Path.Combine(output, "rx.txt")));
            Assert.Empty(File.ReadAllBytes(Path.Combine(output, "Data", "rx.txt")));
            Assert.False(File.Exists(Path.Combine(output, "index", "rx.txt")));

            // An unknown type fails the save; a missing output folder fails it and is logged.
            GlobalValues.JahisIndex = 2;
            Assert.False(RegService.SaveToTxt(kJahis, "rx2.txt", "2"));
            string missing = Path.Combine(mDir, "missing-output");
            GlobalValues.OutputDirPath = missing;
            Assert.False(RegService.SaveToTxt(kJahis, "rx.txt", "1"));
            Assert.Contains(UploadTests.ProgramLog(), l => l.Contains("RegService.SaveToDirWithNameTxt") && l.Contains(missing));
        }

        [Fact]
        public void MergeArchivesPagesEncryptedOnceAndUnzipReturnsThem()
        {
            string destDir = Utils.GetDestDir();
            string[] taskIds = { "zip-" + Guid.NewGuid().ToString("N"), "zip-" + Guid.NewGuid().ToString("N"), "zip-" + Guid.NewGuid().ToString("N") };
            byte[][] pages = { new byte[] { 0xFF, 0xD8, 1, 0xFF, 0xD9 }, new byte[] { 0xFF, 0xD8, 2, 2, 0xFF, 0xD9 } };
            File.WriteAllBytes(Path.Combine(destDir, taskIds[0] + ".jpeg"), pages[0]);
            File.WriteAllBytes(Path.Combine(destDir, taskIds[1] + ".jpeg"), pages[1]);
            var merge = new MergeModel { prescriptionId = "P" + Guid.NewGuid().ToString("N"), prescriptionCreatedAt = "1700000000000", taskIds = taskIds.ToList() };

            SecretService.ZipImgFile(new List<MergeModel> { merge });

            // The archive sits in year/month/day folders taken from prescriptionCreatedAt, in
            // milliseconds.
            string zipPath = Path.Combine(GlobalValues.PreZipDirPath, "2023", "11", "14", merge.prescriptionId + ".zip");
            using (var zip = new ZipFile(zipPath))
            {
                // Every entry is encrypted with a 256-bit AES key.
                Assert.All(zip.Cast<ZipEntry>(), e => Assert.Equal(256, e.AESKeySize));
                // The third task id has no page file, so only two entries are written, in taskIds
                // order.
                Assert.Equal(new[] { taskIds[0] + ".jpeg", taskIds[1] + ".jpeg" }, zip.Cast<ZipEntry>().Select(e => e.Name));
            }
            // Archived pages are deleted from DestPdf.
            Assert.False(File.Exists(Path.Combine(destDir, taskIds[0] + ".jpeg")));
            // Pages come back as JPEG data URIs in archive order.
            Assert.Equal(pages.Select(p => "data:image/jpeg;base64," + Convert.ToBase64String(p)),
                SecretService.UnzipAndBase64(merge.prescriptionId, merge.prescriptionCreatedAt));

            // A second merge for the same prescription leaves the archive and the new page alone.
            string late = Path.Combine(destDir, taskIds[2] + ".jpeg");
            // A page for the third task id appears after the archive already exists.
            File.WriteAllBytes(late, pages[0]);
            try
            {
                SecretService.ZipImgFile(new List<MergeModel> { merge });
                Assert.True(File.Exists(late));
                Assert.Equal(2, SecretService.UnzipAndBase64(merge.prescriptionId, merge.prescriptionCreatedAt).Count);
            }
            finally
            {
                File.Delete(late);
            }
        }
    }
}
