using System.Windows;
using System.Windows.Controls;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class SelectDirAgainDialogView : UserControl
    {
        public SelectDirAgainDialogView()
        {
            InitializeComponent();
            // Each view makes its own view model, so instances share no state.
            DataContext = new SelectDirAgainDialogViewModel();
        }

    }
}
