// Stand-in for GluonGui's check-in dependencies: the changes left out that chosen changes need (the private or moved
// directories above them), which the user is asked to include.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Codice.Client.BaseCommands;
using Codice.CM.Common;

namespace GluonGui.WorkspaceWindow.Views.Checkin.Operations
{
    public static class DependenciesHandler
    {
        public interface IDependenciesDialog
        {
            bool IncludeDependencies(WorkspaceInfo wkInfo, IList<ChangeDependencies> dependencies);
        }

        public static bool AddDependencies(
            WorkspaceInfo wkInfo,
            List<ChangeInfo> changes,
            List<ChangeInfo> candidates,
            IDependenciesDialog dialog)
        {
            List<ChangeDependencies> dependencies = GetDependencies(changes, candidates);

            if (dependencies.Count == 0)
                return true;

            if (!dialog.IncludeDependencies(wkInfo, dependencies))
                return false;

            changes.AddRange(dependencies.SelectMany(d => d.Dependencies).Distinct().Except(changes));
            return true;
        }

        static List<ChangeDependencies> GetDependencies(List<ChangeInfo> changes, List<ChangeInfo> candidates)
        {
            return changes
                .Select(change => new ChangeDependencies(change, candidates
                    .Where(candidate => candidate.IsDirectory && candidate.Type != ChangeType.Deleted)
                    .Where(candidate => IsInside(change.Path, candidate.Path))
                    .ToList()))
                .Where(dependencies => dependencies.Dependencies.Count > 0)
                .ToList();
        }

        static bool IsInside(string path, string directory)
        {
            return path.StartsWith(directory + Path.DirectorySeparatorChar, StringComparison.Ordinal);
        }
    }
}
