using System;
using System.Collections.Generic;
using System.Configuration;

namespace Tortabex
{
    /// <summary>
    /// Server domain, page paths and API URLs. The URL methods are built from kDomain at call
    /// time, so they follow the domain chosen at login.
    /// </summary>
    public static class Config
    {
        /// <summary>
        /// Domain in use; empty until login or device registration picks one of kUrlkDomains.
        /// </summary>
        public static string kDomain = "";

        /// <summary>
        /// Candidate domains, tried in order (App.config setting "ApiDomains", comma separated).
        /// </summary>
        public static IEnumerable<string> kUrlkDomains = (ConfigurationManager.AppSettings["ApiDomains"] ?? "")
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

        public static string kAsyncApplyURL() => kDomain + "/api/scan/apply";
        public static string kAsyncDetailURL() => kDomain + "/api/prescription/detail";
        public static string kAsyncListURL() => kDomain + "/api/prescription/list";
        public static string kAsyncNoticeDownloadURL() => kDomain + "/api/scan/noticeDownload";
        public static string kAsyncQRScanURL() => kDomain + "/api/prescription/qrScan";
        public static string kAsyncRegSuccessURL() => kDomain + "/api/scan/regSuccess";
        public static string kAsyncStatisticsURL() => kDomain + "/api/statistics";
        public static string kMerchantList() => kDomain + "/api/merchant/list";
        public static string kMerchantInfo() => kDomain + "/api/merchant/info";
        public static string kUpdateMerchantInfo() => kDomain + "/api/merchant/update";
        public static string kLogoutURL() => kDomain + "/api/logout";
        public static string kPollURL() => kDomain + "/api/poll";
        public static string kQrlistIdsURL() => kDomain + "/api/scan/qrlist";
        public static string kRefreashTokenURL() => kDomain + "/api/token/refresh";
        public static string kUploadFailPdf() => kDomain + "/api/upload/failPdf";
        public static string kUploadLogURL() => kDomain + "/api/upload/log";
        public static string kUploadFileURL() => kDomain + "/api/scan/upload";
        public static string kUploadQRURL() => kDomain + "/api/scan/uploadQr";
        public static string kUploadQueryURL() => kDomain + "/api/scan/uploadQuery";
        public static string kNspisTxt() => kDomain + "/api/nsips/txt";
        public static string kUpdateFeedURL() => kDomain + "/update/appcast.xml";
    }
}
