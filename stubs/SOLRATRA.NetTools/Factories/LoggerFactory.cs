// Stand-in for the maker's NetTools library: the shared logger, writing through Trace.
using System.Diagnostics;

namespace SOLRATRA.NetTools.Factories
{
    public static class LoggerFactory
    {
        public static ILogger LoggerInstance { get; } = new TraceLogger();

        private class TraceLogger : ILogger
        {
            public void WriteLine(string line)
            {
                Trace.WriteLine(line);
            }

            public void WriteError(string title, string details = null, string message = null)
            {
                Trace.WriteLine(string.Join(" ", new[] { "ERROR", title, details, message }));
            }
        }
    }
}
