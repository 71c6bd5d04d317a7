using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using PdfSharp.Drawing;
using QRCoder;
using Tortabex.Common;
using Tortabex.Service;
using TortabexServer;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// Scans dropped into the watched input folder, registered end to end: the watcher, the file
    /// and upload queues, the native QR stand-in and the server stand-in.
    /// </summary>
    [Collection("Server")]
    public class ScanRegistrationTests
    {
        private static readonly Encoding Sjis = Encoding.GetEncoding("shift_jis");
        private static readonly OCRRegService Ocr = OCRRegService.Instance;

        private readonly StubServer mServer;
        private readonly string mInput = NewDir();
        private readonly string mOutput = NewDir();

        public ScanRegistrationTests(ServerFixture fixture)
        {
            mServer = fixture.Server;
            // DestPdf is shared by every run on the machine and an existing <id>.jpeg is kept, so
            // the stand-in's ids are made unique to this run.
            FieldInfo nextId = typeof(StubServer).GetField("mNextId", BindingFlags.NonPublic | BindingFlags.Instance);
            if ((long)nextId.GetValue(mServer) < 1000000)
            {
                nextId.SetValue(mServer, DateTimeOffset.Now.ToUnixTimeMilliseconds());
            }
            // InitServiceAction opens WPF windows; the native QR set-up it starts is called here.
            typeof(OCRRegService).Assembly.GetType("Tortabex.Service.QRDeteRegService").GetMethod("InitDll").Invoke(null, null);
            GlobalValues.InputDirPath = mInput;
            GlobalValues.OutputDirPath = mOutput;
            GlobalValues.QRIndexMode = 1;
            GlobalValues.QRReg = 1;
            GlobalValues.ReceiveSelf = 1;
            GlobalValues.PdfMode = 0;
            GlobalValues.PdfDelete = 0;
            GlobalValues.DelayDelete = 0;
            GlobalValues.JahisOutput = 1;
            GlobalValues.JahisData = -1;
            GlobalValues.JahisIndex = -1;
            Ocr.StopWatch();
            Assert.True(Ocr.FileListenerServer(mInput));
        }

        [Fact]
        public void OneImageIsAppliedUploadedKeptAndWrittenAsText()
        {
            string text = Jahis("山田太郎", "ロキソニン錠６０ｍｇ");
            string scan = Drop("scan.PNG", path => { using (Bitmap page = Page(text)) page.Save(path, ImageFormat.Png); });

            string id = WaitFor(() => mServer.Files.FirstOrDefault(f => f.OriginFileName == "scan.PNG")).FileId;
            WaitFor(() => !TaskIdUtils.IsInDic(id) && !File.Exists(scan));
            byte[] image = mServer.GetPageImage(id);
            Assert.NotEmpty(image);
            Assert.Equal(image, File.ReadAllBytes(Path.Combine(Ocr.GetDestDir(), id + ".jpeg")));
            StoredPrescription rx = mServer.Prescriptions.Single(p => p.Id == id);
            Assert.Equal(text, rx.QrContent);
            Assert.Equal(text + Environment.NewLine, File.ReadAllText(Path.Combine(mOutput, rx.TxtName), Sjis));

            // A page turned by 90° is uploaded upright: portrait, its QR back at the top right.
            // (Turned as a 32bpp copy: libgdiplus crashes turning a 24bpp bitmap.)
            Drop("turned.PNG", path => { using (Bitmap page = Page(text)) using (var turned = new Bitmap(page)) { turned.RotateFlip(RotateFlipType.Rotate90FlipNone); turned.Save(path, ImageFormat.Png); } });
            string turned = WaitFor(() => mServer.Files.FirstOrDefault(f => f.OriginFileName == "turned.PNG")).FileId;
            using (var uploaded = new Bitmap(new MemoryStream(WaitFor(() => mServer.GetPageImage(turned)))))
            {
                Assert.Equal(new Size(1240, 1754), uploaded.Size);
                Assert.True(uploaded.GetPixel(1240 - 80 - 16 - 2, 80 + 16 + 2).GetBrightness() < 0.5f);
            }
        }

        /// <summary>
        /// Pages A(JAHIS) B C(JAHIS) D. PdfMode picks the pages (0 all, 1 the 1st, 3rd…, 2 the
        /// 2nd, 4th…); a JAHIS page opens a prescription and the pages after it without JAHIS
        /// join it, their QR texts joined.
        /// </summary>
        [Theory]
        [InlineData(0, "ABCD", "AB CD")]
        [InlineData(1, "AC", "A C")]
        [InlineData(2, "BD", "")]
        public void PdfPagesAreFilteredGroupedAndUploaded(int pdfMode, string selected, string groups)
        {
            var texts = new[]
            {
                Jahis("山田太郎", "ロキソニン錠６０ｍｇ"), "201,2,ムコスタ錠１００ｍｇ,3,1,錠\r\n",
                Jahis("佐藤花子", "カロナール錠２００"), "201,2,ガスター錠１０ｍｇ,2,1,錠\r\n",
            };
            GlobalValues.PdfMode = pdfMode;
            string name = "rx-" + pdfMode;
            Drop(name + ".pdf", path => WritePdf(path, texts));

            StoredFile file = WaitFor(() => mServer.Files.FirstOrDefault(f => f.OriginFileName == name + ".pdf"));
            Assert.Equal(selected.Length, file.PageCount);
            Func<char, string> task = page => file.TaskIds[selected.IndexOf(page)];
            string[] expected = groups.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            WaitFor(() => file.TaskIds.All(id => mServer.GetPageImage(id) != null) && !TaskIdUtils.IsInDic(file.FileId)
                && mServer.Prescriptions.Count(p => file.TaskIds.Contains(p.Id)) == expected.Length
                && expected.All(g => File.Exists(Path.Combine(mOutput, mServer.Prescriptions.Single(p => p.Id == task(g[0])).TxtName))));
            foreach (string id in file.TaskIds)
            {
                Assert.NotEmpty(mServer.GetPageImage(id));
                Assert.Equal(mServer.GetPageImage(id), File.ReadAllBytes(Path.Combine(Ocr.GetDestDir(), id + ".jpeg")));
            }
            foreach (string group in expected)
            {
                StoredPrescription rx = mServer.Prescriptions.Single(p => p.Id == task(group[0]));
                string merged = string.Concat(group.Select(page => texts[page - 'A']));
                Assert.Equal(merged, rx.QrContent);
                Assert.Equal(group.Select(task), rx.TaskIds);
                Assert.Equal(merged + Environment.NewLine, File.ReadAllText(Path.Combine(mOutput, rx.TxtName), Sjis));
            }
            Assert.False(Directory.Exists(Path.Combine(Utils.GetTortabexInProgramDataPath(), "SplitPdf", name)));
        }

        /// <summary>
        /// A readable scan with an unsupported extension is left alone; a PDF that cannot be
        /// opened is not applied but copied to QuesPdf as type 3.
        /// </summary>
        [Fact]
        public void UnsupportedAndUnreadableFilesAreNotRegistered()
        {
            string bmp = Drop("scan.bmp", path => { using (Bitmap page = Page(Jahis("山田太郎", "ロキソニン錠６０ｍｇ"))) page.Save(path, ImageFormat.Bmp); });
            string name = "broken-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            byte[] junk = Encoding.ASCII.GetBytes("%PDF-1.4\nnot a document\n");
            Drop(name + ".pdf", path => File.WriteAllBytes(path, junk));

            string ques = Path.Combine(Utils.GetTortabexInProgramDataPath(), "QuesPdf");
            string copy = WaitFor(() => Directory.Exists(ques) ? Directory.GetFiles(ques, name + "_*").SingleOrDefault() : null, 30);
            Assert.Matches(name + @"_\d{14}_3\.pdf$", copy);
            Assert.Equal(junk, File.ReadAllBytes(copy));
            File.Delete(copy);
            Assert.True(File.Exists(bmp));
            Assert.DoesNotContain(mServer.Files, f => f.OriginFileName == "scan.bmp" || f.OriginFileName == name + ".pdf");

            // While the output folder is missing a scan is not applied, and it is kept though
            // handled scans are deleted.
            UploadTests.ProgramLog();
            GlobalValues.OutputDirPath = Path.Combine(mOutput, "missing");
            string kept = Drop("kept.png", path => { using (Bitmap page = Page(Jahis("山田太郎", "ロキソニン錠６０ｍｇ"))) page.Save(path, ImageFormat.Png); });
            WaitFor(() => UploadTests.ProgramLog().Any(l => l.Contains("SplitApplyAndUpload finish, path is " + kept)));
            Assert.True(File.Exists(kept));
            Assert.DoesNotContain(mServer.Files, f => f.OriginFileName == "kept.png");
        }

        /// <summary>
        /// DestPdf keeps page images 7 days; with delayed deletion on, scans stay 1 day in the
        /// input folder. Younger files and files of other types stay.
        /// </summary>
        [Fact]
        public void CleanupsRemoveOnlyFilesPastTheirAge()
        {
            Ocr.StopWatch();
            string tag = Guid.NewGuid().ToString("N");
            string oldImage = Aged(Path.Combine(Ocr.GetDestDir(), tag + "-old.jpeg"), 8);
            string newImage = Aged(Path.Combine(Ocr.GetDestDir(), tag + "-new.jpeg"), 6);
            Ocr.RemoveLongTimePdf();
            Assert.False(File.Exists(oldImage));
            Assert.True(File.Exists(newImage));
            File.Delete(newImage);

            string oldScan = Aged(Path.Combine(mInput, "old.pdf"), 2);
            string newScan = Aged(Path.Combine(mInput, "new.png"), 0.5);
            string oldOther = Aged(Path.Combine(mInput, "old.txt"), 2);
            GlobalValues.PdfDelete = 1;
            Ocr.RemoveFileInInputDir();
            Assert.True(File.Exists(oldScan));
            GlobalValues.DelayDelete = 1;
            Ocr.RemoveFileInInputDir();
            Assert.False(File.Exists(oldScan));
            Assert.True(File.Exists(newScan));
            Assert.True(File.Exists(oldOther));
        }

        #region helpers

        private static string NewDir()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tortabex-scan-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        private static string Jahis(string patient, string medicine)
        {
            return "JAHIS10\r\n1,1,1234567,13,テスト病院\r\n5,,内科\r\n11,," + patient + ",ヤマダタロウ\r\n51,20240401\r\n201,1," + medicine + ",3,1,錠\r\n";
        }

        private static Bitmap Qr(string text)
        {
            QRCodeData data = new QRCodeGenerator().CreateQrCode(Sjis.GetBytes(text), QRCodeGenerator.ECCLevel.M);
            return new QRCode(data).GetGraphic(4);
        }

        /// <summary>
        /// A white A4 page at 150 dpi with the QR near its top right corner.
        /// </summary>
        private static Bitmap Page(string qrText)
        {
            Bitmap page = new Bitmap(1240, 1754, PixelFormat.Format24bppRgb);
            page.SetResolution(150, 150);
            using (Graphics g = Graphics.FromImage(page))
            using (Bitmap qr = Qr(qrText))
            {
                g.Clear(Color.White);
                g.DrawImage(qr, 1240 - 80 - qr.Width, 80, qr.Width, qr.Height);
            }
            return page;
        }

        private static void WritePdf(string path, string[] qrTexts)
        {
            using (var document = new PdfSharp.Pdf.PdfDocument())
            {
                foreach (string text in qrTexts)
                {
                    using (XGraphics gfx = XGraphics.FromPdfPage(document.AddPage()))
                    using (var png = new MemoryStream())
                    {
                        using (Bitmap qr = Qr(text))
                        {
                            qr.Save(png, ImageFormat.Png);
                        }
                        png.Position = 0;
                        gfx.DrawImage(XImage.FromStream(png), 400, 40, 150, 150);
                    }
                }
                document.Save(path);
            }
        }

        private static string Aged(string path, double days)
        {
            File.WriteAllText(path, "x");
            File.SetCreationTime(path, DateTime.Now.AddDays(-days));
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-days));
            return path;
        }

        /// <summary>
        /// Writes the file elsewhere, then copies it into the watched folder as a scanner would.
        /// </summary>
        private string Drop(string name, Action<string> write)
        {
            // Written under a name the watcher ignores, then renamed, as a scanner finishing a file.
            string temp = Path.Combine(mInput, name + ".part");
            write(temp);
            string path = Path.Combine(mInput, name);
            File.Move(temp, path);
            return path;
        }

        private static T WaitFor<T>(Func<T> get, int seconds = 60)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            T value;
            while ((value = get()) == null || value.Equals(false))
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(200);
            }
            return value;
        }

        #endregion
    }
}
