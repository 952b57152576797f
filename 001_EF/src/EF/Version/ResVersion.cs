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
            string[] array = content.Split(new char[]
            {
                '\n'
            }, StringSplitOptions.RemoveEmptyEntries);
            version = int.Parse(array[0].Split(new char[]
            {
                ':'
            })[1]);


            for (int i = 1; i < array.Length; i++)
            {
                if (string.IsNullOrEmpty(array[i]))
                    continue;

                string[] array2 = array[i].Split(new char[]
                {
                    ':'
                });
                string key = array2[0].Replace('\\', '/');
                string hash = array2[1];
                int size = int.Parse(array2[2]);
                string[] array3 = array2[3].Split(new char[]
                {
                    '|'
                });

                List<string> modules = new List<string>();
                for (int j = 0; j < array3.Length; j++)
                {
                    modules.Add(array3[j]);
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
            if(!Contains(key))data.Add(key, info);
            data[key] = info;
        }

        public bool Equals(ResVersion other)
        {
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
