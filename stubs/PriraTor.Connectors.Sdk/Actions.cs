// Stand-in for the PriraTor connector host's SDK: the action members that the connector calls.
using System;
using System.Collections.Generic;

using PriraTor.Connectors.Sdk.Client.Actions.Upload;

namespace PriraTor.Connectors.Sdk.Client.Actions
{
	[AttributeUsage(AttributeTargets.Class)]
	public class ActionDescriptorAttribute : Attribute
	{
		public ActionDescriptorAttribute(string id, string name)
		{
			Id = id;
			Name = name;
		}

		public string Id { get; }

		public string Name { get; }

		public string Description { get; set; }
	}

	public interface IConnectorActions
	{
		void RegsiterType<TInterface, TAction>(Func<TAction> factory) where TAction : TInterface;
	}

	public enum KfiFieldTypes
	{
		List,
		Browse
	}

	public interface IKfiBrowse
	{
		bool SettingDefinitions(IContext context, ISettings setting_definitions);

		ActionResult GetKfiFieldType(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out KfiFieldTypes field_type);

		ActionResult FieldReturnsHiddenData(IContext context, ISettings connection_settings, ISettings kfi_field_settings, out bool returns_hidden_data);

		ActionResult GetFieldValues(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);

		ActionResult ShowBrowseDialog(IContext context, ISettings connection_settings, ISettings kfi_field_settings, List<string> display_values, List<string> hidden_values);
	}

	public interface IUploadDocument
	{
		bool SettingDefinitions(IContext context, ISettings setting_definitions);

		ActionResult GetBuiltinUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSetDefinition upload_field_set);

		ActionResult GetCustomUploadFields(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, ICustomFields custom_fields);

		ActionResult BrowseStaticFieldValue(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet current_field_set, string field_name, ref string field_value);

		ActionResult UploadDocument(IContext context, ISettings connection_settings, ISettings upload_settings, IFieldSet upload_field_set, string document_path, string index_file_path, IDocumentReferenceCollection document_references, IDocumentInfo document_info);
	}
}
