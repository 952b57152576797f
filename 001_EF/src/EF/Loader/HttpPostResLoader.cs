/*
 * Sends a POST with a raw byte body and hands the finished UnityWebRequest to onComplete. Load
 * first looks the path up in UnityWebRequestCache and reuses a cached request; otherwise it starts
 * the Post coroutine through CoroutineProxy. Post retries after a timeout error, up to tryCount
 * attempts, and any other error goes straight to OnFailed. A finished request is retained in the
 * cache and released through onDispose, and Dispose asks CoroutineProxy to stop the current
 * coroutine.
 */
using System;
using System.Collections;
using EF.Event;
using EF.Templete;
using UnityEngine.Networking;

namespace EF.Loader
{
    //专用于http post的加载器
    //使用方法 先写入参数到data 再load
    public class HttpPostResLoader : ResLoader, IResLoader<UnityWebRequest>
    {
        public byte[] data;

        public int timeout = 5;
        public int tryCount = 3; //如果请求超时 则会重新请求 tryCount为重试次数 -1时无限次

        private int currTry; //当前已重试次数
        
        /// <summary>
        /// Id of the current Post coroutine. It is replaced on each retry, so Dispose stops the
        /// latest one.
        /// </summary>
        private int coroutineId;

        public Callback<UnityWebRequest> onComplete { get; set; }

        public HttpPostResLoader(DirInfo dir, int guid)
        {
            dirInfo = dir;
            this.guid = guid;
            isDone = false;
            isDisposed = false;
        }

        public override void Load()
        {
            if (isDisposed) return;

            // The retry counter is reset on every Load, so a reused loader gets the full tryCount
            // again.
            currTry = tryCount;
            if (UnityWebRequestCache.Instance.ContainsObject(dirInfo.path))
            {
                var req = UnityWebRequestCache.Instance.GetObject(dirInfo.path);
                OnComplete(req);
            }
            else
                coroutineId = CoroutineProxy.Instance.Invoke(Post());
        }

        private IEnumerator Post()
        {
            Debug("POST ", dirInfo.GetUrl());
            var req = new UnityWebRequest(dirInfo.GetUrl(), UnityWebRequest.kHttpVerbPOST)
            {
                downloadHandler = new DownloadHandlerBuffer(),
                uploadHandler = new UploadHandlerRaw(data),
                disposeDownloadHandlerOnDispose = true,
                disposeUploadHandlerOnDispose = true,
                timeout = timeout
            };
            // SendWebRequest is yielded until it finishes, so the body runs once per attempt. A
            // retry starts a new Post coroutine rather than looping here.
            while (!req.isDone)
            {
                yield return req.SendWebRequest();
                if (req.isHttpError) Error("UnityWebRequest.isHttpError " + req.isHttpError);
                if (req.isNetworkError) Error("UnityWebRequest.isNetworkError " + req.isNetworkError);
                if (!string.IsNullOrEmpty(req.error))
                {
                    Error(req.error + " url:" + dirInfo.GetUrl());
                    if (req.error.Equals("Request timeout"))
                    {
                        // With tryCount -1 the counter never changes, and a timeout always
                        // restarts. Otherwise, with tryCount 3, the first timeout leaves 2 and
                        // restarts, the second leaves 1 and restarts, and the third reaches 0 and
                        // fails, so there are three attempts in all.
                        if (currTry == -1)
                        {
                            CoroutineProxy.Instance.Stop(coroutineId);
                            coroutineId = CoroutineProxy.Instance.Invoke(Post());
                        }
                        else
                        {
                            currTry--;
                            Error("currTry ", currTry);
                            if (currTry == 0)
                            {
                                OnFailed();
                            }
                            else
                            {
                                CoroutineProxy.Instance.Stop(coroutineId);
                                coroutineId = CoroutineProxy.Instance.Invoke(Post());
                            }
                        }
                    }
                    else
                    {
                        OnFailed();
                    }
                }
                else
                {
                    OnComplete(req);
                }
            }
            // A failed request is not kept: a retry makes a new one.
            if (!string.IsNullOrEmpty(req.error)) req.Dispose();
        }

        public void OnComplete(UnityWebRequest t)
        {
            isDone = true;
            // A request that finishes after Dispose is freed at once instead of entering the
            // cache.
            if (isDisposed)
            {
                t.Dispose();
            }
            else
            {
                UnityWebRequestCache.Instance.Retain(dirInfo.path, t);
                onDispose += () =>
                {
                    UnityWebRequestCache.Instance.Release(dirInfo.path);
                };
                // onComplete is cleared after its call, so a second completion does not deliver
                // again.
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
