/*
 * Shows either a spinner or an error text from its template, chosen from IsRunning and
 * ErrorMessage, and turns the control's own tap into a plain Tap event. Both properties call
 * UpdateState when they change. OnApplyTemplate calls it again once the parts are found, so values
 * set before the template applies still take effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace NORROVIO.ScoreCenter.Controls
{
    /// <summary>
    /// Shows a spinner while IsRunning, or ErrorMessage in its place; a tap raises Tap, which the
    /// owners use to retry.
    /// </summary>
    public class LoadingIndicator : Control
    {
        private const string SpinnerElement = "spinner";
        private const string ErrorElement = "txtError";

        private FrameworkElement spinner;
        private TextBlock txtError;

        /// <summary>
        /// Hides the inherited Tap; the constructor forwards each base tap to it, with this control
        /// as sender and empty arguments.
        /// </summary>
        public new event EventHandler Tap;

        public static readonly DependencyProperty IsRunningProperty =
            DependencyProperty.Register("IsRunning", typeof(bool), typeof(LoadingIndicator), new PropertyMetadata(false, OnStateChanged));

        public bool IsRunning
        {
            get { return (bool)GetValue(IsRunningProperty); }
            set { SetValue(IsRunningProperty, value); }
        }

        public static readonly DependencyProperty ErrorMessageProperty =
            DependencyProperty.Register("ErrorMessage", typeof(string), typeof(LoadingIndicator), new PropertyMetadata(string.Empty, OnStateChanged));

        public string ErrorMessage
        {
            get { return (string)GetValue(ErrorMessageProperty); }
            set { SetValue(ErrorMessageProperty, value); }
        }

        public LoadingIndicator()
        {
            DefaultStyleKey = typeof(LoadingIndicator);
            base.Tap += (sender, e) =>
            {
                if (Tap != null)
                {
                    Tap(this, EventArgs.Empty);
                }
            };
        }

        public override void OnApplyTemplate()
        {
            spinner = GetTemplateChild(SpinnerElement) as FrameworkElement;
            txtError = GetTemplateChild(ErrorElement) as TextBlock;
            UpdateState();
        }

        private static void OnStateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as LoadingIndicator).UpdateState();
        }

        /// <summary>
        /// An error message takes the spinner's place; with neither, nothing is shown.
        /// </summary>
        private void UpdateState()
        {
            // Before the template supplies both parts there is nothing to update.
            if (spinner == null || txtError == null)
            {
                return;
            }

            // Null and empty both count as no error.
            bool hasError = !string.IsNullOrEmpty(ErrorMessage);
            txtError.Text = ErrorMessage ?? string.Empty;
            txtError.Visibility = hasError ? Visibility.Visible : Visibility.Collapsed;
            // An error wins: IsRunning true with ErrorMessage "Failed" shows only the text, and
            // IsRunning false with an empty message collapses both.
            spinner.Visibility = IsRunning && !hasError ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
