// Stand-in for the Codice client platform helpers: the user's home folder.
using System;

namespace Codice.Client.Common
{
    public static class Platform
    {
        public static string GetHomePath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        }
    }
}
