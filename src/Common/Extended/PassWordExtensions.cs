/*
 * Defines two attached properties for a PasswordBox: Password mirrors the box's text so it can be
 * data bound, and PassLength carries a boolean. A change to Password from a binding is pushed into
 * PasswordBox.Password, and PasswordBoxBehavior pushes typed text back the other way. The static
 * Get and Set methods follow the attached-property pattern that XAML uses to find them.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Tortabex.Common.Extended
{
    /// <summary>
    /// Password Extensions
    /// </summary>
    public class PassWordExtensions
    {
        /// <summary>
        /// Password Changed
        /// </summary>
        private static void OnPasswordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Targets that are not a PasswordBox are ignored, so setting Password on another
            // element only stores the value.
            PasswordBox passwordBox = sender as PasswordBox;
            string passWord = (string)e.NewValue;

            // The comparison stops a loop. When typing updates this property through the behavior,
            // the values already match, so Password is not reassigned and no further
            // PasswordChanged event is raised.
            if (passwordBox != null && passwordBox.Password != passWord)
            {
                passwordBox.Password = passWord;
            }
        }

        /// <summary>
        /// Get Password
        /// </summary>
        public static string GetPassword(DependencyObject dp)
        {
            return (string)dp.GetValue(PasswordProperty);
        }

        /// <summary>
        /// Set Password
        /// </summary>
        public static void SetPassword(DependencyObject dp, string value)
        {
            dp.SetValue(PasswordProperty, value);
        }

        /// <summary>
        /// Defaults to an empty string, so GetPassword returns "" rather than null before anything
        /// is set. OnPasswordPropertyChanged runs on each later change.
        /// </summary>
        public static readonly DependencyProperty PasswordProperty =
            DependencyProperty.RegisterAttached("Password",
                                                typeof(string),
                                                typeof(PassWordExtensions),
                                                new FrameworkPropertyMetadata(string.Empty, OnPasswordPropertyChanged));

        /// <summary>
        /// Password Length Changed
        /// </summary>
        private static void OnPassLengthPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The handler only writes the new value to the console and changes no control state.
            bool passLength = (bool)e.NewValue;
            Console.WriteLine("passLength ===  {0}", passLength.ToString());
        }

        /// <summary>
        /// Get PassLength
        /// </summary>
        public static bool GetPassLength(DependencyObject dp)
        {
            return (bool)dp.GetValue(PassLengthProperty);
        }

        /// <summary>
        /// Set PassLength
        /// </summary>
        public static void SetPassLength(DependencyObject dp, bool value)
        {
            dp.SetValue(PassLengthProperty, value);
        }

        /// <summary>
        /// Defaults to false, which matches an empty box before any PasswordChanged event.
        /// </summary>
        public static readonly DependencyProperty PassLengthProperty =
            DependencyProperty.RegisterAttached("PassLength",
                                                typeof(bool),
                                                typeof(PassWordExtensions),
                                                new FrameworkPropertyMetadata(false, OnPassLengthPropertyChanged));
    }
}
