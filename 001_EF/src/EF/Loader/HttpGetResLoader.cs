/*
 * Performs an HTTP GET with UnityWebRequest in a CoroutineProxy coroutine; a request already held
 * in UnityWebRequestCache for the same URL is used instead. A timeout restarts the coroutine until
 * tryCount attempts are used up, while any other error fails at once. A successful request goes to
 * OnComplete, which retains it in the cache and releases it on dispose.
 */
namespace EF.Loader {
    using System.Collections;
    using UnityEngine.Networking;
    using Event;
    using Templete;

    public class HttpGetResLoader : ResLoader, IResLoader<UnityWebRequest>
    {
        /// <summary>
        /// Seconds assigned to UnityWebRequest.timeout for each attempt.
        /// </summary>
        public int timeout = 5;
        /// <summary>
        /// Total attempts allowed when requests time out; a value of -1 makes timeouts retry
        /// without limit, because currTry then never counts down.
        /// </summary>
        public int tryCount = 3;
        private int currTry;
        private int coroutineId;

        public HttpGetResLoader(DirInfo dir, int guid) {
            this.dirInfo = dir;
            this.guid = guid;
            isDone = false;
            isDisposed = false;
        }

        public Callback<UnityWebRequest> onComplete { get; set; }

        public override void Load() {
            if (isDisposed) return;
            // The attempt counter is reset only here, not on each retry, so all retries of one
            // Load share it.
            currTry = tryCount;
            if (UnityWebRequestCache.Instance.ContainsObject(dirInfo.GetUrl())) {
                var req = UnityWebRequestCache.Instance.GetObject(dirInfo.GetUrl());
                OnComplete(req);
                return;
            }
            coroutineId = MonoSingleton<CoroutineProxy>.Instance.Invoke(Get());
        }

        IEnumerator Get() {
            Debug("GET ", dirInfo.GetUrl());
            UnityWebRequest req = UnityWebRequest.Get(dirInfo.GetUrl());// 创建HTTP请求
            req.timeout = timeout;// 设置超时时间 
            while (!req.isDone) {
                yield return req.SendWebRequest();
                if (req.isHttpError) Error("UnityWebRequest.isHttpError ", req.isHttpError, " url: ", dirInfo.GetUrl());
                if (req.isNetworkError) Error("UnityWebRequest.isNetworkError " + req.isNetworkError, " url: ", dirInfo.GetUrl());
                if (!string.IsNullOrEmpty(req.error)) {
                    Error(req.error + " url: " + dirInfo.GetUrl());
                    // 请求超时重试
                    if (req.error.Equals("Request timeout")) {
                        if (currTry == -1) {
                            // A retry stops the running coroutine by id and starts a fresh Get,
                            // which builds a new request.
                            MonoSingleton<CoroutineProxy>.Instance.Stop(coroutineId);
                            coroutineId = MonoSingleton<CoroutineProxy>.Instance.Invoke(Get());
                        }
                        else {
                            // Trace with tryCount 3: the first timeout leaves 2 and retries, the
                            // second leaves 1 and retries, and the third reaches 0 and fails, so
                            // three timeouts in all.
                            currTry--;
                            LInfo("currTry ", currTry);
                            if (currTry == 0) {
                                OnFailed();
                            }
                            else {
                                MonoSingleton<CoroutineProxy>.Instance.Stop(coroutineId);
                                coroutineId = MonoSingleton<CoroutineProxy>.Instance.Invoke(Get());
                            }
                        }
                    }
                    else {
                        // Errors other than a timeout, such as HTTP or network failures, are not
                        // retried.
                        OnFailed();
                    }
                }
                else {
                    OnComplete(req);// 完成加载完毕
                }
            }
            // A failed request is not kept: a retry makes a new one.
            if (!string.IsNullOrEmpty(req.error)) req.Dispose();
        }

        public void OnComplete(UnityWebRequest t) {
            isDone = true;
            if (isDisposed) {
                // A request that arrives after Dispose is disposed instead of cached.
                t.Dispose();
                return;
            }
            UnityWebRequestCache.Instance.Retain(dirInfo.GetUrl(), t);
            onDispose += () => {
                UnityWebRequestCache.Instance.Release(dirInfo.GetUrl());
            };
            if (onComplete != null) {
                onComplete(t);
                onComplete = null;
            }
        }

        public override void OnFailed()
        {
            base.OnFailed();
            Error("HttpGetResLoader.OnFailed() " + this.dirInfo.GetUrl());
        }

        public override void Dispose()
        {
            base.Dispose();
            MonoSingleton<CoroutineProxy>.Instance.Stop(coroutineId);
        }
    }
}
