using GameLibrary.Common;
using System;
using System.Collections.Generic;

namespace GameLibrary.ProviderPlugIn
{
    /// <summary>
    /// A provider of games, as GameDiscoveryManager runs it.
    /// </summary>
    public interface IBaseProviderPlugIn
    {
        IProviderData ProviderData { get; }
        IGameDiscoveryEngine GameDiscoveryEngine { get; set; }

        /// <summary>
        /// Whether the provider's games could be read, and the games.
        /// </summary>
        Tuple<bool, IList<IGameData>> Discover();
    }
}
