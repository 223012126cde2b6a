// Stand-in for the Codice client path helpers: item names compared as the file system does, and relative paths in server format
// and back.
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
            return string.Equals(name1, name2, OperatingSystem.IsWindows() ?
                StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }

    public static class WorkspacePath
    {
        public static string ConcatWorkspacePath(string parentPath, string name, char separator)
        {
            return parentPath.TrimEnd(separator) + separator + name;
        }

        public static string ToCMFormat(string relativePath)
        {
            return "/" + relativePath.Replace(Path.DirectorySeparatorChar, '/').TrimStart('/');
        }

        public static string ConcatWorkspacePath(string wkPath, string cmPath)
        {
            return Path.Combine(wkPath, cmPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
