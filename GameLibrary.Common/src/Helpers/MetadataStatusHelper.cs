using GameLibrary.Common.Enums;

namespace GameLibrary.Common.Helpers
{
    /// <summary>
    /// The retry rules of a game's metadata and cover downloads. Each retry flag moves one step
    /// at a time, one of them set at once, until the maximum.
    /// </summary>
    public static class MetadataStatusHelper
    {
        /// <summary>
        /// Order matters: nextStep moves to the next element, and the last element is the cap.
        /// </summary>
        private static readonly MetadataStatus[] specsRetrySteps =
        {
            MetadataStatus.MetadataSpecsDownloadErrorRetry1,
            MetadataStatus.MetadataSpecsDownloadErrorRetry2,
            MetadataStatus.MetadataSpecsDownloadErrorRetry3,
            MetadataStatus.MetadataSpecsDownloadErrorMaxRetries
        };

        private static readonly MetadataStatus[] imageRetrySteps =
        {
            MetadataStatus.MetadataImageDownloadErrorRetry1,
            MetadataStatus.MetadataImageDownloadErrorRetry2,
            MetadataStatus.MetadataImageDownloadErrorRetry3,
            MetadataStatus.MetadataImageDownloadErrorMaxRetries
        };

        public static MetadataStatus UpdateMetadataSpecsDownload(this MetadataStatus status, MetadataStatus result)
        {
            if (result.HasFlag(MetadataStatus.Success) || result.HasFlag(MetadataStatus.FanArt))
            {
                // Success or fan art ends the specs retries for good, because Complete makes
                // CanRetryMetadataSpecsDownload false.
                return clearSteps(status, specsRetrySteps) | MetadataStatus.Complete;
            }

            if (result.HasFlag(MetadataStatus.Error))
            {
                // Error is checked after Success, so a result with both flags counts as a success.
                return nextStep(status, specsRetrySteps);
            }

            // Any other result, such as Undefined, leaves the status unchanged, so the download is
            // tried again next time.
            return status;
        }

        public static bool CanRetryMetadataSpecsDownload(this MetadataStatus status)
        {
            return (status & (MetadataStatus.Complete | MetadataStatus.GameInfoNotFound | MetadataStatus.MetadataSpecsDownloadErrorMaxRetries)) == MetadataStatus.None;
        }

        public static MetadataStatus UpdateMetadataImageDownload(this MetadataStatus status, MetadataStatus result)
        {
            if (result.HasFlag(MetadataStatus.DoneGetItOldWay))
            {
                // & binds tighter than |, so ImageErrors is cleared before the done bit is added.
                return clearSteps(status, imageRetrySteps) & ~MetadataStatus.ImageErrors | MetadataStatus.DoneGetItOldWay;
            }

            if (result.HasFlag(MetadataStatus.ImageErrors))
            {
                // ImageErrors stays set from the first failure until a download succeeds.
                return nextStep(status, imageRetrySteps) | MetadataStatus.ImageErrors;
            }

            return status;
        }

        public static bool CanRetryMetadataImageDownload(this MetadataStatus status)
        {
            return (status & (MetadataStatus.DoneGetItOldWay | MetadataStatus.MetadataImageDownloadErrorMaxRetries)) == MetadataStatus.None;
        }

        private static MetadataStatus clearSteps(MetadataStatus status, MetadataStatus[] steps)
        {
            foreach (MetadataStatus step in steps)
            {
                status &= ~step;
            }
            return status;
        }

        /// <summary>
        /// None gives the first step; the last step stays.
        /// </summary>
        private static MetadataStatus nextStep(MetadataStatus status, MetadataStatus[] steps)
        {
            // FindLastIndex gives -1 when no step is set. For example, with Retry2 set the index
            // is 1, so the next step is Retry3 at index 2.
            int current = System.Array.FindLastIndex(steps, step => status.HasFlag(step));
            return clearSteps(status, steps) | steps[System.Math.Min(current + 1, steps.Length - 1)];
        }
    }
}
