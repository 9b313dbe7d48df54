/*
 * Creates a GamesDBMetadataScrapper on first request and hands the same cached instance to every
 * caller, including both discovery manager factories.
 */
using GameLibrary.Domain.Classes;

namespace GameLibrary.Domain.Factories
{
    public static class GamesDBMetadataScrapperFactory
    {
        private static IGamesDBMetadataScrapper gamesDBMetadataScrapper;

        public static IGamesDBMetadataScrapper NewGamesDBMetadataScrapper()
        {
            return gamesDBMetadataScrapper ?? (gamesDBMetadataScrapper = new GamesDBMetadataScrapper());
        }
    }
}
