using GameLibrary.Common;
using System;
using System.Collections.Generic;

namespace GameLibrary.ProviderPlugIn.Classes
{
    public abstract class BaseProviderPlugIn : IBaseProviderPlugIn
    {
        public abstract IProviderData ProviderData { get; }
        public abstract IGameDiscoveryEngine GameDiscoveryEngine { get; set; }

        /// <summary>
        /// The engine's GetGames result with its games; false and no games without an engine.
        /// </summary>
        public Tuple<bool, IList<IGameData>> Discover()
        {
            IList<IGameData> games = null;
            bool result = GameDiscoveryEngine?.GetGames(out games) == true;
            return Tuple.Create(result, games);
        }
    }
}
