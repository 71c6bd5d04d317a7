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

        /// <summary>
        /// Clears the selection after a row is opened, so a second click on the same row opens it
        /// again.
        /// </summary>
        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox.SelectedIndex != -1)
            {
                Dispatcher.BeginInvoke(new System.Action(() => listBox.SelectedIndex = -1));
            }
        }
    }
}
