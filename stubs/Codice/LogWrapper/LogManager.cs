// Stand-in for the Codice logging wrapper: hands the log lines on to log4net.
using System;
using System.Reflection;

namespace Codice.LogWrapper
{
    public interface ILog
    {
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void InfoFormat(string format, params object[] args);
        void Warn(object message);
        void WarnFormat(string format, params object[] args);
        void Error(object message);
        void ErrorFormat(string format, params object[] args);
    }

    public static class LogManager
    {
        public static ILog GetLogger(string name)
        {
            return new Log4NetLog(log4net.LogManager.GetLogger(Assembly.GetExecutingAssembly(), name));
        }

        class Log4NetLog : ILog
        {
            internal Log4NetLog(log4net.ILog log)
            {
                mLog = log;
            }

            void ILog.Debug(object message) { mLog.Debug(message); }
            void ILog.DebugFormat(string format, params object[] args) { mLog.DebugFormat(format, args); }
            void ILog.Info(object message) { mLog.Info(message); }
            void ILog.InfoFormat(string format, params object[] args) { mLog.InfoFormat(format, args); }
            void ILog.Warn(object message) { mLog.Warn(message); }
            void ILog.WarnFormat(string format, params object[] args) { mLog.WarnFormat(format, args); }
            void ILog.Error(object message) { mLog.Error(message); }
            void ILog.ErrorFormat(string format, params object[] args) { mLog.ErrorFormat(format, args); }

            readonly log4net.ILog mLog;
        }
    }
}
