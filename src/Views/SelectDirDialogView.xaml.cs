using System.Windows;
using System.Windows.Controls;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class SelectDirDialogView : UserControl
    {
        public SelectDirDialogView(string input, string output, int qrIndexMode)
        {
            InitializeComponent();
            // The paths and QR mode go straight to the view model; this view keeps no copy of
            // them.
            DataContext = new SelectDirDialogViewModel(input, output, qrIndexMode);
        }

    }
}
