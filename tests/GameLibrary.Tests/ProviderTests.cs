/*
 * Lays out what each provider reads (Steam, Origin, Uplay, GOG, the Windows game explorer and the
 * predefined list), in the test's Root, the registry or fixed machine folders. It runs Discover
 * and checks the provider name, launch fields and status of the entry saved. Most tests then
 * delete a file or manifest and call RefreshStatus or IsApplicationPresent to see the status that
 * provider gives a game that went away. Reading the library right after IsApplicationPresent shows
 * that call saves the new status too.
 */
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Domain;
using GameLibrary.Domain.Factories;
using Microsoft.Win32;
using System;
using System.Data.SQLite;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace GameLibrary.Tests
{
    /// <summary>
    /// Each provider's games, laid out on this machine, found and checked through the game
    /// discovery manager and ProviderPlugInRepository.
    /// </summary>
    public class ProviderTests : TestSupport
    {
        private readonly IGameDiscoveryManager manager = GameDiscoveryManagerFactory.NewGameDiscoveryManager();

        [Fact]
        public void SteamGamesComeFromTheManifestsAndTheAppInfoCache()
        {
            // App 441 is an Application, so only 440 is saved and Single below holds.
            string steam = LayOutSteam(("440", "Space Miner", "Game"), ("441", "Steam Tool", "Application"));

            // Steam holds its cache open while the library reads it.
            using (System.IO.File.Open(Path.Combine(Root, "steam\\appcache\\appinfo.vdf"), FileMode.Open, FileAccess.ReadWrite, FileShare.Read))
            {
                // This handle has write access and shares only reading, so the cache can be opened
                // here only if the reader allows others to write; Discover succeeding checks that.
                Assert.True(manager.Discover(Repository));
            }
            GameData game = Library().Games.Single();
            // AppInfo writes the arguments -steam -fullscreen, so the expected value with its
            // leading space shows -steam is cut out of the string.
            Assert.Equal(("Steam", "steam://rungameid/440", AppStatus.Installed, " -fullscreen"), (game.ProviderName, game.LaunchPath, game.Status, game.LaunchArgs));
            // The manifest's installdir Space Miner and appinfo's executable bin/game.exe combine
            // under steamapps\common, with the forward slash turned into a backslash.
            Assert.Equal(Path.Combine(Path.Combine(steam, "steamapps") + "\\common\\Space Miner", "bin\\game.exe"), game.ExePath);

            // An empty steamapps\downloading\440 folder is enough for a refresh to report
            // DOWNLOADING.
            Folder(Path.Combine(steam, "steamapps", "downloading\\440"));
            Assert.True(manager.RefreshStatus(Repository));
            Assert.Equal(AppStatus.DOWNLOADING, Library().Games.Single().Status);

            // Without its manifest the game is NOT_DOWNLOADED, and IsApplicationPresent both
            // answers false and saves that status.
            System.IO.File.Delete(Path.Combine(steam, "steamapps", "appmanifest_440.acf"));
            Assert.False(manager.IsApplicationPresent(game.ID, Repository));
            Assert.Equal(AppStatus.NOT_DOWNLOADED, Library().Games.Single().Status);
        }

        [Fact]
        public void SteamReadsTheExtraLibraryFolder()
        {
            // With no games, LayOutSteam still writes the SteamPath value and the folders; the
            // appinfo.vdf written at the end is replaced below.
            string steam = LayOutSteam();
            string extra = Path.Combine(Root, "extra");
            // The library folders file lists the extra folder under key 1, and that folder holds
            // the only manifest.
            File(Path.Combine(steam, "steamapps", "libraryfolders.vdf"), $"\"LibraryFolders\"\n{{\n\t\"1\"\t\t\"{extra}\"\n}}\n");
            File(Path.Combine(extra, "steamapps", "appmanifest_440.acf"), Manifest("440", "Space Miner"));
            // Path.GetDirectoryName(steam) is Root, so this overwrites the empty cache LayOutSteam
            // wrote with one entry for 440.
            File(Path.Combine(Path.GetDirectoryName(steam), "steam\\appcache\\appinfo.vdf"), AppInfo(("440", "Game")));

            Assert.True(manager.Discover(Repository));
            // The ExePath is resolved against the library folder holding the manifest, not the
            // main Steam folder.
            Assert.StartsWith(Path.Combine(extra, "steamapps"), Library().Games.Single().ExePath);
        }

        [Fact]
        public void OriginGamesComeFromTheManifestsAndTheUninstallEntries()
        {
            // This is the machine's real ProgramData folder, registered so Dispose removes it.
            string content = Folder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Origin\\LocalContent"));
            string exe = File(Path.Combine(Root, "Games", "Space Miner", "SpaceMiner.exe"));
            string installPath = Path.GetDirectoryName(exe);
            // The manifest is a query string. dipinstallpath is URL-escaped, and id
            // OFB-EAST%3a1234 unescapes to the OFB-EAST:1234 expected below.
            File(Path.Combine(content, "SM_Folder", "game.mfst"), $"?currentstate=kReadyToStart&dipinstallpath={Uri.EscapeDataString(installPath)}&id=OFB-EAST%3a1234&previousstate=kInstalling");
            // The folder name is not an application's name, so the install log's display name is.
            File(Path.Combine(installPath, "__Installer", "InstallLog.txt"), "Display Game Name: Space Miner\u00AE!\r\nMore: x\r\n");
            // The uninstall entry's DisplayName is in lower case, yet it matches the title taken
            // from the install log, so that match ignores case; the symbol and the ! after the
            // name in the log are dropped from the title.
            RegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GameLibraryTests.Origin", "DisplayName", "space miner");
            // DisplayIcon holds the exe in quotes followed by an icon index, while the expected
            // LaunchPath is the bare exe path.
            RegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\GameLibraryTests.Origin", "DisplayIcon", $"\"{exe}\",0");

            Assert.True(manager.Discover(Repository));
            GameData game = Library().Games.Single();
            Assert.Equal(("Origin", "Space Miner", exe, "OFB-EAST:1234", AppStatus.Installed), (game.ProviderName, game.Title, game.LaunchPath, game.ProviderGameID, game.Status));

            // Once the exe is deleted, Origin reports the game as REMOVED.
            System.IO.File.Delete(exe);
            Assert.False(manager.IsApplicationPresent(game.ID, Repository));
            Assert.Equal(AppStatus.REMOVED, Library().Games.Single().Status);
        }

        [Fact]
        public void UplayGamesComeFromTheConfigurationsFileAndTheRegistry()
        {
            string uplay = Path.Combine(Root, "Uplay") + "/";
            string games = Path.Combine(Root, "UplayGames");
            string exe = File(Path.Combine(games, "Space Miner", "game.exe"));
            // File returns the full, normalized path, so the provider must produce the same form
            // from the mixed separators of uplay plus this suffix.
            string thumb = File(uplay + "cache\\assets\\/space.png");
            using (var picture = Image.FromFile(Path.Combine(TestData, "cover.png")))
            {
                // Rotating by 90 degrees swaps width and height, which makes this the landscape
                // thumbnail referred to below.
                picture.RotateFlip(RotateFlipType.Rotate90FlipNone);
                picture.Save(thumb, ImageFormat.Png);
            }
            // The launcher's InstallDir gives the folder holding the cache, and Installs\4711
            // gives the games folder that the configuration's register line reads.
            RegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Ubisoft\Launcher", "InstallDir", uplay);
            RegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Ubisoft\Launcher\Installs\4711", "InstallDir", games);
            // The first root has only a name and is ended by the next root line, so only the
            // second becomes a game. Its working directory is the registry value plus the append
            // Space Miner, and with relative game.exe that gives UplayGames\Space Miner\game.exe,
            // the exe above.
            File(uplay + "cache\\configuration\\configurations", string.Join("\n",
                "version: 2.0", "root:", "  name: Closed By The Next Root", "root:", "  name: Space Miner", "  thumb_image: space.png", "  start_game:", "    online:", "      executables:",
                "        - path:", "            relative: game.exe", "          working_directory:",
                @"            register: HKEY_LOCAL_MACHINE\SOFTWARE\Ubisoft\Launcher\Installs\4711\InstallDir", "            append: Space Miner",
                "  installer:", "localizations:", ""));

            // TheGamesDB knows the game, but not its boxart picture; it has no genre or developer
            // lists, which the shared scrapper would keep for the later tests.
            string data = Path.GetDirectoryName(File(Path.Combine(Root, "data", "games.json"), "{\"games\":[{\"id\":1,\"game_title\":\"Space Miner\",\"boxart\":\"missing.png\"}]}"));
            using (TheGamesDB(data))
            {
                Assert.True(manager.Discover(Repository));
            }
            GameData game = Library().Games.Single();
            Assert.Equal(("Uplay", "Space Miner", exe, thumb, AppStatus.Installed), (game.ProviderName, game.Title, game.LaunchPath, game.ProviderFanArtPath, game.Status));
            // The provider's own picture, landscape, stays the cover when the boxart cannot be had.
            Assert.Equal(game.ID + ".png", game.FanArtPath);
            Assert.Equal("#FAAA3C", game.FanArtColors.Item1.ToHex());

            System.IO.File.Delete(exe);
            Assert.True(manager.RefreshStatus(Repository));
            // Uplay reports a deleted exe as NotInstalled, and RefreshStatus returns true because
            // the status changed and was saved.
            Assert.Equal(AppStatus.NotInstalled, Library().Games.Single().Status);
        }

        [Fact]
        public void GogGamesComeFromTheGalaxyDatabaseAndTheInfoFiles()
        {
            string installPath = Folder(Path.Combine(Root, "GOG Games", "Space Miner"));
            string exe = File(Path.Combine(installPath, "bin", "SpaceMiner.exe"));
            // The info file has two play tasks; the expected LaunchPath and -gog arguments show
            // the primary game task is chosen over the document one.
            File(Path.Combine(installPath, "goggame-1207.info"),
                "{\"gameId\":\"1207\",\"name\":\"Space Miner\",\"playTasks\":[{\"isPrimary\":false,\"category\":\"document\",\"path\":\"manual.pdf\"}," +
                "{\"isPrimary\":true,\"category\":\"game\",\"path\":\"bin/SpaceMiner.exe\",\"arguments\":\"-gog\"}]}");
            // A zero-length file at the fixed Galaxy path, which SQLite then opens as a new, empty
            // database.
            string database = File(@"C:\ProgramData\GOG.com\Galaxy\storage\galaxy-2.0.db", new byte[0]);
            using (var connection = new SQLiteConnection($"Data Source={database}"))
            {
                connection.Open();
                // productId 1207 matches the gameId and the goggame-1207.info name, and
                // installationPath leads the provider to that info file.
                using (var command = new SQLiteCommand("CREATE TABLE InstalledBaseProducts (productId INTEGER, installationPath TEXT); INSERT INTO InstalledBaseProducts VALUES (1207, @path)", connection))
                {
                    command.Parameters.AddWithValue("@path", installPath);
                    command.ExecuteNonQuery();
                }
            }

            Assert.True(manager.Discover(Repository));
            GameData game = Library().Games.Single();
            // LaunchWorkDir is the install folder itself, not the bin folder holding the exe.
            Assert.Equal(("GOG", "Space Miner", exe, "-gog", installPath, AppStatus.Installed), (game.ProviderName, game.Title, game.LaunchPath, game.LaunchArgs, game.LaunchWorkDir, game.Status));

            System.IO.File.Delete(exe);
            Assert.False(manager.IsApplicationPresent(game.ID, Repository));
            Assert.Equal(AppStatus.NotInstalled, Library().Games.Single().Status);
        }

        [Fact]
        public void WindowsGamesComeFromWmiThenTheGameUXShortcutThenTheRegistry()
        {
            Guid fromShortcut = Guid.NewGuid(), fromRegistry = Guid.NewGuid();
            string installPath = Folder(Path.Combine(Root, "WindowsGames"));
            string binaryExe = File(Path.Combine(installPath, "Binary.exe"));
            string shortcutExe = File(Path.Combine(installPath, "Shortcut.exe"));
            string registryExe = File(Path.Combine(installPath, "Registry.exe"));
            // Four entries, one per case. The one with an empty InstanceID is skipped. A
            // GDFBinaryPath naming an exe is used directly. One naming a dll falls through to the
            // GameUX shortcut for its GUID. One with no binary path falls through to the registry
            // AppExePath, resolved against GameInstallPath.
            File(Path.Combine(Root, "wmi", "ROOT", "CIMV2", "Applications", "Games", "Game.json"),
                $"[{{\"InstanceID\":\"\",\"Name\":\"No ID\",\"GameInstallPath\":\"{installPath}\"}}," +
                $"{{\"InstanceID\":\"{Guid.NewGuid()}\",\"Name\":\"Binary Game\",\"GameInstallPath\":\"{installPath}\",\"GDFBinaryPath\":\"{binaryExe}\"}}," +
                $"{{\"InstanceID\":\"{fromShortcut}\",\"Name\":\"Shortcut Game\",\"GameInstallPath\":\"{installPath}\",\"GDFBinaryPath\":\"{installPath}/gdf.dll\"}}," +
                $"{{\"InstanceID\":\"{fromRegistry}\",\"Name\":\"Registry Game\",\"GameInstallPath\":\"{installPath}\"}}]");
            // The shortcut sits under
            // LocalApplicationData\Microsoft\Windows\GameExplorer\{guid}\PlayTasks\0, keyed by the
            // Shortcut Game's InstanceID.
            File(string.Format(@"{0}\Microsoft\Windows\GameExplorer\{{{1}}}\PlayTasks\0\Play.lnk", Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fromShortcut),
                Shortcut(shortcutExe, "", installPath));
            RegistryValue(RegistryHive.LocalMachine, $@"SOFTWARE\Microsoft\Windows\CurrentVersion\GameUX\Games\{{{fromRegistry}}}", "AppExePath", "Registry.exe");

            // Without a store the provider finds nothing and does not fail.
            Assert.True(manager.Discover(Repository));
            Assert.Empty(Library().Games);

            // The JSON store is read only while WMI_REPOSITORY names its folder. The finally block
            // clears it so later tests see no store.
            Environment.SetEnvironmentVariable("WMI_REPOSITORY", Path.Combine(Root, "wmi"));
            try
            {
                Assert.True(manager.Discover(Repository));
            }
            finally
            {
                Environment.SetEnvironmentVariable("WMI_REPOSITORY", null);
            }

            var games = Library().Games.OrderBy(x => x.Title).ToList();
            Assert.Equal(new[] { "Binary Game", "Registry Game", "Shortcut Game" }, games.Select(x => x.Title));
            Assert.Equal(new[] { binaryExe, registryExe, shortcutExe }, games.Select(x => x.LaunchPath));
            Assert.All(games, x => Assert.Equal(("Windows", AppStatus.Installed), (x.ProviderName, x.Status)));

            System.IO.File.Delete(registryExe);
            // Ordered by title, games[1] is Registry Game, whose exe was just deleted.
            Assert.False(manager.IsApplicationPresent(games[1].ID, Repository));
        }

        [Fact]
        public void PredefinedGamesAreTheListedOnesWhoseExeExists()
        {
            string exe = File(Path.Combine(Root, "Predefined", "game.exe"));
            // The second entry's exe does not exist, so only Space Miner is saved.
            WithPredefinedGames($"{{\"Title\":\"Space Miner\",\"ProviderGameID\":\"440\",\"ExePath\":\"{exe}\"}}," +
                $"{{\"Title\":\"Missing\",\"ProviderGameID\":\"441\",\"ExePath\":\"{exe}.missing\"}}", () => Assert.True(manager.Discover(Repository)));

            GameData game = Library().Games.Single();
            // The launch path is built from ProviderGameID as a Steam URL, not from ExePath.
            Assert.Equal(("Predefined", "Space Miner", "steam://rungameid/440", AppStatus.Installed), (game.ProviderName, game.Title, game.LaunchPath, game.Status));

            System.IO.File.Delete(exe);
            Assert.False(manager.IsApplicationPresent(game.ID, Repository));
            // The predefined provider reports a deleted exe as NotInstalled.
            Assert.Equal(AppStatus.NotInstalled, Library().Games.Single().Status);
        }
    }
}
