using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.Persistence;
using Tortabex.Service;
using Tortabex.ViewModels;
using Xunit;

namespace Tortabex.Tests
{
    /// <summary>
    /// The session rules every API call rests on: token refresh, return to login, stale list
    /// replies, retries; and the migration of the old config.dat.
    /// </summary>
    [Collection("Server")]
    public class SessionRulesTests
    {
        private readonly ServerFixture mFixture;

        public SessionRulesTests(ServerFixture fixture)
        {
            mFixture = fixture;
        }

        [Fact]
        public void ExpiredTokenIsRefreshedAndTheCallRepeated()
        {
            // The token expires 500 ms after issue, which is inside the 800 ms sleep below.
            mFixture.Server.TokenLifetime = TimeSpan.FromMilliseconds(500);
            try
            {
                mFixture.Login();
                string oldToken = GlobalValues.TokenStr;
                // 800 ms is past the 500 ms lifetime, so the next call goes out with an expired
                // token.
                Thread.Sleep(800);
                WebResponse<MerchantResult> response = NetworkApi<MerchantResult>.Instance.RequestData(Config.kMerchantInfo()).Result;
                Assert.Equal(200, response.code);
                Assert.Equal("P001", response.result.pharmacy_id);
                Assert.NotEqual(oldToken, GlobalValues.TokenStr);

                // A call still carrying the refreshed token, as one made at the same time, is
                // refreshed again and repeated instead of ending the session.
                mFixture.Server.TokenLifetime = TimeSpan.FromHours(2);
                // The lifetime is raised first, so the token the refresh returns stays valid for
                // the rest of the test.
                GlobalValues.TokenStr = oldToken;
                Assert.Equal(200, NetworkApi<MerchantResult>.Instance.RequestData(Config.kMerchantInfo()).Result.code);
                Assert.NotEqual(oldToken, GlobalValues.TokenStr);
            }
            finally
            {
                // Tests in the collection share the static token. Restoring the lifetime and
                // logging in again keeps later tests from starting with a dead token.
                mFixture.Server.TokenLifetime = TimeSpan.FromHours(2);
                mFixture.Login();
            }
        }

        [Fact]
        public void UnauthorizedReplyGoesBackToLoginOnce()
        {
            PersistenceUtils.Init();
            GlobalValues.TokenStr = "Bearer unknown";
            PersistenceUtils.SetLoginCredential(GlobalValues.TokenStr);
            string input = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tortabex-logout-" + Guid.NewGuid().ToString("N"))).FullName;
            // A folder watch is started so the test can check that the return to login stops it.
            Assert.True(OCRRegService.Instance.FileListenerServer(input));
            try
            {
                WebResponse<MerchantResult> response = NetworkApi<MerchantResult>.Instance.RequestData(Config.kMerchantInfo()).Result;
                Assert.Equal(401, response.code);
                // The return to login runs in the background. Polls every 100 ms for up to 5 s (50
                // × 100 ms).
                for (int i = 0; i < 50 && PersistenceUtils.GetLoginCredential() != ""; i++)
                {
                    Thread.Sleep(100);
                }
                // The stored token is cleared, which App.OnStartup reads as logged out.
                Assert.Equal("", PersistenceUtils.GetLoginCredential());
                // The folder watch ends with the session.
                Assert.Null(typeof(OCRRegService).GetField("_watcher", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(OCRRegService.Instance));

                // A second 401 before the next login does not run it again.
                PersistenceUtils.SetLoginCredential("Bearer unknown");
                NetworkApi<MerchantResult>.Instance.RequestData(Config.kMerchantInfo()).Wait();
                // Gives a second run, had one started, time to clear the credential again.
                Thread.Sleep(500);
                Assert.Equal("Bearer unknown", PersistenceUtils.GetLoginCredential());
            }
            finally
            {
                // Clears what held off the second run, so a later test's 401 goes back to login
                // again.
                Utils.SetBackToLoginTaskNull();
                mFixture.Login();
                // The delete is not recursive; the watched folder stays empty.
                Directory.Delete(input);
            }
        }

        [Fact]
        public void ListReplySupersededByANewerRequestIsDropped()
        {
            var par = new Dictionary<string, object> { { "status", StatusType.NotRead }, { "sortTime", 0 } };
            Task<WebResponse<PrescriptionListResult>> first;
            // The stand-in's handlers wait on its lock, so the first reply can't come back before
            // a newer home list request is made while it is under way.
            object serverLock = typeof(TortabexServer.StubServer).GetField("mLock", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(mFixture.Server);
            lock (serverLock)
            {
                first = NetworkApi<PrescriptionListResult>.Instance.RequestData(Config.kAsyncListURL(), par);
                // Taking a new home timestamp is the newer request that supersedes the first.
                ListTimestampUtils.GetHomeTimestamp();
            }
            // The result is read only after the lock is released; reading it inside the lock would
            // wait on a reply that can't come.
            Assert.Equal(ErrorCode.CancelRequestCode, first.Result.code);

            // A request made after that is the newest one, so it is answered.
            WebResponse<PrescriptionListResult> latest = NetworkApi<PrescriptionListResult>.Instance.RequestData(Config.kAsyncListURL(), par).Result;
            Assert.Equal(200, latest.code);

            // A history list request made meanwhile doesn't supersede a home list request.
            var history = new Dictionary<string, object> { { "historyFlag", 1 }, { "sortTime", 0 } };
            Assert.Equal(200, NetworkApi<PrescriptionListResult>.Instance.RequestData(Config.kAsyncListURL(), history).Result.code);
            Task<WebResponse<PrescriptionListResult>> home;
            lock (serverLock)
            {
                home = NetworkApi<PrescriptionListResult>.Instance.RequestData(Config.kAsyncListURL(), par);
                // Only a newer history timestamp is taken here, so the home request stays current.
                ListTimestampUtils.GetHistoryTimestamp();
            }
            Assert.Equal(200, home.Result.code);
        }

        [Fact]
        public void ExecuteFuncRetriesOnlyTheRetryCode()
        {
            int calls = 0;
            WebResponse<string> retried = NetworkApi<string>.Instance.ExecuteFunc(() =>
            {
                calls++;
                return Task.FromResult(new WebResponse<string> { code = 1100 });
            }, maxRetries: 3, retryDelayMs: 0).Result;
            // Three retries after the first try make 4 calls. When every attempt returns the retry
            // code, the result is 500.
            Assert.Equal(4, calls);
            Assert.Equal(500, retried.code);

            calls = 0;
            WebResponse<string> answered = NetworkApi<string>.Instance.ExecuteFunc(() =>
            {
                calls++;
                // 429 is not the retry code, so the first reply is returned as it is.
                return Task.FromResult(new WebResponse<string> { code = 429 });
            }, maxRetries: 3, retryDelayMs: 0).Result;
            Assert.Equal(1, calls);
            Assert.Equal(429, answered.code);

            // The waits between attempts don't hold the calling thread.
            Task<WebResponse<string>> waiting = NetworkApi<string>.Instance.ExecuteFunc(() => Task.FromResult(new WebResponse<string> { code = 1100 }), maxRetries: 1, retryDelayMs: 1000);
            // With a 1000 ms delay, the task is still pending when the call returns, so the wait
            // is awaited rather than slept.
            Assert.False(waiting.IsCompleted);
            Assert.Equal(500, waiting.Result.code);
            // The refresh variant is not public, so it is reached by name. It too returns a
            // pending task, and gives false once its attempts fail.
            MethodInfo refreshRetry = typeof(NetworkApi<string>).Assembly.GetType("Tortabex.Service.RefreshTokenService").GetMethod("ExecuteFunc");
            var refreshing = (Task<bool>)refreshRetry.Invoke(null, new object[] { (Func<Task<bool>>)(() => Task.FromResult(false)), 1, 0 });
            Assert.False(refreshing.IsCompleted);
            Assert.False(refreshing.Result);
        }

        [Fact]
        public void OldConfigDatIsReadBackAndOtherTypesRefused()
        {
            // The file is deleted in finally, so later runs start without it.
            string path = Path.Combine(Utils.GetTortabexInProgramDataPath(), "config.dat");
            string domain = Config.kDomain;
            try
            {
                var old = new SerializableModel
                {
                    UserInfo = new UserInfoModel { token_type = "Bearer", access_token = "abc" },
                    InputDirPath = "/scan/in",
                    OutputDirPath = "/scan/out",
                    QRIndexMode = 1,
                    InstallCerState = true,
                    QRImageWH = 170,
                    MarRight = 8,
                };
                using (FileStream stream = File.Create(path))
                {
                    // The file is written with BinaryFormatter, the format BackSerialize reads.
                    new BinaryFormatter().Serialize(stream, old);
                }
                SerializableModel read = SerializeAction.BackSerialize();
                Assert.Equal("abc", read.UserInfo.access_token);
                Assert.Equal("/scan/in", read.InputDirPath);
                Assert.Equal(170, read.QRImageWH);
                Assert.True(read.InstallCerState);

                // At launch its folders are posted before a domain is chosen: the first candidate
                // domain serves.
                Config.kUrlDomains = new[] { domain };
                // An empty domain makes the request pick from kUrlDomains.
                Config.kDomain = "";
                var migrated = new Dictionary<string, object> { { "path_source", read.InputDirPath } };
                Assert.NotNull(NetworkApi<List<NoneResult>>.Instance.RequestData(Config.kUpdateMerchantInfo(), migrated).Result.result);
                Assert.Equal("/scan/in", mFixture.Server.GetSettings("P001")["path_source"].ToString());

                using (FileStream stream = File.Create(path))
                {
                    // A file holding any other type gives null rather than a cast error.
                    new BinaryFormatter().Serialize(stream, new List<string> { "x" });
                }
                Assert.Null(SerializeAction.BackSerialize());
            }
            finally
            {
                Config.kDomain = domain;
                // Clears the folder posted to P001, so its settings don't carry into other tests.
                NetworkApi<List<NoneResult>>.Instance.RequestData(Config.kUpdateMerchantInfo(), new Dictionary<string, object> { { "path_source", "" } }).Wait();
                File.Delete(path);
            }
        }
    }
}
