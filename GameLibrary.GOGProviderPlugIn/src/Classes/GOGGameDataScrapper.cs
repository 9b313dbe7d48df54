/*
 * Fills in launch details for each game in a list. Every game first gets a GOG Galaxy URI built
 * from its provider ID. If a goggame-{id}.info JSON file exists in its install folder, the title,
 * executable path, arguments and working directory read from it replace that URI. The helper
 * returns null on any missing input or failure, so the URI is kept.
 */
using SOLRATRA.NetTools.Helpers;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.GOGProviderPlugIn.Classes.GOGInfoFile;
using GameLibrary.ProviderPlugIn.Classes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace GameLibrary.GOGProviderPlugIn.Classes
{
    public class GOGGameDataScrapper : GameDataScrapper
    {
        #region -- Constants ------------------

        private const string APPLICATION_LAUNCHER = "goggalaxy://openGameView/{0}";

        #endregion

        #region -- Methods --------------------
        public override void UpdateGameLaunchData(IList<IGameData> games)
        {
            foreach (IGameData game in games)
            {
                game.LaunchPath = string.Format(APPLICATION_LAUNCHER, game.ProviderGameID);

                var gameLaunchData = getGameLaunchDataFromInfoFile(game.InstallPath, game.ProviderGameID);
                if (gameLaunchData != null)
                {
                    game.Title = gameLaunchData.Title;
                    game.LaunchPath = gameLaunchData.LaunchPath;
                    game.LaunchArgs = gameLaunchData.LaunchArguments;
                    game.LaunchWorkDir = gameLaunchData.LaunchWorkingDirectory;
                }
            }
        }

        private IGameLaunchData getGameLaunchDataFromInfoFile(string installPath, string gameId)
        {
            if (string.IsNullOrEmpty(installPath) || string.IsNullOrEmpty(gameId))
                return null;

            if (!PathHelper.CombinePathAndCheckFileExists(new[] { installPath, $"goggame-{gameId}.info" }, out var filePath))
                return null;

            try
            {
                var fileData = JsonConvert.DeserializeObject<RootObject>(File.ReadAllText(filePath));
                // Takes the first task that is both primary and of category "game"; the
                // null-conditionals return null for an empty file or a missing playTasks list.
                var primaryPlayTask = fileData?.playTasks?.FirstOrDefault(x => x.isPrimary && x.category == "game");
                if (primaryPlayTask != null)
                {
                    return new GameLaunchData()
                    {
                        Title = fileData.name,
                        LaunchPath = Path.Combine(installPath, primaryPlayTask.path),
                        LaunchArguments = primaryPlayTask.arguments,
                        LaunchWorkingDirectory = !string.IsNullOrEmpty(primaryPlayTask.workingDir) ? Path.Combine(installPath, primaryPlayTask.workingDir) : installPath,
                    };
                }
            }
            catch (Exception) { }

            return null;
        }
        #endregion
    }
}
