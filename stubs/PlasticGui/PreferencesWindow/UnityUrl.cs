// Stand-in for PlasticGui's documentation links: the address of the dynamic workspaces documentation.
namespace PlasticGui
{
    public static class UnityUrl
    {
        public static class Documentation
        {
            public static string DynamicWorkspaces()
            {
                return DOCUMENTATION_URL + "dynamic-workspaces";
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
