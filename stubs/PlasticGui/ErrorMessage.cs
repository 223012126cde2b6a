// Stand-in for the GUI logic library: an error an operation met on a path.
namespace PlasticGui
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
