/*
 * Sends POST requests to a server and turns every outcome, including exceptions, into a
 * WebResponse<T> whose code tells the caller what to do next. Each closed type NetworkApi<T> has
 * one instance, reached through Instance, and sends through one static HttpClient taken from
 * ClientUtils. RequestData, UploadFile, UploadImage and UploadErrorPdfFile follow one path: wait
 * if a token refresh task from RefreshTokenService is running, build the content, send, then map
 * the reply. A body code of 200 is returned as is, and 402 refreshes the token and re-sends. HTTP
 * 401 sends the user back to login, while most other failures come back as kRetryCode, which
 * ExecuteFunc retries after a delay until its limit, then turns into kErrorBackCode. RequestData
 * also stamps list and detail requests and drops replies overtaken by a newer stamp; Logout skips
 * all token handling.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using NLog;
using Tortabex.Common;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using System.Net;

namespace Tortabex.Service
{

    /// <summary>
    /// Every failure the request methods want retried is reported through a code, not an exception,
    /// so callers and ExecuteFunc only have to inspect WebResponse&lt;T&gt;.code.
    /// </summary>
    public class NetworkApi<T>
    {
        public static List<string> mUrlList = new List<string>();

        /// <summary>
        /// Code the request methods put on failures that may pass on a later attempt: body codes
        /// other than 200, 402 and FrequentlyCode, HTTP statuses other than 200 and 401, and caught
        /// exceptions. It is the only code ExecuteFunc retries on.
        /// </summary>
        private static readonly int kRetryCode = 1100;
        /// <summary>
        /// Code for failures that retrying would not help: retries used up in ExecuteFunc, a
        /// missing file or missing input, an ignored URL during a token refresh, or a failed token
        /// refresh. ExecuteFunc returns it at once.
        /// </summary>
        private static readonly int kErrorBackCode = 500;

        /// <summary>
        /// Private, so the only way to get an object is through Instance.
        /// </summary>
        private NetworkApi() { }

        private static readonly object lockObject = new object();
        /// <summary>
        /// Static fields belong to each closed generic type, so every NetworkApi&lt;T&gt; has its
        /// own dictionary, and it only ever holds the single key typeof(T).
        /// </summary>
        private static readonly Dictionary<Type, NetworkApi<T>> instances = new Dictionary<Type, NetworkApi<T>>();


        /// <summary>
        /// Set when the closed type is first initialized, and shared by every request method of
        /// that type. RequestData's login branch edits this client's DefaultRequestHeaders, so that
        /// change also affects every later request sent through it.
        /// </summary>
        private static readonly HttpClient httpClient = ClientUtils.GetHttpClient();

        public static NetworkApi<T> Instance
        {
            get
            {
                // The lock makes the lookup and the Add one step. Without it, two threads reaching
                // Instance for the first time could both miss the lookup, and the second Add would
                // throw on the duplicate key.
                lock (lockObject)
                {
                    NetworkApi<T> instance;
                    // On the first call the lookup misses and an instance is created and stored.
                    // Every later call returns that same object.
                    if (!instances.TryGetValue(typeof(T), out instance))
                    {
                        instance = new NetworkApi<T>();
                        instances.Add(typeof(T), instance);

                    }
                    return instance;
                }
            }
        }

        /// <summary>
        /// Instance field, built when the instance is created. URLs in this list are failed at once
        /// with kErrorBackCode while a token refresh is running, instead of blocking until the
        /// refresh ends.
        /// </summary>
        List<string> mIgnoreUrl = new List<string>() { Config.kAsyncRegSuccessURL(), Config.kPollURL(), };
        /// <summary>
        /// 统一请求接口
        /// </summary>
        /// <param name="target"></param>
        /// <param name="maxRetries"></param>
        /// <param name="retryDelayMs"></param>
        /// <returns></returns>
        public Task<WebResponse<T>> ExecuteFunc(Func<Task<WebResponse<T>>> target, int maxRetries = 3, int retryDelayMs = 2000)
        {
            // Starts the attempt count at 0. target is invoked again in full for each retry, so
            // whatever it does, such as building and sending a request, is repeated on every
            // attempt.
            return ExecuteFunc(target, maxRetries, retryDelayMs, 0);
        }

        /// <summary>
        /// retryCount is the number of extra attempts allowed, and current is how many have already
        /// been made. Any code other than kRetryCode, success or failure, is handed back unchanged
        /// after the first attempt that yields it.
        /// </summary>
        private async Task<WebResponse<T>> ExecuteFunc(Func<Task<WebResponse<T>>> target, int retryCount, int retryDelayMs, int current)
        {
            Console.WriteLine("--- Retry中 执行请求,当前次 ={0} 时间为 = {1}", current, DateTime.Now.ToUniversalTime().ToString());
            // The attempt and the wait before the next one are awaited, so the calling thread is
            // not held while they run.
            var response = await target.Invoke().ConfigureAwait(false);
            // Only kRetryCode triggers another attempt. With retryCount = 3, target runs at most 4
            // times: the first call plus 3 retries, each after a retryDelayMs wait. After the 4th
            // failure, 3 - 3 <= 0, and the caller gets kErrorBackCode.
            if (response.code == kRetryCode)
            {
                // The test runs before current is raised. With retryCount 3, it fails for current
                // 0, 1 and 2, and succeeds once current has reached 3.
                if (retryCount - current <= 0)
                {
                    Console.WriteLine("超过重试次数后抛出异常  --- {0}", retryCount);
                    // msg is left empty, so the caller gets no server or network message for this
                    // case.
                    return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                }
                // Raised before the recursive call, so the next attempt sees the updated count in
                // both the limit test and the log line.
                current++;
                Console.WriteLine("再次执行--- 返回的是 kRetryCode， {0} 等待{1}毫秒", current, retryDelayMs);
                await Task.Delay(retryDelayMs).ConfigureAwait(false);
                Console.WriteLine("等待完毕，继续执行-------  ");
                // Each retry is one more nested call. The result of the deepest attempt is passed
                // back unchanged through every level.
                return await ExecuteFunc(target, retryCount, retryDelayMs, current);
            }
            return response;
        }
        /// <summary>
        /// POSTs par as a JSON body to url and maps the reply to a WebResponse&lt;T&gt;. Nothing
        /// thrown inside escapes, because the catch turns it into kRetryCode. That makes this
        /// method suitable as the target of ExecuteFunc.
        /// </summary>
        public async Task<WebResponse<T>> RequestData(string url, Dictionary<string, object> par = null)
        {
            StringContent jsonContent = null;
            HttpResponseMessage responseMessage = null;

            try
            {
                // 在刷新Token 中，拦截新的请求
                if (RefreshTokenService.GetRefreshToken() != null && RefreshTokenService.GetRefreshToken().Status == TaskStatus.Running)
                {
                    // Reading Result on the refresh task blocks this thread until the refresh
                    // ends. URLs in mIgnoreUrl are the exception: they return kErrorBackCode
                    // without waiting.
                    Console.WriteLine("3.0   tokenTask  正在运行中, 拦截请求");
                    // 如果不为空，并且是运行中，则等待完成
                    if (mIgnoreUrl.Contains(url))
                    {
                        Console.WriteLine("3.1 包含忽略的请求，返回失败");
                        return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                    }
                    // A false result means the refresh failed, so the request is not sent. A true
                    // result falls through and the request goes out as normal.
                    if (RefreshTokenService.GetRefreshToken().Result == false)
                    {
                        Console.WriteLine("3.2 正在运行中的 tokenTask 返回false，return");
                        Utils.UploadHandleError("NetworkApi", url, new Exception("RequestData, GetRefreshToken() error, result is null"));
                        return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                    }
                    else
                    {
                        Console.WriteLine("3.2 正在运行中的 tokenTask 返回true，继续下面的");
                    }
                }
                // 在刷新token结束后再运行当前的方法
                string contentJson = "";
                // A null or empty par still sends a request. Its body is the empty string, labeled
                // application/json.
                if (par != null && par.Count > 0)
                {
                    contentJson = JsonConvert.SerializeObject(par);
                }
                // The content is kept in a local so the finally block can dispose it on every exit
                // path, early returns included.
                jsonContent = new StringContent(contentJson);
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                // A request message is built instead of using PostAsync, so that headers can be
                // attached to this request alone before sending.
                HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, url) { Content = jsonContent };
                // Matched by exact string equality with the configured URL. Any other spelling of
                // the same address gets no timestamp header.
                if (url == Config.kAsyncListURL())
                {
                    // Only the presence of the historyFlag key matters; its value is never read.
                    // Without the key the request is treated as a home list request.
                    if (par != null && par.ContainsKey("historyFlag"))
                    {
                        // The stamp goes on this request alone, not on the shared client, so no
                        // other request carries it.
                        request.Headers.Add("HistoryTimestamp", ListTimestampUtils.GetHistoryTimestamp());
                    }
                    else
                    {
                        request.Headers.Add("HomeTimestamp", ListTimestampUtils.GetHomeTimestamp());
                    }

                }
                else if (url == Config.kAsyncDetailURL())
                {
                    // Detail requests carry their own stamp, which is checked against
                    // detailTimestamp after the reply arrives.
                    request.Headers.Add("PreDetailTimestamp", ListTimestampUtils.GetDetailTimestamp());

                }
                else if (url.Contains(Config.kLoginURL))
                {
                    // Unlike the list and detail checks, the login URL is matched as a substring
                    // of url.
                    Utils.LoggerDebug("Login，removeToken");
                    // 请求login 时，httpClient.DefaultRequestHeaders 中不能有 token，否则会报错
                    if (httpClient.DefaultRequestHeaders.Contains("Authorization"))
                    {
                        // This removes the header from the shared client, not from this request.
                        // Every later request on the same client goes out without Authorization
                        // until something adds it back.
                        httpClient.DefaultRequestHeaders.Remove("Authorization");
                    }

                }

                // Awaited without resuming on the caller's context. The response is kept in a
                // local so the finally block disposes it.
                responseMessage = await httpClient.SendAsync(request)
                 .ConfigureAwait(false);
                // Detects replies that a newer request has overtaken. The stamp sent is read back
                // from the request and compared, as a string, with the current value in
                // ListTimestampUtils. Example: this request carried "100" and homeTimestamp is now
                // "101", so Compare returns -1 and the reply is dropped. It comes back as
                // CancelRequestCode without its body being read.
                if (responseMessage.RequestMessage.RequestUri.ToString() == Config.kAsyncListURL())
                {
                    var headers = responseMessage.RequestMessage.Headers;

                    if (headers.Contains("HomeTimestamp"))
                    {
                        if (string.Compare(headers.GetValues("HomeTimestamp").First(), ListTimestampUtils.homeTimestamp) == -1)
                        {
                            return new WebResponse<T>() { code = ErrorCode.CancelRequestCode, msg = I18nStrings.NetError };
                        }
                    }
                    // Only one of the two list headers is ever added to a request, so at most one
                    // of these two checks can apply.
                    if (headers.Contains("HistoryTimestamp"))
                    {
                        if (string.Compare(headers.GetValues("HistoryTimestamp").First(), ListTimestampUtils.historyTimestamp) == -1)
                        {
                            return new WebResponse<T>() { code = ErrorCode.CancelRequestCode, msg = I18nStrings.NetError };
                        }
                    }


                }
                // The same overtaken-reply check for detail requests, against detailTimestamp.
                if (responseMessage.RequestMessage.RequestUri.ToString() == Config.kAsyncDetailURL())
                {
                    var headers = responseMessage.RequestMessage.Headers;

                    if (headers.Contains("PreDetailTimestamp"))
                    {
                        if (string.Compare(headers.GetValues("PreDetailTimestamp").First(), ListTimestampUtils.detailTimestamp) == -1)
                        {
                            return new WebResponse<T>() { code = ErrorCode.CancelRequestCode, msg = I18nStrings.NetError };
                        }
                    }
                }


                // HTTP 200 only means the server answered. The outcome is decided by the code
                // field inside the JSON body.
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    // If the body is not valid JSON, or deserializes to null, the exception on the
                    // next line lands in the catch and becomes kRetryCode.
                    WebResponse<T> web = JsonConvert.DeserializeObject<WebResponse<T>>(await responseMessage.Content.ReadAsStringAsync());

                    // A body code of 200 is the only success. The server's object is returned
                    // unchanged, data included.
                    if (web.code == 200)
                    {

                        return web;
                    }
                    else if (web.code == 402)
                    {
                        // 402 in the body starts the token path. If a refresh is already running,
                        // this request waits for it; otherwise it starts a new one itself. Either
                        // way, success is followed by a full re-send.
                        Console.WriteLine("4.2.  返回值是402 ，去刷新token ");
                        Utils.UploadHandleError("NetworkApi", url, new Exception("Request Data,webResponse code is 402, start refreash token"));

                        if (RefreshTokenService.GetRefreshToken() !=
                             null)
                        {
                            Console.WriteLine("4.3 当前有不为空的 tokenTask，id = {0} , 状态为 task status = {1}", RefreshTokenService.GetRefreshToken().Id,
                               RefreshTokenService.GetRefreshToken().Status.ToString());
                        }
                        else
                        {
                            Console.WriteLine("4.4  当前的 tokenTask = null");
                        }

                        // This is checked again here because a refresh may have started while this
                        // request was in flight.
                        if (RefreshTokenService.GetRefreshToken() != null && RefreshTokenService.GetRefreshToken().Status == TaskStatus.Running)
                        {

                            Console.WriteLine("4.4   tokenTask 不为空且正在运行中  ");
                            // 如果不为空，并且是运行中，则等待完成
                            if (mIgnoreUrl.Contains(url))
                            {
                                Console.WriteLine("4.5  402返回的请求中包含忽略的url,return ");
                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                            }
                            Console.WriteLine("5.  等待 tokenTask 完成 ---{0}-- ", url);

                            // Blocks until the running refresh ends. On true, the whole method
                            // runs again with the same url and par, which rebuilds the body and
                            // takes new timestamps.
                            if (RefreshTokenService.GetRefreshToken().Result)
                            {

                                Console.WriteLine(" 5.1  tokenTask 完成，再次执行-- -----url = {0}", url);
                                return await RequestData(url, par);
                            }
                            else
                            {
                                Console.WriteLine("5.2  tokenTask 完成，但是result == false，return ");
                                Utils.UploadHandleError("NetworkApi", url, new Exception("Request Data,GetRefreshToken error" ));
                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };

                            }

                        }
                        else
                        {
                            // GetNewToken is started here and its Result is read straight away, so
                            // this thread waits for the new token before deciding whether to
                            // re-send.
                            if (RefreshTokenService.GetNewToken().Result)
                            {
                                Console.WriteLine("7. 获取新的token 完成，再次请求{0}", url);
                                // The re-send is waited on through Result rather than await, so
                                // this thread stays blocked until the repeated request finishes.
                                return RequestData(url, par).Result;
                            }
                            else
                            {
                                Console.WriteLine("7.1 获取新的token失败，return");
                                Utils.UploadHandleError("NetworkApi", url, new Exception("Request Data,GetNewToken error"));
                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                            }

                        }
                    }
                    else if (web.code == ErrorCode.FrequentlyCode)
                    {
                        // The rate-limit code is passed back with the server's message, and no
                        // error is uploaded. Because it is not kRetryCode, ExecuteFunc returns it
                        // without retrying.
                        return new WebResponse<T>()
                        {
                            code = ErrorCode.FrequentlyCode,
                            msg = web.msg,
                        };
                    }
                    else
                    {
                        // Any other body code is reported as an error and turned into kRetryCode,
                        // keeping the server's msg. ExecuteFunc will therefore retry it.
                        Utils.UploadHandleError("NetworkApi", url, new Exception($"Request Data, webResponse code is {web.code},but statusCode is 200"));
                        return new WebResponse<T>() { code = kRetryCode, msg = web.msg };
                    }

                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // HTTP 401 sends the user back to the login screen. The 401 code is returned
                    // rather than kRetryCode, so ExecuteFunc does not retry it.
                    Console.WriteLine("responseMessage.StatusCode == HttpStatusCode.Unauthorized");
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"RequestData,StatusCode is HttpStatusCode.Unauthorized，Now BackToLogin"));
                    Utils.BackToLogin();
                    return new WebResponse<T>() { code = (int)responseMessage.StatusCode, msg = I18nStrings.UnauthorizedError };
                }
                else
                {
                    // Every other HTTP status is treated as a network failure and is retried by
                    // ExecuteFunc.
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"RequestData,StatusCode is {responseMessage.StatusCode} "));
                    return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };
                }

            }
            catch (Exception exception)
            {
                // Timeouts, connection errors, JSON errors and null references all end here, as
                // kRetryCode with the network error text.
                Console.WriteLine("Network RequestData catch  Exception ,detail   = " + exception.ToString());
                Utils.UploadHandleError("NetworkApi RequestData catch  Exception", url, exception);
                return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };
            }
            finally
            {
                // Runs after every return, including those from the recursive re-sends, which
                // dispose their own objects in their own finally blocks.
                jsonContent?.Dispose();
                responseMessage?.Dispose();

            }
        }

        /// <summary>
        /// 用于上传面单PDF文件以及 log文件
        ///    par :    
        ///     deviceUuid :不同用户可能在同一台设备进行认证，为了分拣单端能继续工作，需要传设备id
        ///     printTaskTranCode:
        ///     pagenumber:
        ///     detailFlag:
        /// </summary>
        /// <param name="url"></param>
        /// <param name="par"></param>
        /// <param name="filePath"></param>
        /// <param name="isUploadLog"></param>
        /// <returns></returns>
        public async Task<WebResponse<T>> UploadFile(string url, Dictionary<string, object> par, string filePath, bool isUploadLog = false)
        {
            // Sends the file at filePath, plus each par entry as a text field, as multipart form
            // data. The shape of the file part depends on isUploadLog and the file's extension.
            MultipartFormDataContent content = null;
            HttpResponseMessage responseMessage = null;
            try
            {
                // A missing file returns kErrorBackCode before any token check or network call, so
                // ExecuteFunc does not retry it.
                if (!File.Exists(filePath))
                {
                    return new WebResponse<T>() { code = kErrorBackCode, msg = "" };

                }
                // 在刷新Token 中，拦截新的请求
                if (RefreshTokenService.GetRefreshToken() != null && RefreshTokenService.GetRefreshToken().Status == TaskStatus.Running)
                {
                    // Unlike RequestData, there is no mIgnoreUrl check here, so every upload waits
                    // for a running refresh to end.
                    Console.WriteLine("3.0 UploadFile   tokenTask  正在运行中, 拦截请求");
                    // 如果不为空，并且是运行中，则等待完成
                    if (RefreshTokenService.GetRefreshToken().Result == false)
                    {
                        Console.WriteLine("3.2 UploadFile 正在运行中的 tokenTask 返回false，return");
                        Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile, GetRefreshToken() error,Result is null"));
                        return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                    }
                    else
                    {
                        Console.WriteLine("3.2 UploadFile 正在运行中的 tokenTask 返回true，继续下面的");
                    }
                }
                Console.WriteLine("4.0 UploadFile 正式进入请求中-----{0}", url);
                // 在刷新token结束后再运行当前的方法
                content = new MultipartFormDataContent();

                // Each value becomes a text part through ToString(), under its key. A null value
                // throws here, and the catch returns kRetryCode.
                if (par != null && par.Count > 0)
                {
                    foreach (var kv in par)
                    {
                        content.Add(new StringContent(kv.Value.ToString()), kv.Key);
                    }
                }
                // For logs, the extension picks the part. For example, "a.ZIP" lowers to ".zip"
                // and is sent as field "log" named tmp.zip; ".txt" goes as field "nsipsFile" with
                // its real file name; anything else goes as field "file" named failPdf.
                if (isUploadLog)
                {
                    string ext = Path.GetExtension(filePath).ToLower();
                    if (ext.Equals(".zip"))
                    {
                        // The whole file is read into memory before sending.
                        content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "log", "tmp.zip");
                    }
                    else if (ext.Equals(".txt"))
                    {
                        string fileName = Path.GetFileName(filePath);
                        content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "nsipsFile", fileName);
                    }
                    else
                    {
                        Console.WriteLine("Upload error pdf");
                        content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", "failPdf");
                    }


                }
                else
                {
                    // When isUploadLog is false, the file goes as field "file" named tmp.jpeg,
                    // whatever its real type.
                    content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", "tmp.jpeg");
                }

                // PostAsync, unlike RequestData's SendAsync path, adds no per-request headers and
                // runs no timestamp check.
                responseMessage = await httpClient.PostAsync(url, content)
                 .ConfigureAwait(false);

                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonStr = await responseMessage.Content.ReadAsStringAsync();
                    // Logs the URL, the serialized par and the raw reply body before parsing.
                    Console.WriteLine("\n 4.1.UploadFile  RequestUrl={0}\n 2.par = {1}\n 3.Response={2}  \n", url, JsonConvert.SerializeObject(par), jsonStr);
                    WebResponse<T> web = JsonConvert.DeserializeObject<WebResponse<T>>(jsonStr);




                    // The same body-code mapping as RequestData, except that FrequentlyCode gets
                    // no branch of its own and falls into the kRetryCode case.
                    if (web.code == 200)
                    {

                        return web;
                    }
                    else if (web.code == 402)
                    {
                        Console.WriteLine("4.2. UploadFile  返回值是402 ，去刷新token ");
                        Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile code is 402,now refreash token"));
                        // 402
                        // 可能是刷新 token 失败了
                        if (RefreshTokenService.GetRefreshToken() != null && RefreshTokenService.GetRefreshToken().Status == TaskStatus.Running)
                        {

                            Console.WriteLine("4.4  UploadFile tokenTask 不为空且正在运行中  ");
                            // 如果不为空，并且是运行中，则等待完成
                            Console.WriteLine("5. UploadFile  等待 tokenTask 完成 ---{0}-- ", url);

                            if (RefreshTokenService.GetRefreshToken().Result)
                            {

                                Console.WriteLine(" 5.1 UploadFile tokenTask 完成，再次上传-- -----url = {0}", url);
                                // After the refresh succeeds, the upload restarts from the
                                // beginning with the same arguments. It checks the file again and
                                // reads it again from disk.
                                return await UploadFile(url, par, filePath, isUploadLog);
                            }
                            else
                            {
                                Console.WriteLine("5.2 UploadFile tokenTask 完成，但是result == false，return ");
                                Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile, GetRefreshToken() error"));
                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };

                            }
                        }
                        else // 不为 Running
                        {
                            if (RefreshTokenService.GetNewToken().Result)
                            {
                                Console.WriteLine("7. UploadFile 获取新的token 完成，再次请求{0}", url);

                                // Waited on through Result, so the thread stays blocked until the
                                // repeated upload finishes.
                                return UploadFile(url, par, filePath, isUploadLog).Result;
                            }
                            else
                            {
                                Console.WriteLine("7.1 UploadFile 获取新的token失败，return");
                                Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile GetNewToken() error"));
                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                            }
                        }
                    }
                    else
                    {
                        // Non-200 body codes other than 402 become kRetryCode, keeping the
                        // server's msg.
                        Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile code is {web.code} , but statusCode = 200"));
                        return new WebResponse<T>() { code = kRetryCode, msg = web.msg };
                    }
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Console.WriteLine("7.2 UploadFile  responseMessage.StatusCode == HttpStatusCode.Unauthorized");
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile StatusCode is HttpStatusCode.Unauthorized,Now BackToLogin"));
                    // HTTP 401 sends the user back to login and is returned as 401, not retried.
                    Utils.BackToLogin();

                    return new WebResponse<T>() { code = (int)responseMessage.StatusCode, msg = I18nStrings.UnauthorizedError };
                }
                else
                {
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile StatusCode is {responseMessage.StatusCode} "));
                    return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };
                }
            }

            catch (Exception exception)
            {
                // File read errors, network errors and JSON errors all become kRetryCode here.
                Console.WriteLine("7.3 NetworkApi UploadFile  catch exception ,detail   = " + exception.ToString());
                Utils.UploadHandleError("NetworkApi UploadFile catch exception ", url, exception);

                return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };

            }


            finally
            {

                // Disposing the multipart content also disposes the parts added to it.
                content?.Dispose();
                responseMessage?.Dispose();


            }
        }

        /// <summary>
        /// 隐私单 pdf 生成 以及 原稿
        /// </summary>
        /// <param name="url"></param>
        /// <param name="par"></param>
        /// <param name="imgBytes"></param>
        /// <returns></returns>
        public async Task<WebResponse<T>> UploadImage(string url, Dictionary<string, object> par, byte[] imgBytes, int fileStatus = 1)
        {
            // Uploads an image already held in memory as the "file" part, with each par entry as a
            // text field. fileStatus 1 means bytes must be present; any other value sends an empty
            // file part.
            MultipartFormDataContent content = null;
            HttpResponseMessage responseMessage = null;
            try
            {
                // par must carry a "fileStatus" key, whatever the fileStatus argument is, or the
                // call returns kErrorBackCode. A null par throws here, and the catch returns
                // kRetryCode.
                if (!par.ContainsKey("fileStatus"))
                {
                    return new WebResponse<T>() { code = kErrorBackCode, msg = "" };

                }
                // Only fileStatus 1 requires image bytes. For any other value, imgBytes may be
                // null or empty.
                if (fileStatus == 1)
                {
                    if (imgBytes == null || imgBytes.Length == 0)
                    {
                        return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                    }
                }

                Console.WriteLine("RefreshTokenService.GetRefreshToken() != null");
                // 在刷新Token 中，拦截新的请求
                if (RefreshTokenService.GetRefreshToken() != null && RefreshTokenService.GetRefreshToken().Status == TaskStatus.Running)
                {
                    Console.WriteLine("3.0 UploadFile   tokenTask  正在运行中, 拦截请求");
                    // 如果不为空，并且是运行中，则等待完成
                    if (RefreshTokenService.GetRefreshToken().Result == false)
                    {
                        Console.WriteLine("3.2 UploadFile 正在运行中的 tokenTask 返回false，return");
                        Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile, GetRefreshToken() error,Result is null"));
                        return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                    }
                    else
                    {
                        Console.WriteLine("3.2 UploadFile 正在运行中的 tokenTask 返回true，继续下面的");
                    }
                }
                Console.WriteLine("4.0 UploadFile 正式进入请求中-----" + url + " ");
                // 在刷新token结束后再运行当前的方法
                content = new MultipartFormDataContent();

                if (par != null && par.Count > 0)
                {
                    foreach (var kv in par)
                    {
                        content.Add(new StringContent(kv.Value.ToString()), kv.Key);
                    }
                }
                if (fileStatus == 1)
                {
                    // The bytes are sent as is, as field "file" named tmp.jpeg.
                    content.Add(new ByteArrayContent(imgBytes), "file", "tmp.jpeg");
                }
                else
                {
                    // Any fileStatus other than 1 still sends a "file" part named tmp.jpeg, with
                    // zero bytes.
                    content.Add(new ByteArrayContent(new byte[0]), "file", "tmp.jpeg");
                }


                // Sent through the shared client with whatever default headers it currently holds.
                responseMessage = await httpClient.PostAsync(url, content)
                 .ConfigureAwait(false);

                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonStr = await responseMessage.Content.ReadAsStringAsync();
                    Console.WriteLine("\n 4.1.UploadFile  RequestUrl={0}\n 2.par = {1}\n 3.Response={2}  \n", url, JsonConvert.SerializeObject(par), jsonStr);
                    WebResponse<T> web = JsonConvert.DeserializeObject<WebResponse<T>>(jsonStr);




                    // Body code 200 returns the server's object. 402 goes to the token path, and
                    // any other code becomes kRetryCode.
                    if (web.code == 200)
                    {

                        return web;
                    }
                    else if (web.code == 402)
                    {

                        Console.WriteLine("4.2. UploadFile  返回值是402 ，去刷新token ");
                        Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile code is 402,now refreash token"));
                        // 402
                        // 可能是刷新 token 失败了
                        if (RefreshTokenService.GetRefreshToken() != null && RefreshTokenService.GetRefreshToken().Status == TaskStatus.Running)
                        {

                            Console.WriteLine("4.4  UploadFile tokenTask 不为空且正在运行中  ");
                            // 如果不为空，并且是运行中，则等待完成

                            Console.WriteLine("5. UploadFile  等待 tokenTask 完成 ---{0}-- ", url);

                            if (RefreshTokenService.GetRefreshToken().Result)
                            {

                                Console.WriteLine(" 5.1 UploadFile tokenTask 完成，再次上传-- -----url = {0}", url);
                                // Re-sends with the same par, bytes and fileStatus once the
                                // running refresh has succeeded.
                                return await UploadImage(url, par, imgBytes, fileStatus);
                            }
                            else
                            {
                                Console.WriteLine("5.2 UploadFile tokenTask 完成，但是result == false，return ");
                                Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile, GetRefreshToken() error"));

                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                            }
                        }
                        else // 不为 Running
                        {
                            // No refresh is running, so a new token is requested and awaited
                            // synchronously through Result.
                            if (RefreshTokenService.GetNewToken().Result)
                            {
                                Console.WriteLine("7. UploadFile 获取新的token 完成，再次请求{0}", url);
                                // The repeated upload is also waited on through Result, so this
                                // thread stays blocked until it ends.
                                return UploadImage(url, par, imgBytes, fileStatus).Result;
                            }
                            else
                            {
                                Console.WriteLine("7.1 UploadFile 获取新的token失败，return");
                                Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile GetNewToken() error"));

                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                            }
                        }
                    }
                    else
                    {
                        Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile code is {web.code} , but statusCode = 200"));
                        return new WebResponse<T>() { code = kRetryCode, msg = web.msg };
                    }
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Console.WriteLine("7.2 UploadFile  responseMessage.StatusCode == HttpStatusCode.Unauthorized");
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile StatusCode is HttpStatusCode.Unauthorized,Now BackToLogin"));
                    // HTTP 401 returns the user to login and is not retried by ExecuteFunc.
                    Utils.BackToLogin();

                    return new WebResponse<T>() { code = (int)responseMessage.StatusCode, msg = I18nStrings.UnauthorizedError };
                }
                else
                {
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile StatusCode is {responseMessage.StatusCode} "));
                    return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };
                }
            }

            catch (Exception exception)
            {
                // The content is disposed here and again in the finally block, which runs after
                // this return.
                content?.Dispose();
                Console.WriteLine("7.3 NetworkApi UploadFile  catch exception ,detail   = " + exception.ToString());
                Utils.UploadHandleError("NetworkApi UploadFile catch exception ", url, exception);
                return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };

            }


            finally
            {

                content?.Dispose();
                responseMessage?.Dispose();


            }
        }
        /// <summary>
        /// 用于上传出错的PDF文件
        ///   par :
        ///     deviceUuid: 设备id
        ///     printTaskTranCode:
        ///     pagenumber:
        ///     detailFlag:
        /// </summary>
        /// <param name="url"></param>
        /// <param name="par"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public async Task<WebResponse<T>> UploadErrorPdfFile(string url, Dictionary<string, object> par, string filePath)
        {
            // Sends the file at filePath as field "file" named tmp.jpeg, with each par entry as a
            // text field. The file part has the same shape as UploadFile produces when isUploadLog
            // is false.
            MultipartFormDataContent content = null;
            HttpResponseMessage responseMessage = null;
            try
            {
                // A missing file returns kErrorBackCode before any network call.
                if (!File.Exists(filePath))
                {
                    return new WebResponse<T>() { code = kErrorBackCode, msg = "" };

                }

                // 在刷新Token 中，拦截新的请求
                if (RefreshTokenService.GetRefreshToken() != null && RefreshTokenService.GetRefreshToken().Status == TaskStatus.Running)
                {
                    Console.WriteLine("3.0 UploadFile   tokenTask  正在运行中, 拦截请求");
                    // 如果不为空，并且是运行中，则等待完成
                    if (RefreshTokenService.GetRefreshToken().Result == false)
                    {
                        Console.WriteLine("3.2 UploadFile 正在运行中的 tokenTask 返回false，return");
                        Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile, GetRefreshToken() error,Result is null"));
                        return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                    }
                    else
                    {
                        Console.WriteLine("3.2 UploadFile 正在运行中的 tokenTask 返回true，继续下面的");
                    }
                }
                Console.WriteLine("4.0 UploadFile 正式进入请求中-----{0}", url);
                // 在刷新token结束后再运行当前的方法
                content = new MultipartFormDataContent();
                if (par != null && par.Count > 0)
                {
                    foreach (var kv in par)
                    {
                        content.Add(new StringContent(kv.Value.ToString()), kv.Key);
                    }
                }
                // The file is read whole and sent under the fixed name tmp.jpeg, whatever its real
                // name or type.
                content.Add(new ByteArrayContent(File.ReadAllBytes(filePath)), "file", "tmp.jpeg");

                // Posted through the shared client. The reply is kept for disposal in the finally
                // block.
                responseMessage = await httpClient.PostAsync(url, content)
                 .ConfigureAwait(false);

                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonStr = await responseMessage.Content.ReadAsStringAsync();
                    Console.WriteLine("\n 4.1.UploadFile  RequestUrl={0}\n 2.par = {1}\n 3.Response={2}  \n", url, JsonConvert.SerializeObject(par), jsonStr);
                    WebResponse<T> webObj = JsonConvert.DeserializeObject<WebResponse<T>>(jsonStr);

                    // Success hands back the server's object unchanged.
                    if (webObj.code == 200)
                    {

                        return webObj;
                    }
                    else if (webObj.code == 402)
                    {
                        Console.WriteLine("4.2. UploadFile  返回值是402 ，去刷新token ");
                        Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile code is 402,now refreash token"));
                        // 402
                        // 可能是刷新 token 失败了
                        if (RefreshTokenService.GetRefreshToken() != null && RefreshTokenService.GetRefreshToken().Status == TaskStatus.Running)
                        {

                            Console.WriteLine("4.4  UploadFile tokenTask 不为空且正在运行中  ");
                            // 如果不为空，并且是运行中，则等待完成

                            Console.WriteLine("5. UploadFile  等待 tokenTask 完成 ---{0}-- ", url);

                            if (RefreshTokenService.GetRefreshToken().Result)
                            {

                                Console.WriteLine(" 5.1 UploadFile tokenTask 完成，再次上传-- -----url = {0}", url);
                                // After the refresh succeeds, the retry goes through UploadFile
                                // with isUploadLog false. That builds the same "file"/tmp.jpeg
                                // part from filePath, and from then on UploadFile's own checks and
                                // 402 handling apply.
                                return await UploadFile(url, par, filePath, false);
                            }
                            else
                            {
                                Console.WriteLine("5.2 UploadFile tokenTask 完成，但是result == false，return ");
                                Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile, GetRefreshToken() error"));

                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                            }
                        }
                        else // 不为 Running
                        {
                            // A new token is fetched and waited on before the upload is repeated.
                            if (RefreshTokenService.GetNewToken().Result)
                            {
                                Console.WriteLine("7. UploadFile 获取新的token 完成，再次请求{0}", url);
                                // The repeat is made through UploadFile and waited on through
                                // Result.
                                return UploadFile(url, par, filePath, false).Result;
                            }
                            else
                            {
                                Console.WriteLine("7.1 UploadFile 获取新的token失败，return");
                                Utils.UploadHandleError("NetworkApi", url, new Exception("UploadFile GetNewToken() error"));
                                return new WebResponse<T>() { code = kErrorBackCode, msg = "" };
                            }
                        }
                    }
                    else
                    {
                        Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile code is {webObj.code} , but statusCode = 200"));
                        // Other body codes become kRetryCode, keeping the server's msg.
                        return new WebResponse<T>() { code = kRetryCode, msg = webObj.msg };
                    }
                }
                else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    Console.WriteLine("7.2 UploadFile  responseMessage.StatusCode == HttpStatusCode.Unauthorized");
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile StatusCode is HttpStatusCode.Unauthorized,Now BackToLogin"));
                    // HTTP 401 sends the user back to login, and the 401 code is returned.
                    Utils.BackToLogin();

                    return new WebResponse<T>() { code = (int)responseMessage.StatusCode, msg = I18nStrings.UnauthorizedError };
                }
                else
                {
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"UploadFile StatusCode is {responseMessage.StatusCode} "));
                    return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };
                }
            }

            catch (Exception exception)
            {
                content?.Dispose();
                Console.WriteLine("7.3 NetworkApi UploadFile  catch exception ,detail   = " + exception.ToString());
                Utils.UploadHandleError("NetworkApi UploadFile catch exception ", url, exception);
                return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };

            }

            finally
            {

                content?.Dispose();
                responseMessage?.Dispose();


            }
        }

        public async Task<WebResponse<T>> Logout(string url, string tokenStr)
        {
            // Posts an empty JSON body to url. It has no token-refresh wait, no 402 handling and
            // no 401 branch, so every outcome other than body code 200 becomes kRetryCode.
            StringContent jsonContent = null;
            HttpResponseMessage responseMessage = null;

            try
            {
                string contentJson = "";

                // The body is the empty string, labeled application/json.
                jsonContent = new StringContent(contentJson);
                jsonContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");

                // The request goes out with whatever default headers the shared client holds at
                // this moment.
                responseMessage = await httpClient.PostAsync(url, jsonContent)
                 .ConfigureAwait(false);
                if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                {
                    var jsonStr = await responseMessage.Content.ReadAsStringAsync();
                    Console.WriteLine("\n 4.1. RequestUrl={0}\n 2.par = {1}\n 3.Response={2}  \n", url, contentJson, jsonStr);
                    WebResponse<T> web = JsonConvert.DeserializeObject<WebResponse<T>>(jsonStr);




                    // Only body code 200 counts as success. Any other body code becomes kRetryCode
                    // with the server's msg.
                    if (web.code == 200)
                    {

                        return web;
                    }
                    else
                    {
                        Utils.UploadHandleError("NetworkApi", url, new Exception($"Logout, webResponse code is {web.code},but statusCode is 200"));
                        return new WebResponse<T>() { code = kRetryCode, msg = web.msg };
                    }

                }
                else
                {
                    // Every non-200 HTTP status, 401 included, is reported and returned as
                    // kRetryCode.
                    Utils.UploadHandleError("NetworkApi", url, new Exception($"Logout,StatusCode is {responseMessage.StatusCode} "));
                    return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };
                }
            }
            catch (Exception exception)
            {
                // Exceptions are reported and returned as kRetryCode, the same as the other
                // request methods.
                Console.WriteLine("Logout ,detail   = " + exception.ToString());
                Utils.UploadHandleError("NetworkApi", url, exception);
                return new WebResponse<T>() { code = kRetryCode, msg = I18nStrings.NetError };

            }
            finally
            {
                // Disposes the body and the reply on every exit path.
                jsonContent?.Dispose();
                responseMessage?.Dispose();
            }
        }
    }
}
