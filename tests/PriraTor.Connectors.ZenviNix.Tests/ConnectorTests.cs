/*
 * Runs the connector through the host classes and checks the results against the fixture's server.
 * The constructor has the connector define its connection settings and register its actions, then
 * sets them to the fixture's URL and key. Each test creates an action by its id, lets it define
 * its own settings and calls it. xUnit builds a new instance for every test, so settings one test
 * changes never reach another, while the fixture and its server are shared by the whole class.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Host;
using PriraTor.Connectors.ZenviNix.Client;
using Xunit;

namespace PriraTor.Connectors.ZenviNix.Tests
{
	// Each job of the connector, as the host joins it, against the stand-in ZenviNix Web API server.
	public class ConnectorTests : IClassFixture<ServerFixture>
	{
		private readonly ServerFixture _server;

		/// <summary>
		/// Every context of this instance writes here, and failures show up as lines starting with
		/// "Error: ". Assertions use Contains, so a message logged earlier in the same test also
		/// matches.
		/// </summary>
		private readonly StringWriter _log = new StringWriter();

		/// <summary>
		/// Every context shares this dictionary for its &lt;&lt;name&gt;&gt; placeholders, and a
		/// name it lacks stays as written. A test must set an entry before the call that reads it,
		/// as the creditor lookup does with F1.
		/// </summary>
		private readonly Dictionary<string, string> _fieldValues = new Dictionary<string, string>();

		private readonly Connector _connector = new Connector();

		private readonly Settings _connectionSettings = new Settings();

		private readonly ConnectorActions _actions = new ConnectorActions();

		/// <summary>
		/// The order matters here. The stub Settings indexer reads a dictionary, so ServiceUrl and
		/// ApiKey must be defined by the connector before they can be set, or the lookup throws
		/// KeyNotFoundException.
		/// </summary>
		public ConnectorTests(ServerFixture server)
		{
			_server = server;
			_connector.SettingDefinitions(CreateContext(), _connectionSettings);
			_connector.RegisterActions(CreateContext(), _actions);
			_connectionSettings["ServiceUrl"].Value = server.ServiceUrl;
			_connectionSettings["ApiKey"].Value = ServerFixture.API_KEY;
		}

		// answers: what the user types into the choose-from-list forms, a line each.
		private Context CreateContext(string answers = "") => new Context(_log, new FormTools(new StringReader(answers), TextWriter.Null), _fieldValues);

		/// <summary>
		/// The action is created from the factory registered under its descriptor id. Only the
		/// SettingDefinitions of an interface it implements is called, as the host would do before
		/// configuring it. The final cast throws InvalidCastException if the action does not
		/// implement T.
		/// </summary>
		private T CreateAction<T>(string id, Settings action_settings)
		{
			var action = _actions.Create(id);
			(action as IKfiBrowse)?.SettingDefinitions(CreateContext(), action_settings);
			(action as IUploadDocument)?.SettingDefinitions(CreateContext(), action_settings);
			return (T)action;
		}

		/// <summary>
		/// The action fills a fresh, empty definition with its built-in fields and sets. FieldSet
		/// then sorts field_values by the names in that definition, as the host would before
		/// UploadDocument.
		/// </summary>
		private FieldSet CreateUploadFieldSet(IUploadDocument upload, Settings upload_settings, Dictionary<string, string> field_values)
		{
			var definition = new FieldSetDefinition();
			upload.GetBuiltinUploadFields(CreateContext(), _connectionSettings, upload_settings, definition);
			return new FieldSet(null, definition, field_values);
		}

		[Fact]
		public void Loading_defines_the_connection_settings_and_registers_the_actions()
		{
			var context = CreateContext();

			Assert.Equal(ActionResult.Success, _connector.Load(context));
			Assert.Equal(ActionResult.Success, _connector.Heartbeat(context));
			Assert.Equal(ActionResult.Success, _connector.Unload(context));
			Assert.True(_connectionSettings.Contains("ServiceUrl") && _connectionSettings.Contains("ApiKey"));
			// The ids come out in the order the connector registered its actions, so registering
			// them in another order fails this test even with the same three ids.
			Assert.Equal(new[] { "LookupCreditors", "SearchBuildings", "UploadDocument" }, _actions.Descriptors.Select(descriptor => descriptor.Id));
		}

		[Fact]
		public void LookupCreditors_formats_the_creditors_that_its_filter_order_and_maximum_give()
		{
			var settings = new Settings();
			var lookup = CreateAction<IKfiBrowse>("LookupCreditors", settings);
			// Once F1 is set, the filter reaches the lookup as Name ne 'Green Gardens', which
			// drops that creditor. Sorting by AccountCode descending and keeping 2 results then
			// gives CLEANCO and BRIGHT, the two highest account codes left in the server's data.
			settings["Filter"].Value = "Name ne '<<F1>>'";
			settings["OrderBy"].Value = "AccountCode desc";
			settings["MaxResults"].Value = "2";
			settings["HiddenValueFormat"].Value = "{Name}: {AustralianBusinessNumber}";
			_fieldValues["F1"] = "Green Gardens";
			var display_values = new List<string>();
			var hidden_values = new List<string>();

			lookup.GetKfiFieldType(CreateContext(), _connectionSettings, settings, out var field_type);
			lookup.FieldReturnsHiddenData(CreateContext(), _connectionSettings, settings, out var returns_hidden_data);

			Assert.Equal(ActionResult.Success, lookup.GetFieldValues(CreateContext(), _connectionSettings, settings, display_values, hidden_values));
			Assert.Equal(KfiFieldTypes.List, field_type);
			Assert.True(returns_hidden_data);
			Assert.Equal(new[] { "CLEANCO", "BRIGHT" }, display_values);
			Assert.Equal(new[] { "CleanCo Services: 83914571673", "Bright Electrical: 33102417032" }, hidden_values);
		}

		[Fact]
		public void Browsing_a_creditor_format_appends_the_chosen_property_placeholders()
		{
			var settings = new Settings();
			CreateAction<IKfiBrowse>("LookupCreditors", settings);

			// The answer "3 4" chooses the third and fourth listed properties. The test expects
			// their placeholders to follow the format's current text. The empty answer then
			// cancels the form, yet Browse still returns true and keeps the value, so the action
			// is expected to keep the value rather than set Cancel.
			Assert.True(settings.Browse("DisplayValueFormat", CreateContext("3 4\n"), _connectionSettings));
			Assert.Equal("{AccountCode} {Name} {AustralianBusinessNumber}", settings["DisplayValueFormat"].Value);
			Assert.True(settings.Browse("DisplayValueFormat", CreateContext(""), _connectionSettings));
			Assert.Equal("{AccountCode} {Name} {AustralianBusinessNumber}", settings["DisplayValueFormat"].Value);
		}

		[Fact]
		public void Browsing_the_division_of_SearchBuildings_stores_the_chosen_division_id()
		{
			var settings = new Settings();
			CreateAction<IKfiBrowse>("SearchBuildings", settings);

			// The answer "3" chooses the third division listed, and its id, 3, is stored. After
			// the key is changed to one the server answers with 401, Browse returns false and the
			// earlier id stays. The server's text is logged as a user error.
			Assert.True(settings.Browse("DivisionId", CreateContext("3\n"), _connectionSettings));
			Assert.Equal("3", settings["DivisionId"].Value);

			_connectionSettings["ApiKey"].Value = "refused-key";
			Assert.False(settings.Browse("DivisionId", CreateContext("1\n"), _connectionSettings));
			Assert.Equal("3", settings["DivisionId"].Value);
			Assert.Contains("Error: The API key is not valid.", _log.ToString());
		}

		[Fact]
		public void UploadDocument_stores_the_file_with_its_mapped_properties_and_adds_the_document_id()
		{
			var settings = new Settings();
			var upload = CreateAction<IUploadDocument>("UploadDocument", settings);
			// "Set/Field" keys fill a field of an inner set. The Invoice Items keys go one level
			// deeper and name instance 1 of the InvoiceItem template inside it.
			var field_set = CreateUploadFieldSet(upload, settings, new Dictionary<string, string>
			{
				["Title"] = "Acme invoice",
				["Division ID"] = "1",
				["Categories"] = "Invoices | Insurance",
				["Invoice Items/InvoiceItem[1]/Account Code"] = "ACMEPL",
				["Invoice Items/InvoiceItem[1]/Amount"] = "120.50",
				["Job Number"] = "J-42",
			});
			var document_path = Path.GetTempFileName();
			File.WriteAllText(document_path, "Invoice from Acme");
			var references = new DocumentReferenceCollection();

			Assert.Equal(ActionResult.Cancelled, upload.GetCustomUploadFields(CreateContext(), _connectionSettings, settings, field_set, null));
			Assert.Equal(ActionResult.OK, upload.UploadDocument(CreateContext(), _connectionSettings, settings, field_set, document_path, null, references, null));

			// The server stores each upload in a folder named after its new id, and the "Document
			// ID" reference gives that id.
			var folder = Path.Combine(_server.DocumentsFolder, references["Document ID"]);
			var properties = XElement.Load(Path.Combine(folder, "properties.xml"));
			// Values looks at every element with this local name at any depth, whatever its
			// namespace. It takes the values of its child elements, or its own value when it has
			// none.
			string[] Values(string name) => properties.Descendants().Where(element => element.Name.LocalName == name)
				.SelectMany(element => element.HasElements ? element.Elements() : new[] { element }).Select(element => element.Value).ToArray();

			Assert.Equal("Invoice from Acme", File.ReadAllText(Path.Combine(folder, Path.GetFileName(document_path))));
			Assert.Equal(new[] { "Acme invoice" }, Values("Title"));
			Assert.Equal(new[] { "1" }, Values("DivisionId"));
			// The " | "-separated Categories value is expected to arrive as two separate values.
			Assert.Equal(new[] { "Invoices", "Insurance" }, Values("Categories"));
			Assert.Equal(new[] { "ACMEPL", "120.50", "" }, Values("InvoiceItem"));
			Assert.Equal(new[] { "Job Number", "J-42" }, Values("KeyValueOfstringstring"));
		}

		/// <summary>
		/// Each row breaks one thing: a URL that is no URI, an empty key, a key the server refuses
		/// with 401, or a filter on Phone, which the Creditor model lacks. Rows with a null URL use
		/// the fixture's. The bad filter is set in every row, so the first three rows expect the
		/// connection error, not the filter's.
		/// </summary>
		[Theory]
		[InlineData("not a url", ServerFixture.API_KEY, "Service URL 'not a url' is not a valid URI.")]
		[InlineData(null, "", "API Key is required to perform this operation.")]
		[InlineData(null, "refused-key", "The API key is not valid.")]
		[InlineData(null, ServerFixture.API_KEY, "Could not find a property named 'Phone' on type 'Default.Creditor'.")]
		public void LookupCreditors_fails_with_the_user_error_of_a_bad_connection_or_filter(string service_url, string api_key, string user_error)
		{
			var settings = new Settings();
			var lookup = CreateAction<IKfiBrowse>("LookupCreditors", settings);
			settings["Filter"].Value = "Phone eq '1'";
			_connectionSettings["ServiceUrl"].Value = service_url ?? _server.ServiceUrl;
			_connectionSettings["ApiKey"].Value = api_key;

			Assert.Equal(ActionResult.Failed, lookup.GetFieldValues(CreateContext(), _connectionSettings, settings, new List<string>(), new List<string>()));
			Assert.Contains("Error: " + user_error, _log.ToString());
		}

		[Fact]
		public void UploadDocument_to_an_unknown_division_fails_with_the_server_message()
		{
			var settings = new Settings();
			var upload = CreateAction<IUploadDocument>("UploadDocument", settings);
			// Division 99 is not in the server's data. The server therefore answers 400 with its
			// own text, which the action is expected to log as a user error before returning
			// Failed.
			var field_set = CreateUploadFieldSet(upload, settings, new Dictionary<string, string> { ["Title"] = "Minutes", ["Division ID"] = "99" });

			Assert.Equal(ActionResult.Failed, upload.UploadDocument(CreateContext(), _connectionSettings, settings, field_set, Path.GetTempFileName(), null, new DocumentReferenceCollection(), null));
			Assert.Contains("Error: DivisionId '99' is missing or names no division.", _log.ToString());
		}
	}
}
