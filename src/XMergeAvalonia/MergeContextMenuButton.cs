/*
 * Supplies a three-item drop-down menu (keep source, keep base, keep destination) and routes a
 * clicked item's tag to the matching listener call. The items are rebuilt with localized text on
 * each GetItems call. Their Tag strings are the constants that OnClick compares, so each constant
 * links an item to its action.
 */
using System.Collections.Generic;

using Avalonia.Controls;

using AppUiFramework.Controls.DropDownButton;
using MergetoolGui.Merge;
using MergetoolGui;
using AppUiFramework.Menu;

namespace XMergeAvalonia
{
    internal class MergeContextMenuButton : IDropDownMenu
    {
        private readonly IMergeContextMenuListener mMergeContextMenuListener;

        /// <summary>
        /// Each tag must be unique and must match exactly between GetItems and OnClick, or a click
        /// maps to no action.
        /// </summary>
        private const string KEEP_SRC_TAG = "KeepSource";
        private const string KEEP_BASE_TAG = "KeepBase";
        private const string KEEP_DST_TAG = "KeepDestination";

        internal MergeContextMenuButton(IMergeContextMenuListener mergeContextMenuListener)
        {
            mMergeContextMenuListener = mergeContextMenuListener;
        }

        List<Control> IDropDownMenu.GetItems()
        {
            Avalonia.Controls.MenuItem keepSrcItem = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.KeepSourceTooltip));
            keepSrcItem.Tag = KEEP_SRC_TAG;

            Avalonia.Controls.MenuItem keepBaseItem = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.KeepBaseTooltip));
            keepBaseItem.Tag = KEEP_BASE_TAG;

            Avalonia.Controls.MenuItem keepDstItem = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.KeepDestinationTooltip));
            keepDstItem.Tag = KEEP_DST_TAG;

            return new List<Control>()
            {
                keepSrcItem,
                keepBaseItem,
                keepDstItem
            };
        }

        /// <summary>
        /// Tags other than the three constants, including null, fall through the switch and are
        /// ignored.
        /// </summary>
        void IDropDownMenu.OnClick(string tag)
        {
            switch (tag)
            {
                case KEEP_SRC_TAG:
                    mMergeContextMenuListener.OnKeepSrcContributorMenuClicked();
                    break;
                case KEEP_BASE_TAG:
                    mMergeContextMenuListener.OnKeepBaseContributorMenuClicked();
                    break;
                case KEEP_DST_TAG:
                    mMergeContextMenuListener.OnKeepDstContributorMenuClicked();
                    break;
            }
        }
    }
}
