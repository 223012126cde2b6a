// Stand-in for GluonGui's workspace explorer: what the explorer computes once per refresh for its columns (folder sizes).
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

        public CalculatedSizes GetCalculatedSizes()
        {
            return mCalculatedSizes;
        }

        CalculatedSizes mCalculatedSizes;
    }
}
