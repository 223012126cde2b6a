// Stand-in for PlasticGui's banner: the HTML banner that the server of a workspace's repository shows to its users, from the local store.
using Codice.CM.Common;
using Codice.LocalStore;

namespace PlasticGui.Banner
{
    public static class GetBannerContent
    {
        public interface IUpdateBanner
        {
            void ForContent(string bannerContent);
        }

        public static void ForWorkspace(WorkspaceInfo wkInfo, IUpdateBanner updateBanner)
        {
            updateBanner.ForContent(Store.Open().GetBanner());
        }
    }
}
