// Stand-in for PlasticGui's contextual help: a view that shows its help, the actions the help offers, and the lock
// rules page, which lives in the server's web administration that the local store does not have.
using Codice.Client.Common;
using Codice.CM.Common;

namespace PlasticGui.Help
{
    public interface IHelpView
    {
        void ShowHelp();
    }

    public static class OpenConfigureLockRulesPage
    {
        public static void Run(WorkspaceInfo wkInfo, IPlasticAPI api)
        {
            Run(api.GetRepositorySpec(wkInfo).Server);
        }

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
        CloseView,
        MergeButton,
        ConfigureWorkspaceButton,
        ConfigureLocksButton,
        LocksButton,
        SearchFilesButton,
        SearchAbility,
        Options,
        ClearFilter,
        OpenConfigureLockRulesPage,
        AddIgnoreRulesForUnity,
        AddIgnoreRulesForVS
    }
}
