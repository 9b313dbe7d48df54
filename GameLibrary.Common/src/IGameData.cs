using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using System;

namespace GameLibrary.Common
{
    /// <summary>
    /// A game or app of the library, as a provider reports it and as the library stores it.
    /// </summary>
    public interface IGameData
    {
        /// <summary>
        /// Read-only because it is derived from LaunchPath. It changes whenever LaunchPath does.
        /// </summary>
        string ID { get; }
        string Title { get; set; }
        string DisplayTitle { get; set; }
        string LaunchPath { get; set; }
        string LaunchArgs { get; set; }
        string LaunchWorkDir { get; set; }
        string ExePath { get; set; }
        string InstallPath { get; set; }
        string AppType { get; set; }
        Guid ProviderID { get; set; }
        string ProviderName { get; set; }
        string ProviderGameID { get; set; }
        string ProviderFanArtPath { get; set; }
        string FanArtPath { get; set; }
        string FanArtUrl { get; set; }
        Tuple<SerializableColor, SerializableColor> FanArtColors { get; set; }
        string IconPath { get; set; }
        string Genre { get; set; }
        string Developer { get; set; }
        DateTime ReleasedDate { get; set; }
        DateTime DiscoverDate { get; set; }
        bool ManuallyAdded { get; set; }
        bool IsRecentlyAdded { get; set; }
        AppStatus Status { get; set; }
        MetadataStatus MetadataStatus { get; set; }
        /// <summary>
        /// Returns null when no executable can be named.
        /// </summary>
        string GetExePath();
        /// <summary>
        /// The manager uses this, not GetExePath, for both icon and cover extraction.
        /// </summary>
        string GetExePathToExtractIcon();
    }
}
