using Tortabex.Models;
using Tortabex.Service;

namespace Tortabex.Common
{
    /// <summary>
    /// Process-wide state: the session, the merchant settings in use and the QR card layout.
    /// </summary>
    public static class GlobalValues
    {
        private static string tokenStr = "";

        /// <summary>
        /// "&lt;token_type&gt; &lt;access_token&gt;"; setting it updates the shared HttpClient.
        /// </summary>
        public static string TokenStr
        {
            get => tokenStr;
            set
            {
                tokenStr = value;
                ClientUtils.UpdateToken();
            }
        }

        public static string kAppVersion = typeof(GlobalValues).Assembly.GetName().Version.ToString();
        public static object DeviceInfo;
        public static MerchantResult MerchantModel;

        public static string InputDirPath = "";
        public static string OutputDirPath = "";
        public static string NsipsDirPath = "";
        public static string PreZipDirPath = "";

        /// <summary>
        /// 0 = QR cards, 1 = index (text files).
        /// </summary>
        public static int QRIndexMode = 1;
        public static int PdfMode = 0;
        public static int PdfDelete = 0;
        public static int DelayDelete = 0;
        public static int QRReg = 1;
        public static int ReceiveSelf = 0;
        public static int JahisOutput = 1;
        public static int JahisData = -1;
        public static int JahisIndex = -1;

        public static double QRImageWH = 150;
        public static double MarRight = 0;
        public static double MarginLeft = 70;

        /// <summary>
        /// Server clock in ms, advanced by FloatViewModel's timer.
        /// </summary>
        public static long kUseServerTimeMs = 0;
    }
}
