/*
 * Reads and writes the app's settings as named values under the current user's registry hive,
 * using two key paths given to the constructor: the device id under the common path and everything
 * else under the main path. Each getter opens its key read-only and returns a default such as
 * null, 0, false or 150 when the key or value is missing or cannot be parsed; exceptions are
 * reported rather than thrown. Each setter creates the key if needed. RenameRegistryKey moves
 * values from older long value names to the one-letter names through the same typed setters.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using Tortabex.Common;

namespace Tortabex.Persistence
{
    /// <summary>
    /// Enables storing and retrieving settings in the registry.
    /// </summary>
    public class TortabexRegistryPersistenceProvider : ITortabexPersistenceProvider
    {
        /// <summary>
        /// The name of the value in the open key which contains the device id
        /// </summary>
        private const string DeviceIdValueName = "A";

        /// <summary>
        /// The short value names below are what the setters write; RenameRegistryKey maps the older
        /// long names onto them.
        /// </summary>
        private const string LoginCredentialValueName = "B";

        private const string CredentialStatusValueName = "C";

        private const string QRImageWHValueName = "D";
        private const string QRMarRightValueName = "E";
        private const string LastTimeValueName = "F";

        private const string UpdateInfoValueName = "I";

        /// <summary>
        /// Gets the location References the location in the registry where settings are stored.
        /// </summary>
        private string RegistryLocation { get; }
        /// <summary>
        /// Key path for the device id alone; all other values live under RegistryLocation.
        /// </summary>
        private string RegistryLocationCommon { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="TortabexRegistryPersistenceProvider"/> class.
        /// </summary>
        /// <param name="registryLocation">The registry location to use when persisting settings.
        ///  Settings that already persisted in this specified location will be retrieved automatically.</param>
        /// <param name="registryLocationCommon">deviceId</param>
        public TortabexRegistryPersistenceProvider(string registryLocation, string registryLocationCommon)
        {
            // Only stores the paths; no key is opened until a method runs, and each method opens
            // and disposes its own handle.
            RegistryLocation = registryLocation;
            RegistryLocationCommon = registryLocationCommon;
        }

        /// <summary>
        /// Rename Registry Key
        /// </summary>
        public void RenameRegistryKey()
        {
            // Write access is needed for DeleteValue; if the key does not exist yet, there is
            // nothing to migrate and the method ends.
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocation, true))
                {
                    // oldKey : newKey
                    if (key != null)
                    {
                        Dictionary<string, string> keyInfos = new Dictionary<string, string>
                        {
                            { "LoginCredential", LoginCredentialValueName },
                            { "CredentialStatus", CredentialStatusValueName },
                            { "QRImageWH", QRImageWHValueName },
                            { "QRMarRight", QRMarRightValueName },
                            { "NspisLastTime", LastTimeValueName }
                        };

                        // Value names are read once before any change, so names written during the
                        // migration are not re-examined.
                        string[] valueNames = key?.GetValueNames();
                        foreach (KeyValuePair<string, string> dic in keyInfos)
                        {
                            string oldKey = dic.Key;

                            if (valueNames.Contains(oldKey))
                            {
                                System.Console.WriteLine("oldKey = " + oldKey);
                                // Example: an old QRImageWH holding "200" is parsed to 200.0,
                                // written under D by SetQRImageWH, and only then is QRImageWH
                                // deleted.
                                object value = key?.GetValue(oldKey);
                                // The new value is written before the old one is deleted, and a
                                // value that fails to parse keeps the old value in place.
                                if (!SetValueToNewKey(oldKey, value.ToString()))
                                {
                                    continue;
                                }
                                // 删除旧的
                                try
                                {
                                    // A delete failure is only written to the console, so the old
                                    // name can remain and is processed again on a later call.
                                    key?.DeleteValue(oldKey);
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine("DeleteValue " + e.ToString() + " ");
                                }
                            }
                        }

                        // This old value is dropped without being copied anywhere.
                        string oldRemind = "RemindLaterAt";
                        // Presence is checked first because DeleteValue(name) throws when the
                        // value does not exist.
                        if (valueNames.Contains(oldRemind))
                        {
                            try
                            {
                                key?.DeleteValue(oldRemind);
                            }
                            catch (Exception e)
                            {
                                Console.WriteLine("DeleteValue " + e.ToString() + " ");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures opening or reading the key are reported and the migration stops at that
                // point.
                Common.Utils.UploadHandleError("PersistenceProvider", "RenameRegistryKey", ex);
            }
        }

        /// <summary>
        /// Maps an old value name to its typed setter; a parse failure is reported, that value
        /// is not written and false is returned.
        /// </summary>
        private bool SetValueToNewKey(string oldKey, string value)
        {
            try
            {
                // Old values go through the same typed setters as normal use, so their checks
                // apply: SetQRImageWH ignores 0 or less, yet this method still returns true and
                // the caller deletes the old value.
                if (string.IsNullOrEmpty(oldKey))
                {
                    return false;
                }
                if (value == null)
                {
                    return false;
                }

                if (oldKey == "LoginCredential")
                {
                    SetLoginCredential(value);
                }
                else if (oldKey == "CredentialStatus")
                {
                    // Boolean.Parse accepts only "True" or "False", ignoring case and surrounding
                    // spaces; any other text throws into the catch below.
                    SetCredentialStatus(Boolean.Parse(value));
                }
                else if (oldKey == "QRImageWH")
                {
                    SetQRImageWH(Double.Parse(value));
                }
                else if (oldKey == "QRMarRight")
                {
                    SetQRMarRight(Double.Parse(value));
                }
                else if (oldKey == "NspisLastTime")
                {
                    SetLastTime(long.Parse(value));
                }
                // A name outside the five handled ones writes nothing yet still returns true.
                return true;
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("PersistenceProvider", "SetValueToNewKey", ex);
                return false;
            }
        }

        public long GetLastTime()
        {
            try
            {
                // A missing key gives a null handle, which key?. turns into a null value and so
                // the default 0.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocation))
                {
                    object value = key?.GetValue(LastTimeValueName);

                    if (value != null)
                    {
                        // RegistryKey.SetValue stores a long as text, so it is parsed back from
                        // the string; unparseable text is reported and 0 returned.
                        return long.Parse(value.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "GetLastTime", ex);
            }

            return 0;
        }

        public void SetLastTime(long timestamp)
        {
            try
            {
                // CreateSubKey opens the key for writing and creates any missing part of the path.
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryLocation))
                {
                    key?.SetValue(LastTimeValueName, timestamp);
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "SetLastTime", ex);
            }
        }

        public string GetLoginCredential()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocation))
                {
                    object value = key?.GetValue(LoginCredentialValueName);
                    // Returns the stored text, or null when the key or value is missing.
                    if (value != null)
                    {
                        Tortabex.Common.Utils.LoggerDebug("LoginCredential is  exist");
                        return value.ToString();
                    }
                    else
                    {
                        Tortabex.Common.Utils.LoggerDebug("LoginCredential is not exist");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                // Read failures are reported and treated like a missing credential.
                Common.Utils.UploadHandleError("Registry", "LoginCredential", ex);
                return null;
            }
        }

        public void SetLoginCredential(string tokenStr)
        {
            try
            {
                // Null leaves any stored credential untouched, while an empty string is written as
                // is.
                if (tokenStr == null)
                {
                    return;
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryLocation))
                {
                    key?.SetValue(LoginCredentialValueName, tokenStr);
                    Tortabex.Common.Utils.LoggerDebug("LoginCredential set OK");
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "SetLoginCredential", ex);
            }
        }

        public bool GetCredentialStatus()
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocation))
                {
                    object value = key?.GetValue(CredentialStatusValueName);
                    if (value != null)
                    {
                        Tortabex.Common.Utils.LoggerDebug("CredentialStatus is  exist");
                        // The bool was stored as its text "True" or "False"; a missing or
                        // unreadable value counts as false.
                        return System.Boolean.Parse(value.ToString());
                    }
                    else
                    {
                        Tortabex.Common.Utils.LoggerDebug("CredentialStatus is not exist");
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "GetCredentialStatus", ex);
                return false;
            }
        }

        public void SetCredentialStatus(bool isInstall)
        {
            try
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryLocation))
                {
                    // RegistryKey.SetValue writes a bool as the string from ToString, which
                    // GetCredentialStatus parses back.
                    key?.SetValue(CredentialStatusValueName, isInstall);
                    Tortabex.Common.Utils.LoggerDebug("CredentialStatus set OK");
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "SetCredentialStatus", ex);
            }
        }

        public double GetQRImageWH()
        {
            // 150.0 is returned when nothing is stored or the stored text does not parse.
            double wh = 150.0;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocation))
                {
                    object value = key?.GetValue(QRImageWHValueName);

                    if (value != null)
                    {
                        // Double.Parse uses the current culture, as does the ToString inside
                        // SetValue, so a value written and read under the same culture
                        // round-trips; e.g. 180.5 is stored as "180.5" under a dot-decimal
                        // culture.
                        wh = Double.Parse(value.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "GetQRImageWH", ex);
            }

            return wh;
        }

        public void SetQRImageWH(double wh)
        {
            try
            {
                // Zero and negative sizes are ignored, which leaves the previously stored size in
                // place.
                if (wh <= 0)
                {
                    return;
                }
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryLocation))
                {
                    key?.SetValue(QRImageWHValueName, wh);
                    Tortabex.Common.Utils.LoggerDebug("SetQRImageWH set OK");
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "SetQRImageWH", ex);
            }
        }

        public double GetQRMarRight()
        {
            // Default margin is 0 when nothing valid is stored.
            double marRight = 0;
            try
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocation))
                {
                    object value = key?.GetValue(QRMarRightValueName);

                    if (value != null)
                    {
                        marRight = Double.Parse(value.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "GetQRMarRight", ex);
            }

            return marRight;
        }

        public void SetQRMarRight(double mar)
        {
            try
            {
                // Unlike the size, a margin of 0 is accepted; only negative values are ignored.
                if (mar < 0)
                {
                    return;
                }
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryLocation))
                {
                    key?.SetValue(QRMarRightValueName, mar);
                    Tortabex.Common.Utils.LoggerDebug("SetQRMarRight set OK");
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "SetQRMarRight", ex);
            }
        }

        public string GetDeviceId()
        {
            try
            {
                // The device id is read from RegistryLocationCommon, not RegistryLocation, so it
                // is kept apart from the other settings.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocationCommon))
                {
                    object value = key?.GetValue(DeviceIdValueName);
                    if (value != null)
                    {
                        Tortabex.Common.Utils.LoggerDebug("DeviceId is  exist");
                        return value.ToString();
                    }
                    else
                    {
                        Tortabex.Common.Utils.LoggerDebug("DeviceId is not exist");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "GetDeviceId", ex);
                return null;
            }
        }

        public void SetDeviceId(string deviceId)
        {
            try
            {
                // Null is ignored; any other string, including an empty one, replaces the stored
                // id.
                if (deviceId == null)
                {
                    return;
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryLocationCommon))
                {
                    key?.SetValue(DeviceIdValueName, deviceId);
                    Tortabex.Common.Utils.LoggerDebug("DeviceId set OK");
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "SetDeviceId", ex);
            }
        }

        public string GetUpdateInfoStr()
        {
            try
            {
                // Returns the stored update-info text unchanged, or null when it is absent or the
                // read fails.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocation))
                {
                    object value = key?.GetValue(UpdateInfoValueName);
                    if (value != null)
                    {
                        Tortabex.Common.Utils.LoggerDebug("UpdateInfo is  exist");
                        return value.ToString();
                    }
                    else
                    {
                        Tortabex.Common.Utils.LoggerDebug("UpdateInfo is not exist");
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "GetUpdateInfoStr", ex);
                return null;
            }
        }

        public void SetUpdateInfoStr(string infoStr)
        {
            try
            {
                // Null is ignored; any other text is stored as given and overwrites an earlier
                // value.
                if (infoStr == null)
                {
                    return;
                }

                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryLocation))
                {
                    key?.SetValue(UpdateInfoValueName, infoStr);
                    Tortabex.Common.Utils.LoggerDebug("UpdateInfo set OK");
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "SetUpdateInfoStr", ex);
            }
        }

        public void RemoveUpdateInfo()
        {
            try
            {
                // Write access is needed to delete; a missing key means there is nothing to
                // remove.
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryLocation, true))
                {
                    if (key != null)
                    {
                        string[] valueNames = key?.GetValueNames();

                        // Checked first because DeleteValue(name) throws when the value is absent,
                        // which would otherwise report an error in the normal empty state.
                        if (valueNames.Contains(UpdateInfoValueName))
                        {
                            key.DeleteValue(UpdateInfoValueName);
                            Tortabex.Common.Utils.LoggerDebug("UpdateInfo delete OK");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Utils.UploadHandleError("Registry", "RemoveUpdateInfo", ex);
            }
        }
    }
}
