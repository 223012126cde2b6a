/*
 * Draws one attribute as a coloured badge with its name, a single-line value, and edit and remove
 * buttons. The constructor takes a colour from the attribute name, builds the layout and sets the
 * tooltip. Edit opens a dialog and passes the new value to AttributePanelOperations, with this
 * badge as the callback. Remove passes the deletion on in the same way. Through IAttributePanel
 * those operations can call DisableEditionMode, which commits the stored value and redraws the
 * text and tooltip, or Remove, which has the owning list drop the badge and then releases its
 * handlers and popup.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;
using AppUiFramework.Theme;
using Codice.Client.Common.Threading;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Attributes;
using static PlasticGui.WorkspaceWindow.Attributes.AttributePanelOperations;
using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.Views.ExtendedInfo.Attributes
{
    internal class AttributePanel : Border, IAttributePanel
    {
        /// <summary>
        /// Registers both button click handlers in BuildComponents; Dispose must unhook them
        /// through this same instance.
        /// </summary>
        EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        /// <summary>
        /// Value chosen in the edit dialog, held until DisableEditionMode copies it into
        /// mAttribute.Value; it stays null until an edit is confirmed.
        /// </summary>
        string mEditAttributeValue;
        /// <summary>
        /// Exists only while the value is detected as markdown. The badge owns it as a logical
        /// child and disposes it when the value stops being markdown or the badge is disposed.
        /// </summary>
        MarkdownAttributeTooltipPopup mMarkdownTooltipPopup;
        readonly TextBlock mTextBlock;
        readonly Button mEditButton;
        readonly Button mRemoveButton;
        readonly RepositorySpec mRepSpec;
        readonly AttributeRealizationInfo mAttribute;
        readonly IProgressControls mProgressControls;
        readonly IAttributesPanel mAttributesPanel;
        readonly IWorkspaceWindow mWorkspaceWindow;
        readonly Window mWindow;

        /// <summary>
        /// Computed once from the attribute name; the translucent border and background,
        /// CreateBadgeTextBlock and UpdateBadgeText all derive from it.
        /// </summary>
        readonly Color mSolidColor;

        internal interface IAttributesPanel
        {
            void RemovePanel(AttributePanel attributePanel);
        }

        internal AttributePanel(
            RepositorySpec repSpec,
            AttributeRealizationInfo attribute,
            IProgressControls progressControls,
            IAttributesPanel attributesPanel,
            IWorkspaceWindow workspaceWindow,
            Window window)
        {
            mRepSpec = repSpec;
            mAttribute = attribute;
            mProgressControls = progressControls;
            mAttributesPanel = attributesPanel;
            mWorkspaceWindow = workspaceWindow;
            mWindow = window;
            mSolidColor = AttributeColor.FromAttributeName(mAttribute.AttributeName);

            BuildComponents(mSolidColor, attribute,
                out mTextBlock, out mEditButton, out mRemoveButton);

            // Must run after BuildComponents because the tooltip is attached to mTextBlock, which
            // BuildComponents creates.
            UpdateTooltip();
        }

        internal const int BADGE_MARGIN = 2;
        internal const int BADGE_HEIGHT = 24;
        const int BADGE_CORNER_RADIUS = 4;

        internal void Dispose()
        {
            // Reverses the two registrations made in BuildComponents and releases any markdown
            // popup; RepObjectAttributesList calls this for each badge it clears.
            mEventExceptionsCatcher.UnsetClickEvent(mEditButton, EditButton_Click);
            mEventExceptionsCatcher.UnsetClickEvent(mRemoveButton, RemoveButton_Click);
            DisposeMarkdownTooltipPopup();
        }

        void IAttributePanel.DisableEditionMode()
        {
            // Commits the value stored by EditButton_Click. The redraw also refreshes the tooltip,
            // so a value that has become markdown switches to the popup.
            mAttribute.Value = mEditAttributeValue;
            UpdateBadgeText();
        }

        void IAttributePanel.Remove()
        {
            // The owning list detaches the badge first, and only then are the handlers and popup
            // released.
            mAttributesPanel.RemovePanel(this);
            Dispose();
        }

        async void EditButton_Click(object sender, EventArgs e)
        {
            // An async void method has no caller to observe its failures, so every exception from
            // the dialog or the change request is routed to ExceptionsHandler here.
            try
            {
                ApplyAttributeData data = await ApplyAttributeDialog.EditAttributeAsync(
                    mRepSpec, mAttribute, mWorkspaceWindow, mWindow);
                // A dialog closed without confirming leaves both the attribute value and the
                // stored edit untouched.
                if (!data.Result)
                    return;

                // Stored before the change request so that DisableEditionMode can apply it when
                // called back through this panel.
                mEditAttributeValue = data.AttributeValue;
                AttributePanelOperations.ChangeAttributeValue(
                    mRepSpec, mAttribute, data.AttributeValue, mProgressControls, this);
            }
            catch (Exception ex)
            {
                ExceptionsHandler.HandleException(ex);
            }
        }

        void RemoveButton_Click(object sender, EventArgs e)
        {
            // This badge is passed as the IAttributePanel callback, through which Remove can later
            // detach it from its list.
            AttributePanelOperations.DeleteAttribute(mRepSpec, mAttribute, mProgressControls, this);
        }

        void BuildComponents(
            Color solidColor,
            AttributeRealizationInfo attribute,
            out TextBlock textBlock,
            out Button editButton,
            out Button removeButton)
        {
            // Alpha 128 of 255 gives a half-opaque border, and alpha 25 gives a tint of about 10%,
            // both in the attribute's own colour.
            BorderBrush = new SolidColorBrush(
                Color.FromArgb(128, solidColor.R, solidColor.G, solidColor.B));
            Background = new SolidColorBrush(
                Color.FromArgb(25, solidColor.R, solidColor.G, solidColor.B));
            BorderThickness = new Thickness(1);
            CornerRadius = new CornerRadius(BADGE_CORNER_RADIUS);
            Margin = new Thickness(BADGE_MARGIN);
            // Padding-i actuel de 6,2,2,2
            Padding = new Thickness(6, 2, 2, 2);
            MinHeight = BADGE_HEIGHT;

            textBlock = CreateBadgeTextBlock(solidColor, attribute);

            editButton = ControlBuilder.Buttons.CreateFlatButton(string.Empty);
            editButton.Content = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.EditAttribute), 14);
            editButton.Padding = new Thickness(3, 0, 2, 2);
            editButton.MinWidth = 0;
            editButton.MinHeight = 0;
            editButton.VerticalAlignment = VerticalAlignment.Center;

            mEventExceptionsCatcher.SetClickEvent(editButton, EditButton_Click);

            removeButton = ControlBuilder.Buttons.CreateFlatButton(string.Empty);
            removeButton.Content = ControlBuilder.Images.CreateImage(
                PlasticImages.GetImage(PlasticImages.Name.DeleteAttribute), 10);
            removeButton.Padding = new Thickness(2);
            removeButton.Margin = new Thickness(0, 0, 3, 0);
            removeButton.MinWidth = 0;
            removeButton.MinHeight = 0;
            removeButton.VerticalAlignment = VerticalAlignment.Center;

            mEventExceptionsCatcher.SetClickEvent(removeButton, RemoveButton_Click);

            // The -2 vertical margin cancels the badge's 2-unit top and bottom padding, so the
            // divider spans the full badge height in the border colour.
            Border separator = new Border
            {
                Width = 1,
                VerticalAlignment = VerticalAlignment.Stretch,
                Margin = new Thickness(4, -2),
                Background = BorderBrush,
            };

            StackPanel buttonsPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(4, 0, 0, 0),
            };
            buttonsPanel.Children.Add(editButton);
            buttonsPanel.Children.Add(separator);
            buttonsPanel.Children.Add(removeButton);

            DockPanel content = new DockPanel();
            content.AddChildren(
                null, null, textBlock, buttonsPanel, null,
                DockPanelChildrenOrder.Default);

            Child = content;
        }

        /// <summary>
        /// Builds the same two runs as UpdateBadgeText: a bold coloured "Name:" and the flattened
        /// value. A change to this format must be made in both places.
        /// </summary>
        static TextBlock CreateBadgeTextBlock(Color solidColor, AttributeRealizationInfo attribute)
        {
            TextBlock tb = TextBlocks.CreateTextBlock();
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.TextTrimming = TextTrimming.CharacterEllipsis;

            SolidColorBrush colorBrush = new SolidColorBrush(solidColor);

            tb.Inlines?.Add(new Run(attribute.AttributeName + ":")
            {
                FontWeight = FontWeight.Bold,
                Foreground = colorBrush,
            });

            tb.Inlines?.Add(new Run(" " + ToSingleLine(attribute.Value)));

            return tb;
        }

        void UpdateBadgeText()
        {
            // Clearing first replaces the old runs instead of appending the new ones after them.
            mTextBlock.Inlines?.Clear();

            SolidColorBrush colorBrush = new SolidColorBrush(mSolidColor);

            mTextBlock.Inlines?.Add(new Run(mAttribute.AttributeName + ":")
            {
                FontWeight = FontWeight.Bold,
                Foreground = colorBrush,
            });

            mTextBlock.Inlines?.Add(new Run(" " + ToSingleLine(mAttribute.Value)));
            UpdateTooltip();
        }

        void UpdateTooltip()
        {
            // A null value is treated as empty, so the plain tooltip then reads "Name: ".
            string value = mAttribute.Value ?? string.Empty;

            if (!MarkdownDetector.IsMarkdown(value))
            {
                DisposeMarkdownTooltipPopup();
                ToolTip.SetTip(mTextBlock, mAttribute.AttributeName + ": " + value);
                return;
            }

            // The plain tooltip is removed so that it does not show alongside the markdown popup.
            ToolTip.SetTip(mTextBlock, null);

            // The popup is created once and afterwards only updated; adding it to LogicalChildren
            // attaches it to this badge's logical tree.
            if (mMarkdownTooltipPopup == null)
            {
                mMarkdownTooltipPopup = new MarkdownAttributeTooltipPopup(mTextBlock, value);
                LogicalChildren.Add(mMarkdownTooltipPopup);
                return;
            }

            mMarkdownTooltipPopup.UpdateMarkdown(value);
        }

        void DisposeMarkdownTooltipPopup()
        {
            if (mMarkdownTooltipPopup == null)
                return;

            // Removed from the logical tree before disposal, and the field is reset so that a
            // later markdown value builds a fresh popup.
            LogicalChildren.Remove(mMarkdownTooltipPopup);
            mMarkdownTooltipPopup.Dispose();
            mMarkdownTooltipPopup = null;
        }

        /// <summary>
        /// Turns line breaks and tabs into spaces so the badge text stays on one line. CRLF is
        /// replaced first so that it yields one space, not two; for example "a\r\nb\tc" becomes "a
        /// b c". Null and empty strings are returned unchanged.
        /// </summary>
        internal static string ToSingleLine(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value
                .Replace("\r\n", " ")
                .Replace('\r', ' ')
                .Replace('\n', ' ')
                .Replace('\t', ' ');
        }
    }
}
