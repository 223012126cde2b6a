/*
 * Builds and runs the submenu of merged-annotation highlight options: three check items, each
 * paired with a color picker, for branch, conflict and merged changes, plus a restore-defaults
 * entry. Every toggle, color change or reset writes the setting to MergedAnnotateConfiguration and
 * then hands the last list given to SetData to the listener, so the listener can repaint with the
 * current settings. The submenu and its separate separator start hidden and are shown only while
 * SetData holds a non-null list. Theme changes arrive through the AppTheme change listener, which
 * the constructor registers and Dispose removes.
 */
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework.Exceptions;
using AppUiFramework.Menu;
using AppUiFramework.Theme;

using Codice.CM.Client.Gui;

using MergetoolGui;

namespace DiffAvalonia.Options
{
    public class MergedAnnotateMenu : AppTheme.IChangeListener
    {
        internal MenuItem GetMenuItem()
        {
            return mColorsMenu;
        }

        /// <summary>
        /// The separator is kept outside mColorsMenu so the host can place it just above the
        /// submenu. Hide and Show toggle it together with the submenu, so no separator stays
        /// visible on its own when there is no data.
        /// </summary>
        internal Separator GetSeparator()
        {
            return mSeparator;
        }

        public void Hide()
        {
            mSeparator.IsVisible = false;
            mColorsMenu.IsVisible = false;
        }

        public void Show()
        {
            mSeparator.IsVisible = true;
            mColorsMenu.IsVisible = true;
        }

        /// <summary>
        /// Stores the list and notifies the listener before it decides visibility, so a null list
        /// is passed on too. For example, SetData(null) sends null to the listener and hides both
        /// controls. Any non-null list, even an empty one, is sent and shows them.
        /// </summary>
        public void SetData(List<DiffAnnotation> data)
        {
            mData = data;

            mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);

            if (data == null)
            {
                Hide();
                return;
            }

            Show();
        }

        /// <summary>
        /// Undoes the registrations made at construction: the theme listener and the four click
        /// handlers. The three check items had their handlers attached to the CheckBox used as each
        /// menu item's Icon, so the same cast is repeated here to find them. That cast throws
        /// InvalidCastException if the icon is any other type.
        /// </summary>
        internal void Dispose()
        {
            AppTheme.RemoveChangeListener(this);

            mEventExceptionsCatcher.UnsetClickEvent(
                (CheckBox)mBranchMenuItem.MenuItem.Icon,
                BranchChanges_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                (CheckBox)mConflictMenuItem.MenuItem.Icon,
                ConflictChanges_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                (CheckBox)mMergedMenuItem.MenuItem.Icon,
                MergedChanges_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mRestoreDefaultsMenuItem,
                RestoreDefaults_Click);

            mBranchMenuItem.Dispose();
            mConflictMenuItem.Dispose();
            mMergedMenuItem.Dispose();
        }

        /// <summary>
        /// Re-reads only the three colors from configuration into the pickers; checked states and
        /// picker enablement stay as they were. The theme argument is not used, so the pickers show
        /// whatever the configuration returns at the moment of the call.
        /// </summary>
        void AppTheme.IChangeListener.OnAppThemeChanged(AppTheme.Name theme)
        {
            mBranchMenuItem.ColorPicker.Color = MergedAnnotateConfiguration.GetBranchChangesColor();
            mConflictMenuItem.ColorPicker.Color = MergedAnnotateConfiguration.GetConflictChangesColor();
            mMergedMenuItem.ColorPicker.Color = MergedAnnotateConfiguration.GetMergedChangesColor();
        }

        public interface IMergedAnnotateListener
        {
            void OnMergedAnnotationsChanged(List<DiffAnnotation> data);
        }

        /// <summary>
        /// BuildMenu must run before Hide, because Hide touches mColorsMenu and mSeparator's
        /// partner that BuildMenu creates; without it Hide would throw a NullReferenceException.
        /// The menu then stays hidden until SetData receives a non-null list.
        /// </summary>
        public MergedAnnotateMenu(IMergedAnnotateListener mergedAnnotateListener, string title)
        {
            mMergedAnnotateListener = mergedAnnotateListener;

            BuildMenu(title);

            Hide();

            AppTheme.AddChangeListener(this);
        }

        /// <summary>
        /// Handles the branch check box. IsChecked is read after the click, so the branch taken
        /// follows the new state, and the color picker is usable only while highlighting is on. The
        /// listener gets mData, which is null until SetData supplies a list.
        /// </summary>
        void BranchChanges_Click(object sender, System.EventArgs args)
        {
            if (mBranchMenuItem.IsChecked)
            {
                mBranchMenuItem.ColorPicker.IsEnabled = true;
                MergedAnnotateConfiguration.EnableHighlightBranchChanges();
                mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
            }
            else
            {
                mBranchMenuItem.ColorPicker.IsEnabled = false;
                MergedAnnotateConfiguration.DisableHighlightBranchChanges();
                mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
            }
        }

        /// <summary>
        /// Called by the picker built in BuildMenu. The color is stored as an integer converted
        /// with ToArgb, and then the listener is told to repaint.
        /// </summary>
        void BranchChangesOnColorChanged(Color color)
        {
            MergedAnnotateConfiguration.SetBranchChangesColor(color.ToArgb());
            mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
        }

        /// <summary>
        /// Same pattern as BranchChanges_Click, applied to conflict changes.
        /// </summary>
        void ConflictChanges_Click(object sender, System.EventArgs args)
        {
            if (mConflictMenuItem.IsChecked)
            {
                mConflictMenuItem.ColorPicker.IsEnabled = true;
                MergedAnnotateConfiguration.EnableHighlightConflictChanges();
                mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
            }
            else
            {
                mConflictMenuItem.ColorPicker.IsEnabled = false;
                MergedAnnotateConfiguration.DisableHighlightConflictChanges();
                mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
            }
        }

        void ConflictChangesOnColorChanged(Color color)
        {
            MergedAnnotateConfiguration.SetConflictChangesColor(color.ToArgb());
            mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
        }

        /// <summary>
        /// Same pattern as BranchChanges_Click, applied to merged changes.
        /// </summary>
        void MergedChanges_Click(object sender, System.EventArgs args)
        {
            if (mMergedMenuItem.IsChecked)
            {
                mMergedMenuItem.ColorPicker.IsEnabled = true;
                MergedAnnotateConfiguration.EnableHighlightMergedChanges();
                mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
            }
            else
            {
                mMergedMenuItem.ColorPicker.IsEnabled = false;
                MergedAnnotateConfiguration.DisableHighlightMergedChanges();
                mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
            }
        }

        void MergedChangesOnColorChanged(Color color)
        {
            MergedAnnotateConfiguration.SetMergedChangesColor(color.ToArgb());
            mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
        }

        /// <summary>
        /// Resets all three colors and turns all three highlights back on in configuration. It then
        /// copies those values into the pickers and check boxes through UpdateValuesFromConfig
        /// before notifying, so the menu and the listener both reflect the reset state.
        /// </summary>
        void RestoreDefaults_Click(object sender, System.EventArgs args)
        {
            MergedAnnotateConfiguration.SetDefaultBranchChangesColor();
            MergedAnnotateConfiguration.SetDefaultConflictChangesColor();
            MergedAnnotateConfiguration.SetDefaultMergedChangesColor();

            MergedAnnotateConfiguration.EnableHighlightBranchChanges();
            MergedAnnotateConfiguration.EnableHighlightConflictChanges();
            MergedAnnotateConfiguration.EnableHighlightMergedChanges();

            UpdateValuesFromConfig();
            mMergedAnnotateListener.OnMergedAnnotationsChanged(mData);
        }

        /// <summary>
        /// Pushes configuration to the controls in three passes: colors, then checked states, then
        /// picker enablement. Enablement mirrors each checked state, as the click handlers also do.
        /// </summary>
        void UpdateValuesFromConfig()
        {
            mBranchMenuItem.ColorPicker.Color = MergedAnnotateConfiguration.GetBranchChangesColor();
            mConflictMenuItem.ColorPicker.Color = MergedAnnotateConfiguration.GetConflictChangesColor();
            mMergedMenuItem.ColorPicker.Color = MergedAnnotateConfiguration.GetMergedChangesColor();

            mBranchMenuItem.IsChecked = MergedAnnotateConfiguration.IsHighlightBranchChangesEnabled();
            mConflictMenuItem.IsChecked = MergedAnnotateConfiguration.IsHighlightConflictChangesEnabled();
            mMergedMenuItem.IsChecked = MergedAnnotateConfiguration.IsHighlightMergedChangesEnabled();

            mBranchMenuItem.ColorPicker.IsEnabled = MergedAnnotateConfiguration.IsHighlightBranchChangesEnabled();
            mConflictMenuItem.ColorPicker.IsEnabled = MergedAnnotateConfiguration.IsHighlightConflictChangesEnabled();
            mMergedMenuItem.ColorPicker.IsEnabled = MergedAnnotateConfiguration.IsHighlightMergedChangesEnabled();
        }

        /// <summary>
        /// Each check item is created with its color-change callback, and its click handler is then
        /// attached to the CheckBox in its Icon. UpdateValuesFromConfig runs only once all three
        /// items exist, since it writes to every one of them. The submenu lists the three items, an
        /// inner separator and the restore entry. That inner separator is not mSeparator and is not
        /// toggled by Hide or Show.
        /// </summary>
        void BuildMenu(string title)
        {
            mBranchMenuItem = MenuBuilder.BuildColorPickerCheckMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.HighlightBranchChangesMenuOption),
                BranchChangesOnColorChanged);

            mEventExceptionsCatcher.SetClickEvent(
                (CheckBox)mBranchMenuItem.MenuItem.Icon,
                BranchChanges_Click);

            mConflictMenuItem = MenuBuilder.BuildColorPickerCheckMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.HighlightConflictChangesMenuOption),
                ConflictChangesOnColorChanged);

            mEventExceptionsCatcher.SetClickEvent(
                (CheckBox)mConflictMenuItem.MenuItem.Icon,
                ConflictChanges_Click);

            mMergedMenuItem = MenuBuilder.BuildColorPickerCheckMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.HighlightMergedChangesMenuOption),
                MergedChangesOnColorChanged);

            mEventExceptionsCatcher.SetClickEvent(
                (CheckBox)mMergedMenuItem.MenuItem.Icon,
                MergedChanges_Click);

            UpdateValuesFromConfig();

            mRestoreDefaultsMenuItem = MenuBuilder.BuildMenuItem(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.MergedAnnotateColorsRestoreDefaults));

            mEventExceptionsCatcher.SetClickEvent(
                mRestoreDefaultsMenuItem,
                RestoreDefaults_Click);

            mColorsMenu = MenuBuilder.BuildMenuItem(title);

            mColorsMenu.ItemsSource = new List<Control>
            {
                mBranchMenuItem.MenuItem,
                mConflictMenuItem.MenuItem,
                mMergedMenuItem.MenuItem,
                new Separator(),
                mRestoreDefaultsMenuItem
            };
        }

        MenuItem mColorsMenu;
        ColorPickerCheckMenuItem mBranchMenuItem;
        ColorPickerCheckMenuItem mConflictMenuItem;
        ColorPickerCheckMenuItem mMergedMenuItem;
        MenuItem mRestoreDefaultsMenuItem;

        /// <summary>
        /// Holds the last list given to SetData. It is null until then and is passed unchanged to
        /// the listener on every setting change.
        /// </summary>
        List<DiffAnnotation> mData;

        readonly IMergedAnnotateListener mMergedAnnotateListener;

        /// <summary>
        /// Kept separate from the submenu's inner separator; GetSeparator exposes it so the parent
        /// menu can place it.
        /// </summary>
        readonly Separator mSeparator = new ();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
