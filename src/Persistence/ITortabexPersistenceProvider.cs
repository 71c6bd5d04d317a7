namespace Tortabex.Persistence
{
    /// <summary>
    /// Settings store of the program (device id, token, QR card layout, NSIPS time, update info).
    /// </summary>
    public interface ITortabexPersistenceProvider
    {
        void RenameRegistryKey();
        long GetLastTime();
        void SetLastTime(long timestamp);
        string GetLoginCredential();
        void SetLoginCredential(string credential);
        bool GetCredentialStatus();
        void SetCredentialStatus(bool status);
        double GetQRImageWH();
        void SetQRImageWH(double wh);
        double GetQRMarRight();
        void SetQRMarRight(double right);
        string GetDeviceId();
        void SetDeviceId(string deviceId);
        string GetUpdateInfoStr();
        void SetUpdateInfoStr(string info);
        void RemoveUpdateInfo();
    }
}
