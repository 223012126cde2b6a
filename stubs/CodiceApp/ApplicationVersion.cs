// Stand-in for the host application's version: the version of the running program's assembly.
using System;
using System.Reflection;

namespace CodiceApp
{
    public static class ApplicationVersion
    {
        public static Version GetExecutingAssemblyVersion()
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return assembly.GetName().Version ?? new Version(0, 0);
        }

        public static string GetExecutingAssemblyVersionString()
        {
            return GetExecutingAssemblyVersion().ToString();
        }
    }
}
