using EF.Event;
using UnityEngine;
using Object = System.Object;

namespace EF.Pool
{
    /// <summary>
    /// A timed callback run from TimerUtil once a fixed step: after delay seconds, then every
    /// interval seconds, runTimes times (-1 for ever).
    /// </summary>
    public class TimerEvent
    {
        public string name;
        public bool isComplete;

        private readonly int runTimes;
        private readonly float interval;
        private readonly Callback callback;
        private float elapsed;
        private float next;
        private int count;

        public TimerEvent(string name, float delay, int runTimes, float interval, Callback callback)
        {
            this.name = name;
            this.runTimes = runTimes;
            this.interval = interval;
            this.callback = callback;
            next = delay;
        }

        public TimerEvent(string name, float delay, int runTimes, float interval, Callback<Object[]> callback, params Object[] parmas)
            : this(name, delay, runTimes, interval, delegate () { callback(parmas); })
        {
        }

        public void Execute()
        {
            if (isComplete) return;
            elapsed += Time.fixedDeltaTime;
            // The small margin keeps float sums such as 5 x 0.02 from missing their step.
            if (elapsed + 0.0001f < next) return;
            next += interval;
            count++;
            callback();
            if (runTimes != -1 && count >= runTimes) OnComplete();
        }

        public void OnComplete()
        {
            isComplete = true;
        }
    }
}
