using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using EF.Config;
using EF.Loader;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

public class LoadingTests : EngineTest
{
    private readonly string persistent;
    /// <summary>
    /// The Resources folder beside the program is shared and outlives each test, so a unique name
    /// keeps files from other tests or runs from matching.
    /// </summary>
    private readonly string name = "t" + Guid.NewGuid().ToString("N");

    public LoadingTests()
    {
        persistent = TempDir();
        // Configs is static and some tests switch IsRemote to true, so every test starts again
        // from local mode.
        Configs.IsRemote = false;
        Configs.persistentDataPath = persistent;
    }

    /// <summary>Writes a file under persistentDataPath/PlatformName.</summary>
    private string Remote(string path, byte[] bytes)
    {
        // For example "texts/a.txt" becomes persistent/PlatformName/texts/a.txt, the place where
        // the remote-mode loads in these tests find their files.
        var file = Path.Combine(persistent, Configs.PlatformName, path);
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllBytes(file, bytes);
        return file;
    }

    /// <summary>Writes a file under Resources/ beside the program; returns its Resources path.</summary>
    private static string InResources(string file, byte[] bytes)
    {
        var full = Path.Combine(AppContext.BaseDirectory, "Resources", "test", file);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllBytes(full, bytes);
        // The returned path keeps its extension; callers strip it with Split('.')[0] wherever the
        // key or asset name must not have one.
        return "test/" + file;
    }

    /// <summary>
    /// Builds 33 bytes: the PNG signature, the IHDR chunk length 13 and type, then width at offset
    /// 16 and height at offset 20. HostToNetworkOrder writes both big-endian, as PNG requires, so
    /// Png(12, 34) puts 00 00 00 0C at offset 16. The remaining bytes stay zero; only the size is
    /// checked.
    /// </summary>
    internal static byte[] Png(int width, int height)
    {
        var bytes = new byte[33];
        new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(bytes, 0);
        BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(width)).CopyTo(bytes, 16);
        BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(height)).CopyTo(bytes, 20);
        return bytes;
    }

    private static byte[] Zip(params (string entry, string text)[] entries)
    {
        var ms = new MemoryStream();
        // leaveOpen is true so ms stays readable. Disposing the archive writes the zip's central
        // directory, which is why ToArray comes after the using block.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            foreach (var (entry, text) in entries)
                using (var w = new StreamWriter(zip.CreateEntry(entry).Open())) w.Write(text);
        return ms.ToArray();
    }

    [Fact]
    public void TextLoadsFromResourcesAndFromPersistentData()
    {
        var path = InResources(name + ".txt", Encoding.UTF8.GetBytes("from resources"));
        string text = null;
        var guid = TextLoader.Instance.LoadAsync(path, t => text = t);
        RunUntil(() => text != null);
        Assert.Equal("from resources", text);
        TextLoader.Instance.Dispose(guid);
        // The Resources load is cached under the path without its extension, and disposing the
        // guid must drop it.
        Assert.False(ResourceCache.Instance.ContainsObject(path.Split('.')[0]));

        Configs.IsRemote = true;
        Remote("texts/a.txt", Encoding.UTF8.GetBytes("from persistent data"));
        text = null;
        guid = TextLoader.Instance.LoadAsync("texts/a.txt", t => text = t);
        RunUntil(() => text != null);
        Assert.Equal("from persistent data", text);
        TextLoader.Instance.Dispose(guid);
        // Remote text passes through BytesCache under its relative path, and that entry is gone
        // after dispose.
        Assert.False(BytesCache.Instance.ContainsObject("texts/a.txt"));
    }

    [Fact]
    public void MissingTextCallsOnFailed()
    {
        bool failed = false;
        // Neither the Resources path below nor the remote file further down exists, so both loads
        // must end in onFailed rather than hang.
        TextLoader.Instance.LoadAsync("test/none" + name, t => { }, () => failed = true);
        RunUntil(() => failed);

        Configs.IsRemote = true;
        failed = false;
        TextLoader.Instance.LoadAsync("none" + name + ".txt", t => { }, () => failed = true);
        RunUntil(() => failed);
    }

    [Fact]
    public void SpritesHaveTheImagesSize()
    {
        var path = InResources(name + ".png", Png(12, 34));
        Sprite sprite = null;
        SpriteLoader.Instance.LoadAsync(path, s => sprite = s);
        RunUntil(() => sprite != null);
        // The sprite's rect must match the header's 12 by 34; the remote load checks its texture
        // size instead.
        Assert.Equal((12f, 34f), (sprite.rect.width, sprite.rect.height));

        Configs.IsRemote = true;
        Remote("img/b.png", Png(56, 78));
        sprite = null;
        var guid = SpriteLoader.Instance.LoadAsync("img/b.png", s => sprite = s);
        RunUntil(() => sprite != null);
        Assert.Equal((56, 78), (sprite.texture.width, sprite.texture.height));
        SpriteLoader.Instance.Dispose(guid);
        Assert.False(ObjectCache.Instance.ContainsObject("img/b.png"));
    }

    [Fact]
    public void PrefabsLoadFromResourcesAndFromBundles()
    {
        var path = InResources(name + ".prefab", new byte[0]);
        UnityEngine.Object prefab = null;
        // Only the extension is swapped to ".ab"; in local mode the load is expected to find the
        // Resources asset named after the path without extension.
        var guid = GOLoader.Instance.LoadAsync(path.Split('.')[0] + ".ab", o => prefab = o);
        RunUntil(() => prefab != null);
        Assert.Equal(name, prefab.name);
        GOLoader.Instance.Dispose(guid);

        Configs.IsRemote = true;
        // The manifest bundle is named after PlatformName. Its lines give each bundle and, after
        // the colon, its dependencies, so main.ab depends on dep.ab and dep.ab on nothing.
        Remote(Configs.PlatformName + ".ab", Zip(("AssetBundleManifest", "ui/main.ab:ui/dep.ab\nui/dep.ab:\n")));
        Remote("ui/dep.ab", Zip(("assets/resources/ui/dep.txt", "dep")));
        Remote("ui/main.ab", Zip(("assets/resources/ui/main.prefab", "")));
        prefab = null;
        guid = GOLoader.Instance.LoadAsync("ui/main.ab", o => prefab = o, () => Assert.Fail("bundle load failed"));
        RunUntil(() => prefab != null);
        Assert.Equal("main", prefab.name);
        // Loading main.ab must also have loaded its dependency into ABCache.
        Assert.True(ABCache.Instance.ContainsObject("ui/dep.ab"));
        GOLoader.Instance.Dispose(guid);
        Assert.False(ObjectCache.Instance.ContainsObject("ui/main.ab"));
        Assert.False(ABCache.Instance.ContainsObject("ui/main.ab"));

        // A bundle still loading when its loader is disposed is unloaded, not kept.
        int loaded = AssetBundle.GetAllLoadedAssetBundles().Count();
        // Dispose is called right after Load, before the async bundle load can finish. Frames(2)
        // lets it finish, and an unchanged count shows that the late bundle was unloaded.
        var late = new ABResLoader(new DirInfo("ui/late.ab", "", ResLoader.LoaderType.AB), Zip(("a.txt", "a")));
        late.Load();
        late.Dispose();
        Frames(2);
        Assert.Equal(loaded, AssetBundle.GetAllLoadedAssetBundles().Count());
    }

    [Fact]
    public void WWWReadsAFileUnderPersistentData()
    {
        Remote("w/c.txt", Encoding.UTF8.GetBytes("www text"));
        WWW www = null;
        // IsRemote is still false here, yet the WWW load reads from
        // persistentDataPath/PlatformName.
        var guid = WWWLoader.Instance.LoadAsync("w/c.txt", w => www = w);
        RunUntil(() => www != null);
        Assert.Equal("www text", www.text);
        WWWLoader.Instance.Dispose(guid);
        Assert.False(WWWCache.Instance.ContainsObject("w/c.txt"));
    }

    [Fact]
    public void HttpGetAndPostReachTheServer()
    {
        // The server echoes "path:body", so a GET, which has an empty body, comes back as "path:".
        using var server = new TestServer((path, body) => Encoding.UTF8.GetBytes(path + ":" + Encoding.UTF8.GetString(body)));
        Configs.ResServerUrl = server.Url;
        string got = null, posted = null;
        // Relative paths are appended to ResServerUrl with a slash, as the expected "url:" log
        // line in the timeout test shows.
        HttpLoader.Instance.HttpGetAsync("get" + name, 5, 3, req => got = req.downloadHandler.text);
        HttpLoader.Instance.HttpPostAsync("post" + name, 5, 3, Encoding.UTF8.GetBytes("body"), req => posted = req.downloadHandler.text);
        RunUntil(() => got != null && posted != null);
        Assert.Equal("get" + name + ":", got);
        Assert.Equal("post" + name + ":body", posted);

        UnityWebRequest utilGet = null;
        string utilPost = null;
        EF.Utils.HttpUtil.Instance.HttpGetRequest(server.Url + "/u", req => utilGet = req);
        EF.Utils.HttpUtil.Instance.HttpPostRequest(server.Url + "/p", new byte[] { 65, 66 }, (code, text) => utilPost = code + " " + text);
        RunUntil(() => utilGet != null && utilPost != null);
        Assert.Equal((200L, "u:"), (utilGet.responseCode, utilGet.downloadHandler.text));
        // The bytes 65 and 66 come back as "AB"; this callback receives the status code and the
        // text instead of the request.
        Assert.Equal("200 p:AB", utilPost);
    }

    [Fact]
    public void TimeoutIsRetriedUntilTryCountThenFails()
    {
        // This handler returns null for every path, which here means the server sends no reply, so
        // every attempt runs into its 1-second timeout.
        using var server = new TestServer((path, body) => null);
        Configs.ResServerUrl = server.Url;
        bool getFailed = false, postFailed = false;
        HttpLoader.Instance.HttpGetAsync("slow" + name, 1, 2, req => Assert.Fail("no reply expected"), () => getFailed = true);
        HttpLoader.Instance.HttpPostAsync("slowpost" + name, 1, 2, new byte[1], req => Assert.Fail("no reply expected"), () => postFailed = true);
        // GET and POST run side by side, each through two 1-second timeouts, which fits well
        // within the 15 seconds allowed.
        RunUntil(() => getFailed && postFailed, 15);
        // Two calls with a try count of 2 each give 4 requests, so an attempt that times out is
        // retried.
        Assert.Equal(4, server.Requests.Count);
        Assert.Contains("Request timeout url: " + server.Url + "/slow" + name, LogLines);
    }

    /// <summary>Counts the loads that the queue starts.</summary>
    private sealed class CountingLoader : FileResLoader
    {
        /// <summary>
        /// Static so that every CountingLoader adds to one count. The test resets it before each
        /// check, and test parallelization is disabled for the assembly.
        /// </summary>
        public static int started;
        public CountingLoader(DirInfo dir) : base(dir, 1) { }
        public override void Load() { started++; base.Load(); }
    }

    [Fact]
    public void QueueStartsAtMostLimitAndSameUrlCompletesToo()
    {
        Remote("q/same.txt", new byte[] { 1 });
        for (int i = 0; i < 4; i++) Remote("q/" + i + ".txt", new byte[] { 2 });
        var proxy = new LoaderProxy();
        // Allows at most 2 loads to run at once.
        proxy.Initialize(2);
        CountingLoader.started = 0;
        int done = 0;
        var root = Path.Combine(persistent, Configs.PlatformName);
        var loaders = new List<ResLoader>();
        for (int i = 0; i < 4; i++)
        {
            var loader = new CountingLoader(new DirInfo("q/" + i + ".txt", root, ResLoader.LoaderType.FILE));
            loader.onComplete += b => done++;
            proxy.AddLoader(loader);
        }
        // One Update starts only 2 of the 4 queued loaders. The proxy is not driven by frames, so
        // the test calls Update itself inside RunUntil.
        proxy.Update();
        Assert.Equal(2, CountingLoader.started);
        RunUntil(() => { proxy.Update(); return done == 4; });

        byte[] first = null, second = null;
        var a = new CountingLoader(new DirInfo("q/same.txt", root, ResLoader.LoaderType.FILE));
        var b = new CountingLoader(new DirInfo("q/same.txt", root, ResLoader.LoaderType.FILE));
        a.onComplete += bytes => first = bytes;
        b.onComplete += bytes => second = bytes;
        proxy.AddLoader(a);
        proxy.AddLoader(b);
        RunUntil(() => { proxy.Update(); return first != null && second != null; });
        // Both loaders for the same file must get the very same array.
        Assert.Same(first, second);

        // Loaders that fail free their slots.
        int failed = 0;
        for (int i = 0; i < 2; i++)
        {
            var missing = new CountingLoader(new DirInfo("q/none" + i + ".txt", root, ResLoader.LoaderType.FILE));
            missing.onFailed += () => failed++;
            proxy.AddLoader(missing);
        }
        // With a limit of 2, these two failed loaders would block the queue if they kept their
        // slots.
        RunUntil(() => { proxy.Update(); return failed == 2; });
        CountingLoader.started = 0;
        proxy.AddLoader(new CountingLoader(new DirInfo("q/1.txt", root, ResLoader.LoaderType.FILE)));
        proxy.Update();
        // One loader starting in a single Update shows that the failed loaders gave back their
        // slots.
        Assert.Equal(1, CountingLoader.started);

        // Disposing the queue disposes every loader in it, running and waiting.
        for (int i = 0; i < 4; i++)
        {
            loaders.Add(new CountingLoader(new DirInfo("q/gone" + i + ".txt", root, ResLoader.LoaderType.FILE)));
            proxy.AddLoader(loaders[i]);
        }
        // After this Update 2 of the 4 loaders are running and 2 are waiting; OnDispose must mark
        // all of them disposed.
        proxy.Update();
        proxy.OnDispose();
        Assert.All(loaders, loader => Assert.True(loader.isDisposed));
    }

    [Fact]
    public void CachesKeepWhileReferencedAndFreeAtLastRelease()
    {
        // A real bundle is needed so that ABCache has something to unload on the last release.
        var bundle = AssetBundle.LoadFromMemoryAsync(Zip(("a.txt", "a")));
        var asset = new GameObject("cached");
        var texture = new Texture2D(1, 1);
        RunUntil(() => bundle.isDone);

        // Two Retains and one Release leave the entry in place. The second Release frees it, after
        // which GetObject gives null.
        void Check<T>(EF.Templete.ICache<T> cache, T value)
        {
            cache.Retain(name, value);
            cache.Retain(name, value);
            cache.Release(name);
            Assert.True(cache.ContainsObject(name));
            Assert.Equal(value, cache.GetObject(name));
            cache.Release(name);
            Assert.False(cache.ContainsObject(name));
            Assert.Null(cache.GetObject(name));
        }

        Check(ABCache.Instance, bundle.assetBundle);
        // A bundle unloaded on the last release compares equal to null, in the same way as a
        // destroyed Unity object.
        Assert.True(bundle.assetBundle == null);
        Check(BytesCache.Instance, new byte[] { 1 });
        Check<UnityEngine.Object>(ResourceCache.Instance, texture);
        Check<UnityEngine.Object>(ObjectCache.Instance, asset);
        // ObjectCache destroys the GameObject on its last release.
        Assert.True(asset == null);
        Check(UnityWebRequestCache.Instance, UnityWebRequest.Get("x"));
        Check(WWWCache.Instance, new WWW(persistent + "/none"));
    }
}
