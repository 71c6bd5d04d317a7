/*
 * Holds one HttpClient for the whole process and sets it up once in the static constructor:
 * cookies off, a 20-second timeout, and default headers for the token, device id, app version and
 * client type. Callers get it through GetHttpClient. After GlobalValues.TokenStr or
 * Config.CredentialStr changes, UpdateToken or UpdateCredential swaps the matching header so later
 * requests send the new value. An empty source string leaves any existing header unchanged.
 */
using System;
using Tortabex.Common;
using System.Net.Http;

namespace Tortabex.Service
{
	public class ClientUtils
	{

        /// <summary>
        /// Shared by every caller, so a change to its default headers affects all requests sent
        /// after it.
        /// </summary>
        private static readonly HttpClient httpClient;

        /// <summary>
        /// Runs once, before the class is first used, so it reads whatever values the globals hold
        /// at that moment.
        /// </summary>
        static ClientUtils()
        {
            Utils.LoggerDebug("static  ClientUtils   init ");
            // With UseCookies false, the handler does not store or send cookies on its own.
            httpClient = new HttpClient(new HttpClientHandler { UseCookies = false });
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
            httpClient.Timeout = TimeSpan.FromSeconds(20);
            httpClient.DefaultRequestHeaders.Add("Client-Type", "Windows");
        }

        public static HttpClient GetHttpClient()
        {
            return httpClient;
        }

        public static void UpdateToken()
        {
            try
            {
                if (!string.IsNullOrEmpty(GlobalValues.TokenStr))
                {
                    Utils.LoggerDebug("ClientUtils UpdateToken");

                    // Remove comes before Add because Add appends a value, which would leave two
                    // Authorization values.
                    if (httpClient.DefaultRequestHeaders.Contains("Authorization"))
                    {
                        httpClient.DefaultRequestHeaders.Remove("Authorization");
                        httpClient.DefaultRequestHeaders.Add("Authorization", GlobalValues.TokenStr);
                    }
                    else
                    {
                        httpClient.DefaultRequestHeaders.Add("Authorization", GlobalValues.TokenStr);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("ClientUtils","UpdateToken",e);
            }
        }

        public static void UpdateCredential()
        {
            try
            {
                if (!string.IsNullOrEmpty(Config.CredentialStr))
                {
                    Utils.LoggerDebug("ClientUtils UpdateCredential");

                    if (httpClient.DefaultRequestHeaders.Contains("Device-Id"))
                    {
                        httpClient.DefaultRequestHeaders.Remove("Device-Id");
                        httpClient.DefaultRequestHeaders.Add("Device-Id", Config.CredentialStr);
                    }
                    else
                    {
                        httpClient.DefaultRequestHeaders.Add("Device-Id", Config.CredentialStr);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("ClientUtils", "UpdateCredential", e);
            }

        }
    }
}
