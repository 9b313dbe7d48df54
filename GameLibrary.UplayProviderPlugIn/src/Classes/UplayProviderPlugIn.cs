/*
 * Uplay plug-in exposing a settable discovery engine and provider data, meeting both the base
 * plug-in and the Uplay interface.
 */
using GameLibrary.ProviderPlugIn;
using GameLibrary.ProviderPlugIn.Classes;

namespace GameLibrary.UplayProviderPlugIn.Classes
{
    public class UplayProviderPlugIn : BaseProviderPlugIn, IUplayProviderPlugIn
    {
        public override IGameDiscoveryEngine GameDiscoveryEngine { get; set; }
        public override IProviderData ProviderData
        {
            get
            {
                // A fresh instance on every read, carrying the same fixed values.
                return new UplayProviderData();
            }
        }
    }
}
