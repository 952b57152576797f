/*
 * Keeps UnityWebRequest objects under string keys with a reference count. Retain adds a counter on
 * first use and increments it, and Release decrements the counter and removes the entry at zero.
 * ContainsObject is true only for a positive count. The counter disposes the request when its
 * count reaches zero, which releases its native resources.
 */
using UnityEngine.Networking;
using EF.Templete;

namespace EF.Loader {
    public class UnityWebRequestCache : DictBase<UnityWebRequestRefCounter>, ICache<UnityWebRequest> {
        public static readonly UnityWebRequestCache Instance = new UnityWebRequestCache();

        public UnityWebRequestCache() {
            Initialize();
        }

        public void Retain(string key, UnityWebRequest obj) {
            // For a key that is already present, the request argument is not stored, so GetObject
            // keeps returning the first one.
            if (!Contains(key))
                Add(key, new UnityWebRequestRefCounter(obj));

            var refCounter = Get(key);
            refCounter.Retain();
        }

        public UnityWebRequest GetObject(string key) {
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

    public sealed class UnityWebRequestRefCounter : RefCounter {
        public UnityWebRequest obj;

        public UnityWebRequestRefCounter(UnityWebRequest obj) {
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
