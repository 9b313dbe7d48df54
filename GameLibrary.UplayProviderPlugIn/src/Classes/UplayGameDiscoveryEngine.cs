using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.ProviderPlugIn;
using GameLibrary.ProviderPlugIn.Classes;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using SOLRATRA.NetTools.Helpers;

namespace GameLibrary.UplayProviderPlugIn.Classes
{
    public class UplayGameDiscoveryEngine : IGameDiscoveryEngine
    {
        private const string UPLAY_REGISTRY_KEY = @"SOFTWARE\Ubisoft\Launcher";

        public IProviderData ProviderData { get; set; }
        public IGameDataScrapper GameDataScrapper { get; set; }

        /// <summary>
        /// Any exception while reading or parsing discards partial results: games is reset to the
        /// empty list only if parsing threw before assignment, and false is returned.
        /// </summary>
        public bool GetGames(out IList<IGameData> games)
        {
            games = new List<IGameData>();

            try
            {
                games = getUplayGames();

                GameDataScrapper?.UpdateGameLaunchData(games);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns false with status UNKNOWN only if reading game.LaunchPath throws, for example
        /// when game is null; a missing file gives UNINSTALLED.
        /// </summary>
        public bool GetGameStatus(IGameData game, out AppStatus status)
        {
            status = AppStatus.UNKNOWN;

            try
            {
                status = AppStatus.INSTALLED;

                if (!isGameInstalled(game.LaunchPath))
                {
                    status = AppStatus.UNINSTALLED;
                }
            }
            catch (Exception)
            {
                status = AppStatus.UNKNOWN;
                return false;
            }

            return true;
        }

        private bool isGameInstalled(string launchPath)
        {
            return File.Exists(launchPath);
        }

        /// <summary>
        /// Always reports not downloading.
        /// </summary>
        private bool isGameDownloading(string providerGameID, string steamPath)
        {
            return false;
        }

        private List<IGameData> getUplayGames()
        {
            var installPath = getInstallationPath();
            // installPath is concatenated without a separator, so this relies on the registry
            // InstallDir value ending in a backslash; an empty path yields a relative path and the
            // reader throws, which GetGames turns into false.
            var confPath = installPath + "cache\\configuration\\configurations"; // The file uPlay uses in order to get game data
            var imgPath = installPath + "cache\\assets\\";   // The path to where the images for each game are stored

            return parseUplayConfFile(imgPath, confPath);
        }

        private List<IGameData> parseUplayConfFile(string imgPath, string confPath)
        {
            var myGames = new List<IGameData>();  // The list of games

            string line = null;

            var ROOT_TOKEN = "root:";   // Start of a game details
            var INSTALLER_TOKEN = "installer:";  // End of a game details
            var OFFLINE_TOKEN = "offline:"; // Also, End of a game details
            var LOCALIZATIONS_TOKEN = "localizations:"; // Indicates that we are near the end of the file
            var THUMB_IMAGE_TOKEN = "thumb_image: "; // The token preceding a game's image's path on the cmputer
            var NAME_TOKEN = " name: "; // The token preceding a game's name on the cmputer
            var GAME_IDENTIFIER_TOKEN = "game_identifier: "; // The token preceding a game's unique id on the cmputer
            var RELATIVE_TOKEN = "relative: "; // The token indicating that game's path is relevant to path that precedes it
            var APPEND_TOKEN = "append: "; // The token indicating that the game path is relevant to the path that follows it
            var REGISTER_TOKEN = "register: "; // The token indicating that the game path follows the path specified in the registry

            var wasGameAdded = false;   // Indicates weather a game was added
            var resetGame = false;  // Indicates if a new game is found
            string value, registerPath = null, relativePath, appendPath;
            var gameCounter = 0;
            IGameData currGame = null;

            using (StreamReader sr = new StreamReader(confPath))
            {
                string imgName, registryValue, registryContainer, registryItem, fullPath;

                /*  The following lines will parse the .conf file, since it is in YAML format we will use tabs as our markup
                 *  Since this file we are parsing is a configuration file, it contains the link for launching the game.
                 *  However, we need the game's description, title, image, id, etc.
                 */

                while (resetGame || (line = sr.ReadLine()) != null)
                {
                    /*  STAGE ONE:
                     *  Search for a unique ID, then fill it in the Game structure.
                     */
                    if (line.Contains(GAME_IDENTIFIER_TOKEN))
                    {
                        // Outside a game block the identifier becomes the title of the previous
                        // game; a later " name: " line inside a block overwrites it.
                        value = line.Substring(line.IndexOf(GAME_IDENTIFIER_TOKEN) + GAME_IDENTIFIER_TOKEN.Length);

                        if (currGame != null)
                        {
                            currGame.Title = value;
                        }
                    }



                   /* STAGE THREE:
                    * Determine path by parsing and reading entry from registry.
                    */
                    if (line.Contains(ROOT_TOKEN) | resetGame)
                    {
                        resetGame = false;

                        wasGameAdded = true;

                        // Start of a new game
                        // Reset filling data for next game
                        registerPath = null;
                        relativePath = null;
                        appendPath = null;

                        // STAGE TWO:
                        // Search for a game's title, path to its image, and another unique id.
                        // Then search for a game's path, which is constructed by the data before and
                        // after the use of the uPlay client itself.
                        currGame = new GameData();
                        currGame.ProviderID = ProviderData?.GUID ?? Guid.Empty;
                        currGame.ProviderName = ProviderData?.Name;

                        while ((line = sr.ReadLine()) != null)
                        {
                            #region Names, images, id

                            if (line.Contains(THUMB_IMAGE_TOKEN))
                            {
                                imgName = line.Substring(line.IndexOf(THUMB_IMAGE_TOKEN) + THUMB_IMAGE_TOKEN.Length);
                                if (PathHelper.CombinePathAndCheckFileExists(new string[] { imgPath, imgName }, out string fullTempPath))
                                {
                                    currGame.ProviderFanArtPath = fullTempPath;
                                }
                            }

                            if (line.Contains(NAME_TOKEN))
                            {
                                value = line.Substring(line.IndexOf(NAME_TOKEN) + NAME_TOKEN.Length);
                                value = value.Replace("\"", "");
                                currGame.Title = value;
                            }

                            if (line.Contains(RELATIVE_TOKEN))
                            {
                                value = line.Substring(line.IndexOf(RELATIVE_TOKEN) + RELATIVE_TOKEN.Length);

                                relativePath = value;
                            }

                            // Only the first usable "register: " line sets the launch path, and
                            // only after a "relative: " line has been seen in the same block.
                            if(string.IsNullOrEmpty(currGame.LaunchPath) && line.Contains(REGISTER_TOKEN) && !string.IsNullOrEmpty(relativePath) )
                            {
                                value = line.Substring(line.IndexOf(REGISTER_TOKEN) + REGISTER_TOKEN.Length);

                                value = value.Replace("\"", "");
                                value = value.Replace("\\\\", "\\");

                                //format the value a bit
                                value = value.Substring(value.IndexOf("\\") + 1, value.Length - value.IndexOf("\\") - 1);

                                registryItem = value.Substring(value.LastIndexOf("\\") + 1, value.Length - value.LastIndexOf("\\") - 1);
                                registryContainer = value.Substring(0, value.LastIndexOf("\\"));

                                registryValue = readRegistryValue(registryContainer, registryItem);

                                // Kept even when null so that a later "append: " line is ignored
                                // for this game.
                                registerPath = registryValue;

                                if (!string.IsNullOrEmpty(registryValue) && PathHelper.CombinePath(new string[] { registryValue, relativePath }, out fullPath))
                                {
                                    currGame.LaunchPath = fullPath.Replace('/', '\\');
                                }
                            }

                            // An "append: " path overrides the register-based path, combining
                            // register, append and relative in that order.
                            if(line.Contains(APPEND_TOKEN) && !string.IsNullOrEmpty(relativePath) && !string.IsNullOrEmpty(registerPath))
                            {
                                value = line.Substring(line.IndexOf(APPEND_TOKEN) + APPEND_TOKEN.Length);

                                appendPath = value;

                                if(PathHelper.CombinePath(new string[] { registerPath, appendPath, relativePath }, out fullPath))
                                {
                                    currGame.LaunchPath = fullPath;
                                }
                            }
                            #endregion

                            /*  STAGE FOUR:
                             *  Is there another game to parse?
                             */
                            if (line.Contains(INSTALLER_TOKEN) || line.Contains(OFFLINE_TOKEN))
                            {
                                // End of current game
                                break;
                            }
                            else if (line.Contains(LOCALIZATIONS_TOKEN))
                            {
                                // end of Data
                                break;
                            }
                            else if (line.Contains(ROOT_TOKEN))
                            {
                                // Start of a new game
                                // Skip the conditional check in the while loop and directly go to STAGE THREE:
                                resetGame = true;
                                // Clearing this flag means the game being read when a new "root:"
                                // appears is never added, so only blocks closed by "installer:",
                                // "offline:" or "localizations:" reach the list.
                                wasGameAdded = false;
                                break;
                            }
                        }    // End of inner while loop

                        // The current game was collected with all its data, add it to the list
                        if (wasGameAdded == true)
                        {
                            gameCounter++;

                            // Every parsed game is reported as installed without checking the
                            // launch path; GetGameStatus is what tests the file.
                            currGame.Status = AppStatus.INSTALLED;
                            myGames.Add(currGame);
                            wasGameAdded = false;
                        }
                    }
                }
                sr.Close();
            }

            return myGames;
        }

        /// <summary>
        /// Tries the 64-bit registry view first, then the 32-bit view; any registry error yields
        /// whatever was read so far, which may be null or empty.
        /// </summary>
        private string getInstallationPath()
        {
            var installationPath = string.Empty;

            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var key = hklm.OpenSubKey(UPLAY_REGISTRY_KEY, false))
                    {
                        installationPath = key?.GetValue("InstallDir")?.ToString();
                    }
                }

                if (!string.IsNullOrEmpty(installationPath))
                    return installationPath;

                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    using (var key = hklm.OpenSubKey(UPLAY_REGISTRY_KEY, false))
                    {
                        installationPath = key?.GetValue("InstallDir")?.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }

            return installationPath;
        }

        /// <summary>
        /// Same 64-then-32-bit lookup as the install path; returns null when the key or value is
        /// absent in both views or on any error.
        /// </summary>
        private string readRegistryValue(string subKey, string itemName)
        {
            string returnVal = null;
            try
            {
                using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                {
                    using (var key = hklm.OpenSubKey(subKey, false))
                    {
                        returnVal = key?.GetValue(itemName)?.ToString();
                    }
                }

                if (returnVal == null)
                {
                    using (RegistryKey hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                    {
                        using (var key = hklm.OpenSubKey(subKey, false))
                        {
                            returnVal = key?.GetValue(itemName)?.ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return returnVal;
        }
    }
}
