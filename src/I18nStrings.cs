namespace Tortabex
{
    /// <summary>
    /// UI strings (message boxes, log list, dialog titles).
    /// </summary>
    public static class I18nStrings
    {
        /// <summary>
        /// These are plain static fields, not constants, so an assignment anywhere changes the text
        /// for every later reader.
        /// </summary>
        public static string CerInstalling = "初期設定中です。しばらくお待ちください...";
        public static string CerInstallOK = "初期設定が完了しました。";
        /// <summary>
        /// Asks whether to retry a failed device registration; CredentialDialogTip is its title.
        /// </summary>
        public static string CredentialDialogMessage = "端末の登録に失敗しました。もう一度試しますか？";
        public static string CredentialDialogTip = "端末登録";
        public static string DetailFileNoExits = "ファイルが存在しません";
        public static string ErrorFileNameEmptyTip = "ファイル名が空です";
        public static string ErrorRequestTip = "サーバーへの登録に失敗しました";
        public static string MainDownloadDirNameTip = "保存先を選択してください";
        public static string MainDownloadOKTip = "ダウンロードが完了しました。";
        public static string MainDownloadFailTip = "ダウンロードに失敗しました。";
        public static string MainInputNameTip = "読込フォルダを選択してください";
        public static string MainOutputNameTip = "出力フォルダを選択してください";
        public static string MainPreZipNameTip = "画像保存フォルダを選択してください";
        public static string MainNsipsNameTip = "NSIPSフォルダを選択してください";
        public static string MainLogProgress = "処理中";
        public static string MainLogSaveTxtOK = "出力完了";
        public static string MainLogSaveTxtFalse = "出力失敗";
        public static string MainQuitTip = "確認";
        public static string MainQuitMessageTip = "アプリを終了しますか？";
        public static string NetError = "ネットワークエラーが発生しました。";
        public static string UnauthorizedError = "ログインの有効期限が切れました。再度ログインしてください。";
        /// <summary>
        /// Shown once QR codes that were not handled have been written to a text file.
        /// </summary>
        public static string QRNotHandleMessage = "未処理のQRコードをテキストファイルに保存しました。";
        public static string UpdateSuccessTip = "アップデートが完了しました";
        public static string kLogoutInfo = "ログアウトしますか？";
        public static string kStopServiceInfo = "読込サービスを停止しますか？";
        public static string DeleteAllTip = "全てのデータを削除しますか？";
        public static string InputDirEmpty = "読込フォルダが設定されていません";
        public static string OutputDirEmpty = "出力フォルダが設定されていません";
        public static string DirNotExist = "フォルダが存在しません";
        public static string DirNoPermission = "フォルダにアクセスできません";
        public static string OutputIndexModeError = "インデックスモードでは出力フォルダが必要です";
        public static string PreZipDirEmpty = "画像保存フォルダが設定されていません";
    }
}
