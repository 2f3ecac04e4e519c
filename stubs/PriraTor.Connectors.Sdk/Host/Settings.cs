// Stand-in for the PriraTor connector host: settings that raise SettingBrowsing and store its new value.
using System;
using System.Collections.Generic;

using PriraTor.Connectors.Sdk.Client;

namespace PriraTor.Connectors.Sdk.Host
{
	public class Settings : ISettings
	{
		private readonly Dictionary<string, Setting> _settings = new Dictionary<string, Setting>();

		public Setting this[string id] => _settings[id];

		public event EventHandler<SettingBrowsingEventArgs> SettingBrowsing;

		public bool Contains(string id) => _settings.ContainsKey(id);

		public void AddTextSetting(string id, string name, string tooltip, ConnectorTextBoxValidations validation = ConnectorTextBoxValidations.None, string default_value = null)
		{
			_settings[id] = new Setting { Id = id, Tooltip = tooltip, Value = default_value };
		}

		public void AddPasswordSetting(string id, string name, string tooltip) => AddTextSetting(id, name, tooltip);

		public void AddBrowseSetting(string id, string name, string tooltip, ConnectorBrowseButtons buttons = ConnectorBrowseButtons.None, ConnectorEditModes edit_mode = ConnectorEditModes.ReadWrite, string default_value = null)
		{
			AddTextSetting(id, name, tooltip, ConnectorTextBoxValidations.None, default_value);
		}

		// Raises SettingBrowsing for the setting as the host's browse button does, and stores the new value unless a handler cancels.
		public bool Browse(string id, IContext context, ISettings connection_settings)
		{
			var args = new SettingBrowsingEventArgs { Context = context, ConnectionSettings = connection_settings, CurrentSetting = this[id], NewValue = this[id].Value };
			SettingBrowsing?.Invoke(this, args);

			if (!args.Cancel)
			{
				this[id].Value = args.NewValue;
			}
			return !args.Cancel;
		}
	}
}
