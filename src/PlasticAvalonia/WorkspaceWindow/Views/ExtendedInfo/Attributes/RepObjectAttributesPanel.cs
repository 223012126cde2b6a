/*
 * Wraps a RepObjectAttributesList with its add button and progress area. It is laid out either as
 * a collapsible section with an empty-state row or as a plain block with an optional bold label.
 * The constructor builds everything once, and later calls such as UpdateInfo, Refresh, Clear and
 * UpdateRepositorySpec are forwarded to the list. The add button is handed to the list, which
 * enables and disables it, and its click starts the list's add-attribute dialog. Size changes of
 * this panel are passed on so that the badges stay capped to the available width.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.CM.Common;
using PlasticGui;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    internal class RepObjectAttributesPanel : DockPanel
    {
        internal RepObjectAttributesList AttributesList { get => mAttributesList; }
        internal Control EmptyStateRow { get => mEmptyStateRow; }
        internal TextBlock EmptyStateMessage { get => mEmptyStateMessage; }

        /// <summary>
        /// Owns the add button's click registration; Dispose removes it through this same instance.
        /// </summary>
        EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly Button mAddButton;
        readonly RepObjectAttributesList mAttributesList;
        readonly Control mEmptyStateRow;
        readonly TextBlock mEmptyStateMessage;
        /// <summary>
        /// Stays null unless the panel is built with bShowAsSection.
        /// </summary>
        readonly Expander mSectionExpander;

        /// <summary>
        /// Minimum height of the empty-state row, which the row keeps even while its message is
        /// hidden.
        /// </summary>
        internal const int EMPTY_STATE_HEIGHT = 28;

        internal RepObjectAttributesPanel(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showLabel = true,
            bool bShowAsSection = false)
        {
            BuildComponents(
                repSpec,
                workspaceWindow,
                window,
                showLabel,
                bShowAsSection,
                out mAttributesList,
                out mAddButton,
                out mEmptyStateRow,
                out mEmptyStateMessage,
                out mSectionExpander);
        }

        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mAttributesList.UpdateRepositorySpec(repSpec);
        }

        internal void UpdateInfo(long objId)
        {
            // Hides the whole panel when no object is selected (-1), then lets the list clear or
            // reload.
            IsVisible = (objId != -1);
            mAttributesList.UpdateInfo(objId);
        }

        internal void Clear()
        {
            mAttributesList.Clear();
        }

        internal void SetSectionTitle(string title)
        {
            // mSectionExpander is only built in section mode.
            DetailsSectionExpander.SetHeaderText(mSectionExpander, title);
        }

        internal void Refresh()
        {
            mAttributesList.Refresh();
        }

        internal void Dispose()
        {
            // Clearing disposes every badge; the add button handler is then unhooked.
            mAttributesList.Clear();
            mEventExceptionsCatcher.UnsetClickEvent(mAddButton, AddButton_Click);
        }

        void AddButton_Click(object sender, System.EventArgs e)
        {
            mAttributesList.AddAttribute();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            
            // Bounds changes of this panel drive the badge width cap, which the list recomputes
            // from its own width.
            if (change.Property == BoundsProperty)
                mAttributesList.UpdateAttributePanelMaxWidths();
        }

        void BuildComponents(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            bool showLabel,
            bool bShowAsSection,
            out RepObjectAttributesList attributesList,
            out Button applyAttributesButton,
            out Control emptyStateRow,
            out TextBlock emptyStateMessage,
            out Expander sectionExpander)
        {
            ClipToBounds = true;
            VerticalAlignment = VerticalAlignment.Top;
            // Out parameters must be assigned on every path. In plain mode these three stay null,
            // and RepObjectAttributesList then treats the panel as having no empty state.
            emptyStateRow = null;
            emptyStateMessage = null;
            sectionExpander = null;

            // The empty row is built before the attributes area because the list receives it in
            // its constructor.
            if (bShowAsSection)
                emptyStateRow = BuildEmptyStateRow(out emptyStateMessage);

            Control attributesArea = CreateAttributesArea(
                repSpec,
                workspaceWindow,
                window,
                emptyStateRow,
                emptyStateMessage,
                out attributesList,
                out applyAttributesButton);

            // Section mode returns early, so showLabel and the 8-unit side margin apply only to
            // the plain layout.
            if (bShowAsSection)
            {
                sectionExpander = DetailsSectionExpander.Build(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.AttributesLabel),
                    attributesArea);
                Children.Add(sectionExpander);
                return;
            }

            Margin = new Thickness(8, 0);

            if (showLabel)
            {
                TextBlock attributesLabel = TextBlocks.CreateTextBlock(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.AttributesLabel));
                attributesLabel.FontWeight = FontWeight.Bold;
                attributesLabel.Margin = new Thickness(2, 3, 0, 6);
                // Docked to the top so that the attributes area fills the rest of the panel.
                DockPanel.SetDock(attributesLabel, Dock.Top);

                Children.Add(attributesLabel);
            }

            Children.Add(attributesArea);
        }

        Control CreateAttributesArea(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window,
            Control emptyStateRow,
            Control emptyStateMessage,
            out RepObjectAttributesList attributesList,
            out Button applyAttributesButton)
        {
            StackPanel content = new StackPanel();
            // Order inside the stack is the empty row, then the badge list, then the add button
            // with its progress area.
            if (emptyStateRow != null)
                content.Children.Add(emptyStateRow);

            DockPanel dockPanel = new DockPanel();

            applyAttributesButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.AddAttributeButton));
            mEventExceptionsCatcher.SetClickEvent(applyAttributesButton, AddButton_Click);
            applyAttributesButton.HorizontalAlignment = HorizontalAlignment.Left;
            applyAttributesButton.MinHeight = 24;
            applyAttributesButton.Padding = new Thickness(6, 2);
            applyAttributesButton.Margin = new Thickness(2, 4, 4, 4);

            ValidationArea validationArea = new ValidationArea();
            validationArea.MinHeight = 0;
            // The label gets zero height so that only the progress indicator takes space in this
            // row.
            validationArea.Label.Height = 0;

            // Progress from attribute loads and changes goes to this area; the list passes it on
            // to every badge it creates.
            IProgressControls progressControls =
                new ProgressControlsForDialogs(
                    validationArea.Progress,
                    validationArea.Label);

            attributesList = new RepObjectAttributesList(
                applyAttributesButton,
                emptyStateRow,
                emptyStateMessage,
                repSpec,
                progressControls,
                workspaceWindow,
                window);

            dockPanel.AddChildren(
                null, applyAttributesButton, validationArea, null, null,
                DockPanelChildrenOrder.Default);

            content.Children.Add(attributesList);
            content.Children.Add(dockPanel);

            return content;
        }

        static Control BuildEmptyStateRow(out TextBlock emptyStateMessage)
        {
            emptyStateMessage = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.WkInfoAttributesEmpty));
            emptyStateMessage.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.LabelText);
            emptyStateMessage.TextWrapping = TextWrapping.Wrap;
            emptyStateMessage.TextAlignment = TextAlignment.Left;
            emptyStateMessage.VerticalAlignment = VerticalAlignment.Center;
            // Starts hidden; RepObjectAttributesList shows it only when the object has no
            // attributes.
            emptyStateMessage.IsVisible = false;

            Border border = new Border();
            border.MinHeight = EMPTY_STATE_HEIGHT;
            border.Margin = new Thickness(2, 0, 0, 0);
            border.Padding = new Thickness(0, 0, 0, 4);
            border.Child = emptyStateMessage;

            return border;
        }
    }
}
