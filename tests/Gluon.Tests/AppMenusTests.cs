/*
 * Headless Avalonia tests for the main menu, the application menu's Preferences item and the
 * new-version dialog. The menu tests act as a native menu exporter would: they raise NeedsUpdate
 * and Clicked through the exporter bridge interfaces, and the nested Operations and WindowHandler
 * record what the menus asked for. The dialog tests either save a NewVersion entry to ClientConfig
 * or save none, open an owner window and launch the dialog without awaiting it. They then pump UI
 * jobs until the owned window shows the expected text.
 */
using System;
using System.Linq;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;
using Codice.Client.Common.WebApi.Responses;

using PlasticGui;
using PlasticGui.NewVersion;

using PlasticAvalonia;
using PlasticAvalonia.NewVersion;

using Xunit;

namespace Gluon.Tests
{
    public class AppMenusTests : TempConfigDir
    {
        [AvaloniaFact]
        public void TheMainMenuEnablesTheActionsItsOperationsAllowAndRunsTheClickedOne()
        {
            // Operations enables only FileRefresh, so the two IsEnabled asserts show that MainMenu
            // asks the operations object about each item.
            Operations operations = new Operations();
            MainMenu mainMenu = new MainMenu(operations, PlasticFlavor.Gluon);
            // The first top-level item is taken as the File menu, and its submenu holds the action
            // items.
            NativeMenu fileMenu = ((NativeMenuItem)mainMenu.Menu.Items[0]).Menu;

            // This refresh is what a native exporter triggers before showing a menu, and the
            // IsEnabled asserts below depend on it.
            RaiseNeedsUpdate(fileMenu);

            Assert.True(ItemFor(fileMenu, MainMenuAction.FileRefresh).IsEnabled);
            Assert.False(ItemFor(fileMenu, MainMenuAction.FileExit).IsEnabled);

            ((INativeMenuItemExporterEventsImplBridge)ItemFor(fileMenu, MainMenuAction.FileRefresh)).RaiseClicked();
            // PerformedAction holds the action that MainMenu passed to PerformAction for the
            // clicked item.
            Assert.Equal(MainMenuAction.FileRefresh, operations.PerformedAction);
            mainMenu.Dispose();
        }

        [AvaloniaFact]
        public void TheAppMenuPreferencesItemLaunchesThePreferencesWindow()
        {
            // An application menu that already holds an item is set on Application.Current before
            // Initialize runs, because the Preferences item is then looked for in this same menu.
            NativeMenu appMenu = new NativeMenu();
            appMenu.Add(new NativeMenuItem("About Avalonia"));
            NativeMenu.SetMenu(Application.Current, appMenu);
            WindowHandler windowHandler = new WindowHandler();

            AppMenu.Initialize(windowHandler, PlasticFlavor.Gluon);
            // The item is found by its localized header rather than by its position, so the other
            // items AppMenu adds do not matter.
            NativeMenuItem preferences = appMenu.Items.OfType<NativeMenuItem>().First(item =>
                item.Header == PlasticLocalization.GetString(PlasticLocalization.Name.PreferencesAppMenuItem));
            ((INativeMenuItemExporterEventsImplBridge)preferences).RaiseClicked();
            // Cleanup happens before the assert, so the shared Application.Current drops this menu
            // even when the assert fails.
            AppMenu.Dispose();
            NativeMenu.SetMenu(Application.Current, null);

            Assert.Equal(1, windowHandler.PreferencesLaunches);
        }

        [AvaloniaFact]
        public void TheNewVersionDialogShowsTheVersionTheConfigurationNames()
        {
            ClientConfig config = ClientConfig.Get();
            // The saved NewVersion entry is what the dialog is expected to show, so only its
            // Version string is looked for.
            config.NewVersion = new NewVersionResponse { Version = "11.0.16.9000", ReleaseNotes = "Faster check-ins" };
            config.Save();
            Window owner = Ui.ShowOwner();

            NewVersionDialog.ShowAsync(null, null, new NewVersionUpdater(new PlasticWebRestApi()), owner);
            // The condition checks both that a window is owned and that it shows the text, because
            // the window can open before its content is filled.
            Ui.RunJobsUntil(() => owner.OwnedWindows.Count > 0 && ShowsText(owner.OwnedWindows[0], "11.0.16.9000"));

            Assert.True(ShowsText(owner.OwnedWindows[0], "11.0.16.9000"));
            owner.OwnedWindows[0].Close();
        }

        [AvaloniaFact]
        public void TheNewVersionDialogSaysUpToDateWhenNoNewerVersionIsNamed()
        {
            Window owner = Ui.ShowOwner();
            string upToDate = PlasticLocalization.GetString(PlasticLocalization.Name.UpToDate);

            // No NewVersion entry is saved here, so the dialog is expected to show the localized
            // up-to-date text.
            NewVersionDialog.ShowAsync(null, null, new NewVersionUpdater(new PlasticWebRestApi()), owner);
            Ui.RunJobsUntil(() => owner.OwnedWindows.Count > 0 && ShowsText(owner.OwnedWindows[0], upToDate));

            Assert.True(ShowsText(owner.OwnedWindows[0], upToDate));
            owner.OwnedWindows[0].Close();
        }

        /// <summary>
        /// RaiseNeedsUpdate is looked up on the bridge interface and invoked by reflection on the
        /// menu, with no arguments.
        /// </summary>
        static void RaiseNeedsUpdate(NativeMenu menu)
        {
            typeof(INativeMenuExporterEventsImplBridge).GetMethod("RaiseNeedsUpdate").Invoke(menu, null);
        }

        static NativeMenuItem ItemFor(NativeMenu menu, MainMenuAction action)
        {
            // Items are matched on CommandParameter; Equals(object, object) compares the boxed
            // enum by value, and First throws when no item carries the action.
            return menu.Items.OfType<NativeMenuItem>().First(item => Equals(item.CommandParameter, action));
        }

        static bool ShowsText(Window window, string text)
        {
            // The match is on exact text of any TextBlock in the window's visual tree.
            return Ui.Descendants<TextBlock>(window).Any(textBlock => textBlock.Text == text);
        }

        /// <summary>
        /// Operations enables only the FileRefresh action and no view, and records the last
        /// performed action.
        /// </summary>
        class Operations : MainMenu.IMainMenuOperations
        {
            internal MainMenuAction? PerformedAction { get; private set; }

            bool MainMenu.IMainMenuOperations.IsEnabled(MainMenuAction action)
            {
                return action == MainMenuAction.FileRefresh;
            }

            bool MainMenu.IMainMenuOperations.IsEnabled(ViewType viewType)
            {
                return false;
            }

            void MainMenu.IMainMenuOperations.PerformAction(MainMenuAction action)
            {
                PerformedAction = action;
            }

            void MainMenu.IMainMenuOperations.ShowView(ViewType viewType)
            {
            }
        }

        /// <summary>
        /// WindowHandler counts Preferences launches and always reports an active workspace window.
        /// </summary>
        class WindowHandler : AppMenu.IWindowHandler
        {
            internal int PreferencesLaunches { get; private set; }

            void AppMenu.IWindowHandler.LaunchPreferencesWindow()
            {
                PreferencesLaunches++;
            }

            void AppMenu.IWindowHandler.LaunchAboutWindow()
            {
            }

            bool AppMenu.IWindowHandler.HasActiveWorkspaceWindow()
            {
                return true;
            }
        }
    }
}
