/*
 * Looks for C# declarations moved between files in a diff. Each changed .cs file's left and right
 * texts go through the semantic calculator to collect added and deleted declarations. Then each
 * ordered pair of different files is checked for declarations deleted in one and added under the
 * same full name in the other, and each pair with matches becomes a named refactor group. The
 * search runs in a ThreadWaiter. When groups are found, a notification offers a button that passes
 * them to the listener, and the groups are kept so a category header can be mapped back to its
 * semantic diff.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using Avalonia.Interactivity;

using Codice.Client.BaseCommands.Differences;
using Codice.Client.Commands;
using Codice.Client.Common.Threading;
using Codice.CM.Client.Differences;
using Codice.CM.SemanticMerge;
using Codice.Tree;

using PlasticGui;
using PlasticGui.Diff.Semantic;
using PlasticGui.WorkspaceWindow.Diff;

using PlasticAvalonia.Ui;

namespace PlasticAvalonia.Diff.Semantic
{
    internal interface IAnalyzeRefactorsListener
    {
        void AnalyzeRefactors();
        void ToggleRefactors(List<RefactorGroup> refactorGroups);
    }

    internal class AnalyzeRefactors
    {
        internal AnalyzeRefactors(IAnalyzeRefactorsListener listener)
        {
            mListener = listener;
        }

        internal void Launch(
            DiffViewDifferencesSet differencesSet,
            IDiffViewDataProvider dataProvider,
            IBigFileChecker bigFileChecker,
            object previewGenerator,
            Encoding encoding,
            NotificationPanel notificationPanel,
            NotifyStatusBar notifyStatusBar,
            bool enableToggleButton)
        {
            List<RefactorGroup> groups = null;
            IThreadWaiter waiter = ThreadWaiter.GetWaiter();
            waiter.Execute(
                delegate { groups = FindRefactors(differencesSet, dataProvider, bigFileChecker, encoding); },
                delegate
                {
                    // On failure or no matches nothing is shown, and the groups from a previous
                    // run stay in place. The exception check comes first, so groups, still null
                    // after a throw, is never read.
                    if (waiter.Exception != null || groups.Count == 0)
                        return;

                    mGroups = groups;
                    notificationPanel.ShowInfo(
                        PlasticLocalization.GetString(PlasticLocalization.Name.RefactorsFoundNotification, groups.Count),
                        PlasticLocalization.GetString(PlasticLocalization.Name.ToggleRefactorsOn),
                        ToggleButton_Click);
                    // The button is enabled when enableToggleButton is true; otherwise it keeps
                    // whatever enabled state ShowInfo left it in.
                    notificationPanel.Button.IsEnabled = enableToggleButton || notificationPanel.Button.IsEnabled;
                });
        }

        /// <summary>
        /// Matches a group whose name equals the header text. Returns null when no group has that
        /// name, including before any run has found groups.
        /// </summary>
        internal SemanticDiffInfo GetRefactorGroupMultiFileDiffs(CategoryGroup group)
        {
            RefactorGroup result = mGroups.Find(refactor => refactor.Name == group.GetHeaderText());
            return result?.MultiFileDiffs;
        }

        void ToggleButton_Click(object sender, RoutedEventArgs e)
        {
            mListener.ToggleRefactors(mGroups);
        }

        static List<RefactorGroup> FindRefactors(
            List<ClientDiff> diffs,
            IDiffViewDataProvider dataProvider,
            IBigFileChecker bigFileChecker,
            Encoding encoding)
        {
            // The extension comparison is exact and case-sensitive, so ".CS" files are skipped.
            // Files whose declarations cannot be computed come back null and drop out.
            List<FileDeclarations> files = diffs
                .Where(diff => Path.GetExtension(diff.Path) == ".cs")
                .Select(diff => FileDeclarations.Calculate(diff, dataProvider, bigFileChecker, encoding))
                .Where(file => file != null)
                .ToList();

            List<RefactorGroup> result = new List<RefactorGroup>();

            // Pairs are ordered, so files A and B are checked both as A to B and as B to A. With 3
            // files that makes 6 BuildGroup calls.
            foreach (FileDeclarations src in files)
            {
                // Reference inequality keeps a file from being paired with itself.
                foreach (FileDeclarations dst in files.Where(file => file != src))
                {
                    RefactorGroup group = BuildGroup(src, dst);

                    if (group != null)
                        result.Add(group);
                }
            }

            return result;
        }

        static RefactorGroup BuildGroup(FileDeclarations src, FileDeclarations dst)
        {
            DiffResult diffResult = new DiffResult();

            // Each declaration deleted in src is paired with the first declaration added in dst
            // that has the same full name. The last argument records whether the declaration's
            // text changed during the move.
            foreach (Declaration deleted in src.Deleted)
            {
                Declaration added = dst.Added.FirstOrDefault(declaration => declaration.FullName == deleted.FullName);

                if (added != null)
                {
                    diffResult.Differences.Add(new DiffMoved(
                        deleted, added, MovedType.MOVED, deleted.GetText() != added.GetText()));
                }
            }

            // A pair with no moves produces no group and leaves no entry in the result.
            if (diffResult.Differences.Count == 0)
                return null;

            // Example name: src path "a/Foo.cs" and dst path "b/Bar.cs" give "Foo.cs -> Bar.cs".
            // The semantic info carries only the moved differences and the language of src.
            return new RefactorGroup(
                string.Format("{0} -> {1}", Path.GetFileName(src.Diff.Path), Path.GetFileName(dst.Diff.Path)),
                new List<ClientDiff> { src.Diff, dst.Diff },
                new SemanticDiffInfo(null, null, src.Info.Language, diffResult));
        }

        List<RefactorGroup> mGroups = new List<RefactorGroup>();

        readonly IAnalyzeRefactorsListener mListener;

        class FileDeclarations
        {
            internal ClientDiff Diff;
            internal SemanticDiffInfo Info;
            internal List<Declaration> Added;
            internal List<Declaration> Deleted;

            /// <summary>
            /// Writes each side to a temporary .cs file and returns null if either one is a big
            /// file. Otherwise it runs the semantic calculator and deletes both temporary files
            /// once it returns. A null calculator result also drops the diff.
            /// </summary>
            internal static FileDeclarations Calculate(
                ClientDiff diff, IDiffViewDataProvider dataProvider, IBigFileChecker bigFileChecker, Encoding encoding)
            {
                string srcFile = WriteSide(diff, diff.Left, dataProvider, encoding);
                string dstFile = WriteSide(diff, diff.Right, dataProvider, encoding);

                if (bigFileChecker.IsBigFile(srcFile) || bigFileChecker.IsBigFile(dstFile))
                    return null;

                SemanticDiffInfo info = SemanticDiffCalculator.ForFiles(srcFile, dstFile, encoding);
                TmpFSHelper.DeleteTmpFile(srcFile);
                TmpFSHelper.DeleteTmpFile(dstFile);

                if (info == null)
                    return null;

                // Both temporary paths are registered against the same diff.
                DeclarationItemDescriptor.Register(srcFile, diff);
                DeclarationItemDescriptor.Register(dstFile, diff);

                return new FileDeclarations
                {
                    Diff = diff,
                    Info = info,
                    Added = info.DiffResult.Added.Select(difference => difference.Declaration).ToList(),
                    Deleted = info.DiffResult.Deleted.Select(difference => difference.Declaration).ToList()
                };
            }

            static string WriteSide(
                ClientDiff diff,
                Codice.CM.Client.Gui.CodeReviewData side,
                IDiffViewDataProvider dataProvider,
                Encoding encoding)
            {
                // A null side is written as an empty file, so an added or deleted file is compared
                // against empty text.
                string text = side == null ? null : dataProvider.GetText(diff.Path, side);
                string file = TmpFSHelper.GetTmpFilePathWithExtension(".cs");
                File.WriteAllText(file, text ?? string.Empty, encoding);
                return file;
            }
        }
    }
}
