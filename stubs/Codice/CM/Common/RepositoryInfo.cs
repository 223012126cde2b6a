// Stand-in for the Codice repository model: a repository's id, name, server and kind; an object with permissions.
using System;
using System.Text.Json.Serialization;

namespace Codice.CM.Common
{
    public enum RepositoryType
    {
        None,
        Plastic,
        Cloud,
        All
    }

    public struct RepId
    {
        [JsonConstructor]
        public RepId(long id)
        {
            Id = id;
        }

        public long Id { get; }
    }

    public class RepositoryInfo : ObjectInfo
    {
        public RepositoryInfo(RepId id, string name, string server, Guid guid, RepositoryType type)
        {
            Id = id;
            Name = name;
            Server = server;
            GUID = guid;
            Type = type;
            base.Id = id.Id;
            base.GUID = guid;
        }

        public new RepId Id { get; }
        public string Server { get; }
        public new Guid GUID { get; }
        public RepositoryType Type { get; }

        public RepositorySpec GetRepSpec()
        {
            return new RepositorySpec(Name, Server);
        }

        public override bool Equals(object obj)
        {
            RepositoryInfo other = obj as RepositoryInfo;
            return other != null && other.GUID == GUID && other.Id.Id == Id.Id;
        }

        public override int GetHashCode()
        {
            return GUID.GetHashCode();
        }
    }
}
