/*
 * Holds one Unity object and destroys it immediately, assets included, once its reference count
 * reaches zero.
 */
using UnityEngine;

public sealed class ObjectRefCounter : RefCounter
{
    public Object obj;

    public ObjectRefCounter(Object obj)
    {
        this.obj = obj;
    }

    public override void OnZeroRef()
    {
        base.OnZeroRef();
        if (obj != null)
        {
            Object.DestroyImmediate(obj, true);
        }
    }
}
