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
        protected static readonly string TestData = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Files");
        private readonly List<string> createdPaths = new List<string>();
        private readonly List<Tuple<RegistryHive, string>> createdKeys = new List<Tuple<RegistryHive, string>>();

        protected TestSupport()
        {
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
            return File(path, Encoding.UTF8.GetBytes(content));
        }

        protected string File(string path, byte[] content)
        {
            path = Path.GetFullPath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            System.IO.File.WriteAllBytes(path, content);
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
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Default))
            using (RegistryKey subKey = baseKey.CreateSubKey(key))
            {
                subKey.SetValue(name, value);
            }
            createdKeys.Add(Tuple.Create(hive, key));
        }

        protected GameDataRepository Library(string name = "GameLibrary.json")
        {
            string path = Path.Combine(Repository, name);
            return System.IO.File.Exists(path) ? JsonConvert.DeserializeObject<GameDataRepository>(System.IO.File.ReadAllText(path)) : new GameDataRepository();
        }

        protected void SaveLibrary(params GameData[] games)
        {
            var repository = new GameDataRepository();
            repository.Games.AddRange(games);
            System.IO.File.WriteAllText(Path.Combine(Repository, "GameLibrary.json"), JsonConvert.SerializeObject(repository));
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
                writer.Write(new byte[76 - 24]);
                writer.Write((ushort)6);
                writer.Write(new byte[] { 4, 0, 0x1F, 0x50, 0, 0 });

                byte[] basePath = Encoding.ASCII.GetBytes(Path.GetDirectoryName(target) + "/\0");
                byte[] suffix = Encoding.ASCII.GetBytes(Path.GetFileName(target) + "\0");
                byte[] volumeId = { 17, 0, 0, 0, 3, 0, 0, 0, 0, 0, 0, 0, 16, 0, 0, 0, 0 };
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
                    writer.Write((ushort)value.Length);
                    writer.Write(Encoding.Unicode.GetBytes(value));
                }
                return stream.ToArray();
            }
        }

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
