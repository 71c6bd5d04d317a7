/*
 * Attaches to a PasswordBox and handles each PasswordChanged event in two steps. First it copies
 * the typed text into the PassWordExtensions.Password attached property. Then it sets PassLength
 * to whether that text is non-empty. Together with the property's change handler, this gives a
 * two-way link between the box and a bound string. Handlers are added in OnAttached and removed in
 * OnDetaching.
 */
using System.Windows.Interactivity;
using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Common.Extended
{
    /// <summary>
    /// Password Passing Command
    /// </summary>
    public class PasswordBoxBehavior : Behavior<PasswordBox>
    {
        /// <summary>
        /// Attach Password Changed Handler
        /// </summary>
        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.PasswordChanged += OnPasswordChanged;
            // Multicast handlers run in subscription order, so OnPassLengthChanged reads the
            // attached Password after OnPasswordChanged has updated it. Swapping these two lines
            // would measure the previous text.
            AssociatedObject.PasswordChanged += OnPassLengthChanged;
        }

        /// <summary>
        /// Refresh Password Value
        /// </summary>
        private static void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            string passWord = PassWordExtensions.GetPassword(passwordBox);

            // The equality check skips the write when a binding has already set the same value.
            if (passwordBox != null && passwordBox.Password != passWord)
            {
                PassWordExtensions.SetPassword(passwordBox, passwordBox.Password);
            }
        }

        /// <summary>
        /// Refresh Password Length Value
        /// </summary>
        private static void OnPassLengthChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            string passWord = PassWordExtensions.GetPassword(passwordBox);

            if (passwordBox != null)
            {
                // For example, deleting the last character leaves a length of 0 and sets
                // PassLength to false.
                PassWordExtensions.SetPassLength(passwordBox, passWord.Length > 0);
            }
        }

        /// <summary>
        /// Detach Password Changed Handler
        /// </summary>
        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.PasswordChanged -= OnPasswordChanged;
            AssociatedObject.PasswordChanged -= OnPassLengthChanged;
        }
    }
}
