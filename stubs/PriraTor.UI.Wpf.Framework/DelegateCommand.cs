// Stand-in for the PriraTor MVVM helper library: commands over delegates.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace PriraTor.UI.Wpf.Framework
{
	public interface IDelegateCommand : ICommand
	{
		void RaiseCanExecuteChanged();
	}

	public class DelegateCommand : IDelegateCommand
	{
		private readonly Action _execute;

		private readonly Func<bool> _canExecute;

		public DelegateCommand(Action execute, Func<bool> can_execute)
		{
			_execute = execute;
			_canExecute = can_execute;
		}

		public event EventHandler CanExecuteChanged;

		public bool CanExecute(object parameter) => _canExecute();

		public void Execute(object parameter) => _execute();

		public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
	}
}

namespace PriraTor.UI.Wpf.Framework.AsyncHelpers
{
	public class AsyncDelegateCommand : DelegateCommand
	{
		public AsyncDelegateCommand(Func<Task> execute, Func<bool> can_execute) : base(async () => await execute(), can_execute) { }
	}
}
