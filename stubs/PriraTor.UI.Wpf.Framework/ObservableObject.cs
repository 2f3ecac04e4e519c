// Stand-in for the PriraTor MVVM helper library: a view model base that raises PropertyChanged.
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PriraTor.UI.Wpf.Framework
{
	public abstract class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected void SetProperty<T>(ref T field, T value, [CallerMemberName] string property_name = null)
		{
			if (!EqualityComparer<T>.Default.Equals(field, value))
			{
				field = value;
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property_name));
			}
		}

		protected void SetValueProperty<T>(ref T field, T value, [CallerMemberName] string property_name = null) where T : struct
		{
			SetProperty(ref field, value, property_name);
		}
	}
}
