/*
 * Runs the folder setup dialog, which holds an input folder, an output folder and a QR index mode
 * of 0 or 1. Setting a path or the mode reruns the Utils checks and publishes the error texts
 * shown beside the fields, and the pickers check a chosen folder before storing it. Confirming
 * checks both paths again and posts the three values to the server behind a loading window. On a
 * non-null reply it copies them into GlobalValues and sends messages that start the service,
 * report the OK, refresh the QR mode and close the dialog window.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Tortabex.Common;
using Tortabex.Service;
using Tortabex.Views;

namespace Tortabex.ViewModels
{
    public class SelectDirDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// These hold whatever texts the Utils checks return for the current values.
        /// </summary>
        private String inputDirError = "";
        private String outputDirError = "";
        private String nsipsDirError = "";
        private String inputDirPath = "";
        private String outputDirPath = "";
        /// <summary>
        /// The constructor overwrites this default, and ChangeModeAction moves it between 0 and 1.
        /// </summary>
        private int qrIndexMode = 1;
        /// <summary>
        /// True from the start of a submit until the server reply has been handled on the
        /// dispatcher.
        /// </summary>
        private bool RequestState = false;//リクエストの状態。Yesは送信中。Noは送信完了。

        private RelayCommand<object> closeCommand;
        private RelayCommand selectInputCommand;
        private RelayCommand selectOutputCommand;
        private RelayCommand changeModeCommand;
        private RelayCommand<object> sureCommand;

        public string InputDirError
        {
            get => inputDirError;

            set
            {
                inputDirError = value;
                RaisePropertyChanged("InputDirError");
            }
        }
        public string OutputDirError
        {
            get => outputDirError;

            set
            {
                outputDirError = value;
                RaisePropertyChanged("OutputDirError");
            }
        }
        public string NsipsDirError
        {
            get => nsipsDirError;

            set
            {
                nsipsDirError = value;
                RaisePropertyChanged("NsipsDirError");
            }
        }

        public string InputDirPath
        {
            get => inputDirPath;
            set
            {
                inputDirPath = value;
                RaisePropertyChanged("InputDirPath");
                // Recomputed on every assignment, including the one made in the constructor.
                InputDirError = Utils.CheckInputPathError(inputDirPath);
            }
        }

        public string OutputDirPath
        {
            get => outputDirPath;
            set
            {
                outputDirPath = value;
                RaisePropertyChanged("OutputDirPath");
                // Output validation depends on QRIndexMode; changing the mode rechecks this error
                // too.
                OutputDirError = Utils.CheckOutPathQrIndexModeError(outputDirPath, QRIndexMode);
            }
        }



        public RelayCommand<object> CloseCommand
        {
            get
            {
                if (closeCommand == null)
                {
                    closeCommand = new RelayCommand<object>((t) => { CloseAction(t); }, false);
                }
                return closeCommand;
            }
        }

        /// <summary>
        /// The parameter must be the ContentControl that hosts this dialog. Its content is swapped
        /// for the again-dialog instead of the window being closed.
        /// </summary>
        private void CloseAction(object t)
        {
            Console.WriteLine("----------------CloseAction");
            ContentControl controller = t as ContentControl;
            controller.Content = new SelectDirAgainDialogView();
        }

        //InputDirの選択
        public RelayCommand SelectInputCommand
        {
            get
            {
                if (selectInputCommand == null)
                {
                    selectInputCommand = new RelayCommand(() => { SelectInputAction(); }, false);
                }
                return selectInputCommand;
            }
        }

        private void SelectInputAction()
        {
            Console.WriteLine("----------------SelectInputAction");

            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.Title = I18nStrings.MainInputNameTip;
            dialog.IsFolderPicker = true;//ファイル選択モードはフォルダに設定
            // Cancelling the picker leaves the current path and its error text untouched.
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                // An empty or null text from CheckInputDir means the folder is acceptable. Only
                // then is it stored, which reruns the field check in the setter.
                string ret = Utils.CheckInputDir(dialog.FileName);
                if (string.IsNullOrEmpty(ret))
                {
                    InputDirPath = dialog.FileName;
                }
                else
                {
                    //エラー表示
                    MessageBox.Show(Application.Current.MainWindow, ret);
                }
            }
        }

        //OutputDirの選択
        public RelayCommand SelectOutputCommand
        {
            get
            {
                if (selectOutputCommand == null)
                {
                    selectOutputCommand = new RelayCommand(() => { SelectOutputAction(); }, false);
                }
                return selectOutputCommand;
            }
        }

        private void SelectOutputAction()
        {
            Console.WriteLine("----------------SelectOutputAction");

            CommonOpenFileDialog dialog = new CommonOpenFileDialog();
            dialog.Title = I18nStrings.MainOutputNameTip;
            dialog.IsFolderPicker = true;//ファイル選択モードはフォルダに設定
            if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
            {
                string path = dialog.FileName;
                // The picker uses CheckOutputDir, which takes no mode; the mode-aware check runs
                // afterwards through the OutputDirPath setter.
                string ret = Utils.CheckOutputDir(path);
                if (string.IsNullOrEmpty(ret))
                {
                    OutputDirPath = path;
                }
                else
                {
                    //エラー表示
                    MessageBox.Show(Application.Current.MainWindow, ret );
                }
            }
        }

        public int QRIndexMode
        {
            get => qrIndexMode;
            set
            {
                qrIndexMode = value;
                RaisePropertyChanged("QRIndexMode");
                // Reads the path field directly, so a mode change revalidates the current output
                // folder without changing it.
                OutputDirError = Utils.CheckOutPathQrIndexModeError(outputDirPath, qrIndexMode);
            }
        }


        //値をクリックしてQRCode Indexを切り替え
        public RelayCommand ChangeModeCommand
        {
            get
            {
                if (changeModeCommand == null)
                {
                    changeModeCommand = new RelayCommand(() => { ChangeModeAction(); }, false);
                }
                return changeModeCommand;
            }
        }

        /// <summary>
        /// Toggles the mode: 0 becomes 1, and any other value, 2 for instance, becomes 0.
        /// </summary>
        public void ChangeModeAction()
        {
            if (QRIndexMode == 0)
            {
                QRIndexMode = 1;
            }
            else
            {
                QRIndexMode = 0;
            }
        }


        //確定ボタンを押す
        public RelayCommand<object> SureCommand
        {
            get
            {
                if (sureCommand == null)
                {
                    sureCommand = new RelayCommand<object>((t) => { SureAction(t); }, false);
                }
                return sureCommand;
            }
        }

        private void SureAction(object t)
        {
            Console.WriteLine("----------------SureAction");

            //ボタンクリックの連続は無効
            if (RequestState){
                // A click while a request is pending does nothing.
                return;
            }
                
            //既存の表示エリアを洗出す
            string ret = Utils.CheckInputDir(InputDirPath);
            // Both checks are repeated here because the paths can come from the constructor
            // without ever passing through a picker.
            if (!string.IsNullOrEmpty(ret))
            {
                //エラー表示
                MessageBox.Show(Application.Current.MainWindow, ret);
                return;
            }
            // The output path is checked together with the chosen mode, the same pair of inputs
            // the OutputDirPath and QRIndexMode setters use.
            string msg = Utils.CheckOutputQRIndexModeBackErrorStr(OutputDirPath, QRIndexMode);
            if (!string.IsNullOrEmpty(msg))
            {
                //エラー表示
                MessageBox.Show(Application.Current.MainWindow, msg);
                return;
            }

            //値のアップデートエリアはここから
            Dictionary<string, object> data = new Dictionary<string, object>();
            // The server receives the input path as path_source, the output path as
            // path_destination and the mode as switch_show_qr_mode.
            data["path_source"] = InputDirPath;
            data["path_destination"] = OutputDirPath;
            data["switch_show_qr_mode"] = QRIndexMode;

            // Shown before the request starts, and closed on the dispatcher once the reply is in,
            // whether or not it succeeded.
            LoadingWindow loadingVC = new LoadingWindow();
            loadingVC.ShowLoading("読込み中...");
            RequestState = true;
            System.Threading.Tasks.Task.Run(() =>
            {
                // Result blocks the pool thread. Only the reply's result list is kept, and a null
                // one counts as failure.
                List<NoneResult> results = NetworkApi<List<NoneResult>>.Instance
                    .RequestData(Config.kUpdateMerchantInfo(), data).Result.result;

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    loadingVC.Close();
                    RequestState = false;
                    // GlobalValues are written before any message goes out. The messages are then
                    // sent in this order: start service, dialog OK, QR index refresh, window
                    // close.
                    if (results != null)
                    {
                        //GlobalValuesの値
                        GlobalValues.InputDirPath = InputDirPath;
                        GlobalValues.OutputDirPath = OutputDirPath;
                        GlobalValues.QRIndexMode = QRIndexMode;
                        Utils.LoggerDebug("In SelectDirDialogViewModel,send start service message");
                        Messenger.Default.Send<string>(MessengerConfig.kStartService, MessengerConfig.kServiceToken);
                        //サービスを開始し
                        Messenger.Default.Send<string>("", MessengerConfig.kSelectDirDialogOK);
                        //OutputModeの更新
                        Messenger.Default.Send<string>("", MessengerConfig.kQRIndexToken);


                        //SelectDirページから設置ページに戻る
                        // MainTabWindow hosts the dialog in its SelectDirWindow and closes it on
                        // this token, as the again-dialog does.
                        Messenger.Default.Send<string>("", MessengerConfig.kSelectDirWindowCloseToken);

                    }
                    else
                    {
                        // On failure the dialog stays open with its values, and another submit is
                        // allowed because RequestState is already false.
                        MessageBox.Show(Application.Current.MainWindow, I18nStrings.NetError);
                    }

                }));
            });
        }

        /// <summary>
        /// The mode is set before the output path, so the output check runs against the passed
        /// mode.
        /// </summary>
        public SelectDirDialogViewModel(String tempInputDirPath, String tempoutputDirPath, int tempQrIndexMode)
        {
            // Each setter runs its own check, so the error texts are filled as soon as the dialog
            // is built.
            InputDirPath = tempInputDirPath;
            QRIndexMode = tempQrIndexMode;
            OutputDirPath = tempoutputDirPath;
        }
    }
}
