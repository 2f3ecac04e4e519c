/*
 * Holds the building search dialog's bindable state: the busy flag, the field and operator
 * choices, the editable conditions, and the results with the current selection. The presenter
 * assigns all three commands. Value-type properties notify through SetValueProperty and reference
 * types through SetProperty.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

using PriraTor.Connectors.ZenviNix.WebApi;
using PriraTor.UI.Wpf.Framework;

namespace PriraTor.Connectors.ZenviNix.UI.BuildingSearch
{
	public class BuildingSearchViewModel : ObservableObject
	{
		private bool _isBusy;

		private List<SearchFieldViewModel> _searchFields;

		private List<SearchOperatorViewModel> _searchOperators;

		/// <summary>
		/// An observable collection, so conditions added or removed show up in the bound view. The
		/// presenter reads it again on every search.
		/// </summary>
		private ObservableCollection<SearchConditionViewModel> _searchConditions;

		private IReadOnlyList<BuildingSummary> _searchResults;

		/// <summary>
		/// The Select command is enabled only while this is non-null and no search is running.
		/// </summary>
		private BuildingSummary _selectedSearchResult;

		public bool IsBusy
		{
			get { return _isBusy; }
			set { SetValueProperty(ref _isBusy, value); }
		}

		public List<SearchFieldViewModel> SearchFields
		{
			get { return _searchFields; }
			set { SetProperty(ref _searchFields, value); }
		}

		public List<SearchOperatorViewModel> SearchOperators
		{
			get { return _searchOperators; }
			set { SetProperty(ref _searchOperators, value); }
		}

		public ObservableCollection<SearchConditionViewModel> SearchConditions
		{
			get { return _searchConditions; }
			set { SetProperty(ref _searchConditions, value); }
		}

		public IReadOnlyList<BuildingSummary> SearchResults
		{
			get { return _searchResults; }
			set { SetProperty(ref _searchResults, value); }
		}

		public BuildingSummary SelectedSearchResult
		{
			get { return _selectedSearchResult; }
			set { SetProperty(ref _selectedSearchResult, value); }
		}

		/// <summary>
		/// These are settable because the presenter creates the commands after it builds this view
		/// model.
		/// </summary>
		public IDelegateCommand SearchCommand { get; set; }

		public IDelegateCommand SelectCommand { get; set; }

		public IDelegateCommand CancelCommand { get; set; }
	}
}
