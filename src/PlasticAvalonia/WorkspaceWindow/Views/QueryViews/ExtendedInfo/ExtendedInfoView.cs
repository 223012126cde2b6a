/*
 * A side panel that shows the properties and/or attributes of a selected repository object. Three
 * factories choose the layout. Build shows both panels. BuildForAttributesView shows only
 * properties. BuildForShelvesView shows both without a container, but with a container it shows
 * only attributes under a header that has a close button. The properties panel exists only when no
 * container is given, so every later method checks each panel for null. UpdateSelectedObject
 * pushes the repository spec and the object into whichever panels exist. CheckDirtyComments asks
 * the user before saving unsaved comment edits. Dispose releases both panels and unhooks the close
 * handler.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using Button = Avalonia.Controls.Button;
using Codice.CM.Common;
using Codice.Client.Common;
using PlasticAvalonia.Ui;
using PlasticAvalonia.WorkspaceWindow.Views.Properties;
using PlasticGui;
using PlasticAvalonia.WorkspaceWindow.Views.Attributes;

namespace PlasticAvalonia.WorkspaceWindow.Views.QueryViews.ExtendedInfo
{
    internal class ExtendedInfoView : DockPanel
    {
        internal const int MIN_WIDTH = 300;
        internal const double DEFAULT_WIDTH_RATIO = 0.25;

        /// <summary>
        /// The object currently shown. UpdateSelectedObject compares it by reference to decide
        /// whether a reload is needed.
        /// </summary>
        private RepObjectInfo mSelectedObjectInfo;

        private Button mCloseButton;
        private PropertiesPanel mPropertiesPanel;
        private AttributesPanel mAttributesPanel;
        private const double HEADER_AREA_HEIGHT = 62;
        /// <summary>
        /// Null unless a container was passed to BuildForShelvesView. The close button, and with it
        /// CloseButton_Click, exists only when this is set.
        /// </summary>
        private readonly IExtendedInfoViewContainer mExtendedInfoViewContainer;
        private readonly ProtectedEventsTranslator mEventsTranslator = new ProtectedEventsTranslator();

        internal static ExtendedInfoView Build(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            return new ExtendedInfoView(
                repSpec,
                workspaceWindow,
                window,
                true);
        }

        internal static ExtendedInfoView BuildForAttributesView(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            return new ExtendedInfoView(
                repSpec,
                workspaceWindow,
                window,
                false);
        }

        internal static ExtendedInfoView BuildForShelvesView(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            IExtendedInfoViewContainer extendedInfoViewContainer = null)
        {
            return new ExtendedInfoView(
                repSpec,
                workspaceWindow,
                window,
                true,
                extendedInfoViewContainer);
        }

        private ExtendedInfoView(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showAttributes,
            IExtendedInfoViewContainer extendedInfoViewContainer = null)
        {
            mExtendedInfoViewContainer = extendedInfoViewContainer;

            BuildComponents(
                repSpec,
                workspaceWindow,
                window,
                showAttributes,
                extendedInfoViewContainer);
        }

        /// <summary>
        /// Does nothing without a properties panel or without an edited comment. Otherwise it asks
        /// the user and saves only on a yes answer.
        /// </summary>
        internal void CheckDirtyComments()
        {
            if (mPropertiesPanel == null)
                return;

            if (!mPropertiesPanel.IsCommentDirty)
                return;

            if (!UserWantsSaveComments())
                return;

            mPropertiesPanel.SaveComments();
        }

        internal void UpdateSelectedObject(
            RepositorySpec repSpec,
            RepObjectInfo selectedObjectInfo)
        {
            // The same object is skipped only when a properties panel exists and its comment is
            // not dirty. With no properties panel, the same object still reloads the attributes
            // panel. A dirty comment also forces a reload.
            if (mSelectedObjectInfo == selectedObjectInfo)
            {
                if(mPropertiesPanel != null)
                {
                    if (!mPropertiesPanel.IsCommentDirty)
                        return;
                }
            }

            mSelectedObjectInfo = selectedObjectInfo;

            if(mPropertiesPanel != null)
            {
                // The spec is updated before Update, so the panel loads the new object against the
                // right repository.
                mPropertiesPanel.UpdateRepositorySpec(repSpec);
                mPropertiesPanel.Update(selectedObjectInfo);
            }

            if(mAttributesPanel != null)
            {
                mAttributesPanel.UpdateRepositorySpec(repSpec);
                // This reads selectedObjectInfo.Id, so a null object must not be passed while an
                // attributes panel exists.
                mAttributesPanel.Update(selectedObjectInfo.Id);
            }
        }

        internal void Refresh()
        {
            mPropertiesPanel?.Refresh();
            mAttributesPanel?.Refresh();
        }

        internal void Clear()
        {
            if (mPropertiesPanel != null)
                mPropertiesPanel.Clear();

            if (mAttributesPanel != null)
                mAttributesPanel.Clear();

            // Clearing the reference makes the next UpdateSelectedObject reload even if it passes
            // the previous object again.
            mSelectedObjectInfo = null;
        }

        /// <summary>
        /// ExtendedInfoView does not implement IDisposable, so the owner has to call this
        /// explicitly.
        /// </summary>
        internal void Dispose()
        {
            if (mPropertiesPanel != null)
                mPropertiesPanel.Dispose();

            if (mAttributesPanel != null)
                mAttributesPanel.Dispose();

            if(mCloseButton != null)
            {
                EventExceptionsCatcher.UnsetClickEvent(mCloseButton,
                    CloseButton_Click, mEventsTranslator);
            }
        }

        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            // Reached only when the header was built, which requires a non-null container.
            mExtendedInfoViewContainer.CloseExtendedInfoView();
        }

        /// <summary>
        /// Shows a question whose confirm button reads Yes. It returns true only when the user
        /// confirms.
        /// </summary>
        static bool UserWantsSaveComments()
        {
            string comment = PlasticLocalization.GetString(PlasticLocalization.Name.CommentDirtyEditCommentsQuestion);
            string explanation = PlasticLocalization.GetString(PlasticLocalization.Name.CommentDirtyExplanation);

            return GuiMessage.ShowQuestion(
                comment,
                explanation,
                PlasticLocalization.GetString(PlasticLocalization.Name.YesButton));
        }

        private void BuildComponents(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showAttributes,
            IExtendedInfoViewContainer extendedInfoViewContainer)
        {
            // The header with its caption and close button is docked to the top only in the
            // container variant.
            if(extendedInfoViewContainer != null)
            {
                Control attributesHeaderArea = BuildAttributesHeaderArea();
                DockPanel.SetDock(attributesHeaderArea, Dock.Top);

                Children.Add(attributesHeaderArea);
            }

            // Added last so that, as the DockPanel's final child, the grid fills the space left
            // under the optional header.
            Children.Add(BuildContentArea(
                    repSpec, workspaceWindow, window, showAttributes, extendedInfoViewContainer == null));
        }

        Panel BuildAttributesHeaderArea()
        {
            DockPanel mainPanel = new DockPanel();
            mainPanel.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            TextBlock captionName = TextBlocks.CreateTextBlock(PlasticLocalization.GetString(
                PlasticLocalization.Name.Attributes));
            captionName.VerticalAlignment = VerticalAlignment.Center;
            captionName.Margin = new Thickness(10, 5);
            captionName.AddH5Class();

            mCloseButton = Buttons.CreateSmallFlatButton(
                PlasticImages.GetImage(PlasticImages.Name.ExitMark),
                PlasticLocalization.GetString(PlasticLocalization.Name.Close));
            mCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
            mCloseButton.Margin = new Thickness(0, 0, 10, 0);

            EventExceptionsCatcher.SetClickEvent(mCloseButton,
                CloseButton_Click, mEventsTranslator);

            Control separator = Separators.CreateHorizontalSeparator();
            separator.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTop;

            mainPanel.AddChildren(
                null,
                captionName,
                null,
                mCloseButton,
                separator);

            return mainPanel;
        }

        /// <summary>
        /// The row layout follows the flags. With both panels, row 0 holds properties (star, min
        /// 200), row 1 an auto-height splitter and row 2 attributes (star, min 150). With
        /// attributes only, row 0 holds attributes at a fixed 380 pixels. With properties only,
        /// just row 0 exists.
        /// </summary>
        private Grid BuildContentArea(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showAttributes,
            bool showProperties)
        {
            Grid mainPanel = new Grid();

            if (showProperties)
            {
                var propertiesRow = new RowDefinition(1, GridUnitType.Star);
                propertiesRow.MinHeight = 200;
                mainPanel.RowDefinitions.Add(propertiesRow);

                mPropertiesPanel = new PropertiesPanel(
                    repSpec,
                    workspaceWindow);

                Grid.SetRow(mPropertiesPanel, 0);
                mainPanel.Children.Add(mPropertiesPanel);
            }

            // The splitter is added only when both panels are present, because it sits between
            // them.
            if (showProperties & showAttributes)
            {
                var propertiesSplitterRow = new RowDefinition(1, GridUnitType.Auto);
                mainPanel.RowDefinitions.Add(propertiesSplitterRow);

                GridSplitter propertiesSplitter = Splitters.CreateHorizontalSplitter();

                Grid.SetRow(propertiesSplitter, 1);
                mainPanel.Children.Add(propertiesSplitter);
            }

            // With no attributes, the grid holds at most the properties row.
            if (!showAttributes)
                return mainPanel;

            var attributesRow = new RowDefinition(1, GridUnitType.Star);
            attributesRow.MinHeight = 150;

            // Without properties, the star height from the constructor is replaced by a fixed
            // 380-pixel height. MinHeight of 150 still applies.
            if (!showProperties)
                attributesRow.Height = new GridLength(380, GridUnitType.Pixel);

            mainPanel.RowDefinitions.Add(attributesRow);

            mAttributesPanel = new AttributesPanel(
                repSpec,
                workspaceWindow,
                window);

            // Row 2 follows the properties row and the splitter. Otherwise the attributes panel is
            // the only row.
            Grid.SetRow(mAttributesPanel, showProperties ? 2 : 0);
            mainPanel.Children.Add(mAttributesPanel);
            return mainPanel;
        }

        /// <summary>
        /// Implemented by hosts that can hide this view. It is called when the header's close
        /// button is clicked.
        /// </summary>
        internal interface IExtendedInfoViewContainer
        {
            void CloseExtendedInfoView();
        }
    }
}
