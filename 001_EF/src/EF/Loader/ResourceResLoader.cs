/*
 * Loads one asset from Unity's Resources folder by dirInfo.path. Load hands back the copy in
 * ResourceCache when one exists; otherwise a coroutine runs Resources.LoadAsync and passes the
 * asset to OnComplete. A found asset is retained in the cache and released when the loader is
 * disposed, while a null asset is logged and reported through OnFailed.
 */
using System;
using System.Collections;
using EF.Event;
using EF.Templete;
using UnityEngine;

namespace EF.Loader
{
    public class ResourceResLoader : ResLoader, IResLoader<UnityEngine.Object>
    {
        public Callback<UnityEngine.Object> onComplete { get; set; }

        private int coroutineId;
        
        public ResourceResLoader(DirInfo dir, int guid)
        {
            dirInfo = dir;
            this.guid = guid;
            isDone = false;
            isDisposed = false;
        }

        public override void Load()
        {
            if (isDisposed) return;

            if (ResourceCache.Instance.ContainsObject(dirInfo.path))
            {
                var t = ResourceCache.Instance.GetObject(dirInfo.path);
                OnComplete(t);
            }
            else coroutineId = CoroutineProxy.Instance.Invoke(LoadAsync());
        }

        //异步加载
        private IEnumerator LoadAsync()
        {
            Debug("dirInfo.GetUrl() " + dirInfo.path);
            ResourceRequest req = Resources.LoadAsync(dirInfo.path);
            // Yielding the ResourceRequest waits until it finishes, so the body runs once.
            while (!req.isDone)
            {
                yield return req;
                OnComplete(req.asset);
            }
        }

        public void OnComplete(UnityEngine.Object t)
        {
            isDone = true;
            // An asset that arrives after Dispose is destroyed and not cached.
            if (isDisposed)
            {
                UnityEngine.Object.Destroy(t);
            }
            else
            {
                // Resources.LoadAsync gives a null asset when nothing exists at the path, which
                // this class treats as its failure case.
                if (t == null)
                {
                    OnFailed();
                }
                else
                {
                    ResourceCache.Instance.Retain(dirInfo.path, t);
                    // The release is tied to this loader's Dispose, so each Retain here is matched
                    // by one Release when the loader is disposed.
                    onDispose += () =>
                    {
                        ResourceCache.Instance.Release(dirInfo.path);
                    };
                    if (onComplete != null)
                    {
                        onComplete(t);
                        onComplete = null;
                    }
                }
            }
        }

        public override void OnFailed()
        {
            Error("ResourceResLoader.OnFailed() resource not found url " + dirInfo.GetUrl());
            base.OnFailed();
        }

        public override void Dispose()
        {
            base.Dispose();
            CoroutineProxy.Instance.Stop(coroutineId);
        }
    }
}
