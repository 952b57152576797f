using System.Collections.Generic;

namespace EF.Templete
{
    /// <summary>
    /// A list of values that Release empties.
    /// </summary>
    public class ListBase<T>
    {
        public List<T> list = new List<T>();

        public virtual void Add(T data)
        {
            list.Add(data);
        }

        public virtual void Release()
        {
            list.Clear();
        }
    }
}
