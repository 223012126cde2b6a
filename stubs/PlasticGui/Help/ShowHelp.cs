// Stand-in for PlasticGui's contextual help: the help a view shows in its help panel, with the actions it offers.
using Codice.Client.Common;

namespace PlasticGui.Help
{
    public interface IHelpPanel
    {
        void Show(ViewType viewType, string title, string text);
    }

    public interface IHelpView
    {
        void ShowHelp();
    }

    public class GuiHelp
    {
        public string Product { get; }

        GuiHelp(string product)
        {
            Product = product;
        }

        public static GuiHelp ForPlastic()
        {
            return new GuiHelp("Plastic");
        }
    }

    public static class ShowHelp
    {
        public static void ForLocks(GuiHelp guiHelp, IHelpPanel helpPanel, bool isCloud, bool isLocksViewOpen)
        {
            helpPanel?.Show(
                ViewType.LocksView,
                PlasticLocalization.GetString(PlasticLocalization.Name.LocksTabTitle),
                string.Format(LOCKS_HELP, guiHelp.Product, isCloud ? CLOUD_SERVER : LOCAL_SERVER));
        }

        const string LOCKS_HELP =
            "{0} locks an item when you check it out and a lock rule of the {1} matches it. " +
            "Release your own locks, or remove any lock, from this list.";
        const string CLOUD_SERVER = "cloud organization";
        const string LOCAL_SERVER = "server";
    }

    public static class OpenConfigureLockRulesPage
    {
        public static void Run(string server)
        {
            GuiMessage.ShowMessage(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConfigureLockRulesButton),
                string.Format(NOT_AVAILABLE, server),
                GuiMessage.GuiMessageType.Informational);
        }

        const string NOT_AVAILABLE =
            "The lock rules of {0} are configured in the server's web administration, which the local store " +
            "does not have.";
    }
}

namespace PlasticGui.Help.Actions
{
    public enum HelpAction
    {
        OpenConfigureLockRules,
        CloseView
    }
}
