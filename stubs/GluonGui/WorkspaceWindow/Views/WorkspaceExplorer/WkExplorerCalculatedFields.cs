// Stand-in for GluonGui's workspace explorer: what the explorer computes once per refresh for its columns (folder sizes,
// the items' status on disk).
namespace GluonGui.WorkspaceWindow.Views.WorkspaceExplorer
{
    public class WkExplorerCalculatedFields
    {
        public static WkExplorerCalculatedFields BuildForConfigurationMode(CalculatedSizes calculatedSizes)
        {
            WkExplorerCalculatedFields result = new WkExplorerCalculatedFields();
            result.mCalculatedSizes = calculatedSizes;
            return result;
        }

        public static WkExplorerCalculatedFields BuildForExplorerMode(
            Explorer.StatusLoader statusLoader, CalculatedSizes calculatedSizes)
        {
            WkExplorerCalculatedFields result = BuildForConfigurationMode(calculatedSizes);
            result.mStatusLoader = statusLoader;
            return result;
        }

        public Explorer.StatusLoader GetStatusLoader()
        {
            return mStatusLoader;
        }

        public CalculatedSizes GetCalculatedSizes()
        {
            return mCalculatedSizes;
        }

        CalculatedSizes mCalculatedSizes;
        Explorer.StatusLoader mStatusLoader;
    }
}
