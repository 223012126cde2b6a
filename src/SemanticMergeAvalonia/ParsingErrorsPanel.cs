/*
 * Shows a fixed-height warning bar with a link that opens the parse-errors dialog for the current
 * error container. Building the bar also opens that dialog right away, with the close button
 * labelled as a warning. Later openings come from the link. UpdateErrors swaps in a new container
 * and hides the bar when the count is zero. Dispose unhooks the link handler.
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using Codice.Client.Common.Threading;
using Codice.CM.SemanticMerge;
using Codice.CM.SemanticMerge.Gui;
using AppUiFramework;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

namespace SemanticMergeAvalonia
{
    internal class ParsingErrorsPanel : DockPanel
    {
        internal Button ShowParsingErrorsButton { get { return mShowParsingErrorsButton; } }

        internal ParsingErrorsPanel(
            ITextToolLauncher textToolLauncher,
            ErrorsType errorsType,
            ParsingErrorsContainer errors,
            Window window)
        {
            mTextToolLauncher = textToolLauncher;
            mErrorsType = errorsType;
            mErrors = errors;
            mParent = window;

            BuildComponents(out mShowParsingErrorsButton);
            // Opens the dialog as soon as the bar exists, with warnUser true. The call is not
            // awaited, so the constructor returns while the dialog is still open.
            ShowParsingErrorsDialog(true);
        }

        /// <summary>
        /// The new container is the one used by the next dialog opening. The bar stays visible
        /// while the total item count is non-zero.
        /// </summary>
        internal void UpdateErrors(ParsingErrorsContainer errors)
        {
            mErrors = errors;
            IsVisible = errors.GetTotalItems() != 0;
        }

        internal void Dispose()
        {
            mEventExceptionsCatcher.UnsetClickEvent(
                mShowParsingErrorsButton,
                ShowParsingErrorsButton_Click);
        }

        private void ShowParsingErrorsButton_Click(
            object sender,
            EventArgs e)
        {
            ShowParsingErrorsDialog(false);
        }

        /// <summary>
        /// Exceptions from an async void method cannot reach any caller, so they are caught and
        /// handled here. The dialog itself returns at once if the parent window is null or hidden.
        /// </summary>
        private async void ShowParsingErrorsDialog(bool warnUser)
        {
            try
            {
                await ParsingErrorsFoundDialog.ShowParsingErrors(
                    mErrors,
                    mErrorsType,
                    warnUser,
                    mTextToolLauncher,
                    mParent);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        private void BuildComponents(out Button showParsingErrorsButton)
        {
            Avalonia.Controls.Image messagePanelWarnIcon =
                ControlBuilder.Images.CreateImage(PlasticImages.GetImage(PlasticImages.Name.Warn16));
            messagePanelWarnIcon.VerticalAlignment = VerticalAlignment.Center;
            messagePanelWarnIcon.Margin = new Avalonia.Thickness(MARGIN);

            TextBlock messagePanelText = ControlBuilder.TextBlocks.CreateTextBlock();
            messagePanelText.Text = SemanticLocalization.GetString(
                SemanticLocalization.Name.ParsingErrorsBar);
            messagePanelText.Margin = new Avalonia.Thickness(0, MARGIN, 0, MARGIN);
            messagePanelText.VerticalAlignment = VerticalAlignment.Center;

            showParsingErrorsButton = ControlBuilder.Buttons.CreateLinkLabel(
                SemanticLocalization.GetString(SemanticLocalization.Name.ShowErrorsButton));
            showParsingErrorsButton.Margin = new Avalonia.Thickness(0, 5, 10, 5);

            mEventExceptionsCatcher.SetClickEvent(showParsingErrorsButton, ShowParsingErrorsButton_Click);

            // The icon docks first and the link docks at the far edge, leaving the message text to
            // fill the middle.
            this.AddChildren(
                null, messagePanelWarnIcon,
                messagePanelText, showParsingErrorsButton,
                null, DockPanelChildrenOrder.LastToFirst);

            Background = ThemeBrushes.GetBrush(ThemeBrushes.Name.ToolBarBackground);
            Height = MESSAGE_PANEL_HEIGHT;
            IsVisible = true;
        }

        const double MARGIN = 7;
        const double MESSAGE_PANEL_HEIGHT = 29;

        ParsingErrorsContainer mErrors;

        readonly Button mShowParsingErrorsButton;
        readonly ITextToolLauncher mTextToolLauncher;
        readonly ErrorsType mErrorsType;
        readonly Window mParent;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();
    }
}
