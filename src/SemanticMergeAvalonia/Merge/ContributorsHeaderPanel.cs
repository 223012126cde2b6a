/*
 * Builds and caches a header row for a three-way merge view with source, base and destination
 * columns, each a clipped DockPanel holding a ContributorFileHeaderPanel labelled "S", "B" or "D".
 * The first GetPanel call builds the grid, fills the headers from the first item contributors
 * entry and then applies the theme colors. Later calls return that same grid. SetFileNames and
 * SetupHeadersColors update the existing header panels in place, so they work only after GetPanel
 * has created those panels.
 */
using System.Text;

using Avalonia.Collections;
using Avalonia.Controls;

using AppUiFramework.Theme;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge.Gui.Model;

using MergetoolGui;

namespace SemanticMergeAvalonia.Merge
{
    internal class ContributorsHeaderPanel
    {
        internal Panel SrcHeaderPanel
        {
            get { return mSrcHeaderPanel; }
        }

        internal Panel BaseHeaderPanel
        {
            get { return mBaseHeaderPanel; }
        }

        internal Panel DstHeaderPanel
        {
            get { return mDstHeaderPanel; }
        }

        /// <summary>
        /// The toolInfo argument is read only on the first call. Later calls ignore it and return
        /// the cached grid, even if they pass different tool info.
        /// </summary>
        internal Grid GetPanel(SemanticToolInfo toolInfo)
        {
            if (mContributorsHeaderPanel == null)
            {
                mContributorsHeaderPanel = BuildComponents(toolInfo);
                // Colors are applied after BuildComponents because the file header panels they
                // target are created there.
                SetupHeadersColors();
            }

            return mContributorsHeaderPanel;
        }

        internal void SetupHeadersColors()
        {
            mSrcFileHeaderPanel.SetColor(ColorConfiguration.Value.DefaultSourceColor);
            mBaseFileHeaderPanel.SetColor(ColorConfiguration.Value.DefaultBaseColor);
            mDstFileHeaderPanel.SetColor(ColorConfiguration.Value.DefatultDestinationColor);
        }

        /// <summary>
        /// For each contributor, sets the localized title and tooltip, then the symbolic file name
        /// and a properties text. The contributors object and its Src, Base and Dst entries are
        /// dereferenced without null checks.
        /// </summary>
        internal void SetFileNames(ItemContributors contributors)
        {
            mSrcFileHeaderPanel.SetText(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.SrcHeader),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.SrcHeaderTooltip));
            mSrcFileHeaderPanel.SetProperties(contributors.Src.FileInfo.SymbolicName, GetProperties(contributors.Src));

            mBaseFileHeaderPanel.SetText(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.BaseHeader),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.BaseHeaderTooltip));
            mBaseFileHeaderPanel.SetProperties(contributors.Base.FileInfo.SymbolicName, GetProperties(contributors.Base));

            mDstFileHeaderPanel.SetText(
                MergetoolLocalization.GetString(MergetoolLocalization.Name.DstHeader),
                MergetoolLocalization.GetString(MergetoolLocalization.Name.DstHeaderTooltip));
            mDstFileHeaderPanel.SetProperties(contributors.Dst.FileInfo.SymbolicName, GetProperties(contributors.Dst));
        }

        /// <summary>
        /// Builds one line per present field in a fixed order: encoding name, descriptor file,
        /// branch, cset, owner and comment. Every line ends with a newline, including the last. For
        /// example, with only Branch "br" and Owner "ow" set, the result is "br\now\n". If no field
        /// is set, it returns an empty string.
        /// </summary>
        private static string GetProperties(SemanticContributorInfo contributorInfo)
        {
            StringBuilder result = new StringBuilder();

            if (contributorInfo.FileInfo.Encoding != null)
        	    result.AppendLine(contributorInfo.FileInfo.Encoding.EncodingName);

            if (!string.IsNullOrEmpty(contributorInfo.FileInfo.DescriptorFile))
                result.AppendLine(contributorInfo.FileInfo.DescriptorFile);

            if (!string.IsNullOrEmpty(contributorInfo.Branch))
                result.AppendLine(contributorInfo.Branch);

            if (!string.IsNullOrEmpty(contributorInfo.Cset))
                result.AppendLine(contributorInfo.Cset);

            if (!string.IsNullOrEmpty(contributorInfo.Owner))
                result.AppendLine(contributorInfo.Owner);

            if (!string.IsNullOrEmpty(contributorInfo.Comment))
                result.AppendLine(contributorInfo.Comment);

            return result.ToString();
        }

        private Grid BuildComponents(SemanticToolInfo toolInfo)
        {
            Grid result = new Grid();

            mSrcHeaderPanel = BuildSrcHeaderPanel();
            mBaseHeaderPanel = BuildBaseHeaderPanel();
            mDstHeaderPanel = BuildDstHeaderPanel();

            // The column layout is: 0 source, 1 a 40-unit gap, 2 base, 3 a 40-unit gap, 4
            // destination, and 5 a trailing column as wide as the theme's table header height. The
            // Auto columns size to their header content.
            mSrcHeaderColumn = new ColumnDefinition(GridLength.Auto);
            mSrcBaseSeparatorColumn = new ColumnDefinition(new GridLength(40));
            mBaseHeaderColumn = new ColumnDefinition(GridLength.Auto);
            mBaseDstSeparatorColumn = new ColumnDefinition(new GridLength(40));
            mDstHeaderColumn = new ColumnDefinition(GridLength.Auto);
            ColumnDefinition borderHeaderColumn =
                new ColumnDefinition(new GridLength(ThemeMetrics.GetMetric(ThemeMetrics.Name.TableHeaderHeight)));

            result.ColumnDefinitions.Add(mSrcHeaderColumn);
            result.ColumnDefinitions.Add(mSrcBaseSeparatorColumn);
            result.ColumnDefinitions.Add(mBaseHeaderColumn);
            result.ColumnDefinitions.Add(mBaseDstSeparatorColumn);
            result.ColumnDefinitions.Add(mDstHeaderColumn);
            result.ColumnDefinitions.Add(borderHeaderColumn);

            // These indices must match the column order above, and the odd-numbered columns stay
            // empty as gaps.
            Grid.SetColumn(mSrcHeaderPanel, 0);
            Grid.SetColumn(mBaseHeaderPanel, 2);
            Grid.SetColumn(mDstHeaderPanel, 4);

            result.Children.Add(mSrcHeaderPanel);
            result.Children.Add(mBaseHeaderPanel);
            result.Children.Add(mDstHeaderPanel);

            // Only the first ItemContributors entry is shown, so at least one entry is assumed.
            // This call has to come after the Build*HeaderPanel calls, because SetFileNames writes
            // into the file header panels they create.
            SetFileNames(toolInfo.ItemContributors[0]);

            return result;
        }

        private Panel BuildSrcHeaderPanel()
        {
            DockPanel result = new DockPanel();
            // Clipping keeps header content from drawing past its column when the column is
            // narrower than the content.
            result.ClipToBounds = true;

            mSrcFileHeaderPanel = new ContributorFileHeaderPanel("S");

            result.AddChildren(mSrcFileHeaderPanel);

            return result;
        }

        private Panel BuildDstHeaderPanel()
        {
            DockPanel result = new DockPanel();
            result.ClipToBounds = true;

            mDstFileHeaderPanel = new ContributorFileHeaderPanel("D");

            result.AddChildren(mDstFileHeaderPanel);

            return result;
        }

        private Panel BuildBaseHeaderPanel()
        {
            DockPanel result = new DockPanel();
            result.ClipToBounds = true;

            mBaseFileHeaderPanel = new ContributorFileHeaderPanel("B");

            result.AddChildren(mBaseFileHeaderPanel);

            return result;
        }

        /// <summary>
        /// These inner panels receive the text and colors. They are null until BuildComponents
        /// runs.
        /// </summary>
        ContributorFileHeaderPanel mSrcFileHeaderPanel;
        ContributorFileHeaderPanel mBaseFileHeaderPanel;
        ContributorFileHeaderPanel mDstFileHeaderPanel;

        Panel mSrcHeaderPanel;
        Panel mBaseHeaderPanel;
        Panel mDstHeaderPanel;

        ColumnDefinition mSrcHeaderColumn;
        ColumnDefinition mSrcBaseSeparatorColumn;
        ColumnDefinition mBaseHeaderColumn;
        ColumnDefinition mBaseDstSeparatorColumn;
        ColumnDefinition mDstHeaderColumn;

        /// <summary>
        /// Null until the first GetPanel call, and it serves as the built-once marker for the
        /// cached grid.
        /// </summary>
        Grid mContributorsHeaderPanel;
    }
}
