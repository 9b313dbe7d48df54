/*
 * Contract exposing the plugin's settable discovery engine and its read-only provider data.
 */
using GameLibrary.ProviderPlugIn;

namespace GameLibrary.OriginProviderPlugIn {
    public interface IOriginProviderPlugIn {
        IGameDiscoveryEngine GameDiscoveryEngine { get; set; }
        IProviderData        ProviderData        { get; }
    }
}
