/*
 * Finds games listed by the WMI Game class in ROOT\CIMV2\Applications\Games, works out each game's
 * executable, and reports install status by checking that the file exists. GetGames drives the
 * flow: getWindowsGames turns each WMI object into a WMIGameDataClass through getGameInfo. For
 * entries without an exe, updateApplicationExePath tries two Play.lnk shortcuts and then a GameUX
 * registry key. Only games whose path ends in .exe are kept. ProviderData, when set, stamps each
 * result with the provider's id and name. Most failures are swallowed, yielding fewer or no games
 * rather than exceptions.
 */
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Helpers.Classes;
using GameLibrary.ProviderPlugIn;
using Microsoft.Win32;
using SOLRATRA.NetTools.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

/*
 References used to help pull game data

 https://blogs.technet.microsoft.com/heyscriptingguy/2014/10/24/use-powershell-to-list-configure-and-set-wmi-security/

 http://www.wmistar.com/referencewmiclasses/root-cimv2-applications-games-game.html

 https://archive.codeplex.com/?p=wmistar

 http://wiki.secondlife.com/wiki/Path_to_Desktop_Folder
     https://www.gamedev.net/forums/topic/500294-location-of-system-temporary-directory-on-windows-vista/
     https://docs.microsoft.com/en-us/dotnet/api/system.environment.specialfolder?redirectedfrom=MSDN&view=netcore-3.1
     \Microsoft\Windows\GameUX\ShortcutCache.bin
     \Microsoft\Windows\GameExplorer\{b9a88b7b-1b1f-4fda-9d2f-24b3a16a6197}\PlayTasks\0\Play.lnk
*/

namespace GameLibrary.WindowsProviderPlugIn.Classes
{
    public class WindowsGameDiscoveryEngine : IGameDiscoveryEngine
    {
        public IProviderData ProviderData { get; set; }
        public IGameDataScrapper GameDataScrapper { get; set; }
        /// <summary>
        /// Returns false only when getWindowsGames throws, leaving games as the empty list created
        /// first; since most errors are caught deeper down, true with an empty list can also mean
        /// discovery failed inside.
        /// </summary>
        public bool GetGames(out IList<IGameData> games)
        {
            games = new List<IGameData>();

            try
            {
                games = getWindowsGames();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Installed or NotInstalled follows from whether a file exists at game.LaunchPath;
        /// File.Exists returns false instead of throwing for a null or invalid path, so those read
        /// as NotInstalled, and Unknown with false comes only from an exception such as a null
        /// game.
        /// </summary>
        public bool GetGameStatus(IGameData game, out AppStatus status)
        {
            status = AppStatus.Unknown;

            try
            {
                status = AppStatus.Installed;

                if (!isGameInstalled(game.LaunchPath))
                {
                    status = AppStatus.NotInstalled;
                }
            }
            catch (Exception)
            {
                status = AppStatus.Unknown;
                return false;
            }

            return true;
        }

        private bool isGameInstalled(string launchPath)
        {
            return File.Exists(launchPath);
        }

        private List<IGameData> getWindowsGames()
        {
            // Stays this empty list if the second try block throws, so an error there discards
            // every game read from WMI.
            List<IGameData> gameList = new List<IGameData>();

            // Get Windows installed games from WMI
            List<WMIGameDataClass> wmiGameList = new List<WMIGameDataClass>();
            // A ManagementException is swallowed and games already added stay in wmiGameList;
            // other exception types leave this method and make GetGames return false.
            try
            {
                ConnectionOptions connectionOptions = new ConnectionOptions();
                ManagementScope managementScope = new ManagementScope(@"ROOT\CIMV2\Applications\Games", connectionOptions);

                // SELECT * FROM Game
                ObjectQuery objectQuery = new ObjectQuery("SELECT * FROM Game");
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher(managementScope, objectQuery);

                // get all elements from game class instances
                foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                {
                    // Convert ManagementObject to generic WMI game data class
                    wmiGameList.Add(getGameInfo(managementObject));
                }
            }
            catch (ManagementException)
            {
                // eat exception
            }

            // Update windows core game data and add games to list if a valid exe was found
            try
            {
                // Get applicationExePath, we didn't get it from WMI
                foreach (WMIGameDataClass game in wmiGameList)
                {
                    // updateApplicationExePath updates game.ApplicationExePath with
                    // the game.ApplicationExePath we get from the games shortcut file
                    if (string.IsNullOrEmpty(game.ApplicationExePath))
                    {
                        // Updates the WMIGameDataClass in place; entries whose GDFBinaryPath
                        // already ended in .exe skip the lookup.
                        updateApplicationExePath(game);
                    }
                }

                // now add the games to core GamesAppData list
                gameList = wmiGameList
                    .Where(x => (string.IsNullOrEmpty(x.ApplicationExePath) == false) &&
                    Regex.IsMatch(x.ApplicationExePath, @"\.exe$", RegexOptions.IgnoreCase) &&
                    !Regex.IsMatch(x.ApplicationExePath, @"GFWLive\.exe$", RegexOptions.IgnoreCase)) // Old games shortcuts to launch games thru GFWLive.exe
                    .Select(x => new GameData
                    {
                        Title = x.Name,
                        ProviderID = ProviderData?.GUID ?? Guid.Empty,
                        ProviderName = ProviderData?.Name,
                        InstallPath = x.InstallationPath,
                        LaunchPath = x.ApplicationExePath,
                        Status = AppStatus.Installed
                    }).ToList<IGameData>();
            }
            catch (Exception)
            {
                // eat exception
            }

            // The list holds only entries whose path ends in .exe, ignoring case, and not in
            // GFWLive.exe; for example ...\x.EXE passes while ...\GFWLive.exe or a .bat target
            // fails. Each entry is marked Installed without checking that the file exists.
            return gameList;
        }

        /// <summary>
        /// {0} is a special-folder root and {1} the game Id; the tripled braces emit literal braces
        /// around the Guid's hyphenated text, giving for example
        /// ...\GameExplorer\{&lt;guid&gt;}\PlayTasks\0\Play.lnk.
        /// </summary>
        public string GameUXPlayShortcutFile = @"{0}\Microsoft\Windows\GameExplorer\{{{1}}}\PlayTasks\0\Play.lnk";
        /// <summary>
        /// Same brace escaping with {0} as the game Id; the result is a subkey path opened under
        /// HKEY_LOCAL_MACHINE.
        /// </summary>
        public string GameUXRegistryPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\GameUX\Games\{{{0}}}";
        /// <summary>
        /// Each WMI property that is null becomes an empty string. GDFBinaryPath is used as the
        /// executable only when it ends in .exe; otherwise ApplicationExePath is empty and
        /// getWindowsGames falls back to a shortcut or registry lookup.
        /// </summary>
        private WMIGameDataClass getGameInfo(ManagementObject managementObject)
        {
            string id = string.Empty;
            if (managementObject["InstanceID"] != null)
            {
                id = managementObject["InstanceID"].ToString();
            }

            string name = string.Empty;
            if (managementObject["Name"] != null)
            {
                name = managementObject["Name"].ToString();
            }

            string installPath = string.Empty;
            if (managementObject["GameInstallPath"] != null)
            {
                installPath = managementObject["GameInstallPath"].ToString();
            }

            string gdfBinaryPath = string.Empty;
            if (managementObject["GDFBinaryPath"] != null)
            {
                gdfBinaryPath = managementObject["GDFBinaryPath"].ToString();
            }

            string applicationExePath = string.Empty;
            if (Regex.IsMatch(gdfBinaryPath, @"\.exe$", RegexOptions.IgnoreCase))
            {
                applicationExePath = gdfBinaryPath;
            }

            // An empty or malformed InstanceID gives Guid.Empty rather than ending the discovery of
            // every game.
            Guid.TryParse(id, out Guid gameId);
            return new WMIGameDataClass
            {
                Id = gameId,
                Name = name,
                InstallationPath = installPath,
                ApplicationExePath = applicationExePath
            };
        }

        /// <summary>
        /// Sources are tried in order: the per-user LocalApplicationData shortcut, then the
        /// all-users CommonApplicationData shortcut, then the registry; each later source is used
        /// only if the earlier ones gave null or empty.
        /// </summary>
        private void updateApplicationExePath(WMIGameDataClass game)
        {
            string exePath = getApplicationExePathFromShortcut(string.Format(GameUXPlayShortcutFile, Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), game.Id));
            if (String.IsNullOrEmpty(exePath) == true)
            {
                exePath = getApplicationExePathFromShortcut(string.Format(GameUXPlayShortcutFile, Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), game.Id));
            }

            if (String.IsNullOrEmpty(exePath) == true)
            {
                exePath = getApplicationExePathFromRegistry(string.Format(GameUXRegistryPath, game.Id));
            }

            string absolutePath;
            // The found path is combined with InstallationPath through PathHelper.CombinePath, and
            // the game gets it only when that call reports success; otherwise ApplicationExePath
            // stays empty and the .exe filter in getWindowsGames drops the game.
            if (string.IsNullOrEmpty(exePath) == false &&
                PathHelper.CombinePath(new string[] { game.InstallationPath, exePath }, out absolutePath))
            {
                game.ApplicationExePath = absolutePath;
            }
        }

        /// <summary>
        /// Returns empty when the shortcut file is missing, the helper returns null, or anything
        /// throws; otherwise TargetPath is passed through as is, and callers test it with
        /// IsNullOrEmpty.
        /// </summary>
        private string getApplicationExePathFromShortcut(string shortcutPath)
        {
            string applicationExePath = string.Empty;

            try
            {
                if (File.Exists(shortcutPath))
                {
                    WScriptShortcutData shortcut = WScriptShortcutHelper.GetShortcutInfo(shortcutPath);

                    if (shortcut != null)
                    {
                        applicationExePath = shortcut.TargetPath;
                    }
                }
            }
            catch (Exception)
            {
                // eat exception
            }

            return applicationExePath;
        }

        /// <summary>
        /// Opens the key read-only; any failure, including an absent key (OpenSubKey then returns
        /// null and the GetValue call throws into the catch), results in an empty string.
        /// </summary>
        private string getApplicationExePathFromRegistry(string registryPath)
        {
            string applicationExePath = string.Empty;

            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(registryPath, false))
                {
                    object applicationExePathValue = key.GetValue("AppExePath");
                    if (applicationExePathValue != null)
                    {
                        applicationExePath = applicationExePathValue.ToString();
                        // Collapses doubled separators, so bin\\game.exe becomes bin\game.exe.
                        applicationExePath = applicationExePath.Replace(@"\\", @"\");
                    }
                }
            }
            catch (Exception)
            {
                // eat exception
            }

            return applicationExePath;
        }
    }
}
