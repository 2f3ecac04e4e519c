/*
 * Defines the fields a document upload offers, lets the user browse for values of three of them
 * through the web API, and uploads a file with the collected values. GetBuiltinUploadFields builds
 * the field set, including an Invoice Items field set with an InvoiceItem template and free custom
 * field names. UploadDocument later reads that same set by the same name constants, so the names
 * must stay identical in both places. BrowseStaticFieldValue and UploadDocument each take a client
 * from the shared pool and dispose it in a finally block. Async API calls are awaited
 * synchronously through Task.Run and GetResult.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;
using PriraTor.Connectors.Sdk.Common;
using PriraTor.Connectors.ZenviNix.UI.BuildingSearch;
using PriraTor.Connectors.ZenviNix.WebApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace PriraTor.Connectors.ZenviNix.Client.Actions
{
    [ActionDescriptor("UploadDocument", "Upload Document")]
    class UploadDocumentFile : IUploadDocument
    {
        /// <summary>
        /// Source of API clients; every method here that obtains one disposes it before returning,
        /// so no client is kept between calls.
        /// </summary>
        private readonly IApiClientPool _clientPool;

        #region Field Definitions

        // String Fields
        private const string TITLE = "Title";
        private const string DESCRIPTION = "Description";
        private const string NOTES = "Notes";

        // Integer Fields
        private const string DIVISION_ID = "Division ID";

        #endregion

        #region Property Definitions

        // String Properties
        private const string BUILDING_NUMBER = "Building Number";
        /// <summary>
        /// These strings are both the field names shown in the field set and the switch keys in
        /// BrowseStaticFieldValue and UploadDocument, so changing one changes which stored field
        /// values are matched.
        /// </summary>
        private const string CREDITOR_ACCOUNT_CODE = "Creditor Account Code";
        private const string EMAIL_DATE_TIME = "Email Date Time";
        private const string EMAIL_RECIPIENT = "Email Recipient";
        private const string EMAIL_RECIPIENT_BCC = "Email Recipient BCC";
        private const string EMAIL_RECIPIENT_CC = "Email Recipient CC";
        private const string EMAIL_SENDER = "Email Sender";
        private const string EMAIL_SUBJECT = "Email Subject";
        private const string INVOICE_TOTAL_AMOUNT = "Invoice Total Amount";
        private const string INVOICE_DATE = "Invoice Date";
        private const string INVOICE_NUMBER = "Invoice Number";
        private const string LOT_ACCOUNT_CODE = "Lot Account Code";
        private const string CATEGORIES = "Categories";
        private const string KEYWORDS = "Keywords";
        private const string IS_INTERNAL_DOCUMENT = "Is Internal Document";
        private const string PROFILE_NAME = "Profile Name";
        private const string EXTERNAL_REFERENCE = "External Reference";
        private const string INVOICE_ITEMS = "Invoice Items";
        /// <summary>
        /// Template name given to each invoice item child set; UploadDocument reads only child sets
        /// whose definition carries exactly this name.
        /// </summary>
        private const string INVOICE_ITEM_TEMPLATE = "InvoiceItem";

        #endregion

        #region Field Types

        /// <summary>
        /// Type names offered for fields; each single-element array below limits a field to that
        /// one type, while ALL_FIELD_TYPES is offered for field sets and arbitrary fields.
        /// </summary>
        private const string BOOLEAN_FIELD_TYPE = "Boolean";
        private const string DATE_TIME_FIELD_TYPE = "DateTime";
        private const string DECIMAL_FIELD_TYPE = "Decimal";
        private const string INTEGER_FIELD_TYPE = "Integer";
        private const string STRING_FIELD_TYPE = "String";

        // Boolean Fields
        static string[] BOOLEAN_FIELD_TYPES = new[] { BOOLEAN_FIELD_TYPE };

        // DateTime Fields
        static string[] DATE_TIME_FIELD_TYPES = new[] { DATE_TIME_FIELD_TYPE };

        // Decimal Fields
        static string[] DECIMAL_FIELD_TYPES = new[] { DECIMAL_FIELD_TYPE };

        // Integer Fields
        static string[] INTEGER_FIELD_TYPES = new[] { INTEGER_FIELD_TYPE };

        // String Fields
        static string[] STRING_FIELD_TYPES = new[] { STRING_FIELD_TYPE };

        // All - General
        static string[] ALL_FIELD_TYPES = new[] { BOOLEAN_FIELD_TYPE, DATE_TIME_FIELD_TYPE, DECIMAL_FIELD_TYPE, INTEGER_FIELD_TYPE, STRING_FIELD_TYPE };

        #endregion

        #region Invoice Item Fields
        private const string INVOICE_ITEM_ACCOUNT_CODE = "Account Code";
        private const string INVOICE_ITEM_AMOUNT = "Amount";
        /// <summary>
        /// Shares the text "Description" with the document-level DESCRIPTION field, but lives in
        /// the invoice item set, so the two never meet in the same switch.
        /// </summary>
        private const string INVOICE_ITEM_DESCRIPTION = "Description";
        #endregion

        public UploadDocumentFile(IApiClientPool client_pool)
        {
            _clientPool = client_pool;
        }

        #region IUploadDocument Members

        /// <summary>
        /// Returns OK with field_value set when the user picks a value, Cancelled when a dialog is
        /// dismissed or the field has no browser, and Failed when no client is available, Division
        /// ID is empty or a call throws. The three fields handled are exactly those defined with
        /// true as the last AddField argument.
        /// </summary>
        public ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value)
        {
            // Returning here, before the try, keeps the finally block from disposing a client that
            // was never created.
            if (!_clientPool.CreateClient(context, connection_settings, out ZenviNixApiClient api_client))
            {
                return ActionResult.Failed;
            }

            try
            {
                switch (field_name)
                {
                    // Building Number
                    case BUILDING_NUMBER:
                        {
                            // Buildings and categories are scoped to a division, so the Division
                            // ID already entered in the current field set must be non-empty before
                            // either can be browsed.
                            var division_id = current_field_set.BuiltinFields[DIVISION_ID].Value;
                            if (string.IsNullOrEmpty(division_id))
                            {
                                context.LogDebugMessage(LogLevel.Debug, "A valid Division ID is required to browse Buildings");                                
                                context.LogUserErrorMessage("A valid Division ID is required to browse Buildings");
                                return ActionResult.Failed;
                            }

                            // If the search dialog closes without a selection, control breaks out
                            // and the method returns Cancelled.
                            if (!string.IsNullOrEmpty(division_id) && BuildingSearchView.ShowDialog(context, api_client, division_id, context.OwnerWindow, out var building))
                            {
                                field_value = building.Number;
                                return ActionResult.OK;
                            }
                        }
                        break;

                    // Divisions
                    case DIVISION_ID:
                        {
                            // Running the call on the thread pool and blocking on GetResult keeps
                            // its continuations off the caller's synchronization context, so the
                            // wait cannot deadlock there; GetResult rethrows the original
                            // exception rather than an AggregateException.
                            var resp = Task.Run(() => api_client.GetDivisions()).GetAwaiter().GetResult();
                            var items = resp.Data.Select(division => division.Name);
                            // Single selection (false) returns indexes into the list; because
                            // items is projected from resp.Data in order, an index maps straight
                            // back, e.g. picking the third name gives index 2 and the value
                            // resp.Data[2].Id.
                            if (context.FormTools.ShowChooseFromListForm("Divisions", "Select a Division", items, null, false, out IEnumerable<int> selected, null, context.OwnerWindow) == ActionResult.OK)
                            {
                                field_value = resp.Data[selected.First()].Id.ToString();
                                return ActionResult.OK;
                            }
                        }
                        break;

                    // Document Categories
                    case CATEGORIES:
                        {
                            var division_id = current_field_set.BuiltinFields[DIVISION_ID].Value;
                            if (string.IsNullOrEmpty(division_id))
                            {
                                context.LogDebugMessage(LogLevel.Debug, "A valid Division ID is required to browse Buildings");
                                context.LogUserErrorMessage("A valid Division ID is required to browse Buildings");
                                return ActionResult.Failed;
                            }

                            // The filter interpolates the raw field value, so Division ID 12 gives
                            // "divisionId eq 12"; results are ordered by category.
                            var query_params = new QueryBuildingsParams
                            {
                                Filter = $"divisionId eq {division_id}",
                                OrderBy = "category"
                            };

                            var resp = Task.Run(() => api_client.QueryDocumentCategories(query_params)).GetAwaiter().GetResult();
                            var items = resp.Data.Select(category => category.Category);

                            // Multiple selection (true) returns the chosen strings; joining them
                            // with " | ", e.g. "Leases | Invoices", produces the form
                            // UploadDocument splits on '|' and trims back into a list.
                            if (context.FormTools.ShowChooseFromListForm("Document Categories", "Select a Category", items, null, true, out IEnumerable<string> selected, null, context.OwnerWindow) == ActionResult.OK)
                            {
                                field_value = string.Join(" | ", selected);
                                return ActionResult.OK;
                            }
                        }
                        break;
                }

                // Reached after a cancelled dialog and for any field name with no browse case.
                return ActionResult.Cancelled;
            }
            catch (Exception e)
            {
                // The exception is logged and its message shown to the user; the finally block
                // still disposes the client.
                context.LogException(LogLevel.Error, e, false);
                context.LogUserErrorMessage(e.Message);
                return ActionResult.Failed;
            }
            finally
            {
                api_client.Dispose();
            }
        }

        /// <summary>
        /// Title and Division ID are the only fields passed ValueRequiredTypes.Always; Division ID,
        /// Building Number and Categories pass true as the last argument, matching the cases
        /// BrowseStaticFieldValue can browse.
        /// </summary>
        public ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set)
        {
            // Add supported Builtin definitions
            upload_field_set.AddField(TITLE, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 50, ValueRequiredTypes.Always, false);
            upload_field_set.AddField(DESCRIPTION, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 255, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(NOTES, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 1000, ValueRequiredTypes.Never, false);
            // Typed as Integer here; UploadDocument converts its text with ConvertToInteger before
            // setting DivisionId.
            upload_field_set.AddField(DIVISION_ID, "", false, INTEGER_FIELD_TYPES, INTEGER_FIELD_TYPE, 0, 0, ValueRequiredTypes.Always, true);
            upload_field_set.AddField(BUILDING_NUMBER, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 10, ValueRequiredTypes.Never, true);

            // Add supported Properties definitions
            upload_field_set.AddField(EMAIL_DATE_TIME, "", false, DATE_TIME_FIELD_TYPES, DATE_TIME_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(EMAIL_RECIPIENT, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 255, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(EMAIL_RECIPIENT_BCC, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 255, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(EMAIL_RECIPIENT_CC, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 255, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(EMAIL_SENDER, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 255, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(EMAIL_SUBJECT, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 255, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(CREDITOR_ACCOUNT_CODE, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 8, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(INVOICE_TOTAL_AMOUNT, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(INVOICE_DATE, "", false, DATE_TIME_FIELD_TYPES, DATE_TIME_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(INVOICE_NUMBER, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 11, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(LOT_ACCOUNT_CODE, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 8, ValueRequiredTypes.Never, false);
            // Categories and Keywords each hold several values joined by '|', which UploadDocument
            // splits into lists.
            upload_field_set.AddField(CATEGORIES, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, true);
            upload_field_set.AddField(KEYWORDS, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(IS_INTERNAL_DOCUMENT, "", false, BOOLEAN_FIELD_TYPES, BOOLEAN_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(PROFILE_NAME, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 50, ValueRequiredTypes.Never, false);
            upload_field_set.AddField(EXTERNAL_REFERENCE, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);

            //Add support for Invoice Items
            var item_template = upload_field_set.AddFieldSet(INVOICE_ITEMS, ALL_FIELD_TYPES, true, ValueRequiredTypes.Never);
            // Each invoice item a user adds is created from this template, and UploadDocument
            // recognises items by its name.
            var invoice_item = item_template.Templates.AddFieldSet(INVOICE_ITEM_TEMPLATE, ALL_FIELD_TYPES, false, ValueRequiredTypes.Never);

            invoice_item.AddField(INVOICE_ITEM_ACCOUNT_CODE, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 8, ValueRequiredTypes.Never, false);
            invoice_item.AddField(INVOICE_ITEM_DESCRIPTION, "", false, STRING_FIELD_TYPES, STRING_FIELD_TYPE, 0, 20, ValueRequiredTypes.Never, false);
            invoice_item.AddField(INVOICE_ITEM_AMOUNT, "", false, DECIMAL_FIELD_TYPES, DECIMAL_FIELD_TYPE, 0, 0, ValueRequiredTypes.Never, false);

            // Allow field name entry for addition to custom field set
            upload_field_set.AllowArbitraryFieldNameEntry = true;
            upload_field_set.AvailableFieldTypes = ALL_FIELD_TYPES;

            return (ActionResult.OK);
        }

        /// <summary>
        /// Custom field discovery is not offered; the method only logs and returns Cancelled.
        /// </summary>
        public ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields)
        {
            context.LogDebugMessage(LogLevel.Debug, "Querying custom properties is not supported");
            return ActionResult.Cancelled;
        }

        /// <summary>
        /// No setting definitions are added; returning true is the whole behaviour.
        /// </summary>
        public bool SettingDefinitions(IContext context, ISettings setting_definitions)
        {
            return true;
        }

        /// <summary>
        /// Builds a DocumentPropertiesXml from builtin fields, custom fields and invoice items,
        /// then opens the file, sends both through AddDocumentFile and records the returned ID as a
        /// document reference. Returns OK only after that call succeeds, otherwise Failed.
        /// </summary>
        public ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info)
        {
            try
            {
                var document_properties = new DocumentPropertiesXml();

                #region Set builtin field properties

                // Set the builtin App Server field properties
                foreach (var field in upload_field_set.BuiltinFields)
                {
                    // Empty values are skipped, so their properties keep their defaults instead of
                    // being set to empty strings or passed to a converter.
                    if (!(string.IsNullOrEmpty(field.Value)))
                    {
                        switch (field.Name)
                        {
                            // String Fields
                            case TITLE: document_properties.Title = field.Value; break;
                            case DESCRIPTION: document_properties.Description = field.Value; break;
                            case NOTES: document_properties.Notes = field.Value; break;

                            // Integer Fields
                            case DIVISION_ID: document_properties.DivisionId = StringConverter.ConvertToInteger(field.Value); break;

                            // Properties
                            case BUILDING_NUMBER: document_properties.BuildingNumber = field.Value; break;
                            case CREDITOR_ACCOUNT_CODE: document_properties.CreditorAccountCode = field.Value; break;
                            case EMAIL_DATE_TIME: document_properties.EmailDateTime = StringConverter.ConvertToDate(field.Value); break;
                            case EMAIL_RECIPIENT: document_properties.EmailRecipient = field.Value; break;
                            case EMAIL_RECIPIENT_BCC: document_properties.EmailRecipientBCC = field.Value; break;
                            case EMAIL_RECIPIENT_CC: document_properties.EmailRecipientCC = field.Value; break;
                            case EMAIL_SENDER: document_properties.EmailSender = field.Value; break;
                            case EMAIL_SUBJECT: document_properties.EmailSubject = field.Value; break;
                            case INVOICE_TOTAL_AMOUNT: document_properties.InvoiceTotalAmount = StringConverter.ConvertToDecimal(field.Value); break;
                            case INVOICE_DATE: document_properties.InvoiceDate = StringConverter.ConvertToDate(field.Value); break;
                            case INVOICE_NUMBER: document_properties.InvoiceNumber = field.Value; break;
                            case LOT_ACCOUNT_CODE: document_properties.LotAccountCode = field.Value; break;
                            // Splitting on '|' and trimming turns "Leases | Invoices" into
                            // ["Leases", "Invoices"]; a value with no '|' becomes a one-item list.
                            case CATEGORIES: document_properties.Categories = field.Value.Split(new[] { '|' }).Select(i => i.Trim()).ToList(); break;
                            case KEYWORDS: document_properties.Keywords = field.Value.Split(new[] { '|' }).Select(i => i.Trim()).ToList(); break;

                            // The Is Internal Document field feeds the IsManagerDocument property.
                            case IS_INTERNAL_DOCUMENT: document_properties.IsManagerDocument = StringConverter.ConvertToBoolean(field.Value); break;
                            case PROFILE_NAME: document_properties.ProfileName = field.Value; break;
                            case EXTERNAL_REFERENCE: document_properties.ExternalReference = field.Value; break;
                        }
                    }
                }

                #endregion

                #region Set custom field properties

                // CustomProperties stays unset when there are no custom fields; otherwise every
                // custom field is copied by name, empty values included, and a repeated name keeps
                // the last value.
                if (upload_field_set.CustomFields.Any())
                {
                    document_properties.CustomProperties = new Dictionary<string, string>();

                    foreach (var field in upload_field_set.CustomFields)
                    {
                        document_properties.CustomProperties[field.Name] = field.Value;
                    }
                }

                #endregion

                #region Set invoice item properties

                // Looks up the set by the name GetBuiltinUploadFields gave it, so both must use
                // INVOICE_ITEMS.
                var invoice_items_field_set = upload_field_set.FieldSets[INVOICE_ITEMS];
                if (!invoice_items_field_set.IsIgnored)
                {
                    foreach (var invoice_item in invoice_items_field_set.FieldSets)
                    {
                        if (!invoice_item.IsIgnored && invoice_item.Definition.TemplateName == INVOICE_ITEM_TEMPLATE)
                        {
                            // The list is created lazily, so InvoiceItems stays null unless at
                            // least one child set qualifies.
                            if (document_properties.InvoiceItems == null) { document_properties.InvoiceItems = new List<InvoiceItem>(); }

                            var item = new InvoiceItem { };
                            // The item is added before its fields are read, so an invoice item
                            // whose fields are all empty is still sent as an empty entry.
                            document_properties.InvoiceItems.Add(item);

                            foreach (var field in invoice_item.BuiltinFields)
                            {
                                if (!string.IsNullOrEmpty(field.Value))
                                {
                                    switch (field.Name)
                                    {
                                        case INVOICE_ITEM_ACCOUNT_CODE: item.AccountCode = field.Value; break;
                                        case INVOICE_ITEM_DESCRIPTION: item.Description = field.Value; break;
                                        case INVOICE_ITEM_AMOUNT: item.Amount = StringConverter.ConvertToDecimal(field.Value); break;
                                    }
                                }
                            }
                        }
                    }
                }

                #endregion

                // The client is requested only after all properties are built, so a conversion
                // error above fails the upload before any client is created.
                if (!_clientPool.CreateClient(context, connection_settings, out ZenviNixApiClient api_client))
                {
                    return ActionResult.Failed;
                }

                try
                {
                    // FileShare.Read lets other readers open the file during the upload; the using
                    // block closes the stream before the outer finally disposes the client.
                    using (var file_stream = new FileStream(document_path, FileMode.Open, FileAccess.Read, FileShare.Read))
                    {
                        try
                        {
                            var document_params = new AddDocumentFileParams
                            {
                                ValidateOnly = false,
                            };

                            var document_id = Task.Run(() => api_client.AddDocumentFile(document_params, file_stream, document_properties)).GetAwaiter().GetResult();
                            // The same ID text is passed for all three value arguments of the
                            // reference, typed as DocumentReferenceTypes.DocumentID.
                            document_references.Add("DocumentId", "Document ID", document_id.ToString(), document_id.ToString(), document_id.ToString(), DocumentReferenceTypes.DocumentID);
                            return ActionResult.OK;
                        }
                        catch (ApiException ex)
                        {
                            context.LogException(LogLevel.Error, ex, true);
                            context.LogUserErrorMessage(ex.Message);
                            return ActionResult.Failed;
                        }
                    }
                }
                finally
                {
                    // Runs on every path after the client was created, including the successful
                    // return.
                    api_client.Dispose();
                }
            }
            catch (Exception e)
            {
                context.LogException(LogLevel.Error, e, true);
                context.LogUserErrorMessage($"Upload document file failed. Exception={e.Message}");
                return ActionResult.Failed;
            }
        }

        #endregion
    }
}
