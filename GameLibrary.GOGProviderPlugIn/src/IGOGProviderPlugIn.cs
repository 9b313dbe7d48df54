/*
 * Declares the GOG plug-in contract: a replaceable discovery engine and read-only provider data.
 */
#region

using GameLibrary.ProviderPlugIn;

#endregion

namespace GameLibrary.GOGProviderPlugIn
{
    public interface IGOGProviderPlugIn
    {
        IGameDiscoveryEngine GameDiscoveryEngine { get; set; }

        IProviderData ProviderData { get; }
    }
}
