/*
 * Fixed identity of the Origin provider: a constant GUID, the display name and site URL; every
 * GUID read rebuilds an equal value.
 */
using System;
using GameLibrary.ProviderPlugIn;
using GameLibrary.ProviderPlugIn.Classes;

namespace GameLibrary.OriginProviderPlugIn.Classes {
    public class OriginProviderData : ProviderData {
        public override Guid GUID => new Guid("5D228FB4-071F-4431-BA88-980FBE3F040C");
        public override string Name => "Origin";
        public override string Site => "https://www.origin.com/";
    }
}
