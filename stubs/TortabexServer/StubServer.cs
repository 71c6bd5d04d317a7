// Stand-in for the Tortabex server: listener, envelope, tokens, options and stored data.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TortabexServer
{
    /// <summary>
    /// Stand-in for the Tortabex server on System.Net.HttpListener, loopback only. Every API call
    /// answers HTTP 200 with {"code","msg","result"} (code 200 = ok). An unknown or logged-out
    /// token gets HTTP 401; an expired or refreshed one gets code 402. All state is in memory and
    /// guarded by one lock, so handlers run one at a time.
    /// </summary>
    public partial class StubServer : IDisposable
    {
        private readonly object mLock = new object();
        private readonly HttpListener mListener = new HttpListener();
        private Thread mThread;
        private long mNextId = 1000;

        private readonly List<Account> mAccounts;
        private readonly Dictionary<string, Session> mSessions = new Dictionary<string, Session>();
        private readonly Dictionary<string, StoredFile> mFiles = new Dictionary<string, StoredFile>();
        private readonly Dictionary<string, StoredPage> mPages = new Dictionary<string, StoredPage>();
        private readonly Dictionary<string, StoredPrescription> mPrescriptions = new Dictionary<string, StoredPrescription>();
        private readonly List<StoredNsips> mNsips = new List<StoredNsips>();
        private readonly Dictionary<string, SortedDictionary<int, byte[]>> mPdfParts = new Dictionary<string, SortedDictionary<int, byte[]>>();
        private readonly Dictionary<string, byte[]> mFailedPdfs = new Dictionary<string, byte[]>();
        private readonly List<StoredLog> mLogs = new List<StoredLog>();
        private readonly Dictionary<string, Func<Call, Reply>> mRoutes;

        /// <summary>
        /// prefix such as "http://127.0.0.1:5080/"; the host must be 127.0.0.1 or localhost.
        /// accountsFile defaults to accounts.json beside this assembly (or in the app base folder).
        /// </summary>
        public StubServer(string prefix, string accountsFile = null)
        {
            if (!prefix.EndsWith("/"))
            {
                prefix += "/";
            }
            Uri uri = new Uri(prefix);
            if (uri.Host != "127.0.0.1" && uri.Host != "localhost")
            {
                throw new ArgumentException("The stand-in listens on loopback only: " + prefix);
            }
            Prefix = prefix;
            mListener.Prefixes.Add(prefix);
            mAccounts = JsonConvert.DeserializeObject<List<Account>>(File.ReadAllText(accountsFile ?? FindAccountsFile()));
            mRoutes = CreateRoutes();
        }

        public string Prefix { get; }

        /// <summary>
        /// Time a token stays valid; after it calls get code 402 until the client refreshes.
        /// </summary>
        public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(2);

        /// <summary>
        /// Maintenance text returned by poll; null = no maintenance.
        /// </summary>
        public string Maintenance { get; set; }

        /// <summary>
        /// Dates (as the client expects them) for which poll asks the client to upload its logs; a
        /// date leaves once its log has arrived.
        /// </summary>
        public List<string> LogDates { get; set; } = new List<string>();

        public bool FailedUploadSwitch { get; set; }

        /// <summary>
        /// Interval of the client's fast QR-list timer, returned by poll.
        /// </summary>
        public int ActiveMs { get; set; } = 2000;

        /// <summary>
        /// Interval of the client's own poll, returned by poll.
        /// </summary>
        public long PollSelfMs { get; set; } = 60000;

        public string UpdateVersion { get; set; } = "0.0.0.0";

        public string UpdateUrl { get; set; } = "";

        public string UpdateChangelog { get; set; } = "";

        public bool UpdateMandatory { get; set; }

        #region stored data (copies, taken under the lock)

        public List<StoredFile> Files => Locked(() => mFiles.Values.ToList());

        public List<StoredPrescription> Prescriptions => Locked(() => mPrescriptions.Values.OrderBy(p => p.CreatedAtMs).ToList());

        public List<StoredNsips> NsipsTexts => Locked(() => mNsips.ToList());

        /// <summary>
        /// Failed PDFs whose parts have all arrived, joined, keyed by file name (".temp_N" removed).
        /// </summary>
        public Dictionary<string, byte[]> FailedPdfs => Locked(() => new Dictionary<string, byte[]>(mFailedPdfs));

        public List<StoredLog> LogUploads => Locked(() => mLogs.ToList());

        /// <summary>
        /// The settings saved for an account, or null for an unknown pharmacy id.
        /// </summary>
        public Dictionary<string, JToken> GetSettings(string pharmacyId)
        {
            return Locked(() =>
            {
                Account account = mAccounts.FirstOrDefault(a => a.pharmacyId == pharmacyId);
                return account == null ? null : new Dictionary<string, JToken>(account.Settings);
            });
        }

        /// <summary>
        /// The uploaded image of a page, or null.
        /// </summary>
        public byte[] GetPageImage(string taskId)
        {
            return Locked(() => mPages.TryGetValue(taskId, out StoredPage page) ? page.Image : null);
        }

        #endregion

        public void Start()
        {
            mListener.Start();
            mThread = new Thread(ListenLoop) { IsBackground = true, Name = "TortabexServer" };
            mThread.Start();
        }

        public void Stop()
        {
            if (mListener.IsListening)
            {
                mListener.Stop();
            }
            mListener.Close();
        }

        public void Dispose()
        {
            Stop();
        }

        private void ListenLoop()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = mListener.GetContext();
                }
                catch (Exception)
                {
                    // Stop() closes the listener, which ends GetContext with an exception.
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private T Locked<T>(Func<T> func)
        {
            lock (mLock)
            {
                return func();
            }
        }

        private string NextId()
        {
            return (++mNextId).ToString();
        }

        private static string FindAccountsFile()
        {
            string beside = Path.Combine(Path.GetDirectoryName(typeof(StubServer).Assembly.Location) ?? "", "accounts.json");
            return File.Exists(beside) ? beside : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
        }

        #region request handling

        /// <summary>
        /// What a handler gets: the caller's session (null for login/device/refresh), the JSON
        /// body (an empty object when there is none) or the multipart parts.
        /// </summary>
        private class Call
        {
            public string Token;
            public Account Account;
            public JObject Json = new JObject();
            public Dictionary<string, MultipartPart> Parts = new Dictionary<string, MultipartPart>();
        }

        private class Reply
        {
            public int Code;
            public string Msg;
            public object Result;

            public static Reply Ok(object result) => new Reply { Code = 200, Msg = "success", Result = result };

            public static Reply Fail(int code, string msg) => new Reply { Code = code, Msg = msg };
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            try
            {
                if (request.HttpMethod == "GET")
                {
                    HandleGet(context, path);
                    return;
                }
                if (!mRoutes.TryGetValue(path, out Func<Call, Reply> route))
                {
                    WriteJson(context, 404, Reply.Fail(404, "Not Found"));
                    return;
                }

                var call = new Call();
                byte[] body;
                using (var stream = new MemoryStream())
                {
                    request.InputStream.CopyTo(stream);
                    body = stream.ToArray();
                }
                if ((request.ContentType ?? "").StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                {
                    call.Parts = Multipart.Parse(request.ContentType, body);
                }
                else if (body.Length > 0)
                {
                    call.Json = JToken.Parse(Encoding.UTF8.GetString(body)) as JObject ?? new JObject();
                }

                string authorization = request.Headers["Authorization"] ?? "";
                call.Token = authorization.Contains(" ") ? authorization.Substring(authorization.LastIndexOf(' ') + 1) : authorization;

                Reply reply;
                lock (mLock)
                {
                    if (path != "/api/login" && path != "/api/device" && path != "/api/token/refresh")
                    {
                        if (!mSessions.TryGetValue(call.Token, out Session session))
                        {
                            WriteJson(context, 401, Reply.Fail(401, "認証されていません。再度ログインしてください。"));
                            return;
                        }
                        if (session.Refreshed || DateTime.Now - session.IssuedAt > TokenLifetime)
                        {
                            WriteJson(context, 200, Reply.Fail(402, "トークンの有効期限が切れました。"));
                            return;
                        }
                        call.Account = session.Account;
                    }
                    reply = route(call);
                }
                WriteJson(context, 200, reply);
            }
            catch (Exception e)
            {
                Console.WriteLine("{0} {1} failed: {2}", request.HttpMethod, path, e);
                try
                {
                    WriteJson(context, 500, Reply.Fail(500, e.Message));
                }
                catch (Exception)
                {
                    // The client has gone; nothing more to do.
                }
            }
        }

        private static void WriteJson(HttpListenerContext context, int status, Reply reply)
        {
            Console.WriteLine("{0} {1} -> {2}/{3}", context.Request.HttpMethod, context.Request.Url.AbsolutePath, status, reply.Code);
            string json = JsonConvert.SerializeObject(new { code = reply.Code, msg = reply.Msg, result = reply.Result });
            Write(context, status, "application/json; charset=utf-8", json);
        }

        private static void Write(HttpListenerContext context, int status, string contentType, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.OutputStream.Close();
        }

        #endregion

        #region body helpers

        private static string Str(JObject json, string key, string defaultValue = "")
        {
            JToken token = json[key];
            return token == null || token.Type == JTokenType.Null ? defaultValue : token.ToString();
        }

        private static int Int(JObject json, string key, int defaultValue)
        {
            return int.TryParse(Str(json, key), out int value) ? value : defaultValue;
        }

        private static List<string> StrList(JObject json, string key)
        {
            return json[key] is JArray array ? array.Select(t => t.ToString()).ToList() : new List<string>();
        }

        private static string Field(Call call, string name, string defaultValue = "")
        {
            return call.Parts.TryGetValue(name, out MultipartPart part) ? part.Text : defaultValue;
        }

        #endregion
    }
}
