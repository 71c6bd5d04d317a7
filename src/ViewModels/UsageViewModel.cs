/*
 * Shows the bundled PDF manual inside a WinForms host and lets the user save a copy of it. The
 * constructor puts the viewer's panel into the host and loads the file from Resources\Pdf under
 * the program's folder; PDFState reports whether that load worked. Dispose releases the loaded
 * document and drops both references.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.WindowsAPICodePack.Dialogs;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;
using Tortabex.Common;
using System.IO;
using System.Windows.Controls;
using Spire.Pdf;
using System.Windows.Forms.Integration;
using Tortabex.Views;

namespace Tortabex.ViewModels
{
    public class UsageViewModel : ViewModelBase
    {
        /// <summary>
        /// Created in the constructor, then released and nulled by Dispose.
        /// </summary>
        private PDFViewer mPdfViewer;
    
        private WindowsFormsHost WinFormHost;
        public UsageViewModel(WindowsFormsHost WinFormHost)
        {
            this.WinFormHost = WinFormHost;
            // Set true here and not changed anywhere else in this class.
            IsShowDownload = true;
            mPdfViewer = new PDFViewer();
            // Without a panel the host is left empty, but LoadPDF still runs.
            if (mPdfViewer.GetPanel() != null)
            {
                this.WinFormHost.Child = (System.Windows.Forms.Control)mPdfViewer.GetPanel();
            }
            LoadPDF();
        }

        /// <summary>
        /// 1 after the manual has loaded into the viewer; 0 when the file is missing, the viewer is
        /// null or the load threw.
        /// </summary>
        private int pdfState;
        public int PDFState
        {
            set
            {
                pdfState = value;
                // The parameterless call raises the change under the calling property's name, here
                // PDFState.
                RaisePropertyChanged();
            }
            get => pdfState;
        }

        private bool isShowDownload;
        public bool IsShowDownload
        {
            set
            {
                isShowDownload = value;
                RaisePropertyChanged();
            }
            get => isShowDownload;
        }

        private RelayCommand selDownloadDirCommand;
        public RelayCommand SelDownloadDirCommand
        {
            get
            {
                if (selDownloadDirCommand == null)
                {
                    selDownloadDirCommand = new RelayCommand(() => { SelDownloadDirAction(); }, false);
                }
                return selDownloadDirCommand;
            }
        }

        private void SelDownloadDirAction()
        {
            try
            {
                // The save dialog starts in the user's documents folder, offers only *.pdf files
                // and proposes the manual's name with a pdf extension.
                Microsoft.WindowsAPICodePack.Dialogs.CommonSaveFileDialog dialog = new Microsoft.WindowsAPICodePack.Dialogs.CommonSaveFileDialog();
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.Title = I18nStrings.MainDownloadDirNameTip;
                dialog.Filters.Add(new CommonFileDialogFilter("", "*.pdf"));
                dialog.DefaultExtension = "pdf";
                dialog.RestoreDirectory = true;
                dialog.DefaultFileName = "tortabex-manual";

                if (dialog.ShowDialog() == CommonFileDialogResult.Ok)
                {
                    string destPath = dialog.FileName;
                    
                    // The source is resolved against the program's folder, not the current working
                    // directory, so a launch from elsewhere still finds the bundled file.
                    string sourcePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Pdf\tortabex-manual.pdf");
                    // If the bundled file is missing, nothing is copied and no message appears.
                    if (File.Exists(sourcePath))
                    {
                        // The copy passes true, so a file already at the chosen path is replaced.
                        try
                        {
                            //拷贝文件
                            File.Copy(sourcePath, destPath, true);
                            Utils.LoggerDebug("Usage pdf download OK");
                            MessageBox.Show(Application.Current.MainWindow, I18nStrings.MainDownloadOKTip);
                        }
                        catch (Exception ee)
                        {
                            // A copy failure shows the fail tip here. Errors from the dialog
                            // itself reach the outer handler and are reported through
                            // UploadHandleError.
                            MessageBox.Show(Application.Current.MainWindow, I18nStrings.MainDownloadFailTip);
                        }
                    }
                }

            }
            catch (Exception e)
            {
                Utils.UploadHandleError("UsageViewModel", "SelDownloadDirAction", e);
            }
        }

        private void LoadPDF()
        {
            try
            {
                String pdfPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Resources\Pdf\tortabex-manual.pdf");
                Console.WriteLine("pdfPath == " + pdfPath);
                // Both the file and the viewer must exist; otherwise the state drops to 0 without
                // an error report.
                if (File.Exists(pdfPath) && mPdfViewer != null)
                {
                    mPdfViewer.LoadPdfWithPath(pdfPath);
                    PDFState = 1;
                }
                else
                {
                    PDFState = 0;
                }
            }
            catch (Exception e)
            {
                PDFState = 0;
                Utils.UploadHandleError("UsageViewModel", "LoadPDF", e);
            }
        }

        /// <summary>
        /// The host's child is not cleared here; only this view model's references are dropped,
        /// after the document is released.
        /// </summary>
        public void Dispose()
        {
            WinFormHost = null;
            if (mPdfViewer != null)
            {
                mPdfViewer.ReleaseLoadedDoc();
                mPdfViewer = null;
            }
        }
    }
}
