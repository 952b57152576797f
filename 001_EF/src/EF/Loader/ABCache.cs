/*
 * Keeps one reference-counted AssetBundle per key in the shared Instance. Retain creates a counter
 * on first use and increments it. Release decrements the counter and drops the entry when it
 * reaches zero. Lookups report only entries with a positive count. ABRefCounter holds the bundle,
 * and its zero-reference hook unloads it together with every object loaded from it.
 */
using UnityEngine;
using EF.Templete;

namespace EF.Loader {
    public class ABCache : DictBase<ABRefCounter>, ICache<AssetBundle> {
        public static readonly ABCache Instance = new ABCache();

        public ABCache() {
            Initialize();
        }

        public void Retain(string key, AssetBundle bundle) {
            // For a key that already exists, the bundle passed in is ignored and the counter keeps
            // the bundle from the first Retain.
            if (!Contains(key))
                Add(key, new ABRefCounter(bundle));

            var refCounter = Get(key);
            refCounter.Retain();

            Debug("ABCache Retain " + key + " " + refCounter.refCount);
        }

        public AssetBundle GetObject(string key) {
            if (!Contains(key))
                return null;
            var refCounter = Get(key);
            return refCounter.obj;
        }

        public void Release(string key) {
            if (!Contains(key)) return;
            var refCounter = Get(key);
            refCounter.Release();

            Debug("ABCache Release " + key + " " + refCounter.refCount);
            // Because the entry is removed at zero, a later Retain for the same key builds a fresh
            // counter around the new bundle.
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

    public sealed class ABRefCounter : RefCounter {
        public AssetBundle obj;

        public ABRefCounter(AssetBundle obj) {
            this.obj = obj;
        }

        public override void OnZeroRef() {
            base.OnZeroRef();
            if (obj != null) {
                obj.Unload(true);
            }
        }
    }
}
