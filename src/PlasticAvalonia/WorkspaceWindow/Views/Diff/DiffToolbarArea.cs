/*
 * Builds the strip above a diff tree. A filter box and two toggle buttons, one for changes pending
 * to integrate and one for skipping merge tracking, always appear. A diff mode selector and a
 * find-in-files button are added only by the diff-window factory. Both factories go through the
 * private constructor, which stores the find-in-files listener and lets BuildComponents create
 * every control and return it through out parameters into readonly fields. The controls are
 * exposed as properties so the owning view can wire their behaviour; only the find-in-files click
 * is handled here, and it is forwarded to the listener.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.Layout;
using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using PlasticAvalonia.WorkspaceWindow.FindInFiles;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views.Diff
{
    internal class DiffToolbarArea : DockPanel
    {
        /// <summary>
        /// Diff-window variant: shows both the mode selector and the find-in-files button.
        /// </summary>
        internal static DiffToolbarArea BuildForDiffWindow(
            IFilterableTable filterableView,
            Control diffView,
            IFindInFilesListener findInFilesListener,
            DiffModeSelector.IDiffModeListener diffModeListener)
        {
            return new DiffToolbarArea(
                filterableView,
                diffView,
                findInFilesListener,
                diffModeListener,
                true,
                true);
        }

        /// <summary>
        /// Embedded variant: neither optional control is created, so DiffModeSelector and
        /// FindInFilesButton return null and callers must check them before use.
        /// </summary>
        internal static DiffToolbarArea BuildForEmbeddedView(
            IFilterableTable filterableView,
            Control diffView,
            IFindInFilesListener findInFilesListener,
            DiffModeSelector.IDiffModeListener diffModeListener)
        {
            return new DiffToolbarArea(
                filterableView,
                diffView,
                findInFilesListener,
                diffModeListener,
                false,
                false);
        }

        internal FilterEntry FilterEntry { get { return mFilterEntry; } }
        internal ToggleButton SkipMergeTrackingButton { get { return mSkipMergeTrackingButton; } }
        internal ToggleButton PendingToIntegrateButton { get { return mPendingToIntegrateButton; } }
        internal DiffModeSelector DiffModeSelector { get { return mDiffModeSelector; } }
        internal Button FindInFilesButton { get { return mFindInFilesButton; } }

        /// <summary>
        /// The find-in-files click is the only handler this class registers, and that button exists
        /// only in the diff-window variant, hence the null check.
        /// </summary>
        internal void Dispose()
        {
            if (mFindInFilesButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(
                    mFindInFilesButton, FindInFilesButton_Click);
            }
        }

        void FindInFilesButton_Click(object sender, EventArgs e)
        {
            // A null listener makes the click do nothing.
            mFindInFilesListener?.OnFindInFilesButton();
        }

        DiffToolbarArea(
            IFilterableTable filterableView,
            Control diffView,
            IFindInFilesListener findInFilesListener,
            DiffModeSelector.IDiffModeListener diffModeListener,
            bool bShowDiffModeSelector,
            bool bShowFindInFilesButton)
        {
            mFindInFilesListener = findInFilesListener;

            BuildComponents(
                filterableView,
                diffView,
                diffModeListener,
                bShowDiffModeSelector,
                bShowFindInFilesButton,
                out mDiffModeSelector,
                out mFilterEntry,
                out mFindInFilesButton,
                out mPendingToIntegrateButton,
                out mSkipMergeTrackingButton);
        }

        void BuildComponents(
            IFilterableTable filterableView,
            Control diffView,
            DiffModeSelector.IDiffModeListener diffModeListener,
            bool bShowDiffModeSelector,
            bool bShowFindInFilesButton,
            out DiffModeSelector diffModeSelector,
            out FilterEntry filterEntry,
            out Button findInFilesButton,
            out ToggleButton pendingToIntegrateButton,
            out ToggleButton skipMergeTrackingButton)
        {
            Margin = AppUiFramework.ControlBuilder.Margin.DefaultVertical;
            // Without this, the last child added (the skip-merge-tracking toggle) would be
            // stretched over the remaining space instead of keeping its own width.
            LastChildFill = false;
            // Optional controls default to null so that both out parameters are assigned on every
            // path, even when their flags are false.
            diffModeSelector = null;
            findInFilesButton = null;

            if (bShowDiffModeSelector)
            {
                diffModeSelector = new DiffModeSelector(diffModeListener);
                DockPanel.SetDock(diffModeSelector, Dock.Left);
                Children.Add(diffModeSelector);
            }

            // DockPanel places right-docked children from the right edge inward in the order they
            // are added. The filter entry therefore ends up rightmost, followed leftward by the
            // find-in-files button when present, then the pending-to-integrate toggle, then the
            // skip-merge-tracking toggle.
            filterEntry = new FilterEntry(filterableView, diffView);
            DockPanel.SetDock(filterEntry, Dock.Right);

            Children.Add(filterEntry);

            if (bShowFindInFilesButton)
            {
                findInFilesButton = Buttons.CreateImageAndTextButton(
                    PlasticImages.GetImage(PlasticImages.Name.FindInFiles),
                    PlasticLocalization.GetString(PlasticLocalization.Name.FindInFiles),
                    18,
                    false);

                findInFilesButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
                // Routed through the catcher so that Dispose can unhook this same handler with
                // UnsetClickEvent.
                mEventExceptionsCatcher.SetClickEvent(
                    findInFilesButton, FindInFilesButton_Click);

                DockPanel.SetDock(findInFilesButton, Dock.Right);
                Children.Add(findInFilesButton);
            }

            // No handler is attached to this toggle here; reacting to its state is left to code
            // that uses the PendingToIntegrateButton property, and the same holds for the
            // skip-merge-tracking toggle.
            pendingToIntegrateButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffPendingToIntegrate));
            pendingToIntegrateButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;

            ToolTip.SetTip(pendingToIntegrateButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffPendingToIntegrateTooltip));

            DockPanel.SetDock(pendingToIntegrateButton, Dock.Right);

            Children.Add(pendingToIntegrateButton);

            skipMergeTrackingButton = Buttons.CreateToggleButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffSkipMergeTracking));
            skipMergeTrackingButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultLeft;
            ToolTip.SetTip(skipMergeTrackingButton,
                PlasticLocalization.GetString(PlasticLocalization.Name.DiffSkipMergeTrackingTooltip));

            DockPanel.SetDock(skipMergeTrackingButton, Dock.Right);

            Children.Add(skipMergeTrackingButton);
        }

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly IFindInFilesListener mFindInFilesListener;
        readonly DiffModeSelector mDiffModeSelector;
        readonly FilterEntry mFilterEntry;

        readonly Button mFindInFilesButton;

        readonly ToggleButton mSkipMergeTrackingButton;
        readonly ToggleButton mPendingToIntegrateButton;
    }
}
