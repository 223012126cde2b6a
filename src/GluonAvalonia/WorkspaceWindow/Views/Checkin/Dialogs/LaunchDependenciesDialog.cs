using System.Collections.Generic;

using Avalonia.Controls;

using PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using GluonGui.WorkspaceWindow.Views.Checkin.Operations;

namespace GluonAvalonia.WorkspaceWindow.Views.Checkin.Dialogs
{
    /// <summary>
    /// Hands the checkin operation's dependency prompt to the shared DependenciesDialog, opened
    /// over the parent window.
    /// </summary>
    internal class LaunchDependenciesDialog : DependenciesHandler.IDependenciesDialog
    {
        internal LaunchDependenciesDialog(
            Avalonia.Controls.Window parent,
            string operation)
        {
            mParent = parent;
            mOperation = operation;
        }

        bool DependenciesHandler.IDependenciesDialog.IncludeDependencies(
            WorkspaceInfo wkInfo,
            IList<ChangeDependencies> dependencies)
        {
            // The operation name is passed through unchanged. The answer comes from
            // DependenciesDialog.
            return DependenciesDialog.IncludeDependencies(wkInfo, mParent, dependencies, mOperation);
        }

        string mOperation;
        Avalonia.Controls.Window mParent;
    }
}
