/*
 * Opens a separate diff window comparing one declaration as it appears in two versions of a parsed
 * file. The executor holds source and destination trees, plus a base tree in the three-way case.
 * Execute finds the selected declaration by id, picks the counterpart tree from the adorner that
 * was chosen, and hands both declarations to the nested launcher. The launcher uses a printed
 * header as each side's name, writes each declaration's text to a temporary file, and then opens
 * the diff window. WriteFiles must run before LaunchXDiffProcess, which reads the paths it stores.
 */
using System;
using System.IO;
using System.Text;

using XDiffGui.Semantic;
using com.semanticmerge.util.language;
using Codice.CM.SemanticMerge;
using DiffAvalonia.Semantic.Visual.Controls;
using Codice.CM.Client.Differences;
using Codice.CM.Client.Differences.Graphic;

namespace DiffAvalonia.Semantic.Visual
{
    class DiffCodeFromAdornerExecutor
    {
        /// <summary>
        /// Two-way form: there is no base tree, so the comparison is always between source and
        /// destination.
        /// </summary>
        internal DiffCodeFromAdornerExecutor(
            Codice.Tree.TreeNode srcTree,
            Codice.Tree.TreeNode dstTree,
            Codice.Tree.Language language,
            string extension,
            IComparisonMethodListener comparisonMethodListener)
        {
            mSrcTree = srcTree;
            mDstTree = dstTree;
            mExtension = extension;
            mHeaderPrinter = HeaderPrinterFactory.CreateHeaderPrinter(language);
            mComparisonMethodListener = comparisonMethodListener;
        }

        /// <summary>
        /// Three-way form: the clicked declaration may come from the base or another tree, and the
        /// adorner side decides the counterpart.
        /// </summary>
        internal DiffCodeFromAdornerExecutor(
            Codice.Tree.TreeNode srcTree,
            Codice.Tree.TreeNode baseTree,
            Codice.Tree.TreeNode dstTree,
            Codice.Tree.Language language,
            string extension,
            IComparisonMethodListener comparisonMethodListener)
        {
            mSrcTree = srcTree;
            mBaseTree = baseTree;
            mDstTree = dstTree;
            mExtension = extension;
            mComparisonMethodListener = comparisonMethodListener;
            mHeaderPrinter = HeaderPrinterFactory.CreateHeaderPrinter(language);
        }

        internal void Execute(SelectedAdornersDrawingTree selectedAdornersTree)
        {
            // The adorner tree's Tag is expected to hold the clicked declaration.
            Codice.Tree.Declaration selectedDeclaration = selectedAdornersTree.DrawingTree.Tag as Codice.Tree.Declaration;

            // With a base tree, the left side is the base version of the declaration found by id;
            // otherwise it is the source version.
            Codice.Tree.Declaration baseSrcDeclaration = GetDeclaration(selectedDeclaration.Id, mBaseTree != null ? mBaseTree : mSrcTree);
            // This is a reference comparison: it is true only when the clicked declaration is the
            // same object as the one found in that tree.
            bool isSelectedBaseTree = selectedDeclaration == baseSrcDeclaration;

            // Three-way example: clicking the right adorner of a base declaration compares base
            // with destination, and the left adorner compares base with source. For a declaration
            // not from base, the mapping is swapped.
            Codice.Tree.TreeNode dstTree = GetDstTreeFromAdornerSelected(selectedAdornersTree.DrawingAdornerType, isSelectedBaseTree);
            Codice.Tree.Declaration dstDeclaration = GetDeclaration(selectedDeclaration.Id, dstTree);

            LaunchDiff(baseSrcDeclaration, dstDeclaration);
        }

        void LaunchDiff(Codice.Tree.Declaration srcDeclaration, Codice.Tree.Declaration dstDeclaration)
        {
            VisualDiffXDiffLauncher visualDiffXDiffLauncher = new VisualDiffXDiffLauncher(
                mHeaderPrinter.Print(srcDeclaration),
                GetTextDeclaration(srcDeclaration),
                mHeaderPrinter.Print(dstDeclaration),
                GetTextDeclaration(dstDeclaration),
                mExtension,
                ComparisonMethodConfiguration.Load(),
                mComparisonMethodListener);
            visualDiffXDiffLauncher.LaunchXDiff();
        }

        Codice.Tree.TreeNode GetDstTreeFromAdornerSelected(DrawingAdornerType type, bool isSelectedBaseTree)
        {
            if(mBaseTree == null)
                return mDstTree;

            if(isSelectedBaseTree)
                return type == DrawingAdornerType.RightAdorner ? mDstTree : mSrcTree;

            return type == DrawingAdornerType.RightAdorner ? mSrcTree : mDstTree;
        }

        Codice.Tree.Declaration GetDeclaration(long id, Codice.Tree.TreeNode root)
        {
            // Returns null when no node with that id is found in the tree.
            Codice.Tree.TreeNode node = TreeNodeFinder.FindNode(id, root);
            return node != null ? node.Declaration : null;
        }

        string GetTextDeclaration(Codice.Tree.Declaration declaration)
        {
            // A missing declaration is diffed as an empty file.
            if(declaration == null)
                return string.Empty;

            return declaration.GetText();
        }

        /// <summary>
        /// Writes two text blocks to temporary files and opens the diff viewer on them; LaunchXDiff
        /// runs the two steps in the required order.
        /// </summary>
        class VisualDiffXDiffLauncher
        {
            public VisualDiffXDiffLauncher(
                string leftSimbolicName,
                string leftBlock,
                string rightSimbolicName,
                string rightBlock,
                string extension,
                ComparisonMethodTypes comparisonMethod,
                IComparisonMethodListener comparisonMethodListener)
            {
                mLeftSimbolicName = leftSimbolicName;
                mLeftContent = leftBlock;

                mRightSimbolicName = rightSimbolicName;
                mRightContent = rightBlock;

                mExtension = extension;
                mComparisonMethod = comparisonMethod;
                mComparisonMethodListener = comparisonMethodListener;
            }

            public void LaunchXDiff()
            {
                WriteFiles();
                LaunchXDiffProcess();
            }

            /// <summary>
            /// A null encoding sends the content through BinaryWrite, one byte per character.
            /// </summary>
            public static void WriteFile(string file, string content, System.Text.Encoding encoding)
            {
                if (encoding != null)
                {
                    Write(file, content, encoding);
                    return;
                }

                BinaryWrite(file, content);
            }

            void LaunchXDiffProcess()
            {
                try
                {
                    DiffViewerData data = new DiffViewerData();
                    data.Extension = mExtension;
                    data.Left.File = mLeftFile;
                    data.Left.SymbolicName = mLeftSimbolicName;
                    data.Right.File = mRightFile;
                    data.Right.SymbolicName = mRightSimbolicName;
                    // The delete flags mark both temporary files for removal by the viewer, since
                    // they are created only for this comparison.
                    data.DeleteLeftFile = true;
                    data.DeleteRightFile = true;

                    XMergeAvalonia.LaunchXDiffWindow.ForDiffViewerData(
                        data, mComparisonMethod, mComparisonMethodListener);
                }
                catch (Exception ex)
                {
                    // Failures are shown to the user instead of propagating to the caller.
                    Codice.Client.Common.Threading.ExceptionsHandler.DisplayException(ex);
                }
            }

            void WriteFiles()
            {
                // Both files get the compared file's extension. Encoding.Default is not null, so
                // both are written through Write.
                mLeftFile = TmpFSHelper.GetTmpFilePathWithExtension(mExtension);
                mRightFile = TmpFSHelper.GetTmpFilePathWithExtension(mExtension);
                WriteFile(mLeftFile, mLeftContent, Encoding.Default);
                WriteFile(mRightFile, mRightContent, Encoding.Default);
            }

            static void Write(
                string fileName,
                string content,
                Encoding enconding)
            {
                StreamWriter writer = null;
                try
                {
                    // Closing the writer in finally also closes the stream opened by
                    // File.OpenWrite, even if Write throws.
                    writer = new StreamWriter(File.OpenWrite(fileName), enconding);
                    writer.Write(content);
                }
                finally
                {
                    if(writer != null)
                        writer.Close();
                }
            }

            static void BinaryWrite(string fileName, string content)
            {
                // FileMode.Create truncates an existing file, and FileShare.Read lets others read
                // it while it is being written.
                FileStream fileStream = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
                try
                {
                    byte[] rawcontent = GetRawBytes(content);
                    fileStream.Write(rawcontent, 0, rawcontent.Length);
                }
                finally
                {
                    fileStream.Close();
                }
            }

            /// <summary>
            /// Keeps the low 8 bits of each UTF-16 character, so 'A' (0x0041) becomes 0x41 and the
            /// byte count equals the string length.
            /// </summary>
            static byte[] GetRawBytes(string content)
            {
                int l = content.Length;
                byte[] r = new byte[l];

                for (int i = 0; i < l; i++)
                {
                    r[i] = (byte)content[i];
                }

                return r;
            }

            /// <summary>
            /// mLeftFile and mRightFile stay null until WriteFiles sets them.
            /// </summary>
            string mLeftFile;
            string mLeftContent;
            string mLeftSimbolicName;

            string mRightFile;
            string mRightContent;
            string mRightSimbolicName;

            string mExtension;

            ComparisonMethodTypes mComparisonMethod;
            IComparisonMethodListener mComparisonMethodListener;
        }

        /// <summary>
        /// Created from the language in both constructors; its output becomes each side's symbolic
        /// name.
        /// </summary>
        IHeaderPrinter mHeaderPrinter;
        string mExtension;
        Codice.Tree.TreeNode mSrcTree;
        Codice.Tree.TreeNode mDstTree;
        Codice.Tree.TreeNode mBaseTree;
        Codice.CM.Client.Differences.IComparisonMethodListener mComparisonMethodListener;
    }

}
