/*
 * Shows a strip with a label and a copy-link button under the details view, visible only for
 * workspace-explorer items that already exist as a revision. SetInfo decides visibility and
 * records the node that the button acts on. Clicking copies a link built from the workspace path,
 * the item's repository, its changeset and its absolute path to the clipboard. The click handler
 * is hooked through an EventExceptionsCatcher, and Dispose unhooks it through the same catcher.
 */
using System;
using System.IO;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;

using AppUiFramework;
using AppUiFramework.ControlBuilder;
using AppUiFramework.Exceptions;

using GluonAvalonia.WorkspaceWindow.Views.WorkspaceExplorer.Explorer;

using Codice.Client.Common;
using Codice.Client.Common.EventTracking;
using Codice.Client.Common.GameUI;

using GluonGui.WorkspaceWindow.Views;

using PlasticGui;

namespace GluonAvalonia.WorkspaceWindow.Views.Details
{
    internal class PlasticLinkPanel : DockPanel
    {
        internal PlasticLinkPanel(string wkPath)
        {
            mWkPath = wkPath;

            BuildComponents();

            // Starts hidden until SetInfo accepts a node.
            IsVisible = false;
        }

        internal void SetInfo(IPlasticTreeNode node)
        {
            // Hidden first so every early return below leaves the panel hidden.
            IsVisible = false;

            if (node == null)
                return;

            if (!(node is ExplorerTreeViewNode))
                return;

            ConfigurationTreeNode item = ((ExplorerTreeViewNode)node).Node;

            if (item.RevInfo == null)
                return;

            // A directory with no parent is the tree root, which gets no link.
            if (item.IsDirectory && node.GetParent() == null)
                return;

            // Added items have no revision to link to yet.
            if (item.IsAdded)
                return;

            // The node is stored only when the panel is shown, so the click handler always has an
            // item with RevInfo.
            mSelectedNode = (ExplorerTreeViewNode)node;
            IsVisible = true;
        }

        internal void Dispose()
        {
            // The same catcher and handler that SetClickEvent used are needed to remove the
            // hookup.
            mEventExceptionsCatcher.UnsetClickEvent(
                mLinkButton, LinkButton_Click);
        }

        void LinkButton_Click(object sender, EventArgs e)
        {
            ConfigurationTreeNode configNode = mSelectedNode.Node;

            TrackFeatureUseEvent.For(
                configNode.RepSpec,
                "copy gluon file plastic link");

            // The clipboard comes from the top-level window; if the panel is not attached to one,
            // the null-conditional calls below do nothing.
            IClipboard clipboard = TopLevel.GetTopLevel(this)?.Clipboard;

            clipboard?.ClearAsync();

            // The link combines the workspace path, the repository, the changeset of the item's
            // revision and its absolute path under the workspace.
            clipboard?.SetTextAsync(
                GetFilePlasticLink.From(
                    mWkPath,
                    configNode.RepSpec,
                    configNode.RevInfo.ChangesetToString(),
                    Path.Combine(mWkPath, mSelectedNode.RelativePath)));
        }

        void BuildComponents()
        {
            // The strip has a fixed height of PANEL_HEIGHT (42).
            Height = PANEL_HEIGHT;

            TextBlock lblInfo = TextBlocks.CreateTextBlock(
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.EditPlasticObjectLink));

            lblInfo.TextWrapping = TextWrapping.Wrap;
            lblInfo.VerticalAlignment = VerticalAlignment.Center;

            mLinkButton = Buttons.CreateButton(
                PlasticImages.GetImage(
                    PlasticImages.Name.UrlLink),
                PlasticLocalization.GetString(
                    PlasticLocalization.Name.CopyToClipboard),
                18);
            mLinkButton.Margin = new Thickness(5);

            mEventExceptionsCatcher.SetClickEvent(
                mLinkButton, LinkButton_Click);

            // The separator and the label-plus-button group go into separate slots of AddChildren,
            // stacked in vertical order.
            this.AddChildren<Control>(
                new Control[] { Separators.CreateHorizontalSeparator() },
                null,
                null,
                new Control[] { lblInfo, mLinkButton },
                null,
                DockPanelChildrenOrder.Vertical);
        }

        ExplorerTreeViewNode mSelectedNode;

        Button mLinkButton;

        readonly string mWkPath;

        readonly EventExceptionsCatcher mEventExceptionsCatcher = new EventExceptionsCatcher();

        const int PANEL_HEIGHT = 42;
    }
}
