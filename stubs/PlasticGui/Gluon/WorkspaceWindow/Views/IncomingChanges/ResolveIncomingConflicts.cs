// Stand-in for Gluon's incoming changes merge: a file conflict kept as source (the branch head's content) or as
// workspace, or merged by the merge tool on temporary files of its base, incoming and workspace contents; a solved
// conflict's base moves to the branch head, so its file is then a plain local change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.Client.Commands;
using Codice.CM.Common;
using Codice.CM.SemanticMerge;
using Codice.LocalStore;
using Codice.Tree;

namespace PlasticGui.Gluon.WorkspaceWindow.Views.IncomingChanges
{
    public static class ResolveIncomingConflicts
    {
        public static List<string> Run(
            WorkspaceInfo wkInfo,
            string branchName,
            MergeContributorType contributorType,
            IToolLauncher toolLauncher,
            List<IncomingChangeInfo> conflicts)
        {
            List<string> result = conflicts
                .Where(conflict => Resolve(wkInfo, contributorType, toolLauncher, conflict))
                .Select(conflict => conflict.GetPath())
                .ToList();

            Store.Open().UpdateItemsBase(wkInfo, branchName, result);
            return result;
        }

        static bool Resolve(
            WorkspaceInfo wkInfo,
            MergeContributorType contributorType,
            IToolLauncher toolLauncher,
            IncomingChangeInfo conflict)
        {
            Store store = Store.Open();
            RepositorySpec repSpec = store.GetRepositorySpec(wkInfo);
            string wkPath = Path.Combine(wkInfo.ClientPath, conflict.GetPath().TrimStart('/'));
            byte[] incoming = store.GetContent(repSpec, store.GetBranchHead(wkInfo).ChangesetId, conflict.GetPath());

            if (contributorType == MergeContributorType.Destination)
                return true;

            if (contributorType == MergeContributorType.Source)
                return Write(wkPath, incoming);

            if (incoming == null || !File.Exists(wkPath) || toolLauncher == null)
                return false;

            return Merge(wkPath, conflict, store.GetRevisionContent(repSpec, conflict.GetBaseRevision().Id),
                incoming, toolLauncher);
        }

        static bool Merge(
            string wkPath, IncomingChangeInfo conflict, byte[] baseContent, byte[] incoming, IToolLauncher toolLauncher)
        {
            string tempDir = Path.Combine(Path.GetTempPath(), "gluon-merge-" + Guid.NewGuid().ToString("N"));
            string name = Path.GetFileName(wkPath);
            string result = Path.Combine(tempDir, name);
            byte[] workspace = File.ReadAllBytes(wkPath);

            try
            {
                string arguments = string.Format(
                    "\"-b={0}\" \"-bn={1}\" \"-s={2}\" \"-sn={3}\" \"-d={4}\" \"-dn={5}\" \"-r={6}\"",
                    Save(tempDir, "base", name, baseContent), RevisionName(conflict, conflict.GetBaseRevision()),
                    Save(tempDir, "incoming", name, incoming), RevisionName(conflict, conflict.GetRevision()),
                    Save(tempDir, "workspace", name, workspace), conflict.GetPath(), result);

                bool bIsBinary = new[] { baseContent, incoming, workspace }.Any(
                    content => Array.IndexOf(content, (byte)0) >= 0);
                string tool = bIsBinary ? BINARY_MERGE_TOOL : string.Empty;

                if (!toolLauncher.Launch(tool, arguments, SemanticExtension(name)) || !File.Exists(result))
                    return false;

                return Write(wkPath, File.ReadAllBytes(result));
            }
            finally
            {
                Directory.Delete(tempDir, true);
            }
        }

        static string SemanticExtension(string name)
        {
            LanguageInfo language = LanguageInfo.GetLanguageInfo(name);
            return language.Language == Language.Unknown ? string.Empty : language.Extension;
        }

        static bool Write(string path, byte[] content)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));

            if (content == null)
                File.Delete(path);
            else
                File.WriteAllBytes(path, content);

            return true;
        }

        static string Save(string tempDir, string contributor, string name, byte[] content)
        {
            string result = Path.Combine(tempDir, contributor, name);
            Directory.CreateDirectory(Path.GetDirectoryName(result));
            File.WriteAllBytes(result, content);
            return result;
        }

        static string RevisionName(IncomingChangeInfo conflict, RevisionInfo revision)
        {
            return string.Format("{0}#cs:{1}", conflict.GetPath(), revision.Changeset);
        }

        const string BINARY_MERGE_TOOL = "binmerge";
    }
}
