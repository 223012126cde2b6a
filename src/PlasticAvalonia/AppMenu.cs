/*
 * Replaces the application's native menu with About, website and Preferences entries, then
 * re-appends the menu's previous items after them. The menu exists once per process: Initialize
 * builds the single instance and ignores later calls, and Dispose unhooks its handlers and clears
 * the instance so Initialize can build it again. Click and update events are attached and detached
 * only through the shared EventExceptionsCatcher. Each time the menu asks for an update, the
 * window handler decides whether About and Preferences are enabled.
 */
using Avalonia;
using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Exceptions;

using PlasticAvalonia.Ui;

using PlasticGui;

namespace PlasticAvalonia
{
    internal class AppMenu
    {        
        /// <summary>
        /// Supplied by the caller: opens the windows behind the menu entries and reports whether a
        /// workspace window is active, which drives the enabled state.
        /// </summary>
        internal interface IWindowHandler
        {
            void LaunchPreferencesWindow();
            void LaunchAboutWindow();

            bool HasActiveWorkspaceWindow();            
        }

        NativeMenu mAppMenu;
        NativeMenuItem mAboutMenuItem;
        NativeMenuItem mWebsiteMenuItem;
        NativeMenuItem mPreferencesMenuItem;
        
        readonly EventExceptionsCatcher mEventExceptionsCatcher = 
            new EventExceptionsCatcher();

        internal static void Initialize(IWindowHandler windowHandler, PlasticFlavor flavor)
        {
            // A second call is ignored, even with a different handler or flavor, until Dispose has
            // run.
            if (mInstance != null)
                return;

            mInstance = new AppMenu(windowHandler, flavor);
        }

        internal static void Dispose()
        {
            if (mInstance == null)
                return;

            mInstance.DoDispose();
            mInstance = null;
        }

        AppMenu(
            IWindowHandler windowHandler,
            PlasticFlavor flavor)
        {
            mWindowHandler = windowHandler;
            BuildComponents(flavor);
        }

        void DoDispose()
        {
            // When BuildComponents found no native menu, no handlers were attached, so there is
            // nothing to detach.
            if (mAppMenu == null)
                return;

            mEventExceptionsCatcher.UnsetUpdateNeededEvent(mAppMenu, Menu_NeedsUpdate);
            mEventExceptionsCatcher.UnsetClickEvent(mAboutMenuItem, AboutMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mWebsiteMenuItem, WebsiteMenuItem_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mPreferencesMenuItem, PreferencesMenuItem_Click);
        }

        void AboutMenuItem_Click(object sender, System.EventArgs e)
        {
            mWindowHandler.LaunchAboutWindow();
        }

        void WebsiteMenuItem_Click(object sender, System.EventArgs e)
        {
            Codice.Utils.OpenBrowser.TryOpen(PlasticGui.UnityUrl.UnityWebsite.DevOps());
        }

        void PreferencesMenuItem_Click(object sender, System.EventArgs e)
        {
            mWindowHandler.LaunchPreferencesWindow();
        }

        void Menu_NeedsUpdate(object sender, System.EventArgs e)
        {
            bool hasWindow = mWindowHandler.HasActiveWorkspaceWindow();

            // Only these two items are toggled; the website item stays enabled even when no
            // workspace window is open.
            mAboutMenuItem.IsEnabled = hasWindow;
            mPreferencesMenuItem.IsEnabled = hasWindow;
        }

        void BuildComponents(PlasticFlavor flavor)
        {
            mAppMenu = NativeMenu.GetMenu(Application.Current);

            // Without a native menu on the current application, no items are built and the item
            // fields stay null.
            if (mAppMenu == null)
                return;

            mEventExceptionsCatcher.SetUpdateNeededEvent(mAppMenu, Menu_NeedsUpdate);

            // The existing items are copied before Clear, because Clear empties the collection
            // this list is built from.
            System.Collections.Generic.IList<NativeMenuItemBase> oldItems =
                new System.Collections.Generic.List<NativeMenuItemBase>(mAppMenu.Items);
            
            mAppMenu.Items.Clear();

            // The flavor only picks the About label; IsPlastic selects the Plastic text, otherwise
            // the Gluon text.
            mAboutMenuItem = new NativeMenuItem(PlasticLocalization.GetString(
                flavor.IsPlastic()
                    ? PlasticLocalization.Name.AboutAppMenuItem : PlasticLocalization.Name.AboutAppMenuItemGluon));
            mEventExceptionsCatcher.SetClickEvent(mAboutMenuItem, AboutMenuItem_Click);

            mWebsiteMenuItem = new NativeMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.FlavorWebsite));
            mEventExceptionsCatcher.SetClickEvent(mWebsiteMenuItem, WebsiteMenuItem_Click);

            mPreferencesMenuItem = new NativeMenuItem(PlasticLocalization.GetString(
                PlasticLocalization.Name.PreferencesAppMenuItem));
            mPreferencesMenuItem.Gesture = GetPlasticShortcut.ForAppMenuPreferences();
            mEventExceptionsCatcher.SetClickEvent(mPreferencesMenuItem, PreferencesMenuItem_Click);

            mAppMenu.Add(mAboutMenuItem);
            mAppMenu.Add(mWebsiteMenuItem);
            mAppMenu.Add(new NativeMenuItemSeparator());
            mAppMenu.Add(mPreferencesMenuItem);
            
            // Drops the first original item and assumes the menu held at least one; with an empty
            // menu this call throws. For example, originals [A, B, C] end up as About, website,
            // separator, Preferences, B, C.
            oldItems.RemoveAt(0);

            foreach (NativeMenuItemBase item in oldItems)
            {
                mAppMenu.Add(item);
            }
        }

        static AppMenu mInstance;
        readonly IWindowHandler mWindowHandler;
    }
}
