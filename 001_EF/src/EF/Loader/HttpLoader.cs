/*
 * Sends HTTP GET and POST requests either against Configs.ResServerUrl or against a DirInfo
 * supplied by the caller. Each request builds an HttpGetResLoader or HttpPostResLoader with the
 * given timeout, retry count, optional body and callbacks. The loader is handed to the shared
 * ResLoaderProxy and filed under a new GUID that the caller later passes to Dispose.
 */
using System.Collections.Generic;
using EF.Config;
using EF.Event;
using UnityEngine.Networking;
using EF.Utils;
using EF.Templete;

namespace EF.Loader {
    public class HttpLoader : Singleton<HttpLoader> {

        public string HttpGetAsync(string path, int timeout, int tryCount, Callback<UnityWebRequest> onSuccessed) {
            return HttpGetAsync(path, timeout, tryCount, onSuccessed, null);
        }

        /// <summary>
        /// Root comes from Configs.ResServerUrl, so a path of "x" becomes the server URL followed
        /// by "/x".
        /// </summary>
        public string HttpGetAsync(string path, int timeout, int tryCount, Callback<UnityWebRequest> onSuccessed, Callback onFailed) {
            var dirInfo = new DirInfo {
                path = path,
                root = Configs.ResServerUrl,
                loaderType = ResLoader.LoaderType.HTTP_GET,
            };
            LInfo("HttpGetAsync ", dirInfo.GetUrl());
            return HttpGetAsync(dirInfo, timeout, tryCount, onSuccessed, onFailed);
        }

        /// <summary>
        /// This overload uses the DirInfo exactly as given, so its root and loaderType are whatever
        /// the caller set; the string overloads fill in the root and the matching loader type.
        /// </summary>
        public string HttpGetAsync(DirInfo dirInfo, int timeout, int tryCount, Callback<UnityWebRequest> onSuccessed, Callback onFailed) {
            var httpGetResLoader = new HttpGetResLoader(dirInfo, 1);
            httpGetResLoader.timeout = timeout;
            httpGetResLoader.tryCount = tryCount;
            // Callbacks are in place before the loader reaches the proxy, whenever the proxy
            // starts it.
            httpGetResLoader.onComplete += onSuccessed;
            httpGetResLoader.onFailed += onFailed;

            // Unlike GOLoader, Load is not called here; the loader is passed to
            // ResLoaderProxy.Instance.AddLoader instead.
            ResLoaderProxy.Instance.AddLoader(httpGetResLoader);

            return AddLoader(httpGetResLoader);
        }

        public string HttpPostAsync(string path, int timeout, int tryCount, byte[] data, Callback<UnityWebRequest> onSuccessed) {
            return HttpPostAsync(path, timeout, tryCount, data, onSuccessed, null);
        }

        public string HttpPostAsync(string path, int timeout, int tryCount, byte[] data, Callback<UnityWebRequest> onSuccessed, Callback onFailed) {
            var dirInfo = new DirInfo {
                path = path,
                root = Configs.ResServerUrl,
                loaderType = ResLoader.LoaderType.HTTP_POST,
            };
            return HttpPostAsync(dirInfo, timeout, tryCount, data, onSuccessed, onFailed);
        }

        public string HttpPostAsync(DirInfo dirInfo, int timeout, int tryCount, byte[] data, Callback<UnityWebRequest> onSuccessed, Callback onFailed) {
            var httpPostResLoader = new HttpPostResLoader(dirInfo, 1);
            httpPostResLoader.timeout = timeout;
            httpPostResLoader.tryCount = tryCount;
            httpPostResLoader.data = data;
            httpPostResLoader.onComplete += onSuccessed;
            httpPostResLoader.onFailed += onFailed;

            ResLoaderProxy.Instance.AddLoader(httpPostResLoader);

            return AddLoader(httpPostResLoader);
        }

        private Dictionary<string, List<ResLoader>> loaders = new Dictionary<string, List<ResLoader>>();

        private string AddLoader(ResLoader loader) {
            var guid = FileUtil.GenerateGUID();
            // A fresh GUID per call means each list here holds the single loader added below.
            if (!loaders.ContainsKey(guid)) {
                loaders.Add(guid, new List<ResLoader>());
            }

            loaders[guid].Add(loader);

            return guid;
        }

        public void Dispose(string guid) {
            Debug("HttpLoader.Dispose() guid " + guid + " " + loaders.ContainsKey(guid));
            // Unlike GOLoader.Dispose, an unknown GUID returns quietly. The debug line above still
            // reports whether the GUID was found.
            if (!loaders.ContainsKey(guid)) return;
            for (var i = 0; i < loaders[guid].Count; i++) {
                loaders[guid][i].Dispose();
            }
            loaders.Remove(guid);
        }
    }
}
