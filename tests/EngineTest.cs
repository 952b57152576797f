using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// A game under the engine stand-in: a GameObject with GameMain, frames run by the test, and the
/// console (the engine's log) captured.
/// </summary>
public abstract class EngineTest : IDisposable
{
    protected readonly GameObject host;
    private readonly StringWriter log = new StringWriter();
    private readonly TextWriter oldOut = Console.Out, oldError = Console.Error;

    protected EngineTest()
    {
        var writer = TextWriter.Synchronized(log);
        Console.SetOut(writer);
        Console.SetError(writer);
        host = new GameObject("GameMain");
        host.AddComponent<GameMain>();
    }

    public virtual void Dispose()
    {
        foreach (var dir in tempDirs)
        {
            try { Directory.Delete(dir, true); }
            catch (IOException) { }
        }
        UnityEngine.Object.Destroy(host);
        Console.SetOut(oldOut);
        Console.SetError(oldError);
    }

    protected string[] LogLines => log.ToString().Split('\n').Select(l => l.Trim()).ToArray();

    protected static void Frames(int count)
    {
        for (int i = 0; i < count; i++) Player.Frame();
    }

    /// <summary>Runs frames until done holds, failing the test after the given seconds.</summary>
    protected static void RunUntil(Func<bool> done, double seconds = 10)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out waiting for the frames");
            Player.Frame();
            Thread.Sleep(1);
        }
    }

    private readonly List<string> tempDirs = new List<string>();

    /// <summary>A new folder, deleted with the test.</summary>
    protected string TempDir()
    {
        var dir = Path.Combine(Path.GetTempPath(), "ef-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        tempDirs.Add(dir);
        return dir;
    }
}
