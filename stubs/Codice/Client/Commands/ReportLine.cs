// Stand-in for the client commands' update report: a path an update couldn't write, with the severity and the error.
namespace Codice.Client.Commands
{
    public enum UpdateFlags
    {
        None,
        Forced
    }

    public class ReportLine
    {
        public string ItemPath { get; }
        public string Severity { get; }
        public string Message { get; }

        public ReportLine(string itemPath, string severity, string message)
        {
            ItemPath = itemPath;
            Severity = severity;
            Message = message;
        }
    }
}
