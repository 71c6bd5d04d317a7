/*
 * A templated control with no logic of its own. It exposes an id string and two commands as
 * dependency properties so its template can bind text and buttons to them. The static constructor
 * makes WPF use the default style keyed by this type, and that style supplies the visual tree.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Template
{
    public class NoEndFlagItem : Control
    {
        #region 依赖属性
        /// <summary>
        /// PreId defaults to an empty string, so bindings see "" rather than null.
        /// </summary>
        public static readonly DependencyProperty PreIdProperty =
       DependencyProperty.Register("PreId", typeof(string), typeof(NoEndFlagItem), new PropertyMetadata(""));
        /// <summary>
        /// Both commands are registered without metadata, so they stay null until the owner assigns
        /// them.
        /// </summary>
        public static readonly DependencyProperty DetailCommandProperty =
          DependencyProperty.Register(nameof(DetailCommand), typeof(RelayCommand), typeof(NoEndFlagItem));
        public static readonly DependencyProperty CloseCommandProperty =
          DependencyProperty.Register(nameof(CloseCommand), typeof(RelayCommand), typeof(NoEndFlagItem));
        public string PreId
        {
            get { return (string)GetValue(PreIdProperty); }
            set { SetValue(PreIdProperty, value); }
        }
        public RelayCommand DetailCommand
        {
            get { return (RelayCommand)GetValue(DetailCommandProperty); }
            set { SetValue(DetailCommandProperty, value); }
        }
        public RelayCommand CloseCommand
        {
            get { return (RelayCommand)GetValue(CloseCommandProperty); }
            set { SetValue(CloseCommandProperty, value); }
        }
        #endregion

        static NoEndFlagItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NoEndFlagItem), new FrameworkPropertyMetadata(typeof(NoEndFlagItem)));
        }

        public NoEndFlagItem() : base()
        {
        }
    }
}
