/*
 * Connects the GOG provider to the shared base plug-in, with a discovery engine that callers set.
 */
#region

using GameLibrary.ProviderPlugIn;
using GameLibrary.ProviderPlugIn.Classes;

#endregion

namespace GameLibrary.GOGProviderPlugIn.Classes
{
    public class GOGProviderPlugIn : BaseProviderPlugIn, IGOGProviderPlugIn
    {
        public override IGameDiscoveryEngine GameDiscoveryEngine { get; set; }

        /// <summary>
        /// Each read builds a new GOGProviderData, but its values never change.
        /// </summary>
        public override IProviderData ProviderData => new GOGProviderData();
        

    }
}
