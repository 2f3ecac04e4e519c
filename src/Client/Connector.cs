/*
 * Connects the host to the ZenviNix Web API. It declares two settings, a service URL and an API
 * key, and registers three actions. Each action is built with this connector so it can call back
 * into IApiClientPool.CreateClient. CreateClient checks the URL, then the key, and only then
 * builds a ZenviNixApiClient. Heartbeat, Load and Unload do no work and just report success.
 */
using System;
using System.Net.Http;

using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.Sdk.Client.Actions;
using PriraTor.Connectors.Sdk.Core;
using PriraTor.Connectors.ZenviNix.Client.Actions;
using PriraTor.Connectors.ZenviNix.WebApi;

namespace PriraTor.Connectors.ZenviNix.Client
{
	public class Connector : IConnector, IApiClientPool
   {
      public string Id => "ZenviNix";
		public string DisplayName => "ZenviNix";
		public string Description => "Connector for ZenviNix Web API v1";
		public string DocumentationPath => null;

		/// <summary>
		/// These keys tie the definitions in SettingDefinitions to the lookups in CreateClient, so
		/// renaming one side alone breaks the lookup.
		/// </summary>
		private const string SERVICE_URL    = "ServiceUrl";
      private const string API_KEY        = "ApiKey";
      
      public ActionResult Heartbeat(IContext context)
      {
         return ActionResult.Success;
      }

      public ActionResult Load(IContext context)
      {
         return ActionResult.Success;
      }

      public void RegisterActions(IContext context, IConnectorActions actions)
      {
			// Two action types share the IKfiBrowse interface, and each factory hands over this
			// connector as the pool its actions draw API clients from.
			actions.RegsiterType<IKfiBrowse, LookupCreditors>(() => new LookupCreditors(this));
			actions.RegsiterType<IKfiBrowse, SearchBuildings>(() => new SearchBuildings(this));
			actions.RegsiterType<IUploadDocument, UploadDocumentFile>(() => new UploadDocumentFile(this));
		}

      public bool SettingDefinitions(IContext context, ISettings setting_definitions)
      {
			setting_definitions.AddTextSetting(
            SERVICE_URL,
				"Service URL", "The base address of the ZenviNix Web API (e.g. \"https://zenvinix:5000/\")",
				ConnectorTextBoxValidations.None);

			setting_definitions.AddPasswordSetting(
				API_KEY,
				"API Key", "Enter your API Key as provided by ZenviNix"
			);

			return true;
      }
      
      public ActionResult Unload(IContext context)
      {
         return ActionResult.Success;
      }

		/// <summary>
		/// This is an explicit interface implementation, so it can only be reached through an
		/// IApiClientPool reference, such as the one the actions hold.
		/// </summary>
		bool IApiClientPool.CreateClient(IContext context, ISettings connection_settings, out ZenviNixApiClient api_client)
		{
			// The out value is set first so that both failure returns leave the caller with a null
			// client.
			api_client = null;

			var service_url_value = connection_settings[SERVICE_URL].Value;

			// A relative value such as "zenvinix/api", or an empty one, fails the UriKind.Absolute
			// check, and the user sees the error message.
			if (!Uri.TryCreate(service_url_value, UriKind.Absolute, out Uri service_url))
			{
				context.LogDebugMessage(LogLevel.Error, "Service URL '" + service_url_value + "' is not a valid URI");
				context.LogUserErrorMessage("Service URL '" + service_url_value + "' is not a valid URI.");

				return false;
			}

			var api_key_value = connection_settings[API_KEY].Value;

			if (string.IsNullOrEmpty(api_key_value))
			{
				context.LogDebugMessage(LogLevel.Error, "API Key is required to perform this operation");
				context.LogUserErrorMessage("API Key is required to perform this operation.");

				return false;
			}

			api_client = new ZenviNixApiClient(service_url, api_key_value, context);

			return true;
		}
	}
}
