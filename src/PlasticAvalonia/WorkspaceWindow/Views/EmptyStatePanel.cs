/*
 * Builds a centered vertical panel that is shown when a view has nothing to list. It holds an
 * image, an optional title, an explanation with an optional link, and a horizontal row of action
 * buttons. Every constructor goes through BuildComponents, which creates each child control once
 * and adds a reset filters button only when a reset action is supplied. Callers then customise the
 * panel through the setters, which change text, visibility, style classes and handlers on the
 * existing controls, while the primary and secondary buttons are rebuilt each time they are set.
 * All click subscriptions go through one EventExceptionsCatcher, and Dispose detaches them.
 */
using System;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.Theme;
using AppUiFramework.Exceptions;

using Codice.Client.Common.EventTracking;
using Codice.CM.Common;
using PlasticGui;

namespace PlasticAvalonia.WorkspaceWindow.Views
{
    internal class EmptyStatePanel : StackPanel
    {
        internal string Explanation { get { return mExplanationTextBlock.Text; } }

        /// <summary>
        /// Clears any inline runs before assigning the plain text, so the explanation shows only
        /// the new string; the null-conditional call covers an Inlines collection that is null.
        /// </summary>
        internal void SetExplanationText(string explanationText)
        {
            ((AvaloniaList<Inline>)mExplanationTextBlock.Inlines)?.Clear();
            mExplanationTextBlock.Text = explanationText;
        }

        internal void SetExplanationWithLink(
            string explanation,
            string linkText,
            Action linkClickHandler)
        {
            // Going through SetExplanationText means any earlier inlines are cleared here as well.
            SetExplanationText(explanation);

            // Stored for ExplanationLink_Click, which BuildComponents subscribed once, so swapping
            // the handler needs no new event subscription.
            mExplanationLinkHandler = linkClickHandler;

            mExplanationLinkButton.Content = linkText;
            // The link button stays hidden from construction until this call.
            mExplanationLinkButton.IsVisible = true;
        }

        internal void SetTitle(string title)
        {
            // A null or empty title hides the title block and leaves its old text in place, so
            // passing an empty string is how a title is removed.
            if (string.IsNullOrEmpty(title))
            {
                mTitleTextBlock.IsVisible = false;
                return;
            }

            mTitleTextBlock.Text = title;
            mTitleTextBlock.IsVisible = true;
        }

        internal void SetActionRowVisibility(bool isVisible)
        {
            mActionRow.IsVisible = isVisible;
        }

        internal void SetImageHeight(double height)
        {
            mEmptyStateImage.Height = height;
        }

        internal void SetCompactStyle()
        {
            // Replaces the bold title style set in BuildComponents with a semi-bold subtitle size
            // and sets the explanation to normal text size; the image height is left to
            // SetImageHeight.
            mTitleTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.Subtitle);
            mTitleTextBlock.FontWeight = FontWeight.SemiBold;

            mExplanationTextBlock.FontSize = ThemeFontSizes.GetFontSize(ThemeFontSizes.Name.NormalText);
        }

        internal Button ResetFiltersButton { get { return mResetFiltersButton; } }

        internal void SetResetFiltersButtonVisibility(bool isVisible)
        {
            // The reset filters button exists only when a reset action was passed to the
            // constructor, so otherwise the call does nothing.
            if (mResetFiltersButton != null)
                mResetFiltersButton.IsVisible = isVisible;
        }

        /// <summary>
        /// Null until SetPrimaryAction has run, and a different instance after each call, because
        /// that method builds a new button every time.
        /// </summary>
        internal Button PrimaryActionButton { get { return mPrimaryActionButton; } }

        internal void SetPrimaryActionEmphasized(bool isEmphasized)
        {
            // With no primary button there is nothing to style, so the call does nothing until
            // SetPrimaryAction has run.
            if (mPrimaryActionButton == null)
                return;

            if (isEmphasized)
            {
                // The Contains check keeps the style class from being added twice when the method
                // is called with true again; the Remove below simply finds nothing when the class
                // is absent.
                if (!((AvaloniaList<string>)mPrimaryActionButton.Classes).Contains("primary"))
                    ((AvaloniaList<string>)mPrimaryActionButton.Classes).Add("primary");

                return;
            }

            ((AvaloniaList<string>)mPrimaryActionButton.Classes).Remove("primary");
        }

        internal void SetPrimaryAction(
            string label,
            Action clickHandler)
        {
            // Before the old primary button is replaced, its click handler is detached and it is
            // removed from the row, so repeated calls never leave two primary buttons or old
            // subscriptions behind.
            if (mPrimaryActionButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mPrimaryActionButton, PrimaryAction_Click);

                ((AvaloniaList<Control>)mActionRow.Children).Remove(mPrimaryActionButton);
            }

            mPrimaryActionHandler = clickHandler;

            mPrimaryActionButton = ControlBuilder.Buttons.CreateButton(label);

            // The primary button is always inserted at index 0, ahead of the secondary and reset
            // filters buttons. Example: a panel built with a reset action holds [reset], and
            // SetPrimaryAction turns it into [primary, reset].
            mEventExceptionsCatcher.SetClickEvent(mPrimaryActionButton, PrimaryAction_Click);

            ((AvaloniaList<Control>)mActionRow.Children).Insert(0, mPrimaryActionButton);
        }

        internal void SetSecondaryAction(
            string label,
            Action clickHandler)
        {
            if (mSecondaryActionButton != null)
            {
                // Same replacement rule as the primary action: the old button is unhooked and
                // removed before the new one is built.
                mEventExceptionsCatcher.UnsetClickEvent(mSecondaryActionButton, SecondaryAction_Click);

                ((AvaloniaList<Control>)mActionRow.Children).Remove(mSecondaryActionButton);
            }

            mSecondaryActionHandler = clickHandler;

            mSecondaryActionButton = ControlBuilder.Buttons.CreateButton(label);

            mEventExceptionsCatcher.SetClickEvent(mSecondaryActionButton, SecondaryAction_Click);

            // The secondary button goes right after the primary button when there is one, and
            // otherwise first. Example: [primary, reset] becomes [primary, secondary, reset]. With
            // no primary, [reset] becomes [secondary, reset], and a later SetPrimaryAction inserts
            // at 0, giving the same final order.
            int insertIndex = mPrimaryActionButton == null ? 0 : 1;

            ((AvaloniaList<Control>)mActionRow.Children).Insert(insertIndex, mSecondaryActionButton);
        }

        /// <summary>
        /// Changes the repository spec that ResetFilters_Click passes to its feature usage event.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;
        }

        internal void Dispose()
        {
            // Depending on construction and setter calls, the action buttons may be null, so each
            // is checked. The explanation link is always built in BuildComponents and is detached
            // without a check.
            if (mResetFiltersButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mResetFiltersButton, ResetFilters_Click);
            }

            if (mPrimaryActionButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mPrimaryActionButton, PrimaryAction_Click);
            }

            if (mSecondaryActionButton != null)
            {
                mEventExceptionsCatcher.UnsetClickEvent(mSecondaryActionButton, SecondaryAction_Click);
            }

            mEventExceptionsCatcher.UnsetClickEvent(mExplanationLinkButton, ExplanationLink_Click);
        }

        /// <summary>
        /// Runs the two-argument constructor and then sets the explanation text.
        /// </summary>
        internal EmptyStatePanel(
            string explanationText,
            Action resetFiltersAction,
            RepositorySpec repSpec)
            : this(resetFiltersAction, repSpec)
        {
            SetExplanationText(explanationText);
        }

        /// <summary>
        /// Uses the default empty view filter image; a null resetFiltersAction gives a panel with
        /// no reset filters button.
        /// </summary>
        internal EmptyStatePanel(
            Action resetFiltersAction,
            RepositorySpec repSpec)
        {
            mResetFiltersAction = resetFiltersAction;
            mRepSpec = repSpec;

            BuildComponents(
                PlasticImages.GetImage(PlasticImages.Name.EmptyViewFilter),
                resetFiltersAction,
                out mEmptyStateImage,
                out mTitleTextBlock,
                out mExplanationTextBlock,
                out mExplanationLinkButton,
                out mResetFiltersButton,
                out mActionRow);
        }

        /// <summary>
        /// Same as the constructor above, but with an image supplied by the caller.
        /// </summary>
        internal EmptyStatePanel(
            Action resetFiltersAction,
            IImage image,
            RepositorySpec repSpec)
        {
            mResetFiltersAction = resetFiltersAction;
            mRepSpec = repSpec;

            BuildComponents(
                image,
                resetFiltersAction,
                out mEmptyStateImage,
                out mTitleTextBlock,
                out mExplanationTextBlock,
                out mExplanationLinkButton,
                out mResetFiltersButton,
                out mActionRow);
        }

        /// <summary>
        /// Builds a panel with no reset button and no repository spec; mRepSpec stays null until
        /// UpdateRepositorySpec is called.
        /// </summary>
        internal EmptyStatePanel()
        {
            BuildComponents(
                PlasticImages.GetImage(PlasticImages.Name.EmptyViewFilter),
                null,
                out mEmptyStateImage,
                out mTitleTextBlock,
                out mExplanationTextBlock,
                out mExplanationLinkButton,
                out mResetFiltersButton,
                out mActionRow);
        }

        internal EmptyStatePanel(IImage image)
        {
            BuildComponents(
                image,
                null,
                out mEmptyStateImage,
                out mTitleTextBlock,
                out mExplanationTextBlock,
                out mExplanationLinkButton,
                out mResetFiltersButton,
                out mActionRow);
        }

        /// <summary>
        /// Only reachable when a reset action was given at construction, because the button is
        /// created only in that case, so mResetFiltersAction is not null here. The feature usage
        /// event is recorded before the action runs.
        /// </summary>
        void ResetFilters_Click(object sender, EventArgs e)
        {
            TrackFeatureUseEvent.For(mRepSpec, "reset filters");

            mResetFiltersAction();
        }

        /// <summary>
        /// SetPrimaryAction may receive a null click handler, and clicks are then ignored.
        /// </summary>
        void PrimaryAction_Click(object sender, EventArgs e)
        {
            if (mPrimaryActionHandler == null)
                return;

            mPrimaryActionHandler();
        }

        /// <summary>
        /// A null handler passed to SetSecondaryAction makes clicks on that button do nothing.
        /// </summary>
        void SecondaryAction_Click(object sender, EventArgs e)
        {
            if (mSecondaryActionHandler == null)
                return;

            mSecondaryActionHandler();
        }

        /// <summary>
        /// Only clickable after SetExplanationWithLink has shown the link; a null handler passed
        /// there makes clicks do nothing.
        /// </summary>
        void ExplanationLink_Click(object sender, EventArgs e)
        {
            if (mExplanationLinkHandler == null)
                return;

            mExplanationLinkHandler();
        }

        /// <summary>
        /// Creates all child controls and hands the ones kept in fields back through out
        /// parameters. The fields are readonly, and C# lets them be passed as out arguments only
        /// inside a constructor, which is where every call to this method comes from.
        /// </summary>
        void BuildComponents(
            IImage image,
            Action resetFiltersHandler,
            out Image emptyStateImage,
            out TextBlock titleTextBlock,
            out TextBlock explanationTextBlock,
            out Button explanationLinkButton,
            out Button resetFiltersButton,
            out StackPanel actionRow)
        {
            // Alignment is set on the panel itself, so the whole block stays centered in its
            // parent.
            VerticalAlignment = VerticalAlignment.Center;
            HorizontalAlignment = HorizontalAlignment.Center;

            emptyStateImage = ControlBuilder.Images.CreateImage(image);
            emptyStateImage.Height = EMPTY_STATE_IMAGE_HEIGHT;

            titleTextBlock = ControlBuilder.TextBlocks.CreateEmptyStateMessage(string.Empty);
            titleTextBlock.FontWeight = FontWeight.Bold;
            // The title stays hidden until SetTitle receives a non-empty string.
            titleTextBlock.IsVisible = false;

            explanationTextBlock = ControlBuilder.TextBlocks.CreateEmptyStateMessage(string.Empty);

            explanationLinkButton = ControlBuilder.Buttons.CreateLinkLabel(string.Empty);
            explanationLinkButton.HorizontalAlignment = HorizontalAlignment.Center;
            explanationLinkButton.Margin = new Thickness(0, 6, 0, 0);
            explanationLinkButton.IsVisible = false;
            // The link is subscribed once here; SetExplanationWithLink only swaps the stored
            // handler.
            mEventExceptionsCatcher.SetClickEvent(explanationLinkButton, ExplanationLink_Click);

            // Holds the reset, primary and secondary buttons in one row, 5 apart and 20 below the
            // explanation. The children below are added in a fixed top-to-bottom order: image,
            // title, explanation, link, then this row.
            actionRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 20, 0, 0),
                Spacing = 5
            };

            ((AvaloniaList<Control>)Children).Add(emptyStateImage);
            ((AvaloniaList<Control>)Children).Add(titleTextBlock);
            ((AvaloniaList<Control>)Children).Add(explanationTextBlock);
            ((AvaloniaList<Control>)Children).Add(explanationLinkButton);
            ((AvaloniaList<Control>)Children).Add(actionRow);

            // Without a reset handler the out parameter still has to be assigned, so it is set to
            // null and the action row starts empty.
            if (resetFiltersHandler == null)
            {
                resetFiltersButton = null;
                return;
            }

            // The reset button is the first entry in the row, and primary and secondary buttons
            // are later inserted in front of it.
            resetFiltersButton = ControlBuilder.Buttons.CreateButton(PlasticLocalization.GetString(PlasticLocalization.Name.EmptyStateResetFilters));
            mEventExceptionsCatcher.SetClickEvent(resetFiltersButton, ResetFilters_Click);
            ((AvaloniaList<Control>)actionRow.Children).Add(resetFiltersButton);
        }

        /// <summary>
        /// State changed by the setters; the action buttons stay null until their setter runs.
        /// </summary>
        Button mPrimaryActionButton;
        Action mPrimaryActionHandler;
        Button mSecondaryActionButton;
        Action mSecondaryActionHandler;
        Action mExplanationLinkHandler;
        RepositorySpec mRepSpec;

        /// <summary>
        /// Controls created once in BuildComponents and never replaced afterwards.
        /// </summary>
        readonly Image mEmptyStateImage;
        readonly TextBlock mTitleTextBlock;
        readonly TextBlock mExplanationTextBlock;
        readonly Button mExplanationLinkButton;
        readonly Button mResetFiltersButton;
        readonly Action mResetFiltersAction;

        readonly StackPanel mActionRow;
        /// <summary>
        /// Every click subscription in the panel goes through this object, so Dispose can detach
        /// them through it as well.
        /// </summary>
        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Default image height, which SetImageHeight can override per panel.
        /// </summary>
        const int EMPTY_STATE_IMAGE_HEIGHT = 85;
    }
}
