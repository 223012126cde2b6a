// Stand-in for PlasticGui's find in files: searches the revisions of a diff's entries for a term on a background thread, reporting progress and the lines found.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using Codice.Client.BaseCommands.Differences;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Gui;
using Codice.CM.Common;

using PlasticGui.WorkspaceWindow.FindInFiles.GetFiles;

namespace PlasticGui.WorkspaceWindow.FindInFiles
{
    public class FindInFilesOperation
    {
        public interface IFindInFilesResults
        {
            void FindStarted(FindInFilesOptions options);
            void UpdateStatus(FindStatus status);
            void FindFinished(CodeReviewFindResults results, FindStatus status);
            void FindCanceled(CodeReviewFindResults results);
        }

        public class FindStatus
        {
            public int MatchingLineCount { get; set; }
            public int MatchingFileCount { get; set; }
            public int CurrentFileIndex { get; set; }
            public int TotalFiles { get; set; }
            public string CurrentPath { get; set; }
        }

        public void StartOperation(
            IGetDiffViewEntries diffViewEntries,
            FindInFilesOptions options,
            DiffViewManager diffViewManager,
            IFindInFilesResults results)
        {
            FindRun run = new FindRun(GetEntries(diffViewEntries, options), options, diffViewManager);
            mRun = run;

            results.FindStarted(options);

            IPlasticTimer timer = ThreadWaiter.GetTimer(
                UPDATE_STATUS_INTERVAL_MS, () => results.UpdateStatus(run.GetStatus()));
            timer.Start();

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                run.Find,
                () => EndRun(run, waiter, timer, results));
        }

        public Task StopOperation()
        {
            if (mRun == null)
                return Task.CompletedTask;

            mRun.Cancel();
            return mRun.Ended.Task;
        }

        public void Dispose()
        {
            StopOperation();
        }

        void EndRun(FindRun run, IThreadWaiter waiter, IPlasticTimer timer, IFindInFilesResults results)
        {
            timer.Stop();

            if (mRun == run)
                mRun = null;

            try
            {
                if (waiter.Exception != null)
                    ExceptionsHandler.HandleException(waiter.Exception);
                else if (run.IsCanceled)
                    results.FindCanceled(run.Results);
                else
                    results.FindFinished(run.Results, run.GetStatus());
            }
            finally
            {
                run.Ended.SetResult();
            }
        }

        static List<DiffViewEntry> GetEntries(IGetDiffViewEntries diffViewEntries, FindInFilesOptions options)
        {
            List<DiffViewEntry> all = diffViewEntries.GetAllEntries() ?? new List<DiffViewEntry>();
            List<DiffViewEntry> visible = diffViewEntries.GetVisibleEntries() ?? new List<DiffViewEntry>();

            IEnumerable<DiffViewEntry> result = all;

            if (options.TargetRevision == EnumTargetRevision.OnlyRevisionsInCurrentView)
                result = visible;
            else if (options.TargetRevision == EnumTargetRevision.OnlyRevisionsNotInCurrentView)
                result = all.Except(visible);

            return result.Where(entry => IsTargetFile(entry, options)).ToList();
        }

        static bool IsTargetFile(DiffViewEntry entry, FindInFilesOptions options)
        {
            if (options.HasExtensionFilter && !options.Extensions.Contains(
                    Path.GetExtension(entry.Path), StringComparer.OrdinalIgnoreCase))
                return false;

            if (options.TargetFiles == EnumTargetFiles.AlreadyTracked)
                return entry.Left != null;

            if (options.TargetFiles == EnumTargetFiles.OnlyLocallyChanged)
                return entry.Right != null && entry.Right.bLocalData;

            return true;
        }

        class FindRun
        {
            internal TaskCompletionSource Ended { get { return mEnded; } }
            internal CodeReviewFindResults Results { get { return mResults; } }
            internal bool IsCanceled { get { return mbIsCanceled; } }

            internal FindRun(
                List<DiffViewEntry> entries, FindInFilesOptions options, DiffViewManager diffViewManager)
            {
                mEntries = entries;
                mOptions = options;
                mDiffViewManager = diffViewManager;
                mStatus.TotalFiles = entries.Count;
            }

            internal void Cancel()
            {
                mbIsCanceled = true;
            }

            internal FindStatus GetStatus()
            {
                lock (mStatus)
                {
                    return new FindStatus
                    {
                        MatchingLineCount = mStatus.MatchingLineCount,
                        MatchingFileCount = mStatus.MatchingFileCount,
                        CurrentFileIndex = mStatus.CurrentFileIndex,
                        TotalFiles = mStatus.TotalFiles,
                        CurrentPath = mStatus.CurrentPath
                    };
                }
            }

            internal void Find()
            {
                for (int i = 0; i < mEntries.Count && !IsCanceled; i++)
                {
                    lock (mStatus)
                    {
                        mStatus.CurrentFileIndex = i + 1;
                        mStatus.CurrentPath = mEntries[i].Path;
                    }

                    FindInSide(mEntries[i], mEntries[i].Left,
                        FindResultType.SourceChange, mResults.SourceFindResults);
                    FindInSide(mEntries[i], mEntries[i].Right,
                        FindResultType.DestinationChange, mResults.DestinationFindResults);
                }
            }

            void FindInSide(
                DiffViewEntry entry, CodeReviewData side, FindResultType type, List<FindInFileResult> results)
            {
                if (side == null)
                    return;

                string text = mDiffViewManager.GetText(entry.Path, side);

                if (text == null)
                    return;

                List<FindInFileResult> found = FindInText(entry, type, text);

                lock (mStatus)
                {
                    results.AddRange(found);
                    mStatus.MatchingLineCount += found.Count;
                    mStatus.MatchingFileCount += found.Count > 0 ? 1 : 0;
                }
            }

            List<FindInFileResult> FindInText(DiffViewEntry entry, FindResultType type, string text)
            {
                List<FindInFileResult> result = new List<FindInFileResult>();
                string[] lines = text.Split('\n');
                StringComparison comparison = mOptions.IsMatchCase ?
                    StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

                for (int i = 0; i < lines.Length && !IsCanceled; i++)
                {
                    int column = lines[i].IndexOf(mOptions.SearchTerm, comparison);

                    if (column < 0)
                        continue;

                    result.Add(new FindInFileResult
                    {
                        Entry = entry,
                        Path = entry.Path,
                        Type = type,
                        Line = lines[i].TrimEnd('\r'),
                        Match = new FindInFileMatch
                        {
                            Line = i + 1,
                            StartColumn = column,
                            EndColumn = column + mOptions.SearchTerm.Length
                        }
                    });
                }

                return result;
            }

            volatile bool mbIsCanceled;

            readonly TaskCompletionSource mEnded = new TaskCompletionSource();
            readonly CodeReviewFindResults mResults = new CodeReviewFindResults();
            readonly FindStatus mStatus = new FindStatus();
            readonly List<DiffViewEntry> mEntries;
            readonly FindInFilesOptions mOptions;
            readonly DiffViewManager mDiffViewManager;
        }

        FindRun mRun;

        const int UPDATE_STATUS_INTERVAL_MS = 200;
    }
}
