/*
 * Contract for finding applications and managing them in a library at repositoryPath: discovery,
 * presence checks, metadata refresh, adding by path or by ID, and deletion. The reader, writer and
 * scraper are supplied through properties, and each operation reports success as a bool.
 */
using System.Collections.Generic;

namespace GameLibrary.Domain
{
    public interface IAppDiscoveryManager
    {
        IGameDataRepositoryReader GameDataRepositoryReader { get; set; }
        IGameDataRepositoryWriter GameDataRepositoryWriter { get; set; }
        IGamesDBMetadataScrapper GamesDBMetadataScrapper { get; set; }
        bool Discover(string repositoryPath);
        bool IsApplicationPresent(string applicationID, string repositoryPath);
        bool UpdateAppsMetadata(List<string> appIDs, string repositoryPath);
        bool AddAppToLibrary(string appPath, string repositoryPath);
        bool AddAppsToLibrary(List<string> appIDs, string repositoryPath);
        bool DeleteApp(string appID, string repositoryPath);
    }
}
