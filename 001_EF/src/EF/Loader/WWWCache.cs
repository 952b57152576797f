/*
 * Keeps WWW objects in a keyed reference count and follows the same Retain, GetObject, Release and
 * ContainsObject pattern as the other loader caches. WWWRefCounter disposes the WWW when its count
 * drops to zero.
 */
using UnityEngine;
using EF.Templete;

namespace EF.Loader {
    public class WWWCache : DictBase<WWWRefCounter>, ICache<WWW> {
        public static readonly WWWCache Instance = new WWWCache();

        public WWWCache() {
            Initialize();
        }

        public void Retain(string key, WWW obj) {
            // Only the first Retain for a key stores its WWW; later calls just add a reference to
            // it.
            if (!Contains(key))
                Add(key, new WWWRefCounter(obj));

            var refCounter = Get(key);
            refCounter.Retain();
        }

        public WWW GetObject(string key) {
            if (!Contains(key))
                return null;
            var refCounter = Get(key);
            return refCounter.obj;
        }

        public void Release(string key) {
            if (!Contains(key)) return;
            var refCounter = Get(key);
            refCounter.Release();

            if (refCounter.refCount == 0) {
                // After removal, GetObject returns null for this key until it is retained again.
                Remove(key);
            }
        }

        public bool ContainsObject(string key) {
            if (!Contains(key)) return false;
            var refCounter = Get(key);
            return refCounter.refCount > 0;
        }
    }

    public sealed class WWWRefCounter : RefCounter {
        public WWW obj;

        public WWWRefCounter(WWW obj) {
            this.obj = obj;
        }

        public override void OnZeroRef() {
            base.OnZeroRef();
            if (obj != null) {
                obj.Dispose();
            }
        }
    }
}
