/*
 * Reads a library JSON file into a GameDataRepository with Json.NET, reporting failure through the
 * return value instead of throwing.
 */
using SOLRATRA.NetTools;
using SOLRATRA.NetTools.Factories;
using GameLibrary.Common;
using GameLibrary.Common.Classes;
using Newtonsoft.Json;
using System;
using System.IO;

namespace GameLibrary.Domain.Classes
{
    public class GameDataRepositoryReader : IGameDataRepositoryReader
    {
        //fields
        private static readonly ILogger logger = LoggerFactory.LoggerInstance;

        /// <summary>
        /// The out repository is never null: it starts as an empty instance and is replaced only by
        /// a successful deserialization.
        /// </summary>
        public bool Load(string libraryPath, out IGameDataRepository gameDataRepository)
        {
            logger?.WriteLine($"GameDataRepositoryReader.Load: libraryPath {libraryPath}");
            gameDataRepository = new GameDataRepository();
            if (!File.Exists(libraryPath)) { return false; }

            try
            {
                //read the library
                string json;
                using (StreamReader inputStream = new StreamReader(libraryPath))
                {
                    json = inputStream.ReadToEnd();
                    inputStream.Close();
                }
                if (string.IsNullOrEmpty(json))
                {
                    logger?.WriteLine($"GameDataRepositoryReader.Load libraryPath {libraryPath} content is null or empty");
                    return false;
                }
                // Content that starts with a NUL character, as in a zero-filled file, is rejected
                // before parsing.
                if (json[0] == '\0')
                {
                    logger?.WriteLine($"GameDataRepositoryReader.Load libraryPath {libraryPath} content[0] is null");
                    return false;
                }

                // JSON that is literally null deserializes to null, which is handled below.
                gameDataRepository = JsonConvert.DeserializeObject<GameDataRepository>(json);
                if (gameDataRepository == null)
                {
                    logger?.WriteLine($"GameDataRepositoryReader.Load libraryPath {libraryPath} deserialization failed");
                    gameDataRepository = new GameDataRepository();
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Read and parse errors are logged and reported as false, leaving the empty
                // repository in place.
                logger?.WriteError("GameDataRepositoryReader.Load Error", null, ex.ToString());
                return false;
            }

            return true;
        }
    }
}
