/*
 * Maintains two JSON libraries under a repository folder. AppLibrary.json is rebuilt by Discover
 * from the .lnk shortcuts in the all-users and current-user Start Menu folders. GameLibrary.json
 * is queried, extended, enriched with metadata and pruned by the other public methods. Each public
 * method loads its library through loadGameDataRepository, edits the in-memory repository, and
 * writes it back through GameDataRepositoryWriter only when the repository reports a change. Icon
 * and metadata work for several entries runs as parallel tasks on one shared repository instance,
 * joined with Task.WaitAll before saving, and AddAppsToLibrary moves chosen entries from
 * AppLibrary into GameLibrary.
 */
using SOLRATRA.NetTools.Factories;
using SOLRATRA.NetTools.Helpers;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Helpers.Classes;
using SOLRATRA.NetTools;
using GameLibrary.Common.Helpers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace GameLibrary.Domain.Classes
{
    public sealed class AppDiscoveryManager : IAppDiscoveryManager
    {
        //const
        private const string GLOBAL_START_MENU_PATH = "C:\\ProgramData\\Microsoft\\Windows\\Start Menu\\Programs";
        /// <summary>
        /// Relative to the user profile folder; Discover combines it with that folder.
        /// </summary>
        private const string USER_START_MENU_PATH = "AppData\\Roaming\\Microsoft\\Windows\\Start Menu\\Programs";
        /// <summary>
        /// Library of the user's chosen apps; read and written by every public method except
        /// Discover.
        /// </summary>
        private const string GAME_LIBRARY = "GameLibrary.json";
        /// <summary>
        /// Library holding the latest Start Menu discovery; only Discover writes it, and
        /// AddAppsToLibrary reads it as its source.
        /// </summary>
        private const string APP_LIBRARY = "AppLibrary.json";
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        //props
        public IGameDataRepositoryReader GameDataRepositoryReader { get; set; }
        public IGameDataRepositoryWriter GameDataRepositoryWriter { get; set; }
        /// <summary>
        /// When null, no metadata is retrieved and updateGameDataMetadata passes
        /// MetadataStatus.Undefined as the download result.
        /// </summary>
        public IGamesDBMetadataScrapper GamesDBMetadataScrapper { get; set; }
        //methods
        public bool Discover(string repositoryPath)
        {
            // Every exception below is logged and turned into false, including exceptions from the
            // icon tasks, which Task.WaitAll wraps in an AggregateException.
            try
            {
                // Only initialization happens here; the scraper is queried later, by
                // updateGameDataMetadata.
                GamesDBMetadataScrapper?.Initialize(repositoryPath);
                // Load AppLibrary
                IGameDataRepository gameDataRepository = new GameDataRepository();
                // The load result is ignored: a missing or unreadable AppLibrary.json yields an
                // empty repository, so the first run builds it from scratch.
                loadGameDataRepository(repositoryPath, APP_LIBRARY, ref gameDataRepository);
                // Create Icons repository
                string fanIconRepositoryPath = createFanIconDirectory(repositoryPath);

                // Process paths
                // For example, a UserProfile of C:\Users\x gives
                // C:\Users\x\AppData\Roaming\Microsoft\Windows\Start Menu\Programs.
                string userPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), USER_START_MENU_PATH);
                // Directory.GetFiles throws if either Start Menu folder is missing or unreadable,
                // which ends in the catch below.
                IList<IGameData> games = discoverApps(new string[] { GLOBAL_START_MENU_PATH, userPath });

                // Update the game data repository with the recent discovery (handle the removed ones)
                updateGameDataRepositoryWithRecentDiscovery(gameDataRepository, games);

                // Update the missing icons
                List<Task> getIconsTasks = new List<Task>();
                // Only entries without an icon are processed, so entries kept from earlier runs
                // with an icon are skipped, and entries whose extraction failed last time are
                // retried.
                foreach (var gameData in gameDataRepository.Games.Where(x => x.IconPath == null))
                {
                    // An existing Icons/<ID>.png is reused without extracting again; for ID abc
                    // the file Icons/abc.png sets IconPath to abc.png, stored relative to the
                    // Icons folder.
                    if (PathHelper.CombinePathAndCheckFileExists(fanIconRepositoryPath, gameData.ID + ".png"))
                    {
                        gameData.IconPath = gameData.ID + ".png";
                    }
                    else
                    {
                        // Each task gets only the ID and looks the entry up again in the shared
                        // repository, which all tasks read and modify at the same time.
                        getIconsTasks.Add(Task.Factory.StartNew(() =>
                            getAppIcon(gameData.ID, gameDataRepository, fanIconRepositoryPath)));
                    }
                }
                // Blocks until every icon task ends, so the save below includes their IconPath
                // changes.
                Task.WaitAll(getIconsTasks.ToArray());

                // Save if necessary
                if (gameDataRepository.IsGameDataRepositoryChanged)
                {
                    string gameDataRepositoryPath = Path.Combine(repositoryPath, APP_LIBRARY);
                    // A null writer yields true, so the error is logged only when a real writer
                    // fails; the failure does not change the returned value.
                    bool saveResult = GameDataRepositoryWriter?.Save(gameDataRepositoryPath, gameDataRepository) ?? true;
                    if (!saveResult)
                    {
                        logger?.WriteLine("AppDiscoveryManager.Discover Error: Unable to save the game data repository");
                    }
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError($"AppDiscoveryManager.Discover({repositoryPath}) Error", null, ex.ToString());
                return false;
            }
            // True means the sequence ran without an exception, even if the save failed.
            return true;
        }

        /// <summary>
        /// Reports whether the GameLibrary entry with this ID still has a file at its LaunchPath.
        /// If it does not, the entry is removed from the library.
        /// </summary>
        public bool IsApplicationPresent(string applicationID, string repositoryPath)
        {
            IGameDataRepository gameDataRepository = new GameDataRepository();
            bool loadResult = loadGameDataRepository(repositoryPath, GAME_LIBRARY, ref gameDataRepository);
            // A missing or unreadable library counts as not present, unlike the other methods,
            // which continue with an empty repository.
            if (!loadResult) { return false; }

            // IDs are compared with ordinal string equality.
            GameData appData = gameDataRepository.Games.FirstOrDefault(x => x.ID == applicationID);
            if (appData == null) { return false; }

            // Check if file exists
            bool isApplicationPresent = File.Exists(appData.LaunchPath);
            // Once the save succeeds, a later call for the same ID returns false at the lookup
            // above.
            if (!isApplicationPresent)
            {
                gameDataRepository.RemoveGameData(appData);
            }

            // Save if necessary
            if (gameDataRepository.IsGameDataRepositoryChanged)
            {
                string gameDataRepositoryPath = Path.Combine(repositoryPath, GAME_LIBRARY);
                bool saveResult = GameDataRepositoryWriter?.Save(gameDataRepositoryPath, gameDataRepository) ?? true;

                if (!saveResult)
                {
                    logger?.WriteLine("AppDiscoveryManager.IsApplicationPresent Error: Unable to save the game data repository");
                }
            }

            // The save outcome does not affect the result.
            return isApplicationPresent;
        }

        /// <summary>
        /// Refreshes metadata and fan art for the GameLibrary entries whose IDs appear in appIDs.
        /// Unknown IDs are ignored, and an ID listed twice still starts only one task, because the
        /// loop runs over entries, not over IDs.
        /// </summary>
        public bool UpdateAppsMetadata(List<string> appIDs, string repositoryPath)
        {
            IGameDataRepository gameDataRepository = new GameDataRepository();
            loadGameDataRepository(repositoryPath, GAME_LIBRARY, ref gameDataRepository);

            // Create Cover repository
            string fanArtRepositoryPath = createFanArtDirectory(repositoryPath);

            List<Task> getMetadataTasks = new List<Task>();
            // Any scans appIDs for every entry, so the cost grows with entries times IDs.
            foreach (var gameData in gameDataRepository.Games.Where(gd => appIDs.Any(s => s == gd.ID)))
            {
                getMetadataTasks.Add(Task.Factory.StartNew(() =>
                    updateGameDataMetadata(gameData.ID, gameDataRepository, fanArtRepositoryPath)));
            }

            // There is no surrounding try: an exception inside any task reaches the caller wrapped
            // in an AggregateException.
            Task.WaitAll(getMetadataTasks.ToArray());

            // Save if necessary
            if (gameDataRepository.IsGameDataRepositoryChanged)
            {
                string gameDataRepositoryPath = Path.Combine(repositoryPath, GAME_LIBRARY);
                bool saveResult = GameDataRepositoryWriter?.Save(gameDataRepositoryPath, gameDataRepository) ?? true;

                if (!saveResult)
                {
                    logger?.WriteLine("AppDiscoveryManager.UpdateAppsMetadata Error: Unable to save the game data repository");
                }
            }

            // Always true once the method completes; save failures are only logged.
            return true;
        }

        /// <summary>
        /// Adds an executable chosen by path to GameLibrary, or reuses the entry that already
        /// launches that path, then fetches its metadata and fan art on the calling thread.
        /// </summary>
        public bool AddAppToLibrary(string appPath, string repositoryPath)
        {
            IGameDataRepository gameDataRepository = new GameDataRepository();
            loadGameDataRepository(repositoryPath, GAME_LIBRARY, ref gameDataRepository);
            string fanArtRepositoryPath = createFanArtDirectory(repositoryPath);

            // Paths are compared ignoring case, so C:\Games\A.exe and c:\games\a.exe find the same
            // entry.
            GameData appData = gameDataRepository.Games.FirstOrDefault(gd => string.Compare(appPath, gd.LaunchPath, StringComparison.InvariantCultureIgnoreCase) == 0);
            if (appData == null)
            {
                // Title is the file name without extension, so D:\Tools\Editor.exe gives Editor;
                // LaunchPath and ExePath both hold the given path.
                appData = new GameData
                {
                    Title = Path.GetFileNameWithoutExtension(appPath),
                    LaunchPath = appPath,
                    ExePath = appPath,
                    ManuallyAdded = true,
                    Status = AppStatus.Found
                };

                gameDataRepository.AddGameData(appData);
            }

            // Runs for both new and existing entries; the retry checks inside decide what is
            // actually fetched.
            updateGameDataMetadata(appData.ID, gameDataRepository, fanArtRepositoryPath);

            // Save if necessary
            if (gameDataRepository.IsGameDataRepositoryChanged)
            {
                string gameDataRepositoryPath = Path.Combine(repositoryPath, GAME_LIBRARY);
                bool saveResult = GameDataRepositoryWriter?.Save(gameDataRepositoryPath, gameDataRepository) ?? true;

                if (!saveResult)
                {
                    logger?.WriteLine("AppDiscoveryManager.AddAppToLibrary Error: Unable to save the game data repository");
                }
            }

            return true;
        }
        /// <summary>
        /// Copies the discovered entries chosen by ID from AppLibrary.json into GameLibrary.json.
        /// It then refreshes metadata for every requested ID now in GameLibrary, including entries
        /// that were already there.
        /// </summary>
        public bool AddAppsToLibrary(List<string> appIDs, string repositoryPath)
        {
            IGameDataRepository sessionDataRepository = new GameDataRepository();
            // AppLibrary is only a source here and is never written back.
            loadGameDataRepository(repositoryPath, APP_LIBRARY, ref sessionDataRepository);
            IGameDataRepository gameDataRepository = new GameDataRepository();
            loadGameDataRepository(repositoryPath, GAME_LIBRARY, ref gameDataRepository);
            string fanArtRepositoryPath = createFanArtDirectory(repositoryPath);

            // Add new games to the GameDataRepository
            foreach (var appData in sessionDataRepository.Games.Where(gd => appIDs.Any(s => s == gd.ID)))
            {
                // An ID already in GameLibrary keeps its existing entry, and the discovered copy
                // is ignored.
                if (gameDataRepository.Games.FirstOrDefault(gd => gd.ID == appData.ID) != null) { continue; }

                // The entry object from AppLibrary is added as it is, stamped with the current
                // time, with ExePath copied from LaunchPath.
                appData.DiscoverDate = DateTime.Now;
                appData.ExePath = appData.LaunchPath;
                gameDataRepository.AddGameData(appData);
            }

            // Update the metadata
            List<Task> getMetadataTasks = new List<Task>();
            foreach (var gameData in gameDataRepository.Games.Where(gd => appIDs.Any(s => s == gd.ID)))
            {
                getMetadataTasks.Add(Task.Factory.StartNew(() =>
                    updateGameDataMetadata(gameData.ID, gameDataRepository, fanArtRepositoryPath)));
            }

            // As in UpdateAppsMetadata, exceptions from the tasks reach the caller here as an
            // AggregateException.
            Task.WaitAll(getMetadataTasks.ToArray());

            // Save if necessary
            if (gameDataRepository.IsGameDataRepositoryChanged)
            {
                string gameDataRepositoryPath = Path.Combine(repositoryPath, GAME_LIBRARY);
                bool saveResult = GameDataRepositoryWriter?.Save(gameDataRepositoryPath, gameDataRepository) ?? true;

                if (!saveResult)
                {
                    logger?.WriteLine("AppDiscoveryManager.AddAppsToLibrary Error: Unable to save the game data repository");
                }
            }

            return true;
        }
        /// <summary>
        /// Removes the entry with this ID from GameLibrary and tries to delete its cover file; an
        /// unknown ID changes nothing and still returns true.
        /// </summary>
        public bool DeleteApp(string appID, string repositoryPath)
        {
            IGameDataRepository gameDataRepository = new GameDataRepository();
            loadGameDataRepository(repositoryPath, GAME_LIBRARY, ref gameDataRepository);

            var appData = gameDataRepository.Games.FirstOrDefault(gd => gd.ID == appID);
            if (appData != null)
            {
                gameDataRepository.RemoveGameData(appData);

                // Try delete fan art
                try
                {
                    // FanArtPath is stored relative to the Covers folder and combined with it
                    // here, and createFanArtDirectory creates that folder if absent. Any error
                    // during the delete is swallowed, so the removal of the entry is still saved.
                    if (!string.IsNullOrEmpty(appData.FanArtPath) &&
                        PathHelper.CombinePath(new string[] { createFanArtDirectory(repositoryPath), appData.FanArtPath }, out string fanArtFile))
                    {
                        File.Delete(fanArtFile);
                    }
                }
                catch { }
            }

            // Save if necessary
            if (gameDataRepository.IsGameDataRepositoryChanged)
            {
                string gameDataRepositoryPath = Path.Combine(repositoryPath, GAME_LIBRARY);
                bool saveResult = GameDataRepositoryWriter?.Save(gameDataRepositoryPath, gameDataRepository) ?? true;

                if (!saveResult)
                {
                    logger?.WriteLine("AppDiscoveryManager.AddAppsToLibrary Error: Unable to save the game data repository");
                }
            }

            return true;
        }

        /// <summary>
        /// Builds app candidates from .lnk files anywhere under the given folders, keeping only
        /// shortcuts whose target is an .exe other than an uninstaller.
        /// </summary>
        private IList<IGameData> discoverApps(string[] paths)
        {
            IList<IGameData> games = new List<IGameData>();

            // Search for all the .lnk files
            List<string> shortcuts = new List<string>();
            foreach (string path in paths)
            {
                // The Distinct that follows keeps each path once, comparing case-sensitively, so
                // paths that differ only in case both stay.
                shortcuts.AddRange(Directory.GetFiles(path, "*.lnk", SearchOption.AllDirectories));
            }

            // Select the distinct ones
            shortcuts = shortcuts.Distinct().ToList();

            // Matches any target file name that contains unins and ends in exe, ignoring case:
            // unins000.exe and MyUninstaller.exe match, game.exe does not.
            Regex excludeRegex = new Regex("^.*unins.*exe$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            // A shortcut is dropped if its own name starts with Uninstall, if it cannot be read,
            // if it points into the Windows Installer folder, or if its target is not an .exe.
            foreach (string shortcut in shortcuts)
            {
                //filter uninstall
                if (Path.GetFileNameWithoutExtension(shortcut).StartsWith("Uninstall", StringComparison.InvariantCultureIgnoreCase))
                { continue; }

                // Read the .lnk file
                WScriptShortcutData shortcutInfo = WScriptShortcutHelper.GetShortcutInfo(shortcut);
                if (shortcutInfo == null) { continue; }

                if (shortcutInfo.TargetPath.StartsWith(@"C:\Windows\Installer\", StringComparison.InvariantCultureIgnoreCase))
                { continue; }

                string shortcutFileName = Path.GetFileName(shortcutInfo.TargetPath);
                // The test is on the target file name, so shortcuts to documents or folders are
                // skipped.
                if (!shortcutFileName.EndsWith(".exe", StringComparison.InvariantCultureIgnoreCase)) { continue; }
                
                if (excludeRegex.IsMatch(shortcutFileName)) { continue; }

                // Create the app description
                games.Add(new GameData
                {
                    Title = Path.GetFileNameWithoutExtension(shortcut),
                    DisplayTitle = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName.Equals("en") ? null : TranslationHelper.GetDisplayTitle(shortcut),
                    LaunchPath = shortcutInfo.TargetPath,
                    LaunchArgs = shortcutInfo.Arguments,
                    LaunchWorkDir = shortcutInfo.WorkingDirectory,
                    ManuallyAdded = true,
                    Status = AppStatus.Found
                });
            }

            // Titles come from the shortcut name, not the executable, so Foo.lnk pointing at
            // bar.exe is titled Foo; DisplayTitle is filled only when the UI language is not
            // English.
            return games;
        }

        /// <summary>
        /// Makes the repository mirror the latest discovery by ID. Entries no longer found are
        /// removed and new IDs are added, while entries found again keep their stored object, so
        /// fields such as IconPath survive between runs.
        /// </summary>
        private void updateGameDataRepositoryWithRecentDiscovery(IGameDataRepository gameDataRepository, IList<IGameData> games)
        {
            // delete the missing ones
            foreach (var game in gameDataRepository.Games.ToList())
            {
                // The outer loop iterates a ToList copy, so removing entries does not change the
                // sequence being enumerated.
                if (games.FirstOrDefault(gd => gd.ID == game.ID) == null)
                {
                    gameDataRepository.RemoveGameData(game);
                }
            }

            // Add the new ones
            foreach (var game in games)
            {
                if (gameDataRepository.Games.FirstOrDefault(gd => gd.ID == game.ID) == null)
                {
                    // The cast yields null for an IGameData that is not a GameData; discoverApps
                    // creates only GameData objects.
                    gameDataRepository.AddGameData(game as GameData);
                }
            }
        }

        /// <summary>
        /// Brings one entry's metadata and cover art up to date. It is called both from worker
        /// tasks and directly, and it reads the entry again by ID from the repository it updates.
        /// </summary>
        private void updateGameDataMetadata(string gameID, IGameDataRepository gameDataRepository, string fanArtRepositoryPath)
        {
            // Get the updated game data
            GameData gameData = gameDataRepository.Games.FirstOrDefault(gd => gd.ID == gameID);
            if (gameData == null) { return; }

            // Download the metadata
            if (gameData.MetadataStatus.CanRetryMetadataSpecsDownload())
            {
                // The search uses the Title, which is the shortcut or file name.
                IGamesDBMetadata gamesDbMetadata = GamesDBMetadataScrapper?.RetrieveMetadata(gameData.Title);

                // Update the game data repository (MetadataStatus, FanArtUrl, Genre, Developer, ReleasedDate)
                MetadataStatus metadataStatus = gameData.MetadataStatus.UpdateMetadataSpecsDownload(gamesDbMetadata?.Status ?? MetadataStatus.Undefined);
                // UpdateMetadataSpecsDownload merges the result into the current status, with
                // Undefined passed when there is no scraper or no result. A telemetry event is
                // sent whenever the merged status lacks the Processed flag.
                if (!metadataStatus.HasFlag(MetadataStatus.Processed))
                {
                    GameLibTelemetryEventManager gameLibTelemetryEventManager = new GameLibTelemetryEventManager();
                    gameLibTelemetryEventManager.SendGameMetaDataFailureTelemetryEvent(gameData, metadataStatus);
                }
                // Missing values are passed as null, and a missing release date as
                // DateTime.MinValue.
                gameDataRepository.UpdateMetadata(gameData, metadataStatus,
                    gamesDbMetadata?.FanArtUrl, gamesDbMetadata?.Genre, gamesDbMetadata?.Developer, gamesDbMetadata?.ReleasedDate ?? DateTime.MinValue);
            }

            //Check if existing fan art - FanArtPath update
            if (PathHelper.CombinePathAndCheckFileExists(new string[] { fanArtRepositoryPath, gameData.ID + ".png" }, out string fileNamePath) &&
                gameData.FanArtColors == null)
            {
                // This branch handles a Covers/<ID>.png already on disk with no stored colors. The
                // colors come from that image, the status is marked ImageDownloaded, and
                // FanArtPath becomes <ID>.png.
                var dominantColors = BitmapHelper.GetDominantColors(fileNamePath);
                MetadataStatus metadataStatus = gameData.MetadataStatus.UpdateMetadataImageDownload(MetadataStatus.ImageDownloaded);

                gameDataRepository.UpdateMetadata(gameData, metadataStatus);
                gameDataRepository.UpdateColors(gameData, dominantColors.Item1, dominantColors.Item2);
                gameData.FanArtPath = Path.GetFileName(fileNamePath);
            }
            else if ((string.IsNullOrEmpty(gameData.FanArtPath) ||
                !PathHelper.CombinePathAndCheckFileExists(fanArtRepositoryPath, gameData.FanArtPath)) ||
                gameData.FanArtColors == null)
            {
                // Update the FanArt
                var metadataFanArtProcessResult = FanArtProcessor.ProcessMetadataFanArt(gameData, fanArtRepositoryPath,
                    out SerializableColor clrPrimary, out SerializableColor clrSecondary);

                // Otherwise, when the stored cover is missing or colors are absent, the metadata
                // fan art is tried first; colors are stored only if the merged status keeps
                // ImageDownloaded.
                if (metadataFanArtProcessResult == MetadataStatus.ImageDownloaded)
                {
                    MetadataStatus metadataStatus = gameData.MetadataStatus.UpdateMetadataImageDownload(metadataFanArtProcessResult);

                    gameDataRepository.UpdateMetadata(gameData, metadataStatus);
                    if (metadataStatus.HasFlag(MetadataStatus.ImageDownloaded))
                    {
                        gameDataRepository.UpdateColors(gameData, clrPrimary, clrSecondary);
                    }
                }
                else if(!gameData.MetadataStatus.HasFlag(MetadataStatus.ImageErrors))
                {
                    // Extraction from the executable runs only while the status lacks ImageErrors.
                    // Once a failure sets that flag, later calls still retry the metadata fan art
                    // but skip this step.
                    var exeFanArtProcessingResult = FanArtProcessor.ProcessExecutableFanArt(gameData.ID, gameData.GetExePathToExtractIcon(), fanArtRepositoryPath,
                        out clrPrimary, out clrSecondary, out string fanArtFileName);

                    if (!exeFanArtProcessingResult)
                    {
                        MetadataStatus metadataStatus = gameData.MetadataStatus.UpdateMetadataImageDownload(MetadataStatus.ImageErrors);
                        gameDataRepository.UpdateMetadata(gameData, metadataStatus);
                    }
                    else
                    {
                        // FanArtPath is set only on success, to the file name written into the
                        // Covers folder.
                        gameData.FanArtPath = fanArtFileName;
                        MetadataStatus metadataStatus = gameData.MetadataStatus.UpdateMetadataImageDownload(MetadataStatus.ImageDownloaded);
                        gameDataRepository.UpdateMetadata(gameData, metadataStatus);
                        if (metadataStatus.HasFlag(MetadataStatus.ImageDownloaded))
                        {
                            gameDataRepository.UpdateColors(gameData, clrPrimary, clrSecondary);
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Returns repositoryPath\Covers, creating it if needed; the stored FanArtPath values are
        /// relative to this folder.
        /// </summary>
        private string createFanArtDirectory(string repositoryPath)
        {
            // Create Covers Repository
            string fanArtRepositoryPath = Path.Combine(repositoryPath, "Covers");
            if (!Directory.Exists(fanArtRepositoryPath))
            {
                Directory.CreateDirectory(fanArtRepositoryPath);
            }

            return fanArtRepositoryPath;
        }

        /// <summary>
        /// Runs on a task started by Discover; if extraction fails, IconPath stays null, so the
        /// next Discover retries this entry.
        /// </summary>
        private void getAppIcon(string gameID, IGameDataRepository gameDataRepository, string fanIconRepositoryPath)
        {
            GameData gameData = gameDataRepository.Games.FirstOrDefault(gd => gd.ID == gameID);
            if (gameData == null) { return; }

            if (FanArtProcessor.ProcessExecutableIcon(gameData.ID, gameData.GetExePathToExtractIcon(), fanIconRepositoryPath,
                out string iconFileName))
            {
                gameData.IconPath = iconFileName;
            }
        }

        /// <summary>
        /// Returns repositoryPath\Icons, creating it if needed; IconPath values are relative to
        /// this folder.
        /// </summary>
        private string createFanIconDirectory(string repositoryPath)
        {
            // Create Icon Repository
            string fanIconRepositoryPath = Path.Combine(repositoryPath, "Icons");
            if (!Directory.Exists(fanIconRepositoryPath))
            {
                Directory.CreateDirectory(fanIconRepositoryPath);
            }

            return fanIconRepositoryPath;
        }

        /// <summary>
        /// Fills the ref repository from repositoryPath\libraryFile and reports whether loading
        /// succeeded. On any failure, including a null reader, the caller gets a fresh empty
        /// repository stamped with the current time, so callers may ignore the result.
        /// </summary>
        private bool loadGameDataRepository(string repositoryPath, string libraryFile, ref IGameDataRepository gameDataRepository)
        {
            // Load GameLibrary
            string gameDataRepositoryPath = Path.Combine(repositoryPath, libraryFile);
            bool loadResult = GameDataRepositoryReader?.Load(gameDataRepositoryPath, out gameDataRepository) ?? false;
            if (!loadResult)
            {
                gameDataRepository = new GameDataRepository { LastUpdate = DateTime.Now };
            }

            // Reset by default the IsRecentlyAdded in case the previous session was discarded
            gameDataRepository.ResetRecentlyAdded();

            // Only IsApplicationPresent acts on this result.
            return loadResult;
        }
    }
}
