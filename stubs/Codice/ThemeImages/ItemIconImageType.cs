// Stand-in for the Codice item icons: the kinds of item an icon shows, combined as flags.
using System;

namespace Codice.ThemeImages
{
    [Flags]
    public enum ItemIconImageType
    {
        None = 0,
        Controlled = 1,
        Hidden = 2,
        Ignored = 4,
        Deleted = 8,
        Checkedout = 16,
        Copy = 32,
        ControlledOutOfDate = 64,
        CheckedoutByOther = 128,
        Locked = 256,
        Private = 512,
        CheckedOut = 1024,
        Changed = 2048
    }
}
