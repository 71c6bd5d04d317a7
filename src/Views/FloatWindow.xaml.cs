using System.Windows;
using System.Windows.Controls;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class FloatWindow : Window
    {
        public FloatWindow()
        {
            InitializeComponent();
            DataContext = new FloatViewModel();
        }

    }
}
