/*
 * Turns a byte array into an AssetBundle. When ABCache already holds a bundle for the same path,
 * that bundle is reused; otherwise the bytes are loaded from memory in a coroutine run by
 * CoroutineProxy. Both routes end in OnComplete, which retains the bundle in the cache and adds
 * the matching Release to onDispose, so each successful loader holds one cache reference until it
 * is disposed.
 */
namespace EF.Loader {
    using System.Collections;
    using Event;
    using Templete;
    using UnityEngine;
    public class ABResLoader :ResLoader, IResLoader<AssetBundle>
    {
        byte[] bytes;
        private int coroutineId;
        private AssetBundleCreateRequest req;

        public ABResLoader(DirInfo dir, byte[] bytes) {
            this.dirInfo = dir;
            this.bytes = bytes;
        }

        public Callback<AssetBundle> onComplete { get; set; }

        public override void Load() {
            isDone = false;
            isDisposed = false;
            // A cache hit still goes through OnComplete, so this loader takes its own retain just
            // like a fresh load.
            if (ABCache.Instance.ContainsObject(dirInfo.path)) {
                AssetBundle ab = ABCache.Instance.GetObject(dirInfo.path);
                OnComplete(ab);
                return;
            }
            // The id is kept so Dispose can stop this coroutine.
            coroutineId = MonoSingleton<CoroutineProxy>.Instance.Invoke(LoadAsync());
        }

        IEnumerator LoadAsync() {
            req = AssetBundle.LoadFromMemoryAsync(bytes);
            // Yielding the request resumes only once it has finished, so the body runs once, and a
            // null assetBundle here reaches OnComplete's failure branch.
            while (!req.isDone) {
                yield return req;
                AssetBundle ab = req.assetBundle;
                OnComplete(ab);
            }

        }

        /// <summary>
        /// A result that arrives after Dispose is unloaded along with its objects instead of being
        /// cached; bytes that are no bundle fail the load.
        /// </summary>
        public void OnComplete(AssetBundle t) {
            isDone = true;
            if (isDisposed) {
                if (t != null) t.Unload(true);
                return;
            }
            if (t == null) {
                OnFailed();
                return;
            }
            ABCache.Instance.Retain(dirInfo.path, t);
            onDispose += () => {
                ABCache.Instance.Release(dirInfo.path);
            };
            if (onComplete != null) {
                onComplete(t);
                onComplete = null;
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            MonoSingleton<CoroutineProxy>.Instance.Stop(coroutineId);
            // A bundle still loading is waited for here and unloaded.
            if (!isDone && req != null) OnComplete(req.assetBundle);
        }

        public override void OnFailed() {
            base.OnFailed();
            Error("ABResLoader.OnFailed() " + this.dirInfo.GetUrl());
        }
    }
}
