/*
 * Finds installed Origin games by scanning the LocalContent folder under the common application
 * data directory, where each top-level subfolder holding a .mfst manifest counts as one game. The
 * manifest supplies the install path, provider game ID and a downloading flag. The folder name, or
 * failing that the display name from the game's installer log, is looked up through
 * AppInfoRegistryHelper to fill in the title and executable paths. GetGames returns the list and
 * passes it to the optional scrapper, and GetGameStatus checks whether the game's exe still
 * exists. Both methods return false on any exception instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;
using System.Text.RegularExpressions;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using SOLRATRA.NetTools.Helpers;
using GameLibrary.Common.Helpers;
using GameLibrary.ProviderPlugIn;

namespace GameLibrary.OriginProviderPlugIn.Classes {
    public class OriginGameDiscoveryEngine : IGameDiscoveryEngine {
        public IProviderData ProviderData { get; set; }
        public IGameDataScrapper GameDataScrapper { get; set; }

        /// <summary>
        /// If scanning throws, games keeps the initial empty list. If only the scrapper throws,
        /// games already holds the scanned list even though the method returns false.
        /// </summary>
        public bool GetGames(out IList<IGameData> games) {
            games = new List<IGameData>();

            try {
                games = getOriginGames();

                GameDataScrapper?.UpdateGameLaunchData(games);
            }
            catch (Exception) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Status stays UNKNOWN whenever false is returned. Otherwise it is INSTALLED when the exe
        /// exists and REMOVED when it is missing or the path is empty.
        /// </summary>
        public bool GetGameStatus(IGameData game, out AppStatus status) {
            status = AppStatus.UNKNOWN;

            try {
                string originGamesPath = getOriginGamesPath();
                if (string.IsNullOrEmpty(originGamesPath))
                    return false;

                status = AppStatus.INSTALLED;
                if (!isGameInstalled(game.GetExePath()))
                    status = AppStatus.REMOVED;
            }
            catch (Exception) {
                return false;
            }

            return true;
        }

        private bool isGameInstalled(string exePath) {
            return !string.IsNullOrEmpty(exePath) && File.Exists(exePath);
        }

        private bool isGameDownloading(string providerGameID, string gameTitle, string originGamesPath) {
            return false;
        }

        private List<IGameData> getOriginGames() {
            var games = new List<IGameData>();

            string originGamesPath = getOriginGamesPath();
            // A missing Origin folder yields an empty list and counts as success, not as a
            // failure.
            if (!Directory.Exists(originGamesPath))
                return games;

            // Declared outside the loop; each registry lookup sets them, and they are only read
            // when a lookup succeeds.
            string appExePath = null, appInstallLocation = null;

            foreach (string gameFolder in Directory.GetDirectories(originGamesPath, "*", SearchOption.TopDirectoryOnly)) {
                string[] mfsts = Directory.GetFiles(gameFolder, "*.mfst", SearchOption.TopDirectoryOnly);
                if (mfsts.Length == 0)
                    continue;

                // Only the first manifest returned by GetFiles is read, even when a folder holds
                // several.
                string mfst = mfsts[0];
                if (!isValidMFSTFile(mfst, out string providerGameID, out string installPath, out bool isDownloading))
                    continue;

                // ProviderID falls back to Guid.Empty and ProviderName to null when ProviderData
                // is not set.
                var game = new GameData {
                    ProviderID = ProviderData?.GUID ?? Guid.Empty,
                    ProviderName = ProviderData?.Name,
                    ProviderGameID = providerGameID,
                    Status = AppStatus.INSTALLED
                };
                if (isDownloading)
                    game.Status = AppStatus.DOWNLOADING;

                string gameName = (game.Title = Path.GetFileName(gameFolder));

                // The lookups short-circuit: the folder name is tried first, and only if it fails
                // is the install log read and the lookup retried with the display name. If both
                // fail, the title stays the folder name.
                if (AppInfoRegistryHelper.GetAppInfo(gameName, out appExePath, out appInstallLocation) || (isDisplayGameNameFound(installPath, out gameName) && AppInfoRegistryHelper.GetAppInfo(gameName, out appExePath, out appInstallLocation))) {
                    game.Title = gameName;
                    game.LaunchPath = appExePath;
                    game.ExePath = appExePath;
                }

                // Games are added even without a registry match, in which case LaunchPath and
                // ExePath stay unset.
                games.Add(game);
            }

            return games;
        }

        private string getOriginGamesPath() {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Origin\\LocalContent");
        }

        /// <summary>
        /// Parses query-string style pairs such as "&amp;dipinstallpath=C%3A%5CGames%5C&amp;",
        /// which URL-decodes to "C:\Games\". The lazy capture stops at the next '&amp;', so a value
        /// with no trailing '&amp;' is not matched. Returns false when the install path or ID is
        /// missing.
        /// </summary>
        private bool isValidMFSTFile(string mfstPath, out string providerGameID, out string installPath, out bool isDownloading) {
            providerGameID = null;
            installPath = null;
            isDownloading = false;

            string content = File.ReadAllText(mfstPath);

            Match match = Regex.Match(content, "&dipinstallpath=(.+?)&");
            if (match.Success && match.Groups.Count > 0 && match.Groups[1].Success)
                installPath = HttpUtility.UrlDecode(match.Groups[1].Value);
                    
            if (string.IsNullOrEmpty(installPath))
                return false;
        
            // The ID key is matched case-insensitively, while the install path key must match its
            // exact case.
            match = Regex.Match(content, "&id=(.+?)&", RegexOptions.IgnoreCase | RegexOptions.Multiline);
            if (match.Success && match.Groups.Count > 0 && match.Groups[1].Success)
                providerGameID = HttpUtility.UrlDecode(match.Groups[1].Value);

            if (string.IsNullOrEmpty(providerGameID))
                return false;

            // Any occurrence of "downloading=1" anywhere in the content, in any case, sets the
            // flag.
            isDownloading = !(content.IndexOf("downloading=1", StringComparison.InvariantCultureIgnoreCase) == -1);

            return true;
        }

        /// <summary>
        /// Reads &lt;installPath&gt;\__Installer\InstallLog.txt and captures the text after
        /// "Display Game Name:" up to a CRLF. A log with LF-only endings, or a last line with no
        /// line break, does not match. Special characters are stripped before the name is used as a
        /// registry key.
        /// </summary>
        private bool isDisplayGameNameFound(string installPath, out string displayGameName) {
            displayGameName = string.Empty;

            string installLogPath;
            if (PathHelper.CombinePathAndCheckFileExists(new[] { installPath, "__Installer", "InstallLog.txt" }, out installLogPath)) {
                Match match = Regex.Match(File.ReadAllText(installLogPath), @"Display Game Name:\s+?(.+?)\r\n", RegexOptions.IgnoreCase | RegexOptions.Multiline);
                if (match.Success && match.Groups.Count > 0 && match.Groups[1].Success) {
                    displayGameName = StringHelper.RemoveSpecialCharacters(match.Groups[1].Value);
                    return true;
                }
            }

            return false;
        }

        private string removeInvalidFileNameChars(string str) {
            // Escapes every invalid file name character into one regex character class so a single
            // Replace call removes them all.
            string invalidChars = string.Format("[{0}]", Regex.Escape(new string(Path.GetInvalidFileNameChars())));
            return Regex.Replace(str, invalidChars, "");
        }
    }
}
