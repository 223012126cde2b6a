/*
 * Builds the drop-down diff button of the merge window and its context menu. The menu holds the
 * options submenu from OptionsContextMenu, followed by three items that each open a two-way diff
 * between a pair of merge contributors. The constructor builds everything at once, so GetButton
 * and Menu are usable right after construction. The diff items do nothing until SetInfo has
 * supplied the current merge data. SetInfo forwards that data to the options submenu and keeps it
 * for the diff handlers, each of which copies the comparison method and two contributors into a
 * fresh MergeToolInfo.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Controls;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Merge;

using MergetoolGui;

using XDiffGui.Options;

namespace XMergeAvalonia
{
    internal class OptionsContextMenuButton
    {
        internal ContextMenu Menu
        {
            get => mMenu;
        }

        internal OptionsContextMenu OptionsSubMenu
        {
            get { return mOptionsSubMenu; }
        }

        internal OptionsContextMenuButton(
            Window parentWindow,
            IComparisonMethodListener comparisonMethodListener,
            ISyntaxHighlightListener syntaxHighlightListener,
            IEncodingListener encodingListener,
            ISplitConflictBlocksListener splitConflictBlocksListener)
        {
            // Kept so it can be handed to every diff window this button launches; it is the same
            // listener given to the options submenu.
            mComparisonEventListener = comparisonMethodListener;
            mOptionsSubMenu = new OptionsContextMenu(
                parentWindow,
                comparisonMethodListener,
                syntaxHighlightListener,
                encodingListener,
                splitConflictBlocksListener);

            // Building here, after mOptionsSubMenu exists, calls its GetComponent before any
            // SetInfo, as the submenu requires.
            BuildComponents();
        }

        internal Button GetButton()
        {
            return mOptionsButton;
        }

        /// <summary>
        /// The stored info is read by the diff click handlers, which return without action until
        /// this runs.
        /// </summary>
        internal void SetInfo(MergeToolInfo mergeToolInfo)
        {
            mMergeToolInfo = mergeToolInfo;
            mOptionsSubMenu.SetInfo(mMergeToolInfo);
        }

        /// <summary>
        /// Detaches the three diff handlers through the catcher that attached them, then disposes
        /// the options submenu.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffSourceWithBaseMenuItem, DiffSourceWithBase_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffDestinationWithBaseMenuItem, DiffDestinationWithBase_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mDiffDestinationWithSourceMenuItem, DiffDestinationWithSource_Click);

            mOptionsSubMenu.Dispose();
        }

        MenuItem GetDiffSourceWithBaseMenuItem()
        {
            if (mDiffSourceWithBaseMenuItem == null)
            {
                mDiffSourceWithBaseMenuItem = MenuBuilder.BuildMenuItem(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.DiffMergeDstWithBase));
                mEventExceptionsCatcher.SetClickEvent(
                    mDiffSourceWithBaseMenuItem, DiffSourceWithBase_Click);
            }

            return mDiffSourceWithBaseMenuItem;
        }

        /// <summary>
        /// Compares Base, placed on the left, with the merge's Left contributor, placed on the
        /// right. The new info carries only the comparison method and these two sides.
        /// </summary>
        void DiffSourceWithBase_Click(object sender, System.EventArgs e)
        {
            if (mMergeToolInfo == null)
                return;

            MergeToolInfo info = new MergeToolInfo();
            info.ComparisonMethod = mMergeToolInfo.ComparisonMethod;
            info.Left = mMergeToolInfo.Base;
            info.Right = mMergeToolInfo.Left;
            LaunchXDiffWindow.ForMergeToolInfo(info, mComparisonEventListener, null);
        }

        MenuItem GetDiffDestinationWithBaseMenuItem()
        {
            if (mDiffDestinationWithBaseMenuItem == null)
            {
                mDiffDestinationWithBaseMenuItem = MenuBuilder.BuildMenuItem(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.DiffMergeSrcWithBase));
                mEventExceptionsCatcher.SetClickEvent(
                    mDiffDestinationWithBaseMenuItem, DiffDestinationWithBase_Click);
            }

            return mDiffDestinationWithBaseMenuItem;
        }

        /// <summary>
        /// Same pattern, with Base on the left and the merge's Right contributor on the right.
        /// </summary>
        void DiffDestinationWithBase_Click(object sender, System.EventArgs e)
        {
            if (mMergeToolInfo == null)
                return;

            MergeToolInfo info = new MergeToolInfo();
            info.ComparisonMethod = mMergeToolInfo.ComparisonMethod;
            info.Left = mMergeToolInfo.Base;
            info.Right = mMergeToolInfo.Right;
            LaunchXDiffWindow.ForMergeToolInfo(info, mComparisonEventListener, null);
        }

        MenuItem GetDiffDestinationWithSourceMenuItem()
        {
            if (mDiffDestinationWithSourceMenuItem == null)
            {
                mDiffDestinationWithSourceMenuItem = MenuBuilder.BuildMenuItem(
                    MergetoolLocalization.GetString(MergetoolLocalization.Name.DiffMergeSrcWithDst));
                mEventExceptionsCatcher.SetClickEvent(
                    mDiffDestinationWithSourceMenuItem, DiffDestinationWithSource_Click);
            }

            return mDiffDestinationWithSourceMenuItem;
        }

        /// <summary>
        /// Compares the merge's Left and Right contributors on their original sides, without the
        /// base.
        /// </summary>
        void DiffDestinationWithSource_Click(object sender, System.EventArgs e)
        {
            if (mMergeToolInfo == null)
                return;

            MergeToolInfo info = new MergeToolInfo();
            info.ComparisonMethod = mMergeToolInfo.ComparisonMethod;
            info.Left = mMergeToolInfo.Left;
            info.Right = mMergeToolInfo.Right;
            LaunchXDiffWindow.ForMergeToolInfo(info, mComparisonEventListener, null);
        }

        void BuildComponents()
        {
            // The options submenu comes first, separated from the three diff items; calling
            // GetComponent here builds the whole options tree.
            mMenu = MenuBuilder.BuildMenu(
                mOptionsSubMenu.GetComponent(),
                new Separator(),
                GetDiffSourceWithBaseMenuItem(),
                GetDiffDestinationWithBaseMenuItem(),
                GetDiffDestinationWithSourceMenuItem());

            // The menu is attached to a flat drop-down button that shows the diff image instead of
            // text.
            mOptionsButton = ControlBuilder.Buttons.CreateFlatDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.Diff), mMenu);

            mOptionsButton.Margin = new Thickness(5, 0);
            mOptionsButton.Padding = new Thickness(4);
            mOptionsButton.MinHeight = 0;
        }

        Button mOptionsButton;
        MenuItem mDiffSourceWithBaseMenuItem;
        MenuItem mDiffDestinationWithBaseMenuItem;
        MenuItem mDiffDestinationWithSourceMenuItem;
        /// <summary>
        /// Null until SetInfo runs; the diff handlers check it before use.
        /// </summary>
        MergeToolInfo mMergeToolInfo;
        ContextMenu mMenu;

        readonly OptionsContextMenu mOptionsSubMenu;
        readonly IComparisonMethodListener mComparisonEventListener;
        readonly AppUiFramework.Exceptions.EventExceptionsCatcher mEventExceptionsCatcher =
            new AppUiFramework.Exceptions.EventExceptionsCatcher();
    }
}
