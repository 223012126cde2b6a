// Stand-in for the version-control server: the banner its administrator writes for the users, banner.html in the store's folder.
using System.IO;

namespace Codice.LocalStore
{
    public partial class Store
    {
        public string GetBanner()
        {
            string bannerFile = Path.Combine(mRoot, BANNER_FILE);
            return File.Exists(bannerFile) ? File.ReadAllText(bannerFile) : null;
        }

        const string BANNER_FILE = "banner.html";
    }
}
