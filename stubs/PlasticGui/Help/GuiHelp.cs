// Stand-in for PlasticGui's contextual help: the product's help, the user's actions it learns from, and when a view
// shows it (the view is empty and not filtered).
using System;
using System.Collections.Generic;

using Codice.CM.Common;

using AppUiFramework.Help;

namespace PlasticGui.Help
{
    public class GuiHelp
    {
        public static GuiHelp ForPlastic()
        {
            return new GuiHelp();
        }

        public static GuiHelp ForGluon()
        {
            return new GuiHelp();
        }

        public bool NotifyPossibleFrustration(ViewType viewType, string action, DateTime utcTime)
        {
            string key = viewType + ":" + action;
            bool result = mLastActions.TryGetValue(key, out DateTime last) &&
                utcTime - last < FRUSTRATION_INTERVAL;
            mLastActions[key] = utcTime;
            return result;
        }

        readonly Dictionary<string, DateTime> mLastActions = new Dictionary<string, DateTime>();

        static readonly TimeSpan FRUSTRATION_INTERVAL = TimeSpan.FromSeconds(2);
    }

    public class GuiHelpEvents
    {
        public void AddGuiEvent(string eventName, DateTime time)
        {
            lock (mLastTimes)
            {
                mLastTimes[eventName] = time;
            }
        }

        readonly Dictionary<string, DateTime> mLastTimes = new Dictionary<string, DateTime>();
    }

    public static class ShowHelp
    {
        public static void ForQueryView(
            WorkspaceInfo wkInfo,
            GuiHelp guiHelp,
            ViewType viewType,
            int itemsCount,
            string filterString,
            string query,
            HelpPanel helpPanel,
            bool bIsGluon)
        {
            if (helpPanel == null)
                return;

            helpPanel.IsVisible = itemsCount == 0 && string.IsNullOrEmpty(filterString);
        }

        public static void ForCheckinView(
            GuiHelpEvents guiHelpEvents,
            GuiHelp guiHelp,
            WorkspaceInfo wkInfo,
            Codice.Client.BaseCommands.WorkspaceStatusResult statusResult,
            Codice.Client.Commands.WorkspaceStatusOptions options,
            string filterString,
            int changesCount,
            HelpPanel helpPanel,
            bool bIsHelpRequested)
        {
            if (helpPanel == null)
                return;

            helpPanel.IsVisible = bIsHelpRequested || (changesCount == 0 && string.IsNullOrEmpty(filterString));
        }

        public static void ForLocks(GuiHelp guiHelp, HelpPanel helpPanel, bool isCloud, bool isLocksViewOpen)
        {
            helpPanel?.Show(
                ViewType.LocksView,
                PlasticLocalization.GetString(PlasticLocalization.Name.LocksTabTitle),
                string.Format(LOCKS_HELP, isCloud ? CLOUD_SERVER : LOCAL_SERVER));
        }

        const string LOCKS_HELP =
            "An item is locked when you check it out and a lock rule of the {0} matches it. " +
            "Release your own locks, or remove any lock, from this list.";
        const string CLOUD_SERVER = "cloud organization";
        const string LOCAL_SERVER = "server";
    }
}
