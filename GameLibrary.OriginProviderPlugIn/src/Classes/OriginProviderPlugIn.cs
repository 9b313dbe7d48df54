/*
 * Origin plugin whose discovery engine is assigned from outside, while every ProviderData read
 * returns a fresh OriginProviderData instance.
 */
using GameLibrary.ProviderPlugIn;
using GameLibrary.ProviderPlugIn.Classes;

namespace GameLibrary.OriginProviderPlugIn.Classes {
    public class OriginProviderPlugIn : BaseProviderPlugIn, IOriginProviderPlugIn {
        public override IGameDiscoveryEngine GameDiscoveryEngine { get; set; }
        public override IProviderData        ProviderData        { get { return new OriginProviderData(); } }
    }
}
