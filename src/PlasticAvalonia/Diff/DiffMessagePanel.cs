/*
 * Shows a single text message centred in the diff area, optionally with a small close button in
 * the top-right corner. The close button is created only when a diff viewer container is supplied,
 * and clicking it asks that container to hide the diff viewer. Callers set the text through
 * ShowMessage and must call Dispose to unhook the click handler registered at build time.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Layout;

using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using PlasticGui;
using static PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.DiffPanel;

namespace PlasticAvalonia.Diff
{
    public class DiffMessagePanel : DockPanel
    {
        /// <summary>
        /// The container is optional; passing null builds the panel without a close button, and
        /// CloseButton then stays null.
        /// </summary>
        internal DiffMessagePanel(
            IDiffViewerContainer diffViewerContainer = null)
        {
            mDiffViewerContainer = diffViewerContainer;
            BuildComponents(diffViewerContainer != null);
        }

        internal TextBlock MessageTextField
        {
            get { return mMessageTextBlock; }
        }

        internal Button CloseButton
        {
            get { return mCloseButton; }
        }

        /// <summary>
        /// Only removes the click handler added in BuildComponents; when no close button was built
        /// there is nothing to unhook.
        /// </summary>
        internal void Dispose()
        {
            if (mCloseButton != null)
                mEventExceptionsCatcher.UnsetClickEvent(
                    mCloseButton, CloseButton_Click);
        }

        /// <summary>
        /// A null message is ignored, so the text from the previous call stays on screen; an empty
        /// string does clear it.
        /// </summary>
        internal void ShowMessage(string message)
        {
            if (message == null)
                return;

            mMessageTextBlock.Text = message;
        }

        void CloseButton_Click(object sender, System.EventArgs args)
        {
            if (mDiffViewerContainer == null)
                return;

            mDiffViewerContainer.SetDiffViewerVisible(false, true);
        }

        void BuildComponents(bool bShowCloseButton)
        {
            mMessageTextBlock = TextBlocks.CreateMultilineTextBlock(
                string.Empty);
            mMessageTextBlock.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.Normal);
            mMessageTextBlock.HorizontalAlignment = HorizontalAlignment.Center;
            mMessageTextBlock.VerticalAlignment = VerticalAlignment.Center;

            // Both children share the grid's single cell, so the button overlays the centred text
            // at the top-right instead of taking its own space.
            Grid content = new Grid();
            content.Children.Add(mMessageTextBlock);

            if (bShowCloseButton)
            {
                mCloseButton = Buttons.CreateSmallFlatButton(
                    AppUiFramework.PlasticImages.GetImage(
                        AppUiFramework.PlasticImages.Name.Cancel_16),
                    PlasticLocalization.GetString(PlasticLocalization.Name.Close));

                mCloseButton.HorizontalAlignment = HorizontalAlignment.Right;
                mCloseButton.VerticalAlignment = VerticalAlignment.Top;
                mCloseButton.Margin = AppUiFramework.ControlBuilder.Margin.DefaultTopRight;

                this.mEventExceptionsCatcher.SetClickEvent(
                    mCloseButton, CloseButton_Click);

                content.Children.Add(mCloseButton);
            }

            this.Children.Add(content);
        }

        TextBlock mMessageTextBlock;
        Button mCloseButton;

        readonly EventExceptionsCatcher mEventExceptionsCatcher
            = new EventExceptionsCatcher();

        readonly IDiffViewerContainer mDiffViewerContainer;
    }
}
