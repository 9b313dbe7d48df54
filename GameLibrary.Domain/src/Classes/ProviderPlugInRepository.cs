/*
 * Holds the one list of provider plug-ins, built on the first read of Instance and kept in a
 * static field for all later reads.
 */
using GameLibrary.ProviderPlugIn;
using GameLibrary.Domain.Factories;
using System.Collections.Generic;

namespace GameLibrary.Domain.Classes
{
    public static class ProviderPlugInRepository
    {
        private static IList<IBaseProviderPlugIn> providerPlugIns;

        public static IList<IBaseProviderPlugIn> Instance
        {
            get
            {
                if (providerPlugIns != null)
                {
                    return providerPlugIns;
                }
                else
                {
                    // The list is created in this order: Steam, Origin, Uplay, GOG, Windows, then
                    // predefined. Every reader gets this same list object, so items a caller adds
                    // or removes are seen by all.
                    providerPlugIns = new List<IBaseProviderPlugIn>();
                    providerPlugIns.Add(ProviderPlugInFactory.NewSteamProviderPlugIn());
                    providerPlugIns.Add(ProviderPlugInFactory.NewOriginProviderPlugIn());
                    providerPlugIns.Add(ProviderPlugInFactory.NewUplayProviderPlugIn());
                    providerPlugIns.Add(ProviderPlugInFactory.NewGOGProviderPlugIn());
                    providerPlugIns.Add(ProviderPlugInFactory.NewWindowsProviderPlugIn());
                    providerPlugIns.Add(ProviderPlugInFactory.NewPredefinedProviderPlugIn());

                    return providerPlugIns;
                }
            }
        }
    }
}
