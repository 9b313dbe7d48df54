/*
 * Sets each game's launch path to a Steam URI that opens the game by its Steam id.
 */
using System.Collections.Generic;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.ProviderPlugIn.Classes;
using SOLRATRA.NetTools.Helpers;

namespace GameLibrary.SteamProviderPlugIn.Classes
{
    public class SteamGameDataScrapper : GameDataScrapper
    {
        public override void UpdateGameLaunchData(IList<IGameData> games)
        {
            foreach(IGameData game in games)
            {
                game.LaunchPath = string.Format(APPLICATION_LAUNCHER, game.ProviderGameID);
            }
        }

        private const string APPLICATION_LAUNCHER = "steam://rungameid/{0}";
    }
}
