/*
 * Code-behind for a placeholder template; its constructor only loads the XAML-defined content
 * through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Template
{
    /// <summary>
    /// NsipsSkeletonTemplate.xaml 的交互逻辑
    /// </summary>
    public partial class NsipsSkeletonTemplate : UserControl
    {
        public NsipsSkeletonTemplate()
        {
            InitializeComponent();
        }
    }
}
