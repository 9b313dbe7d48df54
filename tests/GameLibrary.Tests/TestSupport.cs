/*
 * Gives each test a fresh temporary Root holding a repository folder, plus helpers that create
 * files, folders and registry values and record them. Dispose deletes the recorded registry keys
 * first and then the recorded paths in reverse order. Other helpers read and write
 * GameLibrary.json with Json.NET, swap the shipped PredefinedGames.json for the length of an
 * action, run the local TheGamesDB server, and build the byte images of a shortcut, a Steam
 * manifest and appinfo.vdf.
 */
using GameLibrary.Common.Classes;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameLibrary.Tests
{
    /// <summary>
    /// A test's own folders, files and registry keys, laid out under the names the code builds and
    /// removed afterwards.
    /// </summary>
    public abstract class TestSupport : IDisposable
    {
        /// <summary>
        /// The Files folder beside the test binaries, holding cover.png and IconApp.exe.
        /// </summary>
        protected static readonly string TestData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files");
        private readonly List<string> createdPaths = new List<string>();
        private readonly List<Tuple<RegistryHive, string>> createdKeys = new List<Tuple<RegistryHive, string>>();

        protected TestSupport()
        {
            // A new GUID per instance keeps each test's files apart. Root is recorded first, so
            // the reversed cleanup deletes it last, after anything recorded outside it.
            Root = Path.Combine(Path.GetTempPath(), "GameLibraryTests", Guid.NewGuid().ToString("N"));
            Repository = Directory.CreateDirectory(Path.Combine(Root, "repository")).FullName;
            createdPaths.Add(Root);
        }

        protected string Root { get; }
        protected string Repository { get; }

        /// <summary>
        /// Creates a file (and its folder) with the given content and removes it afterwards.
        /// </summary>
        protected string File(string path, string content = "")
        {
            // GetBytes writes no byte order mark, so text files hold exactly the given characters.
            return File(path, Encoding.UTF8.GetBytes(content));
        }

        protected string File(string path, byte[] content)
        {
            // The full path is returned, so tests compare against the same normalized form the
            // code under test produces.
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, content);
            // Only the file is recorded, so parent folders created here are removed only when they
            // lie inside a recorded folder.
            createdPaths.Add(path);
            return path;
        }

        protected string Folder(string path)
        {
            path = Directory.CreateDirectory(path).FullName;
            createdPaths.Add(path);
            return path;
        }

        protected void RegistryValue(RegistryHive hive, string key, string name, string value)
        {
            // RegistryView.Default follows the process's bitness. Writing under LocalMachine needs
            // rights to create keys there.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey subKey = baseKey.CreateSubKey(key))
            {
                subKey.SetValue(name, value);
            }
            // A key may be recorded more than once; Dispose deletes it without throwing when it is
            // already gone.
            createdKeys.Add(Tuple.Create(hive, key));
        }

        protected GameDataRepository Library(string name = "GameLibrary.json")
        {
            string path = Path.Combine(Repository, name);
            // A missing file reads as an empty repository, so a test can check for no games before
            // anything is saved.
            return System.IO.File.Exists(path) ? JsonConvert.DeserializeObject<GameDataRepository>(System.IO.File.ReadAllText(path)) : new GameDataRepository();
        }

        protected void SaveLibrary(params GameData[] games)
        {
            var repository = new GameDataRepository();
            repository.Games.AddRange(games);
            // This writes with JsonConvert directly, without going through
            // GameDataRepositoryWriter.
            System.IO.File.WriteAllText(Path.Combine(Repository, "GameLibrary.json"), JsonConvert.SerializeObject(repository));
        }

        /// <summary>
        /// Runs the action while the predefined game list beside the plug-in holds the given games.
        /// </summary>
        protected static void WithPredefinedGames(string gamesJson, Action action)
        {
            string list = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PredefinedGames.json");
            // The file must already exist beside the binaries; its content is put back in finally
            // even when the action throws.
            string shipped = System.IO.File.ReadAllText(list);
            try
            {
                // gamesJson is one or more comma-separated objects, placed inside the Games array.
                System.IO.File.WriteAllText(list, $"{{\"Games\":[{gamesJson}]}}");
                action();
            }
            finally
            {
                System.IO.File.WriteAllText(list, shipped);
            }
        }

        /// <summary>
        /// The TheGamesDB stand-in at the address of the tests' App.config, until disposed; its own
        /// data unless another folder is given.
        /// </summary>
        protected static IDisposable TheGamesDB(string dataFolder = null)
        {
            // The address must match the tests' App.config. Without a folder, the server serves
            // the data folder beside the binaries.
            var server = new TheGamesDB.TheGamesDBServer("127.0.0.1:8766", dataFolder ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            server.Start();
            return new Stopper(server.Stop);
        }

        /// <summary>
        /// Turns the server's Stop into Dispose so a using block ends the server.
        /// </summary>
        private class Stopper : IDisposable
        {
            private readonly Action stop;

            public Stopper(Action stop)
            {
                this.stop = stop;
            }

            public void Dispose()
            {
                stop();
            }
        }

        /// <summary>
        /// A shortcut in the Shell Link form: header, a one-item ID list, LinkInfo whose local base
        /// path and common path suffix make the target, then the working folder and arguments.
        /// </summary>
        protected static byte[] Shortcut(string target, string arguments, string workingDirectory)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(0x4C);
                writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
                writer.Write(0x01 | 0x02 | 0x10 | 0x20 | 0x80);
                // The int, GUID and flags already written take 24 bytes, so these zero bytes pad
                // the header to 76.
                writer.Write(new byte[76 - 24]);
                // The ID list size, matching the six bytes written next.
                writer.Write((ushort)6);
                writer.Write(new byte[] { 4, 0, 0x1F, 0x50, 0, 0 });

                // For C:\x\Shortcut.exe, split is 5, giving the base path C:\x\ and the suffix
                // Shortcut.exe.
                int split = target.LastIndexOfAny(new[] { '/', '\\' }) + 1;
                // Encoding.ASCII turns any non-ASCII character into ?, so the target path must be
                // ASCII to come back unchanged.
                byte[] basePath = Encoding.ASCII.GetBytes(target.Substring(0, split) + "\0");
                byte[] suffix = Encoding.ASCII.GetBytes(target.Substring(split) + "\0");
                byte[] volumeId = { 17, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 16, 0, 0, 0, 0 };
                // The seven ints here take 0x1C bytes, so the volume ID starts at 0x1C, the base
                // path 17 bytes later and the suffix after the base path; the first int is the
                // total of all of them.
                writer.Write(0x1C + volumeId.Length + basePath.Length + suffix.Length);
                writer.Write(0x1C);
                writer.Write(1);
                writer.Write(0x1C);
                writer.Write(0x1C + volumeId.Length);
                writer.Write(0);
                writer.Write(0x1C + volumeId.Length + basePath.Length);
                writer.Write(volumeId);
                writer.Write(basePath);
                writer.Write(suffix);

                foreach (string value in new[] { workingDirectory, arguments })
                {
                    // Each string is prefixed with its character count, not its byte count, and
                    // has no terminator. The working folder comes before the arguments.
                    writer.Write((ushort)value.Length);
                    writer.Write(Encoding.Unicode.GetBytes(value));
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Steam at Root/steam with a manifest, an installed exe and an appinfo.vdf entry per game.
        /// </summary>
        protected string LayOutSteam(params (string id, string name, string type)[] games)
        {
            // steam is Root\steam, so the cache written at the end lands in steam\appcache.
            string steam = Folder(Path.Combine(Root, "steam"));
            Folder(Path.Combine(steam, "steamapps"));
            RegistryValue(RegistryHive.CurrentUser, @"SOFTWARE\Valve\Steam", "SteamPath", steam);
            foreach (var game in games)
            {
                File(Path.Combine(steam, "steamapps", $"appmanifest_{game.id}.acf"), Manifest(game.id, game.name));
                // Each game's exe is a copy of IconApp.exe, which gives the icon fallback a real
                // icon to draw.
                File(Path.Combine(Path.Combine(steam, "steamapps") + $"\\common\\{game.name}", "bin\\game.exe"), System.IO.File.ReadAllBytes(Path.Combine(TestData, "IconApp.exe")));
            }
            File(Path.Combine(Root, "steam\\appcache\\appinfo.vdf"), AppInfo(games.Select(x => (x.id, x.type)).ToArray()));
            return steam;
        }

        protected static string Manifest(string id, string name)
        {
            // installdir equals the name, so each game's folder is steamapps\common\{name}.
            return $"\"AppState\"\n{{\n\t\"appid\"\t\t\"{id}\"\n\t\"name\"\t\t\"{name}\"\n\t\"installdir\"\t\t\"{name}\"\n}}\n";
        }

        /// <summary>
        /// The binary appinfo.vdf: a header, then per app its id, 45 bytes and a string, then its
        /// key/value tree (common/type, config/launch/0/executable and arguments).
        /// </summary>
        protected static byte[] AppInfo(params (string id, string type)[] apps)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(new byte[] { 0x27, (byte)'D', (byte)'V', 0x07, 1, 0, 0, 0 });
                // text writes UTF-8 with a zero terminator; key writes a type byte followed by its
                // name.
                Action<string> text = value => writer.Write(Encoding.UTF8.GetBytes(value + "\0"));
                Action<byte, string> key = (type, name) => { writer.Write(type); text(name); };
                foreach (var app in apps)
                {
                    // The id must be numeric; anything else throws here.
                    writer.Write(uint.Parse(app.id));
                    writer.Write(new byte[45]);
                    text("");
                    key(0, "common"); key(1, "type"); text(app.type); writer.Write((byte)8);
                    key(0, "config"); key(0, "launch"); key(0, "0");
                    // Every app gets the same executable and arguments, which is why each Steam
                    // game resolves to bin\game.exe with the same launch arguments.
                    key(1, "executable"); text("bin/game.exe");
                    key(1, "arguments"); text("-steam -fullscreen");
                    writer.Write(new byte[] { 8, 8, 8, 8, 0 });
                }
                writer.Write(0u);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Registry keys go first. Paths are then deleted newest first, so files and inner folders
        /// go before Root; a path already deleted by the test or with its folder fails both checks
        /// and is skipped.
        /// </summary>
        public void Dispose()
        {
            foreach (var key in createdKeys)
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(key.Item1, RegistryView.Default))
                {
                    baseKey.DeleteSubKeyTree(key.Item2, false);
                }
            }

            foreach (string path in Enumerable.Reverse(createdPaths))
            {
                if (Directory.Exists(path))
                {
                    Directory.Delete(path, true);
                }
                else if (System.IO.File.Exists(path))
                {
                    System.IO.File.Delete(path);
                }
            }
        }
    }
}
