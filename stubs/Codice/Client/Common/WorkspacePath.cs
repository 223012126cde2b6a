// Stand-in for the Codice client library: joins and splits paths inside a workspace with its directory separator.
using System.IO;

namespace Codice.Client.Common
{
    public static class WorkspacePath
    {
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

        public static string GetWorkspaceRelativePath(string wkPath, string fullPath)
        {
            string result = Path.GetRelativePath(wkPath, fullPath);
            return result == "." ? string.Empty : result;
        }
    }
}
