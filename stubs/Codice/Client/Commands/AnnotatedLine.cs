// Stand-in for the Codice client commands: one annotated line of a file (annotate comes with its own issue).
namespace Codice.Client.Commands
{
    public class AnnotatedLine
    {
    }
}
