/*
 * Pairs a SearchOperator with its label. The presenter offers Equals and NotEquals, which become
 * the eq and ne clauses in its filter.
 */
using PriraTor.UI.Wpf.Framework;

namespace PriraTor.Connectors.ZenviNix.UI.BuildingSearch
{
	public class SearchOperatorViewModel : ObservableObject
	{
		private SearchOperator _value;

		private string _displayName;

		public SearchOperator Value
		{
			get { return _value; }
			set { SetValueProperty(ref _value, value); }
		}

		public string DisplayName
		{
			get { return _displayName; }
			set { SetProperty(ref _displayName, value); }
		}
	}
}
