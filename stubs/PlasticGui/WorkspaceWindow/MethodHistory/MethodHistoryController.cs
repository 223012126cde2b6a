// Stand-in for PlasticGui's method history controller: calculates a method's history off the UI thread (the method
// history calculator over the store), hands the revisions out in batches ("load more"), finds a revision's parent,
// and builds the diff of the method (or the whole file) between a revision and its parent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Codice.CM.Client.Differences.Graphic;
using Codice.CM.Common;
using Codice.CM.SemanticMerge;
using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.MethodHistory
{
    public class MethodHistoryController
    {
        public class ViewInfo
        {
            public WorkspaceInfo WkInfo { get; }
            public string FileName { get; }
            public string Path { get; }
            public RepositorySpec RepSpec { get; }
            public RevisionInfo RevInfo { get; }
            public int LineNumber { get; }
            public int ColumnNumber { get; }
            public bool IsCheckedOut { get; }

            public ViewInfo(
                WorkspaceInfo wkInfo,
                string fileName,
                string path,
                RepositorySpec repSpec,
                RevisionInfo revInfo,
                int lineNumber,
                int columnNumber,
                bool bIsCheckedOut)
            {
                WkInfo = wkInfo;
                FileName = fileName;
                Path = path;
                RepSpec = repSpec;
                RevInfo = revInfo;
                LineNumber = lineNumber;
                ColumnNumber = columnNumber;
                IsCheckedOut = bIsCheckedOut;
            }
        }

        public string DeclarationName { get { return mDeclarationName; } }
        public int TotalRevs { get { lock (mLock) return mAll.Count; } }
        public Exception Exception { get { lock (mLock) return mException; } }

        public void Initialize(ViewInfo viewInfo)
        {
            mViewInfo = viewInfo;
            mDeclarationName = MethodHistoryCalculator.GetMethodName(
                viewInfo.RepSpec, viewInfo.RevInfo, viewInfo.FileName, viewInfo.LineNumber);
        }

        public void Refresh()
        {
            lock (mLock)
            {
                mbCompleted = false;
                mDelivered = 0;
                mPrepared = null;
                mException = null;
            }

            Task.Run(Calculate);
        }

        public List<MethodHistoryRevision> GetPreparedRevisions()
        {
            lock (mLock)
            {
                List<MethodHistoryRevision> result = mPrepared;
                mPrepared = null;
                return result;
            }
        }

        public void PrepareRevisions()
        {
            lock (mLock)
            {
                mPrepared = mAll.Skip(mDelivered).Take(BATCH_SIZE).ToList();
                mDelivered += mPrepared.Count;
            }
        }

        public bool HasCompleted()
        {
            lock (mLock)
                return mbCompleted;
        }

        public bool HasFinished()
        {
            lock (mLock)
                return mbCompleted && mDelivered >= mAll.Count;
        }

        public MethodHistoryRevision GetParent(MethodHistoryRevision revision)
        {
            lock (mLock)
                return mAll.FirstOrDefault(candidate => candidate.Revision.Id == revision.Revision.ParentId);
        }

        public bool IsRevisionReady(MethodHistoryRevision revision, bool bIsRevision, bool bFullFileDifferences)
        {
            return revision != null && GetContent(revision) != null;
        }

        public DiffViewerData GetDiffInfo(
            MethodHistoryRevision revision,
            MethodHistoryRevision parent,
            bool bFullFileDifferences,
            string localPath,
            string methodName)
        {
            string extension = System.IO.Path.GetExtension(localPath);

            DiffViewerData result = new DiffViewerData();
            result.Left = BuildEntry(parent, bFullFileDifferences, methodName, extension);
            result.Right = BuildEntry(revision, bFullFileDifferences, methodName, extension);
            result.Extension = extension;
            result.DeleteLeftFile = true;
            result.DeleteRightFile = true;
            return result;
        }

        public void Dispose()
        {
            lock (mLock)
                mPrepared = null;
        }

        void Calculate()
        {
            try
            {
                List<MethodHistoryRevision> all = MethodHistoryCalculator.Calculate(
                    mViewInfo.RepSpec, mViewInfo.RevInfo, mViewInfo.FileName, mViewInfo.LineNumber);

                lock (mLock)
                    mAll = all;

                PrepareRevisions();
            }
            catch (Exception ex)
            {
                lock (mLock)
                    mException = ex;
            }

            lock (mLock)
                mbCompleted = true;
        }

        EntryData BuildEntry(MethodHistoryRevision revision, bool bFullFile, string methodName, string extension)
        {
            EntryData result = new EntryData();
            result.Content = GetText(revision, bFullFile);
            result.SymbolicName = revision == null ?
                methodName : string.Format("{0} cs:{1}", methodName, revision.Changeset);
            result.File = TmpFSHelper.GetTmpFilePathWithExtension(extension);
            File.WriteAllText(result.File, result.Content);
            return result;
        }

        string GetText(MethodHistoryRevision revision, bool bFullFile)
        {
            if (revision == null)
                return string.Empty;

            return bFullFile ?
                Encoding.UTF8.GetString(GetContent(revision)) : revision.Method?.GetText() ?? string.Empty;
        }

        byte[] GetContent(MethodHistoryRevision revision)
        {
            return Store.Open().GetRevisionContent(mViewInfo.RepSpec, revision.Revision.Id);
        }

        ViewInfo mViewInfo;
        string mDeclarationName;
        List<MethodHistoryRevision> mAll = new List<MethodHistoryRevision>();
        List<MethodHistoryRevision> mPrepared;
        int mDelivered;
        bool mbCompleted;
        Exception mException;

        readonly object mLock = new object();

        const int BATCH_SIZE = 20;
    }
}
