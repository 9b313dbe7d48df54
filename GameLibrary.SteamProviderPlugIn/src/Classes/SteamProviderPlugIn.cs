/*
 * Steam plug-in exposing a settable discovery engine and Steam provider data.
 */
using GameLibrary.ProviderPlugIn;
using GameLibrary.ProviderPlugIn.Classes;
namespace GameLibrary.SteamProviderPlugIn.Classes
{
    public class SteamProviderPlugIn : BaseProviderPlugIn, ISteamProviderPlugIn
    {
        public override IGameDiscoveryEngine GameDiscoveryEngine
        {
            get;
            set;
        }

        public override IProviderData ProviderData
        {
            get
            {
                // Each read returns a new `SteamProviderData` object.
                return new SteamProviderData();
            }
        }
    }
}
