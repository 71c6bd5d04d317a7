using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Template
{
    /// <summary>
    /// NspisSkeletonTemplate.xaml 的交互逻辑
    /// </summary>
    public partial class NspisSkeletonTemplate : UserControl
    {
        /// <summary>
        /// Fixed grey placeholder shapes shown while a list loads.
        /// </summary>
        public NspisSkeletonTemplate()
        {
            InitializeComponent();
        }
    }
}
