/*
 * Shows details for a selected repository object in a dock panel, in one of two layouts picked by
 * which factory is used. Build gives a properties panel above an attributes panel, while
 * BuildForShelvesView swaps the properties panel for an attributes header whose close button asks
 * the supplied container to close the view. The constructor only builds the controls and adds none
 * of them. The view stays empty until UpdateSelectedObject shows the content panel or Clear shows
 * the empty-state panel, and later calls switch between the two. Refresh, Clear and Dispose are
 * forwarded to whichever child panels were created.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;

using PlasticGui;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;

using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticAvalonia.WorkspaceWindow.Views.Properties.Header;
using PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo
{
    internal class AttributesDetailsView : DockPanel, PropertiesHeaderTitlePanel.ILaunchDiffs
    {
        internal const int MIN_WIDTH = 332;
        internal const double DEFAULT_WIDTH_RATIO = 0.27;

        internal Panel ContentPanel { get { return mContentPanel; } }
        internal Panel EmptyStatePanel { get { return mEmptyStatePanel; } }

        /// <summary>
        /// Passes no container, so BuildComponents takes the properties layout: a properties panel
        /// is created and the close button is not.
        /// </summary>
        internal static AttributesDetailsView Build(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            return new AttributesDetailsView(
                repSpec,
                workspaceWindow,
                window,
                null);
        }

        /// <summary>
        /// Passing a container makes the attributes header with its close button replace the
        /// properties panel, so mPropertiesPanel stays null here.
        /// </summary>
        internal static AttributesDetailsView BuildForShelvesView(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            IDetailsViewContainer detailsViewContainer)
        {
            return new AttributesDetailsView(
                repSpec,
                workspaceWindow,
                window,
                detailsViewContainer);
        }

        /// <summary>
        /// Records the spec for later calls of the one-argument UpdateSelectedObject and forwards
        /// it to the existing panels, leaving the displayed children unchanged.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;

            if (mPropertiesPanel != null)
                mPropertiesPanel.UpdateRepositorySpec(repSpec);

            if (mAttributesPanel != null)
                mAttributesPanel.UpdateRepositorySpec(repSpec);
        }

        internal void UpdateSelectedObject(RepObjectInfo selectedObjectInfo)
        {
            UpdateSelectedObject(mRepSpec, selectedObjectInfo);
        }

        /// <summary>
        /// Clearing Children before adding mContentPanel keeps the view to one child, whether the
        /// empty-state panel or an earlier content panel was showing. selectedObjectInfo must not
        /// be null, because its Id is read whenever the attributes panel exists, and that panel is
        /// always built.
        /// </summary>
        internal void UpdateSelectedObject(RepositorySpec repSpec, RepObjectInfo selectedObjectInfo)
        {
            mRepSpec = repSpec;

            Children.Clear();

            Children.Add(mContentPanel);

            if (mPropertiesPanel != null)
            {
                // The spec is pushed before the object so each panel loads the new object against
                // the new repository.
                mPropertiesPanel.UpdateRepositorySpec(repSpec);
                mPropertiesPanel.UpdateSelectedObject(selectedObjectInfo);
            }

            if (mAttributesPanel != null)
            {
                mAttributesPanel.UpdateRepositorySpec(repSpec);
                mAttributesPanel.UpdateInfo(selectedObjectInfo.Id);
            }
        }

        internal void Refresh()
        {
            if (mPropertiesPanel != null)
                mPropertiesPanel.Refresh();

            if (mAttributesPanel != null)
                mAttributesPanel.Refresh();
        }

        /// <summary>
        /// Empties the child panels first, then makes the empty-state message the view's only
        /// child.
        /// </summary>
        internal void Clear()
        {
            if (mPropertiesPanel != null)
                mPropertiesPanel.Clear();

            if (mAttributesPanel != null)
                mAttributesPanel.Clear();

            Children.Clear();

            Children.Add(mEmptyStatePanel);
        }

        /// <summary>
        /// The close button exists only in the shelves layout, so its click handler is detached
        /// only when it was attached in BuildAttributesHeaderArea.
        /// </summary>
        internal void Dispose()
        {
            if (mPropertiesPanel != null)
                mPropertiesPanel.Dispose();

            if (mAttributesPanel != null)
                mAttributesPanel.Dispose();

            if (mCloseButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mCloseButton, CloseButton_Click);
        }

        /// <summary>
        /// The properties panel is given this view as its diff launcher, and these members make its
        /// diff requests do nothing.
        /// </summary>
        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchBranchDiffs(BranchInfo branchInfo)
        {
            // no diffs
        }

        void PropertiesHeaderTitlePanel.ILaunchDiffs.LaunchChangesetDiffs(long changesetId)
        {
            // no diffs
        }

        /// <summary>
        /// The null check covers a click with no container, though the button is only built when a
        /// container was given.
        /// </summary>
        void CloseButton_Click(object sender, EventArgs e)
        {
            if (mDetailsViewContainer != null)
                mDetailsViewContainer.CloseDetailsView();
        }

        /// <summary>
        /// A null detailsViewContainer selects the properties layout; attributes are always
        /// requested. The empty-state panel is built in either case so that Clear can show it.
        /// </summary>
        void BuildComponents(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            IDetailsViewContainer detailsViewContainer,
            out Panel contentPanel,
            out Panel emptyStatePanel,
            out PropertiesPanel propertiesPanel,
            out RepObjectAttributesPanel attributesPanel,
            out Button closeButton)
        {
            Background = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.HierarchyPanelBackground);

            contentPanel = BuildContentPanel(
                repSpec, workspaceWindow, window,
                detailsViewContainer == null,
                true,
                out propertiesPanel,
                out attributesPanel,
                out closeButton);

            emptyStatePanel = BuildEmptyStatePanel();
        }

        /// <summary>
        /// showProperties chooses between the properties panel and the attributes header as the top
        /// child. Every out parameter is set to null first, so whichever branch is skipped leaves
        /// its control null, and callers must null-check them.
        /// </summary>
        DockPanel BuildContentPanel(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showProperties,
            bool showAttributes,
            out PropertiesPanel propertiesPanel,
            out RepObjectAttributesPanel attributesPanel,
            out Button closeButton)
        {
            DockPanel result = new DockPanel();

            propertiesPanel = null;
            attributesPanel = null;
            closeButton = null;

            if (showProperties)
            {
                propertiesPanel = new PropertiesPanel(
                    repSpec, this, workspaceWindow,
                    bIsObjectLinkClickable: false);

                DockPanel.SetDock(propertiesPanel, Dock.Top);

                result.Children.Add(propertiesPanel);
            }
            else
            {
                Panel attributesHeaderArea = BuildAttributesHeaderArea(out closeButton);

                DockPanel.SetDock(attributesHeaderArea, Dock.Top);

                result.Children.Add(attributesHeaderArea);
            }

            if (showAttributes)
            {
                attributesPanel = new RepObjectAttributesPanel(
                    repSpec, workspaceWindow, window, showProperties, false);
                // The attributes panel starts hidden, and nothing in this class makes it visible.
                attributesPanel.IsVisible = false;

                DockPanel.SetDock(attributesPanel, Dock.Top);

                result.Children.Add(attributesPanel);
            }

            return result;
        }

        /// <summary>
        /// Builds a title row with the attributes label, a right-aligned close button and a
        /// separator under it.
        /// </summary>
        Panel BuildAttributesHeaderArea(out Button closeButton)
        {
            DockPanel result = new DockPanel();
            result.Margin = new Thickness(0, 5, 0, 6);

            TextBlock titleTextBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.AttributesLabel));
            titleTextBlock.VerticalAlignment = VerticalAlignment.Center;
            titleTextBlock.Margin = new Thickness(10, 5);
            TextBlocks.AddH5Class(titleTextBlock);

            closeButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ActionClosePanel16x16),
                PlasticLocalization.GetString(PlasticLocalization.Name.CloseAction));
            closeButton.HorizontalAlignment = HorizontalAlignment.Right;
            closeButton.Margin = new Thickness(0, 0, 10, 0);

            // The click is wired through mEventExceptionsCatcher. That field's initializer has
            // already run before the constructor body calls this method, so it is not null yet.
            mEventExceptionsCatcher.SetClickEvent(closeButton, CloseButton_Click);

            Control separator =  Separators.CreateHorizontalSeparator();
            separator.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            result.AddChildren(
                null, titleTextBlock,
                null, closeButton,
                separator);

            return result;
        }

        /// <summary>
        /// Static because it uses no instance state; it holds only a centred, wrapping message
        /// telling the user that nothing is selected.
        /// </summary>
        static Panel BuildEmptyStatePanel()
        {
            Panel result = new Panel();

            TextBlock titleTextBlock = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoAttributesHaveBeenSelected));
            titleTextBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.FileMergeAreaBorder);
            titleTextBlock.VerticalAlignment = VerticalAlignment.Center;
            titleTextBlock.Margin = new Thickness(20);
            titleTextBlock.TextAlignment = TextAlignment.Center;
            titleTextBlock.TextWrapping = TextWrapping.Wrap;

            result.Children.Add(titleTextBlock);

            return result;
        }

        /// <summary>
        /// Implemented by the host of the shelves layout so the close button can ask it to close
        /// this view.
        /// </summary>
        internal interface IDetailsViewContainer
        {
            void CloseDetailsView();
        }

        /// <summary>
        /// Not readonly, because both UpdateRepositorySpec and UpdateSelectedObject replace it.
        /// </summary>
        RepositorySpec mRepSpec;
        readonly Panel mContentPanel;
        readonly Panel mEmptyStatePanel;
        /// <summary>
        /// Null in the shelves layout; every use checks for null first.
        /// </summary>
        readonly PropertiesPanel mPropertiesPanel;
        readonly RepObjectAttributesPanel mAttributesPanel;
        /// <summary>
        /// Non-null only in the shelves layout.
        /// </summary>
        readonly Button mCloseButton;
        readonly IDetailsViewContainer mDetailsViewContainer;
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();

        AttributesDetailsView(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            IDetailsViewContainer detailsViewContainer)
        {
            mRepSpec = repSpec;
            mDetailsViewContainer = detailsViewContainer;

            // The readonly fields are filled through out arguments. This is allowed only inside a
            // constructor, which is why the building code returns its controls rather than setting
            // the fields itself.
            BuildComponents(
                repSpec,
                workspaceWindow,
                window,
                detailsViewContainer,
                out mContentPanel,
                out mEmptyStatePanel,
                out mPropertiesPanel,
                out mAttributesPanel,
                out mCloseButton);
        }
    }
}
