/*
 * Strips a leading "project/" prefix from a repository name and marks deleted ones. For example,
 * "proj/repo" with project "proj" becomes "repo (deleted)" when the repository is deleted.
 */
using Codice.CM.Common;

namespace PlasticAvalonia.Home.Shared
{
    internal static class GetRepNameWithoutProject
    {
        internal static string ForRepositoryInfo(
            RepositoryInfo repInfo, bool isDeleted, string selectedProject)
        {
            string name = repInfo.Name;

            // The prefix is removed only when it is followed by a slash, so a name like
            // "projX/repo" is left untouched.
            if (!string.IsNullOrEmpty(selectedProject) && name.StartsWith(selectedProject + "/"))
                name = name.Substring(selectedProject.Length + 1);

            return isDeleted ? string.Format(DELETED_FORMAT, name) : name;
        }

        const string DELETED_FORMAT = "{0} (deleted)";
    }
}
