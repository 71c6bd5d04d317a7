/*
 * A TextBox whose template supplies a reset button. OnApplyTemplate finds the button by name and
 * wires its click to clear the text.
 */
using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Template
{
    public class OutputDirTextBox : TextBox
    {
        private const string ElementResetBtn = "PART_ResetBtn";

        public Button ResetBtn;

        /// <summary>
        /// Overriding the default style key makes WPF look up the style keyed by this type, which
        /// must contain the PART_ResetBtn button.
        /// </summary>
        static OutputDirTextBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(OutputDirTextBox), new FrameworkPropertyMetadata(typeof(OutputDirTextBox)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            ResetBtn = this.GetTemplateChild(ElementResetBtn) as Button;//获取引用
            // Clicking the button sets Text to an empty string.
            ResetBtn.Click += (object s, RoutedEventArgs e) =>
            {
                this.Text = "";
            };

        }

    }

}
