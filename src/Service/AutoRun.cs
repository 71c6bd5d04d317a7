/*
 * Keeps a Windows Startup-folder shortcut to the running executable in step with an on/off
 * setting, using the Windows Script Host COM library to read and write .lnk files. SetMeAutoStart
 * lists the Startup folder's shortcuts whose target equals the current process's main-module path.
 * It then trims that list to one, creates a shortcut when none exist, or deletes them all. Any
 * exception during the switch is reported through Utils.UploadHandleError instead of being thrown.
 */
using IWshRuntimeLibrary;

using System;
using System.Collections.Generic;
using System.IO;

namespace Tortabex.Service
{
    public class AutoRun
    {
        /// <summary>
        /// File name, without .lnk, given to the Startup shortcut that SetMeAutoStart creates.
        /// </summary>
        private const string QuickName = "brivalin";
        //系统启动路径
        static string systemStartPath
        {
            get
            {
                // Resolved again on every access; this is the current user's Startup folder, whose
                // shortcuts Windows runs at sign-in.
                return Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            }
        }

        //本机应用路径
        static string appAllPath
        {
            // Main-module path of the current process, matched by exact string equality against
            // shortcut targets in GetQuickFromFolder.
            get {
                return System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
            }
        }

        //桌面路径
        static string desktopPath
        {
            get
            {
                return   Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory);
            }
        }

        /// <summary>
        /// With onOff true, one shortcut targeting this executable is kept or created; with false,
        /// every such shortcut is removed. Example: three matching shortcuts and onOff true keep
        /// the first path Directory.GetFiles returned and delete the other two, while zero matches
        /// create brivalin.lnk. A failure, such as a locked file, is reported and the remaining
        /// steps are skipped.
        /// </summary>
        public static void SetMeAutoStart(bool onOff = true)
        {
            try
            {
                if (onOff)
                {
                    List<string> quickPathList = GetQuickFromFolder(systemStartPath, appAllPath);
                    if (quickPathList.Count >= 2)
                    {
                        // The loop starts at 1 so that the first match stays as the single
                        // autostart entry.
                        for (int i = 1; i < quickPathList.Count; i++)
                        {
                            DeleteFile(quickPathList[i]);
                        }
                    }
                    else if (quickPathList.Count < 1)
                    {
                        // A brivalin.lnk that targets some other path was not counted above, so
                        // Save overwrites it with this target.
                        CreateShortcut(systemStartPath, QuickName, appAllPath);

                    }
                }
                else
                {
                    // Turning autostart off deletes every shortcut whose target is this
                    // executable, whatever its name, not only brivalin.lnk.
                    List<string> quickPathList = GetQuickFromFolder(systemStartPath, appAllPath);
                    if (quickPathList.Count >= 0)
                    {
                        for (int i = 0; i < quickPathList.Count; i++)
                        {
                            DeleteFile(quickPathList[i]);
                        }
                    }
                }

            }
            catch (Exception ex)
            {

                Tortabex.Common.Utils.UploadHandleError("AutoRun", "SetMeAutoStart", ex);
            }

        }


        /// <summary>
        /// 创建 快捷方式
        /// </summary>
        /// <param name="directory">快捷方式 所在的目录</param>
        /// <param name="shortcutName">快捷方式的名字</param>
        /// <param name="targetPath">应用完整路径</param>
        /// <returns>成功：true 失败：false</returns>
        static bool CreateShortcut(string directory, string shortcutName, string targetPath, string description = null, string iconLocation = null)
        {
            try
            {
                // Creating the folder first lets Save succeed even when the target folder does not
                // exist yet.
                if (!Directory.Exists(directory))//如果不存在就创建file文件夹　　　　　　 　　　　　　　　
                {
                    Directory.CreateDirectory(directory);
                }
                // For example, "brivalin" becomes "<Startup>\brivalin.lnk".
                var shortcutPath = Path.Combine(directory, string.Format("{0}.lnk", shortcutName));//把目录名和用户自定义的名字拼接成完整路径
                WshShell shell = new WshShell();
                // WshShell.CreateShortcut opens an existing .lnk at that path or prepares a new
                // one; nothing reaches the disk until Save.
                IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
                shortcut.TargetPath = targetPath;//应用程序完整路径　　　　　　 　　　　　　　　　
                // The executable's own folder becomes the working directory, so relative paths
                // resolve beside it when it is launched at sign-in.
                shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);//应用程序路径
                // Style 1 is the normal window.
                shortcut.WindowStyle = 1;//目标应用程序的窗口状态分为普通、最大化、最小化　　　　 　　　　　　　　　　　//用于设置快捷键（shortcutName）描述 　　　　　　 　　　　　　　　　
                shortcut.Description = description;
                //快捷键（shortcutName）的图标(为空设置为应用程序图标) 　　　　　　 　　　　　　　　　
                shortcut.IconLocation = string.IsNullOrWhiteSpace(iconLocation) ? targetPath : iconLocation;
                shortcut.Save();//必须调用Save方法 使设置生效　　　　　　 　　　　　　　　　
                return true;
            }
            catch (Exception ex)
            {
                Tortabex.Common.Utils.UploadHandleError("AutoRun", "CreateShortcut", ex);
            }
            return false;
        }
        /// <summary>
        /// 获取指定文件夹下指定应用的快捷方式路径
        /// </summary>
        /// <param name="directory">需要搜寻快捷方式的文件夹</param>
        /// <param name="targetPath">指定的应用名称可以用应用的全名，或者只输入应用名称(不带exe)</param>
        /// <returns>指定应用的快捷方式路径</returns>
        static List<string> GetQuickFromFolder(string directory, string targetPath)
        {
            List<string> quickPath = new List<string>();
            quickPath.Clear();
            // Only the top level is searched; a missing folder makes GetFiles throw, and the
            // exception reaches SetMeAutoStart's catch.
            string[] paths = Directory.GetFiles(directory, "*.lnk");//找出当前文件夹所有快捷方式的路径
            if (paths == null || paths.Length < 1)
            {
                return quickPath;
            }
            for (int i = 0; i < paths.Length; i++)
            {

                // String == compares ordinally and case-sensitively, so a target must match the
                // process path character for character to count.
                if (GetAppPathFromQuick(paths[i]) == targetPath)
                {
                    quickPath.Add(paths[i]);
                }
            }
            return quickPath;
        }
        /// <summary>
        /// 通过快捷方式 获取应用路径
        /// </summary>
        /// <param name="shortcutPath">快捷方式的绝对路径(带后缀名.lnk)</param>
        /// <returns>成功：返回应用的全路径 失败：返回空字符串</returns>
        static string GetAppPathFromQuick(string shortcutPath)
        {
            // A missing file yields an empty string, which never equals a real process path, so
            // that file is not counted.
            if (System.IO.File.Exists(shortcutPath))
            {
                WshShell shell = new WshShell();
                var shortCutObject = (IWshShortcut)shell.CreateShortcut(shortcutPath);
                return shortCutObject.TargetPath;
            }

            return "";
        }
        /// <summary>
        /// Here it only receives .lnk paths from GetQuickFromFolder; a path whose attributes equal
        /// FileAttributes.Directory is removed with all its contents.
        /// </summary>
        static void DeleteFile(string path)
        {
            if (System.IO.File.GetAttributes(path) == FileAttributes.Directory)
            {
                System.IO.Directory.Delete(path, true);
            }
            else
            {
                System.IO.File.Delete(path);

            }
        }


    }


}
