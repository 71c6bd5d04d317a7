/*
 * Carries change-log text and a version across an application update. SaveUpdateInfoToAppdata
 * stores the pair as JSON through PersistenceUtils; GetUpdateInfoModel reads and then removes that
 * string, or else reads and deletes an older binary update.dat file. ShowUpdateInfo calls it and
 * shows the text in a message box only when the saved version equals the running assembly version.
 * Because each read removes what it finds, the saved info is consumed by a single read.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using Tortabex.Common;
using Tortabex.Persistence;

namespace Tortabex.Models
{
    /// <summary>
    /// Marked Serializable, which BinaryFormatter requires to read the legacy file into this type.
    /// </summary>
    [Serializable]
    public class UpdateInfoModel
    {
        public string ChangelogURL { get; set; }

        public string CurrentVersion { get; set; }

        /// <summary>
        /// This is the only constructor, so Newtonsoft.Json uses it; its parameter names do not
        /// match the JSON property names, so it passes null and then fills both values through the
        /// public setters.
        /// </summary>
        public UpdateInfoModel(string changeLog, string version)
        {
            ChangelogURL = changeLog;
            CurrentVersion = version;
        }

    }

    public class UpdateInfoUtils
    {
        /// <summary>
        /// 展示升级信息
        /// </summary>
        public static void ShowUpdateInfo()
        {
            try
            {
                UpdateInfoModel updateInfo = GetUpdateInfoModel();

                if (updateInfo != null && !string.IsNullOrEmpty(updateInfo.ChangelogURL) && !string.IsNullOrEmpty(updateInfo.CurrentVersion))
                {
                    Version assemblyVersion = System.Windows.Application.ResourceAssembly.GetName().Version;
                    Console.WriteLine("version = {0}", assemblyVersion.ToString());
                    if (assemblyVersion.ToString() == updateInfo.CurrentVersion)      //如果相等表示升级，不相等则是重装应用
                    {
                        MessageBox.Show(System.Windows.Application.Current.MainWindow, updateInfo.ChangelogURL, I18nStrings.UpdateSuccessTip, MessageBoxButton.OK);
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures are logged and reported, never rethrown, so the caller always
                // continues.
                Console.WriteLine("showUpdate,Error = {0}", ex.ToString());
                Utils.UploadHandleError("UpdateInfo", "ShowUpdateInfo", ex);
            }
        }
        /// <summary>
        /// 保存升级相关的信息，退出AppdataBroadcastServer服务时；
        /// </summary>
        public static void SaveUpdateInfoToAppdata(string changeLog, string version)
        {

            try
            {
                // A failure here is reported and the info is simply not saved.
                PersistenceUtils.SetUpdateInfoStr(Newtonsoft.Json.JsonConvert.SerializeObject(new UpdateInfoModel(changeLog, version)));

            }
            catch (Exception ex)
            {
                Console.WriteLine("升级信息保存---失败 {0}", ex.ToString());
                Utils.UploadHandleError("UpdateInfo", "SaveUpdateInfoToAppdata", ex);
            }
        }

        public static UpdateInfoModel GetUpdateInfoModel()
        {
            try
            {
                //都采用string格式的文本的方式在注册表中保存
                string updateInfoStr = PersistenceUtils.GetUpdateInfoStr();

                // A stored JSON string takes precedence over the legacy file; the string is
                // removed only after it parses, and the file is not consulted in that case.
                if (!string.IsNullOrEmpty(updateInfoStr))
                {
                    UpdateInfoModel updateInfoModel = Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateInfoModel>(updateInfoStr);
                    PersistenceUtils.RemoveUpdateInfoStr();

                    return updateInfoModel;
                }
                else
                {
                    //适配老版本的升级信息的格式
                    string filePath = Path.Combine(Utils.GetTortabexInProgramDataPath(), "update.dat");
                    // Legacy path: read update.dat with a binder that admits only UpdateInfoModel,
                    // log the result, then delete the file so it is read once.
                    if (File.Exists(filePath))
                    {
                        UpdateInfoModel updateInfoModel;
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            BinaryFormatter binaryFormatter = new BinaryFormatter();
                            binaryFormatter.Binder = new UpdateInfoBinder();
                            updateInfoModel = (UpdateInfoModel)binaryFormatter.Deserialize(fileStream);
                        }

                        Utils.LoggerDebug("Read from dat，UpdateInfoModel is " + Newtonsoft.Json.JsonConvert.SerializeObject(updateInfoModel) + " ");

                        // A failed delete is ignored; the info read is still returned.
                        try
                        {
                            File.Delete(filePath);
                        }
                        catch
                        {
                        }

                        return updateInfoModel;
                    }

                    return null;

                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(" 异常 =  {0}", ex.ToString());
                Utils.UploadHandleError("UpdateInfo", "GetUpdateInfoModel", ex);
                return null;
            }
        }

        /// <summary>
        /// Only allows the update info type to be read from the old file.
        /// </summary>
        private sealed class UpdateInfoBinder : SerializationBinder
        {
            /// <summary>
            /// Matches only on the full type name and ignores assemblyName; any other type throws,
            /// and GetUpdateInfoModel's catch turns that into null.
            /// </summary>
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(UpdateInfoModel).FullName)
                {
                    return typeof(UpdateInfoModel);
                }
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }
    }
}
