/*
 * Shows an error message in a window aligned to its owner's top edge and horizontally centered on
 * it, repositioning when the window loads and whenever the text changes.
 */
using System;
using System.Windows;

namespace Tortabex.Views
{

    public partial class ErrorMessageWindow : Window
    {
        public ErrorMessageWindow()
        {
            InitializeComponent();
        }

        public void UpdateErrorMsg(string errorMsg)
        {
            // Null, empty or unchanged messages are skipped, which avoids a needless relayout.
            if (!string.IsNullOrEmpty(errorMsg) && ErrMsgTB.Text != errorMsg)
            {
                ErrMsgTB.Text = errorMsg;
                // Forces layout so that ActualWidth reflects the new text before it is used for
                // centering.
                ErrorWindow.UpdateLayout();
                UpdateLocation();
            }

        }

        private void Window_loaded(object sender, RoutedEventArgs e)
        {
            UpdateLocation();
        }

        private void UpdateLocation()
        {
            double top = Owner.Top;
            // For example, owner Left 100, owner width 800 and own width 300 give 100 + 400 − 150
            // = 350. Owner must be set before this runs.
            double left = Owner.Left + Owner.ActualWidth / 2 - this.ActualWidth / 2;
            Console.WriteLine($"ErrorWindow ActualWidth =  {ActualWidth}");
            this.Left = left;
            this.Top = top;
        }
    }
}
