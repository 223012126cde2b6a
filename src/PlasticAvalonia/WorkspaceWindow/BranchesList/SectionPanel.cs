/*
 * Shows a section's name as a bold heading, read from a SectionInfo set as the data context.
 */
using System;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.WorkspaceWindow.BranchesList
{
    internal class SectionPanel : Panel
    {
        internal SectionPanel()
        {
            Margin = new Thickness(10, 5);

            // The text block is returned through an out parameter so that the readonly field can
            // be set here.
            BuildComponents(out mSectionNameTextBlock);
        }

        protected override void OnDataContextChanged(EventArgs e)
        {
            base.OnDataContextChanged(e);

            // Any other data context, null included, returns early and leaves the previous text in
            // place.
            if (!(DataContext is SectionInfo section))
                return;

            mSectionNameTextBlock.Text = section.SectionName;
        }

        void BuildComponents(
            out TextBlock sectionNameTextBlock)
        {
            sectionNameTextBlock = new TextBlock();
            sectionNameTextBlock.FontWeight = FontWeight.SemiBold;

            Children.Add(sectionNameTextBlock);
        }

        readonly TextBlock mSectionNameTextBlock;
    }
}
