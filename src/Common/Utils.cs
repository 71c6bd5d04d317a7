using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows.Threading;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using Tortabex.Models;
using Tortabex.Service;

namespace Tortabex.Common
{
    /// <summary>
    /// App-wide helpers: logging, ProgramData paths, times, and (in the other part files) the
    /// windows and the folder checks.
    /// </summary>
    public static partial class Utils
    {
        private static readonly Logger logger = LogManager.GetLogger("Tortabex");

        public static void LoggerDebug(string msg)
        {
            logger.Debug(msg);
        }

        /// <summary>
        /// Logs an error (or a notable event) with where it happened; the log files reach the
        /// server when it asks for them (UploadLogFiles).
        /// </summary>
        public static void UploadHandleError(string module, string func, Exception e)
        {
            logger.Error(e, "{0}.{1}", module, func);
        }

        /// <summary>
        /// Per-user registry key of the settings (under HKCU).
        /// </summary>
        public static string GetRegistryLocation()
        {
            return "Software\\BrileTia\\Tortabex";
        }

        /// <summary>
        /// The app's ProgramData folder (created when missing).
        /// </summary>
        public static string GetTortabexInProgramDataPath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tortabex");
            Directory.CreateDirectory(path);
            return path;
        }

        public static string GetLogDirPath()
        {
            return Path.Combine(GetTortabexInProgramDataPath(), "Logs");
        }

        public static string GetDestDir()
        {
            return OCRRegService.Instance.GetDestDir();
        }

        /// <summary>
        /// Older versions kept their files in the user's AppData; those not yet in ProgramData
        /// are copied there.
        /// </summary>
        public static void CopyFileFromAppdataToProgramData()
        {
            try
            {
                string oldPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Tortabex");
                if (!Directory.Exists(oldPath))
                {
                    return;
                }
                string newPath = GetTortabexInProgramDataPath();
                foreach (string file in Directory.GetFiles(oldPath))
                {
                    string dest = Path.Combine(newPath, Path.GetFileName(file));
                    if (!File.Exists(dest))
                    {
                        File.Copy(file, dest);
                        LoggerDebug("Copy " + file + " to " + dest);
                    }
                }
            }
            catch (Exception e)
            {
                UploadHandleError("Utils", "CopyFileFromAppdataToProgramData", e);
            }
        }

        /// <summary>
        /// SplitPdf holds only the pages of files being handled; what is left from an earlier run
        /// is removed at launch.
        /// </summary>
        public static void RemoveUnnecessaryDirInProgramData()
        {
            try
            {
                string splitPath = Path.Combine(GetTortabexInProgramDataPath(), "SplitPdf");
                if (Directory.Exists(splitPath))
                {
                    Directory.Delete(splitPath, true);
                }
            }
            catch (Exception e)
            {
                UploadHandleError("Utils", "RemoveUnnecessaryDirInProgramData", e);
            }
        }

        /// <summary>
        /// Waits ms; on a thread with a dispatcher (the UI) the dispatcher keeps running meanwhile.
        /// </summary>
        public static void Delay(int ms)
        {
            Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
            if (dispatcher == null)
            {
                Thread.Sleep(ms);
                return;
            }
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timer = new DispatcherTimer(DispatcherPriority.Normal, dispatcher) { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                frame.Continue = false;
            };
            timer.Start();
            Dispatcher.PushFrame(frame);
        }

        public static void GetCpuMem()
        {
            try
            {
                using (var searcher = new ManagementObjectSearcher("SELECT Name, NumberOfCores FROM Win32_Processor"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        LoggerDebug($"CPU = {obj["Name"]}, cores = {obj["NumberOfCores"]}");
                    }
                }
                using (var searcher = new ManagementObjectSearcher("SELECT TotalVisibleMemorySize, FreePhysicalMemory FROM Win32_OperatingSystem"))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        LoggerDebug($"Memory total = {obj["TotalVisibleMemorySize"]} KB, free = {obj["FreePhysicalMemory"]} KB");
                    }
                }
            }
            catch (Exception e)
            {
                UploadHandleError("Utils", "GetCpuMem", e);
            }
        }

        public static void GetCpuMemNow(string tag)
        {
            Process process = Process.GetCurrentProcess();
            LoggerDebug($"{tag}: working set = {process.WorkingSet64 / 1024 / 1024} MB, GC = {GC.GetTotalMemory(false) / 1024 / 1024} MB");
        }

        public static string GetVersionStr()
        {
            return "Ver " + typeof(Utils).Assembly.GetName().Version.ToString(3);
        }

        /// <summary>
        /// ms since 1970 of the time.
        /// </summary>
        public static long GetCreationTimestamp(DateTime t)
        {
            return new DateTimeOffset(t).ToUnixTimeMilliseconds();
        }

        public static long GetTimeStamp()
        {
            return DateTimeOffset.Now.ToUnixTimeMilliseconds();
        }

        public static string GetCurrentTime()
        {
            return DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>
        /// The time as it may stand in a file name.
        /// </summary>
        public static string GetCurrentTimeFormat()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss");
        }

        /// <summary>
        /// Name and last write time of the file, as one key.
        /// </summary>
        public static string GetNameTimeStamp(FileInfo f)
        {
            return f.Name + "_" + GetCreationTimestamp(f.LastWriteTime);
        }

        /// <summary>
        /// True while another process still holds the file (e.g. the scanner is writing it).
        /// </summary>
        public static bool IsFileLocked(string path)
        {
            try
            {
                using (File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
        }

        /// <summary>
        /// [hospital name, patient name] from a JAHIS prescription text: record 1 (medical
        /// institution) holds the name in its 5th field, record 11 (patient) in its 3rd.
        /// </summary>
        public static string[] ParseHospitalPatientWithJahisValue(string jahis)
        {
            string[] result = new string[] { "", "" };
            if (string.IsNullOrEmpty(jahis))
            {
                return result;
            }
            foreach (string line in jahis.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] fields = line.Split(',');
                if (fields[0] == "1" && fields.Length > 4)
                {
                    result[0] = fields[4];
                }
                else if (fields[0] == "11" && fields.Length > 2)
                {
                    result[1] = fields[2];
                }
            }
            return result;
        }

        /// <summary>
        /// Zips the log files of the dates the server asks for (yyyy-MM-dd, one zip a date) and
        /// uploads them.
        /// </summary>
        public static void UploadLogFiles(List<string> logDates)
        {
            if (logDates == null)
            {
                return;
            }
            foreach (string date in logDates)
            {
                try
                {
                    string[] files = Directory.Exists(GetLogDirPath()) ? Directory.GetFiles(GetLogDirPath(), date + "*.log") : new string[0];
                    if (files.Length == 0)
                    {
                        continue;
                    }
                    string zipPath = Path.Combine(Path.GetTempPath(), "tortabex_log_" + date + ".zip");
                    using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipPath)))
                    {
                        foreach (string file in files)
                        {
                            zip.PutNextEntry(new ZipEntry(Path.GetFileName(file)));
                            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                            {
                                stream.CopyTo(zip);
                            }
                        }
                    }
                    Dictionary<string, object> par = new Dictionary<string, object>() { { "date", date } };
                    var response = NetworkApi<UploadLogResult>.Instance.UploadFile(Config.kUploadLogURL(), par, zipPath, isUploadLog: true).Result;
                    LoggerDebug($"UploadLogFiles {date}, code = {response.code}");
                    File.Delete(zipPath);
                }
                catch (Exception e)
                {
                    UploadHandleError("Utils", "UploadLogFiles", e);
                }
            }
        }
    }
}
