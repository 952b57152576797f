/*
 * Applies the same keyed reference counting as the other loader caches to raw byte arrays. Retain
 * adds a counter on the first call for a key and increments it. Release decrements the counter and
 * removes the entry when the count reaches zero. BytesRefCounter only drops its array reference on
 * zero and leaves the memory to the garbage collector.
 */
using EF.Templete;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EF.Loader {
    public class BytesCache : DictBase<BytesRefCounter>, ICache<byte[]> {
        public static readonly BytesCache Instance = new BytesCache();

        public BytesCache() {
            Initialize();
        }

        public void Retain(string key, byte[] obj) {
            // A second Retain for an existing key keeps the first array and only raises the count.
            if (!Contains(key))
                Add(key, new BytesRefCounter(obj));

            var refCounter = Get(key);
            refCounter.Retain();
        }

        public byte[] GetObject(string key) {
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
                Remove(key);
            }
        }

        public bool ContainsObject(string key) {
            if (!Contains(key)) return false;
            var refCounter = Get(key);
            return refCounter.refCount > 0;
        }
    }

    public sealed class BytesRefCounter : RefCounter {
        public byte[] obj;

        public BytesRefCounter(byte[] obj) {
            this.obj = obj;
        }

        public override void OnZeroRef() {
            base.OnZeroRef();
            if (obj != null) {
                obj = null;
            }
        }
    }
}
