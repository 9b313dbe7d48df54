/*
 * Gives the predefined provider a fixed identity: a constant GUID, the name Predefined and an
 * empty site.
 */
using GameLibrary.ProviderPlugIn.Classes;
using System;

namespace GameLibrary.PredefinedProviderPlugIn.Classes
{
    public class PredefinedProviderData : ProviderData
    {
        public override Guid GUID => new Guid("6B1D7A3E-2F4C-4E8B-9A51-3C7D0E92B4F6");
        public override string Name => "Predefined";
        public override string Site => "";
    }
}
