using System.Windows;
using System.Windows.Controls;
using Tortabex.Common;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class VersionThirdLibWindow : Window
    {
        public VersionThirdLibWindow()
        {
            InitializeComponent();
            // The version text is set once at construction and is not refreshed while the window
            // is open.
            VersionText.Text = Utils.GetVersionStr();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

    }
}
