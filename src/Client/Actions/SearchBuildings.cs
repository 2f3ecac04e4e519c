/*
 * Implements a browse-type field action that opens a building search dialog and returns the chosen
 * building's number as the only display value. An optional DivisionId setting is passed to that
 * search. The setting's browse handler lists divisions from the API and stores the Id of the one
 * the user picks. Each method that calls the API creates a client from the pool and disposes it in
 * finally. GetFieldValues does no lookup and returns Cancelled, and no hidden data is produced.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.ZenviNix.UI.BuildingSearch;
using PriraTor.Connectors.ZenviNix.WebApi;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Connectors.ZenviNix.Client.Actions
{
  [ActionDescriptor("SearchBuildings", "Search for Building")]
  internal class SearchBuildings : IKfiBrowse
  {
    private const string DIVISION_ID = "DivisionId";
    private readonly IApiClientPool _clientPool;

    public SearchBuildings(IApiClientPool client_pool)
    {
      _clientPool = client_pool;
    }

    public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
    {
      // ShowBrowseDialog fills only display_values, so no hidden data is reported.
      returns_hidden_data = false;
      return ActionResult.Success;
    }

    public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, System.Collections.Generic.List<string> display_values, System.Collections.Generic.List<string> hidden_values)
    {
      // do nothing, we don't have a previous value to lookup and we don't support post script
      return ActionResult.Cancelled;
    }

    public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type)
    {
      field_type = KfiFieldTypes.Browse;
      return ActionResult.Success;
    }

    public bool SettingDefinitions(IContext context, ISettings setting_definitions)
    {
      // The setting has no default, so an empty string can reach the building search.
      setting_definitions.AddTextSetting(DIVISION_ID, "Division ID", "Only find buildings in this division", ConnectorTextBoxValidations.Integer);
      setting_definitions.SettingBrowsing += OnSettingBrowsing;

      return true;
    }

    private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
    {
      ZenviNixApiClient api_client;
      // The client is created before the setting Id is checked, so it exists for any browse on
      // this action's settings.
      if (!_clientPool.CreateClient(e.Context, e.ConnectionSettings, out api_client))
      {
        e.Cancel = true;
        return;
      }

      try
      {
        switch (e.CurrentSetting.Id)
        {
          case DIVISION_ID:
            // The asynchronous call is blocked on because the event handler is synchronous.
            var divisions = Task.Run(() => api_client.GetDivisions(CancellationToken.None)).GetAwaiter().GetResult();
            // The names keep the order of divisions.Data, so an index chosen from the list maps
            // straight back to the same division.
            var division_names = divisions.Data.Select((division) => division.Name);
            System.Collections.Generic.IEnumerable<int> chosen_indexes;
            // Single selection is used, and the choice comes back as indexes rather than names.
            if (e.Context.FormTools.ShowChooseFromListForm("Divisions", "Select a Division",
                                                           division_names, default(System.Collections.Generic.IEnumerable<int>),
                                                           false, out chosen_indexes,
                                                           owner_window: e.Context.OwnerWindow) == ActionResult.Success)
            {
              // For example, picking the second name stores divisions.Data[1].Id as text, which
              // suits the integer-validated setting.
              e.NewValue = divisions.Data[chosen_indexes.First()].Id.ToString();
            }
            break;
        }
      }
      catch (Exception ex)
      {
        e.Context.LogException(LogLevel.Error, ex, true);
        e.Context.LogUserErrorMessage(ex.Message);
        e.Cancel = true;
      }
      finally
      {
        api_client.Dispose();
      }
    }

    public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, System.Collections.Generic.List<string> display_values, System.Collections.Generic.List<string> hidden_values)
    {
      ZenviNixApiClient api_client;
      if (!_clientPool.CreateClient(context, connection_settings, out api_client))
      {
        return ActionResult.Failed;
      }

      try
      {
        // The division Id is passed as raw text and may be empty.
        var division_id = kfi_field_settings[DIVISION_ID].Value;
        BuildingSummary building;

        // Only the building's Number is returned, and hidden_values is left untouched.
        if (BuildingSearchView.ShowDialog(context, api_client, division_id, context.OwnerWindow, out building))
        {
          display_values.Clear();
          display_values.Add(building.Number);
          return ActionResult.Success;
        }
        else
        {
          // Closing the dialog without a choice leaves display_values as it was.
          return ActionResult.Cancelled;
        }
      }
      catch (Exception ex)
      {
        // The full exception is logged, and only its message is shown to the user.
        context.LogException(LogLevel.Error, ex, true);
        context.LogUserErrorMessage(ex.Message);
        return ActionResult.Failed;
      }
      finally
      {
        api_client.Dispose();
      }
    }
  }
}
