/*
 * Draws a narrow strip beside a text editor: it shows the editor's text regions and overlays one
 * checkbox for each visible conflict of a single contributor type. Scroll-offset changes, size
 * changes, SetConflicts and Redraw each invalidate the inner drawing control and queue
 * LayoutCheckBoxes on the UI dispatcher. LayoutCheckBoxes turns each qualifying conflict into a
 * contributor plus a top offset, and SetupCheckBoxes places these on a pool of reused checkboxes,
 * hiding any surplus. Clicking a checkbox makes its conflict current and then selects this bar's
 * contributor type. Dispose unhooks the scroll handler and empties the pool.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using AvaloniaEdit;

using Codice.CM.Client.Differences.Graphic;
using Codice.Client.Common.Threading;

using MergetoolGui.Merge;
using XDiffGui.Drawing;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using AppUiFramework.Threading;
using DiffAvalonia;

namespace XMergeAvalonia
{
    class ContributorSelectionBar : Canvas
    {
        /// <summary>
        /// Returns the whole pool, hidden checkboxes included, so callers must check IsVisible
        /// themselves.
        /// </summary>
        internal List<CheckBox> VisibleCheckboxes { get { return mCheckBoxPool; } }

        /// <summary>
        /// Shared width of the bar and of every checkbox, so a checkbox fills the bar horizontally.
        /// </summary>
        const double WIDTH = 17f;

        /// <summary>
        /// Grows in SetupCheckBoxes when more boxes are needed and never shrinks there; only
        /// ReleaseCheckBoxPool empties it.
        /// </summary>
        List<CheckBox> mCheckBoxPool = new List<CheckBox>();
        /// <summary>
        /// Assigned by SetConflicts and enumerated on every LayoutCheckBoxes run.
        /// </summary>
        List<ConflictManagerInfo> mConflicts;

        readonly TextEditor mTextEditor;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
        readonly ContributorTypes mContributorType;
        readonly IConflictsSelector mConflictsSelector;
        readonly ICurrentConflictUpdater mCurrentConflictUpdater;

        /// <summary>
        /// Created in BuildComponents and kept as a canvas child even after ReleaseCheckBoxPool
        /// clears the other children.
        /// </summary>
        TextRegionsDrawingControl mTextRegionsDrawingControl;

        internal ContributorSelectionBar(
            TextEditor textEditor,
            ContributorTypes contributorType,
            IConflictsSelector conflictsSelector,
            ICurrentConflictUpdater currentConflictUpdater)
        {
            mTextEditor = textEditor;
            mContributorType = contributorType;
            mConflictsSelector = conflictsSelector;
            mCurrentConflictUpdater = currentConflictUpdater;

            // Dispose must unhook this subscription with the same handler.
            mEventExceptionsCatcher.SetScrollOffsetChangedEvent(
                mTextEditor.TextArea.TextView,
                TextView_ScrollOffsetChanged);
            BuildComponents();
        }

        internal void SetConflicts(List<ConflictManagerInfo> conflicts)
        {
            mConflicts = conflicts;

            // Regions repaint at once, while checkbox placement is deferred to the dispatcher.
            mTextRegionsDrawingControl.InvalidateVisual();

            // Queued one step below Render priority, so work already queued at Render priority
            // runs first.
            PlasticDispatcher.Post(
                LayoutCheckBoxes,
                Avalonia.Threading.DispatcherPriority.Render - 1);
        }

        internal void Redraw()
        {
            mTextRegionsDrawingControl.InvalidateVisual();

            // Unlike the other layout paths, this one posts at the dispatcher's default priority.
            Avalonia.Threading.Dispatcher.UIThread.Post(
                delegate (){
                    LayoutCheckBoxes();
                });
        }

        /// <summary>
        /// Does nothing when no pooled checkbox is tagged with this contributor. A hidden checkbox
        /// can still match, because hiding it does not clear its Tag.
        /// </summary>
        internal void SetContributorCheckBoxState(ContributorManagerInfo contributor, bool isChecked)
        {
            CheckBox checkbox = GetCheckBoxFromContributor(contributor);

            if (checkbox == null)
                return;

            checkbox.IsChecked = isChecked;
        }

        /// <summary>
        /// Hides the base method rather than overriding it, so the inner control is also
        /// invalidated only when the call goes through this type.
        /// </summary>
        public new void InvalidateVisual()
        {
            base.InvalidateVisual();
            mTextRegionsDrawingControl.InvalidateVisual();
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            // A Canvas does not stretch its children, so the drawing control's width is copied
            // from the bar on each bounds change before the checkboxes are laid out again.
            if (change.Property == BoundsProperty)
            {
                this.mTextRegionsDrawingControl.Width = Bounds.Width;

                Avalonia.Threading.Dispatcher.UIThread.Post(
                    delegate (){
                        LayoutCheckBoxes();
                    },
                    Avalonia.Threading.DispatcherPriority.Render - 1);
            }
        }

        internal void Dispose()
        {
            // Undoes the constructor's scroll subscription and each checkbox's click subscription;
            // the drawing control stays a child.
            mEventExceptionsCatcher.UnsetScrollOffsetChangedEvent(
                mTextEditor.TextArea.TextView,
                TextView_ScrollOffsetChanged);

            ReleaseCheckBoxPool();
        }

        /// <summary>
        /// Runs on every scroll. The final InvalidateVisual call is this class's own version, so
        /// the drawing control is invalidated a second time.
        /// </summary>
        void TextView_ScrollOffsetChanged(object sender, EventArgs e)
        {
            mTextRegionsDrawingControl.InvalidateVisual();

            PlasticDispatcher.Post(
                LayoutCheckBoxes,
                Avalonia.Threading.DispatcherPriority.Render - 1);

            InvalidateVisual();
        }

        internal void LayoutCheckBoxes()
        {
            // While visual lines are invalid, the checkboxes keep their previous positions and
            // visibility.
            if (!mTextEditor.TextArea.TextView.HasValidVisualLines())
                return;

            // The drawing info is only checked for presence here; without it no layout happens.
            TextBoxDrawingInfo drawingInfo = mTextEditor.Tag as TextBoxDrawingInfo;

            if (drawingInfo == null)
                return;

            int firstLineNumber = mTextEditor.TextArea.TextView.GetFirstVisibleLine();
            int lastLineNumber = mTextEditor.TextArea.TextView.GetLastVisibleLine();

            List<CheckBoxTag> checkBoxesTagList = new List<CheckBoxTag>();

            foreach (ConflictManagerInfo conflict in mConflicts)
            {
                // Conflicts with no contributor of this bar's type, with zero real lines, or
                // starting outside the visible line range get no checkbox.
                ContributorManagerInfo contributor = GetContributorInfo(conflict, mContributorType);
                if (contributor == null)
                    continue;

                if (contributor.NumRealLines == 0)
                    continue;

                if (!TextRegionChecker.IsLineVisible(contributor.RealInitialPosition, firstLineNumber, lastLineNumber))
                    continue;

                AvaloniaEdit.Rendering.VisualLine visualLine =
                    mTextEditor.TextArea.TextView.GetVisualLine(contributor.RealInitialPosition);
                if (visualLine == null)
                    continue;

                // VisualTop is measured from the document top, so subtracting the vertical scroll
                // offset gives a position inside the bar. For example, VisualTop 320 and offset
                // 300.4 give Math.Round(20.6), which is 21.
                double rectTop =
                    Math.Round(visualLine.VisualTop - mTextEditor.TextArea.TextView.ScrollOffset.Y + 1);

                checkBoxesTagList.Add(new CheckBoxTag(contributor, rectTop));
            }

            SetupCheckBoxes(checkBoxesTagList);
        }

        void SetupCheckBoxes(
            List<CheckBoxTag> checkBoxTags)
        {
            // Walks up to the larger of the two counts. With 2 tags and 5 pooled boxes, boxes 0–1
            // are placed and 2–4 are hidden; with 4 tags and 2 pooled boxes, 2 new boxes are
            // built.
            for (int i = 0; i < Math.Max(checkBoxTags.Count, mCheckBoxPool.Count); i++)
            {
                if (i > mCheckBoxPool.Count - 1)
                {
                    CheckBox newCheckBox = BuildCheckBox();

                    mCheckBoxPool.Add(newCheckBox);

                    // New boxes join the canvas children after the drawing control, so they draw
                    // on top of the regions.
                    this.Children.Add(newCheckBox);
                }

                if (i > checkBoxTags.Count - 1)
                {
                    // Surplus boxes are only hidden, and they keep their old Tag.
                    mCheckBoxPool[i].IsVisible = false;
                    continue;
                }

                mCheckBoxPool[i].Tag = checkBoxTags[i].Contributor;
                // The checked state is taken from the contributor each time, which overwrites any
                // state set directly on the box.
                mCheckBoxPool[i].IsChecked = checkBoxTags[i].Contributor.Selected;

                SetTop(mCheckBoxPool[i], checkBoxTags[i].RectTop);
                mCheckBoxPool[i].IsVisible = true;

                // A new tooltip panel is built for each visible box on every layout pass.
                ToolTip.SetTip(mCheckBoxPool[i], BuildTooltip());
            }
        }

        /// <summary>
        /// Stacks the type-specific tooltip line above a description line, with 3 as the spacing
        /// argument.
        /// </summary>
        Panel BuildTooltip()
        {
            return
                AppUiFramework.EntriesPacker.CreateVPanel(3,
                    AppUiFramework.ControlBuilder.TextBlocks.CreateTextBlock(GetTooltipString()),
                    AppUiFramework.ControlBuilder.TextBlocks.CreateDescriptionTextBlock(
                        MergetoolGui.MergetoolLocalization.GetString(
                            MergetoolGui.MergetoolLocalization.Name.ClickContributorCheckbox)));
        }

        string GetTooltipString()
        {
            // The shortcut text is inserted into the localized string; any type outside the three
            // cases gets an empty tooltip line.
            switch (mContributorType)
            {
                case ContributorTypes.Source:
                    return MergetoolGui.MergetoolLocalization.GetString(
                        MergetoolGui.MergetoolLocalization.Name.SelectSrcContributorTooltip,
                        GetMergetoolShortcut.ForSelectSrcContributor().ToDisplayString()); 
                case ContributorTypes.Destination:
                    return MergetoolGui.MergetoolLocalization.GetString(
                        MergetoolGui.MergetoolLocalization.Name.SelectDstContributorTooltip,
                        GetMergetoolShortcut.ForSelectDstContributor().ToDisplayString());
                case ContributorTypes.Base:
                    return MergetoolGui.MergetoolLocalization.GetString(
                        MergetoolGui.MergetoolLocalization.Name.SelectBaseContributorTooltip,
                        GetMergetoolShortcut.ForSelectBaseContributor().ToDisplayString());
                default:
                    return string.Empty;
            }
        }

        CheckBox GetCheckBoxFromContributor(ContributorManagerInfo contributor)
        {
            foreach (CheckBox checkbox in mCheckBoxPool)
            {
                // Tag is typed object, so this compares by reference and needs the same
                // contributor instance.
                if (checkbox.Tag == contributor)
                    return checkbox;
            }

            return null;
        }

        /// <summary>
        /// Returns the first contributor of the requested type, or null if the conflict has none.
        /// </summary>
        static ContributorManagerInfo GetContributorInfo(
            ConflictManagerInfo conflict,
            ContributorTypes contributorType)
        {
            foreach (ContributorManagerInfo info in conflict.Contributors)
            {
                if (info.Type == contributorType)
                    return info;
            }

            return null;
        }

        void ReleaseCheckBoxPool()
        {
            // Re-adding the drawing control after Clear keeps the regions visible once the
            // checkboxes are gone.
            this.Children.Clear();
            this.Children.Add(mTextRegionsDrawingControl);

            foreach (CheckBox checkbox in mCheckBoxPool)
            {
                // The Tag is cleared and the click handler removed before the pool is emptied.
                checkbox.Tag = null;
            
                mEventExceptionsCatcher.UnsetClickEvent(
                    checkbox, CheckBox_Click);
            }

            mCheckBoxPool.Clear();
        }

        void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // Clicks on a box whose Tag is not a contributor are ignored.
            ContributorManagerInfo contributor = ((CheckBox)sender).Tag as ContributorManagerInfo;
            if (contributor == null)
                return;

            TextBoxDrawingInfo drawingInfo = mTextEditor.Tag as TextBoxDrawingInfo;
            // Maps the contributor's start position, minus one, through the editor's mapping to
            // get the line index passed to the updater.
            VirtualMappingIndex mappingIndex = new VirtualMappingIndex(drawingInfo.Mapping);
               
            mCurrentConflictUpdater.SetCurrentConflict(
                mappingIndex.GetLineIndex(contributor.RealInitialPosition - 1));

            // Runs after the current conflict is set. SelectConflict receives only the contributor
            // type, not the conflict.
            mConflictsSelector.SelectConflict(mContributorType);
        }

        void BuildComponents()
        {
            this.Width = WIDTH;

            this.Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.LineDifferencesMargin);

            // Clipping keeps boxes near the top or bottom edge from drawing outside the bar.
            this.ClipToBounds = true;

            mTextRegionsDrawingControl = new TextRegionsDrawingControl(mTextEditor);
            this.Children.Add(mTextRegionsDrawingControl);
        }

        /// <summary>
        /// Each new box hooks CheckBox_Click through the catcher; ReleaseCheckBoxPool removes that
        /// hook.
        /// </summary>
        CheckBox BuildCheckBox()
        {
            CheckBox result = new CheckBox();

            mEventExceptionsCatcher.SetClickEvent(result, CheckBox_Click);

            result.Classes.Add("embeddedInTextEditor");

            // Minimum sizes and spacing are zeroed so the box can shrink to the fixed WIDTH by 15
            // size.
            result.MinWidth = 0;
            result.MinHeight = 0;
            result.Width = WIDTH;
            result.Height = 15f;

            result.Margin = new Avalonia.Thickness(0);
            result.Padding = new Avalonia.Thickness(0);

            return result;
        }

        /// <summary>
        /// Pairs a contributor with its computed top offset between LayoutCheckBoxes and
        /// SetupCheckBoxes.
        /// </summary>
        class CheckBoxTag
        {
            internal ContributorManagerInfo Contributor { get; }
            internal double RectTop { get; }

            internal CheckBoxTag(
                ContributorManagerInfo contributor,
                double rectTop)
            {
                Contributor = contributor;
                RectTop = rectTop;
            }
        }

        /// <summary>
        /// Paints the editor's text regions across its own width, which the bar sets on each bounds
        /// change.
        /// </summary>
        class TextRegionsDrawingControl : Control
        {
            TextEditor mTextEditor;

            internal TextRegionsDrawingControl(TextEditor textEditor)
            {
                mTextEditor = textEditor;
            }

            public override void Render(DrawingContext context)
            {
                base.Render(context);

                // Skips painting while the editor's visual lines are invalid.
                if (!mTextEditor.TextArea.TextView.VisualLinesValid)
                    return;

                try
                {
                    TextBoxDrawingInfo drawingInfo = mTextEditor.Tag as TextBoxDrawingInfo;

                    if (drawingInfo != null)
                    {
                        TextEditorDrawing.DrawTextRegions(
                            context,
                            this.Bounds.Width,
                            drawingInfo,
                            mTextEditor,
                            false);
                    }
                }
                catch (Exception e)
                {
                    // Render failures are logged and not rethrown.
                    ExceptionsHandler.LogException(e);
                }
            }
        }
    }
}
