using System;

namespace GameLibrary.Common.Enums
{
    /// <summary>
    /// State of a game's metadata and cover. Success, FanArt and Error are the results of a
    /// metadata lookup; the other flags are stored with the game.
    /// </summary>
    [Flags]
    public enum MetadataStatus
    {
        None = 0,
        Undefined = None,
        Success = 1 << 0,
        FanArt = 1 << 1,
        Error = 1 << 2,
        Complete = 1 << 3,
        Processed = Complete,
        GameInfoNotFound = 1 << 4,
        MetadataSpecsDownloadErrorRetry1 = 1 << 5,
        MetadataSpecsDownloadErrorRetry2 = 1 << 6,
        MetadataSpecsDownloadErrorRetry3 = 1 << 7,
        MetadataSpecsDownloadErrorMaxRetries = 1 << 8,
        /// <summary>
        /// A cover was stored.
        /// </summary>
        DoneGetItOldWay = 1 << 9,
        PartialMetadata = DoneGetItOldWay,
        ImageDownloaded = DoneGetItOldWay,
        DoneGetItOldWayNotHightQualityMustTryToGetHQ = 1 << 10,
        DoneGetItOldWayNotHightQualityCannotTryTogetHQ = 1 << 11,
        ImageErrors = 1 << 12,
        MetadataImageDownloadErrorRetry1 = 1 << 13,
        MetadataImageDownloadErrorRetry2 = 1 << 14,
        MetadataImageDownloadErrorRetry3 = 1 << 15,
        MetadataImageDownloadErrorMaxRetries = 1 << 16,
        NotScrapeableMetadata = 1 << 17
    }
}
