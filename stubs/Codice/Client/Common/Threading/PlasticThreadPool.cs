// Stand-in for the client library's thread pool: work queued on the .NET thread pool.
using System.Threading;

namespace Codice.Client.Common.Threading
{
    public static class PlasticThreadPool
    {
        public static void Run(WaitCallback callback)
        {
            ThreadPool.QueueUserWorkItem(callback);
        }
    }
}
