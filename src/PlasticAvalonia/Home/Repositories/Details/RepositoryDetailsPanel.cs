/*
 * Shows the details of one repository on the home screen: a header with its name and action
 * buttons, a search field, a tree of its contents on the main branch, and an optional locks panel
 * beside the tree. LoadViewForRepository records the repository, updates the header, and loads the
 * first level of the tree through a ThreadWaiter. When the load completes, the panel's single
 * child becomes the content, the empty-state panel or the deleted-state panel. Every action button
 * first makes the shown repository the selection of the shared RepositoryMenuOperations, then runs
 * the operation. Tree expand and collapse events keep mExpandedPathsCache current, and the tree's
 * expand-root function reads that cache. Dispose must be called to detach everything the
 * constructor attached.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.Commands;
using Codice.Client.Common;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.CM.Common.Tree;

using AppUiFramework;
using AppUiFramework.Controls;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid;
using AppUiFramework.DataGrid.Tree;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Items.Search;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BrowseRepository;
using PlasticAvalonia.WorkspaceWindow.Views.Locks;
using PlasticGui.WorkspaceWindow.Items;

namespace PlasticAvalonia.Home.Repositories.Details
{
    /// <summary>
    /// ShowPanel keeps exactly one child in Children: mContent, the empty panel or the deleted
    /// panel. The class also serves as navigator, result host and tree filler for its own
    /// ItemSearch.
    /// </summary>
    internal class RepositoryDetailsPanel : Panel, 
        IItemsNavigator, 
        ItemSearch.IShowSearchResults, 
        ItemSearch.IFillItemsTree,
        AppTheme.IChangeListener
    {
        /// <summary>
        /// These properties expose the built controls. EmptyRepositoryPanel stays null until a
        /// repository with no nodes has been shown once.
        /// </summary>
        internal Panel EmptyRepositoryPanel { get { return mEmptyRepositoryPanel; } }
        internal Panel Content { get { return mContent; } }
        internal Button OpenButton { get { return mOpenButton; } }
        internal ToggleButton LocksButton { get { return mLocksToggleButton; } }
        internal PlasticSplitView DynamicSplitView { get { return mDynamicSplitView; } }

        /// <summary>
        /// The collaborators are stored before BuildComponents runs, because BuildComponents hands
        /// mNotifyStatusBar to the progress controls. bIsGluon only decides whether the Open button
        /// is visible.
        /// </summary>
        internal RepositoryDetailsPanel(
            RepositoryMenuOperations repositoryMenuOperations,
            RepositoriesViewMenu repositoriesViewMenu,
            NotifyStatusBar notifyStatusBar,
            IWorkspaceRefreshableView refreshableView,
            bool bIsGluon)
        {
            mRepositoryMenuOperations = repositoryMenuOperations;
            mRepositoriesViewMenu = repositoriesViewMenu;
            mNotifyStatusBar = notifyStatusBar;
            mRefreshableView = refreshableView;

            BuildComponents(bIsGluon);

            // This registration is paired with RemoveChangeListener in Dispose.
            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Each event registered in BuildComponents, CreateTopArea and CreateActionButton is unset
        /// here, matched one to one. mLocksView is null-checked because it exists only once the
        /// locks panel has been opened.
        /// </summary>
        internal void Dispose()
        {
            mItemSearch.Dispose();
            mEventExceptionsCatcher.UnsetDoubleTappedEvent(mItemsTree.Tree, Tree_DoubleTapped);
            mEventExceptionsCatcher.UnsetRowExpandingEvent(
                mItemsTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.UnsetRowCollapsingEvent(
                mItemsTree.Source, Tree_RowCollapsing);

            mEventExceptionsCatcher.UnsetClickEvent(
                mDownloadButton, DownloadButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOpenButton, OpenButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRenameButton, RenameButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDeleteButton, DeleteButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mOtherOptionsButton, OtherOptionsButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mLocksToggleButton, ShowLocksButton_Click);

            mItemsTree.Dispose();
            mLocksView?.Dispose();

            AppTheme.RemoveChangeListener(this);
        }

        /// <summary>
        /// Nothing needs doing until an empty-state or deleted-state panel exists. The field holds
        /// the image of whichever of those panels was built last.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            if (mEmptyRepositoryImage == null)
                return;

            mEmptyRepositoryImage.Source = PlasticImages.GetImage(
                    PlasticImages.Name.EmptyRepository);
        }

        /// <summary>
        /// Selecting a repository equal to the current one returns early, so its tree, expansion
        /// and search state are kept. For any other repository, the header changes at once and the
        /// tree reloads asynchronously.
        /// </summary>
        internal void LoadViewForRepository(RepositoryInfo repInfo)
        {
            if (repInfo != null && repInfo.Equals(mRepInfo))
                return;

            SetRepositoryInfo(repInfo);
            FillItemsTreeFirstLevel(repInfo);
        }

        /// <summary>
        /// Before any repository has loaded there is nothing to act on. Otherwise the shown
        /// repository becomes the menu selection so shortcuts apply to it, and Handled records
        /// whether the menu consumed the key.
        /// </summary>
        internal void ProcessKeyDown(Avalonia.Input.KeyEventArgs keyEvent)
        {
            if (mRepInfo == null)
                return;

            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepInfo });
            keyEvent.Handled = mRepositoriesViewMenu.ProcessKeyEvent(keyEvent);
        }

        /// <summary>
        /// ItemSearch reaches this method through SetItemsNavigator. The path is looked up in the
        /// current mRepositoryTree, and the tree takes focus only when the path was found and
        /// selected.
        /// </summary>
        bool IItemsNavigator.NavigateTo(string path)
        {
            bool bFound = mRepositoryTree.FindAndSelectPath(path, mItemsTree);

            if (bFound)
                mItemsTree.Tree.Focus();

            return bFound;
        }

        /// <summary>
        /// mContent is a plain Panel that stacks its children, so the results control sits on top
        /// of the content dock panel.
        /// </summary>
        void ItemSearch.IShowSearchResults.ShowSearchResults(Control resultsControl)
        {
            mContent.Children.Add(resultsControl);
        }

        /// <summary>
        /// Loads the whole tree recursively so search covers every item. mbIsFilling stops
        /// overlapping loads, and the finally block clears it even when the load fails.
        /// </summary>
        void ItemSearch.IFillItemsTree.Fill()
        {
            if (mbIsFilling)
                return;

            mbIsFilling = true;

            TreeContent treeContent = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                () =>
                {
                    RepositorySpec repSpec = mRepInfo.GetRepSpec();
                    BranchInfo brInfo = PlasticGui.Plastic.API.GetMainBranch(repSpec);
                    // The true argument requests recursive content from the root path of the main
                    // branch.
                    treeContent = PlasticGui.Plastic.API.GetTreeContent(
                        repSpec, "/", brInfo.Name, true);
                    mRepositoryTree = new RepositoryTree(treeContent.Tree, repSpec);
                },
                () =>
                {
                    try
                    {
                        if (waiter.Exception != null)
                        {
                            Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(
                                waiter.Exception);
                            return;
                        }

                        // Replaces the null provider set by FillItemsTreeFirstLevel with one built
                        // from the full recursive content.
                        mItemSearch.SetSearchProvider(
                            new SelectorContentSearchProvider(treeContent));

                        mItemsTree.FillItemsAndSelectRows(mRepositoryTree);
                    }
                    finally
                    {
                        mbIsFilling = false;
                    }
                });
        }

        /// <summary>
        /// Lets ItemSearch ask whether a Fill started earlier is still running.
        /// </summary>
        bool ItemSearch.IFillItemsTree.IsFilling()
        {
            return mbIsFilling;
        }

        /// <summary>
        /// The tree and the callback go to ProcessDataGridEvent, which leads to
        /// OnItemsTreeDoubleTapped.
        /// </summary>
        void Tree_DoubleTapped(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            ProcessDataGridEvent.DoubleTapped(
                mItemsTree.Tree, 
                OnItemsTreeDoubleTapped, 
                args);
        }

        /// <summary>
        /// The cast assumes every row is a hierarchical row whose model is a RepositoryTreeNode.
        /// The path is recorded before the children load, so that the expand-root function can
        /// restore this expansion after a refill. Children are fetched lazily, the first time a
        /// node is expanded.
        /// </summary>
        void Tree_RowExpanding(
            object sender, 
            Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            RepositoryTreeNode node = (RepositoryTreeNode)
                ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>)e.Row).Model;

            mExpandedPathsCache.AddExpandedPath(node.RelativePath);

            node.LoadChildrenIfNotLoaded();
        }

        /// <summary>
        /// Removing the path means later refills leave this node collapsed.
        /// </summary>
        void Tree_RowCollapsing(
            object sender, 
            Avalonia.Controls.Models.TreeDataGrid.RowEventArgs e)
        {
            RepositoryTreeNode node = (RepositoryTreeNode)
                ((Avalonia.Controls.Models.TreeDataGrid.HierarchicalRow<IPlasticTreeNode>)e.Row).Model;

            mExpandedPathsCache.RemoveExpandedPath(node.RelativePath);
        }

        /// <summary>
        /// RepositoryMenuOperations acts on its current selection, so each button handler first
        /// sets that selection to the single shown repository.
        /// </summary>
        void DownloadButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepInfo });
            mRepositoryMenuOperations.DownloadRepository();
        }

        void OpenButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepInfo });
            mRepositoryMenuOperations.OpenRepository();
        }

        void RenameButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepInfo });
            mRepositoryMenuOperations.RenameRepository();
        }

        void DeleteButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepInfo });
            mRepositoryMenuOperations.DeleteRepository();
        }

        void OtherOptionsButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs args)
        {
            mRepositoryMenuOperations.SetSelectedRepositories(new RepositoryInfo[] { mRepInfo });
            mRepositoriesViewMenu.PopupFromButton(
                mOtherOptionsButton,
                Avalonia.Controls.Primitives.PopupPositioning.PopupAnchor.BottomLeft);
        }

        /// <summary>
        /// IsChecked is nullable. .Value reads the toggle state as it stands when this handler
        /// runs.
        /// </summary>
        void ShowLocksButton_Click(object sender, System.EventArgs args)
        {
            if (mLocksToggleButton.IsChecked.Value)
            {
                ShowLocks();
                return;
            }

            HideLocks();
        }

        /// <summary>
        /// Opens a revision only when exactly one node is selected. That node must have a Node, and
        /// the Node must be neither a directory nor an xlink. Multi-selection and folders do
        /// nothing.
        /// </summary>
        void OnItemsTreeDoubleTapped()
        {
            List<RepositoryTreeNode> selectedNodes = mItemsTree.GetSelectedNodes();

            if (selectedNodes.Count != 1)
                return;

            RepositoryTreeNode selectedNode = selectedNodes[0];

            if (selectedNode.Node == null)
                return;

            if (selectedNode.Node.IsDirectory() || XlinkTreeNode.IsXlinkNode(selectedNode.Node))
                return;

            OpenRevisionOperation.OpenRevision(selectedNode.RepSpec, selectedNode.Node);
        }

        /// <summary>
        /// The header is updated before any content loads. A locks view that already exists is
        /// moved to the new repository and registered under it instead of being rebuilt.
        /// </summary>
        void SetRepositoryInfo(RepositoryInfo repInfo)
        {
            mRepInfo = repInfo;

            mHeaderTextBlock.Text = repInfo.Name;

            if (mLocksView == null)
                return;

            UpdateRepSpecForLocksView(mRepInfo.GetRepSpec(), mRefreshableView, mLocksView);
        }

        /// <summary>
        /// A deleted repository shows the deleted panel and never queries the server.
        /// </summary>
        void FillItemsTreeFirstLevel(RepositoryInfo repInfo)
        {
            if (RepositoryInfo.IsDeleted(repInfo))
            {
                ShowDeletedState();
                return;
            }

            mProgressControls.ShowProgress(PlasticLocalization.GetString(PlasticLocalization.Name.LoadingChangesets));

            TreeContent treeContent = null;
            RepositoryTree repositoryTree = null;
            // Clearing Items removes the previous repository's rows while the new load is running.
            mItemsTree.Source.Items = null;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                () =>
                {
                    RepositorySpec repSpec = repInfo.GetRepSpec();
                    // Tries the non-recursive first level first. A null result, which happens when
                    // no main branch is found, triggers one recursive retry. If that is also null,
                    // RepositoryTree receives a null tree.
                    treeContent = GetTreeContent(repSpec, false);

                    if (treeContent == null)
                        treeContent = GetTreeContent(repSpec, true);

                    repositoryTree = new RepositoryTree(treeContent?.Tree, repSpec);
                },
                () =>
                {
                    // If another repository was selected during the load, mRepInfo has changed,
                    // and this result is discarded.
                    if (!mRepInfo.Equals(repInfo))
                        return;

                    try
                    {
                        if (waiter.Exception != null)
                        {
                            Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(
                                waiter.Exception);
                            return;
                        }

                        mRepositoryTree = repositoryTree;

                        // The first-level content cannot serve a full search, so the provider is
                        // cleared. Fill later sets a provider from recursive content.
                        mItemSearch.SetSearchProvider(null);
                        // The expanded paths belonged to the previous repository.
                        mExpandedPathsCache.Clear();

                        mItemsTree.FillItemsAndSelectRows(mRepositoryTree);

                        // Clears the selection that FillItemsAndSelectRows may have made, so a
                        // freshly loaded repository starts with nothing selected.
                        mItemsTree.Tree.RowSelection.Clear();

                        // A tree with 0 nodes swaps in the empty panel. Any other count swaps
                        // mContent back in; for example, going from an empty repository to one
                        // with 3 nodes restores the content.
                        if (mRepositoryTree.GetNodesCount() == 0)
                        {
                            ShowEmptyState();
                            return;
                        }

                        ShowRepositoryContent();
                    }
                    finally
                    {
                        mProgressControls.HideProgress();
                    }
                });
        }

        /// <summary>
        /// Returns null when the repository has no main branch. Otherwise it returns the content
        /// under "/" on that branch, with recursive choosing between the whole tree and the first
        /// level only.
        /// </summary>
        static TreeContent GetTreeContent(RepositorySpec repSpec, bool recursive)
        {
            BranchInfo brInfo = PlasticGui.Plastic.API.GetMainBranch(repSpec);

            if (brInfo == null)
                return null;

            return PlasticGui.Plastic.API.GetTreeContent(
                repSpec, "/", brInfo.Name, recursive);
        }

        /// <summary>
        /// Builds the header row: the icon, the name text, then the buttons and the search field.
        /// The name is trimmed with an ellipsis when space runs short.
        /// </summary>
        Panel CreateTopArea(bool bIsGluon)
        {
            DockPanel panel = new DockPanel { Margin = new Avalonia.Thickness(0, 5) };

            Image repositoryIcon = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.RepositoryIcon),
                18);
            repositoryIcon.Margin = new Avalonia.Thickness(15, 0, 10, 0);

            mHeaderTextBlock = TextBlocks.CreateTextBlock(string.Empty);

            TextBlocks.AddH2Class(mHeaderTextBlock);

            mHeaderTextBlock.VerticalAlignment = VerticalAlignment.Center;
            mHeaderTextBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;

            // The panel passes itself twice, once for each search interface it implements.
            mItemSearch = ItemSearch.BuildForHomePanel(
                new CmSearchResultPathResolver(), this, this);
            mItemSearch.SetItemsNavigator(this);

            mItemSearch.SearchField.Margin = new Avalonia.Thickness(5);

            // Download is built as a primary button rather than through CreateActionButton, so its
            // click event is registered here. Dispose unsets it.
            mDownloadButton = Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Download),
                PlasticImages.GetImage(PlasticImages.Name.BookmarkDownload, ThemeBrushes.Name.IconForegroundInverse));
            mDownloadButton.Margin = new Avalonia.Thickness(0, 5);
            mEventExceptionsCatcher.SetClickEvent(mDownloadButton, DownloadButton_Click);

            mOpenButton = CreateActionButton(
                PlasticImages.GetImage(PlasticImages.Name.RefreshView),
                PlasticLocalization.GetString(PlasticLocalization.Name.Open),
                OpenButton_Click);
            // In Gluon mode the Open button is hidden, but it is still registered and disposed
            // like the others.
            mOpenButton.IsVisible = !bIsGluon;

            mRenameButton = CreateActionButton(
                PlasticImages.GetImage(PlasticImages.Name.Rename),
                PlasticLocalization.GetString(PlasticLocalization.Name.Rename),
                RenameButton_Click);

            mDeleteButton = CreateActionButton(
                PlasticImages.GetImage(PlasticImages.Name.BookmarkDelete),
                PlasticLocalization.GetString(PlasticLocalization.Name.Delete),
                DeleteButton_Click);

            mOtherOptionsButton = CreateActionButton(
                PlasticImages.GetImage(PlasticImages.Name.OtherOptions),
                PlasticLocalization.GetString(PlasticLocalization.Name.OtherOptions),
                OtherOptionsButton_Click);

            // The toggle's checked state decides in ShowLocksButton_Click whether the locks panel
            // is shown or hidden.
            mLocksToggleButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Locks));
            mEventExceptionsCatcher.SetClickEvent(
                mLocksToggleButton, ShowLocksButton_Click);
            mLocksToggleButton.Margin = new Avalonia.Thickness(5, 0, 0, 0);

            panel.AddChildren(
                null,
                new Control[]
                {
                    repositoryIcon
                },
                mHeaderTextBlock,
                new Control[]
                {
                    mDownloadButton,
                    mLocksToggleButton,
                    mOpenButton,
                    mRenameButton,
                    mDeleteButton,
                    mOtherOptionsButton,
                    mItemSearch.SearchField
                });

            return panel;
        }

        /// <summary>
        /// Layout from the inside out: the tree, wrapped in an overlay progress control, wrapped in
        /// the split view. That sits below the top area and a separator, inside mContent.
        /// mProgressControls is created last because it needs the search field and buttons that
        /// CreateTopArea has just built.
        /// </summary>
        void BuildComponents(bool bIsGluon)
        {
            // The tree's expand-root function receives mExpandedPathsCache. That is why the cache
            // is readonly and only ever cleared, never replaced.
            mItemsTree = new PlasticTree<RepositoryTreeNode>(
                RepositoryTreeDefinition.BuildColumns(),
                RepositoryTreeDefinition.BuildCellRenderFunction(),
                RepositoryTreeDefinition.BuildSearchValueFunction(),
                RepositoryTreeDefinition.BuildExpandRootFunction(mExpandedPathsCache),
                null,
                null,
                new RepositoryTreeDefinition.EqualityComparer(),
                RepositoryTreeDefinition.BuildColumnComparers(),
                SelectionType.Extended,
                PlasticLocalization.GetString(PlasticLocalization.Name.NoContentHerePlaceholder),
                true,
                "DetailsTree",
                new Avalonia.Thickness(0));

            mEventExceptionsCatcher.SetDoubleTappedEvent(mItemsTree.Tree, Tree_DoubleTapped);

            mEventExceptionsCatcher.SetRowExpandingEvent(
                mItemsTree.Source, Tree_RowExpanding);
            mEventExceptionsCatcher.SetRowCollapsingEvent(
                mItemsTree.Source, Tree_RowCollapsing);

            // Column headers are hidden in this details tree.
            mItemsTree.Tree.ShowColumnHeaders = false;
            mItemsTree.Tree.CornerRadius = ThemeCornerRadius.GetCornerRadius(ThemeCornerRadius.Name.Default);

            OverlayProgressControl overlayProgressControl =
                new OverlayProgressControl(mItemsTree.Tree);

            mDynamicSplitView = new PlasticSplitView(overlayProgressControl);


            DockPanel content = new DockPanel();

            content.AddChildren(
                new Control[] { CreateTopArea(bIsGluon), Separators.CreateHorizontalSeparator() },
                null,
                mDynamicSplitView);

            // mContent wraps the dock panel so that ShowSearchResults can stack result controls
            // over it, and so ShowPanel can swap the whole content as one unit.
            mContent = new Panel();
            mContent.Children.Add(content);

            Children.Add(mContent);

            mProgressControls = new ProgressControlsForViews(
                mNotifyStatusBar,
                overlayProgressControl,
                new Control[]
                {
                    mItemSearch.SearchField,
                    mDownloadButton,
                    mOpenButton,
                    mRenameButton,
                    mDeleteButton,
                    mOtherOptionsButton,
                    mLocksToggleButton,
                });
        }

        /// <summary>
        /// Builds a flat icon button with the text as its tooltip and a left margin of 5. Its click
        /// is registered through the exceptions catcher, so each caller must also unset it in
        /// Dispose.
        /// </summary>
        Button CreateActionButton(
            IImage icon,
            string tooltip,
            System.EventHandler<Avalonia.Interactivity.RoutedEventArgs> eventHandler)
        {
            Button button = Buttons.CreateFlatButton(icon, tooltip);
            button.Margin = new Avalonia.Thickness(5, 0, 0, 0);
            button.OpacityMask = ThemeBrushes.GetBrush(ThemeBrushes.Name.PrimaryForeground);

            mEventExceptionsCatcher.SetClickEvent(button, eventHandler);

            return button;
        }

        /// <summary>
        /// Built once, on the first deleted repository. The message and the image go into the
        /// reverse slots from the empty panel's layout.
        /// </summary>
        Panel CreateDeletedRepositoryPanel()
        {
            TextBlock textBlock = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReplicationRepositoryDeletedMsg));

            TextBlocks.AddH2Class(textBlock);

            textBlock.HorizontalAlignment = HorizontalAlignment.Center;

            mEmptyRepositoryImage = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.EmptyRepository),
                EMPTY_STATE_ICON_SIZE);

            mEmptyRepositoryImage.Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical * 2;
            mEmptyRepositoryImage.HorizontalAlignment = HorizontalAlignment.Center;

            DockPanel panel = new DockPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            panel.AddChildren(
                textBlock,
                null,
                mEmptyRepositoryImage,
                null,
                null);

            return panel;
        }

        /// <summary>
        /// Built once, on the first repository that loads with no nodes.
        /// </summary>
        Panel CreateEmptyRepositoryPanel()
        {
            TextBlock textBlock = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                    PlasticLocalization.Name.ReplicationRepositoryEmptyMsg));

            TextBlocks.AddH2Class(textBlock);

            textBlock.HorizontalAlignment = HorizontalAlignment.Center;

            mEmptyRepositoryImage = Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.EmptyRepository),
                EMPTY_STATE_ICON_SIZE);

            mEmptyRepositoryImage.Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical * 2;
            mEmptyRepositoryImage.HorizontalAlignment = HorizontalAlignment.Center;

            DockPanel panel = new DockPanel()
            {
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };

            panel.AddChildren(
                null,
                null,
                mEmptyRepositoryImage,
                null,
                textBlock);

            return panel;
        }

        /// <summary>
        /// The panel is created lazily and reused by every later empty repository.
        /// </summary>
        void ShowEmptyState()
        {
            if (mEmptyRepositoryPanel == null)
                mEmptyRepositoryPanel = CreateEmptyRepositoryPanel();

            ShowPanel(mEmptyRepositoryPanel);
        }

        /// <summary>
        /// Like ShowEmptyState, this creates its panel once and then reuses it.
        /// </summary>
        void ShowDeletedState()
        {
            if (mDeletedRepositoryPanel == null)
                mDeletedRepositoryPanel = CreateDeletedRepositoryPanel();

            ShowPanel(mDeletedRepositoryPanel);
        }

        void ShowRepositoryContent()
        {
            ShowPanel(mContent);
        }

        /// <summary>
        /// Returns early when the control is already shown, so the current children and their state
        /// are kept. Otherwise it replaces all children with this control. For example, Children
        /// [mContent] becomes [empty panel], and a later non-empty load restores [mContent].
        /// </summary>
        void ShowPanel(Control control)
        {
            if(Children.Contains(control))
                return;

            Children.Clear();
            Children.Add(control);
        }

        /// <summary>
        /// On the first call, creates a LocksView for the current repository and registers it with
        /// the refreshable view. It is docked with an initial proportion of 0.3 and a minimum width
        /// of 350. Later calls only refresh the existing view. OpenLocks and HideLocks are passed
        /// in so the locks view can keep the toggle in step.
        /// </summary>
        void ShowLocks()
        {
            if (mLocksView == null)
            {
                mLocksView = new LocksView(
                     mRepInfo.GetRepSpec(),
                     mNotifyStatusBar,
                     mRefreshableView?.GetRefreshViewForRepository(
                         mRepInfo.GetRepSpec()),
                     OpenLocks,
                     HideLocks,
                     UnregisterLocksViewAction(mRepInfo.GetRepSpec(), mRefreshableView), null, false);

                RegisterLocksView(mRepInfo.GetRepSpec(), mRefreshableView, mLocksView);

                mDynamicSplitView.SetSubview(
                    mLocksView,
                    LOCKS_SPLIT_VIEW_INIT_PROPORTION,
                    LOCKS_SPLIT_VIEW_MIN_WIDTH);
            }
            else
            {
                mLocksView.Refresh();
            }

            mDynamicSplitView.ShowSubview();
        }

        /// <summary>
        /// If the toggle is already checked, nothing happens, which avoids a needless refresh.
        /// Otherwise the toggle is checked and the locks panel shown.
        /// </summary>
        void OpenLocks()
        {
            if (mLocksToggleButton.IsChecked == true)
                return;

            mLocksToggleButton.IsChecked = true;
            ShowLocks();
        }

        /// <summary>
        /// Hiding keeps mLocksView alive. Reopening it later refreshes the view instead of
        /// recreating it.
        /// </summary>
        void HideLocks()
        {
            mLocksToggleButton.IsChecked = false;
            mDynamicSplitView.HideSubview();
        }

        /// <summary>
        /// The view gets an unregister action bound to the new repSpec, and is then registered
        /// under that repSpec.
        /// </summary>
        static void UpdateRepSpecForLocksView(
            RepositorySpec repSpec,
            IWorkspaceRefreshableView refreshableView,
            LocksView locksView)
        {
            locksView.UpdateRepSpec(repSpec, UnregisterLocksViewAction(repSpec, refreshableView));
            RegisterLocksView(repSpec, refreshableView, locksView);
        }

        /// <summary>
        /// The closure captures repSpec and refreshableView, so the LocksView unregisters itself
        /// from the repository it was bound to. With a null refreshableView, it does nothing.
        /// </summary>
        static System.Action<LocksView> UnregisterLocksViewAction(
            RepositorySpec repSpec,
            IWorkspaceRefreshableView refreshableView)
        {
            return (locksView) =>
            {
                if (refreshableView == null)
                    return;

                refreshableView.UnregisterViewForRepository(repSpec, ViewType.LocksView, locksView, locksView);
            };
        }

        /// <summary>
        /// The same LocksView is passed both as the view to refresh and as its disposable. A null
        /// refreshableView skips registration.
        /// </summary>
        static void RegisterLocksView(
            RepositorySpec repSpec,
            IWorkspaceRefreshableView refreshableView,
            LocksView locksView)
        {
            if (refreshableView == null)
                return;

            refreshableView.RegisterViewForRepository(repSpec, ViewType.LocksView, locksView, locksView);
        }

        /// <summary>
        /// The host that keeps refreshable views per repository and view type, and that supplies
        /// each repository's refresh view.
        /// </summary>
        internal interface IWorkspaceRefreshableView
        {
            void RegisterViewForRepository(RepositorySpec repSpec, ViewType viewType, IRefreshableView view, System.IDisposable disposable);
            void UnregisterViewForRepository(RepositorySpec repSpec, ViewType viewType, IRefreshableView view, System.IDisposable disposable);
            IRefreshView GetRefreshViewForRepository(RepositorySpec repSpec);
        }

        /// <summary>
        /// The size given to Images.CreateImage for the empty-state and deleted-state images.
        /// </summary>
        const double EMPTY_STATE_ICON_SIZE = 64;

        /// <summary>
        /// The initial proportion of the split view given to the locks subview.
        /// </summary>
        const double LOCKS_SPLIT_VIEW_INIT_PROPORTION = 0.3;

        /// <summary>
        /// The minimum width passed to SetSubview for the locks subview.
        /// </summary>
        const int LOCKS_SPLIT_VIEW_MIN_WIDTH = 350;

        /// <summary>
        /// Only Fill sets and clears this flag.
        /// </summary>
        bool mbIsFilling;

        /// <summary>
        /// Null until the first LoadViewForRepository call. The buttons and ProcessKeyDown read it.
        /// </summary>
        RepositoryInfo mRepInfo;
        /// <summary>
        /// Replaced on every successful load. NavigateTo searches this tree.
        /// </summary>
        RepositoryTree mRepositoryTree;

        /// <summary>
        /// Holds the relative paths of expanded rows for the current repository. It is cleared on
        /// each first-level load.
        /// </summary>
        readonly ExpandedPathsCache mExpandedPathsCache = new ExpandedPathsCache();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        PlasticTree<RepositoryTreeNode> mItemsTree;
        TextBlock mHeaderTextBlock;
        ItemSearch mItemSearch;

        Button mDownloadButton;
        Button mOpenButton;
        Button mRenameButton;
        Button mDeleteButton;
        Button mOtherOptionsButton;
        ToggleButton mLocksToggleButton;

        /// <summary>
        /// Holds the header area and the split view, and is the normal child of this panel.
        /// </summary>
        Panel mContent;
        Panel mDeletedRepositoryPanel;
        Panel mEmptyRepositoryPanel;
        /// <summary>
        /// Shared by both empty-state panel builders, so it points at the image of the panel built
        /// last.
        /// </summary>
        Image mEmptyRepositoryImage;

        PlasticSplitView mDynamicSplitView;
        /// <summary>
        /// Null until the locks toggle is first turned on.
        /// </summary>
        LocksView mLocksView;

        readonly RepositoryMenuOperations mRepositoryMenuOperations;
        readonly RepositoriesViewMenu mRepositoriesViewMenu;
        readonly NotifyStatusBar mNotifyStatusBar;
        readonly IWorkspaceRefreshableView mRefreshableView;
        /// <summary>
        /// Assigned at the end of BuildComponents. It shows and hides loading progress for
        /// FillItemsTreeFirstLevel.
        /// </summary>
        IProgressControls mProgressControls;
    }
}
