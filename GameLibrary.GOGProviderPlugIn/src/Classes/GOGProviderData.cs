/*
 * Gives the GOG provider fixed identity values: a constant GUID, a display name and a site
 * address.
 */
#region

using System;
using GameLibrary.ProviderPlugIn.Classes;

#endregion

namespace GameLibrary.GOGProviderPlugIn.Classes
{
    public class GOGProviderData : ProviderData
    {

        public override Guid GUID => new Guid("0C25D11F-F95C-41BC-87A4-2DD4B1E82A41"); // GOG's GUID
        public override string Name => "GOG";
        public override string Site => "https://www.gog.com/";
    }
}
