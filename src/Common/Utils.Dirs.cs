using System;
using System.IO;

namespace Tortabex.Common
{
    /// <summary>
    /// Folder checks of the settings page and the folder dialog: each returns "" when the folder
    /// is fine, else the message to show.
    /// </summary>
    public static partial class Utils
    {
        private static string CheckDirExists(string path, string emptyMessage)
        {
            if (string.IsNullOrEmpty(path))
            {
                return emptyMessage;
            }
            if (!Directory.Exists(path))
            {
                return I18nStrings.DirNotExist;
            }
            try
            {
                Directory.GetFiles(path);
            }
            catch (Exception)
            {
                return I18nStrings.DirNoPermission;
            }
            return "";
        }

        public static string CheckInputDir(string path)
        {
            return CheckDirExists(path, I18nStrings.InputDirEmpty);
        }

        public static string CheckInputPathError(string path)
        {
            return CheckInputDir(path);
        }

        public static string CheckOutputDir(string path)
        {
            return CheckDirExists(path, I18nStrings.OutputDirEmpty);
        }

        /// <summary>
        /// Index mode (1) writes the text files and their data\ and index\ copies into the output
        /// folder, so there it must also be writable; QR mode (0) only needs it to exist.
        /// </summary>
        public static string CheckOutPathQrIndexModeError(string path, int qrIndexMode)
        {
            string error = CheckOutputDir(path);
            if (error != "" || qrIndexMode != 1)
            {
                return error;
            }
            try
            {
                string probe = Path.Combine(path, ".tortabex_" + Guid.NewGuid().ToString("N"));
                File.WriteAllText(probe, "");
                File.Delete(probe);
                return "";
            }
            catch (Exception)
            {
                return I18nStrings.OutputIndexModeError;
            }
        }

        public static string CheckOutputQRIndexModeBackErrorStr(string path, int qrIndexMode)
        {
            return CheckOutPathQrIndexModeError(path, qrIndexMode);
        }

        public static bool CheckInputOutputQRIndexAllRight(string input, string output, int qrIndexMode)
        {
            return CheckInputDir(input) == "" && CheckOutPathQrIndexModeError(output, qrIndexMode) == "";
        }

        /// <summary>
        /// The NSIPS folder is optional: an empty path is fine.
        /// </summary>
        public static string CheckNsipsPath(string path)
        {
            return string.IsNullOrEmpty(path) ? "" : CheckDirExists(path, "");
        }

        public static string CheckPreZipDir(string path)
        {
            return CheckDirExists(path, I18nStrings.PreZipDirEmpty);
        }

        public static string CheckPreZipPathError(string path)
        {
            return CheckPreZipDir(path);
        }

        /// <summary>
        /// Moves the year\month\day archive folders from the old pre-zip folder into the new one;
        /// a zip already in the new place is kept.
        /// </summary>
        public static void MovePreZipToNewPath(string oldDir, string newDir)
        {
            try
            {
                if (string.IsNullOrEmpty(oldDir) || string.IsNullOrEmpty(newDir) || !Directory.Exists(oldDir))
                {
                    return;
                }
                foreach (string file in Directory.GetFiles(oldDir, "*.zip", SearchOption.AllDirectories))
                {
                    string dest = Path.Combine(newDir, file.Substring(oldDir.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(dest));
                    if (!File.Exists(dest))
                    {
                        File.Move(file, dest);
                    }
                }
                LoggerDebug($"MovePreZipToNewPath {oldDir} -> {newDir}");
            }
            catch (Exception e)
            {
                UploadHandleError("Utils", "MovePreZipToNewPath", e);
            }
        }
    }
}
