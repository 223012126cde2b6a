// Stand-in for the Codice model: an item an operation could not process, and why.
namespace Codice.CM.Common
{
    public class ErrorMessage
    {
        public string Path { get; }
        public string Error { get; }

        public ErrorMessage(string path, string error)
        {
            Path = path;
            Error = error;
        }
    }
}
