/*
 * Sends a failed game metadata lookup as one "GameMetaDataFailure" telemetry event with the game's
 * title, a reason name and an attempt count. GameDiscoveryManager calls it whenever a metadata
 * status lacks Complete.
 */
using SOLRATRA.TelemetryClientWin32;
using GameLibrary.Common.Classes;
using GameLibrary.Common.Enums;
using System.Collections.Generic;

namespace GameLibrary.Domain.Classes
{
  public class GameLibTelemetryEventManager
  {
    public void SendGameMetaDataFailureTelemetryEvent(GameData gameData, MetadataStatus status)
    {
      string failReason = "";
      int failCount = 0;
      // A new telemetry client is created for each event.
      var telemetryClient = new TelemetryClientWin32();

      // Flags are tested in a fixed order (not found, then specs errors, then image errors), and
      // the first one present decides the single reason that is sent.
      if (status.HasFlag(MetadataStatus.GameInfoNotFound))
      {
        failReason = "GameInfoNotFound";
        failCount = 1;
      }
      else if (status.HasFlag(MetadataStatus.MetadataSpecsDownloadErrorMaxRetries))
      {
        // A max-retries status reports a count of 3, the same as Retry3.
        failReason = "MetadataSpecsDownloadErrorMaxRetries";
        failCount = 3;
      }
      else if (status.HasFlag(MetadataStatus.MetadataSpecsDownloadErrorRetry1))
      {
        failReason = "MetadataSpecsDownloadErrorRetry1";
        failCount = 1;
      }
      else if (status.HasFlag(MetadataStatus.MetadataSpecsDownloadErrorRetry2))
      {
        failReason = "MetadataSpecsDownloadErrorRetry2";
        failCount = 2;
      }
      else if (status.HasFlag(MetadataStatus.MetadataSpecsDownloadErrorRetry3))
      {
        failReason = "MetadataSpecsDownloadErrorRetry3";
        failCount = 3;
      }
      else if (status.HasFlag(MetadataStatus.MetadataImageDownloadErrorMaxRetries))
      {
        failReason = "MetadataImageDownloadErrorMaxRetries";
        failCount = 3;
      }
      else if (status.HasFlag(MetadataStatus.MetadataImageDownloadErrorRetry1)) // Retry 1
      {
        failReason = "MetadataImageDownloadErrorRetry1";
        failCount = 1;
      }
      else if (status.HasFlag(MetadataStatus.MetadataImageDownloadErrorRetry2)) // Retry 2
      {
        failReason = "MetadataImageDownloadErrorRetry2";
        failCount = 2;
      }
      else if (status.HasFlag(MetadataStatus.MetadataImageDownloadErrorRetry3)) // Retry 3
      {
        failReason = "MetadataImageDownloadErrorRetry3";
        failCount = 3;
      }
      else
      {
        // A status with none of the tested flags still sends an event, with count 1.
        failReason = "UnknownError";
        failCount = 1;
      }

      var telemetryParams = new Dictionary<string, string>();
      telemetryParams.Add("Title", gameData.Title);
      telemetryParams.Add("FailReason", failReason);
      telemetryParams.Add("FailCount", failCount.ToString());
      telemetryClient.TrackEvent("GameMetaDataFailure", telemetryParams);
    }
  }
}
