/*
 * Downloads dirInfo's URL with WWW and gives the finished WWW to onComplete. Load reuses an entry
 * from WWWCache keyed by path; otherwise a coroutine waits for the download, then completes on
 * success or logs the error and fails. A delivered WWW is retained in the cache and released on
 * Dispose, and one that arrives after Dispose is disposed at once.
 */
using System.Collections;
using EF.Event;
using EF.Templete;
using UnityEngine;

namespace EF.Loader
{
    //www加载器
    public class WWWResLoader : ResLoader, IResLoader<WWW>
    {
        public Callback<WWW> onComplete { get; set; }

        private int coroutineId;

        public WWWResLoader(DirInfo dir,int guid)
        {
            dirInfo = dir;
            this.guid = guid;
            isDone = false;
            isDisposed = false;
        }

        public override void Load()
        {
            if (isDisposed) return;

            if (WWWCache.Instance.ContainsObject(dirInfo.path))
            {
                var w = WWWCache.Instance.GetObject(dirInfo.path);
                OnComplete(w);
            }
            else coroutineId = CoroutineProxy.Instance.Invoke(LoadAsync());
        }
        
        private IEnumerator LoadAsync()
        {
            WWW www = new WWW(dirInfo.GetUrl());
            // Yielding the WWW waits until it is done, so the body runs once.
            while (!www.isDone)
            {
                yield return www;
                if (string.IsNullOrEmpty(www.error))
                {
                    OnComplete(www);
                }
                else
                {
                    Error("www error ", www.error, " url: ", dirInfo.GetUrl());
                    OnFailed();
                }
            }
            // A failed WWW never reaches the cache, so it is freed here once the loop ends.
            if (!string.IsNullOrEmpty(www.error)) www.Dispose();
        }

        public void OnComplete(WWW t)
        {
            isDone = true;
            // Dispose sets isDisposed first, so a late download is freed here and not retained.
            if (isDisposed)
            {
                t.Dispose();
            }
            else
            {
                WWWCache.Instance.Retain(dirInfo.path, t);
                onDispose += () =>
                {
                    WWWCache.Instance.Release(dirInfo.path);
                };
                if (onComplete != null)
                {
                    onComplete(t);
                    onComplete = null;
                }
            }
        }

        public override void OnFailed()
        {
            base.OnFailed();
        }

        public override void Dispose()
        {
            base.Dispose();
            CoroutineProxy.Instance.Stop(coroutineId);
        }
    }
}
