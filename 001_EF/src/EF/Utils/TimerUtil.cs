/*
 * Keeps named timed callbacks in one list that FixedUpdate drives: each tick it calls Execute on
 * every TimerEvent and drops those reporting isComplete. Initialize must run first, because it
 * creates the list that every other method uses. AddEvent validates its arguments before queuing.
 * RemoveEvent only calls OnComplete on matching events, and the list shrinks solely in
 * FixedUpdate. Dispose empties the list.
 */
using System.Collections.Generic;
using EF.Event;
using EF.Pool;
using EF.Templete;
using Object = System.Object;

namespace EF.Utils
{
    public class TimerUtil:Singleton<TimerUtil>
    {
        List<TimerEvent> events;

        public void Initialize()
        {
            events = new List<TimerEvent>();
        }

        //添加计时事件 单位:秒 _delay为延迟时间 通过控制runTimes为-1实现循环执行 _interval为间隔时间
        public void AddEvent(string name, float delay, int runTimes, float interval, Callback callback)
        {
            // Invalid arguments are logged and the event is dropped. The callback must exist,
            // delay and interval must not be negative, and runTimes must be positive or exactly
            // -1.
            if (callback == null)
            {
                Error("TimerUtil.AddEvent() callback is null ");
                return;
            }
            if (delay < 0)
            {
                Error("TimerUtil.AddEvent() delay can not less then 0 ");
                return;
            }
            if (interval < 0)
            {
                Error("TimerUtil.AddEvent() interval can not less then 0 ");
                return;
            }
            if(runTimes <= 0 && runTimes!=-1)
            {
                Error("TimerUtil.AddEvent() runTimes can not less then 0 ");
                return;
            }
            var timerEvent = new  TimerEvent(name, delay, runTimes, interval, callback);
            events.Add(timerEvent);
        }

        public void AddEvent(string name, float delay, int runTimes, float interval, Callback<Object[]> callback, params Object[] parmas)
        {
            // Applies the same checks as the plain overload; the params values are handed to
            // TimerEvent along with the callback.
            if (callback == null)
            {
                Error("TimerUtil.AddEvent() callback is null ");
                return;
            }
            if (delay < 0)
            {
                Error("TimerUtil.AddEvent() delay can not less then 0 ");
                return;
            }
            if (interval < 0)
            {
                Error("TimerUtil.AddEvent() interval can not less then 0 ");
                return;
            }
            if (runTimes <= 0 && runTimes != -1)
            {
                Error("TimerUtil.AddEvent() runTimes can not less then 0 ");
                return;
            }
            var timerEvent = new TimerEvent(name, delay, runTimes, interval, callback, parmas);
            events.Add(timerEvent);
        }

        // 是否注册该计时器
        public bool ContainsEvent(string name) {
            // Names need not be unique, since AddEvent never checks them; this returns true if any
            // event has the name.
            for(int i = 0; i < events.Count; i++) {
                if(events[i].name.Equals(name)) return true;
            }
            return false;
        }

        public void FixedUpdate()
        {
            // Iterates from the end so that removing the current entry does not shift the ones
            // still to visit. The Count check stops the loop if the list was emptied during
            // Execute, e.g. by Dispose.
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events.Count == 0) return;
                TimerEvent e = events[i];
                e.Execute();
                if (e.isComplete)
                {
                    events.Remove(e);
                }
            }
        }

        // 按名字移除计时器
        public void RemoveEvent(string name) {
            // Every event with the name gets OnComplete, but none is taken out of the list here;
            // FixedUpdate does that once isComplete is true.
            for(int i = events.Count - 1; i >= 0; i--)
            {
                if(events[i].name.Equals(name)) {
                    events[i].OnComplete();
                }
            }
        }

        public void RemoveEvent(BoolDelegate<string> condition)
        {
            for (int i = events.Count - 1; i >= 0; i--)
            {
                // condition receives each event name and must not be null; a true result selects
                // that event for OnComplete.
                if (condition(events[i].name))
                {
                    events[i].OnComplete();
                }
            }
        }

        public void Dispose()
        {
            // Clears the list but keeps it, so new events can still be added without calling
            // Initialize again.
            events.Clear();
        }
    }
}
