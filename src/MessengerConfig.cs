namespace Tortabex
{
    /// <summary>
    /// Messenger tokens, and the string payloads sent on kServiceToken and
    /// kToHistorySettingPageToken.
    /// </summary>
    public static class MessengerConfig
    {
        /// <summary>
        /// Tokens match by string value. Each value must differ from every other token's, or one
        /// send reaches the receivers of both.
        /// </summary>
        public static string kServiceToken = "ServiceToken";
        public static string kStartService = "StartService";
        public static string kStopService = "StopService";
        public static string kQRIndexToken = "QRIndexToken";
        public static string kSelectDirDialogOK = "SelectDirDialogOK";
        public static string kSelectDirWindowCloseToken = "SelectDirWindowCloseToken";
        public static string kToHistorySettingPageToken = "ToHistorySettingPageToken";
        public static string kToHistory = "ToHistory";
        public static string kToSetting = "ToSetting";
        public static string kErrorMessageToken = "ErrorMessageToken";
        public static string kNsipsErrorIdToken = "NsipsErrorIdToken";
        public static string kNoEndFlagIdToken = "NoEndFlagIdToken";
        public static string kExperienceInfoToken = "ExperienceInfoToken";
        public static string kDeleteAllToken = "DeleteAllToken";
        public static string kShowUpdateToken = "ShowUpdateToken";
        public static string kRemoveFloatQRToken = "RemoveFloatQRToken";
    }
}
