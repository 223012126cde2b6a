// Stand-in for the Codice client library: compares item names and paths as the platform's file system does.
using System;
using System.IO;

namespace Codice.Client.Common
{
    public static class PathHelper
    {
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
            get { return OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase; }
        }
    }
}
