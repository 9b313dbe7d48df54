using GameLibrary.Common.Enums;
using System;

namespace GameLibrary.Common.Classes
{
    /// <summary>
    /// A lookup result. The manager treats a missing result like Status Undefined.
    /// </summary>
    public class GamesDBMetadata : IGamesDBMetadata
    {
        public MetadataStatus Status { get; set; }
        public string FanArtUrl { get; set; }
        public string Genre { get; set; }
        public string Developer { get; set; }
        public DateTime ReleasedDate { get; set; }
    }
}
