/*
 * Holds shared HTTP plumbing and JSON response shapes. It has a delegating handler that forwards
 * requests unchanged, numeric error codes, and the msg/code/result envelope that server replies
 * are deserialized into. Small payload types for the result field complete it.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using Tortabex.Common;

namespace Tortabex.Service
{
    public class TokenRefresherHandler : DelegatingHandler
    {
        public TokenRefresherHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {

        }
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            return response;
        }
    }


    public class ErrorCode
    {
        public static readonly int CancelRequestCode = 1110;
        /// <summary>
        /// 429 matches the HTTP Too Many Requests status.
        /// </summary>
        public static readonly int FrequentlyCode = 429;

    }
    public class WebResponse
    {
        public string msg { get; set; }
        public int code { get; set; }
        public object result { get; set; }
    }

    public class WebResponse<T> : WebResponse
    {
        /// <summary>
        /// new hides the base object-typed result, so JSON deserialization fills a typed T, as
        /// TokenResult is filled during the token refresh.
        /// </summary>
        public new T result { get;set;}
    }


    public class NoneResult
    { 
        
    }

    public class BoolResult
    {
        public bool result { get; set; }
    }

    public class TokenResult
    {
        public string access_token { get; set; }
        public string token_type { get; set; }

    }

    public class CleanModel
    {
        public int deleteNum { get; set; }
        public CleanModel(int tmpNum)
        {
            deleteNum = tmpNum;
        }
    }
}
