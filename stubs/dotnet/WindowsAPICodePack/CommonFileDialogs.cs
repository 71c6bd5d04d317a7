// Stand-in for the Windows API Code Pack shell dialogs (namespace Microsoft.WindowsAPICodePack.Dialogs),
// written for Tortabex from its callers. It has only the members this program calls:
// CommonOpenFileDialog (Title, IsFolderPicker, FileName, ShowDialog), CommonSaveFileDialog
// (InitialDirectory, Title, DefaultExtension, DefaultFileName, FileName, RestoreDirectory,
// Filters.Add, ShowDialog), CommonFileDialogFilter and CommonFileDialogResult.
// The dialogs are handed on to the framework's WinForms FolderBrowserDialog, OpenFileDialog and
// SaveFileDialog. ShowDialog must be called on an STA thread (the WPF UI thread is one).

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>Picks an existing file, or a folder when IsFolderPicker is set.</summary>
    public class CommonOpenFileDialog
    {
        public string Title { get; set; }

        public bool IsFolderPicker { get; set; }

        /// <summary>The chosen file or folder, set when ShowDialog returns Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog())
                {
                    dialog.Description = Title ?? string.Empty;
                    dialog.ShowNewFolderButton = true;
                    // Mono's folder browser can answer OK with nothing selected: that counts as Cancel.
                    if (dialog.ShowDialog() == DialogResult.OK && !string.IsNullOrEmpty(dialog.SelectedPath))
                    {
                        FileName = dialog.SelectedPath;
                        return CommonFileDialogResult.Ok;
                    }
                    return CommonFileDialogResult.Cancel;
                }
            }

            using (var dialog = new OpenFileDialog())
            {
                if (!string.IsNullOrEmpty(Title))
                {
                    dialog.Title = Title;
                }
                dialog.CheckFileExists = true;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    FileName = dialog.FileName;
                    return CommonFileDialogResult.Ok;
                }
                return CommonFileDialogResult.Cancel;
            }
        }
    }

    /// <summary>Asks for a file name to save to.</summary>
    public class CommonSaveFileDialog
    {
        private readonly Collection<CommonFileDialogFilter> filters = new Collection<CommonFileDialogFilter>();

        public string InitialDirectory { get; set; }

        public string Title { get; set; }

        /// <summary>Extension added when the user types a name without one ("pdf" or ".pdf").</summary>
        public string DefaultExtension { get; set; }

        /// <summary>Name proposed when the dialog opens.</summary>
        public string DefaultFileName { get; set; }

        public bool RestoreDirectory { get; set; }

        public Collection<CommonFileDialogFilter> Filters
        {
            get { return filters; }
        }

        /// <summary>The chosen path, set when ShowDialog returns Ok.</summary>
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new SaveFileDialog())
            {
                if (!string.IsNullOrEmpty(Title))
                {
                    dialog.Title = Title;
                }
                if (!string.IsNullOrEmpty(InitialDirectory))
                {
                    dialog.InitialDirectory = InitialDirectory;
                }
                if (!string.IsNullOrEmpty(DefaultExtension))
                {
                    dialog.DefaultExt = DefaultExtension.TrimStart('.');
                    dialog.AddExtension = true;
                }
                if (!string.IsNullOrEmpty(DefaultFileName))
                {
                    dialog.FileName = DefaultFileName;
                }
                dialog.RestoreDirectory = RestoreDirectory;
                dialog.OverwritePrompt = true;
                if (filters.Count > 0)
                {
                    dialog.Filter = string.Join("|", filters.Select(f => f.ToWinFormsFilter()));
                }

                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    FileName = dialog.FileName;
                    return CommonFileDialogResult.Ok;
                }
                return CommonFileDialogResult.Cancel;
            }
        }
    }

    /// <summary>One entry of the file-type list, e.g. ("PDF", "*.pdf") or ("Images", "jpg,png").</summary>
    public class CommonFileDialogFilter
    {
        private readonly string displayName;
        private readonly List<string> extensions = new List<string>();

        public CommonFileDialogFilter(string rawDisplayName, string extensionList)
        {
            displayName = rawDisplayName ?? string.Empty;
            if (extensionList != null)
            {
                foreach (string part in extensionList.Split(new[] { ',', ';' }))
                {
                    string ext = part.Trim().TrimStart('*').TrimStart('.');
                    if (ext.Length > 0)
                    {
                        extensions.Add(ext);
                    }
                }
            }
        }

        // WinForms form: "Name (*.a;*.b)|*.a;*.b"; no extension means every file.
        internal string ToWinFormsFilter()
        {
            string patterns = extensions.Count == 0 ? "*.*" : string.Join(";", extensions.Select(e => "*." + e));
            string display = (displayName + " (" + patterns + ")").Trim();
            return display + "|" + patterns;
        }
    }
}
