using System.Collections.Generic;
using GameLibrary.Common;
using GameLibrary.ProviderPlugIn.Classes;

namespace GameLibrary.OriginProviderPlugIn.Classes {
    public class OriginGameDataScrapper : GameDataScrapper {
        private const string APPLICATION_LAUNCHER = "origin://launchgame/{0}";

        /// <summary>
        /// The body is empty, so GetGames returns games with launch data exactly as discovery set
        /// it.
        /// </summary>
        public override void UpdateGameLaunchData(IList<IGameData> games) {
        }
    }
}
