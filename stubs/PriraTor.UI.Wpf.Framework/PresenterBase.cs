// Stand-in for the PriraTor MVVM helper library: a presenter that creates its view and binds it to its view model.
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PriraTor.UI.Wpf.Framework
{
	public abstract class PresenterBase<TViewModel, TView> where TViewModel : ObservableObject where TView : FrameworkElement, new()
	{
		private readonly List<(IDelegateCommand Command, string[] PropertyNames)> _registrations = new List<(IDelegateCommand, string[])>();

		private TViewModel _viewModel;

		public TView View { get; } = new TView();

		public TViewModel ViewModel
		{
			get { return _viewModel; }
			protected set { _viewModel = value; View.DataContext = value; }
		}

		// Keeps the command, to raise its CanExecuteChanged when one of these view model properties changes.
		protected IDelegateCommand Register(IDelegateCommand command, params string[] property_names)
		{
			_registrations.Add((command, property_names));
			return command;
		}

		protected void AttachViewModelEvents()
		{
			ViewModel.PropertyChanged += (sender, args) =>
			{
				foreach (var registration in _registrations.Where(registration => registration.PropertyNames.Contains(args.PropertyName)))
				{
					registration.Command.RaiseCanExecuteChanged();
				}
			};
		}
	}
}
