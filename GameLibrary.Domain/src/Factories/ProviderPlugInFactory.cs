/*
 * Builds a provider plug-in for each supported store or source and wires in its discovery engine.
 * Every method creates the plug-in first, reads its ProviderData, and passes that value to a new
 * engine along with a game data scraper. Unlike the other factories here, nothing is cached, so
 * each call returns a new plug-in.
 */
using GameLibrary.OriginProviderPlugIn.Classes;
using GameLibrary.PredefinedProviderPlugIn.Classes;
using GameLibrary.ProviderPlugIn;
using GameLibrary.SteamProviderPlugIn.Classes;

namespace GameLibrary.Domain.Factories
{
    public static class ProviderPlugInFactory
    {
        public static IBaseProviderPlugIn NewSteamProviderPlugIn()
        {
            var pi = new SteamProviderPlugIn.Classes.SteamProviderPlugIn();
            // The plug-in has to exist before the engine is built, because the engine's
            // ProviderData is taken from the plug-in. The finished engine is then attached to that
            // plug-in.
            pi.GameDiscoveryEngine = new SteamProviderPlugIn.Classes.SteamGameDiscoveryEngine()
            {
                ProviderData = pi.ProviderData,
                GameDataScrapper = new SteamGameDataScrapper()
            };
            return pi;
        }

        public static IBaseProviderPlugIn NewOriginProviderPlugIn()
        {
            var pi = new OriginProviderPlugIn.Classes.OriginProviderPlugIn();
            pi.GameDiscoveryEngine = new OriginProviderPlugIn.Classes.OriginGameDiscoveryEngine
            {
                ProviderData = pi.ProviderData,
                GameDataScrapper = new OriginGameDataScrapper()
            };
            return pi;
        }

        public static IBaseProviderPlugIn NewUplayProviderPlugIn()
        {
            var pi = new UplayProviderPlugIn.Classes.UplayProviderPlugIn();
            pi.GameDiscoveryEngine = new UplayProviderPlugIn.Classes.UplayGameDiscoveryEngine
            {
                ProviderData = pi.ProviderData,
                GameDataScrapper = new UplayProviderPlugIn.Classes.UplayGameDataScrapper()
            };
            return pi;
        }

        public static IBaseProviderPlugIn NewGOGProviderPlugIn()
        {
            var pi = new GOGProviderPlugIn.Classes.GOGProviderPlugIn();
            pi.GameDiscoveryEngine = new GOGProviderPlugIn.Classes.GOGGameDiscoveryEngine()
            {
                ProviderData = pi.ProviderData,
                GameDataScrapper = new GOGProviderPlugIn.Classes.GOGGameDataScrapper()
            };
            return pi;
        }

        public static IBaseProviderPlugIn NewWindowsProviderPlugIn()
        {
            var pi = new WindowsProviderPlugIn.Classes.WindowsProviderPlugIn();
            // The Windows engine does not get a Windows-specific scraper. It is given a
            // SteamGameDataScrapper instead.
            pi.GameDiscoveryEngine = new WindowsProviderPlugIn.Classes.WindowsGameDiscoveryEngine
            {
                ProviderData = pi.ProviderData,
                GameDataScrapper = new SteamGameDataScrapper()
            };
            return pi;
        }

        public static IBaseProviderPlugIn NewPredefinedProviderPlugIn()
        {
            var pi = new PredefinedProviderPlugIn.Classes.PredefinedProviderPlugIn();
            // The predefined engine also uses SteamGameDataScrapper. It is the only engine here
            // that also gets a PredefinedGameDataRepositoryReader.
            pi.GameDiscoveryEngine = new PredefinedGameDiscoveryEngine()
            {
                ProviderData = pi.ProviderData,
                GameDataScrapper = new SteamGameDataScrapper(),
                PredefinedGameDataRepositoryReader = new PredefinedGameDataRepositoryReader()
            };
            return pi;
        }
    }
}
