// Stand-in for PlasticGui's locks view logic: the locks of a repository as the list shows them, filtered by their text.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.LocalStore;

namespace PlasticGui.WorkspaceWindow.Locks
{
    public class LockInfo
    {
        public string Path { get; }
        public string Owner { get; }
        public string Workspace { get; }
        public DateTime LocalTimeStamp { get; }
        public LockStatus Status { get { return LockStatus.Locked; } }

        public LockInfo(LockData data)
        {
            Path = data.Path;
            Owner = data.Owner;
            Workspace = data.Workspace;
            LocalTimeStamp = data.UtcTimeStamp.ToLocalTime();
        }

        public enum LockStatus
        {
            Locked
        }
    }

    public class LockInfoList
    {
        public LockInfoList(IEnumerable<LockInfo> locks)
        {
            mLocks = locks.OrderBy(info => info.Path, StringComparer.Ordinal).ToList();
            mShownLocks = mLocks;
        }

        public void Filter(Filter filter)
        {
            mShownLocks = mLocks.Where(info => filter == null || filter.IsEmpty ||
                filter.MatchFull(info.Path) || filter.MatchFull(info.Owner) || filter.MatchFull(info.Workspace))
                .ToList();
        }

        public List<LockInfo> GetLocks()
        {
            return mShownLocks;
        }

        public static bool AreLockInfosEqual(LockInfo x, LockInfo y)
        {
            return x.Path == y.Path && x.Owner == y.Owner;
        }

        readonly List<LockInfo> mLocks;
        List<LockInfo> mShownLocks;
    }
}
