/*
 * Implements a list-type field action that queries creditors from the web API using OData filter,
 * order and top values taken from the field's settings, then renders each returned record through
 * a display format and an optional hidden format. SettingDefinitions registers those settings and
 * hooks a browse handler that lets the user pick Creditor property names and appends them to a
 * format setting as {Name} placeholders. GetFieldValues creates a client from the pool for each
 * call and disposes it in finally.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.ZenviNix.WebApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace PriraTor.Connectors.ZenviNix.Client.Actions
{
  [ActionDescriptor("LookupCreditors", "Lookup Creditors", Description = "Lookup one or more creditors using OData filter")]
  internal class LookupCreditors : IKfiBrowse
  {
    private const string FILTER = "Filter";
    private const string ORDER_BY = "OrderBy";
    private const string MAX_RESULTS = "MaxResults";
    private const string DISPLAY_VALUE_FORMAT = "DisplayValueFormat";
    private const string HIDDEN_VALUE_FORMAT = "HiddenValueFormat";

    private readonly IApiClientPool _clientPool;

    public LookupCreditors(IApiClientPool client_pool)
    {
      _clientPool = client_pool;
    }

    public ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data)
    {
      // Hidden data is reported only when a hidden format has been entered, which is the same test
      // GetFieldValues uses to decide whether to fill hidden_values.
      returns_hidden_data = !string.IsNullOrEmpty(kfi_field_settings[HIDDEN_VALUE_FORMAT].Value);
      return ActionResult.Success;
    }

    public ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
    {
      ZenviNixApiClient api_client;
      // On failure this returns before the try block, so the finally Dispose never runs on a
      // client that was not created.
      if (!_clientPool.CreateClient(context, connection_settings, out api_client))
      {
        return ActionResult.Failed;
      }

      try
      {
        // Placeholders such as <<F1>> in the filter are replaced from the context before the query
        // is sent, while OrderBy is passed as entered. An empty or non-numeric MaxResults makes
        // int.Parse throw, and the catch below reports that as Failed.
        var query_params = new ODataParams
        {
          Filter = context.ReplacePlaceholders(kfi_field_settings[FILTER].Value),
          OrderBy = kfi_field_settings[ORDER_BY].Value,
          Top = int.Parse(kfi_field_settings[MAX_RESULTS].Value),
        };

        // The asynchronous query runs on a thread-pool thread and is blocked on here, because this
        // method must return its result synchronously.
        var creditors = Task.Run(() =>
        {
          return api_client.QueryMasterChartCreditors(query_params, CancellationToken.None);
        }).GetAwaiter().GetResult();

        context.LogDebugMessage($"{creditors.Count} results found");

        // The caller's lists are cleared only after the query has succeeded, so a failed query
        // leaves any previous values in place.
        display_values.Clear();
        hidden_values.Clear();

        var display_format = kfi_field_settings[DISPLAY_VALUE_FORMAT].Value;
        var hidden_format = kfi_field_settings[HIDDEN_VALUE_FORMAT].Value;

        foreach (var creditor in creditors.Data)
        {
          // Each creditor adds exactly one display value. When a hidden format is set, it also
          // adds one hidden value, so both lists stay index-aligned.
          display_values.Add(RecordPlaceholderReplacer.Replace(display_format, creditor));

          if (!string.IsNullOrEmpty(hidden_format))
          {
            hidden_values.Add(RecordPlaceholderReplacer.Replace(hidden_format, creditor));
          }
        }

        return ActionResult.Success;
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

    public ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings setting_definitions, out KfiFieldTypes field_type)
    {
      field_type = KfiFieldTypes.List;
      return ActionResult.Success;
    }

    public bool SettingDefinitions(IContext context, ISettings setting_definitions)
    {
      setting_definitions.AddTextSetting(FILTER, FILTER, "Filter results based on these conditions (e.g. AustralianBusinessNumber eq '<<F1>>'.");
      setting_definitions[FILTER].Tooltip += "\n\nSupported operators are: \"eq\"(equals), \"ne\"(not equals), \"gt\"(greater than), \"ge\"(greater than or equal to), \"lt\"(less than) and \"le\"(less than or equal to).";
      setting_definitions[FILTER].Tooltip += "\n\nSupported logical operators: \"and\", \"or\" as well as \"not\".";
      setting_definitions.AddTextSetting(ORDER_BY, "Order By", "Filter resources in ascending \"asc\" or descending \"desc\" order (e.g. AccountCode asc).");
      // The setting is validated as an integer and defaults to "1", which matches the int.Parse in
      // GetFieldValues.
      setting_definitions.AddTextSetting(MAX_RESULTS, "Max Result", "Maximum results to return, default is 1 to return a single item.", ConnectorTextBoxValidations.Integer, "1");
      setting_definitions.AddBrowseSetting(DISPLAY_VALUE_FORMAT, "Display Value Format", "The format to use for display value of the result (e.g. \"{AccountCode}\")", ConnectorBrowseButtons.None, ConnectorEditModes.ReadWrite, "{AccountCode}");
      // This setting has no default, so FieldReturnsHiddenData reports false until the user enters
      // a format.
      setting_definitions.AddBrowseSetting(HIDDEN_VALUE_FORMAT, "Output Value Format", "The format to use for output value of the result (e.g. \"{AustralianBusinessNumber}\")");

      // Browse clicks on the format settings are routed to OnSettingBrowsing.
      setting_definitions.SettingBrowsing += OnSettingBrowsing;

      return true;
    }

    private void OnSettingBrowsing(object sender, SettingBrowsingEventArgs e)
    {
      try
      {
        switch (e.CurrentSetting.Id)
        {
          case DISPLAY_VALUE_FORMAT:
          case HIDDEN_VALUE_FORMAT:
            {
              e.Context.LogDebugMessage("Getting object properties for placeholder names list");
              // The choice list holds every public property name of Creditor, read through
              // reflection.
              var properties = typeof(Creditor).GetProperties().Select((property) => property.Name).ToList();

              IEnumerable<string> chosen_property_names;
              // Multi-select is enabled, so several fields can be inserted at once.
              if (e.Context.FormTools.ShowChooseFromListForm("Creditor Fields", "",
                                                             properties, default(IEnumerable<string>),
                                                             true, out chosen_property_names,
                                                             owner_window: e.Context.OwnerWindow) == ActionResult.Success)
              {
                var property_names = chosen_property_names.Select((property_name) => $"{{{property_name}}}").ToList();
                // For example, choosing AccountCode and Name while the value is "{Id}" gives "{Id}
                // {AccountCode} {Name}". A leading space is added even when the current value is
                // empty.
                e.NewValue = $"{e.NewValue} {String.Join(" ", property_names)}";
              }
            }
            break;
        }
      }
      catch (Exception ex)
      {
        e.Context.LogException(LogLevel.Error, ex, false);
        e.Context.LogUserErrorMessage(ex.Message);
        // Cancelling the browse event leaves the setting's value unchanged after an error.
        e.Cancel = true;
      }
    }

    public ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values)
    {
      throw new NotSupportedException();
    }
  }
}
