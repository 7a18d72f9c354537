/*
 * Wraps a delegate as an ICommand for WPF bindings, with an optional predicate that decides
 * whether the command can run; without a predicate it can always run.
 */
namespace LogViewer.Commands
{
	using System;
	using System.Windows.Input;

	/// <summary>
	/// Define a command that get a action to execute an who calls CanExecute()...
	/// </summary>
	internal class ActionCommand : ICommand
	{
		private readonly Action<object> _executeHandler;
		private readonly Func<object, bool> _canExecuteHandler;

		public ActionCommand(Action<object> execute)
		{
			// A null execute delegate throws here, so Execute needs no null check.
			this._executeHandler = execute ?? throw new ArgumentNullException("execute");
		}

		public ActionCommand(Action<object> execute, Func<object, bool> canExecute) : this(execute)
		{
			this._canExecuteHandler = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			// The condition to execute the command (enabling / disabling the element that uses this command)
			if (this._canExecuteHandler == null)
			{
				return true;
			}

			return this._canExecuteHandler(parameter);
		}

		/// <summary>
		/// Subscribers are forwarded to CommandManager.RequerySuggested, so CanExecute is asked
		/// again whenever WPF suggests a requery; this class raises nothing itself.
		/// </summary>
		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}

		public void Execute(object parameter)
		{
			this._executeHandler(parameter);
		}
	}
}
