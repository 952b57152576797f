/*
 * Reference-counts Unity objects loaded from Resources under string keys. Retain adds a counter on
 * first use and increments it, and Release decrements the counter and removes it at zero. Both
 * steps log the new count. On zero, ResourceRefCounter calls Resources.UnloadUnusedAssets, which
 * frees every asset no longer referenced anywhere, not just this one.
 */
using EF.Templete;
using UnityEngine;

namespace EF.Loader {
    public class ResourceCache : DictBase<ResourceRefCounter>, ICache<Object> {
        public static readonly ResourceCache Instance = new ResourceCache();

        public ResourceCache() {
            Initialize();
        }

        public void Retain(string key, Object obj) {
            if (!Contains(key))
                Add(key, new ResourceRefCounter(obj));

            var refCounter = Get(key);
            refCounter.Retain();
            Debug("ResourceCache Retain " + key + " refCount " + refCounter.refCount);
        }

        public Object GetObject(string key) {
            if (!Contains(key))
                return null;
            var refCounter = Get(key);
            return refCounter.obj;
        }

        public void Release(string key) {
            if (!Contains(key)) return;
            var refCounter = Get(key);
            refCounter.Release();

            Debug("ResourceCache Release " + key + " refCount " + refCounter.refCount);
            if (refCounter.refCount == 0) {
                Remove(key);
            }
        }

        public bool ContainsObject(string key) {
            if (!Contains(key)) return false;
            var refCounter = Get(key);
            return refCounter.refCount > 0;
        }
    }

    public sealed class ResourceRefCounter : RefCounter {
        public Object obj;

        public ResourceRefCounter(Object obj) {
            this.obj = obj;
        }

        public override void OnZeroRef() {
            base.OnZeroRef();
            if (obj != null) {
                // UnloadUnusedAssets is asynchronous and scans all loaded assets, so each count
                // that reaches zero here starts a global sweep.
                Resources.UnloadUnusedAssets();
            }
        }
    }
}
