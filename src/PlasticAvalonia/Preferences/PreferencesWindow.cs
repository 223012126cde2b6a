/*
 * Hosts the preferences dialog, which combines a PreferencesToolbarArea sidebar, a content area
 * showing the selected view, and OK and Cancel buttons. As tabs are opened, the sidebar calls
 * SetActiveView and AddPreferencesToSave, so the window collects just the views the user visited.
 * OK validates and saves every collected view, then either closes or stays open and passes itself
 * to the user profile view's SaveProfile, and it may offer a restart when the language changed.
 * Dispose detaches the button handlers and disposes the sidebar's views.
 */
using System;
using System.Collections.Generic;

using Avalonia.Controls;
using Avalonia.Interactivity;

using Codice.Client.Common;
using Codice.Client.Common.WebApi;

using PlasticGui;
using AppUiFramework;
using AppUiFramework.Exceptions;
using Codice.Client.Common.Threading;

namespace PlasticAvalonia.Preferences
{
    public class PreferencesWindow : PlasticDialog, IPlasticDialogCloser, IDisposable
    {
        /// <summary>
        /// Callbacks into the hosting application. The handler is null when the dialog is opened
        /// through ShowWindow, and that path skips the restart prompt.
        /// </summary>
        public interface IWindowHandler
        {
            void LaunchPreferencesWindowInFirstActiveWindow(PreferencesToolbarArea.TabItem tabToSelect);

            void RestartApp();
        }

        internal Button OkButton { get { return mOkButton; } }
        internal Panel ActiveView { get { return mActiveView; } }
        internal PreferencesToolbarArea ToolbarArea { get { return mPreferencesToolbarArea; } }

        /// <summary>
        /// Opens the dialog modally over parent and disposes it once ShowDialog completes. Because
        /// this is an async void method with no task for callers to observe, every exception is
        /// caught here and passed to ExceptionsHandler.
        /// </summary>
        internal static async void ShowAsync(
            IPlasticWebRestApi restApi,
            PlasticFlavor plasticFlavor,
            PreferencesToolbarArea.TabItem tabToSelect,
            Window parent,
            IWindowHandler windowHandler,
            Preferences.IssueTrackers.IssueTrackersView.IIssueTrackerExtensionListener
                issueTrackerExtensionListener = null
            )
        {
            try
            {
                using (var window = new PreferencesWindow(
                restApi, plasticFlavor, tabToSelect, windowHandler,
                issueTrackerExtensionListener))
                {
                    await window.ShowDialog(parent);
                }
            }
            catch (Exception e)
            {
                ExceptionsHandler.HandleException(e);
            }
        }

        /// <summary>
        /// Opens the dialog non-modally on the Diff and Merge tab, with no window handler and no
        /// issue tracker listener.
        /// </summary>
        internal static void ShowWindow(
           IPlasticWebRestApi restApi,
           PlasticFlavor plasticFlavor
           )
        {
            new PreferencesWindow(
               restApi, plasticFlavor,
               PreferencesToolbarArea.TabItem.DiffAndMerge, null, null).Show();
        }

        /// <summary>
        /// InitializeWindow must run first, because it creates mPreferencesViews, which the sidebar
        /// already fills while BuildComponents constructs it.
        /// </summary>
        private PreferencesWindow(IPlasticWebRestApi restApi,
           PlasticFlavor plasticFlavor,
           PreferencesToolbarArea.TabItem tabToSelect,
           IWindowHandler windowHandler,
           Preferences.IssueTrackers.IssueTrackersView.IIssueTrackerExtensionListener
               issueTrackerExtensionListener)
        {
            mWindowHandler = windowHandler;

            InitializeWindow();
            BuildComponents(
                restApi,
                plasticFlavor,
                tabToSelect,
                issueTrackerExtensionListener);
        }

        /// <summary>
        /// Registers a view whose settings OK will save. The user profile view is kept apart and
        /// not listed, since it is saved through SaveProfile. The Comments and Other Options views
        /// are also remembered for validation and the language check. Every other view must
        /// implement IPreferencesView or the cast throws, and a view already listed is not added
        /// twice.
        /// </summary>
        internal void AddPreferencesToSave(Panel view)
        {
            if (view is Preferences.UserProfile.UserProfileOptionsView)
            {
                mUserProfileView = (Preferences.UserProfile.UserProfileOptionsView)view;
                return;
            }

            if (view is Preferences.Comments.CommentsOptionsView)
                mCommentsOptionsView = (Preferences.Comments.CommentsOptionsView)view;

            if (view is OtherOptionsView)
                mOtherOptionsView = (OtherOptionsView)view;

            IPreferencesView preferencesView = (IPreferencesView)view;

            if (mPreferencesViews.Contains(preferencesView))
                return;

            mPreferencesViews.Add(preferencesView);
        }

        /// <summary>
        /// Replaces the content area with the given view. mContentsPanel must exist before the
        /// sidebar is built, because the initial selection calls this method during construction.
        /// </summary>
        internal void SetActiveView(Panel view)
        {
            mContentsPanel.Children.Clear();
            mContentsPanel.Children.Add(view);

            mActiveView = view;

            // Moves focus to the auto-text box when the comments view is in custom mode.
            if (view is Preferences.Comments.CommentsOptionsView &&
                ((Preferences.Comments.CommentsOptionsView)view).AutoTextModeIsCustomMode())
                ((Preferences.Comments.CommentsOptionsView)view).SetFocusAutoTextTextBox();
        }

        /// <summary>
        /// Detaches the handlers through the same catcher that attached them, then disposes the
        /// sidebar's views.
        /// </summary>
        void IDisposable.Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(mOkButton, OkButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mCancelButton, CancelButton_Click);

            mPreferencesToolbarArea.Dispose();
        }
        void IPlasticDialogCloser.CloseDialog()
        {
            this.Close();
        }

        /// <summary>
        /// Comments validation runs first, and a failure keeps the window open with nothing saved.
        /// </summary>
        void OkButton_Click(object sender, EventArgs e)
        {
            if (mCommentsOptionsView != null &&
                !mCommentsOptionsView.ValidateFields())
                return;

            bool saved = true;
            // The &= operator evaluates every save even after one fails. For example, with three
            // views where the second returns false, the third still saves, saved ends false, and
            // the window stays open.
            foreach (IPreferencesView preferencesView in mPreferencesViews)
                saved &= preferencesView.SavePreferences();

            if (!saved)
                return;

            // If the profile tab was never visited, the window closes here. Otherwise it stays
            // open and is passed to SaveProfile, which runs only if ValidateFields succeeds.
            if (mUserProfileView == null)
            {
                Close();
            }
            else
            {
                if (mUserProfileView.ValidateFields())
                    mUserProfileView.SaveProfile(this);
            }

            // The ShowWindow path has no handler, so the restart prompt is skipped.
            if (mWindowHandler == null)
            {
                return;
            }

            if (mOtherOptionsView != null && mOtherOptionsView.IsLanguageChanged)
            {
                bool restart = GuiMessage.ShowQuestion(
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.QuestionRestartCaption),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.LanguageChanged),
                    PlasticLocalization.GetString(
                        PlasticLocalization.Name.RestartNow));

                if (restart)
                {
                    mOtherOptionsView = null;
                    mWindowHandler.RestartApp();
                }
            }
        }

        void CancelButton_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Sets a fixed 800 by 560 size with no resizing and no padding, and creates the list that
        /// AddPreferencesToSave fills.
        /// </summary>
        void InitializeWindow()
        {
            Height = HEIGHT;
            Width = WIDTH;
            SizeToContent = SizeToContent.Manual;
            CanResize = false;
            Padding = new Avalonia.Thickness(0);
            mPreferencesViews = new List<IPreferencesView>();
        }

        void BuildComponents(
            IPlasticWebRestApi restApi,
            PlasticFlavor plasticFlavor,
            PreferencesToolbarArea.TabItem tabToSelect,
            Preferences.IssueTrackers.IssueTrackersView.IIssueTrackerExtensionListener
                issueTrackerExtensionListener)
        {
            mContentsPanel = new Avalonia.Controls.Panel
            {
                Margin = new Avalonia.Thickness(20),
            };

            DockPanel contents_panel = new DockPanel();

            mOkButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.MsgBoxOk));
            // IsDefault lets Enter trigger OK, and IsCancel lets Escape trigger Cancel.
            mOkButton.IsDefault = true;
            mEventExceptionsCatcher.SetClickEvent(
                mOkButton, OkButton_Click);

            mCancelButton = ControlBuilder.Buttons.CreateButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.MsgBoxCancel));
            mCancelButton.IsCancel = true;
            mEventExceptionsCatcher.SetClickEvent(
            mCancelButton, CancelButton_Click);

            mOkButton.MinWidth = mCancelButton.MinWidth = 100;

            var buttons_panel = EntriesPacker.CreateRightAlignedButtonsPanel();
            buttons_panel.Margin = ControlBuilder.Margin.DialogButtonsMargin;

            AddButtonsToPanel(buttons_panel, mOkButton, mCancelButton);

            // Built after mContentsPanel exists, because this constructor already selects the
            // first tab and calls SetActiveView.
            mPreferencesToolbarArea = new PreferencesToolbarArea(
                restApi, this, plasticFlavor, tabToSelect, issueTrackerExtensionListener);

            Panel line_panel = ControlBuilder.Separators.CreateHorizontalSeparator();
            Panel separator = ControlBuilder.Separators.CreateVerticalSeparator();

            // Places the horizontal line, the sidebar with its vertical separator, the content
            // area and the buttons panel into the dock panel.
            contents_panel.AddChildren(new[]
            {
                line_panel,
            },
            new[]
            {
                mPreferencesToolbarArea,
                separator,
            },
            mContentsPanel,
            null,
            new[]
            {
                buttons_panel
            });

            Content = contents_panel;
        }

        Avalonia.Controls.Panel mContentsPanel;
        PreferencesToolbarArea mPreferencesToolbarArea;
        Button mOkButton;
        Button mCancelButton;

        Panel mActiveView;
        Preferences.Comments.CommentsOptionsView mCommentsOptionsView;
        Preferences.UserProfile.UserProfileOptionsView mUserProfileView;
        OtherOptionsView mOtherOptionsView;
        List<IPreferencesView> mPreferencesViews;

        readonly EventExceptionsCatcher mEventExceptionsCatcher =
            new EventExceptionsCatcher();
        readonly IWindowHandler mWindowHandler;

        /// <summary>
        /// The fixed dialog size, in Avalonia's device-independent units.
        /// </summary>
        const int HEIGHT = 560;
        const int WIDTH = 800;
    }
}
