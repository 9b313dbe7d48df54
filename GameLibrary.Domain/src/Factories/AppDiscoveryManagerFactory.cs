/*
 * Lazily builds one shared AppDiscoveryManager and returns that same instance on every later call.
 * It gets its own repository reader and writer, but its metadata scraper is the one cached by
 * GamesDBMetadataScrapperFactory.
 */
using GameLibrary.Domain.Classes;

namespace GameLibrary.Domain.Factories
{
    public static class AppDiscoveryManagerFactory
    {
        private static IAppDiscoveryManager appDiscoveryManager;

        public static IAppDiscoveryManager NewAppDiscoveryManager()
        {
            if (appDiscoveryManager == null)
            {
                appDiscoveryManager = new AppDiscoveryManager
                {
                    GameDataRepositoryReader = new GameDataRepositoryReader(),
                    GameDataRepositoryWriter = new GameDataRepositoryWriter(),
                    GamesDBMetadataScrapper = GamesDBMetadataScrapperFactory.NewGamesDBMetadataScrapper()
                };
            }
            return appDiscoveryManager;
        }
    }
}
