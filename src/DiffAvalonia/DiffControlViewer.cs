/*
 * Adds the big-file gate, the semantic outline and semantic navigation to the diff control.
 * ShowData calls ShowBigFileMessageIfNeeded first. When the checker reports a big diff, the
 * editors are hidden behind a message panel. Its button downloads the files, sets a one-shot
 * acceptance flag and calls ShowData again. ShowSemanticOutline computes semantic differences only
 * when they are enabled and both files exist on disk, and gives them to the outline panel. That
 * panel navigates back through ISemanticDifferencesNavigator, which positions each editor
 * separately.
 */
using System.IO;
using System.Linq;

using Avalonia.Controls;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;
using Codice.Tree;

using DiffAvalonia.Semantic.Outline;
using PlasticAvalonia.Diff;
using XDiffGui;

namespace DiffAvalonia
{
    internal partial class DiffControl : IBigFilePanelListener, ISemanticDifferencesNavigator
    {
        internal BigFileMessagePanel BigFileMessagePanel { get { return mBigFileMessagePanel; } }

        internal void SetBigFileDownloader(IBigFileDownloader bigFileDownloader)
        {
            mBigFileDownloader = bigFileDownloader;
        }

        internal void SetBigFileChecker(IBigFileChecker bigFileChecker)
        {
            mBigFileChecker = bigFileChecker;
        }

        internal void SetRunAfterSetDifferencesInfo(IRunAfterSetDifferencesInfo runAfterSetDifferencesInfo)
        {
            mRunAfterSetDifferencesInfo = runAfterSetDifferencesInfo;
        }

        internal void ShowVisualMultiFileDifferences(SemanticDiffInfo multiFileDiffs)
        {
            // Lists each semantic difference as its declaration's full name followed by its
            // description, one per line, in the message panel.
            mMessagePanel.HandleMessage(string.Join("\n", multiFileDiffs.DiffResult.Differences.Select(
                difference => string.Format("{0} {1}", difference.Declaration.FullName, difference.Description))));
        }

        internal void GoToLineOnLeftTextView(int line)
        {
            // Converts the zero-based line to AvaloniaEdit's one-based numbering.
            mSrcPanel.TextEditor.TextArea.SetLineOnTop(line + 1);
        }

        internal void GoToLineOnRightTextView(int line)
        {
            mDstPanel.TextEditor.TextArea.SetLineOnTop(line + 1);
        }

        void ISemanticDifferencesNavigator.GoToDifference(Difference difference, string fileIdentifier)
        {
            // The left-hand location comes from the base declaration of a changed item or the
            // declaration of a deleted one. Other differences have no left location, so the left
            // editor stays put.
            Declaration src = (difference as DiffChanged)?.BaseDeclaration ??
                (difference.Type == DifferenceType.DELETED ? difference.Declaration : null);

            // Both editors are positioned explicitly here, so scroll mirroring is suspended to
            // keep either from overriding the other.
            mbSyncingScroll = true;

            if (src != null)
                GoToLineOnLeftTextView(src.LocationSpan.StartLine - 1);

            if (difference.Type != DifferenceType.DELETED)
                GoToLineOnRightTextView(difference.Declaration.LocationSpan.StartLine - 1);

            mbSyncingScroll = false;
        }

        void IBigFilePanelListener.OnCalculateDifferencesButtonClick()
        {
            mBigFileDownloader?.DownloadFiles(mData, null);
            // The flag is consumed by the ShowData call right below, so the big-file check is
            // bypassed exactly once.
            mbBigFileAccepted = true;
            ShowData(mData);
        }

        bool ShowBigFileMessageIfNeeded(DiffViewerData data)
        {
            // The acceptance flag is read and then cleared, so a later ShowData with new data is
            // checked again.
            bool bIsBigFile = mBigFileChecker != null && !mbBigFileAccepted &&
                BigFileDiffCalculator.IsBigFileDiff(data, mBigFileDownloader, mBigFileChecker);
            mbBigFileAccepted = false;

            // The message panel is created on the first big file and reused after that.
            if (bIsBigFile && mBigFileMessagePanel == null)
            {
                mBigFileMessagePanel = new BigFileMessagePanel(this, true);
                mEditorsArea.Children.Add(mBigFileMessagePanel);
            }

            if (mBigFileMessagePanel != null)
                mBigFileMessagePanel.IsVisible = bIsBigFile;

            // Children[0] is the editors grid; it is hidden while the big-file message is shown.
            mEditorsArea.Children[0].IsVisible = !bIsBigFile;

            if (bIsBigFile)
                mBigFileMessagePanel.UpdateDisplayData(BigFileDisplayData.Build(data, mBigFileDownloader));

            return bIsBigFile;
        }

        void ShowSemanticOutline(DiffViewerData data)
        {
            // The semantic outline is used only when enabled and both sides are real files on
            // disk; otherwise the panel is hidden.
            SemanticDiffInfo info = mbUseSemanticDiff && File.Exists(data.Left.File) && File.Exists(data.Right.File) ?
                SemanticDiffCalculator.ForFiles(data.Left.File, data.Right.File, data.Right.Encoding) : null;

            if (info == null)
            {
                mSemanticOutlinePanel.HidePanel();
                return;
            }

            mMultiFileSemanticDiffInfoUpdater?.UpdateSemanticDiffInfo(info);
            // Old differences are cleared before the new ones are set and the panel is shown.
            mSemanticOutlinePanel.ClearDifferencesInfo();
            mSemanticOutlinePanel.SetDifferencesInfo(info);
            mSemanticOutlinePanel.ShowPanel();
        }

        Grid BuildOutlineGrid(Control sides)
        {
            // The outline column and the splitter column start at zero width with the splitter
            // hidden; both column definitions are handed to the outline panel.
            Grid result = new Grid { ColumnDefinitions = new ColumnDefinitions("0,0,*") };
            GridSplitter splitter = ControlBuilder.Splitters.CreateVerticalSplitter();
            splitter.IsVisible = false;

            mSemanticOutlinePanel = new SemanticOutlinePanel(
                result.ColumnDefinitions[0], result.ColumnDefinitions[1], splitter, this);

            Grid.SetColumn(splitter, 1);
            Grid.SetColumn(sides, 2);
            result.Children.AddRange(new Control[] { mSemanticOutlinePanel, splitter, sides });
            return result;
        }

        Panel mEditorsArea;
        SemanticOutlinePanel mSemanticOutlinePanel;
        BigFileMessagePanel mBigFileMessagePanel;
        IBigFileDownloader mBigFileDownloader;
        IBigFileChecker mBigFileChecker;
        IRunAfterSetDifferencesInfo mRunAfterSetDifferencesInfo;
        bool mbBigFileAccepted;

        readonly IMultiFileSemanticDiffInfoUpdater mMultiFileSemanticDiffInfoUpdater;
        readonly bool mbUseSemanticDiff;
    }
}
