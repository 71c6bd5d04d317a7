using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using NLog.Config;
using NLog.Layouts;
using NLog.Targets;
using Tortabex.Common;
using Tortabex.Persistence;
using Tortabex.Service;
using Tortabex.ViewModels;
using TortabexServer;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// What the client sends on its own: NSIPS texts, quarantined PDFs and the day's logs.
    /// </summary>
    [Collection("Server")]
    public class UploadTests : IDisposable
    {
        private readonly ServerFixture mFixture;
        private readonly string mDir = Path.Combine(Path.GetTempPath(), "tortabex-upload-" + Guid.NewGuid().ToString("N"));

        public UploadTests(ServerFixture fixture)
        {
            mFixture = fixture;
            Directory.CreateDirectory(mDir);
        }

        public void Dispose()
        {
            NsipsService.Stop();
            Directory.Delete(mDir, true);
        }

        private static void WaitUntil(Func<bool> condition, int seconds = 20)
        {
            for (int i = 0; i < seconds * 5 && !condition(); i++)
            {
                Thread.Sleep(200);
            }
            Assert.True(condition());
        }

        private static ConcurrentQueue<string> sLog;

        /// <summary>
        /// The program's log lines in this process from the first call on, safe to read while the
        /// program logs. The log file is shared with other runs on the machine, whose writes can
        /// overwrite its lines.
        /// </summary>
        internal static List<string> ProgramLog()
        {
            if (sLog == null)
            {
                sLog = new ConcurrentQueue<string>();
                Layout layout = "${message} ${exception:format=message}";
                LoggingConfiguration config = LogManager.Configuration;
                config.AddRuleForAllLevels(new MethodCallTarget("test", (e, p) => sLog.Enqueue(layout.Render(e))));
                LogManager.Configuration = config;
            }
            return sLog.ToList();
        }

        [Fact]
        public void NsipsPairsAreSentOnceAndDeletedOnSuccessAndErrorsQueued()
        {
            Encoding sjis = Encoding.GetEncoding("shift_jis");
            string data = Path.Combine(mDir, "DATA");
            string index = Path.Combine(mDir, "Index");
            Directory.CreateDirectory(data);
            Directory.CreateDirectory(index);
            string good = "1,N" + Guid.NewGuid().ToString("N") + ",山田太郎\r\n2,ロキソニン錠６０ｍｇ,3\r\n";
            string bad = "2,ムコスタ錠100mg," + Guid.NewGuid().ToString("N") + "\r\n";
            PersistenceUtils.SetLastTime(0);
            Assert.True(NsipsService.Start(mDir));
            // The data file is written before its index file, which is what marks a pair as new.
            File.WriteAllBytes(Path.Combine(data, "good.txt"), sjis.GetBytes(good));
            File.WriteAllBytes(Path.Combine(data, "bad.txt"), sjis.GetBytes(bad));
            File.WriteAllText(Path.Combine(index, "good.txt"), "");
            File.WriteAllText(Path.Combine(index, "bad.txt"), "");

            Func<List<StoredNsips>> mine = () => mFixture.Server.NsipsTexts.Where(n => n.Content == good || n.Content == bad).ToList();
            WaitUntil(() => mine().Count == 2 && !File.Exists(Path.Combine(index, "good.txt")));
            Assert.False(File.Exists(Path.Combine(data, "good.txt")));
            StoredNsips failed = mine().Single(n => n.HasError);
            Assert.Equal(bad, failed.Content);
            // The error goes to the list the error window is fed from; showing it needs WPF.
            var queued = (IList)typeof(NsipsService).GetField("ErrorNsipsEndFlagList", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Contains(queued.OfType<NsipsErrorViewModel>(), e => e.NsipsId == failed.Id);

            Thread.Sleep(6000);
            Assert.Equal(2, mine().Count);

            // A data file its writer still holds when the pair is picked up is sent once released.
            string locked = good.Replace("山田太郎", "鈴木一郎");
            ProgramLog();
            using (var writer = new FileStream(Path.Combine(data, "locked.txt"), FileMode.Create, FileAccess.Write, FileShare.None))
            {
                writer.Write(sjis.GetBytes(locked), 0, sjis.GetByteCount(locked));
                File.WriteAllText(Path.Combine(index, "locked.txt"), "");
                WaitUntil(() => ProgramLog().Any(l => l.Contains("This file is using") && l.Contains("locked.txt")));
            }
            WaitUntil(() => !File.Exists(Path.Combine(data, "locked.txt")));
            Assert.Single(mFixture.Server.NsipsTexts, n => n.Content == locked);

            // One level deeper (<root>\<child>\data + index), data files decide what is new.
            string nested = Path.Combine(mDir, "nested", "pc1");
            Directory.CreateDirectory(Path.Combine(nested, "data"));
            Directory.CreateDirectory(Path.Combine(nested, "index"));
            File.WriteAllText(Path.Combine(nested, "index", "n.txt"), "");
            string third = good.Replace("山田太郎", "佐藤花子");
            File.WriteAllBytes(Path.Combine(mDir, "n.tmp"), sjis.GetBytes(third));
            Assert.True(NsipsService.Start(Path.Combine(mDir, "nested")));
            File.Move(Path.Combine(mDir, "n.tmp"), Path.Combine(nested, "data", "n.txt"));
            WaitUntil(() => !File.Exists(Path.Combine(nested, "index", "n.txt")));
            Assert.Contains(mFixture.Server.NsipsTexts, n => n.Content == third && !n.HasError);
            Assert.False(File.Exists(Path.Combine(nested, "data", "n.txt")));
        }

        /// <summary>
        /// UploadErrorPdf waits 2-58 random minutes before this step, so the step is called
        /// directly, on a folder of its own (QuesPdf is shared with other runs).
        /// </summary>
        [Fact]
        public void QuarantinedPdfsAreSentWholeOrInPartsThenRemoved()
        {
            var random = new Random(6);
            byte[] large = new byte[6 * 1024 * 1024];
            byte[] small = new byte[300000];
            random.NextBytes(large);
            random.NextBytes(small);
            string name = Guid.NewGuid().ToString("N");
            File.WriteAllBytes(Path.Combine(mDir, name + "-large.pdf"), large);
            File.WriteAllBytes(Path.Combine(mDir, name + "-small.PDF"), small);
            File.WriteAllText(Path.Combine(mDir, name + ".txt"), "not a pdf");

            ProgramLog();
            MethodInfo step = typeof(UploadErrorPdfService).GetMethod("UploadPdfFolderAsync", BindingFlags.NonPublic | BindingFlags.Static);
            ((Task)step.Invoke(null, new object[] { mDir })).Wait();

            Dictionary<string, byte[]> received = mFixture.Server.FailedPdfs;
            Assert.Equal(large, received[name + "-large.pdf"]);
            Assert.Equal(small, received[name + "-small.PDF"]);
            Assert.DoesNotContain(received.Keys, k => k.StartsWith(name + ".txt"));
            Assert.Equal(new[] { name + ".txt" }, Directory.GetFiles(mDir).Select(Path.GetFileName));
            // 6 MiB in 512,000-byte parts is 13 parts; under 5 MiB goes whole.
            List<string> log = ProgramLog();
            Assert.Contains(log, l => l.Contains($"{name}-large.pdf.temp_13  load success"));
            Assert.DoesNotContain(log, l => l.Contains($"{name}-large.pdf.temp_14"));
            Assert.Contains(log, l => l.Contains($"{name}-small.PDF  load success"));
        }

        [Fact]
        public void LogUploadSendsTheZipOfEachDayThatHasALog()
        {
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            Utils.LoggerDebug("before the log upload");
            // Its start identifies the file (other runs on the machine append to it).
            byte[] head = new byte[40];
            using (var log = new FileStream(Path.Combine(Utils.GetLogDirPath(), today + ".log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                Assert.Equal(head.Length, log.Read(head, 0, head.Length));
            }
            int before = mFixture.Server.LogUploads.Count;
            mFixture.Server.LogDates = new List<string> { "1999-01-01", today };

            Utils.UploadLogFiles(mFixture.Server.LogDates.ToList());

            StoredLog upload = mFixture.Server.LogUploads.Skip(before).Single();
            Assert.Equal(today, upload.Fields["date"]);
            // Only the date whose log arrived is no longer asked for.
            Assert.Equal(new[] { "1999-01-01" }, mFixture.Server.LogDates);
            mFixture.Server.LogDates.Clear();
            using (var zip = new ZipFile(new MemoryStream(upload.Data)))
            {
                byte[] zipped = new byte[head.Length];
                Assert.Equal(head.Length, zip.GetInputStream(zip.GetEntry(today + ".log")).Read(zipped, 0, zipped.Length));
                Assert.Equal(head, zipped);
            }
        }
    }
}
