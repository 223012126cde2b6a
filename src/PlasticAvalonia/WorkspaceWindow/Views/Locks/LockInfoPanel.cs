/*
 * One row describing a lock, filled from its DataContext. The path is on top, and under it is a
 * secondary line with owner, workspace, time ago and status joined by " · ".
 */
using System;

using Avalonia.Controls;
using Avalonia.Layout;

using AppUiFramework.Theme;

using Codice.CM.Common;

using PlasticGui;
using PlasticGui.WorkspaceWindow.Locks;

namespace PlasticAvalonia.WorkspaceWindow.Views.Locks
{
    internal class LockInfoPanel : DockPanel
    {
        internal LockInfoPanel(RepositorySpec repSpec)
        {
            mRepSpec = repSpec;

            BuildComponents();
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            LockInfo lockInfo = DataContext as LockInfo;

            // A DataContext that is not a LockInfo leaves the previously shown text unchanged.
            if (lockInfo == null)
                return;

            mPathText.Text = lockInfo.Path;
            // The owner id is resolved to a user name on the repository's server. A null
            // repository spec passes a null server.
            mDetailsText.Text = string.Format(
                "{0} · {1} · {2} · {3}",
                Plastic.API.GetUserName(mRepSpec?.Server, lockInfo.Owner),
                lockInfo.Workspace,
                Time.GetTimeAgoString(lockInfo.LocalTimeStamp),
                lockInfo.Status);
        }

        void BuildComponents()
        {
            Margin = new Avalonia.Thickness(5, 3);

            mPathText = ControlBuilder.TextBlocks.CreateTextBlock();
            mDetailsText = ControlBuilder.TextBlocks.CreateTextBlock();
            mDetailsText.Foreground = ThemeBrushes.GetBrush(ThemeBrushes.Name.SecondaryText);

            StackPanel texts = new StackPanel();
            texts.VerticalAlignment = VerticalAlignment.Center;
            texts.Children.Add(mPathText);
            texts.Children.Add(mDetailsText);

            Children.Add(texts);
        }

        TextBlock mPathText;
        TextBlock mDetailsText;

        readonly RepositorySpec mRepSpec;
    }
}
