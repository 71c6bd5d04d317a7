using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class FloatWindow : Window
    {
        public FloatWindow()
        {
            InitializeComponent();
            // The base constructor has already put this window in Application.Current.Windows, so
            // the view model finds it and opens the code window in mode 0.
            FloatViewModel viewModel = new FloatViewModel();
            DataContext = viewModel;
            Height = viewModel.QRIndexMode == 0 ? FloatWindowValue.HasQRHeight : FloatWindowValue.NoQRHeight;
            Closed += (s, e) => viewModel.Dispose();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
