// Stand-in for the Codice mount model: the repository and path where a tree of differences is mounted.
namespace Codice.CM.Common.Mount
{
    public class MountPoint
    {
        public RepositorySpec RepSpec { get; }
        public string Path { get; }

        public MountPoint(RepositorySpec repSpec, string path)
        {
            RepSpec = repSpec;
            Path = path;
        }

        public override bool Equals(object obj)
        {
            MountPoint other = obj as MountPoint;
            return other != null && other.RepSpec.Equals(RepSpec) && other.Path == Path;
        }

        public override int GetHashCode()
        {
            return System.HashCode.Combine(RepSpec, Path);
        }
    }

    public class MountPointWithPath
    {
        public MountPoint Mount { get; }
        public RepositorySpec RepSpec { get { return Mount.RepSpec; } }
        public MountPoint Id { get { return Mount; } }

        public MountPointWithPath(MountPoint mount)
        {
            Mount = mount;
        }
    }
}
