/*
 * Contract for the Uplay plug-in: a replaceable discovery engine and read-only provider data.
 */
using GameLibrary.ProviderPlugIn;

namespace GameLibrary.UplayProviderPlugIn
{
    public interface IUplayProviderPlugIn
    {
        IGameDiscoveryEngine GameDiscoveryEngine { get; set; }
        IProviderData ProviderData { get; }
    }
}
