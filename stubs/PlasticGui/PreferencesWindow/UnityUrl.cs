// Stand-in for PlasticGui's documentation links: the addresses of the product website and the dynamic workspaces documentation.
namespace PlasticGui
{
    public static class UnityUrl
    {
        public static class UnityWebsite
        {
            public static string DevOps()
            {
                return DEVOPS_URL;
            }

            const string DEVOPS_URL = "https://unity.com/solutions/version-control";
        }

        public static class Documentation
        {
            public static string DynamicWorkspaces()
            {
                return DOCUMENTATION_URL + "dynamic-workspaces";
            }

            const string DOCUMENTATION_URL = "https://docs.unity.com/ugs/manual/devops/manual/";
        }
    }
}
