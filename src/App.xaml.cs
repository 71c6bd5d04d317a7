using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using Tortabex.Common;
using Tortabex.Persistence;
using Tortabex.Service;

namespace Tortabex
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        public App()
        {
            // Registered in the constructor so UI-thread exceptions from startup onward are logged
            // and shown, and end the app.
            Application.Current.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
        }

        private void Current_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Utils.LoggerDebug(e.Exception.ToString());
            MessageBox.Show(e.Exception.ToString());
            Utils.ApplicationShutDown();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            try
            {
                //start repeated
                string pname = System.IO.Path.GetFileNameWithoutExtension(Process.GetCurrentProcess().MainModule.ModuleName);
                Process[] ps = Process.GetProcessesByName(pname);

                Process myProcess = System.Diagnostics.Process.GetCurrentProcess();
                Utils.LoggerDebug(string.Format("PName = {0}, Process id = {1}", pname, myProcess.Id.ToString()));

                // The list holds every process with this file name, this one included, so more
                // than one means another copy is already running.
                if (ps.Length > 1)
                {
                    Utils.LoggerDebug("OnStartUp,has more process,MainWindow  will show");
                    // Errors while reaching the other window are ignored so that the shutdown
                    // below always happens.
                    try
                    {
                        Utils.LoggerDebug("Start FindWindow");
                        IntPtr hwnd = FindWindow(null, "brivalin");
                        if (hwnd == IntPtr.Zero)
                        {
                            Utils.LoggerDebug("FindWindow fail");
                        }
                        else
                        {
                            Utils.LoggerDebug("FindWindow success");
                            // Message 0x112 goes to the window titled "brivalin", which is taken
                            // to be the running copy. If no window is found this is only logged,
                            // and this copy still shuts down.
                            SendMessage(hwnd, 0x112, 12, 0);
                        }
                    }
                    catch
                    {
                    }

                    Utils.LoggerDebug("Shutdown-----");
                    Utils.ApplicationShutDown();
                    return;
                }
                //end repeated

                double envWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;

                string splashImgPath = "";

                // For example, width 1280 uses small, 1600 uses middle, and 1920 or more uses
                // large.
                if (envWidth <= 1280)
                {
                    splashImgPath = "/Resources/Imgs/img_splashScreen_small.png";
                }
                else if (envWidth > 1280 && envWidth < 1920)
                {
                    splashImgPath = "/Resources/Imgs/img_splashScreen_middle.png";
                }
                else
                {
                    splashImgPath = "/Resources/Imgs/img_splashScreen_large.png";
                }
                Utils.LoggerDebug(string.Format("screenWidth = {0} splashImgPath = {1}", envWidth, splashImgPath));

                SplashScreen ss = new SplashScreen(splashImgPath);
                // Show(false) does not close the splash by itself; Close below fades it out over 2
                // seconds.
                ss.Show(false);

                int delayClose = 2;
                ss.Close(new TimeSpan(0, 0, delayClose));

                base.OnStartup(e);
                // The error window stays topmost only while this app is active.
                Deactivated += App_Deactivated;
                Activated += App_Activated;

                // Waits longer than the 2-second splash fade before the storage steps run.
                Utils.Delay(2500);//2.5sec

                // The old files are copied before storage is set up and keys renamed, so later
                // reads see the moved data.
                Utils.CopyFileFromAppdataToProgramData();

                PersistenceUtils.Init();
                PersistenceUtils.RenameRegistryKey(); //rename config Key's value

                Utils.RemoveUnnecessaryDirInProgramData();

                // Autostart is set again on every launch.
                AutoRun.SetMeAutoStart(true);
                Utils.LoggerDebug(string.Format("App Launch,ver = {0}", Application.ResourceAssembly.GetName().Version));

                Utils.GetCpuMem();

                AutoCheckUpdate.InitUpdate();
                string loginCredential = PersistenceUtils.GetLoginCredential();
                if (loginCredential == null)//null mean registry value in not exist
                {
                    Utils.LoggerDebug("loginCredential  is not exist");

                    SerializableModel serializableModel = SerializeAction.BackSerialize();
                    if (serializableModel != null)
                    {
                        Utils.LoggerDebug("Launch,SerializableModel is available");

                        // A stored size of 0 counts as unset and falls back to 150.
                        GlobalValues.QRImageWH = (serializableModel.QRImageWH != 0) ? serializableModel.QRImageWH : 150;
                        GlobalValues.MarRight = serializableModel.MarRight;
                        PersistenceUtils.SetQRImageWHAndMarginRight(GlobalValues.QRImageWH, GlobalValues.MarRight);


                        PersistenceUtils.SetCredentialStatus(serializableModel.InstallCerState);
                        if (serializableModel.UserInfo != null && !string.IsNullOrEmpty(serializableModel.UserInfo.token_type) && !string.IsNullOrEmpty(serializableModel.UserInfo.access_token))
                        {
                            GlobalValues.TokenStr = serializableModel.UserInfo.token_type + " " + serializableModel.UserInfo.access_token;
                            PersistenceUtils.SetLoginCredential(GlobalValues.TokenStr);

                            // The old config.dat is deleted only after the token has been written
                            // to the new storage. A failed delete is only logged.
                            string hashOldConfigFilePath = Path.Combine(Utils.GetTortabexInProgramDataPath(), "config.dat");
                            //delete hash old config.dat
                            if (File.Exists(hashOldConfigFilePath))
                            {
                                try
                                {
                                    File.Delete(hashOldConfigFilePath);
                                    Utils.LoggerDebug(hashOldConfigFilePath + " delete OK");
                                }
                                catch (Exception ex)
                                {
                                    Utils.LoggerDebug(string.Format("{0} delete fail, e is {1}", hashOldConfigFilePath, ex));
                                }
                            }
                        }

                        // Needs only a non-null access_token, which is a looser test than the one
                        // that stored the credential above.
                        if (serializableModel.UserInfo != null && serializableModel.UserInfo.access_token != null)
                        {
                            Utils.LoggerDebug("Launch, access_token is available");

                            try
                            {
                                // The folder settings are sent only when an input path exists; the
                                // output path is sent even if it is empty.
                                if (!string.IsNullOrEmpty(serializableModel.InputDirPath))
                                {
                                    Utils.LoggerDebug(string.Format("In config.dat,inputDirPath is {0},outputDirPath is {1}, qrIndexMode is {2}", serializableModel.InputDirPath, serializableModel.OutputDirPath, serializableModel.QRIndexMode));

                                    Dictionary<string, object> dicUpdateMerchantInfoParams = new Dictionary<string, object>();

                                    dicUpdateMerchantInfoParams["path_source"] = serializableModel.InputDirPath;
                                    dicUpdateMerchantInfoParams["path_destination"] = serializableModel.OutputDirPath;
                                    dicUpdateMerchantInfoParams["switch_show_qr_mode"] = serializableModel.QRIndexMode;

                                    // Blocks the UI thread until the request finishes. A null
                                    // result is logged as a failure, and startup goes on either
                                    // way.
                                    if (NetworkApi<List<NoneResult>>.Instance.RequestData(Config.kUpdateMerchantInfo(), dicUpdateMerchantInfoParams).Result.result != null)
                                    {
                                        Common.Utils.LoggerDebug("In app launch,updateMerchantInfo success");
                                    }
                                    else
                                    {
                                        Common.Utils.LoggerDebug("In app launch,updateMerchantInfo faild");
                                    }
                                }
                                else
                                {
                                    Utils.LoggerDebug("In config.dat,inputDirPath  is empty");
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failed upload of the folder settings does not stop the next
                                // window from opening.
                                Utils.UploadHandleError("App launch", "upload input output error", ex);
                            }

                            Utils.ToCredentialOrMainWindow();
                        }
                        else
                        {
                            Utils.LoggerDebug("Launch, userInfo or access_token is null,LoginWindow show");
                            ToLoginWindow();
                        }
                    }
                    else
                    {
                        Utils.LoggerDebug("Launch, serializableModel is null,LoginWindow show");
                        ToLoginWindow();
                    }
                }
                else
                {
                    // A credential is already stored, so the QR size and margin also come from
                    // current storage, not from the old file.
                    GlobalValues.QRImageWH = PersistenceUtils.GetQRImageWH();
                    GlobalValues.MarRight = PersistenceUtils.GetQRMarRight();

                    if (loginCredential.Length == 0)
                    {
                        Utils.LoggerDebug("Launch, LoginCredential is empty ,LoginWindow show");
                        ToLoginWindow();
                    }
                    else
                    {
                        Utils.LoggerDebug("Launch, LoginCredential is OK ");

                        GlobalValues.TokenStr = loginCredential;

                        Utils.ToCredentialOrMainWindow();
                    }
                }

                Utils.LoggerDebug("DeviceInfo is " + Newtonsoft.Json.JsonConvert.SerializeObject(GlobalValues.DeviceInfo));
            }
            catch (Exception ex)
            {
                // Startup errors are uploaded and shown, but the app is not shut down here.
                Utils.UploadHandleError("In App", "OnStartup", ex);

                MessageBox.Show(ex.ToString());
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            Console.WriteLine("Current_Exit -------------------------");

            // Size and margin are written back only when flagged as changed, and the flag is then
            // cleared.
            if (Config.QRlocationChange)
            {
                Utils.LoggerDebug("On application exit event,QRlocationChange is true,to serialize");
                PersistenceUtils.SetQRImageWHAndMarginRight(GlobalValues.QRImageWH, GlobalValues.MarRight);
                Config.QRlocationChange = false;
            }

            Utils.LoggerDebug(string.Format("Application exit event, e = {0}", e.ApplicationExitCode));
        }

        private void ToLoginWindow()
        {
            try
            {
                LoginWindow dlg = new LoginWindow();
                dlg.Show();
                dlg.Activate();
            }
            catch (Exception e)
            {
                Utils.UploadHandleError("App", "ToLoginWindow", e);
            }
        }

        private void App_Activated(object sender, EventArgs e)
        {
            Utils.SetErrorWindowTopMost(true);
        }

        private void App_Deactivated(object sender, EventArgs e)
        {
            Utils.SetErrorWindowTopMost(false);
        }

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [System.Runtime.InteropServices.DllImport("User32.dll")]
        static extern int SendMessage(IntPtr hWnd, // handle to destination window
       int Msg, // message
       int wParam, // first message parameter
       int lParam // second message parameter
       );
    }
}
