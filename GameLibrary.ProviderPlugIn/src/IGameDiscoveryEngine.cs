using GameLibrary.Common;
using GameLibrary.Common.Enums;
using System.Collections.Generic;

namespace GameLibrary.ProviderPlugIn
{
    /// <summary>
    /// Finds a provider's games on this machine and reports their status.
    /// </summary>
    public interface IGameDiscoveryEngine
    {
        IProviderData ProviderData { get; set; }
        IGameDataScrapper GameDataScrapper { get; set; }
        bool GetGames(out IList<IGameData> games);
        bool GetGameStatus(IGameData game, out AppStatus status);
    }
}
