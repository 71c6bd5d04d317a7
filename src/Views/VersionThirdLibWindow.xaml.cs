using System.Windows;
using System.Windows.Controls;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class VersionThirdLibWindow : Window
    {
        public VersionThirdLibWindow()
        {
            InitializeComponent();

        }

    }
}
