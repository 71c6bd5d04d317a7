using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Tortabex.Models;

namespace Tortabex.Common
{
    /// <summary>
    /// Settings snapshot of older versions, kept in ProgramData config.dat.
    /// </summary>
    [Serializable]
    public class SerializableModel
    {
        public UserInfoModel UserInfo;
        public string InputDirPath;
        public string OutputDirPath;
        public int QRIndexMode;
        public bool InstallCerState;
        public double QRImageWH;
        public double MarRight;
    }

    /// <summary>
    /// Reads the old config.dat for the migration at launch.
    /// </summary>
    public static class SerializeAction
    {
        /// <summary>
        /// Null when there is no readable config.dat.
        /// </summary>
        public static SerializableModel BackSerialize()
        {
            string filePath = Path.Combine(Utils.GetTortabexInProgramDataPath(), "config.dat");
            if (!File.Exists(filePath))
            {
                return null;
            }
            try
            {
                using (FileStream fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Binder = new SerializableModelBinder();
                    return (SerializableModel)binaryFormatter.Deserialize(fileStream);
                }
            }
            catch (Exception ex)
            {
                Utils.UploadHandleError("SerializeAction", "BackSerialize", ex);
                return null;
            }
        }

        /// <summary>
        /// Only allows the snapshot and the user info it holds.
        /// </summary>
        private sealed class SerializableModelBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                if (typeName == typeof(SerializableModel).FullName)
                {
                    return typeof(SerializableModel);
                }
                if (typeName == typeof(UserInfoModel).FullName)
                {
                    return typeof(UserInfoModel);
                }
                throw new SerializationException("Unexpected type: " + typeName);
            }
        }
    }
}
