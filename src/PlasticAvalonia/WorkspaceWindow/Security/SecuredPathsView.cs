/*
 * Shows secured paths as a single-selection tree, with a New group, Edit and Remove button row
 * above it, and serves as the view for the permissions dialog logic, SecuredPathsViewLogic and the
 * tree definition. Each top-level row is a path, and its children are the SecuredPathInfo entries
 * listed under that path in a PathsTable. FillPathsInfo stores the repository and workspace and
 * hands the table to SecuredPathsViewLogic. That logic then calls back into SetupPathsView to
 * rebuild the tree and into the Show*Dialog methods to open child dialogs. Clicks and selection
 * changes are forwarded to the same logic, which keeps the pending additions, edits and removals.
 * Handlers are attached through one EventExceptionsCatcher and must be detached by calling
 * Dispose.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;

using static Codice.Client.Common.GuiMessage;
using Codice.CM.Common;

using PlasticGui;
using PlasticGui.Help;
using PlasticGui.WorkspaceWindow.Security;

using AppUiFramework;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal class SecuredPathsView : DockPanel,
        PermissionsDialogLogic.ISecuredPathsView,
        SecuredPathsViewLogic.ISecuredPathsView,
        SecuredPathsTreeDefinition.ISecuredPathsView
    {
        /// <summary>
        /// The controls are built before mSecuredPathsViewLogic exists, so that field is null until
        /// the constructor's last line.
        /// </summary>
        internal SecuredPathsView(
            PlasticDialog parentDialog,
            GuiHelpEvents guiHelpEvents,
            IGuiMessage guiMessage)
        {
            mParentDialog = parentDialog;
            mGuiHelpEvents = guiHelpEvents;

            BuildComponents();

            mSecuredPathsViewLogic = new SecuredPathsViewLogic(this, guiMessage);
        }

        /// <summary>
        /// Pending changes are held by SecuredPathsViewLogic; these three properties only forward
        /// to it, so the owner reads whatever the logic has recorded.
        /// </summary>
        internal System.Collections.Generic.List<SecuredPathInfo> PathsToAdd
        {
            get { return mSecuredPathsViewLogic.PathsToAdd; }
        }

        internal Dictionary<SecuredPathInfo, long[]> PathsToEdit
        {
            get { return mSecuredPathsViewLogic.PathsToEdit; }
        }

        internal System.Collections.Generic.List<SecuredPathInfo> PathsToRemove
        {
            get { return mSecuredPathsViewLogic.PathsToRemove; }
        }

        /// <summary>
        /// Not IDisposable, so the owner must call this explicitly; it detaches each handler
        /// attached in BuildComponents and CreateButtonsArea before disposing the tree.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mAddButton, AddButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mEditButton, EditButton_Clicked);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRemoveButton, RemoveButton_Clicked);
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mPathsTree.Tree.RowSelection, PathsTree_SelectionChanged);

            mPathsTree.Dispose();
        }

        /// <summary>
        /// mRepInfo is assigned only here, so this must run before any button click or Show*Dialog
        /// call, all of which read it; mWkInfo may be null, which GetWorkspacePath allows for.
        /// </summary>
        void PermissionsDialogLogic.ISecuredPathsView.FillPathsInfo(
            RepositoryInfo repInfo,
            WorkspaceInfo wkInfo,
            PathsTable pathsTable,
            PermissionsDialogLogic permissionsDialogLogic,
            PermissionsDialogLogic.IPermissionsDialog permissionsDialog)
        {
            mWkInfo = wkInfo;
            mRepInfo = repInfo;

            mSecuredPathsViewLogic.Initialize(pathsTable, permissionsDialogLogic, permissionsDialog);

        }

        /// <summary>
        /// The Add button starts hidden in CreateButtonsArea and only these two methods change its
        /// visibility.
        /// </summary>
        void PermissionsDialogLogic.ISecuredPathsView.ShowAddButton()
        {
            mAddButton.IsVisible = true;
        }

        void PermissionsDialogLogic.ISecuredPathsView.HideAddButton()
        {
            mAddButton.IsVisible = false;
        }

        /// <summary>
        /// While mbIsUpdating is true, PathsTree_SelectionChanged returns early, so refilling and
        /// reselecting rows does not report a user selection change to the logic; the finally
        /// clears the flag even if rebuilding throws.
        /// </summary>
        void SecuredPathsViewLogic.ISecuredPathsView.SetupPathsView(PathsTable pathsTable)
        {
            mbIsUpdating = true;

            try
            {
                List<PathNode> pathNodes = BuildPaths(pathsTable);

                mPathsTree.FillItemsAndSelectRows(
                    new PathsTree(pathNodes), null, null);

                // Expansion and selection run after the fill because they look rows up in the
                // freshly built tree.
                ExpandNewlyAddedPaths(mPathsTree.Tree, pathsTable, pathNodes);

                ExpandFirstNode(mPathsTree.Tree);

                SelectItem(mPathsTree, pathNodes, mSecuredPathsViewLogic.GetItemToSelect());
            }
            finally
            {
                mbIsUpdating = false;
            }
        }

        /// <summary>
        /// Selects row 0 when the first top-level node is not a PathNode or has no children;
        /// otherwise it selects that node's first child and also passes that selection to the logic
        /// through SetSelectedPath.
        /// </summary>
        void SecuredPathsViewLogic.ISecuredPathsView.SelectFirstItem()
        {
            IPlasticTreeNode firstNode = TreeOperations.GetFirstNode(mPathsTree.Tree);

            if (firstNode == null)
                return;

            if (!(firstNode is PathNode) || firstNode.GetChildrenCount() == 0) {
                mPathsTree.Tree.RowSelection.Select(new Avalonia.Controls.IndexPath(0));
                return;
            }

            mPathsTree.Tree.RowSelection.Select(
                TreeOperations.FindModelIndex(
                    mPathsTree.Tree,
                    firstNode.GetChildren().First(),
                    null));

            mSecuredPathsViewLogic.SetSelectedPath(
                GetSelectedItem(mPathsTree.Tree));
        }

        /// <summary>
        /// Returns the path string for a PathNode row and the SecuredPathInfo for a SecuredPathNode
        /// row; any other node type makes the cast throw InvalidCastException.
        /// </summary>
        object SecuredPathsViewLogic.ISecuredPathsView.GetSelectedPath()
        {
            if (!mPathsTree.HasSelectedRows())
                return null;

            IPlasticTreeNode selectedNode = mPathsTree.GetSelectedNode();

            if (selectedNode is PathNode)
                return ((PathNode)selectedNode).Path;

            SecuredPathNode securedPathNode = (SecuredPathNode)selectedNode;

            return securedPathNode.SecuredPath;
        }

        /// <summary>
        /// Each child dialog is owned by mParentDialog, and the result is returned unchanged to
        /// SecuredPathsViewLogic.
        /// </summary>
        SecuredPathsViewLogic.NewSecuredPathDialogResult SecuredPathsViewLogic.ISecuredPathsView.ShowNewSecuredPathDialog()
        {
            return NewSecuredPathDialog.Show(
                mWkInfo,
                mRepInfo,
                new PlasticGuiMessage(mParentDialog),
                mParentDialog);
        }

        SecuredPathsViewLogic.NewBranchGroupDialogResult SecuredPathsViewLogic.ISecuredPathsView.ShowNewBranchGroupDialog()
        {
            return NewBranchGroupDialog.Show(
                mWkInfo,
                mRepInfo.GetRepSpec(),
                mGuiHelpEvents,
                mParentDialog);
        }

        SecuredPathsViewLogic.EditBranchGroupDialogResult SecuredPathsViewLogic.ISecuredPathsView.ShowEditBranchGroupDialog(SecuredPathInfo branchGroup)
        {
            return EditBranchGroupDialog.Show(
                mSecuredPathsViewLogic,
                mWkInfo,
                mRepInfo,
                branchGroup,
                mGuiHelpEvents,
                mParentDialog);
        }

        RepositoryInfo SecuredPathsTreeDefinition.ISecuredPathsView.GetRepositoryInfo()
        {
            return mRepInfo;
        }

        /// <summary>
        /// Returns null when no workspace was supplied to FillPathsInfo.
        /// </summary>
        string SecuredPathsTreeDefinition.ISecuredPathsView.GetWorkspacePath()
        {
            if (mWkInfo == null)
                return null;

            return mWkInfo.ClientPath;
        }

        /// <summary>
        /// Edit and Remove are enabled only while a row is selected; with single selection there is
        /// at most one.
        /// </summary>
        void PathsTree_SelectionChanged(object sender, System.EventArgs args)
        {
            if (mbIsUpdating)
                return;

            mSecuredPathsViewLogic.OnSelectedPathChanged(false);

            if (mPathsTree.Tree.RowSelection.SelectedItem == null)
            {
                mEditButton.IsEnabled = false;
                mRemoveButton.IsEnabled = false;
                return;
            }

            mEditButton.IsEnabled = true;
            mRemoveButton.IsEnabled = true;
        }

        /// <summary>
        /// The repository id comes from mRepInfo, so FillPathsInfo must have run first.
        /// </summary>
        void AddButton_Clicked(object sender, System.EventArgs args)
        {
            mSecuredPathsViewLogic.OnAddButtonClick(mRepInfo.Id);
        }

        void EditButton_Clicked(object sender, System.EventArgs args)
        {
            mSecuredPathsViewLogic.OnEditButtonClick(mRepInfo.Id);
        }

        void RemoveButton_Clicked(object sender, System.EventArgs args)
        {
            mSecuredPathsViewLogic.OnRemoveButtonClick();
        }

        /// <summary>
        /// Creates the tree with its columns, renderer, search and comparers from
        /// SecuredPathsTreeDefinition, limits it to single selection, and hooks selection changes
        /// through the exceptions catcher so Dispose can remove them.
        /// </summary>
        void BuildComponents()
        {
            mPathsTree = new PlasticTree<IPlasticTreeNode>(
                SecuredPathsTreeDefinition.BuildColumns(),
                SecuredPathsTreeDefinition.BuildCellRenderFunction(this),
                SecuredPathsTreeDefinition.BuildSearchValueFunction(this),
                SecuredPathsTreeDefinition.BuildExpandRootFunction(),
                null,
                null,
                System.Collections.Generic.EqualityComparer<IPlasticTreeNode>.Default,
                SecuredPathsTreeDefinition.BuildColumnComparers(),
                SelectionType.Single,
                PlasticLocalization.GetString(PlasticLocalization.Name.SearchPlaceHolder),
                true,
                "SecuredPathsTree",
                new Thickness(1, 1, 0, 1));

            mPathsTree.Tree.Margin = new Thickness(0, 5, 0, 0);

            mPathsTree.Tree.RowSelection.SingleSelect = true;

            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mPathsTree.Tree.RowSelection, PathsTree_SelectionChanged);

            this.AddChildren(
                CreateButtonsArea(),
                null,
                mPathsTree.Tree,
                null,
                null,
                DockPanelChildrenOrder.AttachedOrder);
        }

        /// <summary>
        /// The initial button states match the tree: Add is hidden until ShowAddButton, and Edit
        /// and Remove stay disabled until a row is selected; MakeUniformWidths gives all three
        /// buttons one width.
        /// </summary>
        Panel CreateButtonsArea()
        {
            StackPanel stackPanel = new StackPanel();
            stackPanel.Orientation = Avalonia.Layout.Orientation.Horizontal;

            mAddButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.NewGroup));
            mEventExceptionsCatcher.SetClickEvent(mAddButton, AddButton_Clicked);
            mAddButton.IsVisible = false;
            mAddButton.Margin = new Thickness(0, 0, 5, 0);

            mEditButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Edit));
            mEventExceptionsCatcher.SetClickEvent(mEditButton, EditButton_Clicked);
            mEditButton.IsEnabled = false;
            mEditButton.Margin = new Thickness(0, 0, 5, 0);

            mRemoveButton = Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.RemoveGroupButton));
            mEventExceptionsCatcher.SetClickEvent(mRemoveButton, RemoveButton_Clicked);
            mRemoveButton.IsEnabled = false;

            UniformControlWidth.MakeUniformWidths(new Button[]
            { mAddButton, mEditButton, mRemoveButton });

            stackPanel.Children.Add(mAddButton);
            stackPanel.Children.Add(mEditButton);
            stackPanel.Children.Add(mRemoveButton);

            return stackPanel;
        }

        /// <summary>
        /// Builds one PathNode per path, in the order GetPaths returns them, each holding a
        /// SecuredPathNode child for every SecuredPathInfo listed under it. For example, a table
        /// with "/a" holding two entries and "/b" holding none gives two roots, the first with two
        /// children.
        /// </summary>
        static System.Collections.Generic.List<PathNode> BuildPaths(PathsTable pathsTable)
        {
            System.Collections.Generic.List<PathNode> result =
                new System.Collections.Generic.List<PathNode>();

            foreach (string path in pathsTable.GetPaths())
            {
                PathNode pathNode = new PathNode(path);

                pathNode.AddSecuredPaths(BuildSecuredPaths(pathsTable.GetSecuredPaths(path), pathNode));

                result.Add(pathNode);
            }

            return result;
        }

        static System.Collections.Generic.List<SecuredPathNode> BuildSecuredPaths(
            System.Collections.Generic.List<SecuredPathInfo> securedPaths, PathNode parentPath)
        {
            System.Collections.Generic.List<SecuredPathNode> result =
                new System.Collections.Generic.List<SecuredPathNode>();

            foreach (SecuredPathInfo securedPathInfo in securedPaths)
            {
                result.Add(new SecuredPathNode(parentPath, securedPathInfo));
            }

            return result;
        }

        /// <summary>
        /// Only root nodes whose path is in the list derived from SecuredPathsToAdd are expanded; a
        /// null list means nothing is expanded here.
        /// </summary>
        static void ExpandNewlyAddedPaths(
            TreeDataGrid tree, PathsTable pathsTable, System.Collections.Generic.List<PathNode> paths)
        {
            System.Collections.Generic.List<string> pathsExpansion =
                SecuredPathsViewLogic.IncludeNewlyAddedPathsInExpansion(
                    pathsTable.SecuredPathsToAdd, null);

            if (pathsExpansion == null)
                return;

            foreach (PathNode pathNode in paths)
            {
                if (!pathsExpansion.Contains(pathNode.Path))
                    continue;

                TreeOperations.Expand(tree, pathNode, null);
            }
        }

        static void ExpandFirstNode(TreeDataGrid tree)
        {
            TreeOperations.Expand(
                tree,
                TreeOperations.GetFirstNode(tree),
                null);
        }

        /// <summary>
        /// Same mapping as GetSelectedPath, but it reads RowSelection directly: a path row yields
        /// its string, and any other row is cast to SecuredPathNode.
        /// </summary>
        static object GetSelectedItem(TreeDataGrid tree)
        {
            if (tree.RowSelection.SelectedItem == null)
                return null;

            object selectedItem = tree.RowSelection.SelectedItem;

            if (selectedItem is PathNode)
                return ((PathNode)(selectedItem)).Path;

            return ((SecuredPathNode)selectedItem).SecuredPath;
        }

        /// <summary>
        /// A string selects the root with an equal path; any other value is cast to SecuredPathInfo
        /// and compared against every child. Since SingleSelect is set, a later match replaces an
        /// earlier one.
        /// </summary>
        static void SelectItem(
            PlasticTree<IPlasticTreeNode> tree, System.Collections.Generic.List<PathNode> paths, object path)
        {
            if (path is string)
            {
                foreach (PathNode pathNode in paths)
                {
                    if (pathNode.Path.Equals((string)path))
                    {
                        tree.Tree.RowSelection.Select(
                            TreeOperations.FindModelIndex(tree.Tree, pathNode, null));
                    }
                }

                return;
            }

            foreach (PathNode pathNode in paths)
            {
                foreach(SecuredPathNode securedPathNode in pathNode.SecuredPaths)
                {
                    if (securedPathNode.SecuredPath.Equals((SecuredPathInfo)path))
                    {
                        tree.Tree.RowSelection.Select(
                            TreeOperations.FindModelIndex(tree.Tree, securedPathNode, null));
                    }
                }
            }
        }

        AppUiFramework.PlasticDialog mParentDialog;
        /// <summary>
        /// Shared by every handler this view attaches, so Dispose must detach through this same
        /// instance.
        /// </summary>
        AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();
        GuiHelpEvents mGuiHelpEvents;
        SecuredPathsViewLogic mSecuredPathsViewLogic;
        AppUiFramework.DataGrid.Tree.PlasticTree<PlasticGui.IPlasticTreeNode> mPathsTree;
        Avalonia.Controls.Button mAddButton;
        Avalonia.Controls.Button mEditButton;
        Avalonia.Controls.Button mRemoveButton;
        RepositoryInfo mRepInfo;
        WorkspaceInfo mWkInfo;
        /// <summary>
        /// True only while SetupPathsView runs.
        /// </summary>
        bool mbIsUpdating;
    }
}
