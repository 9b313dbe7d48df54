/*
 * Contract for saving a game data repository to a library path.
 */
using GameLibrary.Common;

namespace GameLibrary.Domain
{
    public interface IGameDataRepositoryWriter
    {
        bool Save(string libraryPath, IGameDataRepository gameDataRepository);
    }
}
