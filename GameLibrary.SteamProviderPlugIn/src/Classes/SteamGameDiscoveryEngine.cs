/*
 * Finds installed Steam games and their state from the registry and the library folders on disk.
 * The Steam path comes from the registry; library folders are that path's steamapps plus at most
 * one extra library. Each .acf manifest becomes a game, and a folder under downloading marks it
 * DOWNLOADING. Launch data from the scrapper comes next, then the executable, arguments and type
 * from the parsed binary appinfo cache.
 */
using SOLRATRA.NetTools.Helpers;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.ProviderPlugIn;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using GameLibrary.SteamProviderPlugIn.Classes;

namespace GameLibrary.SteamProviderPlugIn.Classes
{
    public class SteamGameDiscoveryEngine : IGameDiscoveryEngine
    {
        public IProviderData ProviderData {get;set;}

        public IGameDataScrapper GameDataScrapper {get;set;}
        /// <summary>
        /// Returns false on any exception; by then `games` may already hold a partly filled list.
        /// </summary>
        public bool GetGames(out IList<IGameData> games)
        {
            games = new List<IGameData>();
            try
            {
                games = getSteamGames();
                GameDataScrapper?.UpdateGameLaunchData(games);
                // The parse runs on another thread, but `updateGamesFromAppInfoVDF` waits on it at
                // once.
                Task vdfParseTask = _appInfoVDFParser.parse(getSteamInstallationPath() + "\\appcache\\appinfo.vdf");
                updateGamesFromAppInfoVDF(vdfParseTask, games);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns false with UNKNOWN when no library folder exists. Otherwise a manifest in any
        /// library means INSTALLED, upgraded to DOWNLOADING when a matching download folder also
        /// exists.
        /// </summary>
        public bool GetGameStatus(IGameData game,out AppStatus status)
        {
            status = AppStatus.UNKNOWN;
            try
            {
                List<string> steamLibraryFolders = getSteamLibraryFolders();
                if (steamLibraryFolders.Count <= 0)
                {
                    return false;
                }
                status = AppStatus.INSTALLED;
                if (!isGameInstalled(game.ProviderGameID, steamLibraryFolders))
                {
                    status = AppStatus.NOT_DOWNLOADED;
                }
                else if (isGameDownloading(game.ProviderGameID, steamLibraryFolders))
                {
                    status = AppStatus.DOWNLOADING;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }
        private bool isGameInstalled(string providerGameID, List<string> steamLibraryFolders)
        {
            foreach (string slf in steamLibraryFolders)
            {
                // The app counts as present when "appmanifest_<id>.acf" exists in any library
                // folder.
                if (PathHelper.CombinePathAndCheckFileExists(slf, "appmanifest_" + providerGameID + ".acf"))
                {
                    return true;
                }
            }
            return false;
        }
        private bool isGameDownloading(string providerGameID, List<string> steamLibraryFolders)
        {
            foreach (string slf in steamLibraryFolders)
            {
                // A folder named after the id under downloading in any library means the app is
                // still being fetched.
                if (PathHelper.CombinePathAndCheckDirectoryExists(slf, "downloading\\" + providerGameID))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Every .acf file in every library becomes one game, so the result order follows library
        /// order, then file order.
        /// </summary>
        private List<IGameData> getSteamGames()
        {
            List<IGameData> steamGames = new List<IGameData>();
            List<string> steamLibraryFolders = getSteamLibraryFolders();
            foreach (var libraryFolder in steamLibraryFolders)
            {
                foreach (String fileName in Directory.GetFiles(libraryFolder, "*.acf"))
                {
                    GameData steamGame = parseSteamACF(fileName);
                    steamGame.Status = AppStatus.INSTALLED;
                    if (isGameDownloading(steamGame.ProviderGameID, steamLibraryFolders))
                    {
                        steamGame.Status = AppStatus.DOWNLOADING;
                    }
                    steamGames.Add(steamGame);
                }
            }
            return steamGames;
        }
        /// <summary>
        /// Scans line by line and keeps the first line containing each of "appid", "name" and
        /// "installdir"; these are substring tests, so any line containing the word matches.
        /// Reading stops once all three are found.
        /// </summary>
        private GameData parseSteamACF(string pathAcf)
        {
            GameData steamGame = new GameData();
            string line;
            bool gotAppid = false, gotGame = false, gotInst = false;
            using (System.IO.StreamReader file = new System.IO.StreamReader(pathAcf))
            {
                while ((line = file.ReadLine()) != null)
                {
                    if (line.Contains("appid") && !gotAppid)
                    {
                        gotAppid = true;
                        steamGame.ProviderGameID = getvalue(line);
                    }
                    if (line.Contains("name") && !gotGame)
                    {
                        gotGame = true;
                        steamGame.Title = getvalue(line);
                    }
                    if (line.Contains("installdir") && !gotInst)
                    {
                        gotInst = true;
                        // The install folder is taken as common\<installdir> next to the manifest.
                        steamGame.InstallPath = Path.GetDirectoryName(pathAcf) + "\\common\\" + getvalue(line);
                    }
                    if (gotGame && gotAppid && gotInst)
                    {
                        break;
                    }
                }
                file.Close();
            }
            // Without provider data the ProviderID is Guid.Empty and the name is null.
            steamGame.ProviderID = ProviderData?.GUID ?? Guid.Empty;
            steamGame.ProviderName = ProviderData?.Name;
            return steamGame;
        }
        /// <summary>
        /// Returns the text between the last two quotes, e.g. `"name"  "Portal"` cuts at the final
        /// quote to `"name"  "Portal`, then takes what follows the next-last quote: Portal.
        /// </summary>
        private string getvalue(string line)
        {
            int pos = line.LastIndexOf('"');
            string temp = line.Substring(0, pos);
            pos = temp.LastIndexOf('"');
            return temp.Substring(pos + 1);
        }
        /// <summary>
        /// Tries the 64-bit registry view first, then the 32-bit view; if neither has SteamPath the
        /// result is null or empty, and registry errors are ignored.
        /// </summary>
        private string getSteamInstallationPath()
        {
            string steamPath = string.Empty;

            try
            {
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
                {
                    using (RegistryKey rk = localKey.OpenSubKey(STEAM_REGISTRY_KEY, false))
                    {
                        steamPath = rk?.GetValue("SteamPath")?.ToString();
                    }
                }

                if (!string.IsNullOrEmpty(steamPath))
                {
                    return steamPath;
                }

                //we need to check 32 bit too
                using (RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using (RegistryKey rk = localKey.OpenSubKey(STEAM_REGISTRY_KEY, false))
                    {
                        steamPath = rk?.GetValue("SteamPath")?.ToString();
                    }
                }
            }
            catch (Exception)
            {
            }
            return steamPath;
        }

        /// <summary>
        /// Returns only the library stored under key "1" in libraryfolders.vdf, or null. For
        /// example, `"1"  "D:\\Games"` becomes D:\Games\steamapps after the doubled backslashes are
        /// collapsed.
        /// </summary>
        private string getOptionalSteamLibraryInstallationPath(string steamAppsPath)
        {
            string libraryFolders = Path.Combine(steamAppsPath, "libraryfolders.vdf");
            if (!File.Exists(libraryFolders))
            {
                return null;
            }

            string extraPath = null;
            Match regexMatch = Regex.Match(File.ReadAllText(libraryFolders), "\"1\"\\s+\"(.+)\"", RegexOptions.Multiline | RegexOptions.IgnoreCase);
            if (regexMatch.Success && regexMatch.Groups.Count > 0 && regexMatch.Groups[1].Success)
            {
                extraPath = regexMatch.Groups[1].Value.Replace("\\\\", "\\");
            }

            if (!string.IsNullOrEmpty(extraPath))
            {
                extraPath = Path.Combine(extraPath, "steamapps");
            }

            return extraPath;
        }
        private List<string> getSteamLibraryFolders()
        {
            var installPaths = new List<string>();
            // Returns an empty list when steamapps is missing, which `GetGameStatus` treats as a
            // failure.
            string steamAppsPath = Path.Combine(getSteamInstallationPath(), "steamapps");
            if (!Directory.Exists(steamAppsPath))
            {
                return installPaths;
            }
            installPaths.Add(steamAppsPath);
            string extraPath = getOptionalSteamLibraryInstallationPath(steamAppsPath);
            if (!string.IsNullOrEmpty(extraPath) && Directory.Exists(extraPath))
            {
                installPaths.Add(extraPath);
            }
            return installPaths;
        }
        /// <summary>
        /// Blocks until parsing ends, then fills each game. AppType defaults to "unknown" and
        /// otherwise comes lowercased from common.type. The first launch entry whose executable
        /// contains ".exe" sets ExePath under InstallPath, with any arguments copied after "-steam"
        /// is removed. A value whose type does not match its cast throws, and `GetGames` turns that
        /// into false.
        /// </summary>
        private void updateGamesFromAppInfoVDF(Task vdfParseTask, IList<IGameData> games)
        {
            vdfParseTask.Wait();
            const string exeKey = "executable";
            foreach (IGameData game in games)
            {
                game.AppType = "unknown";
                // AppInfos keys are decimal appid strings, so they match ProviderGameID taken from
                // the manifest.
                if (!_appInfoVDFParser.AppInfos.ContainsKey(game.ProviderGameID))
                {
                    continue;
                }
                var appInfo = (Dictionary<string, object>)_appInfoVDFParser.AppInfos[game.ProviderGameID];
                if(!appInfo.ContainsKey("entries"))
                {
                    continue;
                }
                var entries = (Dictionary<string, object>)appInfo["entries"];
                if(entries.ContainsKey("common"))
                {
                    var common = (Dictionary<string, object>)entries["common"];
                    if (common.ContainsKey("type"))
                    {
                        game.AppType = ((string)common["type"]).ToLower();
                    }
                }
                if(entries.ContainsKey("config"))
                {
                    var config = (Dictionary<string, object>)entries["config"];
                    if(config.ContainsKey("launch"))
                    {
                        var launch = (Dictionary<string, object>)config["launch"];
                        foreach(var kv in launch)
                        {
                            var appEntry = (Dictionary<string, object>)launch[kv.Key];
                            if (appEntry.ContainsKey(exeKey) && ((string)appEntry[exeKey]).ToLower().Contains(".exe"))
                            {
                                string exePath = appEntry[exeKey].ToString();
                                // Forward slashes become backslashes so `Path.Combine` yields a
                                // Windows path.
                                exePath = exePath.Replace("/", "\\");
                                game.ExePath = Path.Combine(game.InstallPath, exePath);
                                if (!appEntry.ContainsKey("arguments"))
                                {
                                    break;
                                }
                                game.LaunchArgs = (string)appEntry["arguments"];
                                game.LaunchArgs = game.LaunchArgs.Replace("-steam", "");
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One parser instance is reused; each `parse` call clears its earlier results.
        /// </summary>
        private SteamBinaryVDFParser _appInfoVDFParser = new SteamBinaryVDFParser();

        /// <summary>
        /// Opened under HKEY_CURRENT_USER in `getSteamInstallationPath`.
        /// </summary>
        private const string STEAM_REGISTRY_KEY = @"SOFTWARE\Valve\Steam";
    }
}
