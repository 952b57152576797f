/*
 * Tests the resource update against a local TestServer that serves the texts put into served by
 * path. The constructor gives each test temporary persistent and streaming folders and equal
 * client versions. It also clears ResUpdate's localVersion, which as a singleton would otherwise
 * carry over from earlier tests. Run installs onComplete, calls Initialize and runs frames until
 * completion. The version files used here start with "version:N" and then list one
 * "path:hash:size:field" line per file.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Text;
using EF.Config;
using EF.Loader;
using EF.Version;
using UnityEngine;
using Xunit;

public class ResUpdateTests : EngineTest
{
    private readonly string persistent, streaming;
    private readonly Dictionary<string, string> served = new Dictionary<string, string>();
    private readonly TestServer server;

    public ResUpdateTests()
    {
        persistent = TempDir();
        streaming = TempDir();
        // Unknown paths give null, so the server has no content for them.
        server = new TestServer((path, body) => served.TryGetValue(path, out var text) ? Encoding.UTF8.GetBytes(text) : null);
        Configs.ResServerUrl = server.Url;
        Configs.persistentDataPath = persistent;
        Configs.ClientVersion = Configs.RemoteClientVersion = "1.0.0";
        Application.streamingAssetsPath = streaming;
        ResUpdate.Instance.localVersion = null;
    }

    public override void Dispose()
    {
        // The server goes first, while the engine and the log are still in place.
        server.Dispose();
        base.Dispose();
    }

    private string Local(string path) => Path.Combine(persistent, path);

    /// <summary>The file's text, or null when it is missing.</summary>
    private string Read(string path)
    {
        try { return File.ReadAllText(Local(path)); }
        catch (IOException) { return null; }
    }

    private bool Run(Action atComplete = null)
    {
        bool complete = false;
        // atComplete runs inside onComplete, so what it reads is the disk as it stands at the
        // moment the update reports completion.
        ResUpdate.Instance.onComplete = () => { complete = true; atComplete?.Invoke(); };
        ResUpdate.Instance.Initialize();
        RunUntil(() => complete);
        return complete;
    }

    [Fact]
    public void FirstRunCopiesDeletesObsoleteDownloadsAndWritesLocalVersion()
    {
        File.WriteAllText(Path.Combine(streaming, "version.txt"), "version:1\na.txt:old:3:100\nold.txt:o:3:100\n");
        File.WriteAllText(Path.Combine(streaming, "a.txt"), "old");
        File.WriteAllText(Path.Combine(streaming, "old.txt"), "obs");
        // Streaming v1 has a.txt and old.txt; server v2 has a new a.txt, b.txt and c.txt. As
        // asserted, a.txt takes the server's content, old.txt is removed, b.txt is downloaded, and
        // c.txt, whose last field is 200 rather than 100, is neither written nor recorded.
        served["version.txt"] = "version:2\na.txt:new:3:100\nb.txt:b:1:100\nc.txt:c:1:200\n";
        served["a.txt"] = "new";
        // Large enough to be still on its way to the disk if it were written in the background.
        var big = new string('b', 1 << 23);
        served["b.txt"] = big;

        string a = null, b = null;
        Run(() => (a, b) = (Read("a.txt"), Read("b.txt")));
        // The files are written when the update completes; the file in the streaming assets and
        // newer on the server is the server's.
        Assert.Equal(("new", big.Length), (a, b?.Length));
        Assert.False(File.Exists(Local("old.txt")));
        Assert.False(File.Exists(Local("c.txt")));
        var local = new ResVersion(File.ReadAllText(Local("version.txt")));
        Assert.Equal(new[] { "a.txt", "b.txt" }, new SortedSet<string>(local.data.Keys));
        Assert.Equal("new", local.GetResInfo("a.txt").hash);

        int requests = server.Requests.Count;
        Run();
        // A second run with everything already up to date must send no request at all.
        Assert.Equal(requests, server.Requests.Count);
        Assert.Equal(ResUpdateStatus.Complete, ResUpdate.Instance.status);
    }

    [Fact]
    public void FirstRunCopyStoppedHalfwayIsMadeAgain()
    {
        File.WriteAllText(Path.Combine(streaming, "version.txt"), "version:1\na.txt:old:3:100\n");
        File.WriteAllText(Path.Combine(streaming, "a.txt"), "old");
        served["version.txt"] = "version:1\na.txt:old:3:100\n";
        ResUpdate.Instance.Initialize();
        // A log line starting with "content " marks the point at which the streaming version file
        // has been read.
        RunUntil(() => LogLines.Any(l => l.StartsWith("content ")));
        // The game stops once the streaming version file is read, before a.txt is copied, and
        // starts again.
        ResLoaderProxy.Instance.Initialize(10);
        ResUpdate.Instance.localVersion = null;
        Run();
        Assert.Equal("old", Read("a.txt"));
    }

    [Fact]
    public void FirstRunWithNothingToCopyCompletes()
    {
        File.WriteAllText(Path.Combine(streaming, "version.txt"), "version:1\n");
        served["version.txt"] = "version:1\n";
        Run();
        // With nothing to copy, the streaming version file still ends up verbatim in persistent
        // data.
        Assert.Equal("version:1\n", Read("version.txt"));
    }

    [Fact]
    public void FailedRemoteVersionRaisesOnFailed()
    {
        File.WriteAllText(Local("version.txt"), "version:1\n");
        // Nothing answers on the server's port any more.
        server.Dispose();
        bool failed = false;
        ResUpdate.Instance.onFailed = () => failed = true;
        ResUpdate.Instance.Initialize();
        RunUntil(() => failed);
    }

    [Fact]
    public void DifferentClientVersionIsObsolete()
    {
        Configs.RemoteClientVersion = "2.0.0";
        bool obsolete = false;
        ResUpdate.Instance.onClientObsolete = () => obsolete = true;
        ResUpdate.Instance.Initialize();
        // onClientObsolete fires inside Initialize itself, with no frames run, and no local
        // version is loaded.
        Assert.True(obsolete);
        Assert.Null(ResUpdate.Instance.localVersion);
    }

    [Fact]
    public void ResVersionParsesAndWritesBack()
    {
        var version = new ResVersion("version:7\nui\\main.ab:abc:12:100|200\n");
        Assert.Equal(7, version.version);
        var info = version.GetResInfo("ui/main.ab");
        Assert.Equal(("abc", 12, "100|200"), (info.hash, info.size, info.GetModuleString()));
        // A backslash in the path is stored and written back as a forward slash; a non-numeric
        // version throws FormatException.
        Assert.Equal("version:7\nui/main.ab:abc:12:100|200\n", version.ToString());
        Assert.Throws<System.FormatException>(() => new ResVersion("version:x\n"));
    }
}
