using System;
using System.Collections.Generic;
using System.IO;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.ProviderPlugIn;
using GameLibrary.Common.Enums;
using System.Data.SQLite;
using Newtonsoft.Json;
using System.Linq;
using System.Text.RegularExpressions;

using Newtonsoft.Json.Linq;

namespace GameLibrary.GOGProviderPlugIn.Classes
{
    /// <summary>
    /// Implementation of the IGameDiscoveryEngine for use with GOG.com games
    /// </summary>
    public class GOGGameDiscoveryEngine : IGameDiscoveryEngine
    {
        /// <summary>
        /// Get a reference to the logger to use in this class
        /// </summary>
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;

        /// <summary>
        /// Get or set the provider data associated with this GameDiscoveryEngine
        /// </summary>
        public IProviderData ProviderData { get; set; }

        /// <summary>
        /// Get or set the game data scrapper to be used for any scanning with this engine
        /// </summary>
        public IGameDataScrapper GameDataScrapper { get; set; }



        /// <summary>
        /// Get the list of games supported by this provider by scanning the local filesystem
        /// </summary>
        /// <param name="games"></param>
        /// <returns></returns>
        public bool GetGames(out IList<IGameData> games)
        {
            games = new List<IGameData>();

            try
            {
                // If the scrapper throws, the games already read are still handed back in the out
                // parameter even though the method returns false.
                games = getGOGGames();
                GameDataScrapper?.UpdateGameLaunchData(games);
            }
            catch(Exception ex)
            {
                logger?.WriteError("GOGGameDiscoveryEngine.GetGames Error", message: ex.ToString());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Get the running status of the requested game
        /// </summary>
        /// <param name="game"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public bool GetGameStatus(IGameData game, out AppStatus status)
        {
            status = AppStatus.Unknown;

            try
            {
                // A game counts as installed only if its launch file exists. An empty LaunchPath
                // makes File.Exists false, so that game reports NotInstalled.
                status = AppStatus.Installed;

                if(!isGameInstalled(game.LaunchPath))
                {
                    status = AppStatus.NotInstalled;
                }
            }
            catch(Exception)
            {
                // On failure the status is left as whatever was last assigned before the
                // exception.
                return false;
            }

            return true;
        }


        /// <summary>
        /// Check to see if a game at this location is installed or not
        /// In this case we are simply checking the existance of the file specified
        /// </summary>
        /// <param name="launchPath"></param>
        /// <returns></returns>
        private bool isGameInstalled(string launchPath)
        {
            return File.Exists(launchPath);
        }

        /// <summary>
        /// Process the GOG Games file to list all of the installed GOG Games detected
        /// </summary>
        /// <returns></returns>
        private List<IGameData> getGOGGames()
        {
            List<IGameData> games = new List<IGameData>();
            // The client's database sits at this fixed machine-wide path. When it is absent the
            // result is an empty list rather than an error, so a machine without the client shows
            // no games.
            string gogSqlPath = @"C:\ProgramData\GOG.com\Galaxy\storage\galaxy-2.0.db";

            if(!File.Exists(gogSqlPath))
            {
                return games;
            }

            using(SQLiteConnection conn = new SQLiteConnection($"Data Source={gogSqlPath};Version=3;Synchronous=Off;UTF8Encoding=True;"))
            {
                conn.Open();

                // Only the product ID and install folder are read here. Launch settings are left
                // to the scrapper call in GetGames.
                using(SQLiteCommand cmd = new SQLiteCommand($"SELECT productId, installationPath from InstalledBaseProducts", conn))
                {
                    using(SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        while(reader.Read())
                        {
                            GameData gameData = new GameData();

                            gameData.ProviderGameID = Convert.ToString(reader["productId"]);
                            gameData.ProviderID = ProviderData?.GUID ?? Guid.Empty;
                            gameData.ProviderName = ProviderData?.Name;
                            gameData.InstallPath = Convert.ToString(reader["installationPath"]);
                            // Every row is marked Installed because it is listed in the client's
                            // table, whether or not the files are still on disk; GetGameStatus
                            // checks that separately.
                            gameData.Status = AppStatus.Installed;

                            games.Add(gameData);
                        }

                        reader.Close();
                    }
                }

                conn.Close();
            }

            return games;
        }

        /// <summary>
        /// Process a gog game file to get the game data
        /// </summary>
        /// <param name="infoPath"></param>
        /// <param name="launchPath"></param>
        /// <param name="launchArgs"></param>
        /// <param name="launchWorkDir"></param>
        /// <returns></returns>
        private bool processGameInfoFile(string installPath, string infoPath, out string launchPath, out string launchArgs, out string launchWorkDir)
        {
            launchPath = String.Empty;
            launchArgs = String.Empty;
            launchWorkDir = String.Empty;

            if(!File.Exists(infoPath))
            {
                return false;
            }

            try
            {
                dynamic gameData = JsonConvert.DeserializeObject(File.ReadAllText(infoPath));

                if(gameData["playTasks"] != null)
                {
                    // Only the first entry marked as primary with the category "game" counts;
                    // helper or extra tasks are skipped, and an info file without one yields false
                    // with empty outputs.
                    dynamic gameTask = new List<dynamic>(gameData["playTasks"]).FirstOrDefault(x => x["isPrimary"] == true && x["category"] == "game");

                    if(gameTask != null)
                    {
                        if(gameTask["path"] != null)
                        {
                            // The task path is stored relative to the install folder. If the
                            // stored value were rooted, Path.Combine would return it unchanged and
                            // drop installPath.
                            launchPath = Path.Combine(installPath, gameTask["path"].ToString());
                        }

                        if(gameTask["arguments"] != null)
                        {
                            launchArgs = gameTask["arguments"].ToString();
                        }

                        if(gameTask["workingDir"] != null)
                        {
                            // The working directory is resolved against the install folder the
                            // same way as the launch path, so the same rule about rooted values
                            // applies.
                            launchWorkDir = Path.Combine(installPath, gameTask["workingDir"].ToString());
                        }

                        // Any missing path, arguments or workingDir field stays as an empty
                        // string, so a true result does not promise that launchPath is set.
                        return true;
                    }
                }
            }
            catch(Exception ex)
            {
                logger?.WriteError($"GOGGameDiscoveryEngine.processGameInfoFile({infoPath}) Error", message: ex.ToString());
            }

            return false;
        }


        /// <summary>
        /// Search the GOG cache to find a local file that may contain the GOG Game fan art
        /// </summary>
        /// <param name="providerGameID"></param>
        /// <returns></returns>
        private string findLocalFanArtPath(string providerGameID)
        {
            string fanArtPath = null;
            string localFileCachePath = @"C:\ProgramData\GOG.com\Galaxy\webcache";

            if (Directory.Exists(localFileCachePath))
            {
                fanArtPath = Directory
                                .EnumerateFiles(localFileCachePath, "*_vertical_cover.webp", SearchOption.AllDirectories)
                                .FirstOrDefault(file => Regex.IsMatch(file, $@"\\gog\\{providerGameID}\\"));
            }

            // This is null when the cache folder is missing or no cover matches.
            return fanArtPath;
        }
    }
}
