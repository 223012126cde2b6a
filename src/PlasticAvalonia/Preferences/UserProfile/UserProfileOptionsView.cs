/*
 * Hosts the user-profile preferences page, which stacks a server combo box, a content area holding
 * at most one UserProfileView, and a validation area for progress, errors and notices. The
 * constructor builds the controls and then reads the client config and known servers on a
 * background waiter. The completion step fills the combo box, and selecting a server stores it in
 * mServer and calls UserProfilePanelOperations.Refresh with this page as its IUserProfilePanel.
 * Edits in the nested view set a dirty flag, and ValidateFields and SaveProfile only do real work
 * while that flag is set. Dispose detaches the combo box handler and the nested view's handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Avalonia.Controls;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using Codice.Client.Common;
using Codice.Client.Common.Servers;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;

using PlasticAvalonia.Ui;

using PlasticGui;
using PlasticGui.PreferencesWindow.UserProfilePanelOperations;

namespace PlasticAvalonia.Preferences.UserProfile
{
    internal class UserProfileOptionsView : StackPanel, IUserProfilePanel
    {
        internal UserProfileOptionsView(IPlasticWebRestApi restApi)
        {
            BuildComponents();
            // Created after BuildComponents because it wraps the validation area's progress bar
            // and label, which do not exist before then.
            mProgressControls = new ProgressControlsForDialogs(
                mValidationArea.Progress, mValidationArea.Label,
                new Control[] { mServerComboBox });
            // Must run after mProgressControls is assigned, because filling the combo box selects
            // an item and that runs ServerComboBox_Changed, which uses mProgressControls.
            InitializeValues(restApi);
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetSelectionChangedEvent(
                mServerComboBox, ServerComboBox_Changed);

            // mCurrentPanel is null before the first Fill, after Clear and after an empty
            // template, so the nested view is only disposed when one is shown.
            if (mCurrentPanel != null)
                mCurrentPanel.Dispose();
        }

        internal bool ValidateFields()
        {
            // With no edits since the last load or save there is nothing to check, so validation
            // passes without consulting the nested view.
            if (!mIsUserProfileDirty)
                return true;

            // Clears any earlier error first, so a stale message does not stay on screen once the
            // profile passes.
            mProgressControls.HideProgress();

            string errorMessage;
            if (mCurrentPanel.IsProfileValid(out errorMessage))
                return true;

            mProgressControls.ShowError(errorMessage);
            return false;
        }

        internal void SaveProfile(IPlasticDialogCloser dialog)
        {
            // An unchanged profile needs no round trip to the server, so the dialog just closes.
            if (!mIsUserProfileDirty)
            {
                dialog.CloseDialog();
                return;
            }

            // GetProfileResult copies the current control values into the result entries before
            // returning them, and Save uses mServer, the server whose profile was loaded.
            List<object> updatedUserProfile = mCurrentPanel.GetProfileResult();
            UserProfilePanelOperations.Save(mServer, updatedUserProfile, mProgressControls, this, dialog);
        }

        void InitializeValues(IPlasticWebRestApi restApi)
        {
            ClientConfigData clientConf = null;
            List<string> servers = null;

            // The first delegate runs in the background and sets the captured locals, and the
            // second delegate fills the combo box from them once that work is done.
            ThreadWaiter.GetWaiter().Execute(
                delegate
                {
                    clientConf = ClientConfig.Get().GetClientConfigData();
                    servers = KnownServers.Get(restApi, CmConnection.Get().GetProfileManager());
                },
                () => FillServerComboBox(servers, clientConf.WorkspaceServer));
        }

        void OnUserProfileDirty()
        {
            mIsUserProfileDirty = true;
        }

        void ServerComboBox_Changed(object sender, EventArgs args)
        {
            // The combo box holds display strings, so the selected text is resolved back to a
            // server before its profile is loaded.
            LoadUserProfile(Plastic.API.ResolveServerFromUserInput(
                (string)mServerComboBox.SelectedItem));
        }

        void LoadUserProfile(string server)
        {
            // Stored before the refresh, so a later SaveProfile targets the server whose profile
            // is being requested.
            mServer = server;

            mProgressControls.HideProgress();

            UserProfilePanelOperations.Refresh(server, mProgressControls, this);
        }

        void IUserProfilePanel.Fill(List<object> uiTemplateEntries)
        {
            // An empty template means the server offers nothing to edit, so any old view is
            // removed and a notice is shown instead of a blank area.
            if (uiTemplateEntries.Count == 0)
            {
                CleanContent();
                mProgressControls.ShowNotification(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EmptyProfileConfiguration));
                return;
            }

            // A new view is built on every Fill, and OnUserProfileDirty is passed in so that any
            // edit inside it marks this page dirty.
            UserProfileView newView = new UserProfileView(
                OnUserProfileDirty, uiTemplateEntries);
            ReplaceContent(newView);
        }

        void IUserProfilePanel.Clear()
        {
            mIsUserProfileDirty = false;
            mServer = null;

            CleanContent();
        }

        void IUserProfilePanel.ClearUserProfileDirty()
        {
            mIsUserProfileDirty = false;
        }

        void FillServerComboBox(List<string> servers, string selectedServer)
        {
            List<string> serversCopy = new List<string>(servers);

            List<string> displayServers = servers.ConvertAll(
                (server) => ResolveServer.ToDisplayString(server));

            string selectedDisplayServer = ResolveServer.ToDisplayString(selectedServer);

            // The workspace server is appended when the known list lacks it, so the selection
            // below always matches an item.
            if (!displayServers.Contains(selectedDisplayServer))
                displayServers.Add(selectedDisplayServer);

            serversCopy.Sort();

            mServerComboBox.ItemsSource = displayServers;
            // Changing the selection fires ServerComboBox_Changed, which loads the profile for the
            // workspace server.
            mServerComboBox.SelectedItem = selectedDisplayServer;
        }

        void ReplaceContent(UserProfileView panel)
        {
            if (mCurrentPanel == panel)
                return;

            // Removes the old view first, so the content area never holds more than one profile
            // view.
            CleanContent();

            mCurrentPanel = panel;
            mContentArea.Children.Add(panel);
        }

        void CleanContent()
        {
            if (mCurrentPanel == null)
                return;

            mContentArea.Children.Clear();
            mCurrentPanel = null;
        }

        void BuildComponents()
        {
            mContentArea = new Panel();
            mValidationArea = new ValidationArea();

            TextBlock mainLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.UserProfileDescription));
            mainLabel.TextWrapping = TextWrapping.Wrap;

            // Children stack top to bottom in the order they are added.
            Children.Add(mainLabel);
            Children.Add(CreateServerArea());
            Children.Add(mContentArea);
            Children.Add(mValidationArea);
        }

        Panel CreateServerArea()
        {
            DockPanel dockPanel = new DockPanel();
            dockPanel.Margin = new Avalonia.Thickness(0, 20, 0, 0);

            TextBlock serverLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.Server));
            serverLabel.VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center;

            mServerComboBox = ControlBuilder.ComboBoxes.CreateComboBox(false);
            // Hooked through the exceptions catcher, and Dispose unhooks the same handler.
            mEventExceptionsCatcher.SetSelectionChangedEvent(
                mServerComboBox, ServerComboBox_Changed);
            mServerComboBox.Margin = new Avalonia.Thickness(5, 0, 0, 0);

            dockPanel.AddChildren(null, serverLabel, mServerComboBox, null, null);

            return dockPanel;
        }

        /// <summary>
        /// Set by edits in the nested view and reset by Clear and ClearUserProfileDirty.
        /// </summary>
        bool mIsUserProfileDirty = false;

        /// <summary>
        /// The server last passed to LoadUserProfile, or null after Clear.
        /// </summary>
        string mServer;

        Panel mContentArea;
        /// <summary>
        /// The view currently inside mContentArea, or null when none is shown.
        /// </summary>
        UserProfileView mCurrentPanel;
        ValidationArea mValidationArea;

        ComboBox mServerComboBox;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        readonly IProgressControls mProgressControls;
    }
}
