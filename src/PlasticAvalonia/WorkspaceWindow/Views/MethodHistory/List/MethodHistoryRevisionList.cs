/*
 * Holds all loaded revisions of a method, sorted newest first, plus a derived list of those that
 * pass two toolbar options and a text filter. The option states come from two Func<bool> callbacks
 * that are read again on each Filter call, so toggling an option only takes effect the next time
 * Filter runs. GetRevisions returns the most recent derived list. Filter replaces that list with a
 * new object instead of changing it in place.
 */
using System.Collections.Generic;

using Codice.CM.Common;
using PlasticGui;
using PlasticGui.Gluon;
using PlasticGui.WorkspaceWindow.MethodHistory;

namespace PlasticAvalonia.WorkspaceWindow.Views.MethodHistory.List
{
    public class MethodHistoryRevisionList
    {
        public MethodHistoryRevisionList(
            string wkPath,
            RepositorySpec repSpec,
            List<MethodHistoryRevision> revisions,
            System.Func<bool> isContainsMethodChecked,
            System.Func<bool> isMethodDiffChecked)
        {
            mWkPath = wkPath;
            mRepSpec = repSpec;
            mRevisions = revisions;
            mIsContainsMethodChecked = isContainsMethodChecked;
            mIsMethodDiffChecked = isMethodDiffChecked;

            // This sorts the caller's list in place, since mRevisions refers to the same object.
            // Ascending by Date followed by Reverse gives newest first; for example, dates 1, 3, 2
            // become 1, 2, 3 and then 3, 2, 1.
            revisions.Sort((x, y) => x.Date.CompareTo(y.Date));
            revisions.Reverse();

            // Filter runs once here with empty filter text and no columns, so GetRevisions returns
            // a list as soon as the object is built.
            Filter(new Filter(string.Empty), new List<string>());
        }

        public List<MethodHistoryRevision> GetRevisions()
        {
            return mFilteredRevisions;
        }

        public void Filter(Filter filter, List<string> columnNames)
        {
            List<MethodHistoryRevision> visibleRevisions = new List<MethodHistoryRevision>();

            foreach (MethodHistoryRevision revision in mRevisions)
            {
                if (IsVisible(revision))
                    visibleRevisions.Add(revision);
            }

            // An empty filter keeps every revision that passed the option checks.
            if (filter.IsEmpty)
            {
                mFilteredRevisions = visibleRevisions;
                return;
            }

            mFilteredRevisions = new List<MethodHistoryRevision>();

            foreach (MethodHistoryRevision revision in visibleRevisions)
            {
                // A filter without parameters passes when any column matches. A parameterized
                // filter passes only when every column passes.
                bool isMatch = filter.IsNonParameterizedFilter ?
                    IsFullMatch(revision, filter, columnNames) :
                    IsFilterParameterized(revision, filter, columnNames);

                if (isMatch)
                    mFilteredRevisions.Add(revision);
            }
        }

        bool IsVisible(MethodHistoryRevision rev)
        {
            // Don't filter the current revision

            if (rev.Status == MethodStatus.CurrentRevision)
                return true;

            // If contains method option is checked but the rev has no method to show -> Hide

            if (mIsContainsMethodChecked.Invoke() && rev.Method == null)
                return false;

            // If show only method diff option is checked but the rev has no changes -> Hide

            if (mIsMethodDiffChecked.Invoke() && 
                GetMethodStatus.HasStatus(rev.Status, MethodStatus.NoChanges))
                return false;

            // Show rev by default

            return true;
        }

        /// <summary>
        /// Returns true at the first matching column. With no column names it returns false.
        /// </summary>
        bool IsFullMatch(
            MethodHistoryRevision revision,
            Filter filter,
            IList<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                string columnText = MethodHistoryInfoView.GetColumnText(
                    mWkPath, mRepSpec, revision, columnName);

                if (filter.MatchFull(columnText))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns false at the first column that fails. With no column names it returns true.
        /// </summary>
        bool IsFilterParameterized(
            MethodHistoryRevision revision,
            Filter filter,
            IList<string> columnNames)
        {
            foreach (string columnName in columnNames)
            {
                string columnText = MethodHistoryInfoView.GetColumnText(
                    mWkPath, mRepSpec, revision, columnName);

                if (!filter.MatchParameter(columnText, columnName))
                    return false;
            }
            return true;
        }

        List<MethodHistoryRevision> mFilteredRevisions;

        readonly List<MethodHistoryRevision> mRevisions;
        readonly RepositorySpec mRepSpec;
        readonly string mWkPath; 
        readonly System.Func<bool> mIsContainsMethodChecked;
        readonly System.Func<bool> mIsMethodDiffChecked;
    }
}
