using GameLibrary.Common.Enums;
using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace GameLibrary.Common.Classes
{
    public class GameData : IGameData
    {
        /// <summary>
        /// Derived from the launch path, ignoring case, so the same game gets the same ID in every
        /// run and from every provider. It is saved with the library but never read back.
        /// </summary>
        public string ID
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes((LaunchPath ?? string.Empty).ToLowerInvariant()))).ToString();
                }
            }
        }

        public string Title { get; set; }
        public string DisplayTitle { get; set; }
        public string LaunchPath { get; set; }
        public string LaunchArgs { get; set; }
        public string LaunchWorkDir { get; set; }
        public string ExePath { get; set; }
        public string InstallPath { get; set; }
        public string AppType { get; set; }
        public Guid ProviderID { get; set; }
        public string ProviderName { get; set; }
        public string ProviderGameID { get; set; }
        public string ProviderFanArtPath { get; set; }
        public string FanArtPath { get; set; }
        public string FanArtUrl { get; set; }
        public Tuple<SerializableColor, SerializableColor> FanArtColors { get; set; }
        public string IconPath { get; set; }
        public string Genre { get; set; }
        public string Developer { get; set; }
        public DateTime ReleasedDate { get; set; }
        public DateTime DiscoverDate { get; set; }
        public bool ManuallyAdded { get; set; }
        public bool IsRecentlyAdded { get; set; }
        public AppStatus Status { get; set; }
        public MetadataStatus MetadataStatus { get; set; }

        /// <summary>
        /// The exe path when set, else the launch path when it names an .exe file, else null.
        /// </summary>
        public string GetExePath()
        {
            if (!string.IsNullOrEmpty(ExePath))
            {
                return ExePath;
            }

            return !string.IsNullOrEmpty(LaunchPath) && Regex.IsMatch(LaunchPath, @"\.exe$", RegexOptions.IgnoreCase) ? LaunchPath : null;
        }

        public string GetExePathToExtractIcon()
        {
            return GetExePath();
        }
    }
}
