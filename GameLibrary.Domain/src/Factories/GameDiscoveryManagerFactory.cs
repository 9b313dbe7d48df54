/*
 * Lazily builds one shared GameDiscoveryManager and returns that same instance on every later
 * call. It gets its own repository reader and writer, but its metadata scraper is the one cached
 * by GamesDBMetadataScrapperFactory.
 */
using GameLibrary.Domain.Classes;

namespace GameLibrary.Domain.Factories
{
    public static class GameDiscoveryManagerFactory
    {
        private static IGameDiscoveryManager gameDiscoveryManager;

        public static IGameDiscoveryManager NewGameDiscoveryManager()
        {
            if (gameDiscoveryManager == null)
            {
                gameDiscoveryManager = new GameDiscoveryManager
                {
                    GameDataRepositoryReader = new GameDataRepositoryReader(),
                    GameDataRepositoryWriter = new GameDataRepositoryWriter(),
                    GamesDBMetadataScrapper = GamesDBMetadataScrapperFactory.NewGamesDBMetadataScrapper()
                };
            }
            return gameDiscoveryManager;
        }
    }
}
