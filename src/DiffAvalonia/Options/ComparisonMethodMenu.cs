/*
 * Builds the menu of four comparison-method check items, either as a standalone ContextMenu or as
 * the items of a parent MenuItem. Clicks go through an EventExceptionsCatcher to
 * SetComparisonMethod, which only notifies the listener. Clicking does not change any check mark
 * itself; the owner must call UpdateIsCheckedValueForMenuItems to reflect the current method.
 * Dispose detaches the four click handlers that BuildMenuItems attached.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using Codice.CM.Client.Differences;

using MergetoolGui;

namespace DiffAvalonia.Options
{
    internal class ComparisonMethodMenu
    {
        internal ContextMenu ContextMenu { get { return mMenu; } }
        internal CheckMenuItem IgnoreEolComparisonMenuItem { get { return mIgnoreEolComparisonMenuItem; } }
        internal CheckMenuItem IgnoreWhitespaceComparisonMenuItem { get { return mIgnoreWhitespaceComparisonMenuItem; } }
        internal CheckMenuItem IgnoreEolWhitespaceComparisonMenuItem { get { return mIgnoreEolWhitespaceComparisonMenuItem; } }
        internal CheckMenuItem RecognizeAllComparisonMenuItem { get { return mRecognizeAllComparisonMenuItem; } }

        /// <summary>
        /// Wraps the built items in a ContextMenu exposed through the ContextMenu property.
        /// </summary>
        internal static ComparisonMethodMenu BuildForContextMenu(
            IComparisonMethodListener comparisonMethodListener)
        {
            ComparisonMethodMenu result = new ComparisonMethodMenu(comparisonMethodListener);

            result.mMenu = AppUiFramework.Menu.MenuBuilder.BuildMenu(result.BuildMenuItems());

            return result;
        }

        /// <summary>
        /// Fills the given parent item with the built items; the ContextMenu property stays null on
        /// this path.
        /// </summary>
        internal static ComparisonMethodMenu BuildForSubmenu(
            IComparisonMethodListener comparisonMethodListener,
            MenuItem parentMenu)
        {
            ComparisonMethodMenu result = new ComparisonMethodMenu(comparisonMethodListener);

            parentMenu.ItemsSource = result.BuildMenuItems();

            return result;
        }

        /// <summary>
        /// Assumes BuildMenuItems has run, which both factories guarantee, so all four item fields
        /// are set.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mIgnoreEolComparisonMenuItem.MenuItem,
                 IgnoreEolComparisonMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mIgnoreWhitespaceComparisonMenuItem.MenuItem,
                 IgnoreWhitespaceComparisonMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mIgnoreEolWhitespaceComparisonMenuItem.MenuItem,
                 IgnoreEolWhitespaceComparisonMenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRecognizeAllComparisonMenuItem.MenuItem,
                 RecognizeAllComparisonMenuItem_Click);
        }

        /// <summary>
        /// Only forwards the choice to the listener; the check marks change only when the owner
        /// calls UpdateIsCheckedValueForMenuItems.
        /// </summary>
        internal void SetComparisonMethod(ComparisonMethodTypes comparisonMethod)
        {
            mComparisonMethodListener.OnComparisonMethodChanged(comparisonMethod);
        }

        /// <summary>
        /// Sets each item's check mark by comparing it with the given method, so at most one item
        /// is checked. For example, IgnoreWhitespaces checks only the second item, and a value
        /// matching none of the four clears all four.
        /// </summary>
        internal void UpdateIsCheckedValueForMenuItems(ComparisonMethodTypes comparisonMethod)
        {
            mIgnoreEolComparisonMenuItem.IsChecked = comparisonMethod == ComparisonMethodTypes.IgnoreEol;
            mIgnoreWhitespaceComparisonMenuItem.IsChecked = comparisonMethod == ComparisonMethodTypes.IgnoreWhitespaces;
            mIgnoreEolWhitespaceComparisonMenuItem.IsChecked = comparisonMethod == ComparisonMethodTypes.IgnoreEolWhitespaces;
            mRecognizeAllComparisonMenuItem.IsChecked = comparisonMethod == ComparisonMethodTypes.AllAreSignificant;
        }

        void IgnoreEolComparisonMenuItem_Click(object sender, System.EventArgs args)
        {
            SetComparisonMethod(ComparisonMethodTypes.IgnoreEol);
        }

        void IgnoreWhitespaceComparisonMenuItem_Click(object sender, EventArgs args)
        {
            SetComparisonMethod(ComparisonMethodTypes.IgnoreWhitespaces);
        }

        void IgnoreEolWhitespaceComparisonMenuItem_Click(object sender, EventArgs args)
        {
            SetComparisonMethod(ComparisonMethodTypes.IgnoreEolWhitespaces);
        }

        void RecognizeAllComparisonMenuItem_Click(object sender, EventArgs args)
        {
            SetComparisonMethod(ComparisonMethodTypes.AllAreSignificant);
        }

        /// <summary>
        /// Creates fresh item instances, assigns them to the fields and attaches their click
        /// handlers. The fields therefore always refer to the items from the most recent call.
        /// </summary>
        List<Control> BuildMenuItems()
        {
            mIgnoreEolComparisonMenuItem = MenuBuilder.BuildCheckMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.LF_CR));
            mEventExceptionsCatcher.SetClickEvent(
                mIgnoreEolComparisonMenuItem.MenuItem,
                IgnoreEolComparisonMenuItem_Click);

            mIgnoreWhitespaceComparisonMenuItem = MenuBuilder.BuildCheckMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.Whitespaces));
            mEventExceptionsCatcher.SetClickEvent(
                mIgnoreWhitespaceComparisonMenuItem.MenuItem,
                IgnoreWhitespaceComparisonMenuItem_Click);

            mIgnoreEolWhitespaceComparisonMenuItem = MenuBuilder.BuildCheckMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.LF_CR_Whitespaces));
            mEventExceptionsCatcher.SetClickEvent(
                mIgnoreEolWhitespaceComparisonMenuItem.MenuItem,
                IgnoreEolWhitespaceComparisonMenuItem_Click);

            mRecognizeAllComparisonMenuItem = MenuBuilder.BuildCheckMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.RecognizeAll));
            mEventExceptionsCatcher.SetClickEvent(
                mRecognizeAllComparisonMenuItem.MenuItem,
                 RecognizeAllComparisonMenuItem_Click);

            var result = new List<Control>();
            result.Add(mIgnoreEolComparisonMenuItem.MenuItem);
            result.Add(mIgnoreWhitespaceComparisonMenuItem.MenuItem);
            result.Add(mIgnoreEolWhitespaceComparisonMenuItem.MenuItem);
            // The separator sets the three ignore options apart from the "recognize all" option.
            result.Add(new Separator());
            result.Add(mRecognizeAllComparisonMenuItem.MenuItem);
            return result;
        }

        /// <summary>
        /// Initialized at construction, so it is ready before either factory calls BuildMenuItems.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        private ComparisonMethodMenu(
            IComparisonMethodListener comparisonMethodListener)
        {
            mComparisonMethodListener = comparisonMethodListener;
        }

        /// <summary>
        /// Set only by BuildForContextMenu.
        /// </summary>
        ContextMenu mMenu;

        CheckMenuItem mIgnoreEolComparisonMenuItem;
        CheckMenuItem mIgnoreWhitespaceComparisonMenuItem;
        CheckMenuItem mIgnoreEolWhitespaceComparisonMenuItem;
        CheckMenuItem mRecognizeAllComparisonMenuItem;

        readonly IComparisonMethodListener mComparisonMethodListener;
    }
}
