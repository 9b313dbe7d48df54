/*
 * Supplies a Uplay game-data scraper whose launch-data update does nothing.
 */
using GameLibrary.Common;
using GameLibrary.ProviderPlugIn.Classes;
using System.Collections.Generic;

namespace GameLibrary.UplayProviderPlugIn.Classes
{
    public class UplayGameDataScrapper : GameDataScrapper
    {
        /// <summary>
        /// Games keep the launch paths set during discovery.
        /// </summary>
        public override void UpdateGameLaunchData(IList<IGameData> games)
        {
        }
    }
}
