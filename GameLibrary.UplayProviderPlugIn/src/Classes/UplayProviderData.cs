/*
 * Gives the Uplay provider a fixed identity: a constant GUID, display name and site, each returned
 * from an overridden read-only property.
 */
using GameLibrary.ProviderPlugIn.Classes;
using System;

namespace GameLibrary.UplayProviderPlugIn.Classes
{
    public class UplayProviderData : ProviderData
    {
        public override Guid GUID
        {
            get
            {
                // Builds a new Guid on each read, always from the same string.
                return new Guid("D449C1D1-1852-47AC-828B-77E22880E02D");
            }
        }

        public override string Name
        {
            get
            {
                return "Uplay";
            }
        }

        public override string Site
        {
            get
            {
                return "https://uplay.ubi.com/";
            }
        }
    }
}
