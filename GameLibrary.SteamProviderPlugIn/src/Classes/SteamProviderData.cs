/*
 * Fixed identity of the Steam provider: its GUID, name and site.
 */
using GameLibrary.ProviderPlugIn.Classes;
using System;


namespace GameLibrary.SteamProviderPlugIn.Classes
{
    public class SteamProviderData : ProviderData
    {
        /// <summary>
        /// A new Guid from the same constant each call, so every game tagged with it compares
        /// equal.
        /// </summary>
        public override Guid GUID { get { return new Guid("E27ACCCA-7B50-48C9-8496-F22B6C8F878B"); } }
        public override string Name { get { return "Steam"; } }
        public override string Site { get { return "http://store.steampowered.com/"; } }
    }
}
