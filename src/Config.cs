using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace Tortabex
{
    /// <summary>
    /// Server domain, page paths and API URLs. The URL methods are built from kDomain at call
    /// time, so they follow the domain chosen at login.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Domain in use; empty until login, device registration or the
        /// launch's merchant info picks one of kUrlDomains.
        /// </summary>
        public static string kDomain = "";

        /// <summary>
        /// Candidate domains, tried in order (App.config setting "ApiDomains", comma separated).
        /// </summary>
        public static IEnumerable<string> kUrlDomains = (ConfigurationManager.AppSettings["ApiDomains"] ?? "")
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

        private static string credentialStr = "";

        /// <summary>
        /// Device id sent as the Device-Id header; setting it updates the shared HttpClient.
        /// </summary>
        public static string CredentialStr
        {
            get => credentialStr;
            set
            {
                credentialStr = value;
                Service.ClientUtils.UpdateCredential();
            }
        }

        /// <summary>
        /// Set when the QR card size or position changed; stored on exit.
        /// </summary>
        public static bool QRlocationChange = false;

        public static string kLoginURL = "/api/login";
        public static string kGetDeviceIDUrl = "/api/device";
        public static string kMedicalSearchUrl = "/web/history";
        public static string kNsipsListUrl = "/web/nsips";

        /// <summary>
        /// kDomain, or the first of kUrlDomains while none is chosen (the launch migration of the
        /// old config.dat runs before that). kDomain stays empty until a domain is chosen.
        /// </summary>
        public static string kUrlDomain() => string.IsNullOrEmpty(kDomain) ? kUrlDomains.FirstOrDefault() ?? "" : kDomain;

        public static string kAsyncApplyURL() => kUrlDomain() + "/api/scan/apply";
        public static string kAsyncDetailURL() => kUrlDomain() + "/api/prescription/detail";
        public static string kAsyncListURL() => kUrlDomain() + "/api/prescription/list";
        public static string kAsyncNoticeDownloadURL() => kUrlDomain() + "/api/scan/noticeDownload";
        public static string kAsyncQRScanURL() => kUrlDomain() + "/api/prescription/qrScan";
        public static string kAsyncRegSuccessURL() => kUrlDomain() + "/api/scan/regSuccess";
        public static string kAsyncStatisticsURL() => kUrlDomain() + "/api/statistics";
        public static string kMerchantList() => kUrlDomain() + "/api/merchant/list";
        public static string kMerchantInfo() => kUrlDomain() + "/api/merchant/info";
        public static string kUpdateMerchantInfo() => kUrlDomain() + "/api/merchant/update";
        public static string kLogoutURL() => kUrlDomain() + "/api/logout";
        public static string kPollURL() => kUrlDomain() + "/api/poll";
        public static string kQrlistIdsURL() => kUrlDomain() + "/api/scan/qrlist";
        public static string kRefreashTokenURL() => kUrlDomain() + "/api/token/refresh";
        public static string kUploadFailPdf() => kUrlDomain() + "/api/upload/failPdf";
        public static string kUploadLogURL() => kUrlDomain() + "/api/upload/log";
        public static string kUploadFileURL() => kUrlDomain() + "/api/scan/upload";
        public static string kUploadQRURL() => kUrlDomain() + "/api/scan/uploadQr";
        public static string kUploadQueryURL() => kUrlDomain() + "/api/scan/uploadQuery";
        public static string kNsipsTxt() => kUrlDomain() + "/api/nsips/txt";
        public static string kUpdateFeedURL() => kUrlDomain() + "/update/appcast.xml";
    }
}
