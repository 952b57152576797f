/*
 * Checks timer delay, interval, run count and removal, the named events that Invoke runs, and that
 * pools destroy what they hold when released or disposed.
 */
using System.Collections.Generic;
using EF.Event;
using EF.Loader;
using EF.Utils;
using UnityEngine;
using Xunit;

public class TimerEventPoolTests : EngineTest
{
    [Fact]
    public void TimersRunAfterDelayEveryIntervalRunTimesTimes()
    {
        int runs = 0;
        var args = new List<object>();
        // Delay 0.1, three runs, 0.04 apart; the first run is expected on the fifth frame, not the
        // fourth.
        TimerUtil.Instance.AddEvent("three", 0.1f, 3, 0.04f, () => runs++);
        // runTimes -1 repeats without end; with zero delay and interval it runs each frame, so
        // fifteen frames give fifteen calls with "x" as the first argument.
        TimerUtil.Instance.AddEvent("ever", 0f, -1, 0f, a => args.Add(a[0]), "x");
        Frames(4);
        Assert.Equal(0, runs);
        Frames(1);
        Assert.Equal(1, runs);
        Frames(10);
        Assert.Equal(3, runs);
        Assert.False(TimerUtil.Instance.ContainsEvent("three"));
        Assert.Equal(15, args.Count);
        Assert.Equal("x", args[0]);

        // Removal by name takes effect before the next tick: two more frames add no calls.
        TimerUtil.Instance.RemoveEvent("ever");
        Frames(2);
        Assert.Equal(15, args.Count);
        Assert.False(TimerUtil.Instance.ContainsEvent("ever"));

        TimerUtil.Instance.AddEvent("a1", 0f, -1, 0f, () => { });
        TimerUtil.Instance.AddEvent("b1", 0f, -1, 0f, () => { });
        TimerUtil.Instance.RemoveEvent(name => name.StartsWith("a"));
        Frames(1);
        Assert.False(TimerUtil.Instance.ContainsEvent("a1"));
        Assert.True(TimerUtil.Instance.ContainsEvent("b1"));
    }

    [Fact]
    public void BadTimerArgumentsAreRefused()
    {
        TimerUtil.Instance.AddEvent("nocb", 0f, 1, 0f, (Callback)null);
        TimerUtil.Instance.AddEvent("delay", -1f, 1, 0f, () => { });
        TimerUtil.Instance.AddEvent("interval", 0f, 1, -1f, a => { }, 1);
        // A runTimes of 0 is refused as well; only two of the log messages are checked.
        TimerUtil.Instance.AddEvent("times", 0f, 0, 0f, () => { });
        foreach (var name in new[] { "nocb", "delay", "interval", "times" })
            Assert.False(TimerUtil.Instance.ContainsEvent(name));
        Assert.Contains("TimerUtil.AddEvent() callback is null", LogLines);
        Assert.Contains("TimerUtil.AddEvent() runTimes can not less then 0", LogLines);
    }

    [Fact]
    public void EventsRunOnceOnInvoke()
    {
        var events = EventSystem.Instance;
        int a = 0, b = 0;
        events.Send("a", () => a++);
        events.Send("a", () => a++);
        events.Send("b", () => b++);
        Assert.Equal(0, a);
        // After two invokes both queued "a" actions have run, and the name is then gone.
        events.Invoke("a");
        events.Invoke("a");
        Assert.Equal(2, a);
        Assert.False(events.Contains("a"));
        events.Remove("b");
        events.Invoke("b");
        Assert.Equal(0, b);
        events.Send("b", () => b++);
        events.Dispose();
        Assert.False(events.Contains("b"));
    }

    [Fact]
    public void PoolsReleaseTheirObjects()
    {
        var pool = PoolManager.Instance.GetPool("p");
        Assert.Same(pool, PoolManager.Instance.GetPool("p"));
        var kept = new GameObject("kept");
        var gone = new GameObject("gone");
        pool.Add(kept);
        pool.Add(gone);
        // An entry destroyed before Release must not stop it from destroying the rest and emptying
        // the list.
        Object.Destroy(gone);
        pool.Release();
        Assert.True(kept == null);
        Assert.Empty(pool.list);

        var other = new GameObject("other");
        PoolManager.Instance.GetPool("q").Add(other);
        // Disposing the manager destroys the objects in its pools and forgets the pools, so
        // GetPool then builds a new one.
        PoolManager.Instance.Dispose();
        Assert.True(other == null);
        Assert.NotSame(pool, PoolManager.Instance.GetPool("p"));
    }
}
