// Stand-in for PlasticGui's entry point to the client library: the API object that the views call.
namespace PlasticGui
{
    public static class Plastic
    {
        public static IPlasticAPI API { get { return mAPI; } }

        static readonly IPlasticAPI mAPI = new PlasticAPI();
    }
}
