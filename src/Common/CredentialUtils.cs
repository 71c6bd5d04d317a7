using Tortabex.Persistence;

namespace Tortabex.Common
{
    /// <summary>
    /// Keeps the device id the server gave this machine.
    /// </summary>
    public static class CredentialUtils
    {
        /// <summary>
        /// Stores the id and sends it as the Device-Id header from now on.
        /// </summary>
        public static void SaveCredentialToAppdata(string deviceId)
        {
            PersistenceUtils.SetDeviceId(deviceId);
            Config.CredentialStr = deviceId;
        }
    }
}
