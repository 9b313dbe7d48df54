using GameLibrary.Common.Enums;
using System;

namespace GameLibrary.Common
{
    /// <summary>
    /// What a metadata lookup found for a title.
    /// </summary>
    public interface IGamesDBMetadata
    {
        MetadataStatus Status { get; set; }
        string FanArtUrl { get; set; }
        string Genre { get; set; }
        string Developer { get; set; }
        DateTime ReleasedDate { get; set; }
    }
}
