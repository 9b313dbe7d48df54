using GameLibrary.Common;
using System.Collections.Generic;

namespace GameLibrary.ProviderPlugIn
{
    /// <summary>
    /// Fills in how a provider's games are launched.
    /// </summary>
    public interface IGameDataScrapper
    {
        void UpdateGameLaunchData(IList<IGameData> games);
    }
}
