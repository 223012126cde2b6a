/*
 * Modal dialog that lists the changes an operation depends on in a single-column path tree and
 * asks whether to go ahead. IncludeDependencies creates the dialog, shows it synchronously over
 * the given window and disposes it when the call returns. The OK button is labelled with the
 * operation text. Disposal releases the tree and unhooks both button handlers.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.PendingChanges;

namespace PlasticAvalonia.WorkspaceWindow.Views.PendingChanges.Dialogs
{
    internal class DependenciesDialog : PlasticDialog, IDisposable
    {
        internal Button OkButton { get { return mOkButton; } }
        internal Button CancelButton { get { return mCancelButton; } }

        /// <summary>
        /// Returns true only when the dialog closes with DialogResult.Ok; Cancel or any other
        /// result gives false.
        /// </summary>
        internal static bool IncludeDependencies(WorkspaceInfo wkInfo, Window window,
            IList<ChangeDependencies> dependencies, string operation)
        {
            using (DependenciesDialog dlg = new DependenciesDialog(wkInfo,
                dependencies, operation))
            {
                return dlg.ShowDialogSync(window) == DialogResult.Ok;
            }
        }

        void IDisposable.Dispose()
        {
            mDependenciesTree.Dispose();
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Clicked);
        }

        /// <summary>
        /// The constructor is private, so the dialog is only reached through IncludeDependencies.
        /// The tree is built before it is filled, and the two null arguments pass no rows to
        /// select.
        /// </summary>
        DependenciesDialog(
            WorkspaceInfo wkInfo,
            IList<ChangeDependencies> dependencies,
            string operation)
        {
            Title = PlasticLocalization.GetString(PlasticLocalization.Name.DependenciesDialogTitle);
            Width = DIALOG_WIDTH;

            BuildComponents(
                wkInfo.ClientPath,
                operation);

            mDependenciesTree.FillItemsAndSelectRows(
                DependencyTree.Build(dependencies),
                null, null);
        }

        void OkButton_Clicked(object sender, EventArgs e)
        {
            ((IPlasticDialogCloser)this).CloseDialog();
        }

        /// <summary>
        /// Closing with Cancel makes IncludeDependencies return false.
        /// </summary>
        void CancelButton_Clicked(object sender, EventArgs e)
        {
            Close(DialogResult.Cancel);
        }

        void BuildComponents(
            string wkPath,
            string operation)
        {
            SetTitle(PlasticLocalization.GetString(PlasticLocalization.Name.DependenciesDialogTitle));
            SetExplanation(PlasticLocalization.GetString(
                PlasticLocalization.Name.DependenciesDialogWarningExplanation, operation));

            // The localized path column name given here must equal the column header from
            // BuildColumns and the comparer key from BuildColumnComparers, or the tree cannot
            // match them. Selection allows multiple rows.
            mDependenciesTree = new PlasticTree<DependencyNode>(
                DependenciesTreeDefinition.BuildColumns(),
                DependenciesTreeDefinition.BuildCellRenderFunction(wkPath),
                DependenciesTreeDefinition.BuildSearchValueFunction(wkPath),
                TreeOperations.BuildExpandAllFunction(),
                null, null,
                EqualityComparer<IPlasticTreeNode>.Default,
                DependenciesTreeDefinition.BuildColumnComparers(wkPath),
                SelectionType.Multiple,
                PlasticLocalization.GetString(PlasticLocalization.Name.PathColumn), true,
                DependenciesTreeDefinition.NAME,
                new Avalonia.Thickness(1),
                null, null);

            // A fixed height of 200 keeps the tree to a set area inside the 750-wide dialog.
            mDependenciesTree.Tree.Height = TREE_AREA_HEIGHT;

            AddComponents(mDependenciesTree.Tree);

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(operation);
            // IsDefault lets Enter trigger OK, and IsCancel below lets Escape trigger Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(mOkButton, OkButton_Clicked);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.CancelButton));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(mCancelButton, CancelButton_Clicked);

            AddButtons(mOkButton, mCancelButton);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();

        Button mOkButton;
        Button mCancelButton;

        PlasticTree<DependencyNode> mDependenciesTree;

        const int DIALOG_WIDTH = 750;
        const int TREE_AREA_HEIGHT = 200;
    }
}
