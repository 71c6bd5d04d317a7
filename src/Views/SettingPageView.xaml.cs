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
    }
}
