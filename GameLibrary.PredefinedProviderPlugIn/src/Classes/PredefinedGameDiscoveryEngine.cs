/*
 * Finds which games of the predefined list are installed here. GetGames has the reader load the
 * list file beside the plug-in assembly and keeps the entries whose exe exists. It stamps each
 * kept game with the provider's ID and name and the Installed status, then hands the games to the
 * scrapper for launch data. A list that cannot be loaded gives true with no games, while an
 * exception after that point gives false.
 */
using GameLibrary.Common;
using GameLibrary.Common.Enums;
using GameLibrary.ProviderPlugIn;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameLibrary.PredefinedProviderPlugIn.Classes
{
    public class PredefinedGameDiscoveryEngine : IGameDiscoveryEngine
    {
        /// <summary>
        /// The predefined game list ships beside the plug-in's assembly (at its original place,
        /// also when the assembly runs from a shadow copy).
        /// </summary>
        private const string PREDEFINED_GAMES = "PredefinedGames.json";

        public IProviderData ProviderData { get; set; }
        public IGameDataScrapper GameDataScrapper { get; set; }
        public PredefinedGameDataRepositoryReader PredefinedGameDataRepositoryReader { get; set; }

        /// <summary>
        /// The listed games whose exe exists on this machine.
        /// </summary>
        public bool GetGames(out IList<IGameData> games)
        {
            games = new List<IGameData>();

            try
            {
                // CodeBase is a file URI, so Uri.LocalPath turns it into a plain path before its
                // folder is taken.
                string listPath = Path.Combine(Path.GetDirectoryName(new Uri(typeof(PredefinedGameDiscoveryEngine).Assembly.CodeBase).LocalPath), PREDEFINED_GAMES);
                IGameDataRepository gameDataRepository = null;
                // The != true test catches a null reader as well as a failed load, and returning
                // here keeps the still-null repository from being read below.
                if (PredefinedGameDataRepositoryReader?.Load(listPath, out gameDataRepository) != true)
                {
                    return true;
                }

                games = gameDataRepository.Games.Where(x => File.Exists(x.GetExePath())).ToList<IGameData>();
                foreach (IGameData game in games)
                {
                    // Without provider data, the ID is Guid.Empty and the name is null.
                    game.ProviderID = ProviderData?.GUID ?? Guid.Empty;
                    game.ProviderName = ProviderData?.Name;
                    game.Status = AppStatus.Installed;
                }

                GameDataScrapper?.UpdateGameLaunchData(games);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public bool GetGameStatus(IGameData game, out AppStatus status)
        {
            status = AppStatus.Unknown;

            try
            {
                status = File.Exists(game.GetExePath()) ? AppStatus.Installed : AppStatus.NotInstalled;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
    }
}
