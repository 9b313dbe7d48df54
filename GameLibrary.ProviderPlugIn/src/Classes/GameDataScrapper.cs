/*
 * Is the abstract base that leaves filling in the games' launch data to each subclass.
 */
using GameLibrary.Common;
using System.Collections.Generic;

namespace GameLibrary.ProviderPlugIn.Classes
{
    public abstract class GameDataScrapper : IGameDataScrapper
    {
        public abstract void UpdateGameLaunchData(IList<IGameData> games);
    }
}
