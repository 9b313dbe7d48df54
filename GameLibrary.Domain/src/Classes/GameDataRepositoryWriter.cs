/*
 * Serializes a repository with Json.NET and overwrites the library file, letting only one save run
 * at a time across all writer instances.
 */
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using GameLibrary.Common;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading;

namespace GameLibrary.Domain.Classes
{
    public class GameDataRepositoryWriter : IGameDataRepositoryWriter
    {
        //fields
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;
        /// <summary>
        /// Static lock shared by every instance, so saves to any library path run one after
        /// another.
        /// </summary>
        private static readonly object savingData = new object();

        public bool Save(string libraryPath, IGameDataRepository gameDataRepository)
        {
            // Waits at most 2000 ms for the lock; on timeout it returns false without writing or
            // logging.
            if (!Monitor.TryEnter(savingData, 2000))
            {
                return false;
            }

            try
            {
                logger?.WriteLine($"GameDataRepositoryWriter.Save: outputLibraryPath {libraryPath}");
                if (gameDataRepository == null)
                {
                    logger?.WriteLine($"GameDataRepositoryWriter.Save outputLibraryPath {libraryPath} gameDataRepository is null");
                    return false;
                }

                //serialize the library and save it to file
                string json = JsonConvert.SerializeObject(gameDataRepository);
                if (string.IsNullOrEmpty(json))
                {
                    logger?.WriteLine($"GameDataRepositoryWriter.Save outputLibraryPath {libraryPath} serialization failed - content is null or empty");
                    return false;
                }
                // Matches the reader's check, so a file that begins with NUL is never written.
                if (json[0] == '\0')
                {
                    logger?.WriteLine($"GameDataRepositoryWriter.Save outputLibraryPath {libraryPath} serialization failed - content[0] is null");
                    return false;
                }

                // Passing false opens the file for overwriting, so the previous content is
                // replaced.
                using (StreamWriter outputStream = new StreamWriter(libraryPath, false))
                {
                    outputStream.Write(json);
                    outputStream.Flush();
                    outputStream.Close();
                }
            }
            catch (Exception ex)
            {
                logger?.WriteError("GameDataRepositoryWriter.Save Error", null, ex.ToString());
                return false;
            }
            finally
            {
                // Reached only after the lock was taken, including on the early returns inside
                // try, so the lock is always released.
                Monitor.Exit(savingData);
            }

            return true;
        }
    }
}
