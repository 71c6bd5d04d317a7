using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Tortabex.Common;
using Tortabex.Service;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// Index-mode text files and the page archives. The deliveries that lead to them (fast poll,
    /// passive poll, HandleQRListResponse) carry FloatQRViewModel, which Mono cannot load.
    /// </summary>
    [Collection("Server")]
    public class ResultDeliveryTests : IDisposable
    {
        private static readonly Encoding kSjis = Encoding.GetEncoding("shift_jis");
        private const string kJahis = "JAHIS7\r\n1,1,1310000001,13,テスト病院\r\n11,P001,山田太郎,ヤマダタロウ\r\n201,1,ロキソニン錠６０ｍｇ,3,錠";
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "tortabex-delivery-" + Guid.NewGuid().ToString("N"));

        public ResultDeliveryTests()
        {
            Directory.CreateDirectory(mDir);
            GlobalValues.PreZipDirPath = Path.Combine(mDir, "prezip");
        }

        public void Dispose()
        {
            Directory.Delete(mDir, true);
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

            string zipPath = Path.Combine(GlobalValues.PreZipDirPath, "2023", "11", "14", merge.prescriptionId + ".zip");
            using (var zip = new ZipFile(zipPath))
            {
                Assert.All(zip.Cast<ZipEntry>(), e => Assert.True(e.IsCrypted));
                Assert.Equal(new[] { taskIds[0] + ".jpeg", taskIds[1] + ".jpeg" }, zip.Cast<ZipEntry>().Select(e => e.Name));
            }
            Assert.False(File.Exists(Path.Combine(destDir, taskIds[0] + ".jpeg")));
            Assert.Equal(pages.Select(p => "data:image/jpeg;base64," + Convert.ToBase64String(p)),
                SecretService.UnzipAndBase64(merge.prescriptionId, merge.prescriptionCreatedAt));

            // A second merge for the same prescription leaves the archive and the new page alone.
            string late = Path.Combine(destDir, taskIds[2] + ".jpeg");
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
