// Stand-in for the Codice client commands: launches an external or built-in tool with a command line.
namespace Codice.Client.Commands
{
    public interface IToolLauncher
    {
        bool Launch(string tool, string arguments, string fileExtensions);
    }
}
