using System.Windows;
using System.Windows.Controls;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class HomePageView : UserControl
    {
        public HomePageView()
        {
            InitializeComponent();
            DataContext = new HomeViewModel();
        }

        public void DeleteAll()
        {
            (DataContext as HomeViewModel)?.DeleteAll();
        }

        public void Dispose()
        {
            (DataContext as HomeViewModel)?.Dispose();
        }
    }
}
