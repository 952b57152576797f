/*
 * Reference-counted cache of Unity objects keyed by string, reached through the static Instance.
 * Retain adds an entry on first use and counts up; Release counts down and removes the entry at
 * zero, at which point ObjectRefCounter destroys the object.
 */
using EF.Templete;
using UnityEngine;

public class ObjectCache : DictBase<ObjectRefCounter>, ICache<Object>
{
    public static readonly ObjectCache Instance = new ObjectCache();
    
    public ObjectCache()
    {
        Initialize();
    }

    public void Retain(string key, Object obj)
    {
        // obj is stored only when the key is new; later Retains keep the first object.
        if(!Contains(key))Add(key, new ObjectRefCounter(obj));
        IRefCounter counter = Get(key);
        counter.Retain();
        Debug("ObjectCache Retain " + key +" "+  counter.refCount);
    }

    public Object  GetObject(string key)
    {
        if (!Contains(key)) return null;
        ObjectRefCounter counter = Get(key);
        return counter.obj;
    }

    public void Release(string key)
    {
        if (!Contains(key)) return;

        IRefCounter counter = Get(key);
        counter.Release();
        Debug("ObjectCache Release " + key + " " + counter.refCount);
        if (counter.refCount == 0)
        {
            Remove(key);
        }
    }

    public bool ContainsObject(string key)
    {
        if (!Contains(key)) return false;
        IRefCounter counter = Get(key);
        return counter.refCount > 0;
    }
}
