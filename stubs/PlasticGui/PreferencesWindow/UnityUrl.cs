// Stand-in for PlasticGui's documentation links: the addresses of the product website, the dynamic workspaces and smart locks documentation, and of the cloud dashboard.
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

            public static string SmartLocks()
            {
                return DOCUMENTATION_URL + "smart-locks";
            }

            const string DOCUMENTATION_URL = "https://docs.unity.com/ugs/manual/devops/manual/";
        }

        public static class UnityDashboard
        {
            public static class Plastic
            {
                public static string Get()
                {
                    return DASHBOARD_URL + "plastic";
                }
            }

            const string DASHBOARD_URL = "https://dashboard.unity3d.com/";
        }
    }
}
