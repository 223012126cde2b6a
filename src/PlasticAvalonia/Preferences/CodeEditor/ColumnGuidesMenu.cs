/*
 * Builds a context menu of five checkable column-guide entries (60, 80, 100, 120, 140) and reports
 * the set of checked columns to an IColumnGuidesListener. BuildForContextMenu is the only way to
 * create one: it runs BuildMenuItems, which creates the items and hooks their click handlers
 * through an EventExceptionsCatcher, then wraps them in the menu. Each click toggles its item and
 * sends the full, freshly collected list. UpdateSelection copies an outside list into the check
 * marks without calling the listener. Dispose unhooks the same five handlers that BuildMenuItems
 * attached.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Interactivity;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using MergetoolGui;

namespace PlasticAvalonia.Preferences.CodeEditor
{
    internal class ColumnGuidesMenu
    {
        /// <summary>
        /// These properties are null until BuildMenuItems has run, which BuildForContextMenu does
        /// before returning.
        /// </summary>
        internal ContextMenu ContextMenu { get { return mContextMenu; } }
        internal CheckMenuItem ColumnGuide60MenuItem { get { return mColumnGuide60MenuItem; } }
        internal CheckMenuItem ColumnGuide80MenuItem { get { return mColumnGuide80MenuItem; } }
        internal CheckMenuItem ColumnGuide100MenuItem { get { return mColumnGuide100MenuItem; } }
        internal CheckMenuItem ColumnGuide120MenuItem { get { return mColumnGuide120MenuItem; } }
        internal CheckMenuItem ColumnGuide140MenuItem { get { return mColumnGuide140MenuItem; } }

        internal static ColumnGuidesMenu BuildForContextMenu(
            IColumnGuidesListener columnGuidesListener)
        {
            // The private constructor only stores the listener; the items and the menu are created
            // next, so the instance is incomplete until this method returns.
            ColumnGuidesMenu result = new ColumnGuidesMenu(columnGuidesListener);

            result.mContextMenu = MenuBuilder.BuildMenu(result.BuildMenuItems());

            return result;
        }

        /// <summary>
        /// Check marks follow membership only: [80, 120] checks 80 and 120 and clears the other
        /// three, and values outside the five offered, such as 72, are ignored. A null list leaves
        /// the current marks unchanged. The marks are set directly, so the listener is not called
        /// from here.
        /// </summary>
        internal void UpdateSelection(IEnumerable<int> columnRulers)
        {
            if (columnRulers == null)
                return;

            mColumnGuide60MenuItem.IsChecked = columnRulers.Contains(60);
            mColumnGuide80MenuItem.IsChecked = columnRulers.Contains(80);
            mColumnGuide100MenuItem.IsChecked = columnRulers.Contains(100);
            mColumnGuide120MenuItem.IsChecked = columnRulers.Contains(120);
            mColumnGuide140MenuItem.IsChecked = columnRulers.Contains(140);
        }

        /// <summary>
        /// Removes the click handlers so the items no longer call back into this instance and its
        /// listener; each delegate must match the one passed to SetClickEvent in BuildMenuItems.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mColumnGuide60MenuItem.MenuItem, ColumnGuide60MenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mColumnGuide80MenuItem.MenuItem, ColumnGuide80MenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mColumnGuide100MenuItem.MenuItem, ColumnGuide100MenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mColumnGuide120MenuItem.MenuItem, ColumnGuide120MenuItem_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mColumnGuide140MenuItem.MenuItem, ColumnGuide140MenuItem_Click);
        }

        ColumnGuidesMenu(IColumnGuidesListener columnGuidesListener)
        {
            mColumnGuidesListener = columnGuidesListener;
        }

        /// <summary>
        /// The item's check state is flipped here in code, then all five items are re-read and the
        /// whole set is reported.
        /// </summary>
        void ColumnGuide60MenuItem_Click(object sender, RoutedEventArgs e)
        {
            mColumnGuide60MenuItem.IsChecked = !mColumnGuide60MenuItem.IsChecked;
            OnColumnGuideMenuItemClicked();
        }

        void ColumnGuide80MenuItem_Click(object sender, RoutedEventArgs e)
        {
            mColumnGuide80MenuItem.IsChecked = !mColumnGuide80MenuItem.IsChecked;
            OnColumnGuideMenuItemClicked();
        }

        void ColumnGuide100MenuItem_Click(object sender, RoutedEventArgs e)
        {
            mColumnGuide100MenuItem.IsChecked = !mColumnGuide100MenuItem.IsChecked;
            OnColumnGuideMenuItemClicked();
        }

        void ColumnGuide120MenuItem_Click(object sender, RoutedEventArgs e)
        {
            mColumnGuide120MenuItem.IsChecked = !mColumnGuide120MenuItem.IsChecked;
            OnColumnGuideMenuItemClicked();
        }

        void ColumnGuide140MenuItem_Click(object sender, RoutedEventArgs e)
        {
            mColumnGuide140MenuItem.IsChecked = !mColumnGuide140MenuItem.IsChecked;
            OnColumnGuideMenuItemClicked();
        }

        /// <summary>
        /// Rebuilds the list from all five items rather than tracking the one clicked, so the
        /// listener always gets ascending order whatever the click order: checking 120 and then 60
        /// reports [60, 120]. Unchecking the last checked item reports an empty list, not null.
        /// </summary>
        void OnColumnGuideMenuItemClicked()
        {
            List<int> columnGuides = new List<int>();

            if (mColumnGuide60MenuItem.IsChecked)
                columnGuides.Add(60);

            if (mColumnGuide80MenuItem.IsChecked)
                columnGuides.Add(80);

            if (mColumnGuide100MenuItem.IsChecked)
                columnGuides.Add(100);

            if (mColumnGuide120MenuItem.IsChecked)
                columnGuides.Add(120);

            if (mColumnGuide140MenuItem.IsChecked)
                columnGuides.Add(140);

            mColumnGuidesListener.OnColumnGuidesChanged(columnGuides);
        }

        /// <summary>
        /// Each field is assigned before its handler is hooked and before it is added to the
        /// result, and every item starts unchecked until UpdateSelection runs.
        /// </summary>
        List<Avalonia.Controls.Control> BuildMenuItems()
        {
            List<Avalonia.Controls.Control> result = new List<Avalonia.Controls.Control>();

            mColumnGuide60MenuItem = CreateColumnGuideMenuItem(60);
            mColumnGuide60MenuItem.IsChecked = false;

            mEventExceptionsCatcher.SetClickEvent(
                mColumnGuide60MenuItem.MenuItem,
                ColumnGuide60MenuItem_Click);

            mColumnGuide80MenuItem = CreateColumnGuideMenuItem(80);
            mColumnGuide80MenuItem.IsChecked = false;

            mEventExceptionsCatcher.SetClickEvent(
                mColumnGuide80MenuItem.MenuItem,
                ColumnGuide80MenuItem_Click);

            mColumnGuide100MenuItem = CreateColumnGuideMenuItem(100);
            mColumnGuide100MenuItem.IsChecked = false;

            mEventExceptionsCatcher.SetClickEvent(
                mColumnGuide100MenuItem.MenuItem,
                ColumnGuide100MenuItem_Click);

            mColumnGuide120MenuItem = CreateColumnGuideMenuItem(120);
            mColumnGuide120MenuItem.IsChecked = false;

            mEventExceptionsCatcher.SetClickEvent(
                mColumnGuide120MenuItem.MenuItem,
                ColumnGuide120MenuItem_Click);

            mColumnGuide140MenuItem = CreateColumnGuideMenuItem(140);
            mColumnGuide140MenuItem.IsChecked = false;

            mEventExceptionsCatcher.SetClickEvent(
                mColumnGuide140MenuItem.MenuItem,
                ColumnGuide140MenuItem_Click);

            // Items appear in the menu in the order added here, 60 at the top through 140 at the
            // bottom.
            result.Add((Control)mColumnGuide60MenuItem.MenuItem);
            result.Add((Control)mColumnGuide80MenuItem.MenuItem);
            result.Add((Control)mColumnGuide100MenuItem.MenuItem);
            result.Add((Control)mColumnGuide120MenuItem.MenuItem);
            result.Add((Control)mColumnGuide140MenuItem.MenuItem);

            return result;
        }


        CheckMenuItem CreateColumnGuideMenuItem(int columnNumber)
        {
            // The label is the localized CodeEditorMenuColumn string with the column number passed
            // as its argument.
            return MenuBuilder.BuildCheckMenuItem(
                MergetoolLocalization.GetString(
                    MergetoolLocalization.Name.CodeEditorMenuColumn,
                    columnNumber));
        }

        ContextMenu mContextMenu;
        CheckMenuItem mColumnGuide60MenuItem;
        CheckMenuItem mColumnGuide80MenuItem;
        CheckMenuItem mColumnGuide100MenuItem;
        CheckMenuItem mColumnGuide120MenuItem;
        CheckMenuItem mColumnGuide140MenuItem;

        IColumnGuidesListener mColumnGuidesListener;

        /// <summary>
        /// The same catcher instance both sets the handlers in BuildMenuItems and unsets them in
        /// Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
    }
}
