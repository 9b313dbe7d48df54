/*
 * Keeps a JSON game library in a repository folder in step with what the registered provider
 * plug-ins report. Discover loads the library or starts an empty one, then runs every provider's
 * discovery in parallel. It merges the filtered, de-duplicated results into the library, then
 * fills in metadata and fan art for each discovered game in parallel before saving. RefreshStatus
 * and IsApplicationPresent reload the same file and ask each game's provider for its current
 * status, removing hidden games. Each public call works on its own freshly loaded repository
 * object, and the file is saved only when that repository reports a change.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using SOLRATRA.NetTools.Helpers;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Common.Helpers;
using GameLibrary.Helpers.Classes;
using GameLibrary.ProviderPlugIn;
using Newtonsoft.Json;
#endregion

namespace GameLibrary.Domain.Classes
{
  /// <summary>
  /// The game repository management
  /// </summary>
  public sealed class GameDiscoveryManager : IGameDiscoveryManager
  {
    /// <summary>
    /// The logger instance
    /// </summary>
    private static readonly ILogger logger = LoggerFactory.LoggerInstance;
    /// <summary>
    /// The repository
    /// </summary>
    private const string GAME_LIBRARY = "GameLibrary.json";

    #region Properties

    /// <summary>
    /// Gets or sets the game repository reader.
    /// </summary>
    /// <value>
    /// The game repository reader.
    /// </value>
    public IGameDataRepositoryReader GameDataRepositoryReader
    {
      // When null, loadGameDataRepository treats every load as failed and starts from an empty
      // library.
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the game repository writer.
    /// </summary>
    /// <value>
    /// The game repository writer.
    /// </value>
    public IGameDataRepositoryWriter GameDataRepositoryWriter
    {
      // When null, no save happens and no error is logged, because the null result of the
      // conditional call does not equal false.
      get;
      set;
    }

    /// <summary>
    /// Gets or sets the games database metadata scrapper.
    /// </summary>
    /// <value>
    /// The games database metadata scrapper.
    /// </value>
    public IGamesDBMetadataScrapper GamesDBMetadataScrapper
    {
      // Optional: when null, Discover skips initialization and each metadata lookup is recorded as
      // MetadataStatus.None.
      get;
      set;
    }
    #endregion

    #region Public methods

    /// <summary>
    /// Discovers the specified repository path.
    /// </summary>
    /// <param name="repositoryPath">The repository path.</param>
    /// <returns></returns>
    public bool Discover(string repositoryPath)
    {
      try
      {
        // Initialized with the repository path before any update task below calls
        // RetrieveMetadata.
        GamesDBMetadataScrapper?.Initialize(repositoryPath);

        IGameDataRepository gameDataRepository = new GameDataRepository();
        // The load result is ignored here, so a missing or unreadable library starts empty and
        // discovery still goes ahead.
        loadGameDataRepository(repositoryPath, GAME_LIBRARY, ref gameDataRepository);

        // Create cover art repository
        string fanArtRepositoryPath = createFanArtDirectory(repositoryPath);

        // Each provider's Discover runs on its own task and yields a success flag paired with its
        // list of games.
        var discoverTasks = new List<Task<Tuple<bool, IList<IGameData>>>>();
        foreach (IBaseProviderPlugIn provider in ProviderPlugInRepository.Instance)
        {
          discoverTasks.Add(Task<Tuple<bool, IList<IGameData>>>.Factory.StartNew(provider.Discover));
        }

        // Blocks until every provider finishes; if any task faults, WaitAll throws, the catch
        // below returns false and nothing is saved.
        Task.WaitAll(discoverTasks.ToArray());

        IList<IGameData> discoveredGames = new List<IGameData>();
        foreach (Task<Tuple<bool, IList<IGameData>>> discoverTask in discoverTasks)
        {
          // A provider that fails or returns no list is skipped rather than failing the whole run.
          if (discoverTask.Result is null || !discoverTask.Result.Item1 || discoverTask.Result.Item2 is null)
          {
            continue;
          }

          // check for duplicates
          foreach (IGameData gameData in discoverTask.Result.Item2.Where(x => (string.IsNullOrEmpty(x.AppType) || x.AppType != "application") && !string.IsNullOrEmpty(x.Title) && !string.IsNullOrEmpty(x.LaunchPath)))
          {
            // Only entries whose AppType is not "application" and that have a title and a launch
            // path reach this check. The first game seen for an ID wins, in provider order: if two
            // providers both report ID "X", only the first provider's entry is kept.
            if (discoveredGames.FirstOrDefault(x => x.ID == gameData.ID) is null)
            {
              discoveredGames.Add(gameData);
            }
          }
        }

        // The merge must come before the metadata tasks, which look games up by ID in the
        // repository; a game the merge drops is skipped by their null check.
        updateGameDataRepositoryWithRecentDiscovery(gameDataRepository, discoveredGames);

        var updateTasks = new List<Task>();
        foreach (IGameData gameData in discoveredGames)
        {
          // All update tasks work on the same repository object and covers folder at the same
          // time.
          updateTasks.Add(Task.Factory.StartNew(() => updateGameDataMetadata(gameData.ID, gameDataRepository, fanArtRepositoryPath)));
        }

        Task.WaitAll(updateTasks.ToArray());

        // Save file
        if (gameDataRepository.IsGameDataRepositoryChanged)
        {
          // Saved back to the same path the library was loaded from.
          string gameLibraryFile = Path.Combine(repositoryPath, GAME_LIBRARY);
          if (GameDataRepositoryWriter?.Save(gameLibraryFile, gameDataRepository) == false)
          {
            logger?.WriteLine("GameDiscoveryManager.Discover Error: Unable to save the game data repository");
          }
        }
      }
      catch (Exception ex)
      {
        // Any exception, including one from a provider task, is logged and turned into false, and
        // unsaved changes are lost.
        logger?.WriteError($"GameDiscoveryManager.Discover({repositoryPath}) Error", null, ex.ToString());
        return false;
      }

      return true;
    }

    /// <summary>
    /// Refreshes the status.
    /// </summary>
    /// <param name="repositoryPath">The repository path.</param>
    /// <returns></returns>
    public bool RefreshStatus(string repositoryPath)
    {
      try
      {
        // Get applications data
        IGameDataRepository gameDataRepository = new GameDataRepository();
        // Unlike Discover, a library that cannot be loaded ends the refresh with false, since
        // there is nothing to refresh.
        if (!loadGameDataRepository(repositoryPath, GAME_LIBRARY, ref gameDataRepository))
        {
          return false;
        }

        // Iterates a snapshot so RemoveGameData can change the repository during the loop.
        List<GameData> games = gameDataRepository.Games.ToList();
        foreach (var gameData in games)
        {
          if (gameData.ManuallyAdded)
          {
            // A manually added game is removed only when it has a launch path and that file is
            // gone; one with an empty launch path is kept.
            if (!string.IsNullOrEmpty(gameData.LaunchPath) && !File.Exists(gameData.LaunchPath))
            {
              gameDataRepository.RemoveGameData(gameData);
            }
          }
          else
          {
            // The provider is matched by its GUID against the game's ProviderID. Games whose
            // provider is not loaded, has no engine, or cannot report a status stay unchanged.
            IBaseProviderPlugIn provider = ProviderPlugInRepository.Instance.FirstOrDefault(x => x.ProviderData.GUID == gameData.ProviderID);
            if (provider is not null && provider.GameDiscoveryEngine is not null && provider.GameDiscoveryEngine.GetGameStatus(gameData, out AppStatus status))
            {
              // Hide removes the game from the library; any other status is stored on it.
              if (status == AppStatus.Hide)
              {
                gameDataRepository.RemoveGameData(gameData);
              }
              else
              {
                gameDataRepository.UpdateStatus(gameData, status);
              }
            }
          }
        }

        // Save file
        if (gameDataRepository.IsGameDataRepositoryChanged)
        {
          string gameLibraryFile = Path.Combine(repositoryPath, GAME_LIBRARY);
          if (GameDataRepositoryWriter?.Save(gameLibraryFile, gameDataRepository) == false)
          {
            logger?.WriteLine("GameDiscoveryManager.RefreshStatus Error: Unable to save the game data repository");
          }
        }
      }
      catch (Exception ex)
      {
        logger?.WriteError($"GameDiscoveryManager.RefreshStatus({repositoryPath}) Error", null, ex.ToString());
        return false;
      }

      return true;
    }

    /// <summary>
    /// Determines whether [is application present].
    /// </summary>
    /// <param name="applicationID">The application identifier.</param>
    /// <param name="repositoryPath">The repository path.</param>
    /// <returns></returns>
    public bool IsApplicationPresent(string applicationID, string repositoryPath)
    {
      // Stays NotFound when the game has no loaded provider or engine, so the result is then
      // false.
      AppStatus status = AppStatus.NotFound;
      IGameDataRepository gameDataRepository = new GameDataRepository();
      // Unlike the other entry points, nothing here catches exceptions, so loader, provider and
      // writer errors reach the caller.
      if (!loadGameDataRepository(repositoryPath, GAME_LIBRARY, ref gameDataRepository))
      {
        return false;
      }

      GameData gameData = gameDataRepository.Games.FirstOrDefault(x => x.ID == applicationID);
      if (gameData is null)
      {
        return false;
      }

      IBaseProviderPlugIn provider = ProviderPlugInRepository.Instance.FirstOrDefault(x => x.ProviderData.GUID == gameData.ProviderID);
      if (provider is not null && provider.GameDiscoveryEngine is not null && provider.GameDiscoveryEngine.GetGameStatus(gameData, out status))
      {
        if (status == AppStatus.Hide)
        {
          gameDataRepository.RemoveGameData(gameData);
        }
        else
        {
          gameDataRepository.UpdateStatus(gameData, status);
        }

        if (gameDataRepository.IsGameDataRepositoryChanged)
        {
          string gameLibraryFile = Path.Combine(repositoryPath, GAME_LIBRARY);
          if (GameDataRepositoryWriter?.Save(gameLibraryFile, gameDataRepository) == false)
          {
            logger?.WriteLine("GameDiscoveryManager.IsApplicationPresent Error: Unable to save the game data repository");
          }
        }
      }

      // True only for Installed; a game reported as Hide is removed from the library and yields
      // false.
      return status == AppStatus.Installed;
    }

    /// <summary>
    /// Setups the game artwork.
    /// </summary>
    public bool SetupGameArtwork(string gameID, string artworkPath, string repositoryPath, out string lightColor, out string darkColor)
    {
      // Makes sure the target folder exists before it is passed to ProcessFanArt.
      if (!Directory.Exists(repositoryPath))
      {
        Directory.CreateDirectory(repositoryPath);
      }

      bool result = FanArtProcessor.ProcessFanArt(gameID, artworkPath, repositoryPath, out SerializableColor lightSerializableColor, out SerializableColor darkSerializableColor);
      // A color that is not produced becomes a null hex string.
      lightColor = lightSerializableColor?.ToHex();
      darkColor = darkSerializableColor?.ToHex();

      return result;
    }

    #endregion

    #region Private methods
    /// <summary>
    /// Updates the game data repository with recent discovery.
    /// </summary>
    /// <param name="gameDataRepository">The game data repository.</param>
    /// <param name="games">The games.</param>
    private void updateGameDataRepositoryWithRecentDiscovery(IGameDataRepository gameDataRepository, IList<IGameData> games)
    {
      // First pass over a snapshot: stored games found again take the new status and lose their
      // ManuallyAdded flag, while stored games not found are removed unless they were added
      // manually.
      foreach (var game in gameDataRepository.Games.ToList())
      {
        var gameFromDiscovery = games.FirstOrDefault(gd => gd.ID == game.ID);
        if (gameFromDiscovery is not null)
        {
          if (game.ManuallyAdded)
          {
            game.ManuallyAdded = false;
          }

          gameDataRepository.UpdateStatus(game, gameFromDiscovery.Status);
        }
        else if (!game.ManuallyAdded)
        {
          gameDataRepository.RemoveGameData(game);
        }
      }

      // Second pass: existing entries take the discovered exe path, or when the discovered game has
      // none, one found as for a new entry. They always take the newly discovered launch arguments.
      foreach (var game in games)
      {
        var gameData = gameDataRepository.Games.FirstOrDefault(gd => gd.ID == game.ID);
        if (gameData is not null)
        {
          if (string.IsNullOrEmpty(game.ExePath))
          {
            // A launch path ending in ".exe" in any case, such as "C:\Games\a.EXE", becomes the
            // exe path; otherwise a registry lookup by title supplies its icon path. If both fail,
            // the stored ExePath is left as it was.
            if (!string.IsNullOrEmpty(game.LaunchPath) && Regex.IsMatch(game.LaunchPath, @"\.exe$", RegexOptions.IgnoreCase))
            {
              gameData.ExePath = game.LaunchPath;
            }
            else if (AppInfoRegistryHelper.GetAppInfo(game.Title, out string iconPath, out string foundInstallLocation))
            {
              gameData.ExePath = iconPath;
            }
          }
          else
          {
            gameData.ExePath = game.ExePath;
          }

          gameData.LaunchArgs = game.LaunchArgs;
        }
        else
        {
          // A new game gets the same fallback, written onto the discovered object itself before it
          // is added.
          if (string.IsNullOrEmpty(game.ExePath))
          {
            if (!string.IsNullOrEmpty(game.LaunchPath) && Regex.IsMatch(game.LaunchPath, @"\.exe$", RegexOptions.IgnoreCase))
            {
              game.ExePath = game.LaunchPath;
            }
            else if (AppInfoRegistryHelper.GetAppInfo(game.Title, out string iconPath, out string foundInstallLocation))
            {
              game.ExePath = iconPath;
            }
          }

          gameDataRepository.AddGameData(game as GameData);
        }
      }

      foreach (var game in gameDataRepository.Games.ToList())
      {
        if (!game.ManuallyAdded && string.IsNullOrEmpty(game.ExePath))
        {
          gameDataRepository.RemoveGameData(game);
        }
      }
    }

    /// <summary>
    /// Updates the game data metadata.
    /// </summary>
    /// <param name="gameID">The game identifier.</param>
    /// <param name="gameDataRepository">The game data repository.</param>
    /// <param name="fanArtRepositoryPath">The fan art repository path.</param>
    private void updateGameDataMetadata(string gameID, IGameDataRepository gameDataRepository, string fanArtRepositoryPath)
    {
      // Runs on a worker task; the game may be missing if the merge removed it.
      var updatedGameData = gameDataRepository.Games.FirstOrDefault(gd => gd.ID == gameID);
      if (updatedGameData is null)
      {
        return;
      }

      // Update metadata
      if (MetadataStatusHelper.CanRetryMetadataSpecsDownload(updatedGameData.MetadataStatus))
      {
        // Metadata is fetched by title only while the status helper allows another attempt; a
        // missing scraper or result counts as None.
        IGamesDBMetadata metadata = GamesDBMetadataScrapper?.RetrieveMetadata(updatedGameData.Title);
        MetadataStatus metadataStatus = MetadataStatusHelper.UpdateMetadataSpecsDownload(updatedGameData.MetadataStatus, metadata?.Status ?? MetadataStatus.None);
        // create error game metatdata telemetry event
        if (!metadataStatus.HasFlag(MetadataStatus.Complete))
        {
          // Every attempt whose resulting status lacks Complete sends one failure telemetry event.
          var telemetryEventManager = new GameLibTelemetryEventManager();
          telemetryEventManager.SendGameMetaDataFailureTelemetryEvent(updatedGameData, metadataStatus);
        }

        // Missing fields are passed as null, and the release date falls back to DateTime.MinValue.
        gameDataRepository.UpdateMetadata(updatedGameData, metadataStatus, metadata?.FanArtUrl, metadata?.Genre, metadata?.Developer, metadata?.ReleasedDate ?? DateTime.MinValue);
      }

      // First check if exist the game ID file name
      if (PathHelper.CombinePathAndCheckFileExists(new[] { fanArtRepositoryPath, updatedGameData.ID + ".png" }, out string filePath) && updatedGameData.FanArtColors is null)
      {
        // File exist!
        // Just update colors
        Tuple<SerializableColor, SerializableColor> colors = BitmapHelper.GetDominantColors(filePath);
        // An existing "<ID>.png" in the covers folder with no stored colors is reused: its
        // dominant colors are stored, the image status is marked DoneGetItOldWay, and FanArtPath
        // is set to the file name.
        MetadataStatus metadataStatus = MetadataStatusHelper.UpdateMetadataImageDownload(updatedGameData.MetadataStatus, MetadataStatus.DoneGetItOldWay);
        gameDataRepository.UpdateMetadata(updatedGameData, metadataStatus);
        gameDataRepository.UpdateColors(updatedGameData, colors.Item1, colors.Item2);
        updatedGameData.FanArtPath = Path.GetFileName(filePath);
      }
      else if (string.IsNullOrEmpty(updatedGameData.FanArtPath) ||
        !PathHelper.CombinePathAndCheckFileExists(new[] { fanArtRepositoryPath, updatedGameData.FanArtPath }) ||
        updatedGameData.FanArtColors is null ||
        updatedGameData.FanArtPath.EndsWith("-icon.png", StringComparison.InvariantCultureIgnoreCase)
        )
      {
        // Fanart is not ready!
        if (!string.IsNullOrEmpty(updatedGameData.ProviderFanArtPath) || MetadataStatusHelper.CanRetryMetadataImageDownload(updatedGameData.MetadataStatus))
        {
          // Update fanart
          MetadataStatus fanArtMetadataStatus = FanArtProcessor.ProcessMetadataFanArt(updatedGameData, fanArtRepositoryPath, out SerializableColor lightfanArtSerializableColor, out SerializableColor darkfanArtSerializableColor);
          // The else branch runs when fan art is not ready: no path, file missing, no colors, or
          // only a "-icon.png". Only a DoneGetItOldWay result from ProcessMetadataFanArt is
          // recorded and ends the method; any other result falls through to the icon fallback
          // below.
          if (fanArtMetadataStatus == MetadataStatus.DoneGetItOldWay)
          {
            MetadataStatus metadataStatus = MetadataStatusHelper.UpdateMetadataImageDownload(updatedGameData.MetadataStatus, fanArtMetadataStatus);
            gameDataRepository.UpdateMetadata(updatedGameData, metadataStatus);
            // Colors are stored only if the status merged by the helper still carries
            // DoneGetItOldWay.
            if (metadataStatus.HasFlag(MetadataStatus.DoneGetItOldWay))
            {
              gameDataRepository.UpdateColors(updatedGameData, lightfanArtSerializableColor, darkfanArtSerializableColor);
              // Remove the old icon to force recreate
              if (PathHelper.CombinePath(new[] { fanArtRepositoryPath, updatedGameData.ID + "-icon.png" }, out string iconFilePath))
              {
                File.Delete(iconFilePath);
              }
            }

            return;
          }
        }

        // The icon fallback runs only while none of the three old-way flags is set; each outcome
        // below sets one, so it is tried once per game.
        if (!updatedGameData.MetadataStatus.HasFlag(MetadataStatus.DoneGetItOldWay)
          && !updatedGameData.MetadataStatus.HasFlag(MetadataStatus.DoneGetItOldWayNotHightQualityMustTryToGetHQ)
          && !updatedGameData.MetadataStatus.HasFlag(MetadataStatus.DoneGetItOldWayNotHightQualityCannotTryTogetHQ))
        {
          // An existing "<ID>-icon.png" with no stored colors is reused but flagged as low
          // quality, so a better image is still sought later.
          if (PathHelper.CombinePathAndCheckFileExists(new[] { fanArtRepositoryPath, updatedGameData.ID + "-icon.png" }, out string iconFilePath) && updatedGameData.FanArtColors is null)
          {
            Tuple<SerializableColor, SerializableColor> colors = BitmapHelper.GetDominantColors(iconFilePath);
            gameDataRepository.UpdateMetadata(updatedGameData, updatedGameData.MetadataStatus | MetadataStatus.DoneGetItOldWayNotHightQualityMustTryToGetHQ);
            gameDataRepository.UpdateColors(updatedGameData, colors.Item1, colors.Item2);
            updatedGameData.FanArtPath = Path.GetFileName(iconFilePath);
          }
          else if (!FanArtProcessor.ProcessExecutableFanArt(updatedGameData.ID, updatedGameData.GetExePathToExtractIcon(), fanArtRepositoryPath, out SerializableColor lightSerializableColor, out SerializableColor darkSerializableColor, out string fanArtPath))
          {
            // The icon could not be extracted from the executable, so the game is flagged as
            // unable to get a better image.
            gameDataRepository.UpdateMetadata(updatedGameData, updatedGameData.MetadataStatus | MetadataStatus.DoneGetItOldWayNotHightQualityCannotTryTogetHQ);
          }
          else
          {
            // The extracted icon becomes the fan art, flagged as low quality.
            updatedGameData.FanArtPath = fanArtPath;
            gameDataRepository.UpdateMetadata(updatedGameData, updatedGameData.MetadataStatus | MetadataStatus.DoneGetItOldWayNotHightQualityMustTryToGetHQ);
            gameDataRepository.UpdateColors(updatedGameData, lightSerializableColor, darkSerializableColor);
          }
        }
      }
    }

    /// <summary>
    /// Creates the fan art directory.
    /// </summary>
    /// <param name="repositoryPath">The repository path.</param>
    /// <returns></returns>
    private string createFanArtDirectory(string repositoryPath)
    {
      // Fan art lives in a "Covers" subfolder of the repository, created on demand; every metadata
      // task writes under this returned path.
      string fanArtPath = Path.Combine(repositoryPath, "Covers");
      if (!Directory.Exists(fanArtPath))
      {
        Directory.CreateDirectory(fanArtPath);
      }

      return fanArtPath;
    }

    /// <summary>
    /// Loads the game data repository.
    /// </summary>
    /// <param name="repositoryPath">The repository path.</param>
    /// <param name="gameDataRepository">The game data repository.</param>
    /// <returns></returns>
    private bool loadGameDataRepository(string repositoryPath, string libraryFile, ref IGameDataRepository gameDataRepository)
    {
      string gameLibraryFile = Path.Combine(repositoryPath, libraryFile);
      // Comparing with true makes a null reader count as a failed load.
      bool loaded = GameDataRepositoryReader?.Load(gameLibraryFile, out gameDataRepository) == true;
      if (!loaded)
      {
        // On failure, any partial result is replaced with an empty repository stamped with the
        // current time.
        gameDataRepository = new GameDataRepository
        {
          LastUpdate = DateTime.Now
        };
      }

      // Runs for both loaded and fresh repositories, so each call starts with no games marked as
      // recently added.
      gameDataRepository.ResetRecentlyAdded();

      // Reports whether the file was loaded; the repository is usable either way.
      return loaded;
    }
    #endregion
  }
}
