// Stand-in for the host application's usage tracking model: the running application's name and platform that events are tagged with.
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CodiceApp.EventTracking
{
    public static class BuildEventModel
    {
        public static string CurrentApplicationString
        {
            get { return (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Name; }
        }
    }
}

namespace CodiceApp.EventTracking.Plastic
{
    public static class BuildEvent
    {
        public enum Platform
        {
            Windows,
            Linux,
            MacOS
        }

        public static Platform CurrentPlatform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    return Platform.Windows;

                return RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? Platform.MacOS : Platform.Linux;
            }
        }
    }
}
