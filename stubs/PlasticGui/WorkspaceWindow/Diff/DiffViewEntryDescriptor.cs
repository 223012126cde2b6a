// Stand-in for PlasticGui's diff view logic: names an entry of a diff by its repository, item and revision, or an
// xlink by its mount and GUID, to find it again in the diff tree.
using System;

using Codice.CM.Common;
using Codice.CM.Common.Mount;

namespace PlasticGui.WorkspaceWindow.Diff
{
    public class DiffViewEntryDescriptor
    {
        public RepId RepId { get; }
        public long ItemId { get; }
        public long RevId { get; }

        public DiffViewEntryDescriptor(RepId repId, long itemId, long revId)
        {
            RepId = repId;
            ItemId = itemId;
            RevId = revId;
        }
    }

    public class DiffViewXlinkEntryDescriptor : DiffViewEntryDescriptor
    {
        public MountPoint Mount { get; }
        public Guid XlinkGUID { get; }

        public DiffViewXlinkEntryDescriptor(MountPoint mount, Guid xlinkGuid)
            : base(new RepId(-1), -1, -1)
        {
            Mount = mount;
            XlinkGUID = xlinkGuid;
        }
    }
}
