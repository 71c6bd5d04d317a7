using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.Service;
using Tortabex.ViewModels;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// The rules the settings page and the folder dialog rest on, and the home list request.
    /// </summary>
    [Collection("Server")]
    public class SettingsRulesTests : IDisposable
    {
        private readonly ServerFixture mFixture;
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own root. Dispose
        /// removes it.
        /// </summary>
        private readonly string mRoot = Path.Combine(Path.GetTempPath(), "tortabex-settings-" + Guid.NewGuid().ToString("N"));

        public SettingsRulesTests(ServerFixture fixture)
        {
            mFixture = fixture;
            Directory.CreateDirectory(mRoot);
        }

        public void Dispose()
        {
            // The delete is recursive because the tests leave folders and files under the root.
            Directory.Delete(mRoot, true);
        }

        [Fact]
        public void FolderChecksByModeAndKind()
        {
            string existing = Directory.CreateDirectory(Path.Combine(mRoot, "in")).FullName;
            string missing = Path.Combine(mRoot, "missing");

            // An empty string means the folder passes; any other string is the message to show.
            Assert.Equal("", Utils.CheckInputDir(existing));
            Assert.NotEqual("", Utils.CheckInputDir(""));
            Assert.NotEqual("", Utils.CheckInputDir(missing));
            Assert.True(Utils.CheckInputOutputQRIndexAllRight(existing, existing, 1));
            Assert.False(Utils.CheckInputOutputQRIndexAllRight(existing, missing, 0));

            // The NSIPS folder is optional; the others are not.
            Assert.Equal("", Utils.CheckNsipsPath(""));
            Assert.NotEqual("", Utils.CheckNsipsPath(missing));
            Assert.NotEqual("", Utils.CheckPreZipDir(""));
            Assert.Equal("", Utils.CheckPreZipDir(existing));

            // Index mode writes into the output folder, so an unwritable one (here /proc, even for
            // root) passes only in QR mode.
            Assert.Equal("", Utils.CheckOutPathQrIndexModeError("/proc", 0));
            Assert.NotEqual("", Utils.CheckOutputQRIndexModeBackErrorStr("/proc", 1));
        }

        [Fact]
        public void PreZipArchivesMoveToTheNewFolder()
        {
            string oldDir = Path.Combine(mRoot, "old");
            string newDir = Path.Combine(mRoot, "new");
            // Archives sit under year/month/day folders, and the same relative path exists on both
            // sides.
            Directory.CreateDirectory(Path.Combine(oldDir, "2026", "12", "13"));
            File.WriteAllText(Path.Combine(oldDir, "2026", "12", "13", "p1.zip"), "one");
            Directory.CreateDirectory(Path.Combine(newDir, "2026", "12", "13"));
            File.WriteAllText(Path.Combine(newDir, "2026", "12", "13", "p2.zip"), "two");

            Utils.MovePreZipToNewPath(oldDir, newDir);

            // The move merges into the day folder: an archive already there is kept alongside the
            // moved one.
            Assert.Equal("one", File.ReadAllText(Path.Combine(newDir, "2026", "12", "13", "p1.zip")));
            Assert.Equal("two", File.ReadAllText(Path.Combine(newDir, "2026", "12", "13", "p2.zip")));
            Assert.Empty(Directory.GetFiles(oldDir, "*.zip", SearchOption.AllDirectories));
        }

        [Fact]
        public void HomeListFiltersReadAndUnread()
        {
            var apply = new Dictionary<string, object>
            {
                { "shootType", 1 }, { "originFileName", "scan.jpg" }, { "pageCount", 1 }, { "qrIndexMode", 1 },
                { "qrContent", "JAHIS10\r\n1,1,1234567,13,テスト病院\r\n11,,山田太郎\r\n" }, { "timestamp", 0 }, { "serverTimeMs", 0 },
            };
            // The apply creates one record, so the lists can be checked against a known id.
            string id = NetworkApi<ApplyModel>.Instance.RequestData(Config.kAsyncApplyURL(), apply).Result.result.applyResult.qrResult.id;

            List<string> Ids(StatusType status) => NetworkApi<PrescriptionListResult>.Instance
                .RequestData(Config.kAsyncListURL(), new Dictionary<string, object> { { "status", status }, { "sortTime", 0 } })
                .Result.result.list.Select(item => item.id).ToList();

            Assert.Contains(id, Ids(StatusType.NotRead));
            Assert.DoesNotContain(id, Ids(StatusType.HasRead));
            // A QR scan of the record moves it from the unread list to the read list.
            NetworkApi<List<NoneResult>>.Instance.RequestData(Config.kAsyncQRScanURL(), new Dictionary<string, object> { { "id", id } }).Wait();
            Assert.Contains(id, Ids(StatusType.HasRead));
            Assert.DoesNotContain(id, Ids(StatusType.NotRead));
        }
    }
}
