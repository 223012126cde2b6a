// Stand-in for the client library's workspace status options: which changes a status finds and how moves are matched.
using System;

namespace Codice.Client.Commands
{
    [Flags]
    public enum WorkspaceStatusOptions
    {
        Checkouts = 1,
        Changed = 2,
        PrivateFiles = 4,
        Deleted = 8,
        Moved = 16,
        IgnoredFiles = 32,
        CloakedFiles = 64,
        OtherViews = 128,
        OtherSwitches = 256
    }

    public class MovedMatchingOptions
    {
        public double AllowedChangesPerUnit = 0.5;
        public bool bBinMatchingOnlySameExtension = true;
        public bool bTxtMatchingOnlySameExtension;
        public bool bPreferSameNameMatch = true;
    }
}
