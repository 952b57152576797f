// A plain stand-in for the Unity engine (not Unity): assets, Resources, asset bundles (zip
// archives of their assets), async operations, maths, the application's paths and PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    /// <summary>Done on a later frame than the one it was made in, once its work has finished.</summary>
    public class AsyncOperation : YieldInstruction
    {
        private readonly int madeFrame = Time.frameCount;
        internal Task work;
        public bool isDone => Time.frameCount > madeFrame && (work == null || work.IsCompleted);
    }

    public class ResourceRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => isDone ? loaded : null;
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle bundle;
        // Like the engine's, reading it before isDone waits for the bundle (here made at once).
        public AssetBundle assetBundle => bundle;
    }

    public class AssetBundleRequest : AsyncOperation
    {
        internal Object loaded;
        public Object asset => isDone ? loaded : null;
    }

    public static class Resources
    {
        private static readonly string[] extensions = { ".txt", ".csv", ".json", ".bytes", ".png", ".jpg", ".mat", ".prefab" };

        /// <summary>Looks the path up, without its extension, under Resources/ beside the program.</summary>
        public static ResourceRequest LoadAsync(string path)
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            var found = extensions.Select(e => file + e).FirstOrDefault(File.Exists);
            return new ResourceRequest { loaded = found == null ? null : Asset.FromBytes(found, File.ReadAllBytes(found)) };
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    internal static class Asset
    {
        // Makes the asset that a file of this name holds, by its extension.
        internal static Object FromBytes(string file, byte[] bytes)
        {
            var name = Path.GetFileNameWithoutExtension(file);
            switch (Path.GetExtension(file).ToLowerInvariant())
            {
                case ".png":
                case ".jpg":
                    var tex = new Texture2D(1, 1) { name = name };
                    return tex.LoadImage(bytes) ? tex : null;
                case ".mat": return new Material { name = name };
                case ".prefab": return new GameObject(name);
                default: return new TextAsset(bytes) { name = name };
            }
        }
    }

    public class TextAsset : Object
    {
        public byte[] bytes { get; }
        public string text => Encoding.UTF8.GetString(bytes);
        public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text)) { }
        internal TextAsset(byte[] bytes) { this.bytes = bytes; }
    }

    public class Material : Object { }

    public enum TextureFormat { ARGB32 = 5 }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }

        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }

        /// <summary>Takes the image's size from a PNG header; other bytes give false.</summary>
        public bool LoadImage(byte[] data)
        {
            byte[] signature = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (data == null || data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture.name };
    }

    /// <summary>A stand-in bundle is a zip archive whose entries are its assets by asset path.</summary>
    public class AssetBundle : Object
    {
        private Dictionary<string, byte[]> entries;
        private readonly List<Object> loaded = new List<Object>();
        private static readonly List<AssetBundle> all = new List<AssetBundle>();

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() => all.Where(b => b != null).ToArray();

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            AssetBundle bundle = null;
            try
            {
                using var zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read);
                bundle = new AssetBundle { entries = new Dictionary<string, byte[]>(StringComparer.OrdinalIgnoreCase) };
                foreach (var e in zip.Entries)
                {
                    using var s = e.Open();
                    var ms = new MemoryStream();
                    s.CopyTo(ms);
                    bundle.entries[e.FullName] = ms.ToArray();
                }
            }
            catch (InvalidDataException) { bundle = null; }
            if (bundle != null) all.Add(bundle);
            return new AssetBundleCreateRequest { bundle = bundle };
        }

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            Object asset = null;
            if (!destroyed && entries.TryGetValue(name, out var bytes))
                asset = name == "AssetBundleManifest" ? new AssetBundleManifest(Encoding.UTF8.GetString(bytes)) : Asset.FromBytes(name, bytes);
            if (asset != null) loaded.Add(asset);
            return new AssetBundleRequest { loaded = asset };
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) loaded.ForEach(Destroy);
            Destroy(this);
        }
    }

    /// <summary>Each line of the manifest entry reads "bundle:dep1,dep2".</summary>
    public class AssetBundleManifest : Object
    {
        private readonly Dictionary<string, string[]> deps = new Dictionary<string, string[]>();

        internal AssetBundleManifest(string text)
        {
            foreach (var line in text.Split('\n').Select(l => l.Trim()).Where(l => l.Contains(':')))
            {
                var parts = line.Split(':');
                deps[parts[0]] = parts[1].Split(',', StringSplitOptions.RemoveEmptyEntries);
            }
        }

        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var todo = new Queue<string>(new[] { assetBundleName });
            while (todo.Count > 0)
                if (deps.TryGetValue(todo.Dequeue(), out var direct))
                    foreach (var d in direct.Where(d => !all.Contains(d))) { all.Add(d); todo.Enqueue(d); }
            return all.ToArray();
        }
    }

    public static class Application
    {
        // The host may point these elsewhere.
        public static string streamingAssetsPath { get; set; } = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        // Like the engine's, the folder exists when it is read.
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(persistentData); return persistentData; }
            set => persistentData = value;
        }
        private static string persistentData =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "EF");
    }

    /// <summary>Kept in memory for the run.</summary>
    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public static bool HasKey(string key) => values.ContainsKey(key);
        public static string GetString(string key) => values.TryGetValue(key, out var v) && v is string s ? s : "";
        public static void SetString(string key, string value) => values[key] = value;
        public static int GetInt(string key) => values.TryGetValue(key, out var v) && v is int i ? i : 0;
        public static void SetInt(string key, int value) => values[key] = value;
        public static float GetFloat(string key) => values.TryGetValue(key, out var v) && v is float f ? f : 0f;
        public static void SetFloat(string key, float value) => values[key] = value;
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public static Vector3 zero => new Vector3(0, 0, 0);
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator *(float d, Vector3 a) => new Vector3(d * a.x, d * a.y, d * a.z);
        public override string ToString() => $"({x}, {y}, {z})";
    }

    public struct Vector4
    {
        public float x, y, z, w;
        public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static float Pow(float f, float p) => (float)Math.Pow(f, p);
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();
        /// <summary>An int in [min, max); min when the range is empty.</summary>
        public static int Range(int min, int max) => max <= min ? min : random.Next(min, max);
    }
}
