// Stand-in for the PriraTor connector host's SDK: the upload field members that the connector calls.
using System.Collections.Generic;

namespace PriraTor.Connectors.Sdk.Client.Actions.Upload
{
	public enum ValueRequiredTypes
	{
		Always,
		Never
	}

	public enum DocumentReferenceTypes
	{
		DocumentID
	}

	public interface IFieldSetDefinition
	{
		IFieldSetDefinition Templates { get; }

		string TemplateName { get; }

		bool AllowArbitraryFieldNameEntry { get; set; }

		string[] AvailableFieldTypes { get; set; }

		void AddField(string name, string description, bool read_only, string[] field_types, string field_type, int min_length, int max_length, ValueRequiredTypes value_required, bool browsable);

		IFieldSetDefinition AddFieldSet(string name, string[] field_types, bool repeatable, ValueRequiredTypes value_required);
	}

	public interface IField
	{
		string Name { get; }

		string Value { get; }
	}

	public interface ICustomFields : IEnumerable<IField>
	{
	}

	public interface IFields : IEnumerable<IField>
	{
		IField this[string name] { get; }
	}

	public interface IFieldSets : IEnumerable<IFieldSet>
	{
		IFieldSet this[string name] { get; }
	}

	public interface IFieldSet
	{
		IFieldSetDefinition Definition { get; }

		bool IsIgnored { get; }

		IFields BuiltinFields { get; }

		ICustomFields CustomFields { get; }

		IFieldSets FieldSets { get; }
	}

	public interface IDocumentReferenceCollection
	{
		void Add(string id, string name, string value, string display_value, string search_value, DocumentReferenceTypes type);
	}

	public interface IDocumentInfo
	{
	}
}
