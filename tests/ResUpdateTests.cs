using System.Collections.Generic;
using System.IO;
using System.Text;
using EF.Config;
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
        server = new TestServer((path, body) => served.TryGetValue(path, out var text) ? Encoding.UTF8.GetBytes(text) : null);
        Configs.ResServerUrl = server.Url;
        Configs.persistentDataPath = persistent;
        Configs.ClientVersion = Configs.RemoteClientVersion = "1.0.0";
        Application.streamingAssetsPath = streaming;
        ResUpdate.Instance.localVersion = null;
    }

    public override void Dispose()
    {
        server.Dispose();
        base.Dispose();
    }

    private string Local(string path) => Path.Combine(persistent, path);

    /// <summary>The file's text, or null while it is missing (the update writes on worker threads).</summary>
    private string Read(string path)
    {
        try { return File.ReadAllText(Local(path)); }
        catch (IOException) { return null; }
    }

    private bool Run()
    {
        bool complete = false;
        ResUpdate.Instance.onComplete = () => complete = true;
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
        served["version.txt"] = "version:2\na.txt:new:3:100\nb.txt:b:1:100\nc.txt:c:1:200\n";
        served["a.txt"] = "new";
        served["b.txt"] = "b";

        Run();
        // The file in the streaming assets and newer on the server is the server's.
        RunUntil(() => Read("b.txt") == "b" && Read("a.txt") == "new");
        Assert.False(File.Exists(Local("old.txt")));
        Assert.False(File.Exists(Local("c.txt")));
        var local = new ResVersion(File.ReadAllText(Local("version.txt")));
        Assert.Equal(new[] { "a.txt", "b.txt" }, new SortedSet<string>(local.data.Keys));
        Assert.Equal("new", local.GetResInfo("a.txt").hash);

        int requests = server.Requests.Count;
        Run();
        Assert.Equal(requests, server.Requests.Count);
        Assert.Equal(ResUpdateStatus.Complete, ResUpdate.Instance.status);
    }

    [Fact]
    public void DifferentClientVersionIsObsolete()
    {
        Configs.RemoteClientVersion = "2.0.0";
        bool obsolete = false;
        ResUpdate.Instance.onClientObsolete = () => obsolete = true;
        ResUpdate.Instance.Initialize();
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
        Assert.Equal("version:7\nui/main.ab:abc:12:100|200\n", version.ToString());
        Assert.Throws<System.FormatException>(() => new ResVersion("version:x\n"));
    }
}
