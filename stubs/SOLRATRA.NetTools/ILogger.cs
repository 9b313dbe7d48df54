// Stand-in for the maker's NetTools library, which is not available here: only the members that
// the game library calls, written from those calls.
namespace SOLRATRA.NetTools
{
    /// <summary>
    /// Writes the library's log lines.
    /// </summary>
    public interface ILogger
    {
        void WriteLine(string line);
        void WriteError(string title, string details = null, string message = null);
    }
}
