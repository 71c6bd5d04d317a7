/*
 * Code-behind for a placeholder view; the constructor only loads its XAML content through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Tortabex.Template
{
    /// <summary>
    /// HistorySkeletonScreen.xaml 的交互逻辑
    /// </summary>
    public partial class HistorySkeletonScreen : UserControl
    {
        public HistorySkeletonScreen()
        {
            InitializeComponent();
        }
    }
}
