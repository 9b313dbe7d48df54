/*
 * Steam plug-in contract: a discovery engine and read-only provider data.
 */
using GameLibrary.ProviderPlugIn;

namespace GameLibrary.SteamProviderPlugIn
{
    public interface ISteamProviderPlugIn
    {
        IGameDiscoveryEngine GameDiscoveryEngine { get; set; }

        IProviderData ProviderData { get; }
    }
}
