/*
 * Lets any thread queue callbacks into a synchronized queue, which the owner drains by calling
 * Update.
 */
namespace EF.Loader {
    using Event;
    using System.Collections;
    using Templete;
    public class ThreadSync :Singleton<ThreadSync>
    {
        /// <summary>
        /// 线程同步队列
        /// </summary>
        public Queue queue = Queue.Synchronized(new Queue());

        public void Enqueue(Callback callback) {
            queue.Enqueue(callback);
        }

        public void Update() {
            // Runs one callback per call, so a backlog of five needs five Updates; an item that is
            // not a Callback is dequeued and dropped.
            if (queue.Count <= 0) {
                return;
            }
            Callback callback = queue.Dequeue() as Callback;
            if (callback != null) {
                callback();
            }
        }

        public void Dispose() {
            queue.Clear();
        }
    }
}
