/*
 * Refreshes the login token over HTTP and shares the running request as one static task.
 * GetNewToken starts a new request on each call and stores its task. GetRefreshToken returns that
 * task so other callers can await the same attempt; before the first GetNewToken it returns null.
 * ExecuteFunc retries any Boolean async operation with growing delays. A successful refresh
 * rewrites GlobalValues.TokenStr and hands it to persistence, while HTTP 401 or a server code of
 * 500 sends the user back to login.
 */
using NLog;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Tortabex.Common;
using Tortabex.Persistence;

namespace Tortabex.Service
{
    class RefreshTokenService
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Holds the most recently started refresh. Each GetNewToken replaces it without awaiting
        /// it, so an earlier task keeps running on its own.
        /// </summary>
        private static Task<bool> mRefreshToken;

        public static Task<bool> GetRefreshToken()
        {
            return mRefreshToken;
        }

        public static Task<bool> GetNewToken()
        {
            Console.WriteLine("6. 开始获取新token --- ");
            mRefreshToken = RefreashTokenRequestAsync();
            Console.WriteLine("get new  refresh token id =   {0}", mRefreshToken.Id);
            return mRefreshToken;
        }


        /// <summary>
        /// 刷新token函数封装重试处理
        /// </summary>
        public static async Task<bool> ExecuteFunc(Func<Task<bool>> target, int retryCount = 3, int current = 0)
        {

            // Each call runs target once; on failure it recurses with current raised by one after
            // waiting 5, 10 or 20 s for current 1, 2 or 3. With retryCount 3, target runs four
            // times with 35 s of waiting in all before false is returned. An exception from target
            // is not caught and ends the chain.
            Console.WriteLine("---刷新token中 Retry中 执行请求,当前次 ={0} 时间为 = {1}", current, DateTime.Now.ToUniversalTime().ToString());



            //执行
            if (await target.Invoke().ConfigureAwait(false))
            {
                return true;
            }

            //错误次数超过重试次数，就return 并提示出去
            if (retryCount - current <= 0)
            {
                Console.WriteLine("刷新token中 超过重试次数后抛出异常  --- {0}", retryCount);
                return false;

            }

            //记录次数
            current += 1;

            //累计到3次，需要进行等待时间
            switch (current)
            {
                //第一次等待5秒，之后重试
                case 1:
                    Console.WriteLine("刷新token中 再次执行--- 返回的是 kRetryCode ，  1等待5秒");
                    await Task.Delay(5 * 1000).ConfigureAwait(false);
                    break;

                //第二次等待10秒，之后重试
                case 2:

                    Console.WriteLine("刷新token中 再次执行--- 返回的是 kRetryCode， 2等待10秒 ");
                    await Task.Delay(10 * 1000).ConfigureAwait(false);
                    break;

                //第三次等待20秒，之后重试
                case 3:

                    Console.WriteLine("刷新token中  再次执行--- 返回的是 kRetryCode， 3 等待20秒 ");
                    await Task.Delay(20 * 1000).ConfigureAwait(false);
                    break;

                // With a retryCount above 3, the fourth and later retries run without any delay.
                default:
                    break;
            }
            Console.WriteLine("刷新token中  等待完毕，继续执行-------  ");
            // Recursion depth grows by one per retry and is bounded by retryCount.
            return await ExecuteFunc(target, retryCount, current);
        }




        /// <summary>
        /// Runs the blocking HTTP call on a thread-pool thread. The task's result is true only when
        /// the token was replaced. Every failure path, including timeouts and unparsable JSON,
        /// returns false instead of throwing.
        /// </summary>
        private static Task<bool> RefreashTokenRequestAsync()
        {
            return Task.Run(() =>
            {
                HttpClient httpClient = null;
                try
                {
                    Console.WriteLine("20. Start-RefreashTokenRequest - -origin token = {0}", GetLastString(GlobalValues.TokenStr));
                    // The request body is empty JSON, and the current token travels in the
                    // Authorization header.
                    StringContent stringContent = new StringContent("");
                    stringContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // A new HttpClient is created for each attempt, with a 30-second timeout, and
                    // disposed after it.
                    httpClient = new HttpClient();
                    // Each optional header is sent only when its value is non-empty; Client-Type
                    // is always sent.
                    if (!string.IsNullOrEmpty(GlobalValues.TokenStr))
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", GlobalValues.TokenStr);
                    }
                    if (!string.IsNullOrEmpty(Config.CredentialStr))
                    {
                        httpClient.DefaultRequestHeaders.Add("Device-Id", Config.CredentialStr);
                    }
                    if (!string.IsNullOrEmpty(GlobalValues.kAppVersion))
                    {
                        httpClient.DefaultRequestHeaders.Add("App-Version", GlobalValues.kAppVersion);
                    }
                    httpClient.DefaultRequestHeaders.Add("Client-Type", "Windows");
                    httpClient.Timeout = TimeSpan.FromSeconds(30);
                  
                    // .Result blocks this worker thread until the response arrives or the
                    // 30-second timeout throws into the catch below.
                    HttpResponseMessage responseMessage = httpClient.PostAsync(Config.kRefreashTokenURL(), stringContent).Result;
                    Console.WriteLine("20.1  refreashToken  返回responseMessage------------  ");
                    if (responseMessage.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        string resultStr = responseMessage.Content.ReadAsStringAsync().Result;
                        Console.WriteLine("20.2 refreashToken   resultStr length = {0}", resultStr.Length);

                        var webResponse = Newtonsoft.Json.JsonConvert.DeserializeObject<WebResponse<TokenResult>>(resultStr);

                        // The server's own code is checked apart from the HTTP status, and only
                        // 200 in both counts as success.
                        if (webResponse.code == 200)
                        {

                            TokenResult tokenResult = webResponse.result;

                            // The stored value is "token_type access_token": token_type Bearer and
                            // access_token abc give "Bearer abc", which becomes the Authorization
                            // header of the next refresh.
                            if (tokenResult != null && tokenResult.access_token != null && tokenResult.token_type != null)
                            {
                                Console.WriteLine("20.3 refreashToken  请求成功 ，最新的token为 {0}", GetLastString(tokenResult.access_token));
                                Utils.LoggerDebug("RefreashToken OK, access_token is available,to serialize");
                                GlobalValues.TokenStr = tokenResult.token_type + " " + tokenResult.access_token;
                                PersistenceUtils.SetLoginCredential(GlobalValues.TokenStr);
                                Console.WriteLine("20.4 refreashToken  GlobalValues.token = {0}", GetLastString(GlobalValues.TokenStr));
                                return true;
                                }
                            else
                            {
                                Console.WriteLine("20.5 refreashToken  TokenResult 返回为空 ");
                                return false;
                            }
                        }
                        else if (webResponse.code == 500)
                        {
                            // A code of 500 inside an HTTP 200 is handled like a 401: the error is
                            // reported and the user is sent back to login.
                            Console.WriteLine("20.6 refreashToken  code == 500");
                            Utils.UploadHandleError("RefreashTokenService", "refreashToken error", new Exception("The webResponse.code is 500,but statusCode is 200,Now BackToLogin"));
                            Utils.BackToLogin();
                            return false;
                        }
                        else
                        {
                            Utils.UploadHandleError("RefreashTokenService", "refreashToken  error", new Exception(string.Format("The webResponse.code {0},but statusCode is 200", webResponse.code)));
                            Console.WriteLine("20.7 refreashToken  other 错误 ");
                            return false;
                        }
                    }
                    else if (responseMessage.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        Console.WriteLine("20.7  refreashToken  未授权");
                        Utils.UploadHandleError("RefreashTokenService", "refreashToken unauthorized error", new Exception("The responseMessage.StatusCode == HttpStatusCode.Unauthorized,Now BackToLogin"));
                        Utils.BackToLogin();
                        return false;
                    }
                    else
                    {
                        Utils.UploadHandleError("RefreashTokenService", "refreashToken other error", new Exception(string.Format("The responseMessage.StatusCode == {0}", responseMessage.StatusCode)));
                        Console.WriteLine("20.8  refreashToken 服务器错误");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("20.9  refreashToken 服务器错误");
                    Utils.UploadHandleError("RefreashTokenService", "refreashToken catch error ", e);
                    return false;
                }
                finally
                {
                    httpClient?.Dispose();
                }


            });
        }

        /// <summary>
        /// Returns at most the last five characters, so log lines never show a whole token.
        /// Example: "abcdefg" gives "cdefg". Strings of five or fewer characters come back whole,
        /// and null gives an empty string.
        /// </summary>
        private static String GetLastString(string originStr)
        {
            if (string.IsNullOrEmpty(originStr))
            {
                return "";
            }
            else
            {
                var tmp = originStr.Length;
                if (tmp > 5)
                {
                    return originStr.Substring(tmp - 5, 5);
                }
            }
            return originStr;
        }

    }
}
