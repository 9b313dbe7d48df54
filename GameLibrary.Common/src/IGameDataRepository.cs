using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using System;
using System.Collections.Generic;

namespace GameLibrary.Common
{
    /// <summary>
    /// A library of games, saved as one JSON file. Every method that changes something sets
    /// IsGameDataRepositoryChanged.
    /// </summary>
    public interface IGameDataRepository
    {
        /// <summary>
        /// Editing entries or the list directly does not set IsGameDataRepositoryChanged.
        /// </summary>
        List<GameData> Games { get; }
        DateTime LastUpdate { get; set; }
        bool IsGameDataRepositoryChanged { get; }
        /// <summary>
        /// Does not check for an existing ID, so callers look the ID up first.
        /// </summary>
        void AddGameData(GameData gameData);
        void RemoveGameData(GameData gameData);
        void UpdateStatus(GameData gameData, AppStatus status);
        void UpdateMetadata(GameData gameData, MetadataStatus metadataStatus);
        void UpdateMetadata(GameData gameData, MetadataStatus metadataStatus, string fanArtUrl, string genre, string developer, DateTime releasedDate);
        void UpdateColors(GameData gameData, SerializableColor lightColor, SerializableColor darkColor);
        void ResetRecentlyAdded();
    }
}
