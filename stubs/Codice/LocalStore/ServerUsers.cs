// Stand-in for the server's user database: the users of the local store, listed one a line as `name` or
// `name:password` in users.conf in the client config folder, and its groups as `@name` lines. With no passwords
// the store trusts the user name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

using Codice.CM.Common;
using Codice.Client.Common;

namespace Codice.LocalStore
{
    public static class ServerUsers
    {
        /// <summary>
        /// The mode is inferred from users.conf, becoming user and password as soon as any line has
        /// a password, while a real server reads its working mode from its own configuration; the
        /// server argument is only checked for its format and never contacted.
        /// </summary>
        public static SEIDWorkingMode GetWorkingMode(string server)
        {
            CheckServer(server);

            foreach (KeyValuePair<string, string> user in ReadUsers())
            {
                if (user.Value != null)
                    return SEIDWorkingMode.UPWorkingMode;
            }

            return SEIDWorkingMode.NameWorkingMode;
        }

        public static void CheckCredentials(string server, string user, string password)
        {
            SEIDWorkingMode workingMode = GetWorkingMode(server);
            Dictionary<string, string> users = ReadUsers();

            if (users.Count == 0 && workingMode == SEIDWorkingMode.NameWorkingMode)
                return;

            if (!users.TryGetValue(user, out string expected))
                throw new UnauthorizedAccessException(string.Format(UNKNOWN_USER, user, server));

            if (workingMode == SEIDWorkingMode.UPWorkingMode && expected != password)
                throw new UnauthorizedAccessException(string.Format(WRONG_PASSWORD, user));
        }

        static void CheckServer(string server)
        {
            if (!mServerFormat.IsMatch(server ?? string.Empty))
                throw new ArgumentException(string.Format(INVALID_SERVER, server));
        }

        public static List<string> GetUsers(string server)
        {
            CheckServer(server);
            return ReadUsers().Keys.ToList();
        }

        public static List<string> GetGroups(string server)
        {
            CheckServer(server);

            return ReadLines()
                .Where(line => line.StartsWith(GROUP_PREFIX))
                .Select(line => line.Substring(GROUP_PREFIX.Length).Trim())
                .ToList();
        }

        static Dictionary<string, string> ReadUsers()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (string line in ReadLines())
            {
                if (string.IsNullOrWhiteSpace(line) || line.StartsWith(GROUP_PREFIX))
                    continue;

                int separator = line.IndexOf(':');
                if (separator < 0)
                    result[line.Trim()] = null;
                else
                    result[line.Substring(0, separator).Trim()] = line.Substring(separator + 1);
            }

            return result;
        }

        static string[] ReadLines()
        {
            string path = Path.Combine(ClientConfigFolder.Get(), USERS_FILE);
            return File.Exists(path) ? File.ReadAllLines(path) : Array.Empty<string>();
        }

        static readonly Regex mServerFormat = new Regex(@"^(ssl://)?[^\s:/@]+(@[^\s:/]+)?(:\d+)?$");

        const string USERS_FILE = "users.conf";
        const string GROUP_PREFIX = "@";
        const string INVALID_SERVER = "'{0}' is not a valid server: use host:port.";
        const string UNKNOWN_USER = "The user '{0}' is not a user of {1}.";
        const string WRONG_PASSWORD = "Wrong password for the user '{0}'.";
    }
}
