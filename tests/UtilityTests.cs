/*
 * Exercises the utility classes one area per test: byte writers and readers, file helpers, time
 * and maths, random ranges, preferences, GameObject and string extensions, and thread handoff.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EF.Loader;
using EF.Utils;
using UnityEngine;
using Xunit;

public class UtilityTests : EngineTest
{
    [Fact]
    public void BinaryWritesIntsAndShortsInNetworkOrder()
    {
        var binary = new Binary();
        // By default ints and shorts are written high byte first, so 0x01020304 then 0x0506 gives
        // the bytes 1 to 6 in order.
        binary.WriteInt(0x01020304);
        binary.WriteShort(0x0506);
        binary.WriteString("ok");
        var bytes = binary.Bytes();
        Assert.Equal(new byte[] { 1, 2, 3, 4, 5, 6 }, bytes.Take(6));
        var read = new Binary(bytes);
        Assert.Equal((0x01020304, (short)0x0506, "ok"), (read.ReadInt(), read.ReadShort(), read.ReadString()));
        Assert.False(read.Readable);

        // With isChange off the int is written in the machine's own order, matching BitConverter.
        var host = new Binary { isChange = false };
        host.WriteInt(0x01020304);
        Assert.Equal(BitConverter.GetBytes(0x01020304), host.Bytes());
    }

    [Fact]
    public void EByteRoundTripsAndPackagesWithDes()
    {
        // The value given to the constructor is written first as a single byte, ahead of
        // everything else.
        var e = new EByte(7);
        e.WriteInt(0x01020304).WriteShort(-2).WriteString("héllo").WriteFloat(1.5f).WriteIntArray(new[] { 9, 10 }).WriteByteArray(new byte[] { 3 });
        var plain = e.Bytes();
        Assert.Equal(e.getPosition(), plain.Length);
        // 7 is that leading byte, 4,3,2,1 the int high byte first, and 0xFE,0xFF the short -2 in
        // two's complement.
        Assert.Equal(new byte[] { 7, 4, 3, 2, 1, 0xFE, 0xFF }, plain.Take(7));
        var read = new EByte(plain);
        Assert.Equal(7, read.ReadByte());
        Assert.Equal((0x01020304, (short)-2, "héllo", 1.5f), (read.ReadInt(), read.ReadShort(), read.ReadString(), read.ReadFloat()));
        // The int array was written as its count, 2, followed by each element as an int.
        Assert.Equal(2, read.ReadInt());
        Assert.Equal((9, 10), (read.ReadInt(), read.ReadInt()));
        Assert.Equal(new byte[] { 3 }, read.ReadByteArray());
        Assert.True(read.isEnd());
        Assert.Equal(plain, read.Bytes());

        var package = e.Package();
        var head = new EByte(package);
        // A package is a two-byte length, then a body of that size which DESDecrypt turns back
        // into the plain bytes.
        int length = head.ReadShort();
        Assert.Equal(package.Length - 2, length);
        Assert.Equal(plain, EByte.DESDecrypt(package.Skip(2).ToArray()));
    }

    [Fact]
    public void BinaryConverterReadsBytes()
    {
        // The leading bytes EF BB BF are the UTF-8 byte order mark, which ToString drops.
        Assert.Equal("a", BinaryConverter.ToString(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'a' }));
        Assert.Equal(5, BinaryConverter.ToInt(new byte[] { 5 }));
        // ToInt reads high byte first for 1, 2 or 4 bytes: {1, 2} gives 0x0102.
        Assert.Equal(0x0102, BinaryConverter.ToInt(new byte[] { 1, 2 }));
        Assert.Equal(0x01020304, BinaryConverter.ToInt(new byte[] { 1, 2, 3, 4 }));
        Assert.True(BinaryConverter.ToBoolean(new byte[] { 1 }));
        var sprite = BinaryConverter.ToImage(BinaryConverter.ToTexture2D(LoadingTests.Png(3, 4)));
        Assert.Equal((3f, 4f), (sprite.rect.width, sprite.rect.height));
    }

    [Fact]
    public void FileUtilFoldersAndFiles()
    {
        var src = TempDir();
        Directory.CreateDirectory(Path.Combine(src, "sub"));
        File.WriteAllText(Path.Combine(src, "a.txt"), "a");
        File.WriteAllText(Path.Combine(src, "sub", "b.skip"), "b");
        var found = new List<string>();
        FileUtil.Pack(src, found.Add);
        Assert.Equal(2, found.Count);
        found.Clear();
        // The third argument filters directories; returning false for "sub" keeps its file out of
        // the walk.
        FileUtil.Pack(src, info => found.Add(info.Name), dir => dir.Name != "sub");
        Assert.Equal(new[] { "a.txt" }, found);

        var copy = Path.Combine(TempDir(), "copy");
        // A source path relative to the working directory.
        var oldDir = Directory.GetCurrentDirectory();
        Directory.SetCurrentDirectory(Path.GetDirectoryName(src));
        // The destination comes first; the predicate leaves out matching files, here the .skip
        // file.
        try { FileUtil.CopyFolder(copy, Path.GetFileName(src), path => path.EndsWith(".skip")); }
        finally { Directory.SetCurrentDirectory(oldDir); }
        Assert.True(File.Exists(Path.Combine(copy, "a.txt")));
        Assert.False(File.Exists(Path.Combine(copy, "sub", "b.skip")));
        var moved = Path.Combine(TempDir(), "moved");
        // ShearFolder moves: the source folder is gone afterwards, and its contents sit under the
        // destination.
        FileUtil.ShearFolder(moved, src);
        Assert.False(Directory.Exists(src));
        Assert.Equal("b", File.ReadAllText(Path.Combine(moved, "sub", "b.skip")));
        FileUtil.DeleteFolderFiles(moved);
        Assert.Empty(Directory.GetFileSystemEntries(moved));

        var file = Path.Combine(moved, "deep", "x.bin");
        FileUtil.PasteFile(file, new byte[] { 1, 2 });
        FileUtil.CopyFile(file + ".copy", file);
        // RenameFile, like CopyFile, takes the new path first and the existing one second.
        FileUtil.RenameFile(file + ".new", file + ".copy");
        Assert.Equal(new byte[] { 1, 2 }, FileUtil.LoadFile(file + ".new"));
        // After the rename the .copy path no longer exists, and LoadFile gives null for it.
        Assert.Null(FileUtil.LoadFile(file + ".copy"));
        // CreatText on an existing file leaves its bytes as they were.
        FileUtil.CreatText(file, "text");
        Assert.Equal(new byte[] { 1, 2 }, File.ReadAllBytes(file));
        Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", FileUtil.GenHash(Encoding.ASCII.GetBytes("abc")));
        Assert.NotEqual(FileUtil.GenerateGUID(), FileUtil.GenerateGUID());
        // 2048 bytes is 2 KB and 1048576 bytes is 1 MB, both on a base of 1024.
        Assert.Equal((2f, 1f), (FileUtil.ByteToKb(2048), FileUtil.ByteToMb(1048576)));
        Assert.Equal(("file:///x", "file://x", "x"), (FileUtil.AddFile3Preamble("x"), FileUtil.AddFile2Preamble("x"), FileUtil.TrimStart("\\/x")));
    }

    [Fact]
    public void TimeMathsAndRandom()
    {
        // Counts seconds from the epoch: one day later is 86400.
        Assert.Equal(86400, TimeStampUtil.GetTimeStampTotalSecond(new DateTime(1970, 1, 2)));
        Assert.Equal("1/1 08:00", TimeStampUtil.TimeStampToDateString(0, "m:d h:m"));
        // 3725 seconds is 1 hour, 2 minutes and 5 seconds.
        Assert.Equal("01:02:05", TimeStampUtil.SecondsToString(3725));
        Assert.InRange(TimeStampUtil.GetTimeSpanLocalTime(), DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 5, DateTimeOffset.UtcNow.ToUnixTimeSeconds());

        // Ceil and floor keep their meaning for negatives: -1.5 goes up to -1 and down to -2.
        Assert.Equal((-1, 2, 2), (MathUtil.CeilToInt(-1.5f), MathUtil.CeilToInt(1.2f), MathUtil.CeilToInt(2f)));
        Assert.Equal((-2, -2, 1), (MathUtil.FloorToInt(-1.5f), MathUtil.FloorToInt(-2f), MathUtil.FloorToInt(1.7f)));
        // A straight path of three points is at its middle point halfway.
        Assert.Equal(new Vector3(1, 2, 0), MathUtil.Bezier(new[] { Vector3.zero, new Vector3(1, 2, 0), new Vector3(2, 4, 0) }, 0.5f));

        var seen = new HashSet<int>();
        for (int i = 0; i < 200; i++) seen.Add(RandomUtil.Instance.Range(3, 6));
        // 200 draws from Range(3, 6) hit exactly 3, 4 and 5, so the upper bound is excluded.
        Assert.Equal(new[] { 3, 4, 5 }, seen.OrderBy(x => x));
        // Equal bounds give 0 and log a message.
        Assert.Equal(0, RandomUtil.Instance.Range(5, 5));
        Assert.Contains("max less or equal then min", LogLines);
    }

    [Fact]
    public void PreferencesComeBackAndMissingKeysGiveDefaults()
    {
        RegeditUtil.WriteString("s", "v");
        RegeditUtil.WriteInt("i", 3);
        RegeditUtil.WriteFloat("f", 0.5f);
        Assert.Equal(("v", 3, 0.5f), (RegeditUtil.ReadString("s"), RegeditUtil.ReadInt("i"), RegeditUtil.ReadFloat("f")));
        // Missing keys read as an empty string, -1 and -1f.
        Assert.Equal(("", -1, -1f), (RegeditUtil.ReadString("none"), RegeditUtil.ReadInt("none"), RegeditUtil.ReadFloat("none")));
    }

    [Fact]
    public void GameObjectAndStringExtensions()
    {
        var parent = new GameObject("parent");
        var child = new GameObject("child").Parent(parent.transform).Name("kid");
        // Setting the layer on the parent also reaches the child.
        parent.Layer(5);
        Assert.Equal((5, "kid"), (child.layer, child.name));
        var clone = parent.Clone();
        // The cloned child's name also carries the "(Clone)" suffix.
        Assert.Equal("kid(Clone)", clone.transform.Cast<Transform>().Single().gameObject.name);
        child.transform.Hide();
        Assert.False(child.activeInHierarchy);
        child.transform.Show();
        Assert.True(child.activeInHierarchy);
        parent.DestroySelf();
        Assert.True(child == null);

        Assert.Equal("abcd", "a".StringConcat("b", "c", "d"));
        Assert.Equal("a12", "a".StringConcat(1, 2));
        // Decoding keeps the byte order mark as a leading U+FEFF, which Utf8WithoutBOM removes; a
        // string without it comes back unchanged.
        Assert.Equal("abc", Encoding.UTF8.GetString(new byte[] { 0xEF, 0xBB, 0xBF, (byte)'a', (byte)'b', (byte)'c' }).Utf8WithoutBOM());
        Assert.Equal("abc", "abc".Utf8WithoutBOM());
    }

    [Fact]
    public void ThreadsAndMainThreadQueue()
    {
        int main = Thread.CurrentThread.ManagedThreadId, worker = main;
        var started = new ManualResetEventSlim();
        EF.Loader.ThreadProxy.Instance.StartThread(state => { worker = Thread.CurrentThread.ManagedThreadId; started.Set(); });
        // The five-second limit keeps a thread that never starts from hanging the test.
        Assert.True(started.Wait(5000));
        Assert.NotEqual(main, worker);

        int runs = 0;
        Frames(3);
        ThreadSync.Instance.Enqueue(() => runs++);
        ThreadSync.Instance.Enqueue(() => runs++);
        Frames(1);
        // One queued action runs per frame: the second needs another frame.
        Assert.Equal(1, runs);
        Frames(1);
        Assert.Equal(2, runs);

        int back = 0;
        // The callback queued from RunAsync's work runs on the main thread, so the id it records
        // equals the test's own.
        Loom.RunAsync(() => Loom.QueueOnMainThread(obj => back = Thread.CurrentThread.ManagedThreadId));
        RunUntil(() => back != 0);
        Assert.Equal(main, back);
    }
}
