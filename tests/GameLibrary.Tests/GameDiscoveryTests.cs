/*
 * Runs the game discovery manager against temporary folders, registry values and library files
 * laid out through TestSupport. It covers four operations: Discover merging provider results into
 * GameLibrary.json, RefreshStatus pruning manual entries, IsApplicationPresent looking a game up
 * by ID, and SetupGameArtwork storing a picture with its light and dark colours. Each test builds
 * its inputs, calls the manager with the Repository folder, then reads the saved library back
 * through Library().
 */
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Domain;
using GameLibrary.Domain.Factories;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

namespace GameLibrary.Tests
{
    public class GameDiscoveryTests : TestSupport
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own manager and
        /// its own Root and Repository.
        /// </summary>
        private readonly IGameDiscoveryManager manager = GameDiscoveryManagerFactory.NewGameDiscoveryManager();

        [Fact]
        public void DiscoverMergesTheProvidersGamesWithTheLibrary()
        {
            string manualExe = File(Path.Combine(Root, "Manual.exe"));
            // Each seeded entry meets a different case. Manual is manual and its file exists, so
            // it stays manual. Vanished launches Steam app 999, which is not laid out, so it is
            // dropped. Added By Hand launches app 442, which Steam reports, so it keeps its title
            // but loses ManuallyAdded and gains Steam's ExePath.
            SaveLibrary(
                new GameData { Title = "Manual", LaunchPath = manualExe, ManuallyAdded = true },
                new GameData { Title = "Vanished", LaunchPath = "steam://rungameid/999", ExePath = manualExe },
                new GameData { Title = "Added By Hand", LaunchPath = "steam://rungameid/442", ManuallyAdded = true });
            // App 441 has type Application, and the expected titles show that only the Game
            // entries reach the library.
            string steam = LayOutSteam(("440", "Space Miner", "Game"), ("441", "Steam Tool", "Application"), ("442", "Tile Garden", "Game"));

            // The predefined list reports Steam's 440 again: the provider enumerated first wins.
            WithPredefinedGames($"{{\"Title\":\"Predefined Miner\",\"ProviderGameID\":\"440\",\"ExePath\":\"{manualExe}\"}}", () => Assert.True(manager.Discover(Repository)));

            // ToDictionary throws on a repeated title, so this also checks that no game is listed
            // twice.
            var games = Library().Games.ToDictionary(x => x.Title);
            Assert.Equal(new[] { "Added By Hand", "Manual", "Space Miner" }, games.Keys.OrderBy(x => x));
            Assert.True(games["Manual"].ManuallyAdded);
            Assert.False(games["Added By Hand"].ManuallyAdded);
            Assert.Equal(Path.Combine(Path.Combine(steam, "steamapps") + "\\common\\Tile Garden", "bin\\game.exe"), games["Added By Hand"].ExePath);

            GameData spaceMiner = games["Space Miner"];
            Assert.Equal(("Steam", AppStatus.Installed), (spaceMiner.ProviderName, spaceMiner.Status));
            // The lookup failed (no TheGamesDB here), so the cover is drawn from the exe's icon.
            Assert.True(spaceMiner.MetadataStatus.HasFlag(MetadataStatus.MetadataSpecsDownloadErrorRetry1));
            Assert.True(spaceMiner.MetadataStatus.HasFlag(MetadataStatus.DoneGetItOldWayNotHightQualityMustTryToGetHQ));
            // The icon fallback names its cover with the game ID plus -icon.png and stores it
            // under Covers.
            Assert.Equal(spaceMiner.ID + "-icon.png", spaceMiner.FanArtPath);
            Assert.True(System.IO.File.Exists(Path.Combine(Repository, "Covers", spaceMiner.FanArtPath)));
            Assert.Equal("#C828A0", spaceMiner.FanArtColors.Item2.ToHex());
        }

        [Fact]
        public void RefreshStatusDropsManualEntriesWhoseFileIsGone()
        {
            // With no library file yet, RefreshStatus returns false and writes none.
            Assert.False(manager.RefreshStatus(Repository));
            Assert.False(System.IO.File.Exists(Path.Combine(Repository, "GameLibrary.json")));

            string present = File(Path.Combine(Root, "Present.exe"));
            // Only the entry whose file is gone is removed; the entry with no LaunchPath stays, as
            // the titles checked below show.
            SaveLibrary(
                new GameData { Title = "Present", LaunchPath = present, ManuallyAdded = true },
                new GameData { Title = "Gone", LaunchPath = present + ".gone", ManuallyAdded = true },
                new GameData { Title = "No Path", ManuallyAdded = true });

            Assert.True(manager.RefreshStatus(Repository));
            Assert.Equal(new[] { "No Path", "Present" }, Library().Games.Select(x => x.Title).OrderBy(x => x));
        }

        [Fact]
        public void IsApplicationPresentIsTrueOnlyForAnInstalledGame()
        {
            string exe = File(Path.Combine(Root, "game.exe"));
            WithPredefinedGames($"{{\"Title\":\"Space Miner\",\"ProviderGameID\":\"440\",\"ExePath\":\"{exe}\"}}", () => Assert.True(manager.Discover(Repository)));
            GameData game = Library().Games.Single();

            Assert.True(manager.IsApplicationPresent(game.ID, Repository));
            Assert.False(manager.IsApplicationPresent("unknown", Repository));
        }

        [Fact]
        public void SetupGameArtworkStoresThePictureAndReturnsItsColours()
        {
            string picture = Path.Combine(Root, "wide.png");
            using (var bitmap = new Bitmap(1000, 600))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    graphics.Clear(Color.FromArgb(20, 30, 90));
                    graphics.FillRectangle(new SolidBrush(Color.FromArgb(250, 170, 60)), 0, 0, 1000, 100);
                }
                bitmap.Save(picture);
            }

            // The picture is deep blue with an orange band across the top. 250, 170, 60 gives
            // #FAAA3C as the light colour, and 20, 30, 90 gives #141E5A as the dark one.
            Assert.True(manager.SetupGameArtwork("game-1", picture, Repository, out string light, out string dark));
            Assert.Equal(("#FAAA3C", "#141E5A"), (light, dark));
            // The picture is stored directly in the given folder as game-1.png. Halving 1000x600
            // to fit 500x500 gives 500x300.
            using (var stored = Image.FromFile(Path.Combine(Repository, "game-1.png")))
            {
                // Resized to fit 500x500.
                Assert.Equal(new Size(500, 300), stored.Size);
            }

            Assert.False(manager.SetupGameArtwork("game-2", picture + ".missing", Repository, out _, out _));
        }
    }
}
