/*
 * Adds a ShelvedChangesNotificationPanel property to WorkspaceTopbar using a C# extension block.
 * The first read creates the panel, docks it right and inserts it as the topbar's first child. A
 * ConditionalWeakTable then returns that same panel on later reads, and the table does not keep
 * the topbar alive.
 */
using System.Runtime.CompilerServices;

using Avalonia.Controls;
using Avalonia.Layout;

using PlasticAvalonia.WorkspaceWindow.Topbar;

using GluonAvalonia.WorkspaceWindow.Topbar;

namespace GluonAvalonia.WorkspaceWindow
{
    internal static class WorkspaceTopbarShelvedChanges
    {
        extension(WorkspaceTopbar topbar)
        {
            internal ShelvedChangesNotificationPanel ShelvedChangesNotificationPanel
            {
                // GetValue calls AddPanel only when this topbar has no panel yet, so the panel is
                // inserted once per topbar.
                get { return mPanels.GetValue(topbar, AddPanel); }
            }
        }

        static ShelvedChangesNotificationPanel AddPanel(WorkspaceTopbar topbar)
        {
            ShelvedChangesNotificationPanel panel = new ShelvedChangesNotificationPanel();
            panel.VerticalAlignment = VerticalAlignment.Center;
            DockPanel.SetDock(panel, Dock.Right);
            // Inserted at index 0 so the DockPanel docks it before the other children, which puts
            // it at the far right edge.
            topbar.Children.Insert(0, panel);
            return panel;
        }

        static readonly ConditionalWeakTable<WorkspaceTopbar, ShelvedChangesNotificationPanel> mPanels =
            new ConditionalWeakTable<WorkspaceTopbar, ShelvedChangesNotificationPanel>();
    }
}
