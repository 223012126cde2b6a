/*
 * Runs a two-step on-premises sign-in panel. The first step asks for a server address, with HTTPS,
 * optional proxy and network scan options. The second step asks for credentials, asks for a fixed
 * user name only, or hands off to browser-based auth providers, depending on the working mode the
 * server reports. All controls are built once in the constructor, and each step only changes which
 * ones are visible. The server text box and mSeidWorkingMode are the state every step reads.
 * Connect asks the server for its working mode through a thread waiter, whose callback calls
 * SwitchToSignInToServerWithWorkingMode; with a proxy, a request through that proxy is tested
 * first. Outcomes leave through INotify, and Dispose unhooks the handlers registered through the
 * exceptions catcher.
 */
using System;
using System.Collections.Generic;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.Common;
using Codice.Client.Common.Authentication;
using Codice.Client.Common.Threading;
using Codice.Client.Common.WebApi;
using Codice.CM.Common;
using PlasticAvalonia.Ui;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Home;
using PlasticGui.Configuration;
using PlasticGui.Configuration.TeamEdition;

namespace PlasticAvalonia.Home.Repositories.Accounts.CreateAccount
{
    /// <summary>
    /// Implements the two notify interfaces so that background configuration loading and auth
    /// provider lookup can report back into this view's controls and fields.
    /// </summary>
    internal class SignInOnPremisesView : StackPanel, RunGetAuthProviders.INotify,
        LoadConfiguration.INotify
    {
        /// <summary>
        /// Accessors hand out the same control instances created in BuildComponents, so other code
        /// in the assembly sees live state.
        /// </summary>
        internal Button ConnectButton { get { return mConnectButton; } }
        internal Button SignInButton { get { return mSignInButton; } }

        internal TextBox ServerEntry { get { return mServerEntry; } }
        internal TextBox ProxyEntry { get { return mProxyTextBox; } }
        internal CheckBox ProxyCheckBox { get { return mProxyCheckBox; } }
        internal TextBox UserNameEntry { get { return mUserNameEntry; } }
        internal TextBox PasswordEntry { get { return mPasswordEntry; } }
        internal ValidationArea ValidationArea { get { return mValidationArea; } }

        /// <summary>
        /// BuildComponents must run before ShowServerView, which sets visibility on the fields it
        /// creates. Configuration loading starts last because its callbacks write into those
        /// controls.
        /// </summary>
        internal SignInOnPremisesView(
            IPlasticWebRestApi restApi,
            IGetOnPremSignInInfo getOnPremSignInInfo,
            INotify notify,
            Window window)
        {
            mRestApi = restApi;
            mGetOnPremSignInInfo = getOnPremSignInInfo;

            mNotify = notify;
            mWindow = window;

            BuildComponents();
            ShowServerView();

            // Loading runs through a thread waiter and reports through the
            // LoadConfiguration.INotify members below, which may replace the server text, working
            // mode and proxy settings after the view is shown.
            LoadConfiguration.LoadInThreadWaiter(this, mUserAssistant);
        }

        /// <summary>
        /// In the server step the server box gets focus. In the credentials step the user box gets
        /// focus. In name mode the user box is disabled, so nothing is focused.
        /// </summary>
        internal void FocusFirstControl()
        {
            if (mServerEntry.IsVisible)
                mServerEntry.FocusAsync();
            else if (mUserNameEntry.IsEnabled)
                mUserNameEntry.FocusAsync();
        }

        /// <summary>
        /// Skips the server step for a server already known: it hides every server-step control and
        /// then connects with isRequestingCredentials true. That later hides the wrong-server label
        /// and the go-back link, so the user cannot return to a server step that has no visible
        /// controls.
        /// </summary>
        internal void ConnectToServer(string server)
        {
            mTitle.IsVisible = false;
            mServerEntry.IsVisible = false;
            mScanNetworkButton.IsVisible = false;
            mSslCheckBox.IsVisible = false;
            mProxyCheckBox.IsVisible = false;
            mProxyTextBox.IsVisible = false;
            mConnectButton.IsVisible = false;

            mValidationArea.HorizontalAlignment = HorizontalAlignment.Center;

            // Setting the text raises ServerEntry_Changed, which passes the value to the user
            // assistant; Connect reads the server from the assistant's proposal, so this
            // assignment has to come first.
            mServerEntry.Text = server;

            Connect(true);
        }

        /// <summary>
        /// Chooses the second step from the server's working mode: browser-based modes start a
        /// provider lookup, password modes show user and password boxes, and other modes show only
        /// the fixed operating-system user name.
        /// </summary>
        internal void SwitchToSignInToServerWithWorkingMode(
            string server, SEIDWorkingMode workingMode,
            bool isRequestingCredentials)
        {
            mServerEntry.Text = server;
            mSeidWorkingMode = workingMode;

            if (ValidateServerAndCreds.IsBrowserBased(workingMode))
            {
                // One new GUID is given to both the credential-state reader and the provider
                // lookup, so both refer to the same sign-in attempt.
                Guid signInAttemptGuid = Guid.NewGuid();

                mGetCredentialsFromState = GetCredentialsFromState.Build(
                    server, signInAttemptGuid, mSeidWorkingMode, mRestApi);

                // The lookup runs in a thread waiter with the authentication progress controls,
                // and its result comes back through the RunGetAuthProviders.INotify members;
                // nothing else happens here, hence the early return.
                RunGetAuthProviders.RunInThreadWaiter(
                    server,
                    GetAuthProviders.Build(
                        server,
                        signInAttemptGuid,
                        mSeidWorkingMode,
                        mRestApi,
                        mGetOnPremSignInInfo),
                    mAuthenticationProgressControls,
                    this);
                return;
            }

            if (ValidateServerAndCreds.IsPasswordRequired(workingMode))
            {
                SwitchToCredentialsMode(isRequestingCredentials);
            }
            else
            {
                // Environment.UserName is the account name of the current operating-system user,
                // shown read-only by SwitchToNameMode.
                SwitchToNameMode(Environment.UserName, isRequestingCredentials);
            }
        }

        /// <summary>
        /// When an account is set, a successful sign-in edits it instead of saving a new one; null
        /// keeps the save-new path.
        /// </summary>
        internal void SetAccountToEdit(UserAccount accountToEdit)
        {
            mAccountToEdit = accountToEdit;
        }

        /// <summary>
        /// Each Unset call mirrors a Set call made in CreateServerArea, CreateSignInArea or
        /// CreateGoBackArea, with the same control and handler; a handler added there needs a
        /// matching line here.
        /// </summary>
        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetObservableTextProperty(
                mServerEntry, ServerEntry_Changed);


            mEventExceptionsCatcher.UnsetClickEvent(
                    mSslCheckBox, SslButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                    mScanNetworkButton, ScanNetworkButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                    mConnectButton, ConnectButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                    mSignInButton, SignInButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                    mGoBackLink, GoBack_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                    mProxyCheckBox, ProxyCheckBox_Click);
        }

        /// <summary>
        /// A single provider is used directly; any other count, zero included, goes to the
        /// providers view with the whole list. The proxy text is passed only while the proxy box is
        /// checked, otherwise an empty string.
        /// </summary>
        void RunGetAuthProviders.INotify.Success(
            string server, List<AuthProvider> authProviders)
        {
            if (authProviders.Count == 1)
            {
                mNotify.SignInWithProvider(
                    authProviders[0],
                    mProxyCheckBox.IsChecked.Value ? mProxyTextBox.Text : string.Empty,
                    mGetCredentialsFromState);
                return;
            }

            mNotify.ShowProvidersView(
                server,
                authProviders,
                mProxyCheckBox.IsChecked.Value ? mProxyTextBox.Text : string.Empty,
                mGetCredentialsFromState);
        }

        /// <summary>
        /// Lookup failures appear as a notification in the validation area, and the view stays on
        /// its current step.
        /// </summary>
        void RunGetAuthProviders.INotify.Error(string message)
        {
            mProgressControls.ShowNotification(message);
        }

        /// <summary>
        /// Lets configuration loading read whatever server the user has typed so far.
        /// </summary>
        string LoadConfiguration.INotify.GetServer()
        {
            return mServerEntry.Text;
        }

        /// <summary>
        /// Applies loaded settings. An empty or null cache server clears the proxy box and hides
        /// the proxy field, and a non-empty one, such as "proxy:8085", checks the box and shows it
        /// filled in.
        /// </summary>
        void LoadConfiguration.INotify.SetServer(
            string server,
            SEIDWorkingMode workingMode,
            string cacheServer)
        {
            mSslCheckBox.IsChecked = mUserAssistant.IsSslServer(mServerEntry.Text);
            mServerEntry.Text = server;
            mSeidWorkingMode = workingMode;
            bool hasProxy = !string.IsNullOrEmpty(cacheServer);

            mProxyCheckBox.IsChecked = hasProxy;
            mProxyTextBox.IsVisible = hasProxy;
            mProxyTextBox.Text = cacheServer;
        }

        void LoadConfiguration.INotify.SetServerNotificationMessage(string message)
        {
            mProgressControls.ShowNotification(message);
        }

        /// <summary>
        /// Clears old messages, checks the input locally, then verifies the credentials against the
        /// server in a thread waiter. The callbacks show progress and errors, disable the go-back
        /// link while the check runs, take any working mode the check reports, and on success store
        /// the account and report the credentials.
        /// </summary>
        void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            mProgressControls.HideProgress();

            if (!ValidateServerAndCreds.IsValidInput(
                    mUserAssistant.GetProposedServer(),
                    mUserNameEntry.Text,
                    mSeidWorkingMode,
                    mPasswordEntry.Text,
                    mProgressControls.ShowError))
                return;

            ConfigurationCheckCredentialsButtonClickEvent.ClickInThreadWaiter(
                mSeidWorkingMode,
                mUserNameEntry.Text,
                mPasswordEntry.Text,
                Edition.TeamAdvanced,
                mUserAssistant,
                mProgressControls.HideProgress,
                mProgressControls.ShowError,
                mProgressControls.ShowProgress,
                mProgressControls.HideProgress,
                mProgressControls.ShowNotification,
                () => { mGoBackLink.IsEnabled = false; },
                () => { mGoBackLink.IsEnabled = true; },
                (SEIDWorkingMode mode) => { mSeidWorkingMode = mode; },
                (bool b) =>
                    {
                        // mAccountToEdit decides between adding a new account and updating the one
                        // passed to SetAccountToEdit; both get the same server, user, password,
                        // mode and proxy values.
                        if (mAccountToEdit == null)
                        {
                            UserAccounts.SaveAccount(
                                mServerEntry.Text, mUserNameEntry.Text,
                                mPasswordEntry.Text, mSeidWorkingMode,
                                null, mProgressControls.ShowError,
                                mProxyCheckBox.IsChecked.Value ? mProxyTextBox.Text : string.Empty);
                        }
                        else
                        {
                            UserAccounts.EditAccount(mAccountToEdit,
                                mServerEntry.Text, mUserNameEntry.Text,
                                mPasswordEntry.Text, mSeidWorkingMode,
                                mProgressControls.ShowError,
                                mProxyCheckBox.IsChecked.Value ? mProxyTextBox.Text : string.Empty);
                        }

                        // The credentials are built after the store call so that they use
                        // mSeidWorkingMode as the check left it.
                        Credentials credentials = new Credentials(
                            new SEID(mUserNameEntry.Text, false, mPasswordEntry.Text),
                            mSeidWorkingMode);

                        mNotify.SignedIn(credentials);
                    },
                mRestApi);
        }

        /// <summary>
        /// The assistant tracks each typed value, and the HTTPS box follows whether the assistant
        /// treats that value as an SSL server.
        /// </summary>
        void ServerEntry_Changed(string value)
        {
            mUserAssistant.OnServerChanged(value);

            mSslCheckBox.IsChecked = mUserAssistant.IsSslServer(value);
        }

        /// <summary>
        /// The assistant rewrites the proposed server for the toggled HTTPS choice. Writing it back
        /// raises ServerEntry_Changed again, which resets the box from the new text.
        /// </summary>
        void SslButton_Click(object sender, RoutedEventArgs e)
        {
            mUserAssistant.OnSslChanged(mServerEntry.Text, mSslCheckBox.IsChecked.Value);
            mServerEntry.Text = mUserAssistant.GetProposedServer();
        }

        /// <summary>
        /// Being async void, this handler would let exceptions escape to the UI dispatcher, so each
        /// failure is caught and passed to ExceptionsHandler here.
        /// </summary>
        async void ScanNetworkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DiscoveredServer server = await DiscoverServersDialog.DiscoverServersAsync(mWindow);
                // A null result leaves the server box and HTTPS box as they were.
                if (server == null)
                    return;

                mServerEntry.Text = $"{server.Address}:{server.Port}";
                mSslCheckBox.IsChecked = false;
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        /// <summary>
        /// Without a proxy the server is contacted directly. With one, ConnectWithProxy first tests
        /// the route and calls Connect only if that test passes.
        /// </summary>
        void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            if (!mProxyCheckBox.IsChecked.Value)
            {
                Connect();
                return;
            }

            ConnectWithProxy();
        }

        void GoBack_Click(object sender, RoutedEventArgs e)
        {
            ShowServerView();
        }

        /// <summary>
        /// The proxy field is shown only while its box is checked; its text is kept when hidden.
        /// </summary>
        void ProxyCheckBox_Click(object sender, EventArgs e)
        {
            mProxyTextBox.IsVisible = mProxyCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Validates the proxy text, then sends one request to the server through the proxy on a
        /// worker. Server and proxy are copied into locals on the UI thread, so the worker does not
        /// read the text boxes.
        /// </summary>
        void ConnectWithProxy()
        {
            if (!ValidateServerAndCreds.ValidateProxy(
                    mProxyTextBox.Text, mProgressControls.ShowError))
                return;

            mProgressControls.ShowProgress(PlasticLocalization.GetString(
                PlasticLocalization.Name.TestingConnectionProgressMessage));

            string server = mServerEntry.Text;
            string proxy = mProxyTextBox.Text;

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                /*threadOperationDelegate*/ delegate
                {
                    // The request lists no objects, no types and no ids and names no repository;
                    // its only use here is whether the call through the proxy throws.
                    RepositoryInfo repInfo = new RepositoryInfo(
                        new RepId(), "", server, Guid.Empty, RepositoryType.None);

                    EnumDataType[] enumDataTypes = { };
                    PlasticGui.Plastic.API.GetObjectsData(
                        proxy, server, repInfo, new long[] { }, enumDataTypes, new ulong[] { });
                },
                /*afterOperationDelegate*/ delegate
                {
                    mProgressControls.HideProgress();

                    if (waiter.Exception != null)
                    {
                        // A not-supported-method error gets a message naming the proxy, which the
                        // localized text presents as a proxy and server problem. Any other
                        // exception shows its localized message. Both kinds are logged, and the
                        // view stays on the server step.
                        if (NotSupportedMethod.IsNotSupportedMethodError(waiter.Exception))
                        {
                            mProgressControls.ShowError(string.Format(
                                PlasticLocalization.GetString(
                                    PlasticLocalization.Name.ProxyAndServerError), proxy));
                            ExceptionsHandler.LogException(waiter.Exception);
                            return;
                        }

                        mProgressControls.ShowError(
                            Localization.GetCorrectExceptionMessage(
                                waiter.Exception.Message));
                        ExceptionsHandler.LogException(waiter.Exception);
                        return;
                    }

                    mProgressControls.ShowSuccess(
                        PlasticLocalization.GetString(
                            PlasticLocalization.Name.TestConnectionSuccessful));

                    // Only after a successful proxy test does the regular connect run, with
                    // isRequestingCredentials left false.
                    Connect();
                });
        }
        /// <summary>
        /// Asks the proposed server for its working mode in a thread waiter, with the connect
        /// button disabled while it runs. On success the reported mode picks the next step.
        /// isRequestingCredentials is false from the button and true from ConnectToServer.
        /// </summary>
        void Connect(bool isRequestingCredentials = false)
        {
            ConfigurationConnectServerButtonClickEvent.ClickInThreadWaiter(
                mUserAssistant.GetProposedServer(),
                mProgressControls.HideProgress,
                mProgressControls.ShowError,
                mProgressControls.ShowProgress,
                mProgressControls.HideProgress,
                mProgressControls.ShowNotification,
                () => { mConnectButton.IsEnabled = false; },
                () => { mConnectButton.IsEnabled = true; },
                (SEIDWorkingMode seidWorkingMode) =>
                {
                    // The server text, not the assistant's proposal, is passed on; it becomes the
                    // step title and the server for provider lookup.
                    SwitchToSignInToServerWithWorkingMode(
                        mServerEntry.Text, seidWorkingMode, isRequestingCredentials);
                },
                (SEIDWorkingMode mode) => { mSeidWorkingMode = mode; },
                (bool b) => { });
        }

        /// <summary>
        /// Returns to the first step: server controls are shown and sign-in controls are hidden.
        /// The proxy field follows its box, and the user name is cleared so a later name or
        /// credential step starts empty.
        /// </summary>
        void ShowServerView()
        {
            mTitle.Text = PlasticLocalization.GetString(PlasticLocalization.Name.SignInServersWindowTitle);
            mServerEntry.IsVisible = true;
            mScanNetworkButton.IsVisible = true;
            mSslCheckBox.IsVisible = true;
            mProxyCheckBox.IsVisible = true;
            mProxyTextBox.IsVisible = mProxyCheckBox.IsChecked.Value;
            mConnectButton.IsVisible = true;
            mWrongServerLabel.IsVisible = false;
            mGoBackLink.IsVisible = false;
            mUserNameEntry.IsVisible = false;
            mPasswordEntry.IsVisible = false;
            mSignInButton.IsVisible = false;

            mUserNameEntry.Text = string.Empty;

            mProgressControls.HideProgress();
            FocusFirstControl();
        }

        /// <summary>
        /// The wrong-server label and the go-back link appear only when the step was reached from
        /// the server step, that is, when isRequestingCredentials is false.
        /// </summary>
        void SwitchToCredentialsMode(bool isRequestingCredentials)
        {
            mTitle.IsVisible = true;
            mTitle.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.SignInToServerWindowTitle, mServerEntry.Text);
            mServerEntry.IsVisible = false;
            mScanNetworkButton.IsVisible = false;
            mSslCheckBox.IsVisible = false;
            mProxyCheckBox.IsVisible = false;
            mProxyTextBox.IsVisible = false;
            mConnectButton.IsVisible = false;
            mUserNameEntry.IsVisible = true;
            mUserNameEntry.IsEnabled = true;
            mPasswordEntry.IsVisible = true;
            mWrongServerLabel.IsVisible = !isRequestingCredentials;
            mGoBackLink.IsVisible = !isRequestingCredentials;
            mSignInButton.IsVisible = true;

            mProgressControls.HideProgress();

            FocusFirstControl();
        }

        /// <summary>
        /// Same layout as the credentials step, but the user box holds the given name and is
        /// disabled, and the password box is hidden.
        /// </summary>
        void SwitchToNameMode(string user, bool isRequestingCredentials)
        {
            mTitle.IsVisible = true;
            mTitle.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.SignInToServerWindowTitle, mServerEntry.Text);
            mServerEntry.IsVisible = false;
            mScanNetworkButton.IsVisible = false;
            mSslCheckBox.IsVisible = false;
            mProxyCheckBox.IsVisible = false;
            mProxyTextBox.IsVisible = false;
            mConnectButton.IsVisible = false;
            mUserNameEntry.Text = user;
            mUserNameEntry.IsVisible = true;
            mUserNameEntry.IsEnabled = false;
            mPasswordEntry.IsVisible = false;
            mWrongServerLabel.IsVisible = !isRequestingCredentials;
            mGoBackLink.IsVisible = !isRequestingCredentials;
            mSignInButton.IsVisible = true;
        }

        /// <summary>
        /// Children are added in order: title, server area, sign-in area (go-back row, user,
        /// password, sign-in button), then the validation area. The steps only toggle visibility,
        /// so this order is the on-screen order.
        /// </summary>
        void BuildComponents()
        {
            VerticalAlignment = VerticalAlignment.Center;

            Margin = new Avalonia.Thickness(0, 38, 0, 0);

            mTitle = ControlBuilder.TextBlocks.CreateMultilineTextBlock(string.Empty);
            mTitle.HorizontalAlignment = HorizontalAlignment.Center;
            mTitle.Margin = CreateAccountPanel.DefaultTitleMargin;
            mTitle.FontSize = 22;
            mTitle.TextAlignment = TextAlignment.Center;

            mValidationArea = new ValidationArea();

            Children.Add(mTitle);
            CreateServerArea();
            CreateSignInArea();
            Children.Add(mValidationArea);

            // Controls disabled while any progress helper is running; both helpers below get the
            // same array.
            Control[] controlsToDisable =
            {
                mServerEntry, mSslCheckBox, mProxyCheckBox, mProxyTextBox,
                mUserNameEntry, mPasswordEntry,
                mSignInButton, mConnectButton, mGoBackLink, mSignInButton
            };

            // Two helpers share one progress bar and one label. One serves connect, proxy test and
            // credential check, and the other serves the auth provider lookup.
            mProgressControls = new ProgressControlsForDialogs(
                mValidationArea.Progress,
                mValidationArea.Label,
                controlsToDisable);

            mAuthenticationProgressControls = new ProgressControlsForAuthentication(
                mValidationArea.Progress,
                mValidationArea.Label,
                controlsToDisable);
        }

        /// <summary>
        /// Builds the server box, the HTTPS and proxy boxes with the scan link in a dock row, the
        /// proxy field, and the connect button, each with its handler registered through the
        /// exceptions catcher.
        /// </summary>
        void CreateServerArea()
        {
            mServerEntry = ControlBuilder.TextBoxes.CreateTextBox();
            mServerEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.Server);
            mEventExceptionsCatcher.SetObservableTextProperty(mServerEntry,
                ServerEntry_Changed);
            mServerEntry.Height = CONTROLS_HEIGHT;
            mServerEntry.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Big);
            mServerEntry.HorizontalAlignment = HorizontalAlignment.Stretch;
            mServerEntry.FocusAsync();

            var dockPanel = new DockPanel();

            mSslCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.UseHttps));
            mEventExceptionsCatcher.SetClickEvent(mSslCheckBox, SslButton_Click);
            mSslCheckBox.Margin = ControlBuilder.Margin.DefaultBottom;

            mProxyCheckBox = ControlBuilder.Checkboxes.CreateCheckBox(
                PlasticLocalization.GetString(PlasticLocalization.Name.UseProxyForServer));
            mEventExceptionsCatcher.SetClickEvent(mProxyCheckBox, ProxyCheckBox_Click);
            mProxyCheckBox.Margin = new Thickness(5, 0, 0, 5);

            mScanNetworkButton = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.ScanNetworkForServers));
            mEventExceptionsCatcher.SetClickEvent(mScanNetworkButton, ScanNetworkButton_Click);
            mSslCheckBox.Margin = ControlBuilder.Margin.DefaultBottom;

            dockPanel.AddChildren(
                null,
                new Control[] { mSslCheckBox, mProxyCheckBox },
                null,
                new Control[] { mScanNetworkButton },
                null,
                default(DockPanelChildrenOrder));

            dockPanel.Margin = ControlBuilder.Margin.DefaultBottom;

            mProxyTextBox = ControlBuilder.TextBoxes.CreateTextBox();
            mProxyTextBox.Margin = new Thickness(0, 0, 0, 5);
            mProxyTextBox.Watermark = "Proxy server";

            mConnectButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.ConnectToServer));
            mConnectButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Normal);
            // Both the connect and sign-in buttons are marked as default; each step method keeps
            // only one of them visible.
            mConnectButton.IsDefault = true;
            mConnectButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            mEventExceptionsCatcher.SetClickEvent(mConnectButton, ConnectButton_Click);
            mConnectButton.Margin = ControlBuilder.Margin.DefaultVertical;
            mConnectButton.Height = CONTROLS_HEIGHT;
            Children.Add(mServerEntry);
            Children.Add(dockPanel);
            Children.Add(mProxyTextBox);
            Children.Add(mConnectButton);
        }

        /// <summary>
        /// The go-back row is added before the user box, so it sits above the credential fields.
        /// </summary>
        void CreateSignInArea()
        {
            Children.Add(CreateGoBackArea());

            mUserNameEntry = ControlBuilder.TextBoxes.CreateTextBox();
            mUserNameEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.User);
            mUserNameEntry.Height = CONTROLS_HEIGHT;
            mUserNameEntry.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Big);

            mPasswordEntry = ControlBuilder.TextBoxes.CreatePasswordTextBox();
            mPasswordEntry.Watermark = PlasticLocalization.GetString(PlasticLocalization.Name.Password);
            mPasswordEntry.Height = CONTROLS_HEIGHT;
            mPasswordEntry.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Big);

            mPasswordEntry.Margin = new Thickness(0, VERTICAL_CONTROL_MARGIN, 0, 0);

            mSignInButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.SignIn));
            mSignInButton.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Normal);
            mSignInButton.IsDefault = true;
            mSignInButton.HorizontalAlignment = HorizontalAlignment.Stretch;
            mEventExceptionsCatcher.SetClickEvent(mSignInButton, SignInButton_Click);
            mSignInButton.Margin = new Thickness(0, VERTICAL_CONTROL_MARGIN, 0, 0);
            mSignInButton.Height = CONTROLS_HEIGHT;

            Children.Add(mUserNameEntry);
            Children.Add(mPasswordEntry);
            Children.Add(mSignInButton);
        }

        /// <summary>
        /// Builds the wrong-server label and its go-back link as one right-aligned row with a
        /// spacing of 5.
        /// </summary>
        Panel CreateGoBackArea()
        {
            mWrongServerLabel = ControlBuilder.TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.WrongServerQuestion));
            mWrongServerLabel.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.Info);

            mGoBackLink = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.WrongServerGoBackLink));
            mEventExceptionsCatcher.SetClickEvent(mGoBackLink, GoBack_Click);

            Panel goBackPanel = EntriesPacker.CreateHPanel(5,
                new Control[] { mWrongServerLabel, mGoBackLink });

            mWrongServerLabel.MinHeight = ThemeMetrics.GetMetric(ThemeMetrics.Name.MinHeightForStandardLabels);
            goBackPanel.Margin = ControlBuilder.Margin.DefaultBottom;
            goBackPanel.HorizontalAlignment = HorizontalAlignment.Right;

            return goBackPanel;
        }

        /// <summary>
        /// Receives the three outcomes of this view: credentials accepted, several auth providers
        /// to choose from, or one provider to use directly.
        /// </summary>
        internal interface INotify
        {
            void SignedIn(Credentials credentials);
            void ShowProvidersView(
                string server,
                List<AuthProvider> providers,
                string proxy,
                IGetCredentialsFromState getCredentialsFromState);
            void SignInWithProvider(
                AuthProvider provider,
                string proxy,
                IGetCredentialsFromState getCredentialsFromState);
        }

        /// <summary>
        /// Starts as the server working mode. Connect, the credentials check and configuration
        /// loading each update it.
        /// </summary>
        SEIDWorkingMode mSeidWorkingMode = SEIDWorkingMode.ServerWorkingMode;
        TextBlock mTitle;
        TextBox mServerEntry;
        Button mScanNetworkButton;
        CheckBox mSslCheckBox;
        CheckBox mProxyCheckBox;
        TextBox mProxyTextBox;
        TextBox mUserNameEntry;
        TextBox mPasswordEntry;
        Button mSignInButton;
        Button mConnectButton;
        TextBlock mWrongServerLabel;
        Button mGoBackLink;
        ValidationArea mValidationArea;
        IProgressControls mProgressControls;
        IAuthenticationProgressControls mAuthenticationProgressControls;
        /// <summary>
        /// Set only on the browser-based path and passed on unchanged to mNotify.
        /// </summary>
        IGetCredentialsFromState mGetCredentialsFromState;

        /// <summary>
        /// Null means a successful sign-in saves a new account.
        /// </summary>
        UserAccount mAccountToEdit;

        /// <summary>
        /// Keeps the proposed server, including its HTTPS form, that Connect and the credentials
        /// check send to the server.
        /// </summary>
        readonly ConfigurationDialogUserAssistant mUserAssistant = new ConfigurationDialogUserAssistant();
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
        readonly IPlasticWebRestApi mRestApi;
        readonly IGetOnPremSignInInfo mGetOnPremSignInInfo;
        readonly INotify mNotify;
        readonly Window mWindow;

        /// <summary>
        /// Height shared by the text boxes and primary buttons, and the top margin used above the
        /// password box and the sign-in button.
        /// </summary>
        const int CONTROLS_HEIGHT = 40;
        const int VERTICAL_CONTROL_MARGIN = 25;
    }
}
