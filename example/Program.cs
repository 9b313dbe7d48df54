/*
 * Runs discovery from the command line. Given one repository folder, it creates the folder if
 * needed and runs game discovery, then app discovery, into it. It then reads GameLibrary.json and
 * AppLibrary.json back and prints the count and each entry of both. A wrong argument count prints
 * the usage and returns 2; otherwise the program returns 0.
 */
using GameLibrary.Common.Classes;
using GameLibrary.Domain.Factories;
using Newtonsoft.Json;
using System;
using System.IO;

namespace GameLibrary.Example
{
    /// <summary>
    /// Discovers the games and apps of this machine into a repository folder, then prints both
    /// libraries.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("Usage: GameLibrary.Example.exe <repository folder>");
                return 2;
            }

            string repositoryPath = Path.GetFullPath(args[0]);
            Directory.CreateDirectory(repositoryPath);

            GameDiscoveryManagerFactory.NewGameDiscoveryManager().Discover(repositoryPath);
            AppDiscoveryManagerFactory.NewAppDiscoveryManager().Discover(repositoryPath);

            foreach (string library in new[] { "GameLibrary.json", "AppLibrary.json" })
            {
                string libraryPath = Path.Combine(repositoryPath, library);
                // A library file that discovery did not write is shown as zero entries.
                var repository = File.Exists(libraryPath) ? JsonConvert.DeserializeObject<GameDataRepository>(File.ReadAllText(libraryPath)) : new GameDataRepository();
                Console.WriteLine($"{library}: {repository.Games.Count} entries");
                foreach (GameData game in repository.Games)
                {
                    Console.WriteLine($"  {game.Title} | provider: {game.ProviderName} | status: {game.Status} | cover: {game.FanArtPath}");
                }
            }

            return 0;
        }
    }
}
