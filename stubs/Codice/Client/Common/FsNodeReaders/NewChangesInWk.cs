// Stand-in for the client library's workspace change watch: tells whether the files of a workspace folder changed since the last look.
using System;
using System.IO;
using System.Linq;

using Codice.CM.Common;

namespace Codice.Client.Common.FsNodeReaders
{
    public interface INewChangesInWk
    {
        bool Detected();
    }

    public interface IIsRelevantNewChange
    {
        bool IsRelevant(string path);
    }

    public class BuildWorkspacekIsRelevantNewChange : IIsRelevantNewChange
    {
        bool IIsRelevantNewChange.IsRelevant(string path)
        {
            return !path.Split(Path.DirectorySeparatorChar).Contains(".plastic");
        }
    }

    public class NewChangesInWk : INewChangesInWk
    {
        public static NewChangesInWk Build(WorkspaceInfo wkInfo, IIsRelevantNewChange isRelevantNewChange)
        {
            return new NewChangesInWk(wkInfo, isRelevantNewChange);
        }

        NewChangesInWk(WorkspaceInfo wkInfo, IIsRelevantNewChange isRelevantNewChange)
        {
            mWkInfo = wkInfo;
            mIsRelevantNewChange = isRelevantNewChange;
        }

        bool INewChangesInWk.Detected()
        {
            long stamp = CalculateStamp();
            bool result = stamp != mLastStamp;
            mLastStamp = stamp;
            return result;
        }

        long CalculateStamp()
        {
            if (!Directory.Exists(mWkInfo.ClientPath))
                return 0;

            long stamp = 17;

            foreach (string path in Directory.EnumerateFileSystemEntries(
                mWkInfo.ClientPath, "*", SearchOption.AllDirectories))
            {
                if (!mIsRelevantNewChange.IsRelevant(path))
                    continue;

                stamp = unchecked(stamp * 31 + path.GetHashCode() + File.GetLastWriteTimeUtc(path).Ticks);
            }

            return stamp;
        }

        readonly WorkspaceInfo mWkInfo;
        readonly IIsRelevantNewChange mIsRelevantNewChange;
        long mLastStamp = long.MinValue;
    }
}
