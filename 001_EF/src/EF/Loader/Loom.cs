using EF.Event;

namespace EF.Loader
{
    /// <summary>
    /// Work on a worker thread (ThreadProxy), and its answer back on the main thread (ThreadSync).
    /// </summary>
    public static class Loom
    {
        public static void RunAsync(Callback action)
        {
            ThreadProxy.Instance.StartThread(state => action());
        }

        public static void QueueOnMainThread(Callback<object> action)
        {
            ThreadSync.Instance.Enqueue(() => action(null));
        }
    }
}
