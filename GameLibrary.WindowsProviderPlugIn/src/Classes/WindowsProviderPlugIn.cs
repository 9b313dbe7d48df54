/*
 * Windows plug-in built on BaseProviderPlugIn; the discovery engine is settable, and ProviderData
 * returns a new WindowsProviderData on every read.
 */
using GameLibrary.ProviderPlugIn;
using GameLibrary.ProviderPlugIn.Classes;

namespace GameLibrary.WindowsProviderPlugIn.Classes
{
    public class WindowsProviderPlugIn : BaseProviderPlugIn, IWindowsProviderPlugIn
    {
        public override IGameDiscoveryEngine GameDiscoveryEngine { get; set; }
        public override IProviderData ProviderData { get { return new WindowsProviderData(); } }
    }
}
