// Stand-in for the PriraTor connector host's upload fields: a field set definition, and a field set made from it and name=value pairs.
using System.Collections.Generic;
using System.Linq;

using PriraTor.Connectors.Sdk.Client.Actions.Upload;

namespace PriraTor.Connectors.Sdk.Host
{
	public class FieldSetDefinition : IFieldSetDefinition
	{
		private readonly bool _holdsTemplates;

		private FieldSetDefinition _templates;

		public FieldSetDefinition(string template_name = null, bool holds_templates = false)
		{
			TemplateName = template_name;
			_holdsTemplates = holds_templates;
		}

		public List<string> FieldNames { get; } = new List<string>();

		public Dictionary<string, FieldSetDefinition> FieldSetDefinitions { get; } = new Dictionary<string, FieldSetDefinition>();

		public IFieldSetDefinition Templates => _templates ??= new FieldSetDefinition(holds_templates: true);

		public string TemplateName { get; }

		public bool AllowArbitraryFieldNameEntry { get; set; }

		public string[] AvailableFieldTypes { get; set; }

		public void AddField(string name, string description, bool read_only, string[] field_types, string field_type, int min_length, int max_length, ValueRequiredTypes value_required, bool browsable)
		{
			FieldNames.Add(name);
		}

		public IFieldSetDefinition AddFieldSet(string name, string[] field_types, bool repeatable, ValueRequiredTypes value_required)
		{
			return FieldSetDefinitions[name] = new FieldSetDefinition(_holdsTemplates ? name : null);
		}
	}

	public class Field : IField
	{
		public string Name { get; set; }

		public string Value { get; set; }
	}

	public class Fields : List<IField>, IFields, ICustomFields
	{
		public Fields(IEnumerable<IField> fields) : base(fields) { }

		public IField this[string name] => this.First(field => field.Name == name);
	}

	public class FieldSets : List<IFieldSet>, IFieldSets
	{
		public FieldSets(IEnumerable<IFieldSet> field_sets) : base(field_sets) { }

		public IFieldSet this[string name] => this.First(field_set => ((FieldSet)field_set).Name == name);
	}

	// Pairs are named "Field" for a field of this set, "Set/Field" for a field of a set inside it; "Template[n]/Field"
	// makes instance n of a template; names that the definition lacks become custom fields.
	public class FieldSet : IFieldSet
	{
		public FieldSet(string name, IFieldSetDefinition definition, IEnumerable<KeyValuePair<string, string>> values)
		{
			var field_set_definition = (FieldSetDefinition)definition;
			var pairs = values.ToList();
			var own_pairs = pairs.Where(pair => !pair.Key.Contains("/")).ToList();
			var inner_pairs = pairs.Except(own_pairs).ToLookup(pair => pair.Key.Substring(0, pair.Key.IndexOf('/')), pair => new KeyValuePair<string, string>(pair.Key.Substring(pair.Key.IndexOf('/') + 1), pair.Value));
			var templates = ((FieldSetDefinition)field_set_definition.Templates).FieldSetDefinitions;

			Name = name;
			Definition = definition;
			IsIgnored = pairs.Count == 0;
			BuiltinFields = new Fields(field_set_definition.FieldNames.Select(field_name => new Field { Name = field_name, Value = own_pairs.LastOrDefault(pair => pair.Key == field_name).Value }));
			CustomFields = new Fields(own_pairs.Where(pair => !field_set_definition.FieldNames.Contains(pair.Key)).Select(pair => new Field { Name = pair.Key, Value = pair.Value }));
			FieldSets = new FieldSets(field_set_definition.FieldSetDefinitions.Select(inner => new FieldSet(inner.Key, inner.Value, inner_pairs[inner.Key]))
				.Concat(inner_pairs.Where(group => templates.ContainsKey(group.Key.Split('[')[0])).Select(group => new FieldSet(group.Key, templates[group.Key.Split('[')[0]], group))));
		}

		public string Name { get; }

		public IFieldSetDefinition Definition { get; }

		public bool IsIgnored { get; }

		public IFields BuiltinFields { get; }

		public ICustomFields CustomFields { get; }

		public IFieldSets FieldSets { get; }
	}
}
