using System.Collections.Generic;

namespace EF.Templete
{
    /// <summary>
    /// Values kept by string key.
    /// </summary>
    public class DictBase<T> : ClassExtension
    {
        protected Dictionary<string, T> dict;

        public void Initialize()
        {
            dict = new Dictionary<string, T>();
        }

        public bool Contains(string key)
        {
            return dict.ContainsKey(key);
        }

        public void Add(string key, T value)
        {
            dict.Add(key, value);
        }

        public T Get(string key)
        {
            return dict[key];
        }

        public void Remove(string key)
        {
            dict.Remove(key);
        }
    }
}
