// Stand-in for the Codice differences manager: the text of either side of a diff entry, the workspace file or the
// revision's content in the local store; the big-file checker and downloader that its diff viewer shares.
using System;
using System.IO;

using Codice.CM.Client.Differences;
using Codice.CM.Client.Gui;
using Codice.CM.Common;
using Codice.LocalStore;

namespace Codice.Client.BaseCommands.Differences
{
    public class DiffViewManager
    {
        public IBigFileDownloader BigFileDownloader { get; } = new BigFileDownloader();
        public IBigFileChecker BigFileChecker { get; }

        public DiffViewManager(
            WorkspaceInfo wkInfo,
            BranchResolver brResolver = null,
            IBigFileChecker bigFileChecker = null,
            object previewGenerator = null)
        {
            mWkInfo = wkInfo;
            BigFileChecker = bigFileChecker ?? new BigFileChecker();
        }

        public string GetText(string path, CodeReviewData side)
        {
            byte[] content = side.bLocalData ?
                ReadWorkspaceFile(path) :
                Store.Open().GetContent(side.Mount, side.Revision.Changeset, path);

            if (content == null || Array.IndexOf(content, (byte)0) >= 0)
                return null;

            using (StreamReader reader = new StreamReader(new MemoryStream(content), true))
                return reader.ReadToEnd();
        }

        byte[] ReadWorkspaceFile(string path)
        {
            string fullPath = Path.Combine(mWkInfo.ClientPath, path.TrimStart('/'));
            return File.Exists(fullPath) ? File.ReadAllBytes(fullPath) : null;
        }

        readonly WorkspaceInfo mWkInfo;
    }
}
