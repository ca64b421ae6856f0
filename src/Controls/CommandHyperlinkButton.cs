/*
 * HyperlinkButton that runs a bindable ICommand on Click and passes CommandParameter to it. Both
 * are dependency properties, so XAML bindings can set them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace NORROVIO.ScoreCenter.Controls
{
	public class CommandHyperlinkButton : HyperlinkButton
	{
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandHyperlinkButton), new PropertyMetadata(null));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(CommandHyperlinkButton), new PropertyMetadata(null));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        
        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public CommandHyperlinkButton()
        {
			Click += CommandHyperlinkButton_Click;
        }
        
        /// <summary>
        /// With no Command set, a click adds nothing beyond the normal hyperlink behaviour. Execute
        /// is called directly, without a CanExecute check.
        /// </summary>
        void CommandHyperlinkButton_Click(object sender, RoutedEventArgs e)
        {
            if (Command != null)
            {
                Command.Execute(CommandParameter);
            }
        }
	}
}
