/*
 * Shows an in-window prompt asking whether to enable the switch-and-shelve feature, and reports
 * the answer as a bool. Show builds the dialog, waits on ShowDialog and then disposes it, so the
 * click handlers wired during construction are removed in Dispose. The constructor builds the
 * whole layout through BuildComponents, which assigns the two button fields directly through its
 * out parameters. Each button records a feature-use event against the workspace's repository and
 * then closes with Yes or No. All instances share one static exception catcher for their click
 * handlers.
 */
using System;

using Avalonia.Controls;

using AppUiFramework;
using AppUiFramework.Controls.DialogHostAvalonia;
using AppUiFramework.ControlBuilder;
using AppUiFramework.DataGrid.CellPanels;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;

using Codice.CM.Common;
using Codice.Client.Common.EventTracking;
using PlasticGui;
using Avalonia.Media;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia;
using Avalonia.Input;

namespace PlasticAvalonia.WorkspaceWindow.Views.Update
{
    internal class EnableSwitchAndShelveFeatureDialog : DialogHostContent<DialogResult>, IDisposable
    {
        readonly Button mYesButton;
        readonly Button mNoButton;

        readonly WorkspaceInfo mWkInfo;

        /// <summary>
        /// Returns true only for DialogResult.Yes; No or any other result the host reports gives
        /// false. The using block disposes the dialog once it has closed, which detaches both click
        /// handlers.
        /// </summary>
        internal static bool Show(WorkspaceInfo wkInfo, DialogHost dialogHost)
        {
            using (EnableSwitchAndShelveFeatureDialog dialog =
                new (wkInfo, dialogHost))
            {
                DialogResult result = dialog.ShowDialog(false);

                return result == DialogResult.Yes;
            }
        }

        internal EnableSwitchAndShelveFeatureDialog(
            WorkspaceInfo wkInfo, DialogHost dialogHost) : base(dialogHost)
        {
            mWkInfo = wkInfo;

            BuildComponents(
                out mYesButton,
                out mNoButton);
        }

        void IDisposable.Dispose()
        {
            // Detaches the same handler pairs that BuildComponents registered, so each
            // SetClickEvent there has a matching UnsetClickEvent here.
            mEventExceptionsCatcher.UnsetClickEvent(
                mYesButton, YesButton_Click);

            mEventExceptionsCatcher.UnsetClickEvent(
                mNoButton, NoButton_Click);
        }

        void YesButton_Click(object? sender, RoutedEventArgs e)
        {
            // The tracking event is sent before Close, and the repository spec is resolved from
            // the stored workspace on each click.
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo),
                "enable switch and shelve feature yes");

            Close(DialogResult.Yes);
        }

        void NoButton_Click(object? sender, RoutedEventArgs e)
        {
            TrackFeatureUseEvent.For(
                PlasticGui.Plastic.API.GetRepositorySpec(mWkInfo),
                "enable switch and shelve feature no");

            Close(DialogResult.No);
        }

        void BuildComponents(
            out Button yesButton,
            out Button notButton)
        {
            // Multiplying a uniform thickness of 20 by 2 gives a margin of 40 on every side.
            Margin = new Thickness(20) * 2;
            MaxWidth = 450;

            TextBlock titleText = TextBlocks.CreateTitle(
                PlasticLocalization.GetString(PlasticLocalization.Name.EnableSwitchAndShelveTitle));

            titleText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.EmailIconColor);

            TextBlock descriptionText = TextBlocks.CreateMultilineTextBlock(
                PlasticLocalization.GetString(PlasticLocalization.Name.EnableSwitchAndShelveMessage));

            // Each bullet paragraph starts empty and is filled with inlines: a bullet marker, the
            // bold feature title, a space and the plain explanation. The null-conditional calls
            // add nothing if Inlines is null.
            TextBlock newShelveParagraph = TextBlocks.CreateMultilineTextBlock(string.Empty);
            newShelveParagraph.Inlines?.Add("• ");
            newShelveParagraph.Inlines?.Add(new Avalonia.Controls.Documents.Run(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnableSwitchAndShelveNewShelveTitle))
                    {
                        FontWeight = FontWeight.DemiBold
                    });
            newShelveParagraph.Inlines?.Add(" ");
            newShelveParagraph.Inlines?.Add(
                new Avalonia.Controls.Documents.Run(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnableSwitchAndShelveNewShelveExplanation)));

            TextBlock switchParagraph = TextBlocks.CreateMultilineTextBlock(string.Empty);
            switchParagraph.Inlines?.Add("• ");
            switchParagraph.Inlines?.Add(new Avalonia.Controls.Documents.Run(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnableSwitchAndShelveSwitchTitle))
            {
                FontWeight = FontWeight.DemiBold
            });
            switchParagraph.Inlines?.Add(" ");
            switchParagraph.Inlines?.Add(
                new Avalonia.Controls.Documents.Run(PlasticLocalization.GetString(
                    PlasticLocalization.Name.EnableSwitchAndShelveSwitchExplanation)));

            // The subquestion and the recommendation are joined with a single space into one
            // paragraph.
            TextBlock actionQuestion = TextBlocks.CreateMultilineTextBlock(
                string.Format("{0} {1}",
                PlasticLocalization.GetString(PlasticLocalization.Name.EnableSwitchAndShelveSubquestion),
                PlasticLocalization.GetString(PlasticLocalization.Name.EnableSwitchAndShelveRecommendation)));

            yesButton = ControlBuilder.Buttons.CreatePrimaryButton(
                PlasticLocalization.GetString(PlasticLocalization.Name.Enable));

            yesButton.Cursor = Cursors.Hand;
            yesButton.VerticalAlignment = VerticalAlignment.Center;

            notButton = ControlBuilder.Buttons.CreateLinkLabel(
                PlasticLocalization.GetString(PlasticLocalization.Name.NoLeave));
            notButton.VerticalAlignment = VerticalAlignment.Center;

            // Handlers go through the shared catcher, and Dispose removes these exact pairs. A new
            // button therefore needs both a Set here and an Unset there.
            mEventExceptionsCatcher.SetClickEvent(yesButton, YesButton_Click);
            mEventExceptionsCatcher.SetClickEvent(notButton, NoButton_Click);

            StackPanel mainPanel = new()
            {
                Orientation = Orientation.Vertical,
                Spacing = 10
            };

            StackPanel bulletsPanel = new()
            {
                Orientation = Orientation.Vertical,
                Spacing = 5,
                Margin = new Thickness(10, 10, 0, 0)
            };

            bulletsPanel.Children.Add(newShelveParagraph);
            bulletsPanel.Children.Add(switchParagraph);

            DockPanel buttonPanel = new();
            buttonPanel.Margin = ControlBuilder.Margin.DefaultTop * 4;

            // The null arguments leave those AddChildren slots empty, so only the two buttons are
            // placed.
            buttonPanel.AddChildren(
                null,
                notButton,
                null,
                yesButton,
                null);

            actionQuestion.Margin = ControlBuilder.Margin.DefaultTop * 4;

            // The order of insertion is the vertical order on screen: title, description, bullets,
            // question and then buttons.
            mainPanel.Children.Add(titleText);
            mainPanel.Children.Add(descriptionText);
            mainPanel.Children.Add(bulletsPanel);
            mainPanel.Children.Add(actionQuestion);
            mainPanel.Children.Add(buttonPanel);

            Child = mainPanel;
        }

        /// <summary>
        /// Because this field is static, every dialog instance registers and unregisters its
        /// handlers through this one catcher. It is initialized before any constructor reaches
        /// BuildComponents.
        /// </summary>
        static readonly EventExceptionsCatcher mEventExceptionsCatcher = new();
    }
}
