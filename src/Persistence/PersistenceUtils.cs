/*
 * Stores and reads persisted values (last time, login credential, credential status, QR image size
 * and right margin, device id, update info) through one shared static provider that Init creates
 * from Utils.GetRegistryLocation() and a fixed subkey. Init must run before anything is stored.
 * Until it succeeds, every setter returns without storing and every getter returns a fixed
 * fallback: 0, null, false, 150 for the QR size and 0 for the margin. Init does not throw:
 * construction failures go to Utils.UploadHandleError.
 */
using System;
using Tortabex.Common;

namespace Tortabex.Persistence
{
    public class PersistenceUtils
    {
        /// <summary>
        /// Read by every method below; it stays null until Init succeeds and is replaced if Init
        /// runs again.
        /// </summary>
        private static TortabexRegistryPersistenceProvider mPersistenceProvider;


        public static void Init()
        {
            try
            {
                string briletiaSubKey = "Software\\BrileTia\\Common";
                // If the constructor throws, the assignment never happens, so the field keeps its
                // previous value (null on the first call) and the other methods fall back
                // silently.
                mPersistenceProvider = new TortabexRegistryPersistenceProvider(Utils.GetRegistryLocation(), briletiaSubKey);
                Utils.LoggerDebug("PersistenceUtils init success");

            }
            catch (Exception e)
            {
                Utils.UploadHandleError("PersistenceUtils", "Init", e);
            }

        }

        public static void RenameRegistryKey()
        {
            if (mPersistenceProvider == null)
            {
                return;
            }
            mPersistenceProvider.RenameRegistryKey();
        }

        public static void SetLastTime(long timestamp)
        {
            // A negative timestamp is dropped and the stored value is kept; zero is accepted and
            // stored.
            if (timestamp < 0)
            {
                return;
            }
            if (mPersistenceProvider == null)
            {
                return;
            }
            mPersistenceProvider.SetLastTime(timestamp);
        }

        public static long GetLastTime()
        {
            if (mPersistenceProvider == null)
            {
                return 0L;
            }
            return mPersistenceProvider.GetLastTime();
        }

        public static void SetLoginCredential(string tokenStr)
        {
            // Null is ignored rather than clearing the stored credential, but an empty string is
            // still passed on.
            if (tokenStr == null)
            {
                return;
            }
            if (mPersistenceProvider == null)
            {
                return;
            }
            mPersistenceProvider.SetLoginCredential(tokenStr);
        }

        public static string GetLoginCredential()
        {
            if (mPersistenceProvider == null)
            {
                return null;
            }
            return mPersistenceProvider.GetLoginCredential();
        }

        public static void SetCredentialStatus(bool isInstall)
        {
            if (mPersistenceProvider == null)
            {
                return;
            }
            mPersistenceProvider.SetCredentialStatus(isInstall);
        }

        public static bool GetCredentialStatus()
        {
            if (mPersistenceProvider == null)
            {
                return false;
            }
            return mPersistenceProvider.GetCredentialStatus();
        }



        /// <summary>
        /// The two values are written by two separate provider calls with nothing caught here, so
        /// if the first call throws, the margin is not written.
        /// </summary>
        public static void SetQRImageWHAndMarginRight(double wh,double mar)
        {
            if (mPersistenceProvider == null)
            {
                return;
            }
            mPersistenceProvider.SetQRImageWH(wh);
            mPersistenceProvider.SetQRMarRight(mar);
        }

        public static double GetQRImageWH()
        {
            // The value 150 is only the fallback when Init has not succeeded; it is not what the
            // provider returns when nothing is stored.
            if (mPersistenceProvider == null)
                return 150;
            return mPersistenceProvider.GetQRImageWH();
        }

        public static double GetQRMarRight()
        {
            if (mPersistenceProvider == null)
                return 0;
            return mPersistenceProvider.GetQRMarRight();
        }



        public static void SetDeviceId(string deviceId)
        {
            // As with the credential, null keeps the stored device id rather than clearing it.
            if (deviceId == null)
            {
                return;
            }
            if (mPersistenceProvider == null)
            {
                return;
            }
            mPersistenceProvider.SetDeviceId(deviceId);
        }

        public static string GetDeviceId()
        {
            if (mPersistenceProvider == null)
            {
                return null;
            }
            return mPersistenceProvider.GetDeviceId();
        }

        public static void SetUpdateInfoStr(string updateInfoStr)
        {
            if (updateInfoStr == null)
            {
                return;
            }
            if (mPersistenceProvider == null)
            {
                return;
            }
            mPersistenceProvider.SetUpdateInfoStr(updateInfoStr);
        }

        public static string GetUpdateInfoStr()
        {
            if (mPersistenceProvider == null)
            {
                return null;
            }
            return mPersistenceProvider.GetUpdateInfoStr();
        }

        /// <summary>
        /// This is the only way to clear the update info, because SetUpdateInfoStr ignores null.
        /// </summary>
        public static void RemoveUpdateInfoStr()
        {
            if (mPersistenceProvider == null)
            {
                return;
            }
            mPersistenceProvider.RemoveUpdateInfo();
        }
    }
}
