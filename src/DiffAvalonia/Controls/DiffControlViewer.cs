using System.Linq;

using Avalonia.Controls;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;
using Codice.CM.SemanticMerge;

using PlasticAvalonia.Diff;
using XDiffGui;

namespace DiffAvalonia
{
    internal partial class DiffControl : IBigFilePanelListener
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
            mMessagePanel.HandleMessage(string.Join("\n", multiFileDiffs.DiffResult.Differences.Select(
                difference => string.Format("{0} {1}", difference.Declaration.FullName, difference.Description))));
        }

        internal void GoToLineOnLeftTextView(int line)
        {
            mSrcPanel.TextEditor.TextArea.SetLineOnTop(line + 1);
        }

        internal void GoToLineOnRightTextView(int line)
        {
            mDstPanel.TextEditor.TextArea.SetLineOnTop(line + 1);
        }

        void IBigFilePanelListener.OnCalculateDifferencesButtonClick()
        {
            mBigFileDownloader?.DownloadFiles(mData, null);
            mbBigFileAccepted = true;
            ShowData(mData);
        }

        bool ShowBigFileMessageIfNeeded(DiffViewerData data)
        {
            bool bIsBigFile = mBigFileChecker != null && !mbBigFileAccepted &&
                BigFileDiffCalculator.IsBigFileDiff(data, mBigFileDownloader, mBigFileChecker);
            mbBigFileAccepted = false;

            if (bIsBigFile && mBigFileMessagePanel == null)
            {
                mBigFileMessagePanel = new BigFileMessagePanel(this, true);
                mEditorsArea.Children.Add(mBigFileMessagePanel);
            }

            if (mBigFileMessagePanel != null)
                mBigFileMessagePanel.IsVisible = bIsBigFile;

            mEditorsArea.Children[0].IsVisible = !bIsBigFile;

            if (bIsBigFile)
                mBigFileMessagePanel.UpdateDisplayData(BigFileDisplayData.Build(data, mBigFileDownloader));

            return bIsBigFile;
        }

        Panel mEditorsArea;
        BigFileMessagePanel mBigFileMessagePanel;
        IBigFileDownloader mBigFileDownloader;
        IBigFileChecker mBigFileChecker;
        IRunAfterSetDifferencesInfo mRunAfterSetDifferencesInfo;
        bool mbBigFileAccepted;
    }
}
