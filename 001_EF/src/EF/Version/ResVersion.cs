/*
 * Parses and rebuilds a resource manifest: a first line "version:N", then one
 * "path:hash:size:modules" line per file, with modules joined by '|'. Parse fills data keyed by
 * path with '/' separators and keeps the first of any duplicate keys. ToString writes the same
 * line format back, which ResUpdate saves as the local manifest.
 */
using EF.Templete;
using System;
using System.Collections.Generic;
using System.Text;

namespace EF.Version
{
    public class ResVersion : ClassExtension , System.IEquatable<ResVersion>
    {
        public Dictionary<string, ResInfo> data;
        public int version;
        public string content;

        /// <summary>
        /// Parse errors are logged and rethrown, so a malformed manifest yields no instance;
        /// content is stored only after a successful parse.
        /// </summary>
        public ResVersion(string content)
        {
            try
            {
                this.data = Parse(content);
            }
            catch (Exception)
            {
                Error("ResVersion Parse Failed " );
                throw;
            }
            this.content = content;
        }

        private Dictionary<string, ResInfo> Parse(string content)
        {
            Dictionary<string, ResInfo> dictionary = new Dictionary<string, ResInfo>();
            string[] lines = content.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            // Takes the number after the first ':' of the first line, e.g. "version:-1" gives -1;
            // a manifest with only that line gives empty data.
            version = int.Parse(lines[0].Split(':')[1]);


            for (int i = 1; i < lines.Length; i++)
            {
                if (string.IsNullOrEmpty(lines[i]))
                    continue;

                // "ui/a.png:abc:1024:100|200" gives the key "ui/a.png", the hash "abc", the size
                // 1024 and the modules "100" and "200"; backslashes in the path become '/'.
                string[] fields = lines[i].Split(':');
                string key = fields[0].Replace('\\', '/');
                string hash = fields[1];
                int size = int.Parse(fields[2]);
                string[] moduleNames = fields[3].Split('|');

                List<string> modules = new List<string>();
                for (int j = 0; j < moduleNames.Length; j++)
                {
                    modules.Add(moduleNames[j]);
                }
                if (!dictionary.ContainsKey(key))
                {
                    dictionary.Add(key, new ResInfo(hash, size, modules));
                }
            }

            return dictionary;
        }

        public bool Contains(string key)
        {
            return data.ContainsKey(key);
        }

        public void Remove(string key)
        {
            if (!Contains(key)) return;
            data.Remove(key);
        }

        public ResInfo GetResInfo(string key)
        {
            if (!Contains(key)) return null;
            return data[key];
        }

        public void UpdateResInfo(string key, ResInfo info)
        {
            // Adds the entry when it is absent and replaces it otherwise.
            if(!Contains(key))data.Add(key, info);
            data[key] = info;
        }

        public bool Equals(ResVersion other)
        {
            // Compares only the version numbers, not the file lists.
            return version.Equals(other.version);
        }

        /// <summary>
        /// 将 取回的远程版本文件序列化； 将本地的下载版本文件序列化
        /// 版本文件 	文件格式 ：版本文件 ：文件信息
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            string head = "version:" + version + "\n";
            StringBuilder str = new StringBuilder();
            var iterator = data.GetEnumerator();
            while (iterator.MoveNext())
            {
                string key = iterator.Current.Key;
                ResInfo info = iterator.Current.Value;
                string hash = info.hash;
                int size = info.size;
                str.Append(key + ":" + hash + ":" + size + ":" + info.GetModuleString() + "\n");
            }
            return head.StringConcat(str.ToString());

        }

    }
}
