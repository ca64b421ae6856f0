/*
 * ICommand that runs the given action with the command parameter. CanExecute always returns true
 * and nothing here raises CanExecuteChanged.
 */
using System;
using System.Windows.Input;

namespace NORROVIO.ScoreCenter.Common
{
	public class SimpleCommand : ICommand
	{
		public SimpleCommand(Action<object> executeMethod)
		{
			_executeMethod = executeMethod;
		}
		private Action<object> _executeMethod;

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			_executeMethod(parameter);
		}
	}
}
