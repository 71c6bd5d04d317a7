using System.Windows;
using System.Windows.Controls;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class UsageWindow : Window
    {
        public UsageWindow()
        {
            InitializeComponent();
            // The view model puts the PDF viewer into the host and loads the manual.
            UsageViewModel viewModel = new UsageViewModel(PdfHost);
            DataContext = viewModel;
            Closed += (s, e) => viewModel.Dispose();
        }

    }
}
