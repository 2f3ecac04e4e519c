/*
 * Runs the building lookup dialog. The constructor fills the view model with two search fields,
 * two operators and one default condition, and wires commands that are disabled while IsBusy is
 * set. Search turns each filled-in condition into an OData-style clause joined with " and ", puts
 * a division restriction first when one is given, and asks the API for up to 200 buildings ordered
 * by name. Select or Cancel then sets SelectedItem and closes the view through its dialog result,
 * and callers read SelectedItem afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.ZenviNix.WebApi;
using PriraTor.UI.Wpf.Framework;
using PriraTor.UI.Wpf.Framework.AsyncHelpers;

namespace PriraTor.Connectors.ZenviNix.UI.BuildingSearch
{
	public class BuildingSearchPresenter : PresenterBase<BuildingSearchViewModel, BuildingSearchView>
	{
		private readonly ILogger _logger;

		private readonly ZenviNixApiClient _apiClient;

		private readonly string _divisionId;

		/// <summary>
		/// Leaves the logger, API client and division unset.
		/// </summary>
		public BuildingSearchPresenter() : this(null, null, null)  { }

		public BuildingSearchPresenter(ILogger logger, 
									   ZenviNixApiClient api_client,
                                       string division_id)
		{
			_logger = logger;
			_apiClient = api_client;
			_divisionId = division_id;

			ViewModel = new BuildingSearchViewModel();
			ViewModel.SearchFields = new List<SearchFieldViewModel>
			{
				new SearchFieldViewModel { Value = "name", DisplayName =  "Building Name" },
				new SearchFieldViewModel { Value = "number", DisplayName = "Building Number" }
			};
			ViewModel.SearchOperators = new List<SearchOperatorViewModel>
			{
				new SearchOperatorViewModel { Value = SearchOperator.Equals, DisplayName = "is equal to" },
				new SearchOperatorViewModel { Value = SearchOperator.NotEquals, DisplayName = "not equal to" }
			};

			ViewModel.SearchConditions = new System.Collections.ObjectModel.ObservableCollection<SearchConditionViewModel>();
			ViewModel.SearchConditions.Add(CreateSearchConditionViewModel());

			// The property names after each command are the ones its can-execute predicate reads.
			ViewModel.SearchCommand = Register(new AsyncDelegateCommand(Search, () => !ViewModel.IsBusy), "IsBusy");
			ViewModel.SelectCommand = Register(new DelegateCommand(Select, () => (!ViewModel.IsBusy && ViewModel.SelectedSearchResult != null)), "IsBusy", "SelectedSearchResult");
			ViewModel.CancelCommand = Register(new DelegateCommand(Cancel, () => !ViewModel.IsBusy), "IsBusy");

			AttachViewModelEvents();
		}

		/// <summary>
		/// A new condition defaults to the first field and operator ("name" and Equals), so both
		/// lists must be filled before this is called.
		/// </summary>
		private SearchConditionViewModel CreateSearchConditionViewModel()
		{
			return new SearchConditionViewModel
			{
				SearchField = ViewModel.SearchFields[0].Value,
				Operator = ViewModel.SearchOperators[0].Value
			};
		}

		/// <summary>
		/// Single quotes are doubled, so O'Brien becomes name eq 'O''Brien'. A null value gives
		/// name eq ''. Any other operator throws NotSupportedException, which Search catches and
		/// shows to the user.
		/// </summary>
		private static string BuildOdataFilterFromSearchCondition(SearchConditionViewModel view_model)
		{
			switch (view_model.Operator)
			{
				case SearchOperator.Equals:
				{
					var filtered_value = view_model.SearchValue?.Replace("'", "''");
                    return view_model.SearchField + " eq '" + filtered_value + "'";
				}
				case SearchOperator.NotEquals:
				{
					var filtered_value = view_model.SearchValue?.Replace("'", "''");
					return view_model.SearchField + " ne '" + filtered_value + "'";
				}
			}

			throw new NotSupportedException($"Selected operator {view_model.Operator} is not supported");
		}

		private async Task Search()
		{
			// Old results and the selection are cleared first, and the busy flag disables all
			// three commands until the finally block runs.
			ViewModel.IsBusy = true;

			ViewModel.SearchResults = null;
			ViewModel.SelectedSearchResult = null;

			try
			{
				var search_params = new QueryBuildingsParams
				{
					OrderBy = "name",
					Top = 200,
				};

				// For example, division "7" with the conditions name = Main and a blank number
				// gives "divisionId eq 7 and name eq 'Main'". Conditions with an empty value are
				// skipped.
				if (!string.IsNullOrEmpty(_divisionId))
				{
					search_params.Filter = "divisionId eq " + _divisionId;
				}

				foreach (var search_condition in ViewModel.SearchConditions)
				{
					if (!string.IsNullOrEmpty(search_condition.SearchValue))
					{
						if (!string.IsNullOrEmpty(search_params.Filter))
						{
							search_params.Filter += " and ";
						}
						search_params.Filter += BuildOdataFilterFromSearchCondition(search_condition);
					}
				}

				var results = await _apiClient.QueryBuildings(search_params);

				_logger.LogDebugMessage(LogLevel.Debug, $"{results.Count} results found");

				ViewModel.SearchResults = results.Data;
				// The first result is preselected, which enables Select right away.
				ViewModel.SelectedSearchResult = results?.Data?.FirstOrDefault();

			}
			catch (Exception ex)
			{
				// Any failure, including an unsupported operator while the filter is built, is
				// logged and then shown in a message box instead of propagating.
				_logger.LogException(LogLevel.Exception, ex, true);

				MessageBox.Show(ex.Message, "", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			finally
			{
				ViewModel.IsBusy = false;
			}
		}

		private void Select()
		{
			SelectedItem = ViewModel.SelectedSearchResult;
			View.DialogResult = true;
		}

		private void Cancel()
		{
			SelectedItem = null;
			View.DialogResult = false;
		}

		/// <summary>
		/// Remains null after Cancel.
		/// </summary>
		public BuildingSummary SelectedItem { get; private set; }
	}
}
