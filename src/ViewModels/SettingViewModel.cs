/*
 * Backs a settings page that holds folder paths, server-defined option choices, a send-target
 * merchant and ticked field lists, and saves them to the server. SetMerchantResultModel seeds the
 * paths from GlobalValues and, through LoadNetworkConfig, the choices from the server result. It
 * snapshots them in mLastSettingModel and only then sets mIsRequested, so CheckIsChange starts
 * comparing. Setters call CheckIsChange, which sets BottomBtnState to 0 when everything matches
 * the snapshot and to 1 otherwise. Save validates the paths and posts on a worker thread; on
 * success it updates GlobalValues, restarts services, refreshes the snapshot and writes the
 * choices back into the cached result. Cancel copies the snapshot back.
 */
using Tortabex.Common;
using Tortabex.Models;
using System;
using System.Collections.Generic;
using Tortabex.Service;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Linq;
using Tortabex.Views;

namespace Tortabex.ViewModels
{
    public class SettingViewModel : ViewModelBase
    {
        #region private
        /// <summary>
        /// Starts at 1. SaveAction drops every save or cancel click while it is 0.
        /// DropDownOpenedAction sets it back to 1 once the merchant list reply is handled on the UI
        /// thread.
        /// </summary>
        private int requestState = 1;

        /// <summary>
        /// Gate for CheckIsChange. While false, every setter's change check returns at once, so
        /// loading values does not count as an edit. It is set true only at the end of
        /// SetMerchantResultModel, when the result has a setting object. Without one it stays false
        /// and the change check never runs.
        /// </summary>
        bool mIsRequested = false;
        /// <summary>
        /// Set before a save request starts and cleared on the worker thread when the reply
        /// arrives. A second save click while one is pending returns without posting again.
        /// </summary>
        bool mIsRequesting = false;

        /// <summary>
        /// Values of the field options that are unticked, as last gathered by GetNoSelectList. It
        /// is replaced with a new list each time and never changed in place, which lets
        /// LoadNetworkConfig share the same instance with the snapshot. CheckIsChange and
        /// UpdateMerResult read it, so tick changes only count after UpdatePreviewText, cancel or
        /// LoadNetworkConfig refreshes it.
        /// </summary>
        List<string> mCurrentNoSelectList = new List<string> { };

        /// <summary>
        /// Snapshot of the values last loaded or saved. CheckIsChange compares every shown value
        /// with it, cancel copies it back, and the save reply handler overwrites it.
        /// </summary>
        LastSettingModel mLastSettingModel;
        /// <summary>
        /// Server result passed to SetMerchantResultModel. LoadNetworkConfig reads its setting
        /// lists, and UpdateMerResult writes the saved choices back into this same object.
        /// </summary>
        MerchantResult mResultModel;
        #endregion
        /// <summary>
        /// Leaves mIsRequested false, so setters run before the server result arrives skip the
        /// change check. Each bound option list gets an empty list, so the view has a non-null
        /// source until LoadNetworkConfig binds the server lists.
        /// </summary>
        public SettingViewModel()
        {
            Console.WriteLine("SettingViewModel  init-----");
            IsShowNsips = true;
            mIsRequested = false;
            mResultModel = null;

            mLastSettingModel = new LastSettingModel { };
            Prod_code_type = new List<SettingItemModel>();// 1レセ, 2単票
            Jahis_setting = new List<SettingItemModel>();// 1　処方・調剤　、　2　オモニ　、　3　検査

            Switch_insurance_symbol = new List<SettingItemModel>();//保険者番号記号: 1表示　  2非表示
            Switch_insurance_number = new List<SettingItemModel>();//保険者番号: 1表示　  2非表示
            Switch_pe_bearer_no = new List<SettingItemModel>();//公費負担者番号: 1表示　  2非表示
            Switch_pe_beneficiary_no = new List<SettingItemModel>();//公費受給者番号: 1表示　  2非表示
            Switch_space = new List<SettingItemModel>();

            Jahis_push_list = new List<SettingMerchantModel>();//送信先

            // Dispose removes this registration again with Messenger.Default.Unregister.
            Messenger.Default.Register<string>(this, MessengerConfig.kSelectDirDialogOK, UpdateInputOutputDirPath);

        }
        /// <summary>
        /// Called with the server result before the page is used. The snapshot is filled from
        /// GlobalValues before the properties are, so any change check those setters run already
        /// sees equal paths. SelectedQRIndex is set ahead of OutputDirPath because the output
        /// setter computes OutputDirError from the current SelectedQRIndex.
        /// </summary>
        public void SetMerchantResultModel(MerchantResult resultModel)
        {
            Console.WriteLine("setting   SetMerchantResultModel = " + Newtonsoft.Json.JsonConvert.SerializeObject(resultModel));
            mResultModel = resultModel;

            mLastSettingModel.LastInputDirPath = GlobalValues.InputDirPath;
            mLastSettingModel.LastOutputDirPath = GlobalValues.OutputDirPath;
            mLastSettingModel.LastNsDirPath = GlobalValues.NsipsDirPath;
            mLastSettingModel.LastSelectQRIndex = GlobalValues.QRIndexMode;
            InputDirPath = GlobalValues.InputDirPath;
            SelectedQRIndex = GlobalValues.QRIndexMode;
            OutputDirPath = GlobalValues.OutputDirPath;
            NsDirPath = GlobalValues.NsipsDirPath;

            // Starts the Nsips service on the loaded folder and shows the returned flag through
            // NsipsRunning. This runs whether or not the result has a setting object.
            NsipsRunning = NsipsService.Start(NsDirPath);

            // Everything below needs the server setting object. With a null result or setting,
            // PreZipDirPath stays as it was, no options are loaded and mIsRequested keeps its
            // value.
            if (mResultModel != null && mResultModel.setting != null)
            {
                var zipPath = resultModel.setting.path_image_encrypted;
                PreZipDirPath = zipPath;
                mLastSettingModel.LastPreZipDirPath = zipPath;


                // All three checks must pass: the combined input, output and QR index check
                // returns true, and the Nsips and pre-zip checks return null or empty text. Any
                // failure sets BottomBtnState to 1 and turns IsCancelEnable off. IsCancelEnable
                // comes back on only after a successful save.
                if (Utils.CheckInputOutputQRIndexAllRight(InputDirPath, OutputDirPath, SelectedQRIndex) &&
                    String.IsNullOrEmpty(Utils.CheckNsipsPath(NsDirPath)) &&
                    String.IsNullOrEmpty(Utils.CheckPreZipDir(PreZipDirPath))
                    )
                {
                    Utils.LoggerDebug("Setting page,input、output、qrIndex all OK");
                    Console.WriteLine("input、output、qrIndex all OK");
                    BottomBtnState = 0;


                }
                else
                {
                    Utils.LoggerDebug("Setting page,input、output、qrIndex  is not ok");
                    BottomBtnState = 1;
                    IsCancelEnable = false;
                }
                // On a first call this runs while mIsRequested is still false, so the choices it
                // sets trigger no change checks. The flag is raised right after.
                LoadNetworkConfig();

                mIsRequested = true;

            }


        }
        /// <summary>
        /// Reloads the four paths and the QR index from GlobalValues after a folder dialog signals
        /// OK. The snapshot is taken first, so the reloaded values do not count as edits. It then
        /// restarts the Nsips service and reruns the path checks of SetMerchantResultModel.
        /// PreZipDirPath is not reloaded; its current value is what gets checked.
        /// </summary>
        private void UpdateInputOutputDirPath(string o)
        {
            Console.WriteLine("kSelectDirDialogOK   UpdateInputOutputDirPath");
            mLastSettingModel.LastInputDirPath = GlobalValues.InputDirPath;
            mLastSettingModel.LastOutputDirPath = GlobalValues.OutputDirPath;
            mLastSettingModel.LastSelectQRIndex = GlobalValues.QRIndexMode;
            mLastSettingModel.LastNsDirPath = GlobalValues.NsipsDirPath;

            InputDirPath = GlobalValues.InputDirPath;
            OutputDirPath = GlobalValues.OutputDirPath;
            SelectedQRIndex = GlobalValues.QRIndexMode;
            NsDirPath = GlobalValues.NsipsDirPath;

            NsipsRunning = NsipsService.Start(NsDirPath);

            // Same check and outcome as in SetMerchantResultModel. On failure IsCancelEnable stays
            // off until the next successful save.
            if (Utils.CheckInputOutputQRIndexAllRight(InputDirPath, OutputDirPath, SelectedQRIndex) &&
                    String.IsNullOrEmpty(Utils.CheckNsipsPath(NsDirPath)) &&
                    String.IsNullOrEmpty(Utils.CheckPreZipDir(PreZipDirPath))
                    )
            {
                Utils.LoggerDebug("Setting page,input、output、qrIndex all OK");
                Console.WriteLine("input、output、qrIndex all OK");
                BottomBtnState = 0;


            }
            else
            {
                Utils.LoggerDebug("Setting page,input、output、qrIndex  is not ok");
                BottomBtnState = 1;
                IsCancelEnable = false;
            }
        }

        /// <summary>
        /// Guards SaveAction. Only DropDownOpenedAction writes it in this class.
        /// </summary>
        public int RequestState
        {
            get
            {
                return requestState;
            }
            set
            {
                requestState = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Error texts for the four paths, recomputed by the path setters from Utils checks. Each
        /// raises PropertyChanged, so bound views update as the path changes.
        /// </summary>
        string inputDirError = "";
        public string InputDirError
        {
            get
            {
                return inputDirError;
            }
            set
            {
                inputDirError = value;
                RaisePropertyChanged();
            }
        }
        string outputDirError = "";
        public string OutputDirError
        {
            get
            {
                return outputDirError;
            }
            set
            {
                outputDirError = value;
                RaisePropertyChanged();
            }
        }

        string preZipDirError = "";
        public string PreZipDirError
        {
            get
            {
                return preZipDirError;
            }
            set
            {
                preZipDirError = value;
                RaisePropertyChanged();
            }
        }
        string nsipsDirError = "";
        public string NsipsDirError
        {
            get
            {
                return nsipsDirError;
            }
            set
            {
                nsipsDirError = value;
                RaisePropertyChanged();
            }
        }
        /// <summary>
        /// Result of the last NsipsService.Start call. The service is started on load, on a
        /// folder-dialog message and after each successful save.
        /// </summary>
        private bool nsipsRunning = false;
        public bool NsipsRunning
        {
            get
            {
                return nsipsRunning;
            }
            set
            {
                nsipsRunning = value;
                RaisePropertyChanged();
            }
        }
        private string inputDirPath = "";
        public string InputDirPath
        {
            get
            {
                return inputDirPath;
            }
            // Stores the path, reruns the change check, then recomputes the error text. The error
            // check does not block the assignment: a failing path still becomes the shown value
            // and is checked again by UpdateMerchantInfo on save.
            set
            {
                inputDirPath = value;
                RaisePropertyChanged();
                CheckIsChange();
                InputDirError = Utils.CheckInputPathError(inputDirPath);
            }
        }
        private string outputDirPath = "";
        public string OutputDirPath
        {
            get
            {
                return outputDirPath;
            }
            set
            {
                outputDirPath = value;
                RaisePropertyChanged();
                CheckIsChange();
                // OutputDirError depends on SelectedQRIndex as well, but SelectedQRIndex's setter
                // does not recompute it. The text only changes when the output path is assigned.
                OutputDirError = Utils.CheckOutPathQrIndexModeError(outputDirPath, SelectedQRIndex);
            }
        }
        private string preZipDirPath = "";
        public string PreZipDirPath
        {
            get
            {
                return preZipDirPath;
            }
            set
            {
                preZipDirPath = value;
                RaisePropertyChanged();
                CheckIsChange();
                // Changing this folder moves nothing by itself. Files move only after a successful
                // save, when the reply handler sees the path differs from the snapshot.
                PreZipDirError = Utils.CheckPreZipPathError(preZipDirPath);

            }
        }
        private string nsDirPath = "";
        public string NsDirPath
        {
            get
            {
                return nsDirPath;
            }
            set
            {
                nsDirPath = value;
                RaisePropertyChanged();
                CheckIsChange();
                // Setting the folder here does not restart the Nsips service. That happens on
                // load, on a folder-dialog message and after a save.
                NsipsDirError = Utils.CheckNsipsPath(nsDirPath);

            }
        }

        #region Input 

        /// <summary>
        /// Created on first read and cached, so the view always gets the same command instance. The
        /// other select commands and the delete, drop-down and save/cancel commands follow the same
        /// pattern.
        /// </summary>
        RelayCommand selectInputCommand;
        public RelayCommand SelectInputCommand
        {
            get
            {

                if (selectInputCommand == null)
                {
                    selectInputCommand = new RelayCommand(() =>
                    {

                        SelectInputAction();

                        return;
                    }); // RelayCommand
                }
                return selectInputCommand;
            }
        }

        /// <summary>
        /// Opens a folder picker. A picked folder is assigned only when Utils.CheckInputDir returns
        /// null or empty. Otherwise its text is shown over the main window and the old path stays.
        /// Cancelling the dialog changes nothing.
        /// </summary>
        void SelectInputAction()
        {
            Console.WriteLine("----------------SelectInputAction");
            var dlg = new CommonOpenFileDialog
            {
                Title = I18nStrings.MainInputNameTip,
                IsFolderPicker = true
            };

            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                var filename = dlg.FileName;

                string errorStr = Utils.CheckInputDir(filename);
                if (String.IsNullOrEmpty(errorStr))
                {

                    InputDirPath = filename;

                    CheckIsChange();

                }
                else
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, errorStr);
                }
            }

        }
        #endregion
        #region Output 

        RelayCommand selectOutputCommand;
        public RelayCommand SelectOutputCommand
        {
            get
            {

                if (selectOutputCommand == null)
                {
                    selectOutputCommand = new RelayCommand(() =>
                    {

                        SelectOutputAction();

                        return;
                    }); // RelayCommand
                }
                return selectOutputCommand;
            }
        }

        /// <summary>
        /// Same flow as SelectInputAction, using Utils.CheckOutputDir. This check does not take the
        /// QR index; the setter's OutputDirError and the save check do.
        /// </summary>
        void SelectOutputAction()
        {

            Console.WriteLine("----------------SelectOutputAction");
            var dlg = new CommonOpenFileDialog
            {
                Title = I18nStrings.MainOutputNameTip,
                IsFolderPicker = true
            };

            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                var filename = dlg.FileName;
                string errorStr = Utils.CheckOutputDir(filename);
                if (String.IsNullOrEmpty(errorStr))
                {

                    OutputDirPath = filename;
                    CheckIsChange();
                }
                else
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, errorStr);
                }
            }

        }
        #endregion
        #region PreZip
        RelayCommand selectPreZipCommand;
        public RelayCommand SelectPreZipCommand
        {
            get
            {

                if (selectPreZipCommand == null)
                {
                    selectPreZipCommand = new RelayCommand(() =>
                    {

                        SelectPreZipAction();

                        return;
                    }); // RelayCommand
                }
                return selectPreZipCommand;
            }
        }

        /// <summary>
        /// Same flow, using Utils.CheckPreZipDir, the same check that SetMerchantResultModel and
        /// UpdateMerchantInfo apply to this folder.
        /// </summary>
        void SelectPreZipAction()
        {

            Console.WriteLine("----------------SelectPreZipAction");
            var dlg = new CommonOpenFileDialog
            {
                Title = I18nStrings.MainPreZipNameTip,
                IsFolderPicker = true
            };

            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                var filename = dlg.FileName;

                string errorStr = Utils.CheckPreZipDir(filename);
                if (String.IsNullOrEmpty(errorStr))
                {

                    PreZipDirPath = filename;
                    CheckIsChange();
                }
                else
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, errorStr);
                }
            }

        }
        #endregion

        #region Nsips  
        RelayCommand selectNsipsCommand;
        public RelayCommand SelectNsipsCommand
        {
            get
            {

                if (selectNsipsCommand == null)
                {
                    selectNsipsCommand = new RelayCommand(() =>
                    {

                        SelectNsipsAction();

                        return;
                    }); // RelayCommand
                }
                return selectNsipsCommand;
            }
        }

        /// <summary>
        /// Same flow, using Utils.CheckNsipsPath. The Nsips service keeps running on the old folder
        /// until the next save or folder-dialog message.
        /// </summary>
        void SelectNsipsAction()
        {

            Console.WriteLine("----------------SelectOutputAction");
            var dlg = new CommonOpenFileDialog
            {
                Title = I18nStrings.MainNsipsNameTip,
                IsFolderPicker = true
            };

            if (dlg.ShowDialog() == CommonFileDialogResult.Ok)
            {
                var filename = dlg.FileName;

                string errorStr = Utils.CheckNsipsPath(filename);
                if (String.IsNullOrEmpty(errorStr))
                {

                    NsDirPath = filename;

                }
                else
                {
                    System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, errorStr);
                }
            }
        }



        #endregion




        private bool isShowNsips;
        /// <summary>
        /// Set true in the constructor; nothing else in this class changes it.
        /// </summary>
        public bool IsShowNsips
        {
            get
            {
                return isShowNsips;
            }
            set
            {
                isShowNsips = value;
                this.RaisePropertyChanged();
            }
        }


        RelayCommand deleteCommand;
        public RelayCommand DeleteCommand
        {
            get
            {

                if (deleteCommand == null)
                {
                    deleteCommand = new RelayCommand(() =>
                    {

                        DeleteAction();

                        return;
                    }); // RelayCommand
                }
                return deleteCommand;
            }
        }

        /// <summary>
        /// Delegates entirely to Utils.ShowDeleteAllDialog. This class keeps no state about the
        /// deletion.
        /// </summary>
        void DeleteAction()
        {

            Utils.ShowDeleteAllDialog();
            return;
        }





        #region DropDownOpenedCommand

        RelayCommand dropDownOpenedCommand;
        public RelayCommand DropDownOpenedCommand
        {
            get
            {

                if (dropDownOpenedCommand == null)
                {
                    dropDownOpenedCommand = new RelayCommand(() =>
                    {

                        DropDownOpenedAction();

                        return;
                    }); // RelayCommand
                }
                return dropDownOpenedCommand;
            }
        }
        /// <summary>
        /// Refreshes the send-target list when the drop-down opens. The request runs on a worker
        /// thread and blocks there on .Result, and the reply is handled on the UI thread through
        /// Dispatcher.Invoke. The list is replaced only when its id sequence differs. For example,
        /// current [a, b] and reply [a, b] keep the old objects, so SelectedPushMerchant and the
        /// snapshot still refer to items in the shown list. A reply of [b, a] replaces it.
        /// </summary>
        void DropDownOpenedAction()
        {
            Console.WriteLine("--------------DropDownOpenedAction--------------");

            Task.Run(() =>
            {
                var response = Tortabex.Service.NetworkApi<MerchantListResult>.Instance.RequestData(Config.kMerchantList(), null).Result;

                var result = response.result;
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    RequestState = 1;

                    // A null result, a missing list and an empty list all end in the else branch,
                    // which only logs. RequestState is reset in every case.
                    if (result != null && result.merchantList != null && result.merchantList.Count > 0)
                    {
                        Console.WriteLine($"Jahis_push_list =  {Jahis_push_list.Count},  result.merchantList = {result.merchantList.Count} ");


                        List<string> current = new List<string> { };
                        foreach (var model in Jahis_push_list)
                        {
                            current.Add(model.id);

                        }

                        List<string> newl = new List<string> { };
                        foreach (var model in result.merchantList)
                        {
                            newl.Add(model.id);
                        }

                        // SequenceEqual is order-sensitive, so a reordered list with the same ids
                        // also counts as different and is replaced.
                        if (!current.SequenceEqual(newl))
                        {

                            Jahis_push_list = result.merchantList;
                            foreach (var model in Jahis_push_list)
                            {
                                // The server marks the default target with selected. The first
                                // such item becomes the snapshot and then the selection, whose
                                // setter compares against it, so the refresh itself does not count
                                // as an edit. If no item is marked, the old selection stays and may
                                // no longer be in the new list.
                                if (model.selected)
                                {
                                    mLastSettingModel.LastSelectedPushMerchant = model;//init和初始化也要更新
                                    SelectedPushMerchant = model;
                                    break;
                                }
                            }
                        }



                    }
                    else
                    {
                        Console.WriteLine("kMerchantList  ---------------");
                    }

                }));
            });
        }
        #endregion


        #region SaveCancelCommand




        RelayCommand<string> saveCancelCommand;
        /// <summary>
        /// The command parameter picks the action: 保存 saves, 取り消し cancels, and any other string
        /// does nothing.
        /// </summary>
        public RelayCommand<string> SaveCancelCommand
        {
            get
            {

                if (saveCancelCommand == null)
                {
                    saveCancelCommand = new RelayCommand<string>((t) =>
                    {

                        SaveAction(t);

                        return;
                    }); // RelayCommand
                }
                return saveCancelCommand;
            }
        }

        /// <summary>
        /// The whole method is ignored while RequestState is 0. Save goes through
        /// UpdateMerchantInfo, which may still stop on a failed check or a pending request. Cancel
        /// writes every snapshot value back through the setters, and each setter runs CheckIsChange
        /// against the snapshot. The last line then sets BottomBtnState to 0 regardless.
        /// </summary>
        void SaveAction(string t)
        {

            if (RequestState == 0)
            {
                Console.WriteLine("Requesting....");

                return;
            }

            if (t == "保存")
            {
                UpdateMerchantInfo();
            }
            else if (t == "取り消し")
            {

                // The path setters also recompute the four error texts from the restored paths.
                InputDirPath = this.mLastSettingModel.LastInputDirPath;
                OutputDirPath = this.mLastSettingModel.LastOutputDirPath;
                PreZipDirPath = this.mLastSettingModel.LastPreZipDirPath;
                NsDirPath = this.mLastSettingModel.LastNsDirPath;

                SelectedProd = this.mLastSettingModel.LastSelectedProd;
                SelectedJahis = this.mLastSettingModel.LastSelectedJahis;

                SelectedInsuranceSymbol = this.mLastSettingModel.LastSelectedInsuranceSymbol;
                SelectedInsuranceNumber = this.mLastSettingModel.LastSelectedInsuranceNumber;
                SelectedPeBearerNo = this.mLastSettingModel.LastSelectedPeBearerNo;
                SelectedPeBeneficiaryNo = this.mLastSettingModel.LastSelectedPeBeneficiaryNo;
                Console.WriteLine($"LastSelectSaveExt = {this.mLastSettingModel.LastSelectSaveExt}");

                SelectedSaveExt = this.mLastSettingModel.LastSelectSaveExt;

                SelectedPdfMode = this.mLastSettingModel.LastSelectPdfMode;
                SelectedPdfDelete = this.mLastSettingModel.LastSelectPdfDelete;
                SelectedDelayDelete = this.mLastSettingModel.LastSelectDelayDelete;
                SelectedQRReg = this.mLastSettingModel.LastSelectQRReg;
                Console.WriteLine("取消 SelectedQRReg");
                SelectedQRIndex = this.mLastSettingModel.LastSelectQRIndex;

                SelectedSpace = this.mLastSettingModel.LastSelectedSpace;

                SelectedReceiveSelf = this.mLastSettingModel.LastSelectedReceiveSelf;
                // SelectedPushMerchant is restored after SelectedReceiveSelf. When the snapshot
                // merchant is null or has an empty id, its setter sets SelectedReceiveSelf to 1
                // again, whatever was restored just before.
                SelectedPushMerchant = this.mLastSettingModel.LastSelectedPushMerchant;

                // Every option is ticked unless its value is in the snapshot's unticked list. A
                // value ticked since the last save is therefore unticked again, and the reverse.
                // The same OptionModel objects go into a new collection. Assigning it raises
                // PropertyChanged for the whole list, so a bound view re-reads the items even if
                // OptionModel does not notify about selected. The patient and medicine options
                // below follow the same rule.
                ObservableCollection<OptionModel> restoredHospitalModels = new ObservableCollection<OptionModel>();
                foreach (OptionModel item in HospitalModels)
                {
                    item.selected = true;
                    if (this.mLastSettingModel.LastNoSelectList.Contains(item.value))
                    {
                        item.selected = false;
                    }
                    restoredHospitalModels.Add(item);
                }
                HospitalModels = restoredHospitalModels;

                ObservableCollection<OptionModel> restoredPatientModels = new ObservableCollection<OptionModel>();
                foreach (OptionModel item in PatientModels)
                {
                    item.selected = true;
                    if (this.mLastSettingModel.LastNoSelectList.Contains(item.value))
                    {
                        item.selected = false;
                    }
                    restoredPatientModels.Add(item);
                }
                PatientModels = restoredPatientModels;

                ObservableCollection<OptionModel> restoredMedicineModels = new ObservableCollection<OptionModel>();
                foreach (OptionModel item in MedicineModels)
                {
                    item.selected = true;
                    if (this.mLastSettingModel.LastNoSelectList.Contains(item.value))
                    {
                        item.selected = false;
                    }
                    restoredMedicineModels.Add(item);
                }
                MedicineModels = restoredMedicineModels;


                // This refreshes the current hidden list after the restore. Otherwise
                // CheckIsChange would keep comparing against the pre-cancel ticks. The preview
                // is rebuilt from the restored ticks as an option change does.
                mCurrentNoSelectList = GetNoSelectList();
                UpdatePreviewText();

                BottomBtnState = 0;

            }
        }

        #endregion

        private int bottomBtnState = 0;// 0,1  保存领取消
        /// <summary>
        /// Set to 0 by CheckIsChange when every value matches the snapshot, after a cancel and
        /// after a successful save. Set to 1 on any difference, and when a path check on load or on
        /// a folder-dialog message fails.
        /// </summary>
        public int BottomBtnState
        {
            get
            {
                return bottomBtnState;
            }
            set
            {
                bottomBtnState = value;
                this.RaisePropertyChanged();
            }
        }

        private bool isCancelEnable = true;
        /// <summary>
        /// Turned off when a path check fails on load or on a folder-dialog message. It is turned
        /// on again only after a successful save.
        /// </summary>
        public bool IsCancelEnable
        {
            get
            {
                return isCancelEnable;
            }
            set
            {
                Console.WriteLine("isCancelEnable == ", isCancelEnable);
                isCancelEnable = value;
                this.RaisePropertyChanged();
            }
        }
        private SettingItemModel selectedProd = null;

        /// <summary>
        /// The item-valued selections hold objects from the server lists bound by
        /// LoadNetworkConfig. CheckIsChange compares them to the snapshot with ==, and
        /// UpdateMerResult marks the chosen one in the server lists with the same test.
        /// </summary>
        public SettingItemModel SelectedProd
        {
            get
            {
                return selectedProd;
            }
            set
            {
                selectedProd = value;
                this.RaisePropertyChanged();
                CheckIsChange();
            }
        }

        private SettingItemModel selectedJahis = null;
        public SettingItemModel SelectedJahis
        {
            get
            {
                return selectedJahis;
            }
            set
            {
                selectedJahis = value;
                this.RaisePropertyChanged();
                CheckIsChange();
            }
        }



        private SettingItemModel selectedInsuranceSymbol = null;
        /// <summary>
        /// The four insurance and pe selections also rebuild the preview. UpdatePreviewText waits
        /// until all four are non-null. During LoadNetworkConfig this can first happen when
        /// SelectedPeBeneficiaryNo is set, before the option lists are filled, so LoadNetworkConfig
        /// calls it again afterwards.
        /// </summary>
        public SettingItemModel SelectedInsuranceSymbol
        {
            get
            {
                return selectedInsuranceSymbol;
            }
            set
            {
                selectedInsuranceSymbol = value;
                this.RaisePropertyChanged();
                CheckIsChange();
                UpdatePreviewText();


            }
        }
        private SettingItemModel selectedInsuranceNumber = null;
        public SettingItemModel SelectedInsuranceNumber
        {
            get
            {
                return selectedInsuranceNumber;
            }
            set
            {
                selectedInsuranceNumber = value;
                this.RaisePropertyChanged();
                CheckIsChange();
                UpdatePreviewText();
            }
        }
        private SettingItemModel selectedPeBearerNo = null;
        public SettingItemModel SelectedPeBearerNo
        {
            get
            {
                return selectedPeBearerNo;
            }
            set
            {
                selectedPeBearerNo = value;
                this.RaisePropertyChanged();
                CheckIsChange();
                UpdatePreviewText();
            }
        }

        private SettingItemModel selectedPeBeneficiaryNo = null;
        public SettingItemModel SelectedPeBeneficiaryNo
        {
            get
            {
                return selectedPeBeneficiaryNo;
            }
            set
            {
                selectedPeBeneficiaryNo = value;
                this.RaisePropertyChanged();
                CheckIsChange();
                UpdatePreviewText();
            }
        }

        private SettingItemModel selectedSpace = null;
        public SettingItemModel SelectedSpace
        {
            get
            {
                return selectedSpace;
            }
            set
            {
                selectedSpace = value;
                this.RaisePropertyChanged();
                CheckIsChange();


            }
        }

        private int selectedSaveExt = 0; //0:画像のみ保存
        /// <summary>
        /// The int-valued choices hold the index of the selected server item, not the item itself.
        /// LoadNetworkConfig and UpdateMerResult map between item and index.
        /// </summary>
        public int SelectedSaveExt
        {
            get
            {
                return selectedSaveExt;
            }
            set
            {
                selectedSaveExt = value;
                this.RaisePropertyChanged();
                CheckIsChange();

            }
        }

        //0:Input画像を保存する場合とPDFに出力する場合。 1:PDF形式にのみ出力し、Input画像を移動させる。
        private int selectedPdfMode = 0;
        //0:Inputディレクトリにある画像は削除しない。 1:ディレクトリのファイルを削除する。
        private int selectedPdfDelete = 0;
        //0:遅らせて削除しない  >0 遅らせて削除する
        private int selectedDelayDelete = 0;//1:遅らせて削除し、指定時間後に削除します
        private int selectedQRReg = 0;//1:QRコードを認識

        private int selectedQRIndex = 0;//1:QRコード

        public int SelectedPdfMode
        {
            get
            {
                return selectedPdfMode;
            }
            set
            {
                selectedPdfMode = value;
                this.RaisePropertyChanged();
                CheckIsChange();

            }
        }
        public int SelectedPdfDelete
        {
            get
            {
                return selectedPdfDelete;
            }
            set
            {
                selectedPdfDelete = value;
                this.RaisePropertyChanged();
                CheckIsChange();

            }
        }
        public int SelectedDelayDelete
        {
            get
            {
                return selectedDelayDelete;
            }
            set
            {
                selectedDelayDelete = value;
                this.RaisePropertyChanged();
                CheckIsChange();

            }
        }
        public int SelectedQRReg
        {
            get
            {
                return selectedQRReg;
            }
            set
            {
                selectedQRReg = value;
                this.RaisePropertyChanged();
                CheckIsChange();

            }
        }

        public int SelectedQRIndex
        {
            get
            {
                return selectedQRIndex;
            }
            set
            {
                selectedQRIndex = value;
                this.RaisePropertyChanged();
                CheckIsChange();

            }
        }

        private List<SettingItemModel> switch_space;
        /// <summary>
        /// Option lists exposed with change notification. LoadNetworkConfig replaces each with the
        /// matching server list object, so its items are the same objects UpdateMerResult later
        /// marks. Dispose sets them to null.
        /// </summary>
        public List<SettingItemModel> Switch_space
        {
            get
            {
                return switch_space;
            }
            set
            {
                switch_space = value;
                this.RaisePropertyChanged();
            }
        }
        private List<SettingItemModel> jahis_setting;
        public List<SettingItemModel> Jahis_setting
        {
            get
            {
                return jahis_setting;
            }
            set
            {
                jahis_setting = value;
                this.RaisePropertyChanged();

            }
        }
        private List<SettingItemModel> prod_code_type;
        public List<SettingItemModel> Prod_code_type
        {
            get
            {
                return prod_code_type;
            }
            set
            {
                prod_code_type = value;
                this.RaisePropertyChanged();

            }
        }
        private List<SettingItemModel> switch_insurance_symbol;
        public List<SettingItemModel> Switch_insurance_symbol
        {
            get
            {
                return switch_insurance_symbol;
            }
            set
            {
                switch_insurance_symbol = value;
                this.RaisePropertyChanged();
            }
        }
        private List<SettingItemModel> switch_insurance_number;
        public List<SettingItemModel> Switch_insurance_number
        {
            get
            {
                return switch_insurance_number;
            }
            set
            {
                switch_insurance_number = value;
                this.RaisePropertyChanged();
            }
        }
        private List<SettingItemModel> switch_pe_bearer_no;
        public List<SettingItemModel> Switch_pe_bearer_no
        {
            get
            {
                return switch_pe_bearer_no;
            }
            set
            {
                switch_pe_bearer_no = value;
                this.RaisePropertyChanged();
            }
        }
        private List<SettingItemModel> switch_pe_beneficiary_no;
        public List<SettingItemModel> Switch_pe_beneficiary_no
        {
            get
            {
                return switch_pe_beneficiary_no;
            }
            set
            {
                switch_pe_beneficiary_no = value;
                this.RaisePropertyChanged();
            }
        }



        private List<SettingMerchantModel> jahis_push_list;
        /// <summary>
        /// Send-target list. It is set from the server result on load and replaced by
        /// DropDownOpenedAction when the server's id sequence changes.
        /// </summary>
        public List<SettingMerchantModel> Jahis_push_list
        {
            get
            {
                return jahis_push_list;
            }
            set
            {
                jahis_push_list = value;
                this.RaisePropertyChanged();
            }
        }



        private SettingMerchantModel selectedPushMerchant;
        public SettingMerchantModel SelectedPushMerchant
        {
            get
            {
                return selectedPushMerchant;
            }
            // A null selection, or one whose id is empty, means no other target. IsPushOther goes
            // false and SelectedReceiveSelf is forced to 1, which runs its own change check first.
            // For example, picking an item with an empty id while SelectedReceiveSelf is 0 leaves
            // it at 1. Any other id sets IsPushOther true and leaves SelectedReceiveSelf alone.
            set
            {
                selectedPushMerchant = value;
                if (selectedPushMerchant == null || selectedPushMerchant.id == "")
                {
                    IsPushOther = false;

                    SelectedReceiveSelf = 1;
                }
                else
                {
                    IsPushOther = true;
                }
                this.RaisePropertyChanged();
                CheckIsChange();
            }
        }


        private int selectedReceiveSelf = 1;//自分にも送信
        public int SelectedReceiveSelf
        {
            get
            {
                return selectedReceiveSelf;
            }
            set
            {
                selectedReceiveSelf = value;
                this.RaisePropertyChanged();
                CheckIsChange();
            }
        }


        private bool isPushOther = false;//  others
        /// <summary>
        /// Written only by the SelectedPushMerchant setter: true exactly when a merchant with a
        /// non-empty id is selected.
        /// </summary>
        public bool IsPushOther
        {
            get
            {
                return isPushOther;
            }
            set
            {
                isPushOther = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Ticked-field options in three groups. LoadNetworkConfig clears and refills these same
        /// collections, and cancel replaces them with new collections of the same items.
        /// GetNoSelectList reads them in hospital, patient, medicine order.
        /// </summary>
        private ObservableCollection<OptionModel> hospitalModels = new ObservableCollection<OptionModel> { };
        private ObservableCollection<OptionModel> patientModels = new ObservableCollection<OptionModel> { };
        private ObservableCollection<OptionModel> medicineModels = new ObservableCollection<OptionModel> { };

        public ObservableCollection<OptionModel> HospitalModels
        {
            get
            {
                return hospitalModels;
            }
            set
            {
                hospitalModels = value;
                this.RaisePropertyChanged();
            }
        }
        public ObservableCollection<OptionModel> PatientModels
        {
            get
            {
                return patientModels;
            }
            set
            {
                patientModels = value;
                this.RaisePropertyChanged();
            }
        }
        public ObservableCollection<OptionModel> MedicineModels
        {
            get
            {
                return medicineModels;
            }
            set
            {
                medicineModels = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Starts as ConstantText.PreViewStr and keeps that value until UpdatePreviewText runs with
        /// all four selections set.
        /// </summary>
        private string preViewText = ConstantText.PreViewStr;
        public string PreViewText
        {
            get
            {
                return preViewText;
            }
            set
            {
                preViewText = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Builds the preview from the four insurance and pe selections and the unticked field
        /// list. Keys 11 to 14 carry, in that order, the index of the insurance symbol, insurance
        /// number, pe bearer and pe beneficiary choices. If any of the four is null nothing
        /// happens, not even the unticked-list refresh. Otherwise mCurrentNoSelectList is refreshed
        /// before CheckIsChange, so ticks changed since the last call count in the comparison.
        /// </summary>
        public void UpdatePreviewText()
        {
            if (SelectedInsuranceSymbol != null && SelectedInsuranceNumber != null && SelectedPeBearerNo != null && SelectedPeBeneficiaryNo != null)
            {

                Dictionary<string, string> switches = new Dictionary<string, string>();
                switches["11"] = SelectedInsuranceSymbol.index.ToString();
                switches["12"] = SelectedInsuranceNumber.index.ToString();
                switches["13"] = SelectedPeBearerNo.index.ToString();
                switches["14"] = SelectedPeBeneficiaryNo.index.ToString();


                mCurrentNoSelectList = GetNoSelectList();

                CheckIsChange();
                PreViewText = PreTextUtils.UpdateTextWithOptions(mCurrentNoSelectList, switches);
            }
        }

        /// <summary>
        /// Collects the value of each unticked option, hospital first, then patient, then medicine.
        /// It keeps duplicates and always returns a new list. For example, hospital A ticked,
        /// hospital B unticked and patient C unticked give [B, C]. The fixed order matters because
        /// CheckIsChange compares with the order-sensitive SequenceEqual.
        /// </summary>
        List<string> GetNoSelectList()
        {

            List<string> noSelectList = new List<string> { };
            foreach (OptionModel item in HospitalModels)
            {
                if (item.selected == false)
                {
                    noSelectList.Add(item.value);
                }
            }
            foreach (OptionModel item in PatientModels)
            {
                if (item.selected == false)
                {
                    noSelectList.Add(item.value);
                }

            }
            foreach (OptionModel item in MedicineModels)
            {
                if (item.selected == false)
                {
                    noSelectList.Add(item.value);
                }
            }

            return noSelectList;
        }
        /// <summary>
        /// Does nothing until mIsRequested is set. Otherwise every shown value is compared with the
        /// snapshot: paths and ints by value, item selections with ==, and the unticked list with
        /// SequenceEqual. The unticked list is taken from mCurrentNoSelectList, not from a fresh
        /// GetNoSelectList. Any difference sets BottomBtnState to 1; a full match sets it to 0.
        /// </summary>
        private void CheckIsChange()
        {
            if (mIsRequested == false)
            {
                return;
            }

            if (mLastSettingModel.LastInputDirPath == InputDirPath &&
               mLastSettingModel.LastOutputDirPath == OutputDirPath &&
               mLastSettingModel.LastPreZipDirPath == PreZipDirPath &&
               mLastSettingModel.LastNsDirPath == NsDirPath &&
               mLastSettingModel.LastSelectedProd == SelectedProd &&
               mLastSettingModel.LastSelectedJahis == SelectedJahis &&
               mLastSettingModel.LastSelectedInsuranceSymbol == SelectedInsuranceSymbol &&
               mLastSettingModel.LastSelectedInsuranceNumber == SelectedInsuranceNumber &&
               mLastSettingModel.LastSelectedPeBearerNo == SelectedPeBearerNo &&
               mLastSettingModel.LastSelectedPeBeneficiaryNo == SelectedPeBeneficiaryNo &&
               mLastSettingModel.LastSelectSaveExt == SelectedSaveExt &&
               mLastSettingModel.LastSelectPdfMode == SelectedPdfMode &&
               mLastSettingModel.LastSelectPdfDelete == SelectedPdfDelete &&
               mLastSettingModel.LastSelectDelayDelete == SelectedDelayDelete &&
               mLastSettingModel.LastSelectQRReg == SelectedQRReg &&
               mLastSettingModel.LastSelectQRIndex == SelectedQRIndex &&
               mLastSettingModel.LastSelectedReceiveSelf == SelectedReceiveSelf &&
               mLastSettingModel.LastSelectedPushMerchant == SelectedPushMerchant &&
               mLastSettingModel.LastSelectedSpace == SelectedSpace &&
               mLastSettingModel.LastNoSelectList.SequenceEqual(mCurrentNoSelectList))
            {
                BottomBtnState = 0;

            }
            else
            {
                BottomBtnState = 1;
            }

        }

        /// <summary>
        /// Stops at the first failing check, in this order: input folder, output folder with QR
        /// index, Nsips folder, pre-zip folder. The failing text is shown over the main window and
        /// nothing is sent. Otherwise it builds the request body. Item choices appear only when
        /// non-null, path_source only when InputDirPath is non-empty, and every other key always.
        /// jahis_hidden_fields comes from a fresh GetNoSelectList, not from mCurrentNoSelectList.
        /// </summary>
        private void UpdateMerchantInfo()
        {

            string errorStr = Utils.CheckInputDir(InputDirPath);

            if (!String.IsNullOrEmpty(errorStr))
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, errorStr);

                return;
            }

            errorStr = Utils.CheckOutputQRIndexModeBackErrorStr(OutputDirPath, SelectedQRIndex);

            if (!String.IsNullOrEmpty(errorStr))
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, errorStr);

                return;
            }


            errorStr = Utils.CheckNsipsPath(NsDirPath);
            if (!String.IsNullOrEmpty(errorStr))
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, errorStr);
                return;
            }

            errorStr = Utils.CheckPreZipDir(PreZipDirPath);
            if (!String.IsNullOrEmpty(errorStr))
            {
                System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, errorStr);
                return;
            }



            var merchantTmp = new Dictionary<string, Object> { };
            if (SelectedProd != null)
                merchantTmp.Add("prod_code_type", SelectedProd.index);

            if (SelectedJahis != null)
                merchantTmp.Add("jahis_setting", SelectedJahis.index);
            if (SelectedInsuranceSymbol != null)
                merchantTmp.Add("switch_insurance_symbol", SelectedInsuranceSymbol.index);

            if (SelectedInsuranceNumber != null)
                merchantTmp.Add("switch_insurance_number", SelectedInsuranceNumber.index);

            if (SelectedPeBearerNo != null)
                merchantTmp.Add("switch_pe_bearer_no", SelectedPeBearerNo.index);
            if (SelectedPeBeneficiaryNo != null)
                merchantTmp.Add("switch_pe_beneficiary_no", SelectedPeBeneficiaryNo.index);

            merchantTmp.Add("switch_save_extension", SelectedSaveExt);
            merchantTmp.Add("pdf_selection_mode", SelectedPdfMode);
            merchantTmp.Add("switch_pdf_delete", SelectedPdfDelete);
            merchantTmp.Add("switch_pdf_delay_delete", SelectedDelayDelete);
            merchantTmp.Add("switch_qr_recognition", SelectedQRReg);
            merchantTmp.Add("switch_show_qr_mode", SelectedQRIndex);

            if (SelectedSpace != null)
                merchantTmp.Add("switch_space", SelectedSpace.index);

            if (!string.IsNullOrEmpty(InputDirPath))
                merchantTmp.Add("path_source", InputDirPath);

            merchantTmp.Add("path_destination", OutputDirPath);

            merchantTmp.Add("nsips_folder", NsDirPath);

            merchantTmp.Add("path_image_encrypted", PreZipDirPath);

            merchantTmp.Add("jahis_hidden_fields", GetNoSelectList());

            if (SelectedPushMerchant != null)
                merchantTmp.Add("jahis_push_merchant_id", SelectedPushMerchant.id);

            merchantTmp.Add("jahis_receive_self", SelectedReceiveSelf);

            if (merchantTmp.Count > 0)
            {

                // A save already in flight makes this one return. The flag is cleared on the
                // worker thread once the reply arrives.
                if (mIsRequesting)
                {
                    return;
                }
                mIsRequesting = true;

                ((MainTabWindow)System.Windows.Application.Current.MainWindow).ShowLoading("読込み中...");

                // The request blocks a worker thread on .Result. The loading overlay shown above
                // is closed on the UI thread through Dispatcher.Invoke, whatever the result. The
                // main window must be a MainTabWindow for both casts.
                Task.Run(() =>
                {
                    var response = Tortabex.Service.NetworkApi<List<NoneResult>>.Instance.RequestData(Config.kUpdateMerchantInfo(), merchantTmp).Result;

                    var result = response.result;
                    mIsRequesting = false;
                    System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        ((MainTabWindow)System.Windows.Application.Current.MainWindow).CloseLoading();

                        // A non-null result counts as saved. GlobalValues are written before the
                        // Nsips restart, the QR timer switch and the two messages, so anything
                        // that work reads from GlobalValues already holds the saved values.
                        if (result != null)
                        {
                            GlobalValues.InputDirPath = this.InputDirPath;
                            GlobalValues.OutputDirPath = this.OutputDirPath;
                            GlobalValues.PreZipDirPath = this.PreZipDirPath;
                            GlobalValues.NsipsDirPath = this.NsDirPath;

                            GlobalValues.PdfMode = SelectedPdfMode;
                            GlobalValues.PdfDelete = SelectedPdfDelete;
                            GlobalValues.DelayDelete = SelectedDelayDelete;
                            GlobalValues.QRReg = SelectedQRReg;
                            GlobalValues.QRIndexMode = SelectedQRIndex;
                            GlobalValues.QRIndexMode = SelectedQRIndex;

                            GlobalValues.ReceiveSelf = SelectedReceiveSelf;

                            // 保存update后需要重新开起服务
                            Utils.LoggerDebug("UpdateMerchantInfo,all service again");

                            NsipsRunning = NsipsService.Start(NsDirPath);

                            // With SelectedReceiveSelf at 1 the QR list timer runs; any other
                            // value stops it.
                            if (SelectedReceiveSelf == 1)
                            {
                                OCRRegService.Instance.StartQRListTimer();
                            }
                            else
                            {
                                OCRRegService.Instance.StopQRListTimer();
                            }

                            Utils.LoggerDebug("In SettingViewModel,send start service message");
                            Messenger.Default.Send("", MessengerConfig.kQRIndexToken);
                            Messenger.Default.Send(MessengerConfig.kStartService, MessengerConfig.kServiceToken);


                            // Must run before the snapshot is overwritten below, because the
                            // snapshot's pre-zip path is the old folder the files are moved from.
                            if (mLastSettingModel.LastPreZipDirPath != PreZipDirPath)
                            {
                                Utils.LoggerDebug("The preZip has changed,   move to new path");
                                Utils.MovePreZipToNewPath(mLastSettingModel.LastPreZipDirPath, PreZipDirPath);
                            }




                            // After this the snapshot matches the shown values, so CheckIsChange
                            // reports no change. LastNoSelectList gets its own new list from
                            // GetNoSelectList.
                            mLastSettingModel.LastInputDirPath = this.InputDirPath;
                            mLastSettingModel.LastOutputDirPath = this.OutputDirPath;
                            mLastSettingModel.LastPreZipDirPath = this.PreZipDirPath;
                            mLastSettingModel.LastNsDirPath = this.NsDirPath;

                            mLastSettingModel.LastSelectedProd = this.SelectedProd;
                            mLastSettingModel.LastSelectedJahis = this.SelectedJahis;

                            mLastSettingModel.LastSelectedInsuranceSymbol = this.SelectedInsuranceSymbol;
                            mLastSettingModel.LastSelectedInsuranceNumber = this.SelectedInsuranceNumber;
                            mLastSettingModel.LastSelectedPeBearerNo = this.SelectedPeBearerNo;
                            mLastSettingModel.LastSelectedPeBeneficiaryNo = this.SelectedPeBeneficiaryNo;
                            mLastSettingModel.LastSelectSaveExt = this.SelectedSaveExt;

                            mLastSettingModel.LastSelectPdfMode = this.SelectedPdfMode;

                            mLastSettingModel.LastSelectPdfDelete = this.SelectedPdfDelete;

                            mLastSettingModel.LastSelectDelayDelete = this.SelectedDelayDelete;

                            mLastSettingModel.LastSelectQRReg = this.SelectedQRReg;

                            mLastSettingModel.LastSelectQRIndex = this.SelectedQRIndex;


                            mLastSettingModel.LastSelectedSpace = this.SelectedSpace;

                            mLastSettingModel.LastSelectedReceiveSelf = this.SelectedReceiveSelf;
                            mLastSettingModel.LastSelectedPushMerchant = this.SelectedPushMerchant;

                            mLastSettingModel.LastNoSelectList = GetNoSelectList();

                            BottomBtnState = 0;


                            IsCancelEnable = true;

                            // Writes the saved choices into the cached server result and publishes
                            // it as GlobalValues.MerchantModel.
                            UpdateMerResult();


                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "保存しました。");
                        }
                        else
                        {
                            // On a null result nothing is updated. The snapshot, GlobalValues and
                            // BottomBtnState are left as they were.
                            System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, "保存できませんでした。");
                        }

                    }));
                });
            }

        }


        /// <summary>
        /// Drops the references to the snapshot, the server result and the bound lists. It also
        /// removes the Messenger registration, so folder-dialog messages no longer reach this
        /// instance.
        /// </summary>
        public void Dispose()
        {



            if (mLastSettingModel != null)
            {
                mLastSettingModel = null;
            }

            if (mResultModel != null)
            {
                mResultModel = null;

            }

            mCurrentNoSelectList = null;

            Prod_code_type = null;
            Jahis_setting = null;
            Switch_insurance_symbol = null;
            Switch_insurance_number = null;
            Switch_pe_bearer_no = null;
            Switch_pe_beneficiary_no = null;
            Switch_space = null;
            HospitalModels = null;
            PatientModels = null;
            MedicineModels = null;




            Messenger.Default.Unregister(this);

        }

        #region LoadNetworkConfig

        /// <summary>
        /// Binds each server list that is present and takes its first item with selected set as
        /// both the current choice and the snapshot value. When no item is marked, both keep their
        /// previous values. For example, switch_save_extension items with index 0 unselected and
        /// index 1 selected give SelectedSaveExt 1. Requires mResultModel and its setting to be
        /// non-null, which SetMerchantResultModel checks before calling.
        /// </summary>
        private void LoadNetworkConfig()
        {

            if (mResultModel.setting.switch_space != null)
            {
                Switch_space = mResultModel.setting.switch_space;
                foreach (var model in Switch_space)
                {
                    if (model.selected)
                    {
                        SelectedSpace = model;
                        mLastSettingModel.LastSelectedSpace = model;
                        break;
                    }
                }
            }



            if (mResultModel.setting.prod_code_type != null)
            {
                Prod_code_type = mResultModel.setting.prod_code_type;
                foreach (var model in Prod_code_type)
                {
                    if (model.selected)
                    {
                        SelectedProd = model;
                        mLastSettingModel.LastSelectedProd = model;
                        break;
                    }
                }
            }

            if (mResultModel.setting.jahis_setting != null)
            {
                Jahis_setting = mResultModel.setting.jahis_setting;
                foreach (var model in Jahis_setting)
                {
                    if (model.selected)
                    {
                        SelectedJahis = model;
                        mLastSettingModel.LastSelectedJahis = model;
                        break;
                    }
                }

            }

            if (mResultModel.setting.switch_insurance_symbol != null)
            {
                Switch_insurance_symbol = mResultModel.setting.switch_insurance_symbol;

                foreach (var model in Switch_insurance_symbol)
                {
                    if (model.selected)
                    {
                        SelectedInsuranceSymbol = model;
                        mLastSettingModel.LastSelectedInsuranceSymbol = model;
                        break;
                    }
                }


            }
            if (mResultModel.setting.switch_insurance_number != null)
            {
                Switch_insurance_number = mResultModel.setting.switch_insurance_number;

                foreach (var model in Switch_insurance_number)
                {
                    if (model.selected)
                    {
                        SelectedInsuranceNumber = model;
                        mLastSettingModel.LastSelectedInsuranceNumber = model;
                        break;
                    }
                }


            }

            if (mResultModel.setting.switch_pe_bearer_no != null)
            {
                Switch_pe_bearer_no = mResultModel.setting.switch_pe_bearer_no;

                foreach (var model in Switch_pe_bearer_no)
                {
                    if (model.selected)
                    {
                        SelectedPeBearerNo = model;
                        mLastSettingModel.LastSelectedPeBearerNo = model;
                        break;
                    }
                }
            }
            if (mResultModel.setting.switch_pe_beneficiary_no != null)
            {
                Switch_pe_beneficiary_no = mResultModel.setting.switch_pe_beneficiary_no;
                foreach (var model in Switch_pe_beneficiary_no)
                {
                    if (model.selected)
                    {
                        SelectedPeBeneficiaryNo = model;
                        mLastSettingModel.LastSelectedPeBeneficiaryNo = model;
                        break;
                    }
                }
            }


            // The int-valued choices from here on keep no list property in this class; only the
            // index of the marked item is stored. Each of the six after this one also writes that
            // index to GlobalValues.
            if (mResultModel.setting.switch_save_extension != null)
            {
                foreach (var model in mResultModel.setting.switch_save_extension)
                {
                    if (model.selected)
                    {
                        SelectedSaveExt = model.index;
                        mLastSettingModel.LastSelectSaveExt = model.index;
                        break;
                    }
                }
            }


            //0:Input画像を保存する場合とPDFに出力する場合。 1:PDF形式にのみ出力し、Input画像を移動させる。
            if (mResultModel.setting.pdf_selection_mode != null)
            {
                foreach (var model in mResultModel.setting.pdf_selection_mode)
                {
                    if (model.selected)
                    {
                        SelectedPdfMode = model.index;
                        mLastSettingModel.LastSelectPdfMode = model.index;
                        GlobalValues.PdfMode = model.index;
                        break;
                    }
                }


            }

            //0:Inputディレクトリにある画像は削除しない。 1:ディレクトリのファイルを削除する。
            if (mResultModel.setting.switch_pdf_delete != null)
            {
                foreach (var model in mResultModel.setting.switch_pdf_delete)
                {
                    if (model.selected)
                    {
                        SelectedPdfDelete = model.index;
                        mLastSettingModel.LastSelectPdfDelete = model.index;
                        GlobalValues.PdfDelete = model.index;
                        break;
                    }
                }

            }

            //0:遅らせて削除しない  >0 遅らせて削除する
            if (mResultModel.setting.switch_pdf_delay_delete != null)
            {
                foreach (var model in mResultModel.setting.switch_pdf_delay_delete)
                {
                    if (model.selected)
                    {
                        SelectedDelayDelete = model.index;
                        mLastSettingModel.LastSelectDelayDelete = model.index;
                        GlobalValues.DelayDelete = model.index;
                        break;
                    }
                }

            }

            // 0:QRコードを認識しない 1:QRコードを認識
            if (mResultModel.setting.switch_qr_recognition != null)
            {
                foreach (var model in mResultModel.setting.switch_qr_recognition)
                {
                    if (model.selected)
                    {
                        SelectedQRReg = model.index;
                        mLastSettingModel.LastSelectQRReg = model.index;
                        GlobalValues.QRReg = model.index;
                        break;
                    }
                }

            }

            if (mResultModel.setting.switch_show_qr_mode != null)
            {
                foreach (var model in mResultModel.setting.switch_show_qr_mode)
                {
                    if (model.selected)
                    {
                        SelectedQRIndex = model.index;
                        mLastSettingModel.LastSelectQRIndex = model.index;
                        GlobalValues.QRIndexMode = model.index;
                        break;
                    }
                }

            }

            // 送信先が所属する店舗のみにするかどうか
            if (mResultModel.setting.jahis_receive_self != null)
            {

                Console.WriteLine("setting.jahis_receive_self != null");
                foreach (var model in mResultModel.setting.jahis_receive_self)
                {
                    if (model.selected)
                    {
                        Console.WriteLine($"model.selected === model.index {model.index}");
                        SelectedReceiveSelf = model.index;
                        mLastSettingModel.LastSelectedReceiveSelf = model.index;
                        GlobalValues.ReceiveSelf = model.index;
                        break;
                    }
                }
            }

            // 送信先の初期値 
            if (mResultModel.setting.jahis_push_list != null)
            {


                Console.WriteLine("mResultModel.setting.jahis_push_list != null");
                // Set after SelectedReceiveSelf. A marked item with an empty id therefore makes
                // the setter force SelectedReceiveSelf to 1 after the server value was stored in
                // it and in the snapshot.
                Jahis_push_list = mResultModel.setting.jahis_push_list;

                foreach (var model in Jahis_push_list)
                {
                    if (model.selected)
                    {

                        Console.WriteLine(" jahis_push_list.model.selected");
                        SelectedPushMerchant = model;

                        mLastSettingModel.LastSelectedPushMerchant = model;
                        break;
                    }

                }
            }
            else
            {
                Console.WriteLine(" mResultModel.setting.jahis_push_list == null");

            }


            // Refills the existing option collections in place with the server's OptionModel
            // objects, so ticks made in the view land on the same objects that UpdateMerResult
            // rewrites. A group missing from the reply keeps its previous options.
            if (mResultModel.setting.jahis_fields != null)
            {
                FeedbackJahisTypeModel jahisFields = mResultModel.setting.jahis_fields;
                if (jahisFields.hospital != null)
                {
                    HospitalModels.Clear();
                    foreach (var item in jahisFields.hospital.options)
                    {
                        HospitalModels.Add(item);
                    }
                }
                if (jahisFields.patient != null)
                {
                    PatientModels.Clear();
                    foreach (var item in jahisFields.patient.options)
                    {
                        PatientModels.Add(item);
                    }
                }
                if (jahisFields.medicineList != null)
                {
                    MedicineModels.Clear();
                    foreach (var item in jahisFields.medicineList.options)
                    {
                        MedicineModels.Add(item);
                    }
                }



                // The current list and the snapshot start equal, so the ticks loaded from the
                // server do not count as a change.
                mCurrentNoSelectList = GetNoSelectList();
                mLastSettingModel.LastNoSelectList = mCurrentNoSelectList;

                // Rebuilds the preview now that the options are filled. Calls made while the four
                // selections were being set ran before the lists held these options.
                UpdatePreviewText();



            }





        }
        #endregion
        /// <summary>
        /// Rewrites mResultModel in place: tmpResultModel is the same object, not a copy. Item
        /// lists are marked with == against the current selection, which matches when the selection
        /// came from these same list objects, as LoadNetworkConfig binds them. Int lists are marked
        /// by index; for example, with SelectedPdfMode 1, only the pdf_selection_mode item with
        /// index 1 stays selected. The result then becomes GlobalValues.MerchantModel.
        /// </summary>
        public void UpdateMerResult()
        {
            MerchantResult tmpResultModel = mResultModel;
            tmpResultModel.setting.path_source = InputDirPath;
            tmpResultModel.setting.path_destination = OutputDirPath;
            tmpResultModel.setting.nsips_folder = NsDirPath;
            tmpResultModel.setting.path_image_encrypted = PreZipDirPath;

            if (tmpResultModel.setting.prod_code_type != null)
            {

                foreach (var model in tmpResultModel.setting.prod_code_type)
                {
                    model.selected = model == SelectedProd;
                }
            }

            if (tmpResultModel.setting.switch_space != null)
            {
                foreach (var model in tmpResultModel.setting.switch_space)
                {
                    model.selected = model == SelectedSpace;
                }
            }

            if (tmpResultModel.setting.jahis_setting != null)
            {
                foreach (var model in tmpResultModel.setting.jahis_setting)
                {
                    model.selected = model == SelectedJahis;
                }
            }

            if (tmpResultModel.setting.switch_insurance_symbol != null)
            {
                foreach (var model in tmpResultModel.setting.switch_insurance_symbol)
                {
                    model.selected = model == SelectedInsuranceSymbol;
                }
            }

            if (tmpResultModel.setting.switch_insurance_number != null)
            {
                foreach (var model in tmpResultModel.setting.switch_insurance_number)
                {
                    model.selected = model == SelectedInsuranceNumber;
                }
            }

            if (tmpResultModel.setting.switch_pe_bearer_no != null)
            {
                foreach (var model in tmpResultModel.setting.switch_pe_bearer_no)
                {
                    model.selected = model == SelectedPeBearerNo;
                }
            }

            if (tmpResultModel.setting.switch_pe_beneficiary_no != null)
            {
                foreach (var model in tmpResultModel.setting.switch_pe_beneficiary_no)
                {
                    model.selected = model == SelectedPeBeneficiaryNo;
                }
            }

            if (tmpResultModel.setting.switch_save_extension != null)
            {
                foreach (var model in tmpResultModel.setting.switch_save_extension)
                {
                    model.selected = model.index == SelectedSaveExt;
                }
            }
            if (tmpResultModel.setting.switch_show_qr_mode != null)
            {
                foreach (var model in tmpResultModel.setting.switch_show_qr_mode)
                {
                    model.selected = model.index == SelectedQRIndex;
                }
            }

            if (tmpResultModel.setting.switch_qr_recognition != null)
            {
                foreach (var model in tmpResultModel.setting.switch_qr_recognition)
                {
                    model.selected = model.index == SelectedQRReg;
                }
            }

            if (tmpResultModel.setting.pdf_selection_mode != null)
            {
                foreach (var model in tmpResultModel.setting.pdf_selection_mode)
                {
                    model.selected = model.index == SelectedPdfMode;
                }
            }

            if (tmpResultModel.setting.switch_pdf_delete != null)
            {
                foreach (var model in tmpResultModel.setting.switch_pdf_delete)
                {
                    model.selected = model.index == SelectedPdfDelete;
                }
            }

            if (tmpResultModel.setting.switch_pdf_delay_delete != null)
            {
                foreach (var model in tmpResultModel.setting.switch_pdf_delay_delete)
                {
                    model.selected = model.index == SelectedDelayDelete;
                }
            }

            if (tmpResultModel.setting.jahis_receive_self != null)
            {
                foreach (var model in tmpResultModel.setting.jahis_receive_self)
                {
                    model.selected = model.index == SelectedReceiveSelf;
                }
            }
            if (tmpResultModel.setting.jahis_push_list != null)
            {
                foreach (var model in tmpResultModel.setting.jahis_push_list)
                {
                    model.selected = model == SelectedPushMerchant;
                }
            }

            // Field options are ticked unless their value is in mCurrentNoSelectList. That list is
            // refreshed only by UpdatePreviewText, cancel and LoadNetworkConfig, while the request
            // body used a fresh GetNoSelectList.
            if (tmpResultModel.setting.jahis_fields != null)
            {
                FeedbackJahisTypeModel jahisFields = tmpResultModel.setting.jahis_fields;
                if (jahisFields.hospital != null)
                {
                    foreach (var item in jahisFields.hospital.options)
                    {
                        if (mCurrentNoSelectList.Contains(item.value))
                        {
                            item.selected = false;
                        }
                        else
                        {
                            item.selected = true;
                        }

                    }
                }
                if (jahisFields.patient != null)
                {
                    foreach (var item in jahisFields.patient.options)
                    {
                        if (mCurrentNoSelectList.Contains(item.value))
                        {
                            item.selected = false;
                        }
                        else
                        {
                            item.selected = true;
                        }

                    }
                }
                if (jahisFields.medicineList != null)
                {
                    foreach (var item in jahisFields.medicineList.options)
                    {
                        if (mCurrentNoSelectList.Contains(item.value))
                        {
                            item.selected = false;
                        }
                        else
                        {
                            item.selected = true;
                        }
                    }
                }
            }

            Console.WriteLine("mCurrentNoSelectList = " + Newtonsoft.Json.JsonConvert.SerializeObject(mCurrentNoSelectList));
            GlobalValues.MerchantModel = tmpResultModel;

            Console.WriteLine("tmpResultModel = " + Newtonsoft.Json.JsonConvert.SerializeObject(tmpResultModel) + " ");
        }

    }
}
