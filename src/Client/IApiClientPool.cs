/*
 * Supplies a web API client for given connection settings, returning false when none can be made.
 */
using PriraTor.Connectors.Sdk.Client;
using PriraTor.Connectors.ZenviNix.WebApi;

namespace PriraTor.Connectors.ZenviNix.Client
{
    interface IApiClientPool
    {
        bool CreateClient(IContext context, ISettings connection_settings, out ZenviNixApiClient api_client);
    }
}
