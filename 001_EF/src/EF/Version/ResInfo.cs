/*
 * One manifest entry: the content hash, the byte size and the names of the modules that include
 * the file. Two entries are equal when their hashes match, whatever their size or modules.
 */
using System.Collections.Generic;

namespace EF.Version
{
    /// <summary>
    /// 资源信息类
    /// </summary>
    public class ResInfo : System.IEquatable<ResInfo>, System.ICloneable
    {
        /// <summary>
        /// 文件大小
        /// </summary>
        public int size;
        /// <summary>
        /// 文件的 hash 值
        /// </summary>
        public string hash;
        
        public List<string> modules;

        public ResInfo(string hash, int size,List<string> modules)
        {
            this.hash = hash;
            this.size = size;
            this.modules = modules;
        }

        /// <summary>
        /// 获取 模块字符串
        /// </summary>
        /// <returns></returns>
        public string GetModuleString()
        {
            // Joins the names with '|', e.g. ["100", "200"] gives "100|200", the form
            // ResVersion.Parse splits; an empty list gives an empty string.
            string ret = "";
            for (int i = 0; i < modules.Count; i++)
            {
                if (i != modules.Count - 1)
                {
                    ret += modules[i].StringConcat("|");
                    continue;
                }
                ret += modules[i];
            }

            return ret;
        }

        public bool Equals(ResInfo other)
        {
            if (other == null)
                return false;
            return hash.Equals(other.hash);
        }

        public object Clone()
        {
            // Shallow copy: the clone shares the same modules list.
            return MemberwiseClone();
        }
    }
}
