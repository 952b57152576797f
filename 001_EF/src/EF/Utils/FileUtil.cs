/*
 * Filesystem helpers built around a recursive directory walk: Pack visits every file under a
 * folder and hands each one to a callback. The copy and move operations use that walk together
 * with CopyFile to rebuild a tree under a new root. Folders are created one path segment at a
 * time. Copy and paste helpers clear their target first, so existing files and folders are
 * replaced rather than merged. The rest are small helpers for reading, hashing, id strings and
 * size conversion.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using EF.Event;

namespace EF.Utils
{
    public class FileUtil
    {
        public static string TrimStart(string p)
        {
            // Strips every leading slash or backslash, e.g. "/a/b" gives "a/b".
            return p.TrimStart('\\', '/');
        }

        public static string AddFile3Preamble(string p)
        {
            return "file:///" + p;
        }

        public static string AddFile2Preamble(string p)
        {
            return "file://" + p;
        }

        private static SHA1Managed sHA1Managed = new SHA1Managed();

        public static void Pack(string src, VoidDelegate<string> call = null)
        {
            // Nothing is walked without a callback. The walk is depth-first: subdirectories are
            // entered as they are met and are never reported themselves, and only files reach
            // call, as full paths.
            if (call == null) return;

            DirectoryInfo root = new DirectoryInfo(src);
            FileSystemInfo[] files = root.GetFileSystemInfos();
            int length = files.Length;
            for (int i = 0; i < length; i++)
            {
                if (files[i] is DirectoryInfo)
                {
                    Pack(files[i].FullName, call);
                }
                else
                {
                    call(files[i].FullName);
                }
            }
        }

        public static void Pack(string source, VoidDelegate<FileSystemInfo> call, BoolDelegate<FileSystemInfo> condition)
        {
            if (call == null) return;

            DirectoryInfo dir = new DirectoryInfo(source);
            FileSystemInfo[] files = dir.GetFileSystemInfos();
            int length = files.Length;
            for (int i = 0; i < length; i++)
            {
                if (files[i] is DirectoryInfo)
                {
                    // condition filters only directories: a false result skips that whole subtree,
                    // while files are always passed to call. A null condition enters every
                    // subdirectory.
                    if (condition == null || condition(files[i]))
                    {
                        Pack(files[i].FullName, call, condition);
                    }
                }
                else
                {
                    call(files[i]);
                }
            }
        }

        public static void CheckFolder(string des)
        {
            // Takes the parent folder of a file path, so a file can be written to a path whose
            // folders do not exist yet.
            CreatFolder(Path.GetDirectoryName(des));
        }

        public static void CreatFolder(string des)
        {
            string tempDir = "";
            // Separators are normalized and each prefix is created in turn, e.g. "a\b/c" yields a,
            // a/b and a/b/c. For "/x/y" the first segment is empty and skipped, so the prefixes
            // become "/x" and "/x/y" and stay absolute.
            string[] array = des.Replace('\\', '/').Split('/');
            for (int i = 0; i < array.Length; i++)
            {
                if (i == 0)
                {
                    tempDir = array[i];
                    if (tempDir.Length > 0 && !Directory.Exists(tempDir))
                    {
                        Directory.CreateDirectory(tempDir);
                    }
                }
                else
                {
                    tempDir = tempDir + "/" + array[i];
                    if (!Directory.Exists(tempDir))
                    {
                        Directory.CreateDirectory(tempDir);
                    }
                }
            }
        }

        public static void CopyFolder(string des, string src)
        {
            // The destination is deleted first, so anything already there is lost rather than
            // merged.
            DeleteFolder(des);
            CreatFolder(des);
            // Pack gives full names, so the source's full path is cut off.
            int cut = Path.GetFullPath(src).Length + 1;
            VoidDelegate<string> callback = (str) =>
            {
                // For a source whose full path is "/p/src" (length 6, cut 7), the file
                // "/p/src/a/b.txt" becomes "a/b.txt" and is copied to des/a/b.txt.
                string tempStr = str.Substring(cut);
                tempStr = Path.Combine(des, tempStr);
                CopyFile(tempStr, str);
            };
            Pack(src, callback);
        }

        public static void CopyFolder(string des, string src, BoolDelegate<string> del)
        {
            DeleteFolder(des);
            CreatFolder(des);
            int cut = Path.GetFullPath(src).Length + 1;
            VoidDelegate<string> callback = (str) =>
            {
                // A true result from del excludes that file; every other file is copied.
                if (del != null && del(str)) return;
                string tempStr = str.Substring(cut);
                tempStr = Path.Combine(des, tempStr);
                CopyFile(tempStr, str);
            };
            Pack(src, callback);
        }

        public static void CopyFile(string des, string src)
        {
            // File.Copy throws when the target exists, so the old file is removed first, and
            // CheckFolder creates any missing folders.
            DeleteFile(des);
            CheckFolder(des);
            File.Copy(src, des);
        }

        public static void PasteFile(string des, byte[] bytes)
        {
            DeleteFile(des);
            CheckFolder(des);
            File.WriteAllBytes(des, bytes);
        }

        public static void RenameFile(string des, string src)
        {
            // This is a move done as copy then delete, so the source is removed only after the
            // copy returned without throwing.
            CopyFile(des, src);
            DeleteFile(src);
        }

        public static void ShearFolder(string des, string src)
        {
            // A missing source is a no-op; otherwise the destination is replaced by a copy and the
            // source tree is deleted.
            if (!Directory.Exists(src)) return;
            CopyFolder(des, src);
            DeleteFolder(src);
        }

        public static void DeleteFolder(string src)
        {
            if (Directory.Exists(src))
            {
                Directory.Delete(src, true);
            }
        }

        public static void DeleteFolderFiles(string src)
        {
            // Empties the folder but keeps it: files are deleted one by one and subfolders are
            // removed recursively.
            if (!Directory.Exists(src)) return;
            string[] files = Directory.GetFileSystemEntries(src);
            foreach (string file in files)
            {
                if (File.Exists(file))//如果是文件
                {
                    FileInfo fi = new FileInfo(file);
                    // File.Delete refuses read-only files, so the flag is cleared first; it is
                    // detected by searching the attribute flags' text.
                    if (fi.Attributes.ToString().IndexOf("ReadOnly") != -1)
                        fi.Attributes = FileAttributes.Normal;
                    File.Delete(file);
                }
                else//如果是文件夹
                {
                    DirectoryInfo di = new DirectoryInfo(file);
                    DeleteFolder(di.FullName);
                }
            }
        }

        public static void DeleteFile(string src)
        {
            if (File.Exists(src))
            {
                File.Delete(src);
            }
        }

        public static void CreatText(string des, string text)
        {
            // Never overwrites: an existing file keeps its content.
            if (!File.Exists(des))
            {
                File.WriteAllText(des, text);
            }
        }

        public static byte[] LoadFile(string url)
        {
            // Returns null, not an empty array, when the file is missing.
            if (File.Exists(url))
            {
                return File.ReadAllBytes(url);
            }
            return null;
        }

        public static string GenerateGUID()
        {
            // Multiplies (b + 1) over the 16 Guid bytes in a long, subtracts the current tick
            // count and prints the result as lowercase hex. A negative result prints in its
            // 16-digit two's-complement form.
            long i = 1;
            foreach (byte b in Guid.NewGuid().ToByteArray())
                i *= (b + 1);
            return string.Format("{0:x}", i - DateTime.Now.Ticks);
        }

        public static string GenHash(byte[] bytes)
        {
            // Gives 40 uppercase hex characters of the SHA-1 digest with the dashes removed; one
            // SHA1Managed instance serves every call.
            return BitConverter.ToString(sHA1Managed.ComputeHash(bytes)).Replace("-", "");
        }

        public static float ByteToKb(float size)
        {
            // Uses binary units: 2048 gives 2, and ByteToMb(1048576) gives 1.
            return size / 1024f;
        }

        public static float ByteToMb(float size)
        {
            return ByteToKb(size) / 1024f;
        }
    }
}
