using System;

namespace EF.Templete
{
    /// <summary>
    /// One shared instance, made on first use (from any thread).
    /// </summary>
    public class Singleton<T> : ClassExtension where T : class, new()
    {
        private static readonly Lazy<T> instance = new Lazy<T>(() => new T());

        public static T Instance
        {
            get { return instance.Value; }
        }
    }
}
