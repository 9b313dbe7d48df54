/*
 * Contract for loading a game data repository from a library path.
 */
using GameLibrary.Common;

namespace GameLibrary.Domain
{
    public interface IGameDataRepositoryReader
    {
        bool Load(string libraryPath, out IGameDataRepository gameDataRepository);
    }
}
