// Stand-in for the maker's telemetry client: the telemetry service is not rebuilt, so an event is
// written as one Trace line.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SOLRATRA.TelemetryClientWin32
{
    public class TelemetryClientWin32
    {
        public void TrackEvent(string eventName, IDictionary<string, string> parameters)
        {
            Trace.WriteLine($"Telemetry {eventName}: " + string.Join(", ", parameters.Select(p => $"{p.Key}={p.Value}")));
        }
    }
}
