/*
 * Pairs the field key placed in the filter (Value, such as "name") with the label the dialog shows
 * for it.
 */
using PriraTor.UI.Wpf.Framework;

namespace PriraTor.Connectors.ZenviNix.UI.BuildingSearch
{
	public class SearchFieldViewModel : ObservableObject
	{
		private string _value;

		private string _displayName;

		public string Value
		{
			get { return _value; }
			set { SetProperty(ref _value, value); }
		}

		public string DisplayName
		{
			get { return _displayName; }
			set  { SetProperty(ref _displayName, value); }
		}
	}
}
