/*
 * Declares the predefined plug-in's contract: a settable discovery engine and a read-only provider
 * identity.
 */
using GameLibrary.ProviderPlugIn;

namespace GameLibrary.PredefinedProviderPlugIn
{
    public interface IPredefinedProviderPlugIn
    {
        IGameDiscoveryEngine GameDiscoveryEngine { get; set; }
        IProviderData ProviderData { get; }
    }
}
