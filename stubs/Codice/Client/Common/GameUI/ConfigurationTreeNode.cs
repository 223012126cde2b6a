// Stand-in for the Codice partial workspace model: an item of the repository's tree, whether the workspace loads it
// and whether the user ticked it to be loaded; private items are on disk only.
using System;
using System.Collections.Generic;
using System.Linq;

using Codice.CM.Common;

namespace Codice.Client.Common.GameUI
{
    public class ConfigurationTreeNode
    {
        public string Name { get; }
        public string ServerPath { get; }
        public virtual bool IsDirectory { get { return RevInfo == null; } }
        public RevisionInfo RevInfo { get; }
        public DateTime Timestamp { get; protected set; }
        public ConfigurationTreeNode Parent { get; }
        public List<ConfigurationTreeNode> Children { get; } = new List<ConfigurationTreeNode>();
        public bool HasChildren { get { return Children.Count > 0; } }
        public bool IsChecked { get; set; }
        public virtual bool IsAdded { get { return false; } }

        public RepositorySpec RepSpec
        {
            get { return Parent != null ? Parent.RepSpec : mRepSpec; }
            set { mRepSpec = value; }
        }

        public virtual bool IsLoaded
        {
            get { return IsDirectory ? Children.Any(child => child.IsLoaded) : mbIsLoaded; }
        }

        public ConfigurationTreeNode(
            string name, string serverPath, RevisionInfo revInfo, ConfigurationTreeNode parent, bool bIsLoaded)
        {
            Name = name;
            ServerPath = serverPath;
            RevInfo = revInfo;
            Parent = parent;
            Timestamp = revInfo != null ? revInfo.UtcTimeStamp : DateTime.MinValue;
            mbIsLoaded = bIsLoaded;
            IsChecked = bIsLoaded;
        }

        public virtual long GetSize()
        {
            return IsDirectory ? Children.Sum(child => child.GetSize()) : RevInfo.Size;
        }

        public override string ToString()
        {
            return Name;
        }

        RepositorySpec mRepSpec;

        readonly bool mbIsLoaded;
    }

    public class PrivateConfigurationTreeNode : ConfigurationTreeNode
    {
        public override bool IsDirectory { get { return mbIsDirectory; } }
        public override bool IsLoaded { get { return true; } }
        public override bool IsAdded { get { return true; } }

        public PrivateConfigurationTreeNode(
            string name, string serverPath, ConfigurationTreeNode parent, bool bIsDirectory, long size, DateTime timestamp)
            : base(name, serverPath, null, parent, true)
        {
            mbIsDirectory = bIsDirectory;
            mSize = size;
            Timestamp = timestamp;
        }

        public override long GetSize()
        {
            return mbIsDirectory ? base.GetSize() : mSize;
        }

        readonly bool mbIsDirectory;
        readonly long mSize;
    }
}
