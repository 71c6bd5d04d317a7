/*
 * Code-behind for a placeholder view; its constructor only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Template
{
    /// <summary>
    /// HomeSkeletonScreen.xaml 的交互逻辑
    /// </summary>
    public partial class HomeSkeletonScreen : UserControl
    {
        public HomeSkeletonScreen()
        {
            InitializeComponent();
        }
    }
}
