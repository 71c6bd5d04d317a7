/*
 * Writes a text under a file name into the output directory and, when they exist, into its "data"
 * and "index" subdirectories. Each location uses a mode number read from GlobalValues: 0 creates
 * an empty file, 1 writes the text in Shift JIS, -1 skips the location, and any other value counts
 * as a failure. SaveToTxt finds the subdirectories through GetDataIndexDir and saves to output,
 * then data, then index. It returns true only if every attempted save succeeds. Exceptions are
 * reported through Utils.UploadHandleError and become false or null, and CheckDirIsOK applies the
 * same mode numbers to a directory-existence check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Tortabex.Common;

namespace Tortabex.Service
{
    public class RegService
    {
        public static bool SaveToTxt(string txt, string txtName, string preId)
        {
            try
            {
                // A null or empty text or name returns false before any directory is read or
                // written.
                if (string.IsNullOrEmpty(txt) || string.IsNullOrEmpty(txtName))
                {
                    return false;
                }

                string outPath = Tortabex.Common.GlobalValues.OutputDirPath;

                string dataPath = "";
                string indexPath = "";
                // A null result (the lookup threw) leaves both paths empty, so only the output
                // directory is written.
                var result = GetDataIndexDir(outPath);
                if (result != null && result.Count == 2)
                {
                    dataPath = result[0];
                    indexPath = result[1];
                }

                bool allSaved = SaveToDirWithNameTxt(outPath, txtName, txt, GlobalValues.JahisOutput);
                Console.WriteLine($"output result = {allSaved}");
                if (dataPath != "")
                {
                    // The && short-circuits, so once a save has failed, later directories are not
                    // written at all; for example, if the output save fails, data and index are
                    // skipped and false is returned.
                    allSaved = allSaved && SaveToDirWithNameTxt(dataPath, txtName, txt, GlobalValues.JahisData);
                    Console.WriteLine($"data result = {allSaved}");
                }
                if (indexPath != "")
                {
                    allSaved = allSaved && SaveToDirWithNameTxt(indexPath, txtName, txt, GlobalValues.JahisIndex);
                    Console.WriteLine($"index result = {allSaved}");
                }
                Console.WriteLine($"dest result = {allSaved}");
                return allSaved;

            }
            catch (Exception e)
            {
                Utils.UploadHandleError("RegService", "SaveToTxtWithNewMethod", e);
            }
            return false;
        }

        private static bool SaveToDirWithNameTxt(string dirPath, string txtName, string txt, int dataIndexType)
        {
            try
            {
                bool result = true;

                switch (dataIndexType)
                {
                    case 0:
                        // Mode 0 creates the file or truncates it to zero bytes and ignores txt;
                        // Dispose closes the handle that File.Create opens.
                        System.IO.File.Create(Path.Combine(dirPath, txtName)).Dispose();
                        break;
                    case 1:
                        // The false argument overwrites any existing file, and WriteLine adds a
                        // line terminator after txt.
                        using (StreamWriter sw = new StreamWriter(Path.Combine(dirPath, txtName), false, System.Text.Encoding.GetEncoding("shift_jis")))
                        {
                            sw.WriteLine(txt);
                        }
                        break;
                    // Mode -1 writes nothing but still reports success, so a skipped location
                    // never fails the overall save.
                    case -1:
                        break;
                    default:
                        result = false;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("RegService", "SaveToDirWithNameTxt", e);
            }
            return false;
        }



        /// <summary>
        /// Returns [dataPath, indexPath], with an entry left empty when no matching subdirectory
        /// exists. It returns null when outPath is missing or unreadable, because GetDirectories
        /// throws in that case.
        /// </summary>
        public static List<string> GetDataIndexDir(string outPath)
        {
            try
            {
                DirectoryInfo root = new DirectoryInfo(outPath);
                var dirInfos = root.GetDirectories();
                string dataPath = "";
                string indexPath = "";
                foreach (var item in dirInfos)
                {
                    // The match ignores case through ToLower; if more than one entry matches, the
                    // last one enumerated is kept.
                    if (item.Name.ToLower().Equals("data"))
                        dataPath = item.FullName;
                    if (item.Name.ToLower().Equals("index"))
                        indexPath = item.FullName;
                }

                return new List<string>() { dataPath, indexPath };
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("RegService", "GetDataIndexDir", e);
            }
            return null;
        }

        public static bool CheckDirIsOK(string dirPath, int type)
        {
            try
            {
                bool result = true;
                switch (type)
                {
                    // Mode -1 passes whatever dirPath is, in line with the save step skipping that
                    // location.
                    case -1:

                        break;
                    case 0:
                    case 1:
                        if (!System.IO.Directory.Exists(dirPath))
                        {
                            result = false;
                        }
                        break;
                    default:
                        result = false;
                        break;
                }

                return result;
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("RegService", "CheckDirIsOK", e);
            }
            return false;
        }

    }
}
