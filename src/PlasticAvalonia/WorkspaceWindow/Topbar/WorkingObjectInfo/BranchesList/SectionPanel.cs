/*
 * Renders a section heading row for the branches list: SectionInfo holds the heading text, and
 * SectionPanel shows it in bold when a SectionInfo is assigned as its data context.
 */
using System;

using Avalonia.Controls;
using Avalonia.Media;
using Avalonia;

namespace PlasticAvalonia.WorkspaceWindow.Topbar.WorkingObjectInfo.BranchesList
{
    internal class SectionInfo
    {
        public required string SectionName { get; set; }
    }

    internal class SectionPanel : Avalonia.Controls.Panel
    {
        internal SectionPanel()
        {
            Margin = new Thickness(10, 5);

            BuildComponents(out mSectionNameTextBlock);
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            SectionInfo sectionInfo = DataContext as SectionInfo;

            // Any other data context, including null, leaves the previously shown name in place.
            if (sectionInfo == null)
                return;

            mSectionNameTextBlock.Text = sectionInfo.SectionName;
        }

        void BuildComponents(out TextBlock sectionNameTextBlock)
        {
            sectionNameTextBlock = new TextBlock();
            sectionNameTextBlock.FontWeight = FontWeight.SemiBold;

            Children.Add(sectionNameTextBlock);
        }

        readonly TextBlock mSectionNameTextBlock;
    }
}
