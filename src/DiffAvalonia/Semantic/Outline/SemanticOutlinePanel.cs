/*
 * Runs the side panel that shows the semantic outline in one column of a grid, next to a splitter
 * column. It can be hidden, shown, collapsed to a strip holding the collapse button, or expanded
 * again. The panel starts hidden. Before collapsing or hiding, it remembers the column's expanded
 * width, and expanding restores that width through ControlAnimation. Before any width has been
 * saved, it uses a star share of the grid instead. The header's collapse button switches between
 * the two states. The difference list below it is a DifferencesPanel, and the diff info passed in
 * is forwarded to that panel.
 */
using System;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using Codice.CM.SemanticMerge;

using DiffAvalonia.Semantic.Outline;
using XDiffGui;

namespace DiffAvalonia.Semantic.Outline
{
    internal class SemanticOutlinePanel : DockPanel
    {
        internal SemanticOutlinePanel(
            ColumnDefinition semanticOutlineColumn,
            ColumnDefinition splitterColumn,
            GridSplitter splitter,
            ISemanticDifferencesNavigator diffsNavigator)
        {
            mSemanticOutlineColumn = semanticOutlineColumn;
            mSplitterColumn = splitterColumn;
            mSplitter = splitter;

            BuildComponents(diffsNavigator);

            // Starts hidden. Callers call ShowPanel when there are differences to show.
            IsVisible = false;
        }

        /// <summary>
        /// Does nothing if the panel is already visible. Otherwise it restores whichever state the
        /// user last left: collapsed or expanded.
        /// </summary>
        internal void ShowPanel()
        {
            if (IsVisible)
                return;

            if (mIsCollapsed)
                AdjustPanelAsCollapsed();
            else
                AdjustPanelAsExpanded();

            IsVisible = true;
        }

        /// <summary>
        /// Saves the width first, because SaveColumnsWidth ignores a hidden panel. It then shrinks
        /// the outline and splitter columns to zero, so the rest of the grid takes the space.
        /// </summary>
        internal void HidePanel()
        {
            SaveColumnsWidth();

            IsVisible = false;
            mSemanticOutlineColumn.Width = new GridLength(0);
            mSplitter.IsVisible = false;
            mSplitterColumn.Width = new GridLength(0);
        }

        internal void SetDifferencesInfo(SemanticDiffInfo semanticDiffInfo)
        {
            mDifferencesPanel.SetDifferencesInfo(semanticDiffInfo);
        }

        internal void ClearDifferencesInfo()
        {
            mDifferencesPanel.ClearDifferencesInfo();
        }

        internal void Dispose()
        {
            mDifferencesPanel.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mCollapseButton, CollapseButton_Click);
        }

        /// <summary>
        /// Toggles the state, so each click reverses the previous one.
        /// </summary>
        void CollapseButton_Click(object sender, EventArgs e)
        {
            if (!mIsCollapsed)
            {
                CollapseSemanticOutline();
                return;
            }

            ExpandSemanticOutline();
        }

        /// <summary>
        /// mIsCollapsed is cleared only after the layout change, matching the order used when
        /// collapsing.
        /// </summary>
        void ExpandSemanticOutline()
        {
            AdjustPanelAsExpanded();

            SetCollapseButtonMode(PlasticImages.Name.ArrowLeft,
                XDiffLocalization.GetString(XDiffLocalization.Name.HideOutline));

            mIsCollapsed = false;
        }

        /// <summary>
        /// The width must be saved while mIsCollapsed is still false, because SaveColumnsWidth
        /// skips collapsed panels.
        /// </summary>
        void CollapseSemanticOutline()
        {
            SaveColumnsWidth();

            AdjustPanelAsCollapsed();

            SetCollapseButtonMode(PlasticImages.Name.ArrowRight,
                XDiffLocalization.GetString(XDiffLocalization.Name.ShowOutline));

            mIsCollapsed = true;
        }

        /// <summary>
        /// Records the width only when the panel is visible and expanded. This stops the collapsed
        /// or hidden width from replacing the expanded width, which expanding restores.
        /// </summary>
        void SaveColumnsWidth()
        {
            if (!IsVisible || mIsCollapsed)
                return;

            mSemanticOutlineColumnWidth = mSemanticOutlineColumn.ActualWidth;
        }

        /// <summary>
        /// Hides the splitter so the collapsed strip cannot be dragged. The column is then animated
        /// toward COLLAPSE_BUTTON_SIZE, starting from the panel's current width.
        /// </summary>
        void AdjustPanelAsCollapsed()
        {
            mSplitter.IsVisible = false;
            mSplitterColumn.Width = new GridLength(0);

            ControlAnimation.ForGrid.ResizeColumn(
                mSemanticOutlineColumn,
                Bounds.Width, COLLAPSE_BUTTON_SIZE, mSemanticOutlineColumn.MinWidth,
                this, null, null);
        }

        /// <summary>
        /// With no width saved yet (-1), the column takes a 0.25 star share. For example, next to a
        /// 1* editor column that is a fifth of the space. Once a width has been saved, for example
        /// 300, expanding animates the column back to 300.
        /// </summary>
        void AdjustPanelAsExpanded()
        {
            mSplitterColumn.Width = GridLength.Auto;
            mSplitter.IsVisible = true;

            if (mSemanticOutlineColumnWidth == -1)
            {
                mSemanticOutlineColumn.Width = new GridLength(
                    SEMANTIC_OUTLINE_WIDTH_PERCENT, GridUnitType.Star);
                return;
            }

            ControlAnimation.ForGrid.ResizeColumn(
                mSemanticOutlineColumn,
                Bounds.Width, mSemanticOutlineColumnWidth, mSemanticOutlineColumn.MinWidth,
                this, null, null);
        }

        /// <summary>
        /// Swaps the arrow and tooltip. A left arrow with "hide" means the panel is expanded, and a
        /// right arrow with "show" means it is collapsed.
        /// </summary>
        void SetCollapseButtonMode(
            PlasticImages.Name imageName,
            string toolTip)
        {
            mCollapseButton.Content = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(imageName));
            ToolTip.SetTip(mCollapseButton, toolTip);
        }

        void BuildComponents(ISemanticDifferencesNavigator diffsNavigator)
        {
            Panel headerPanel = CreateHeaderPanel();

            mDifferencesPanel = new DifferencesPanel(diffsNavigator);
            // The left margin equals the collapse button's size.
            mDifferencesPanel.Margin = new Avalonia.Thickness(COLLAPSE_BUTTON_SIZE, 0, 0, 0);

            DockPanel.SetDock(headerPanel, Dock.Top);
            // As the last child added, the differences panel fills the space below the header.
            DockPanel.SetDock(mDifferencesPanel, Dock.Bottom);

            Children.Add(headerPanel);
            Children.Add(mDifferencesPanel);
        }

        Panel CreateHeaderPanel()
        {
            DockPanel panel = new DockPanel();

            TextBlock textBlock = ControlBuilder.TextBlocks.CreateTextBlock();
            textBlock.Margin = new Avalonia.Thickness(16, 7, 0, 6);
            // The title ends in an ellipsis when the column is too narrow to show it in full.
            textBlock.TextTrimming = Avalonia.Media.TextTrimming.CharacterEllipsis;
            textBlock.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;
            textBlock.Text = XDiffLocalization.GetString(XDiffLocalization.Name.HeaderLabel);
            
            mCollapseButton = ControlBuilder.Buttons.CreateButton(
                PlasticImages.GetImage(PlasticImages.Name.ArrowLeft),
                XDiffLocalization.GetString(XDiffLocalization.Name.HideOutline),
                COLLAPSE_BUTTON_SIZE);
            mCollapseButton.Padding = new Avalonia.Thickness(0);
            mCollapseButton.MinHeight = 0;
            mCollapseButton.Width = COLLAPSE_BUTTON_SIZE;
            mCollapseButton.Height = COLLAPSE_BUTTON_SIZE;
            mCollapseButton.Margin = new Avalonia.Thickness(0, 0, 5, 0);

            mEventExceptionsCatcher.SetClickEvent(
                mCollapseButton, CollapseButton_Click);

            DockPanel.SetDock(textBlock, Dock.Left);
            DockPanel.SetDock(mCollapseButton, Dock.Right);

            // The button is added before the text, so the dock panel places the button at the
            // right first. The text then fills what is left.
            panel.Children.Add(mCollapseButton);
            panel.Children.Add(textBlock);

            return panel;
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        bool mIsCollapsed = false;
        Button mCollapseButton;
        DifferencesPanel mDifferencesPanel;

        readonly GridSplitter mSplitter;
        readonly ColumnDefinition mSplitterColumn;
        readonly ColumnDefinition mSemanticOutlineColumn;

        /// <summary>
        /// -1 means no expanded width has been saved yet. AdjustPanelAsExpanded checks for this
        /// value.
        /// </summary>
        double mSemanticOutlineColumnWidth = -1;

        /// <summary>
        /// Used as the collapse button's width and height, as the collapsed column width, and as
        /// the differences panel's left margin.
        /// </summary>
        const double COLLAPSE_BUTTON_SIZE = 18;
        const double SEMANTIC_OUTLINE_WIDTH_PERCENT = 0.25;
    }
}
