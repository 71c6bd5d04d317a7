/*
 * A templated control with no logic of its own. It exposes a patient name and id plus detail and
 * close commands as dependency properties so its template can bind to them. The static constructor
 * makes WPF use the default style keyed by this type, and that style provides the visual tree.
 * Values are read through the CLR wrappers, which call GetValue and SetValue on the registered
 * properties.
 */
using GalaSoft.MvvmLight.Command;
using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Template
{
    public class NsipsErrorItem : Control
    {
        #region 依赖属性
        /// <summary>
        /// The registered names match the wrapper property names, and both text properties default
        /// to an empty string.
        /// </summary>
        public static readonly DependencyProperty PatientNameProperty =
       DependencyProperty.Register("PatientName", typeof(string), typeof(NsipsErrorItem), new PropertyMetadata(""));
        public static readonly DependencyProperty PatientIdProperty =
      DependencyProperty.Register("PatientId", typeof(string), typeof(NsipsErrorItem), new PropertyMetadata(""));
        /// <summary>
        /// These are registered without metadata, so each command is null until it is set.
        /// </summary>
        public static readonly DependencyProperty DetailCommandProperty =
          DependencyProperty.Register(nameof(DetailCommand), typeof(RelayCommand), typeof(NsipsErrorItem));
        public static readonly DependencyProperty CloseCommandProperty =
          DependencyProperty.Register(nameof(CloseCommand), typeof(RelayCommand), typeof(NsipsErrorItem));
        public string PatientId
        {
            get { return (string)GetValue(PatientIdProperty); }
            set { SetValue(PatientIdProperty, value); }
        }
        public string PatientName
        {
            get { return (string)GetValue(PatientNameProperty); }
            set { SetValue(PatientNameProperty, value); }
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

        /// <summary>
        /// Overriding the default style key makes WPF look up the style keyed by NsipsErrorItem
        /// rather than by Control.
        /// </summary>
        static NsipsErrorItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NsipsErrorItem), new FrameworkPropertyMetadata(typeof(NsipsErrorItem)));
        }

        public NsipsErrorItem() : base()
        {
        }
    }
}
