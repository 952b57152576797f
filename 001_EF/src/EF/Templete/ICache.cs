namespace EF.Templete
{
    /// <summary>
    /// A reference-counted cache: each Retain is paired with one Release.
    /// </summary>
    public interface ICache<T>
    {
        void Retain(string key, T obj);

        T GetObject(string key);

        void Release(string key);

        bool ContainsObject(string key);
    }
}
