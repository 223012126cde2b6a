/*
 * Builds the settings drop-down button for the merge window and the context menu behind it. The
 * menu holds visual merge, text merge, restart merge, a separator, the options submenu and a
 * configuration item. The three merge items only forward to the IMergeWindowActions passed in. The
 * configuration item opens a dialog with the current SemanticToolInfo and hands any returned
 * configuration to the IConfigurationSaver. The tool info lives in mToolInfo and is shared with
 * the options submenu, and SetInfo refreshes both. Dispose disposes the submenu and removes the
 * click registrations that BuildComponents made.
 */
using System;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Menu;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Controls;

using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences;
using Codice.CM.SemanticMerge.Gui;
using Codice.CM.SemanticMerge.Gui.Model;
using XDiffGui.Options;
using XMergeAvalonia;

namespace SemanticMergeAvalonia.Options
{
    internal class OptionsContextMenuButton
    {
        internal ContextMenu Menu { get { return mMenu; } }
        internal MenuItem VisualMergeMenuItem { get { return mVisualMergeMenuItem; } }
        internal MenuItem RunTextMergeMenuItem { get { return mRunTextMergeMenuItem; } }
        internal MenuItem RestartMergeMenuItem { get { return mRestartMergeMenuItem; } }
        internal MenuItem ConfigurationMenuItem { get { return mConfigurationMenuItem; } }
        internal OptionsContextMenu OptionsSubMenu { get { return mOptionsSubMenu; } }

        /// <summary>
        /// Implemented by the owner of the menu; each method is called directly from the click
        /// handler of its matching item.
        /// </summary>
        internal interface IMergeWindowActions
        {
            void ShowVisualMerge();
            void RunTextMerge();
            void RestartMerge();
        }

        internal OptionsContextMenuButton(
            Window parentWindow,
            IComparisonMethodListener comparisonMethodListener,
            ISyntaxHighlightListener syntaxHighlightListener,
            IEncodingListener encodingListener,
            IMergeWindowActions mergeWindowActions,
            IConfigurationSaver configurationSaver,
            SemanticToolInfo toolInfo)
        {
            mParentWindow = parentWindow;

            mMergeWindowActions = mergeWindowActions;
            mConfigurationSaver = configurationSaver;

            mToolInfo = toolInfo;

            // The submenu receives the same parent window and listeners as this button, and its
            // last argument is null here.
            mOptionsSubMenu = new OptionsContextMenu(
                parentWindow,
                comparisonMethodListener,
                syntaxHighlightListener,
                encodingListener,
                null);

            // Whether the text-merge item is enabled is decided only here, from the initial tool
            // info; SetInfo does not re-evaluate it.
            BuildComponents(toolInfo.IsMultiFile());
        }

        internal Button GetButton()
        {
            return mOptionsButton;
        }

        /// <summary>
        /// Replaces the info that the next configuration dialog opens with, and passes it on to the
        /// submenu.
        /// </summary>
        internal void SetInfo(SemanticToolInfo semanticToolInfo)
        {
            mToolInfo = semanticToolInfo;

            mOptionsSubMenu.SetInfo(semanticToolInfo);
        }

        internal void Dispose()
        {
            mOptionsSubMenu.Dispose();

            mEventExceptionsCatcher.UnsetClickEvent(
                mVisualMergeMenuItem, VisualMergeButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRunTextMergeMenuItem, RunTextMergeButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mRestartMergeMenuItem, RestartMergeButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(
                mConfigurationMenuItem, ConfigurationButton_Click);
        }

        /// <summary>
        /// This handler is async void because it is an event handler. Failures from the dialog or
        /// the saver are caught here and passed to ExceptionsHandler, because an exception escaping
        /// an async void method would not return to whoever raised the click.
        /// </summary>
        async void ConfigurationButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            try
            {
                 SemanticToolInfo newConfiguration =
                     await ConfigurationDialog.ShowConfigurationDialog(mParentWindow, mToolInfo);

                // A null result means the dialog returned no configuration, so nothing is saved.
                if (newConfiguration == null)
                    return;

                mConfigurationSaver.SaveConfiguration(newConfiguration);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void RestartMergeButton_Click(object sender, System.EventArgs e)
        {
            mMergeWindowActions.RestartMerge();
        }

        void RunTextMergeButton_Click(object sender, System.EventArgs e)
        {
            mMergeWindowActions.RunTextMerge();
        }

        void VisualMergeButton_Click(object sender, System.EventArgs e)
        {
            mMergeWindowActions.ShowVisualMerge();
        }

        /// <summary>
        /// Each item is created and its click handler registered before the menu is assembled, and
        /// the argument order of BuildMenu is the order the user sees.
        /// </summary>
        void BuildComponents(bool isMultiFile)
        {
            mVisualMergeMenuItem = MenuBuilder.BuildMenuItem(
                SemanticLocalization.GetString(SemanticLocalization.Name.VisualMerge));

            mEventExceptionsCatcher.SetClickEvent(mVisualMergeMenuItem, VisualMergeButton_Click);

            mRunTextMergeMenuItem = MenuBuilder.BuildMenuItem(
                SemanticLocalization.GetString(SemanticLocalization.Name.AutoMerge));

            mEventExceptionsCatcher.SetClickEvent(mRunTextMergeMenuItem, RunTextMergeButton_Click);

            // In multi-file mode the text-merge item is disabled, so this menu reaches
            // RunTextMerge only for a single file.
            mRunTextMergeMenuItem.IsEnabled = !isMultiFile;

            mRestartMergeMenuItem = MenuBuilder.BuildMenuItem(
                SemanticLocalization.GetString(SemanticLocalization.Name.RestartMerge));

            mEventExceptionsCatcher.SetClickEvent(mRestartMergeMenuItem, RestartMergeButton_Click);

            mConfigurationMenuItem = MenuBuilder.BuildMenuItem(
                SemanticLocalization.GetString(SemanticLocalization.Name.Configuration));

            mEventExceptionsCatcher.SetClickEvent(mConfigurationMenuItem, ConfigurationButton_Click);

            // The separator splits the three merge actions from the options submenu and the
            // configuration item.
            mMenu = MenuBuilder.BuildMenu(
                mVisualMergeMenuItem,
                mRunTextMergeMenuItem,
                mRestartMergeMenuItem,
                new Separator(),
                mOptionsSubMenu.GetComponent(),
                mConfigurationMenuItem);

            // The drop-down button opens mMenu; callers get the button through GetButton and the
            // menu through the Menu property.
            mOptionsButton = ControlBuilder.Buttons.CreateFlatDropDownButton(
                PlasticImages.GetImage(PlasticImages.Name.SettingsButton), mMenu);

            mOptionsButton.Margin = new Avalonia.Thickness(5, 0);
            mOptionsButton.Padding = new Avalonia.Thickness(4.0);
            mOptionsButton.MinHeight = 0;
        }

        Button mOptionsButton;
        ContextMenu mMenu;
        MenuItem mVisualMergeMenuItem;
        MenuItem mRunTextMergeMenuItem;
        MenuItem mRestartMergeMenuItem;
        MenuItem mConfigurationMenuItem;

        /// <summary>
        /// Not readonly because SetInfo replaces it; it is read each time the configuration dialog
        /// opens.
        /// </summary>
        SemanticToolInfo mToolInfo;

        readonly OptionsContextMenu mOptionsSubMenu;
        readonly Window mParentWindow;
        readonly IMergeWindowActions mMergeWindowActions;
        readonly IConfigurationSaver mConfigurationSaver;
        /// <summary>
        /// The same instance both sets and unsets every handler, so each SetClickEvent in
        /// BuildComponents has a matching UnsetClickEvent in Dispose.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
