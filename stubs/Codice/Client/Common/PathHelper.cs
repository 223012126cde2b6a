// Stand-in for the Codice client path helpers: item names and paths compared as the file system does, paths inside a
// workspace joined and split with its directory separator, and relative paths in server format.
using System;
using System.IO;

namespace Codice.Client.Common
{
    public static class PathHelper
    {
        public static string GetRelativePath(string parentPath, string path)
        {
            return "/" + path.Substring(parentPath.Length).TrimStart('/');
        }

        public static bool IsSameName(string name1, string name2)
        {
            return string.Equals(name1, name2, Comparison);
        }

        public static bool IsSamePath(string path1, string path2)
        {
            return string.Equals(
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(path1)),
                Path.TrimEndingDirectorySeparator(Path.GetFullPath(path2)),
                Comparison);
        }

        static StringComparison Comparison
        {
            get { return OperatingSystem.IsWindows() ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal; }
        }
    }

    public static class WorkspacePath
    {
        public static string GetWorkspaceItemDirectory(string path, string wkPath, ref string name)
        {
            name = System.IO.Path.GetFileName(path.TrimEnd('/', '\\'));
            return System.IO.Path.GetDirectoryName(path.TrimEnd('/', '\\'));
        }

        public static string ClientToCM(string fullPath, string wkPath)
        {
            return "/" + System.IO.Path.GetRelativePath(wkPath, fullPath).Replace('\\', '/');
        }

        public static string ToCMFormat(string relativePath)
        {
            return "/" + relativePath.Replace(Path.DirectorySeparatorChar, '/').TrimStart('/');
        }

        public static char GetDirectorySeparator(string wkPath)
        {
            return wkPath.Contains('\\') && !wkPath.Contains('/') ? '\\' : Path.DirectorySeparatorChar;
        }

        public static string ConcatWorkspacePath(string path, string name)
        {
            return ConcatWorkspacePath(path, name, GetDirectorySeparator(path));
        }

        public static string ConcatWorkspacePath(string path, string name, char separator)
        {
            if (string.IsNullOrEmpty(name))
                return path;

            return path.TrimEnd(separator) + separator + name.TrimStart(separator);
        }

        public static string GetWorkspacePathFromCmPath(string wkPath, string cmPath, char separator)
        {
            if (wkPath == null)
                return null;

            return Path.Combine(wkPath, cmPath.TrimStart('/').Replace('/', separator));
        }

        public static string GetWorkspaceRelativePath(string wkPath, string fullPath)
        {
            string result = Path.GetRelativePath(wkPath, fullPath);
            return result == "." ? string.Empty : result;
        }
    }
}
