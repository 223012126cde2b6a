/*
 * Builds check menu items that choose which annotate metadata fields are shown and whether branch
 * names appear short or full, and reports each change to a listener as a new
 * AnnotateMetadataOptions. BuildMenuItems creates the items from the current options, checks them
 * to match, and attaches click handlers through an EventExceptionsCatcher. Each click updates the
 * check marks, then OnOptionsChanged rebuilds the whole options value from the check states.
 * DisposeMenuItems detaches the same handlers. The click handlers depend on BuildMenuItems having
 * run first, because they read the items it stores.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;

using Codice.CM.Client.Gui;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Menu;

using PlasticGui.WorkspaceWindow.Annotate;

using static PlasticGui.PlasticLocalization;

namespace PlasticAvalonia.WorkspaceWindow.Views.Annotate
{
    internal class AnnotateMetadataOptionsMenu
    {
        /// <summary>
        /// The listener is called on every click and is stored without a null check.
        /// </summary>
        internal AnnotateMetadataOptionsMenu(IAnnotateMetadataOptionsListener listener)
        {
            mListener = listener;
        }

        /// <summary>
        /// Detaches the handlers that BuildMenuItems attached, using the same catcher and handler
        /// methods. The null checks let this run even before BuildMenuItems, when the field item
        /// list is still empty.
        /// </summary>
        internal void DisposeMenuItems()
        {
            foreach (AnnotateFieldMenuItem item in mFieldsMenuItems)
            {
                mEventExceptionsCatcher.UnsetClickEvent(item.MenuItem,
                    MenuItem_Click);
            }

            if (mDisplayShortBranchNameMenuItem != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mDisplayShortBranchNameMenuItem.MenuItem,
                    DisplayShortBranchNameMenuItem_Click);
            }

            if (mDisplayFullBranchNameMenuItem != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mDisplayFullBranchNameMenuItem.MenuItem,
                    DisplayFullBranchNameMenuItem_Click);
            }
        }

        /// <summary>
        /// Returns nine controls: the six field items in a fixed order, a separator, and then the
        /// short and full branch name items. A later call replaces the tracked items, so
        /// DisposeMenuItems afterwards reaches only the latest set.
        /// </summary>
        internal IEnumerable<Control> BuildMenuItems(AnnotateMetadataOptions options)
        {
            mFieldsMenuItems.Clear();

            BuildFieldMenuItem(GetString(PlasticGui.PlasticLocalization.Name.AnnotateAuthorMenuItem),
                options.Fields, AnnotateFields.Author, mFieldsMenuItems);
            BuildFieldMenuItem(GetString(PlasticGui.PlasticLocalization.Name.AnnotateBranchMenuItem),
                options.Fields, AnnotateFields.Branch, mFieldsMenuItems);
            BuildFieldMenuItem(GetString(PlasticGui.PlasticLocalization.Name.AnnotateChangeset),
                options.Fields, AnnotateFields.ChangesetNumber, mFieldsMenuItems);
            BuildFieldMenuItem(GetString(PlasticGui.PlasticLocalization.Name.AnnotateDateMenuItem),
                options.Fields, AnnotateFields.Date, mFieldsMenuItems);
            BuildFieldMenuItem(GetString(PlasticGui.PlasticLocalization.Name.AnnotateChangedInMergeMenuItem),
                options.Fields, AnnotateFields.ChangedInMerge, mFieldsMenuItems);
            BuildFieldMenuItem(GetString(PlasticGui.PlasticLocalization.Name.AnnotateComment),
                options.Fields, AnnotateFields.Comment, mFieldsMenuItems);

            mDisplayShortBranchNameMenuItem = MenuBuilder.BuildCheckMenuItem(
                GetString(PlasticGui.PlasticLocalization.Name.DisplayShortBranchName));
            // Each branch item starts checked only when BranchNameMode equals its own mode.
            mDisplayShortBranchNameMenuItem.IsChecked = options.BranchNameMode == AnnotateBranchNameMode.Short;
            mEventExceptionsCatcher.SetClickEvent(mDisplayShortBranchNameMenuItem.MenuItem,
                DisplayShortBranchNameMenuItem_Click);

            mDisplayFullBranchNameMenuItem = MenuBuilder.BuildCheckMenuItem(
                GetString(PlasticGui.PlasticLocalization.Name.DisplayFullBranchName));
            mDisplayFullBranchNameMenuItem.IsChecked = options.BranchNameMode == AnnotateBranchNameMode.Full;
            mEventExceptionsCatcher.SetClickEvent(mDisplayFullBranchNameMenuItem.MenuItem,
                DisplayFullBranchNameMenuItem_Click);

            List<Control> menuControls = new List<Control>();
            foreach (AnnotateFieldMenuItem item in mFieldsMenuItems)
            {
                menuControls.Add(item.MenuItem);
            }
            menuControls.Add(new Separator());
            menuControls.Add(mDisplayShortBranchNameMenuItem.MenuItem);
            menuControls.Add(mDisplayFullBranchNameMenuItem.MenuItem);
            return menuControls;
        }

        /// <summary>
        /// The two branch items act as a radio pair: clicking one checks it and unchecks the other,
        /// even if it was already checked, and the listener is notified either way.
        /// </summary>
        void DisplayShortBranchNameMenuItem_Click(object sender, EventArgs e)
        {
            mDisplayShortBranchNameMenuItem.IsChecked = true;
            mDisplayFullBranchNameMenuItem.IsChecked = false;
            OnOptionsChanged();
        }

        void DisplayFullBranchNameMenuItem_Click(object sender, EventArgs e)
        {
            mDisplayFullBranchNameMenuItem.IsChecked = true;
            mDisplayShortBranchNameMenuItem.IsChecked = false;
            OnOptionsChanged();
        }

        /// <summary>
        /// The item starts checked when every bit of annotateField is set in annotateFields. For
        /// example, with annotateFields = Author | Date, the Author item is checked and the Branch
        /// item is not. Each item goes into mFieldsMenuItems, which ToggleState and
        /// OnOptionsChanged read.
        /// </summary>
        void BuildFieldMenuItem(string title, AnnotateFields annotateFields,
            AnnotateFields annotateField, List<AnnotateFieldMenuItem> checkMenuItems)
        {
            AnnotateFieldMenuItem checkMenuItem = new AnnotateFieldMenuItem(title, annotateField);
            checkMenuItem.IsChecked = IsFlagEnabled(annotateFields, annotateField);
            mEventExceptionsCatcher.SetClickEvent(checkMenuItem.MenuItem,
                MenuItem_Click);
            mFieldsMenuItems.Add(checkMenuItem);
        }

        /// <summary>
        /// The sender is cast to MenuItem. The toggle runs before OnOptionsChanged so the new check
        /// state is included.
        /// </summary>
        void MenuItem_Click(object sender, EventArgs e)
        {
            ToggleState(mFieldsMenuItems, (MenuItem)sender);
            OnOptionsChanged();
        }

        /// <summary>
        /// Builds the options from scratch each time, so the listener always receives the full
        /// current state. Fields start at None and each checked item ORs in its flag: with Author
        /// and Comment checked the result is Author | Comment, and with nothing checked it stays
        /// None.
        /// </summary>
        void OnOptionsChanged()
        {
            AnnotateFields fields = AnnotateFields.None;

            foreach (AnnotateFieldMenuItem item in mFieldsMenuItems)
            {
                if (!item.IsChecked)
                    continue;

                fields |= item.AnnotateField;
            }

            // Whenever the short item is unchecked the mode is Full; the full item's own check
            // mark is not consulted.
            AnnotateBranchNameMode branchNameMode = mDisplayShortBranchNameMenuItem.IsChecked ?
                AnnotateBranchNameMode.Short : AnnotateBranchNameMode.Full;

            AnnotateMetadataOptions options = new AnnotateMetadataOptions()
            {
                Fields = fields,
                BranchNameMode = branchNameMode
            };

            mListener.OnMetadataOptionsChanged(options);
        }

        /// <summary>
        /// Finds the item by comparing its header text with the clicked control's header and flips
        /// only the first match. If no header matches, nothing changes.
        /// </summary>
        static void ToggleState(List<AnnotateFieldMenuItem> checkMenuItems, MenuItem menuItem)
        {
            foreach (AnnotateFieldMenuItem item in checkMenuItems)
            {
                if (item.Header != (string)menuItem.Header)
                    continue;

                item.IsChecked = !item.IsChecked;
                return;
            }
        }

        static bool IsFlagEnabled(AnnotateFields fields, AnnotateFields field)
        {
            return (fields & field) == field;
        }

        /// <summary>
        /// A check menu item that also carries the AnnotateFields flag it stands for, so
        /// OnOptionsChanged can combine flags without mapping titles back to fields.
        /// </summary>
        class AnnotateFieldMenuItem : CheckMenuItem
        {
            internal AnnotateFields AnnotateField { get; private set; }

            internal AnnotateFieldMenuItem(string title, AnnotateFields annotateField)
            {
                Header = title;
                AnnotateField = annotateField;
            }
        }

        IAnnotateMetadataOptionsListener mListener;
        CheckMenuItem mDisplayShortBranchNameMenuItem;
        CheckMenuItem mDisplayFullBranchNameMenuItem;

        List<AnnotateFieldMenuItem> mFieldsMenuItems = new List<AnnotateFieldMenuItem>();
        /// <summary>
        /// Every handler in this class is attached and detached through this one instance.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
