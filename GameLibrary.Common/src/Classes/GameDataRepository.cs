using GameLibrary.Common.Enums;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace GameLibrary.Common.Classes
{
    /// <summary>
    /// The managers update one instance from several tasks at once, so every change is made under
    /// one lock.
    /// </summary>
    public class GameDataRepository : IGameDataRepository
    {
        /// <summary>
        /// Guards changes made through the methods below. Reading Games, as the manager's lookups
        /// by ID do, does not take this lock.
        /// </summary>
        private readonly object changing = new object();

        public List<GameData> Games { get; } = new List<GameData>();
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Not written to or read from JSON, so a loaded repository starts as unchanged.
        /// </summary>
        [JsonIgnore]
        public bool IsGameDataRepositoryChanged { get; private set; }

        /// <summary>
        /// Null is ignored.
        /// </summary>
        public void AddGameData(GameData gameData)
        {
            if (gameData == null)
            {
                return;
            }

            change(() =>
            {
                // This always reports a change. No check is made for an entry with the same ID
                // already being in the list.
                gameData.IsRecentlyAdded = true;
                Games.Add(gameData);
                return true;
            });
        }

        public void RemoveGameData(GameData gameData)
        {
            // Reports a change only when the entry was in the list. GameData does not override
            // Equals, so Remove matches the same instance, not an equal ID.
            change(() => Games.Remove(gameData));
        }

        public void UpdateStatus(GameData gameData, AppStatus status)
        {
            change(() => set(gameData.Status, status, x => gameData.Status = x));
        }

        public void UpdateMetadata(GameData gameData, MetadataStatus metadataStatus)
        {
            change(() => set(gameData.MetadataStatus, metadataStatus, x => gameData.MetadataStatus = x));
        }

        public void UpdateMetadata(GameData gameData, MetadataStatus metadataStatus, string fanArtUrl, string genre, string developer, DateTime releasedDate)
        {
            // Uses single | instead of || so every set runs. With || the remaining fields would be
            // skipped once one field changed.
            change(() => set(gameData.MetadataStatus, metadataStatus, x => gameData.MetadataStatus = x)
                | set(gameData.FanArtUrl, fanArtUrl, x => gameData.FanArtUrl = x)
                | set(gameData.Genre, genre, x => gameData.Genre = x)
                | set(gameData.Developer, developer, x => gameData.Developer = x)
                | set(gameData.ReleasedDate, releasedDate, x => gameData.ReleasedDate = x));
        }

        public void UpdateColors(GameData gameData, SerializableColor lightColor, SerializableColor darkColor)
        {
            change(() =>
            {
                // Compares the hex text because SerializableColor has no value equality. A null
                // colour adds nothing to the text, so (null, #FFFFFF) and (#FFFFFF, null) count as
                // equal.
                bool changed = gameData.FanArtColors == null || gameData.FanArtColors.Item1?.ToHex() + gameData.FanArtColors.Item2?.ToHex() != lightColor?.ToHex() + darkColor?.ToHex();
                // The tuple is replaced even when unchanged. Only the returned value decides the
                // flag.
                gameData.FanArtColors = Tuple.Create(lightColor, darkColor);
                return changed;
            });
        }

        public void ResetRecentlyAdded()
        {
            change(() =>
            {
                bool changed = false;
                foreach (GameData gameData in Games)
                {
                    changed |= set(gameData.IsRecentlyAdded, false, x => gameData.IsRecentlyAdded = x);
                }
                return changed;
            });
        }

        private void change(Func<bool> update)
        {
            lock (changing)
            {
                // |= keeps the flag set once any change has happened. Nothing in this class clears
                // it.
                IsGameDataRepositoryChanged |= update();
            }
        }

        /// <summary>
        /// Assigns only when the value differs, and reports whether it did. Strings compare by
        /// content, enums and dates by value.
        /// </summary>
        private static bool set<T>(T current, T value, Action<T> assign)
        {
            if (EqualityComparer<T>.Default.Equals(current, value))
            {
                return false;
            }
            assign(value);
            return true;
        }
    }
}
