// Stand-in for PlasticGui's name shortening: object names, servers and workspace paths cut to fit the top bar.
using System;
using System.IO;

namespace PlasticGui
{
    public static class GetShorten
    {
        public static string ObjectName(string objectName, string objectType)
        {
            if (objectName.Length <= MAX_LENGTH)
                return objectName;

            return ELLIPSIS + objectName.Substring(objectName.LastIndexOf('/'));
        }

        public static string ServerName(string server)
        {
            return server.Length <= MAX_LENGTH ? server : server.Substring(0, MAX_LENGTH) + ELLIPSIS;
        }

        public static string WorkspacePath(string workspacePath)
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

            string result = workspacePath.StartsWith(home + Path.DirectorySeparatorChar, StringComparison.Ordinal) ?
                "~" + workspacePath.Substring(home.Length) : workspacePath;

            return result.Length <= MAX_LENGTH ? result : ELLIPSIS + result.Substring(result.Length - MAX_LENGTH);
        }

        const int MAX_LENGTH = 40;
        const string ELLIPSIS = "\u2026";
    }
}
