// Stand-in for the PriraTor connector host's SDK: the client members that the connector calls.
using System;
using System.Collections.Generic;

using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;

namespace PriraTor.Connectors.Sdk.Client
{
	public enum ActionResult
	{
		Success = 0,
		OK = 0,
		Failed,
		Cancelled
	}

	public enum ConnectorTextBoxValidations
	{
		None,
		Integer
	}

	public enum ConnectorBrowseButtons
	{
		None
	}

	public enum ConnectorEditModes
	{
		ReadWrite
	}

	public interface IConnector
	{
		string Id { get; }

		string DisplayName { get; }

		string Description { get; }

		string DocumentationPath { get; }

		ActionResult Load(IContext context);

		ActionResult Heartbeat(IContext context);

		ActionResult Unload(IContext context);

		bool SettingDefinitions(IContext context, ISettings setting_definitions);

		void RegisterActions(IContext context, IConnectorActions actions);
	}

	public interface IContext : ILogger
	{
		IFormTools FormTools { get; }

		IntPtr OwnerWindow { get; }

		void LogDebugMessage(string message);

		void LogUserErrorMessage(string message);

		string ReplacePlaceholders(string text);
	}

	public interface IFormTools
	{
		ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, IEnumerable<string> selected_items, bool multi_select, out IEnumerable<string> chosen_items, string help_text = null, IntPtr owner_window = default);

		ActionResult ShowChooseFromListForm(string title, string prompt, IEnumerable<string> items, IEnumerable<int> selected_indexes, bool multi_select, out IEnumerable<int> chosen_indexes, string help_text = null, IntPtr owner_window = default);
	}

	public class Setting
	{
		public string Id { get; set; }

		public string Value { get; set; }

		public string Tooltip { get; set; }
	}

	public interface ISettings
	{
		Setting this[string id] { get; }

		event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

		void AddTextSetting(string id, string name, string tooltip, ConnectorTextBoxValidations validation = ConnectorTextBoxValidations.None, string default_value = null);

		void AddPasswordSetting(string id, string name, string tooltip);

		void AddBrowseSetting(string id, string name, string tooltip, ConnectorBrowseButtons buttons = ConnectorBrowseButtons.None, ConnectorEditModes edit_mode = ConnectorEditModes.ReadWrite, string default_value = null);
	}

	public class SettingBrowsingEventArgs : EventArgs
	{
		public IContext Context { get; set; }

		public ISettings ConnectionSettings { get; set; }

		public Setting CurrentSetting { get; set; }

		public string NewValue { get; set; }

		public bool Cancel { get; set; }
	}
}
