/*
 * One row of search criteria: a field key, an operator and a text value. The presenter turns each
 * row into a filter clause and skips rows whose SearchValue is empty.
 */
using PriraTor.UI.Wpf.Framework;

namespace PriraTor.Connectors.ZenviNix.UI.BuildingSearch
{
    public class SearchConditionViewModel : ObservableObject
    {
        private string _searchField;

        private SearchOperator _operator;

        private string _searchValue;

        public string SearchField
        {
            get { return _searchField; }
            set { SetProperty(ref _searchField, value); }
        }

        public SearchOperator Operator
        {
            get { return _operator; }

            set { SetValueProperty(ref _operator, value); }
        }

		public string SearchValue
		{
			get { return _searchValue; }

			set { SetProperty(ref _searchValue, value); }
		}
	}
}
