using System.Windows;
using System.Windows.Controls;
using Tortabex.Models;
using Tortabex.ViewModels;

namespace Tortabex.Views
{
    public partial class SettingPageView : UserControl
    {
        public SettingPageView()
        {
            InitializeComponent();
            DataContext = new SettingViewModel();
        }

        public void SetMerchantResultModel(MerchantResult resultModel)
        {
            (DataContext as SettingViewModel)?.SetMerchantResultModel(resultModel);
        }

        public void Dispose()
        {
            (DataContext as SettingViewModel)?.Dispose();
        }

        /// <summary>
        /// A ticked or unticked output field reaches the preview and the change check only
        /// through UpdatePreviewText.
        /// </summary>
        private void OptionCheckBox_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as SettingViewModel)?.UpdatePreviewText();
        }
    }
}
