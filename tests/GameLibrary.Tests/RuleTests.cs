/*
 * Pins the rules the jobs rest on without running any provider. It covers the MetadataStatus retry
 * ladders for spec and image downloads, GameDataRepository change tracking and its save and load
 * round trip, how a GameData ID derives from LaunchPath, and the retry count that the telemetry
 * manager writes to Trace.
 */
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Common.Helpers;
using GameLibrary.Domain.Classes;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace GameLibrary.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: retry steps, change tracking, saving and IDs.
    /// </summary>
    public class RuleTests : TestSupport
    {
        [Fact]
        public void SpecsDownloadRetriesStepUpToTheMaximumAndSuccessCompletes()
        {
            var status = MetadataStatus.None;
            var steps = new List<MetadataStatus>();
            for (int i = 0; i < 5; i++)
            {
                steps.Add(status = status.UpdateMetadataSpecsDownload(MetadataStatus.Error));
            }
            // Five errors from None step Retry1, Retry2, Retry3, then MaxRetries, and a further
            // error stays at MaxRetries.
            Assert.Equal(new List<MetadataStatus> { MetadataStatus.MetadataSpecsDownloadErrorRetry1, MetadataStatus.MetadataSpecsDownloadErrorRetry2, MetadataStatus.MetadataSpecsDownloadErrorRetry3, MetadataStatus.MetadataSpecsDownloadErrorMaxRetries, MetadataStatus.MetadataSpecsDownloadErrorMaxRetries }, steps);
            // steps[2] is Retry3, still retryable; after MaxRetries, and for GameInfoNotFound, no
            // retry is allowed.
            Assert.True(steps[2].CanRetryMetadataSpecsDownload());
            Assert.False(status.CanRetryMetadataSpecsDownload());
            Assert.False(MetadataStatus.GameInfoNotFound.CanRetryMetadataSpecsDownload());

            var retried = MetadataStatus.MetadataSpecsDownloadErrorRetry2 | MetadataStatus.DoneGetItOldWay;
            // A None result leaves the status as it was, retry flag included.
            Assert.Equal(retried, retried.UpdateMetadataSpecsDownload(MetadataStatus.None));
            // A FanArt result replaces the retry flag with Complete but keeps DoneGetItOldWay.
            Assert.Equal(MetadataStatus.Complete | MetadataStatus.DoneGetItOldWay, MetadataStatusHelper.UpdateMetadataSpecsDownload(retried, MetadataStatus.FanArt));
            Assert.False(MetadataStatus.Processed.CanRetryMetadataSpecsDownload());
        }

        [Fact]
        public void ImageDownloadErrorsStepUpAndAStoredCoverClearsThem()
        {
            var status = MetadataStatus.Complete;
            for (int i = 0; i < 4; i++)
            {
                Assert.True(status.CanRetryMetadataImageDownload());
                // Each error replaces the previous retry flag rather than adding to it; CanRetry
                // holds before all four calls, including at Retry3.
                status = status.UpdateMetadataImageDownload(MetadataStatus.ImageErrors);
            }
            // After four errors, only ImageErrors and MaxRetries remain beside Complete.
            Assert.Equal(MetadataStatus.Complete | MetadataStatus.ImageErrors | MetadataStatus.MetadataImageDownloadErrorMaxRetries, status);
            Assert.False(status.CanRetryMetadataImageDownload());

            // A PartialMetadata result clears both ImageErrors and the Retry2 flag and sets
            // ImageDownloaded, after which no retry is allowed.
            status = (MetadataStatus.Complete | MetadataStatus.ImageErrors | MetadataStatus.MetadataImageDownloadErrorRetry2).UpdateMetadataImageDownload(MetadataStatus.PartialMetadata);
            Assert.Equal(MetadataStatus.Complete | MetadataStatus.ImageDownloaded, status);
            Assert.False(status.CanRetryMetadataImageDownload());
        }

        [Fact]
        public void TheRepositoryMarksOnlyRealChangesAndLoadsBackEveryField()
        {
            var repository = new GameDataRepository();
            // A null game is ignored and does not mark a change.
            repository.AddGameData(null);
            Assert.False(repository.IsGameDataRepositoryChanged);

            var game = new GameData
            {
                Title = "Space Miner", DisplayTitle = "Mineur spatial", LaunchPath = "steam://rungameid/440", LaunchArgs = "-x", LaunchWorkDir = "/w",
                ExePath = "/g/game.exe", InstallPath = "/g", AppType = "game", ProviderID = Guid.NewGuid(), ProviderName = "Steam", ProviderGameID = "440",
                ProviderFanArtPath = "/p.png", IconPath = "i.png", DiscoverDate = new DateTime(2020, 1, 2), ManuallyAdded = true, Status = AppStatus.Installed
            };
            repository.AddGameData(game);
            // Adding a game flags it as recently added and marks the repository changed.
            Assert.True(game.IsRecentlyAdded && repository.IsGameDataRepositoryChanged);
            repository.UpdateMetadata(game, MetadataStatus.Complete, "http://x/a.png", "Action", "Northwind", new DateTime(2015, 6, 1));
            repository.UpdateColors(game, new SerializableColor { R = 1, G = 2, B = 3 }, new SerializableColor { R = 4 });
            game.FanArtPath = "a.png";

            string path = Path.Combine(Repository, "GameLibrary.json");
            Assert.True(new GameDataRepositoryWriter().Save(path, repository));
            Assert.True(new GameDataRepositoryReader().Load(path, out IGameDataRepository loaded));
            // A freshly loaded repository starts unmarked.
            Assert.False(loaded.IsGameDataRepositoryChanged);
            GameData copy = loaded.Games.Single();
            // Every public property, ID included, is compared by value. FanArtColors is left out
            // here and compared through its hex form below.
            var properties = typeof(GameData).GetProperties().Where(x => x.Name != nameof(GameData.FanArtColors));
            Assert.Equal(properties.Select(x => x.GetValue(game)), properties.Select(x => x.GetValue(copy)));
            // R = 4 with G and B left at 0 gives #040000.
            Assert.Equal(("#010203", "#040000"), (copy.FanArtColors.Item1.ToHex(), copy.FanArtColors.Item2.ToHex()));

            // Changes that change nothing leave the mark unset.
            loaded.UpdateStatus(copy, AppStatus.Installed);
            loaded.UpdateMetadata(copy, MetadataStatus.Complete, "http://x/a.png", "Action", "Northwind", new DateTime(2015, 6, 1));
            loaded.UpdateColors(copy, new SerializableColor { R = 1, G = 2, B = 3 }, new SerializableColor { R = 4 });
            // Removing a game that is not in the repository marks nothing.
            loaded.RemoveGameData(new GameData());
            Assert.False(loaded.IsGameDataRepositoryChanged);
            loaded.ResetRecentlyAdded();
            // ResetRecentlyAdded clears the flag on each game and, unlike the calls above, marks
            // the repository changed.
            Assert.True(loaded.IsGameDataRepositoryChanged && !copy.IsRecentlyAdded);
        }

        [Fact]
        public void AGamesIdComesFromItsLaunchPathIgnoringCase()
        {
            var game = new GameData { LaunchPath = "/Games/Space Miner.exe", LaunchArgs = "-a" };
            string id = game.ID;
            game.LaunchArgs = "-b";

            // Changing LaunchArgs keeps the ID, and a LaunchPath differing only in case gives the
            // same ID.
            Assert.Equal(id, game.ID);
            Assert.Equal(id, new GameData { LaunchPath = "/games/space miner.EXE" }.ID);
            Assert.NotEqual(id, new GameData { LaunchPath = "/Games/Tile Garden.exe" }.ID);
            Assert.Equal("/Games/Space Miner.exe", game.GetExePathToExtractIcon());
            // A file LaunchPath serves as the exe for icon extraction, while a Steam URL yields no
            // exe path.
            Assert.Null(new GameData { LaunchPath = "steam://rungameid/440" }.GetExePath());
        }

        [Fact]
        public void ImageRetryFailuresReportTheirRetryCount()
        {
            var listener = new TextWriterTraceListener(new StringWriter());
            // Trace.Listeners is shared by the whole process, so the listener is removed in
            // finally even if a call throws.
            Trace.Listeners.Add(listener);
            try
            {
                var manager = new GameLibTelemetryEventManager();
                foreach (var status in new[] { MetadataStatus.MetadataImageDownloadErrorRetry1, MetadataStatus.MetadataImageDownloadErrorRetry2, MetadataStatus.MetadataImageDownloadErrorRetry3 })
                {
                    manager.SendGameMetaDataFailureTelemetryEvent(new GameData { Title = "Space Miner" }, status);
                }
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            // The text after the last = on each Telemetry line, trimmed of the line ending, gives
            // 1, 2 and 3 for Retry1 to Retry3.
            Assert.Equal(new[] { "1", "2", "3" }, listener.Writer.ToString().Split('\n').Where(x => x.Contains("Telemetry")).Select(x => x.Trim().Split('=').Last()));
        }
    }
}
