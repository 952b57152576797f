/*
 * Runs a callback on a .NET thread-pool worker through this singleton.
 */
namespace EF.Loader {
    using Templete;
    using System.Threading;
    public class ThreadProxy :Singleton<ThreadProxy>
    {
        public void StartThread(WaitCallback callback)
        {
            ThreadPool.QueueUserWorkItem(callback);
        }
    }
}
