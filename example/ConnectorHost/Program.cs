// The start: a console program that does the PriraTor host's part with the ZenviNix connector, through the
// stand-in host classes of stubs/PriraTor.Connectors.Sdk.
using System;
using System.Collections.Generic;

using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.ZenviNix.Client;

namespace PriraTor.Connectors.ZenviNix.Example
{
	/// <summary>
	/// Runs one host session against the connector: load, connection setting definitions, action
	/// registration, then one listing, browse or upload, and unload; the exit code is 0 on success
	/// and 1 otherwise.
	/// </summary>
	static class Program
	{
		// ConnectorHost.exe [ActionId] [Name=Value ...] [--browse Name] [--file DocumentPath]
		// A Name that a connection or action setting has sets that setting; any other Name is a host field value
		// (for <<Name>> placeholders) or an upload field ("Invoice Items/InvoiceItem[n]/Field" for invoice item n).
		static int Main(string[] args)
		{
			// Each stays null unless its argument appears, and a later occurrence overwrites an
			// earlier one, so with two bare words the second is the action id.
			string action_id = null, browse_name = null, document_path = null;
			var values = new List<KeyValuePair<string, string>>();
			for (var index = 0; index < args.Length; index++)
			{
				// The split is at the first '=', so Title=A=B gives Title and A=B; an argument
				// starting with '=' gives 0 and falls through to the action id branch.
				var separator = args[index].IndexOf('=');
				if (args[index] == "--browse")
				{
					// The flag consumes the next argument as its value, so that argument is never
					// read as a pair or an action id.
					browse_name = args[++index];
				}
				else if (args[index] == "--file")
				{
					document_path = args[++index];
				}
				else if (separator > 0)
				{
					// Pairs are kept in order in a list, so when a name repeats, the later value
					// wins once they are applied below.
					values.Add(new KeyValuePair<string, string>(args[index].Substring(0, separator), args[index].Substring(separator + 1)));
				}
				else
				{
					action_id = args[index];
				}
			}

			// The same dictionary object is passed to the context and later to the upload field
			// set, and it receives every pair that names no setting.
			var field_values = new Dictionary<string, string>();
			var context = new Context(Console.Error, new FormTools(Console.In, Console.Out), field_values);
			var connector = new Connector();
			var connection_settings = new Settings();
			var actions = new ConnectorActions();
			// Called in load, define, register order before any action is created; once the try
			// below is entered, the finally unloads even when an action throws.
			connector.Load(context);
			connector.SettingDefinitions(context, connection_settings);
			connector.RegisterActions(context, actions);

			try
			{
				// With no action id, only the registered actions are listed, one id, name and
				// description line each, and the exit code is 0.
				if (action_id == null)
				{
					actions.Descriptors.ForEach(descriptor => Console.WriteLine($"{descriptor.Id}: {descriptor.Name} {descriptor.Description}"));
					return 0;
				}

				var action = actions.Create(action_id);
				// An action may define settings through either interface; the as casts leave this
				// set empty for an action that implements neither.
				var action_settings = new Settings();
				(action as IKfiBrowse)?.SettingDefinitions(context, action_settings);
				(action as IUploadDocument)?.SettingDefinitions(context, action_settings);

				// Connection settings are checked first, so a name defined in both sets only
				// reaches the connection setting.
				foreach (var pair in values)
				{
					if (connection_settings.Contains(pair.Key))
					{
						connection_settings[pair.Key].Value = pair.Value;
					}
					else if (action_settings.Contains(pair.Key))
					{
						action_settings[pair.Key].Value = pair.Value;
					}
					else
					{
						field_values[pair.Key] = pair.Value;
					}
				}

				// Chosen in order: a --browse name that is an action setting browses that setting;
				// otherwise a KFI browse action lists values; otherwise the action is cast to
				// IUploadDocument, and a --browse name then names an upload field. An action of
				// neither kind makes the cast throw, which the catch turns into exit code 1.
				var result = browse_name != null && action_settings.Contains(browse_name)
					? BrowseSetting(context, connection_settings, action_settings, browse_name)
					: action is IKfiBrowse kfi_browse
						? RunKfiBrowse(context, connection_settings, action_settings, kfi_browse)
						: RunUpload(context, connection_settings, action_settings, (IUploadDocument)action, field_values, browse_name, document_path);
				// Any result other than Success, including Cancelled, gives exit code 1.
				return result == ActionResult.Success ? 0 : 1;
			}
			catch (Exception ex)
			{
				// Only the message is written to standard error, without the stack trace.
				Console.Error.WriteLine(ex.Message);
				return 1;
			}
			finally
			{
				connector.Unload(context);
			}
		}

		/// <summary>
		/// The setting's value is printed whether or not the browse succeeded, and a false browse
		/// maps to Cancelled.
		/// </summary>
		private static ActionResult BrowseSetting(IContext context, ISettings connection_settings, Settings action_settings, string setting_id)
		{
			var browsed = action_settings.Browse(setting_id, context, connection_settings);
			Console.WriteLine($"{setting_id} = {action_settings[setting_id].Value}");
			return browsed ? ActionResult.Success : ActionResult.Cancelled;
		}

		private static ActionResult RunKfiBrowse(IContext context, ISettings connection_settings, ISettings action_settings, IKfiBrowse kfi_browse)
		{
			var display_values = new List<string>();
			var hidden_values = new List<string>();
			var returns_hidden_data = false;
			ActionResult result;

			// The field type picks the path: a List field fills the lists through GetFieldValues,
			// and any other type goes through ShowBrowseDialog; returns_hidden_data stays false
			// outside the List path, so dialog results print display values only.
			kfi_browse.GetKfiFieldType(context, connection_settings, action_settings, out var field_type);
			if (field_type == KfiFieldTypes.List)
			{
				kfi_browse.FieldReturnsHiddenData(context, connection_settings, action_settings, out returns_hidden_data);
				result = kfi_browse.GetFieldValues(context, connection_settings, action_settings, display_values, hidden_values);
			}
			else
			{
				result = kfi_browse.ShowBrowseDialog(context, connection_settings, action_settings, display_values, hidden_values);
			}

			for (var index = 0; index < display_values.Count; index++)
			{
				// With hidden data each line reads display | hidden, pairing the two lists by
				// index.
				Console.WriteLine(returns_hidden_data ? $"{display_values[index]} | {hidden_values[index]}" : display_values[index]);
			}
			return result;
		}

		/// <summary>
		/// Builds the field set from the action's built-in upload fields and the collected field
		/// values, then either browses one field or uploads the document.
		/// </summary>
		private static ActionResult RunUpload(IContext context, ISettings connection_settings, ISettings action_settings, IUploadDocument upload, Dictionary<string, string> field_values, string browse_name, string document_path)
		{
			var definition = new FieldSetDefinition();
			upload.GetBuiltinUploadFields(context, connection_settings, action_settings, definition);
			var field_set = new FieldSet(null, definition, field_values);

			if (browse_name != null)
			{
				// A name with no collected value leaves field_value null, so the browse starts
				// empty; the line printed is whatever value the browse leaves in it.
				field_values.TryGetValue(browse_name, out var field_value);
				var browse_result = upload.BrowseStaticFieldValue(context, connection_settings, action_settings, field_set, browse_name, ref field_value);
				Console.WriteLine($"{browse_name} = {field_value}");
				return browse_result;
			}

			var references = new DocumentReferenceCollection();
			// document_path is null when --file is not given; each reference the upload adds to
			// the collection is printed as a Key = Value line.
			var result = upload.UploadDocument(context, connection_settings, action_settings, field_set, document_path, null, references, null);
			foreach (var reference in references)
			{
				Console.WriteLine($"{reference.Key} = {reference.Value}");
			}
			return result;
		}
	}
}
