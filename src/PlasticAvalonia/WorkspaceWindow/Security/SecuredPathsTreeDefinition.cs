/*
 * Static factories for a one-column tree table of secured paths, covering columns, sorting, cell
 * rendering, search text and root expansion. Nodes are PathNode roots or SecuredPathNode leaves,
 * and every function tells them apart by type, casting to SecuredPathNode whenever a node is not a
 * PathNode. ISecuredPathsView is queried on each call, so text and icons follow its current
 * repository and workspace path.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Codice.Client.Common;
using Codice.CM.Common;
using PlasticGui;
using PlasticGui.WorkspaceWindow.Security;
using AppUiFramework;
using AppUiFramework.DataGrid.CellPanels;
using Avalonia.Media;
using PlasticGui.WorkspaceWindow.QueryViews;

namespace PlasticAvalonia.WorkspaceWindow.Security
{
    internal static class SecuredPathsTreeDefinition
    {
        internal interface ISecuredPathsView
        {
            RepositoryInfo GetRepositoryInfo();
            string GetWorkspacePath();
        }
        internal const string NAME = "SecuredPathsTree";

        internal static PlasticTableColumn[] BuildColumns()
        {
            return new PlasticTableColumn[]
            {
                new PlasticTableColumn(
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathHeader),
                    int.MaxValue,
                    new PlasticTableColumn.Render[]
                    {
                        PlasticTableColumn.Render.ColoredStatus,
                    }),
            };
        }

        internal static Func<IPlasticTree, IPlasticTreeNode, bool> BuildExpandRootFunction()
        {
            // Returns false for every node, so this function never asks for a root to be expanded.
            return (IPlasticTree tree, IPlasticTreeNode node) =>
                {
                    return false;
                };
        }

        internal static Dictionary<string, IComparer<IPlasticTreeNode>> BuildColumnComparers()
        {
            return new Dictionary<string, IComparer<IPlasticTreeNode>>()
            {
                {
                    PlasticLocalization.GetString(PlasticLocalization.Name.PathHeader),
                    BuildPlasticTableComparer<IPlasticTreeNode>.Build(
                        PlasticTableColumn.Type.String,
                        (s) =>
                        {
                            // Roots sort by their own path and leaves by their SecuredPathInfo
                            // path. Any other node type fails the cast and throws
                            // InvalidCastException.
                            PathNode node = s as PathNode;

                            return node != null ? node.Path : ((SecuredPathNode)s).SecuredPath.Path;
                        })
                }
            };
        }

        internal static Func<string, IPlasticTreeNode, PlasticTableCell> BuildCellRenderFunction(
            ISecuredPathsView securedPathsView)
        {
            return (string columnName, IPlasticTreeNode securedPath) =>
               {
                   // The column name is ignored because there is only one column. The repository
                   // and workspace path are read fresh for each cell.
                   return new PlasticTableCell(
                        GetText(
                           securedPath,
                           securedPathsView.GetRepositoryInfo()),
                        GetImage(
                            securedPath,
                            securedPathsView.GetWorkspacePath()));
               };
        }

        internal static Func<IPlasticTreeNode, string> BuildSearchValueFunction(
            ISecuredPathsView securedPathsView)
        {
            return (IPlasticTreeNode securedPath) =>
                {
                    // Search uses the same text the cell shows, including the empty string when no
                    // repository is set.
                    return GetText(securedPath, securedPathsView.GetRepositoryInfo());
                };
        }

        static string GetText(
            IPlasticTreeNode securedPath, 
            RepositoryInfo repInfo)
        {
            // Without repository info, both roots and leaves get empty text.
            if (repInfo == null)
                return string.Empty;

            PathNode pathNode = securedPath as PathNode;

            return pathNode != null ? 
                pathNode.Path :
                SecuredPathsViewLogic.GetBranchGroupText(
                    ((SecuredPathNode)securedPath).SecuredPath, repInfo);
        }

        static IImage GetImage(
            IPlasticTreeNode securedPath,
            string wkPath)
        {
            // Leaves are drawn without an icon, and only roots get a folder or file icon.
            if (securedPath is SecuredPathNode)
                return null;
            
            return IsDirectory(wkPath, ((PathNode)securedPath).Path) ?
                PlasticImages.GetDirectoryIcon() :
                PlasticImages.GetFileIcon(((PathNode)securedPath).Path);
        }
        
        static bool IsDirectory(string wkPath, string path)
        {
            // With no workspace path, a name rule decides: a path without a dot counts as a
            // directory. For example, "/src" is a directory and "/a.txt" is a file.
            if (string.IsNullOrEmpty(wkPath))
                return !path.Contains(".");

            // Otherwise the path is joined to the workspace root and checked on disk. A path that
            // does not exist there counts as a file.
            return Directory.Exists(
                WorkspacePath.ConcatWorkspacePath(wkPath, path));
        }
    }
}
