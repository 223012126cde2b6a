// Stand-in for PlasticGui's entry point to the client library: the API object that the views call, and the configuration API.
namespace PlasticGui
{
    public static class Plastic
    {
        public static IPlasticAPI API { get { return mAPI; } }
        public static IPlasticConfigAPI ConfigAPI { get { return mConfigAPI; } }

        static readonly IPlasticAPI mAPI = new PlasticAPI();
        static readonly IPlasticConfigAPI mConfigAPI = new PlasticConfigAPI();
    }
}
