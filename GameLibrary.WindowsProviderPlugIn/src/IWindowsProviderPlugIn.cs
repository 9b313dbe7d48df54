/*
 * Contract for the Windows plug-in: a settable discovery engine and read-only provider data.
 */
using GameLibrary.ProviderPlugIn;

namespace GameLibrary.WindowsProviderPlugIn
{
    public interface IWindowsProviderPlugIn
    {
        IGameDiscoveryEngine GameDiscoveryEngine { get; set;  }
        IProviderData ProviderData { get; }
    }
}
