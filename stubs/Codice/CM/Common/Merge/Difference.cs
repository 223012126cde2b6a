// Stand-in for the Codice merge model: an item added, changed, deleted or moved between two trees, with its
// revision and the base revision it is compared with.
using System;

using Codice.CM.Common.Mount;

namespace Codice.CM.Common.Merge
{
    public enum DifferenceType
    {
        Changed,
        Moved,
        Added,
        Deleted
    }

    public class Difference
    {
        public DifferenceType DiffType { get; }
        public string Path { get; }
        public string SrcPath { get; }
        public RevisionInfo RevInfo { get; }
        public RevisionInfo Base { get; }
        public bool IsDirectory { get; set; }

        public Difference(
            DifferenceType diffType, string path, string srcPath, RevisionInfo revInfo, RevisionInfo baseRevInfo)
        {
            DiffType = diffType;
            Path = path;
            SrcPath = srcPath;
            RevInfo = revInfo;
            Base = baseRevInfo;
        }
    }

    public class DiffXlinkChanged : Difference
    {
        public Xlink Xlink { get; }

        public DiffXlinkChanged(string path, RevisionInfo revInfo, RevisionInfo baseRevInfo, Xlink xlink)
            : base(DifferenceType.Changed, path, path, revInfo, baseRevInfo)
        {
            Xlink = xlink;
        }
    }

    public class Xlink
    {
        public Guid GUID { get; set; }
    }

    public class DiffWithMount
    {
        public MountPointWithPath Mount { get; }
        public Difference Difference { get; }

        public DiffWithMount(MountPointWithPath mount, Difference difference)
        {
            Mount = mount;
            Difference = difference;
        }
    }
}
