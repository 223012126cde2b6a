/*
 * Builds and refreshes the header shown above a repository object's properties: an avatar or icon
 * on the left, and on the right a title panel, a wrapping row of details (user, date, size, GUID
 * with a copy button) and an optional replication-source line. The constructor creates every child
 * control once through BuildComponents and keeps them in readonly fields. UpdateSelectedObject
 * then rewrites their text and visibility for each selected object, and Clear blanks them again.
 * Owner names and the replication source are resolved against the stored mRepSpec, so
 * UpdateRepositorySpec has to run before objects from another repository are selected.
 */
using System;

using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;

using Codice.Client.BaseCommands;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.BranchExplorer;
using AppUiFramework.Controls;
using Avalonia;
using Avalonia.Controls.Primitives;
using AppUiFramework.Theme;
using AppUiFramework;

namespace PlasticAvalonia.WorkspaceWindow.Views.Properties.Header
{
    internal class PropertiesHeaderPanel : DockPanel
    {
        internal PropertiesHeaderTitlePanel TitlePanel { get { return mTitlePanel; } }
        internal Panel ImagePanel { get { return mImagePanel; } }

        /// <summary>
        /// With bShowAvatarForShelve false, a changeset with a negative id skips the avatar. It
        /// then reaches GetObjectIcon, which returns null for changesets, so the image panel stays
        /// hidden for it.
        /// </summary>
        internal PropertiesHeaderPanel(
            RepositorySpec repSpec,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            int avatarImageSize = IMAGE_SIZE,
            bool bIsObjectLinkClickable = true,
            bool bShowObjectBranch = true,
            bool bShowAvatarForShelve = true)
        {
            mRepSpec = repSpec;
            mbShowAvatarForShelve = bShowAvatarForShelve;
            mAvatarSize = avatarImageSize;

            // The header itself is passed as the copy button's hover area, so the whole panel
            // counts for hovering.
            BuildComponents(repSpec, this, avatarImageSize, launchDiffs, 
                bIsObjectLinkClickable, bShowObjectBranch, 
                out mImagePanel, out mTitlePanel, out mUserTextBlock, 
                out mDateTextBlock, out mDateSeparator, out mSizeTextBlock, out mSizeSeparator, 
                out mGuidTextBlock, out mCopyGuidToClipboardButton, 
                out mReplicationSourceTextBlock);
        }

        /// <summary>
        /// Releases the copy button and the title panel; the plain text blocks and panels are left
        /// as they are.
        /// </summary>
        internal void Dispose()
        {
            mCopyGuidToClipboardButton.Dispose();
            mTitlePanel.Dispose();
        }

        /// <summary>
        /// Returns every control to its empty, hidden state without touching mRepSpec. The user and
        /// date blocks stay visible, but with empty text.
        /// </summary>
        internal void Clear()
        {
            mTitlePanel.Clear();

            mImagePanel.Children.Clear();
            mImagePanel.IsVisible = false;

            mUserTextBlock.Text = string.Empty;
            mDateTextBlock.Text = string.Empty;

            mDateSeparator.IsVisible = false;

            mSizeTextBlock.Text = string.Empty;
            mSizeTextBlock.IsVisible = false;

            mSizeSeparator.IsVisible = false;

            mGuidTextBlock.Text = string.Empty;
            mCopyGuidToClipboardButton.IsVisible = false;

            mReplicationSourceTextBlock.Text = string.Empty;
            mReplicationSourceTextBlock.IsVisible = false;
        }

        /// <summary>
        /// The title panel receives the same spec so both resolve against one repository. What is
        /// already shown is not redrawn until the next UpdateSelectedObject.
        /// </summary>
        internal void UpdateRepositorySpec(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;

            mTitlePanel.UpdateRepositorySpec(repSpec);
        }

        /// <summary>
        /// The user name is resolved first because both the avatar and the "from user" text need
        /// it. dstRepObject only reaches the title panel.
        /// </summary>
        internal void UpdateSelectedObject(
            RepObjectInfo repObject,
            RepObjectInfo dstRepObject = null)
        {
            string userName = PlasticGui.Plastic.API.GetUserName(
                mRepSpec.Server, repObject.Owner);

            SetImage(repObject, userName);

            mTitlePanel.UpdateSelectedObject(repObject, dstRepObject);

            mUserTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.FromUser, userName);

            SetSize(repObject);

            mDateTextBlock.Text = PlasticLocalization.GetString(
                PlasticLocalization.Name.DateLabel,
                RepObjectPropertiesView.GetCreationDateString(repObject));

            // A date is always written, so its separator is always shown. The size separator
            // instead depends on SetSize.
            mDateSeparator.IsVisible = true;

            SetGuid(repObject);

            SetReplicationSource(RepObjectPropertiesView.GetReplicationSource(
                mRepSpec, repObject));
        }

        /// <summary>
        /// Small supportive-text font, vertically centred and trimmed with an ellipsis when the row
        /// is too narrow.
        /// </summary>
        internal static void SetDetailsTextBlockStyle(
            SelectableTextBlock textBlock,
            Thickness margin)
        {
            textBlock.FontSize = ThemeFontSizes.GetFontSize(
                ThemeFontSizes.Name.Small);

            textBlock.Foreground = ThemeBrushes.GetBrush(
                ThemeBrushes.Name.SupportiveText);

            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.HorizontalAlignment = HorizontalAlignment.Stretch;

            textBlock.TextTrimming = TextTrimming.CharacterEllipsis;

            textBlock.Margin = margin;
        }

        /// <summary>
        /// The panel is emptied and hidden first, so it stays hidden when neither an avatar nor an
        /// icon applies. An avatar takes priority over an icon.
        /// </summary>
        void SetImage(RepObjectInfo repObject, string userName)
        {
            mImagePanel.Children.Clear();
            mImagePanel.IsVisible = false;

            if (ShouldShowAvatar(repObject))
            {
                AvatarImage avatarImage = new AvatarImage()
                {
                    Width = mAvatarSize,
                    Height = mAvatarSize,
                    UserName = userName
                };

                mImagePanel.Children.Add(avatarImage);

                mImagePanel.IsVisible = true;
                return;
            }

            IImage iconImage = GetObjectIcon(repObject);

            if (iconImage == null)
                return;

            // The icon is drawn at three quarters of the avatar size: the default 32 gives 24.
            Image icon = ControlBuilder.Images.CreateImage(
                iconImage, mAvatarSize * 0.75);

            icon.VerticalAlignment = VerticalAlignment.Center;
            icon.HorizontalAlignment = HorizontalAlignment.Center;

            mImagePanel.Children.Add(icon);
            mImagePanel.IsVisible = true;
        }

        /// <summary>
        /// Only revisions that are not directories get a size. Otherwise the text and its separator
        /// are hidden and the old text is left in place behind them.
        /// </summary>
        void SetSize(RepObjectInfo repObject)
        {
            HistoryRevision revInfo = repObject as HistoryRevision;

            if (revInfo == null || revInfo.Type == EnumRevisionType.eDirectory)
            {
                mSizeTextBlock.IsVisible = false;
                mSizeSeparator.IsVisible = false;
                return;
            }

            mSizeTextBlock.Text = BaseServices.GetFileSizeStr(revInfo.Size);
            mSizeTextBlock.IsVisible = true;

            mSizeSeparator.IsVisible = true;
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the GUID is hidden for a changeset with id -1, or
        /// for any object whose GUID is empty.
        /// </summary>
        void SetGuid(RepObjectInfo repObject)
        {
            if (repObject is ChangesetInfo cs && cs.ChangesetId == -1 ||
                repObject.GUID == Guid.Empty)
            {
                mGuidTextBlock.Text = string.Empty;
                mCopyGuidToClipboardButton.IsVisible = false;

                return;
            }

            // The short form is displayed, while the full GUID string is what the button copies.
            mGuidTextBlock.Text = repObject.GUID.GetShortGuidString();

            mCopyGuidToClipboardButton.SetTextToCopy(
                repObject.GUID.ToString());

            mCopyGuidToClipboardButton.IsVisible = true;
        }

        /// <summary>
        /// A null or empty source hides the line. Otherwise the localized label, a space and the
        /// source are joined.
        /// </summary>
        void SetReplicationSource(string replicationSource)
        {
            if (string.IsNullOrEmpty(replicationSource))
            {
                mReplicationSourceTextBlock.Text = string.Empty;
                mReplicationSourceTextBlock.IsVisible = false;
                return;
            }

            mReplicationSourceTextBlock.Text =
                PlasticLocalization.GetString(PlasticLocalization.Name.ReplicationSourceLabel) +
                " " + replicationSource;

            mReplicationSourceTextBlock.IsVisible = true;
        }

        /// <summary>
        /// ShouldShowAvatar tests for any negative id, while SetGuid hides the GUID only for id -1.
        /// Five object types get an avatar; every other type falls through to GetObjectIcon.
        /// </summary>
        bool ShouldShowAvatar(RepObjectInfo repObject)
        {
            if (!mbShowAvatarForShelve
                && repObject is ChangesetInfo cs && cs.ChangesetId < 0)
                return false;

            return repObject is ChangesetInfo ||
                repObject is MarkerInfo ||
                repObject is HistoryRevision ||
                repObject is MoveRealizationInfo ||
                repObject is RemovedRealizationInfo;
        }

        /// <summary>
        /// Results come back through out parameters because the target fields are readonly, and a
        /// readonly field can be passed as out only from the constructor that calls this.
        /// </summary>
        void BuildComponents(
            RepositorySpec repSpec,
            InputElement copyToClipboardHoverArea,
            int avatarSize,
            PropertiesHeaderTitlePanel.ILaunchDiffs launchDiffs,
            bool bIsObjectLinkClickable,
            bool bShowObjectBranch,
            out Panel imagePanel,
            out PropertiesHeaderTitlePanel titlePanel,
            out SelectableTextBlock userTextBlock,
            out SelectableTextBlock dateTextBlock,
            out Panel dateSeparator,
            out SelectableTextBlock sizeTextBlock,
            out Panel sizeSeparator,
            out SelectableTextBlock guidTextBlock,
            out CopyToClipboardButton copyGuidButton,
            out SelectableTextBlock replicationSourceTextBlock)
        {
            // In Avalonia a transparent background, unlike a null one, makes the whole panel
            // hit-testable. Pointer hover over empty space therefore still counts for the copy
            // button's hover area.
            Background = Brushes.Transparent;
            Margin = new Thickness(0, 0, 0, 5);

            imagePanel = new Panel()
            {
                Width = avatarSize,
                Height = avatarSize,
                VerticalAlignment = VerticalAlignment.Top
            };

            StackPanel infoPanel = new StackPanel()
            {
                Orientation = Orientation.Vertical,
                Margin = new Thickness(10, (avatarSize - IMAGE_SIZE) / 2.0, 0, 0),
                VerticalAlignment = VerticalAlignment.Top
            };

            titlePanel = new PropertiesHeaderTitlePanel(
                repSpec, launchDiffs, bIsObjectLinkClickable, bShowObjectBranch);

            replicationSourceTextBlock = ControlBuilder.TextBlocks.
                CreateSelectableTextBlock();

            replicationSourceTextBlock.IsVisible = false;

            SetDetailsTextBlockStyle(replicationSourceTextBlock,
                new Thickness(0, 3, 0, 0));

            infoPanel.Children.Add(titlePanel);
            infoPanel.Children.Add(BuildDetailsRow(
                copyToClipboardHoverArea,
                out userTextBlock, out dateTextBlock, out dateSeparator,
                out sizeTextBlock, out sizeSeparator,
                out guidTextBlock, out copyGuidButton));

            infoPanel.Children.Add(replicationSourceTextBlock);

            this.AddChildren(
                null,
                imagePanel,
                infoPanel);
        }

        /// <summary>
        /// Children go in this order: user, date, separator, size, separator, GUID group. The
        /// separators are marked so the wrap panel can recognize them.
        /// </summary>
        static WrapPanel BuildDetailsRow(
            InputElement copyToClipboardHoverArea,
            out SelectableTextBlock userTextBlock,
            out SelectableTextBlock dateTextBlock,
            out Panel dateSeparator,
            out SelectableTextBlock sizeTextBlock,
            out Panel sizeSeparator,
            out SelectableTextBlock guidTextBlock,
            out CopyToClipboardButton copyGuidButton)
        {
            // The -3 top margin cancels the 3-pixel top margin of each text block on the first
            // line. Wrapped lines keep their 3-pixel gap.
            WrapPanelWithSeparators wrapPanel = new WrapPanelWithSeparators
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Stretch,
                Margin = new Thickness(0, -3, 0, 0)
            };

            userTextBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            SetDetailsTextBlockStyle(userTextBlock,
                new Thickness(0, 3, 4, 0));

            dateTextBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            SetDetailsTextBlockStyle(dateTextBlock,
                new Thickness(0, 3, 4, 0));

            dateSeparator = BuildDetailsSeparator();

            sizeTextBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            SetDetailsTextBlockStyle(sizeTextBlock,
                new Thickness(0, 3, 4, 0));

            sizeSeparator = BuildDetailsSeparator();

            guidTextBlock = ControlBuilder.TextBlocks.CreateSelectableTextBlock();
            // The GUID block has no right margin so the copy button sits directly beside it.
            SetDetailsTextBlockStyle(guidTextBlock,
                new Thickness(0, 3, 0, 0));

            copyGuidButton = new CopyToClipboardButton(copyToClipboardHoverArea);
            copyGuidButton.VerticalAlignment = VerticalAlignment.Center;
            copyGuidButton.IsVisible = false;

            StackPanel guidPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Left
            };

            guidPanel.Children.Add(guidTextBlock);
            guidPanel.Children.Add(copyGuidButton);

            wrapPanel.Children.Add(userTextBlock);
            wrapPanel.Children.Add(dateTextBlock);
            wrapPanel.Children.Add(dateSeparator);
            wrapPanel.Children.Add(sizeTextBlock);
            wrapPanel.Children.Add(sizeSeparator);
            wrapPanel.Children.Add(guidPanel);

            return wrapPanel;
        }

        /// <summary>
        /// Separators start hidden. UpdateSelectedObject and SetSize show them once the
        /// neighbouring text exists.
        /// </summary>
        static Panel BuildDetailsSeparator()
        {
            Panel separator = ControlBuilder.Separators.CreateVerticalSeparator();

            separator.Height = SEPARATOR_HEIGHT;
            separator.VerticalAlignment = VerticalAlignment.Center;

            separator.Margin = new Thickness(
                3, 3, 7, 0);

            separator.IsVisible = false;

            WrapPanelWithSeparators.SetIsSeparator(separator, true);

            return separator;
        }

        /// <summary>
        /// Only branches and attributes have an icon; null means no image is shown.
        /// </summary>
        static IImage GetObjectIcon(RepObjectInfo repObject)
        {
            if (repObject is BranchInfo)
                return PlasticImages.GetImage(PlasticImages.Name.IconBranch);

            if (repObject is AttributeInfo)
                return PlasticImages.GetImage(PlasticImages.Name.AttributeAssigned);

            return null;
        }

        readonly bool mbShowAvatarForShelve;

        readonly int mAvatarSize;

        /// <summary>
        /// Not readonly because UpdateRepositorySpec replaces it after construction.
        /// </summary>
        RepositorySpec mRepSpec;

        readonly Panel mImagePanel;

        readonly PropertiesHeaderTitlePanel mTitlePanel;

        readonly SelectableTextBlock mUserTextBlock;
        readonly SelectableTextBlock mDateTextBlock;
        readonly Panel mDateSeparator;
        readonly SelectableTextBlock mSizeTextBlock;
        readonly Panel mSizeSeparator;
        readonly SelectableTextBlock mGuidTextBlock;

        readonly CopyToClipboardButton mCopyGuidToClipboardButton;

        readonly SelectableTextBlock mReplicationSourceTextBlock;

        /// <summary>
        /// Default avatar size, and the baseline that the info column's top margin is measured
        /// from.
        /// </summary>
        const int IMAGE_SIZE = 32;
        const double SEPARATOR_HEIGHT = 12;
    }
}
