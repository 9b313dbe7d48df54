/*
 * Is the plug-in for the predefined list: its engine is set from outside, and each read of
 * ProviderData builds a new PredefinedProviderData.
 */
using GameLibrary.ProviderPlugIn;
using GameLibrary.ProviderPlugIn.Classes;

namespace GameLibrary.PredefinedProviderPlugIn.Classes
{
    public class PredefinedProviderPlugIn : BaseProviderPlugIn, IPredefinedProviderPlugIn
    {
        public override IGameDiscoveryEngine GameDiscoveryEngine { get; set; }
        public override IProviderData ProviderData => new PredefinedProviderData();
    }
}
