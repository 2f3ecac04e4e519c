// Stand-in for the PriraTor connector host: its action registry, its context and its document references.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;

using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Client.Actions.Upload;

namespace PriraTor.Connectors.Sdk.Host
{
	public class ConnectorActions : IConnectorActions
	{
		private readonly Dictionary<string, Func<object>> _factories = new Dictionary<string, Func<object>>();

		public List<ActionDescriptorAttribute> Descriptors { get; } = new List<ActionDescriptorAttribute>();

		public void RegsiterType<TInterface, TAction>(Func<TAction> factory) where TAction : TInterface
		{
			var descriptor = typeof(TAction).GetCustomAttribute<ActionDescriptorAttribute>();
			Descriptors.Add(descriptor);
			_factories[descriptor.Id] = () => factory();
		}

		public object Create(string id) => _factories[id]();
	}

	public class Context : IContext
	{
		private readonly TextWriter _log;

		private readonly IDictionary<string, string> _fieldValues;

		public Context(TextWriter log, IFormTools form_tools, IDictionary<string, string> field_values)
		{
			_log = log;
			_fieldValues = field_values;
			FormTools = form_tools;
		}

		public IFormTools FormTools { get; }

		public IntPtr OwnerWindow => IntPtr.Zero;

		public void LogDebugMessage(string message) => LogDebugMessage(LogLevel.Debug, message);

		public void LogDebugMessage(LogLevel level, string message) => _log.WriteLine($"[{level}] {message}");

		public void LogException(LogLevel level, Exception exception, bool log_stack_trace) => LogDebugMessage(level, log_stack_trace ? exception.ToString() : exception.Message);

		public void LogUserErrorMessage(string message) => _log.WriteLine("Error: " + message);

		public string ReplacePlaceholders(string text)
		{
			return text == null ? null : Regex.Replace(text, "<<(.+?)>>", match => _fieldValues.TryGetValue(match.Groups[1].Value, out var value) ? value : match.Value);
		}
	}

	public class DocumentReferenceCollection : Dictionary<string, string>, IDocumentReferenceCollection
	{
		public void Add(string id, string name, string value, string display_value, string search_value, DocumentReferenceTypes type)
		{
			this[name] = value;
		}
	}
}
