// Stand-in for the Codice dynamic workspace communication: the state of a file of a dynamic workspace; there is no
// dynamic workspace file system here, so no file has one.
namespace Codice.Client.Common
{
    public enum VfsFileState
    {
        None,
        Regular,
        Cloud,
        HydratedFromCloud
    }
}

namespace Codice.Client.Common.VfsCommunication
{
    public static class GetVfsFileState
    {
        public static bool TryGet(string path, out VfsFileState state)
        {
            state = VfsFileState.None;
            return false;
        }
    }
}
