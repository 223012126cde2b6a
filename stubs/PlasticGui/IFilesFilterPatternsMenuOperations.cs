// Stand-in for the GUI logic library: the operation of a view's "filter" menu, a pattern of the selected paths added
// to (or removed from) one of the workspace's rules files.
using Codice.Client.BaseCommands;

namespace PlasticGui
{
    public interface IFilesFilterPatternsMenuOperations
    {
        void AddFilesFilterPatterns(FilterTypes type, FilterActions action, FilterOperationType operation);
    }
}
