/*
 * Contract for discovering games in a library at repositoryPath, with the reader, writer and
 * scraper set through properties. SetupGameArtwork returns the artwork's light and dark colors as
 * strings.
 */
namespace GameLibrary.Domain
{
    public interface IGameDiscoveryManager
    {
        IGameDataRepositoryReader GameDataRepositoryReader { get; set; }
        IGameDataRepositoryWriter GameDataRepositoryWriter { get; set; }
        IGamesDBMetadataScrapper GamesDBMetadataScrapper { get; set; }
        bool Discover(string repositoryPath);
        bool RefreshStatus(string repositoryPath);
        bool IsApplicationPresent(string applicationID, string repositoryPath);
        bool SetupGameArtwork(string gameID, string artworkPath, string repositoryPath, out string lightColor, out string darkColor);
    }
}
