// Stand-in for PlasticGui's undelete view logic: the "find removed" query's owner and date conditions, the menu's
// operations, and the restore of a removed file's last content to its workspace path or a chosen one.
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;

using Codice.Client.Common.Threading;
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.Gluon.Undelete
{
    public static class DeletedItems
    {
        public static PlasticLocalization.Name GetOwnerFromDefaultQuery(string query)
        {
            return mOwnerCondition.IsMatch(query ?? string.Empty) ?
                PlasticLocalization.Name.UndeleteOwner : PlasticLocalization.Name.UndeleteOwnerEveryone;
        }

        public static DateTime? GetDateTimeFromDefaultQuery(string query)
        {
            Match match = mDateCondition.Match(query ?? string.Empty);

            if (!match.Success)
                return null;

            return DateTime.ParseExact(match.Groups["date"].Value, DATE_FORMAT, CultureInfo.InvariantCulture);
        }

        public static string BuildQuery(string owner, DateTime? since)
        {
            string result = FIND_REMOVED;
            string separator = " where ";

            if (owner == PlasticLocalization.GetString(PlasticLocalization.Name.UndeleteOwner))
            {
                result += separator + "owner = 'me'";
                separator = " and ";
            }

            if (since.HasValue)
                result += separator + "date >= '" + since.Value.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) + "'";

            return result;
        }

        public const string FIND_REMOVED = "find removed";
        public const string DATE_FORMAT = "yyyy-MM-dd";

        static readonly Regex mOwnerCondition = new Regex(@"owner\s*=\s*'me'", RegexOptions.IgnoreCase);
        static readonly Regex mDateCondition = new Regex(@"date\s*>=\s*'(?<date>[\d-]+)'", RegexOptions.IgnoreCase);
    }

    public static class UndeleteMenu
    {
        [Flags]
        public enum Operations
        {
            None = 0,
            Undelete = 1 << 0,
            UndeleteToThisPath = 1 << 1
        }

        public interface IOperations
        {
            SelectedGroupInfo GetSelectedGroupInfo();
            void Undelete();
            void UndeleteToThisPath();
        }

        public class SelectedGroupInfo
        {
            public bool IsUndeleteSelection { get; set; }
            public int SelectedCount { get; set; }
        }

        public static Operations GetAvailableOperations(SelectedGroupInfo info)
        {
            if (!info.IsUndeleteSelection || info.SelectedCount != 1)
                return Operations.None;

            return Operations.Undelete | Operations.UndeleteToThisPath;
        }
    }

    public static class UndeleteOperation
    {
        public static string GetRestorePath(WorkspaceInfo wkInfo, RemovedRealizationInfo deletedItem)
        {
            return Path.Combine(wkInfo.ClientPath, deletedItem.CmPath.TrimStart('/'));
        }

        public static void Undelete(
            RepositorySpec repSpec,
            RemovedRealizationInfo deletedItem,
            string restorePath,
            Action<string> showProgress,
            Action hideProgress,
            Action<Exception> exceptionAction,
            Action okAction)
        {
            showProgress(PlasticLocalization.GetString(PlasticLocalization.Name.Undelete));

            IThreadWaiter waiter = ThreadWaiter.GetWaiter();

            waiter.Execute(
                () => Restore(repSpec, deletedItem, restorePath),
                () =>
                {
                    hideProgress();

                    if (waiter.Exception != null)
                    {
                        exceptionAction(waiter.Exception);
                        return;
                    }

                    okAction();
                });
        }

        static void Restore(RepositorySpec repSpec, RemovedRealizationInfo deletedItem, string restorePath)
        {
            if (File.Exists(restorePath))
                throw new IOException(string.Format("The file '{0}' already exists.", restorePath));

            Store store = Store.Open();
            long changesetId = store.GetChangeset(repSpec, deletedItem.DirRev.Changeset).ParentId;

            Directory.CreateDirectory(Path.GetDirectoryName(restorePath));
            File.WriteAllBytes(restorePath, store.GetContent(repSpec, changesetId, deletedItem.CmPath));
        }
    }
}
