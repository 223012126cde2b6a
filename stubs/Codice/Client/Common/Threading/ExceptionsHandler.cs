// Stand-in for the Codice client exception handler: logs an error and shows it to the user.
using System;

using Codice.LogWrapper;

namespace Codice.Client.Common.Threading
{
    public static class ExceptionsHandler
    {
        public static void HandleException(Exception ex)
        {
            HandleException(string.Empty, ex);
        }

        public static void HandleException(string origin, Exception ex)
        {
            LogException(origin, ex);
            DisplayException(ex);
        }

        public static void DisplayException(GuiMessage.IGuiMessage guiMessage, Exception ex)
        {
            guiMessage.ShowError(ex.Message);
        }

        public static void DisplayException(Exception ex)
        {
            GuiMessage.ShowError(ex.Message);
        }

        public static void LogException(Exception ex)
        {
            LogException(string.Empty, ex);
        }

        public static void LogException(string origin, Exception ex)
        {
            mLog.ErrorFormat("{0} {1}: {2}", origin, ex.GetType().Name, ex.Message);
            mLog.DebugFormat("Stack trace: {0}", ex.StackTrace);
        }

        static readonly ILog mLog = LogManager.GetLogger("ExceptionsHandler");
    }
}
