// Stand-in for the version-control server's database: the records that the local store saves as JSON, access lists
// included.
using System;
using System.Collections.Generic;

using Codice.CM.Common;

namespace Codice.LocalStore
{
    public class StoreData
    {
        public long LastRepId { get; set; }
        public List<RepositoryData> Repositories { get; set; } = new List<RepositoryData>();
        public List<WorkspaceData> Workspaces { get; set; } = new List<WorkspaceData>();
        public AclData ServerAcl { get; set; }
    }

    public class RepositoryData
    {
        public RepositoryInfo Info { get; set; }
        public long LastObjectId { get; set; }
        public List<BranchInfo> Branches { get; set; } = new List<BranchInfo>();
        public List<ChangesetInfo> Changesets { get; set; } = new List<ChangesetInfo>();
        public List<RevisionInfo> Revisions { get; set; } = new List<RevisionInfo>();
        public Dictionary<string, long> Items { get; set; } = new Dictionary<string, long>();
        public Dictionary<long, Dictionary<string, long>> Trees { get; set; } =
            new Dictionary<long, Dictionary<string, long>>();
        public List<AttributeInfo> Attributes { get; set; } = new List<AttributeInfo>();
        public List<AttributeRealizationInfo> AttributeRealizations { get; set; } =
            new List<AttributeRealizationInfo>();
        public long LastShelveId { get; set; }
        public List<ShelveData> Shelves { get; set; } = new List<ShelveData>();
        public List<LockData> Locks { get; set; } = new List<LockData>();
        public List<MergeRequestInfo> MergeRequests { get; set; } = new List<MergeRequestInfo>();
        public AclData Acl { get; set; }
        public List<SecuredPathData> SecuredPaths { get; set; } = new List<SecuredPathData>();
    }

    public class LockData
    {
        public string Path { get; set; }
        public string Owner { get; set; }
        public string Workspace { get; set; }
        public DateTime UtcTimeStamp { get; set; }
    }

    public class ShelveData
    {
        public ChangesetInfo Info { get; set; }
        public Dictionary<string, string> Changes { get; set; } = new Dictionary<string, string>();
    }

    public class WorkspaceData
    {
        public WorkspaceInfo Info { get; set; }
        public long RepositoryId { get; set; }
        public long BranchId { get; set; }
        public long ChangesetId { get; set; }
        public List<string> LoadedPaths { get; set; }
        public Dictionary<string, long> UpdatedTree { get; set; }
        public List<string> LocalChanges { get; set; }
        public List<string> AddedPaths { get; set; } = new List<string>();
    }

    public class SecuredPathData
    {
        public SecuredPathInfo Info { get; set; }
        public AclData Acl { get; set; }
    }

    public class AclData
    {
        public string Owner { get; set; }
        public bool OwnerIsGroup { get; set; }
        public List<AclEntryData> Entries { get; set; } = new List<AclEntryData>();
    }

    public class AclEntryData
    {
        public string Name { get; set; }
        public bool IsGroup { get; set; }
        public List<string> Allowed { get; set; } = new List<string>();
        public List<string> Denied { get; set; } = new List<string>();
        public List<string> OverrideAllowed { get; set; } = new List<string>();
        public List<string> OverrideDenied { get; set; } = new List<string>();
    }
}
