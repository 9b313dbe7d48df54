using GameLibrary.Common;
using GameLibrary.Common.Classes;
using Newtonsoft.Json;
using System;
using System.IO;

namespace GameLibrary.PredefinedProviderPlugIn.Classes
{
    /// <summary>
    /// Reads the predefined game list, a file in the form of GameLibrary.json.
    /// </summary>
    public class PredefinedGameDataRepositoryReader
    {
        /// <summary>
        /// False, with an empty repository, when the list is missing or unreadable.
        /// </summary>
        public bool Load(string libraryPath, out IGameDataRepository gameDataRepository)
        {
            gameDataRepository = new GameDataRepository();
            try
            {
                gameDataRepository = JsonConvert.DeserializeObject<GameDataRepository>(File.ReadAllText(libraryPath)) ?? gameDataRepository;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
    }
}
