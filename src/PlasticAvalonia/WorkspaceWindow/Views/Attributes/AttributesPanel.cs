/*
 * Shows the attributes of one repository object as a scrollable column of AttributePanel rows,
 * above a bar holding an apply button and a progress and validation area. Update stores an object
 * id and asks AttributesPanelOperations to reload. Results come back through Fill, which rebuilds
 * the rows, and the operations toggle the apply button through the enable and disable callbacks.
 * Whenever rows are added or removed, a row changes mode, or the list's width changes,
 * ResizePanels gives every name one width and every value one width. It splits the free space
 * between the two columns. With no rows, the scroll viewer shows an empty-list message in place of
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.CM.Common;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.WorkspaceWindow;
using PlasticGui.WorkspaceWindow.Attributes;

namespace PlasticAvalonia.WorkspaceWindow.Views.Attributes
{
    internal class AttributesPanel : DockPanel,
        AttributesPanelOperations.IAttributesPanel, AttributePanel.IAttributesPanel
    {
        /// <summary>
        /// Lower bounds for the name and value columns, used here and by each row for its own
        /// minimum widths.
        /// </summary>
        internal const double NAME_FIELD_MIN_WIDTH = 50;

        // Should be enough to accomodate a date in format yyyy-MM-ddTHH-mm-ss
        internal const double VALUE_FIELD_MIN_WIDTH = 100;
        /// <summary>
        /// Starts at 0 and is set to -1 by Clear.
        /// </summary>
        internal long ObjId { get { return mObjId; } }

        internal AttributesPanel(
            RepositorySpec repSpec,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            mRepSpec = repSpec;
            mWorkspaceWindow = workspaceWindow;
            mWindow = window;

            BuildComponents();
        }

        /// <summary>
        /// Only future loads use the new spec. Existing rows keep the spec they were built with
        /// until the next fill.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        /// <summary>
        /// Does nothing when the id equals the current one; use Refresh to reload the same object.
        /// </summary>
        internal void Update(long objId)
        {
            if (mObjId == objId)
                return;

            mObjId = objId;

            AttributesPanelOperations.Refresh(
                mRepSpec, mObjId, mProgressControls, this);
        }

        internal void Refresh()
        {
            AttributesPanelOperations.Refresh(
                mRepSpec, mObjId, mProgressControls, this);
        }

        internal void Clear()
        {
            // -1 makes any later Update with a real id reload.
            mObjId = -1;

            ClearAttributePanels();
        }

        internal void Dispose()
        {
            Clear();

            EventExceptionsCatcher.UnsetClickEvent(
                mApplyAttributesButton, ApplyAttributesButton_Click, mEventsTranslator);

            EventExceptionsCatcher.UnsetPropertyChangedEvent(
                mAttributesArea, AttributesArea_PropertyChanged, mEventsTranslator);
        }

        /// <summary>
        /// Only FillTable adds children to the attributes area, so every child is an
        /// AttributePanel. Each row's handlers are detached before the list is emptied.
        /// </summary>
        void ClearAttributePanels()
        {
            foreach (AttributePanel attPanel in mAttributesArea.Children)
                attPanel.Dispose();

            mAttributesArea.Children.Clear();
        }

        void AttributesPanelOperations.IAttributesPanel.Fill(
            AttributeRealizationInfo[] attributeRealizations)
        {
            FillTable(attributeRealizations);
        }

        void AttributesPanelOperations.IAttributesPanel.EnableApplyAttributesButton()
        {
            mApplyAttributesButton.IsEnabled = true;
        }

        void AttributesPanelOperations.IAttributesPanel.DisableApplyAttributesButton()
        {
            mApplyAttributesButton.IsEnabled = false;
        }

        void AttributePanel.IAttributesPanel.ResizeAttributePanels()
        {
            ResizePanels(mAttributesArea);
        }

        /// <summary>
        /// If this was the last row, ResizePanels switches the view to the empty-list message.
        /// </summary>
        void AttributePanel.IAttributesPanel.RemovePanel(
            AttributePanel attributePanel)
        {
            mAttributesArea.Children.Remove(attributePanel);
            ResizePanels(mAttributesArea);
        }

        /// <summary>
        /// Nothing awaits an async void handler, so failures from the dialog or from applying are
        /// caught here and passed to GUIExceptionHandler. mObjId is read after the await, so it is
        /// the id current when the dialog closes.
        /// </summary>
        async void ApplyAttributesButton_Click(
            object sender, EventArgs e)
        {
            try
            {
                ApplyAttributeData applyAttributeData = await ApplyAttributeDialog.ApplyAttributeAsync(
                    mRepSpec, mWorkspaceWindow, mWindow);

                AttributesPanelOperations.ApplyAttribute(
                    mRepSpec, mObjId, applyAttributeData,
                    mProgressControls, this);
            }
            catch (Exception ex)
            {
                GUIExceptionHandler.HandleException(ex);
            }
        }

        void AttributesArea_PropertyChanged(object sender, AvaloniaPropertyChangedEventArgs e)
        {
            if (e.Property != BoundsProperty)
                return;

            // Either bound is missing on the first layout pass, so there is no width to compare.
            if (e.NewValue == null || e.OldValue == null)
                return;

            Rect newValue = (Rect)e.NewValue;
            Rect oldValue = (Rect)e.OldValue;

            //Ignore height changes because this event is fired when an attribute is fill
            if (newValue.Width == oldValue.Width)
                return;

            ResizePanels(mAttributesArea);
        }

        void FillTable(AttributeRealizationInfo[] attributeRealizations)
        {
            // Old rows are disposed first so their handlers do not outlive them. A null or empty
            // result shows the empty-list message.
            ClearAttributePanels();

            if (attributeRealizations == null || attributeRealizations.Length == 0)
            {
                ShowEmptyAttributesText();
                return;
            }

            foreach (AttributeRealizationInfo attribute in attributeRealizations)
            {
                AttributePanel attributePanel = new AttributePanel(
                    mRepSpec, attribute, mProgressControls, this);

                mAttributesArea.Children.Add(attributePanel);
            }

            // Rows are sized before the last one gets its extra bottom margin. Rows are new on
            // each fill, so that margin is added once per row.
            ResizePanels(mAttributesArea);
            AddBottomMarginToLastElement(mAttributesArea);
        }

        void ResizePanels(Panel attributesArea)
        {
            // Also reached when the last row is removed, which swaps in the empty-list message.
            if (attributesArea.Children.Count == 0)
            {
                ShowEmptyAttributesText();
                return;
            }

            // Puts the list back as content, since the empty-list message may have replaced it.
            mScrollViewer.Content = mAttributesArea;

            List<TextBox> valueControls = new List<TextBox>();
            List<TextBlock> nameControls = new List<TextBlock>();

            foreach (AttributePanel attPanel in attributesArea.Children)
            {
                nameControls.Add(attPanel.NameField);
                // Rows in edit mode contribute their drop-down, and other rows their read-only
                // text box, so the column fits what is on screen.
                valueControls.Add(attPanel.Children.Any(
                    (c) => c is DropDownTextBox) ?
                        attPanel.ValuesDropDown :
                        attPanel.ValueField);
            }

            // For example, a list 400 wide leaves 400 - 20 - 64 = 316 to share between names and
            // values.
            double visibleAreaWidth =
                attributesArea.Bounds.Width
                - 20
                - 64;

            // The widest name, but never below 50.
            double nameFieldMinWidth = Math.Max(
                UniformControlWidth.GetMaxWidth(nameControls.ToArray()),
                AttributesPanel.NAME_FIELD_MIN_WIDTH);

            // 16 comes from the button's width and 2 from their margins
            double valueFieldMinWidth = Math.Max(
                UniformControlWidth.GetMaxWidth(valueControls.ToArray())
                + 16
                + 2,
                AttributesPanel.VALUE_FIELD_MIN_WIDTH);

            // With 316 free, a name wanting 80 and a value wanting 150 sum to 230, which fits, so
            // names get 80 and values get 316 - 80 = 236.
            CalculateNameAndValueFieldsWidth(
                visibleAreaWidth, nameFieldMinWidth, valueFieldMinWidth,
                out double nameColumnWidth, out double valueColumnWidth);

            // Every name gets the same width and every value gets the same width, so the columns
            // line up across rows.
            UniformControlWidth.MakeUniformWidths(nameColumnWidth, nameControls.ToArray());
            UniformControlWidth.MakeUniformWidths(valueColumnWidth, valueControls.ToArray());
        }

        void CalculateNameAndValueFieldsWidth(
            double availableSpace, double nameDesiredWidth, double valueDesiredWidth,
            out double nameWidth, out double valueWidth)
        {
            double namePercentageWidth = (1.0 / 3.0) * availableSpace;
            double valuePercentageWidth = (2.0 / 3.0) * availableSpace;

            //When the desired controls widths fit in the available space
            //give them their respective desired width
            //Whenever possible give each field their desired width
            //This may cause the rest of the area to be left empty

            //Example: The control's percentage widths are being exceeded
            //The desired width is exceeded by the name control but is doesn't exceed 33% of the available width
            //The value control desired width exceeds 66% of the available width
            //Give the attributes' name control its desired width
            //Give the value control the rest of the available space

                        //Example: There are available space left
            //The desired width is not exceeded by the name control but it exceeds 33% of the available width
            //The value control desired width doesn't exceed 66% of the available width
            //Give the value control its desired width
            //Give the attribute's name control the rest of the available space

            //Example: There's no available space
            //The desired width is exceeded by the name control and it exceeds 33% of the available width
            //The value control desired width also exceeds 66% of the available width
            //Give both controls' width percentages

            bool availableSpaceFitsAllDesiredWidth = nameDesiredWidth + valueDesiredWidth < availableSpace;
            // The shares add up to the whole space, so if both fields fit their shares the sum can
            // reach the space only at equality. That case falls to the last branch, which then
            // yields the same widths.
            bool nameFitsItsPercentage = nameDesiredWidth <= namePercentageWidth;
            bool valueFitsItsPercentage = valueDesiredWidth <= valuePercentageWidth;
            // With 300 free (shares 100 and 200), a name of 80 and a value of 250 sum to 330. The
            // name fits and the value does not, so the widths are 80 and 220.
            bool nameFitsAndValuePercentageIsExceeded = !valueFitsItsPercentage && nameFitsItsPercentage;
            // With 300 free, a name of 150 and a value of 180 sum to 330. The value fits and the
            // name does not, so the widths are 180 and 120.
            bool valueFitsAndNamePercentageIsExceeded = valueFitsItsPercentage && !nameFitsItsPercentage;

            // The sum must be strictly less than the space. When it is, the whole leftover goes to
            // the value column.
            if (availableSpaceFitsAllDesiredWidth || nameFitsAndValuePercentageIsExceeded)
            {
                nameWidth = nameDesiredWidth;
                valueWidth = availableSpace - nameWidth;
            }
            else if(valueFitsAndNamePercentageIsExceeded)
            {
                valueWidth = valueDesiredWidth;
                nameWidth = availableSpace - valueWidth;
            }
            else
            {
                // Reached when neither field fits its share, such as a name of 150 and a value of
                // 250 with 300 free, giving 100 and 200.
                nameWidth = namePercentageWidth;
                valueWidth = valuePercentageWidth;
            }
        }

        void ShowEmptyAttributesText()
        {
            // Built on first need and reused after that.
            if (mEmptyAttributesText == null)
            {
                mEmptyAttributesText =
                    TextBlocks.CreateLabelTextBlock(PlasticLocalization.GetString(
                        PlasticLocalization.Name.EmptyAttributesTable));
                mEmptyAttributesText.HorizontalAlignment = HorizontalAlignment.Center;
                mEmptyAttributesText.VerticalAlignment = VerticalAlignment.Center;
            }

            mScrollViewer.Content = mEmptyAttributesText;
        }

        static void AddBottomMarginToLastElement(StackPanel attributesArea)
        {
            if (attributesArea.Children.Count == 0)
                return;

            Control lastAttribute = attributesArea.Children[attributesArea.Children.Count - 1];

            // Adds 5 to the bottom of the last row's existing margin.
            lastAttribute.Margin = lastAttribute.Margin + new Thickness(0, 0, 0, 5);
        }

        void BuildComponents()
        {
            ClipToBounds = true;
            Margin = new Thickness(10, 5);

            // The bottom bar is docked and added first. The attributes area, added last, fills the
            // rest of the DockPanel.
            Panel bottomArea = CreateBottomArea();
            DockPanel.SetDock(bottomArea, Dock.Bottom);

            Children.Add(bottomArea);
            Children.Add(CreateAttributesArea());
        }

        Control CreateAttributesArea()
        {
            // Its content switches between the list of rows and the empty-list message.
            mScrollViewer = new ScrollViewer();

            mAttributesArea = new StackPanel();
            mAttributesArea.Orientation = Orientation.Vertical;
            EventExceptionsCatcher.SetPropertyChangedEvent(
                mAttributesArea,
                AttributesArea_PropertyChanged,
                mEventsTranslator);

            mScrollViewer.Content = mAttributesArea;
            mScrollViewer.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ControlBorderThinColor);

            Border border = Borders.CreateBorder(mScrollViewer, new Thickness(1));
            border.Margin = new Thickness(0, 5, 0, 0);

            return border;
        }

        Panel CreateBottomArea()
        {
            DockPanel panel = new DockPanel();

            mApplyAttributesButton = Buttons.CreateButton(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.ApplyAttributeButton));

            EventExceptionsCatcher.SetClickEvent(
                mApplyAttributesButton, ApplyAttributesButton_Click, mEventsTranslator);

            mApplyAttributesButton.HorizontalAlignment = HorizontalAlignment.Right;

            ValidationArea validationArea = new ValidationArea();

            // Every row is given these progress controls in FillTable, so they must exist before
            // the first fill. BuildComponents creates them in the constructor.
            mProgressControls = new ProgressControlsForDialogs(
                validationArea.Progress, validationArea.Label);

            DockPanel.SetDock(mApplyAttributesButton, Dock.Right);
            panel.Children.Add(mApplyAttributesButton);
            panel.Children.Add(validationArea);

            return panel;
        }

        Button mApplyAttributesButton;
        StackPanel mAttributesArea;
        ScrollViewer mScrollViewer;
        TextBlock mEmptyAttributesText;

        RepositorySpec mRepSpec;
        long mObjId;
        ProgressControlsForDialogs mProgressControls;

        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly Window mWindow;
        readonly ProtectedEventsTranslator mEventsTranslator =
            new ProtectedEventsTranslator();

        const int VALUE_TEXTBOX_PADDING = 8;
        const int VALUE_TEXTBOX_BORDER_THICKNESS = 1;
    }
}
