/*
 * Tests the app discovery manager on files laid out under the test root. Each test builds
 * executables as copies of one sample with an icon, calls a manager method against Repository,
 * then reads the saved library back through Library to check entries, covers, icons and statuses.
 * Scanned apps are read from AppLibrary.json, and added apps from the library that Library() reads
 * when given no name. The retry test also captures the telemetry client's Trace lines to check
 * each reported failure.
 */
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using GameLibrary.Domain;
using GameLibrary.Domain.Factories;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace GameLibrary.Tests
{
    public class AppDiscoveryTests : TestSupport
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test gets its own manager.
        /// </summary>
        private readonly IAppDiscoveryManager manager = AppDiscoveryManagerFactory.NewAppDiscoveryManager();

        [Fact]
        public void DiscoverListsTheStartMenuShortcutsToExecutables()
        {
            string target = LayOutStartMenu();

            var apps = Library("AppLibrary.json").Games.OrderBy(x => x.Title).ToList();
            // Of the seven .lnk files laid out, only these two are expected to become apps;
            // ordering by title keeps the check free of scan order.
            Assert.Equal(new[] { "Space Miner", "Tile Garden" }, apps.Select(x => x.Title));
            GameData app = apps[0];
            // The title is expected from the shortcut's file name, the launch path, arguments and
            // folder from the shortcut, and the display title from the desktop.ini entry.
            Assert.Equal(("Space Miner", target, "-windowed", Root, "Mineur spatial"), (app.Title, app.LaunchPath, app.LaunchArgs, app.LaunchWorkDir, app.DisplayTitle));
            // An indirect resource name needs the Windows shell, which is not here.
            Assert.Null(apps[1].DisplayTitle);
            // The icon name is the app ID plus -icon.png, and the file is stored under
            // Repository/Icons.
            Assert.Equal(app.ID + "-icon.png", app.IconPath);
            Assert.True(System.IO.File.Exists(Path.Combine(Repository, "Icons", app.IconPath)));
        }

        [Fact]
        public void AddAppsToLibraryCopiesTheChosenScannedApps()
        {
            LayOutStartMenu();
            GameData scanned = Library("AppLibrary.json").Games.Single(x => x.Title == "Space Miner");

            Assert.True(manager.AddAppsToLibrary(new List<string> { scanned.ID }, Repository));

            GameData app = Library().Games.Single();
            // The chosen app is picked by its scanned ID, and its scanned launch path becomes the
            // exe path.
            Assert.Equal((scanned.ID, scanned.LaunchPath), (app.ID, app.ExePath));
            Assert.NotEqual(default(DateTime), app.DiscoverDate);
            Assert.True(System.IO.File.Exists(Path.Combine(Repository, "Covers", app.FanArtPath)));
        }

        [Fact]
        public void AddAppToLibraryAddsAnExeOnceWithACoverFromItsIcon()
        {
            string exe = CopyIconApp("Unknown Tool.exe");

            Assert.True(manager.AddAppToLibrary(exe, Repository));
            // The same exe with an upper-cased path still returns true but must not add a second
            // entry, as Single below requires.
            Assert.True(manager.AddAppToLibrary(exe.ToUpperInvariant(), Repository));

            GameData app = Library().Games.Single();
            Assert.Equal(("Unknown Tool", exe, true, AppStatus.Found), (app.Title, app.ExePath, app.ManuallyAdded, app.Status));
            Assert.Equal(app.ID + "-icon.png", app.FanArtPath);
            using (var cover = new Bitmap(Path.Combine(Repository, "Covers", app.FanArtPath)))
            {
                // The icon group's image, drawn in the middle of the cover.
                Assert.Equal(Color.FromArgb(200, 40, 160), cover.GetPixel(178, 250));
            }
            // The second colour is the icon's 200, 40, 160 written in hex: C8, 28, A0.
            Assert.Equal(("#FFFFFF", "#C828A0"), (app.FanArtColors.Item1.ToHex(), app.FanArtColors.Item2.ToHex()));
        }

        [Fact]
        public void UpdateAppsMetadataStepsThroughTheRetriesAndReportsEachFailure()
        {
            string exe = CopyIconApp("Space Miner.exe");
            var events = new TelemetryListener();
            // The telemetry client writes each event as one Trace line, which this listener
            // collects.
            Trace.Listeners.Add(events);
            try
            {
                // TheGamesDB is not running: each lookup fails.
                manager.AddAppToLibrary(exe, Repository);
                string id = Library().Games.Single().ID;
                // The first step is read right after the add, which has already made one failed
                // lookup.
                var steps = new List<MetadataStatus> { Library().Games.Single().MetadataStatus };
                for (int i = 0; i < 4; i++)
                {
                    Assert.True(manager.UpdateAppsMetadata(new List<string> { id }, Repository));
                    steps.Add(Library().Games.Single().MetadataStatus);
                }

                var specs = new[] { MetadataStatus.MetadataSpecsDownloadErrorRetry1, MetadataStatus.MetadataSpecsDownloadErrorRetry2, MetadataStatus.MetadataSpecsDownloadErrorRetry3, MetadataStatus.MetadataSpecsDownloadErrorMaxRetries };
                // Masking with the four flags keeps only the retry state: the add gives Retry1,
                // and the four updates give Retry2, Retry3, MaxRetries, then MaxRetries again.
                Assert.Equal(new List<MetadataStatus> { specs[0], specs[1], specs[2], specs[3], specs[3] }, steps.Select(x => x & (specs[0] | specs[1] | specs[2] | specs[3])));
                // Each line is cut just after "Error", at the index of ErrorRetry or ErrorMax plus
                // 5. Five attempts give only four events, so the update made at the maximum
                // reports nothing, and FailCount stops at 3.
                Assert.Equal(new[] { "Retry1, FailCount=1", "Retry2, FailCount=2", "Retry3, FailCount=3", "MaxRetries, FailCount=3" },
                    events.Lines.Select(x => x.Substring(x.IndexOf("ErrorRetry") > 0 ? x.IndexOf("ErrorRetry") + 5 : x.IndexOf("ErrorMax") + 5)));
                Assert.All(events.Lines, x => Assert.StartsWith("Telemetry GameMetaDataFailure: Title=Space Miner, FailReason=MetadataSpecsDownload", x));

                // Past the maximum no lookup is made, even with TheGamesDB back.
                using (TheGamesDB())
                {
                    manager.UpdateAppsMetadata(new List<string> { id }, Repository);
                }
                Assert.Null(Library().Games.Single().Genre);
            }
            finally
            {
                // Trace.Listeners is shared by the whole process, so the listener is removed even
                // on failure to keep other tests' lines out of it.
                Trace.Listeners.Remove(events);
            }
        }

        [Fact]
        public void IsApplicationPresentDropsAnAppWhoseFileIsGone()
        {
            string exe = CopyIconApp("Tool.exe");
            manager.AddAppToLibrary(exe, Repository);
            string id = Library().Games.Single().ID;

            // The check needs the exe on disk; once the exe is deleted, the call returns false and
            // also drops the entry from the library.
            Assert.True(manager.IsApplicationPresent(id, Repository));
            System.IO.File.Delete(exe);
            Assert.False(manager.IsApplicationPresent(id, Repository));
            Assert.Empty(Library().Games);
        }

        [Fact]
        public void DeleteAppRemovesTheEntryAndItsCover()
        {
            manager.AddAppToLibrary(CopyIconApp("Tool.exe"), Repository);
            GameData app = Library().Games.Single();
            string cover = Path.Combine(Repository, "Covers", app.FanArtPath);
            Assert.True(System.IO.File.Exists(cover));

            // Deleting removes both the library entry and the cover file under Repository/Covers.
            Assert.True(manager.DeleteApp(app.ID, Repository));
            Assert.Empty(Library().Games);
            Assert.False(System.IO.File.Exists(cover));
        }

        private string CopyIconApp(string name)
        {
            // Every test exe is a copy of the same IconApp.exe, so the apps differ only by file
            // name and place.
            return File(Path.Combine(Root, name), System.IO.File.ReadAllBytes(Path.Combine(TestData, "IconApp.exe")));
        }

        /// <summary>
        /// Shortcuts in the machine's and the user's Start Menu, of which "Space Miner" and "Tile
        /// Garden" are apps; discovers them and returns Space Miner's target.
        /// </summary>
        private string LayOutStartMenu()
        {
            string target = CopyIconApp("SpaceMiner.exe");
            // Builds the machine-wide Start Menu at its fixed Windows path, then the user's Start
            // Menu under the profile.
            string global = Folder(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs");
            string user = Folder(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), @"AppData\Roaming\Microsoft\Windows\Start Menu\Programs"));
            File(Path.Combine(global, "Games", "Space Miner.lnk"), Shortcut(target, "-windowed", Root));
            // Maps Space Miner.lnk to a localized name, which Discover is expected to report as
            // DisplayTitle.
            File(Path.Combine(global, "Games", "desktop.ini"), "[.ShellClassInfo]\r\n[LocalizedFileNames]\r\nSpace Miner.lnk=Mineur spatial\r\n");
            File(Path.Combine(global, "Games", "Uninstall Space Miner.lnk"), Shortcut(target, "", Root));
            File(Path.Combine(user, "Tile Garden.lnk"), Shortcut(CopyIconApp("TileGarden.exe"), "", Root));
            // Holds an indirect resource reference instead of a plain name, for which DisplayTitle
            // is expected to stay null.
            File(Path.Combine(user, "desktop.ini"), "[LocalizedFileNames]\r\nTile Garden.lnk=@%SystemRoot%\\system32\\shell32.dll,-22067\r\n");
            // These shortcuts point to a text file, to unins000.exe and to a Windows Installer
            // setup, and none of them is expected among the apps.
            File(Path.Combine(user, "Readme.lnk"), Shortcut(Path.Combine(Root, "readme.txt"), "", Root));
            File(Path.Combine(user, "Remove.lnk"), Shortcut(Path.Combine(Root, "unins000.exe"), "", Root));
            File(Path.Combine(user, "Repair.lnk"), Shortcut(@"C:\Windows\Installer\{1234}\setup.exe", "", Root));
            // The file is not a shortcut at all, yet Discover must still return true.
            File(Path.Combine(user, "Broken.lnk"), "not a shortcut");

            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            // Discover runs under the fr-FR UI culture, and the culture is restored afterwards
            // because it belongs to the thread, which may run other tests.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            try
            {
                Assert.True(manager.Discover(Repository));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = culture;
            }
            return target;
        }

        /// <summary>
        /// Keeps only WriteLine messages that start with Telemetry; Write is ignored, so other
        /// Trace output, such as the logger's, is dropped.
        /// </summary>
        private class TelemetryListener : TraceListener
        {
            public List<string> Lines { get; } = new List<string>();

            public override void Write(string message)
            {
            }

            public override void WriteLine(string message)
            {
                if (message.StartsWith("Telemetry"))
                {
                    Lines.Add(message);
                }
            }
        }
    }
}
