/*
 * Starts loads of game objects from the Resources folder, or from the platform folder under the
 * persistent data path when Configs.IsRemote is set. Each load gets a new loader with the caller's
 * success and failure callbacks, and the loader is started at once. Every started loader is filed
 * under a freshly generated GUID, which is returned to the caller. Passing that GUID to Dispose
 * disposes the loader and forgets it.
 */
using System.Collections.Generic;
using EF.Config;
using EF.Event;
using EF.Utils;
using UnityEngine;
using EF.Templete;
using Debug = UnityEngine.Debug;

namespace EF.Loader {
    public class GOLoader : Singleton<GOLoader> {

        /// <summary>
        /// 加载模型资源
        /// </summary>
        /// <param name="path">加载目录路径</param>
        /// <param name="onSuccessed">成功回调</param>
        public string LoadAsync(string path, Callback<Object> onSuccessed) {
            return LoadAsync(path, onSuccessed, null);
        }

        /// <summary>
        /// 加载模型资源
        /// </summary>
        /// <param name="path">加载目录路径</param>
        /// <param name="onSuccessed">成功回调</param>
        /// <param name="onFailed">失败回调</param>
        public string LoadAsync(string path, Callback<Object> onSuccessed, Callback onFailed) {
            if (!Configs.IsRemote) return LoadFromResources(path, onSuccessed, onFailed);
            return LoadFromRemote(path, onSuccessed, onFailed);
        }

        public string LoadFromResources(string path, Callback<Object> onSuccessed, Callback onFailed) {
            LInfo("LoadFromResources ", path);

            // Resources paths have no extension, so the extension is removed. For example,
            // "Login.ab" becomes "Login".
            var dirInfo = new DirInfo {
                path = System.IO.Path.ChangeExtension(path, null),
            };

            var resourceResLoader = new ResourceResLoader(dirInfo, 0);
            //添加加载完成回调
            resourceResLoader.onComplete += onSuccessed;
            resourceResLoader.onFailed += onFailed;
            // Callbacks are attached before Load, so a load that finishes inside Load still
            // reaches them.
            resourceResLoader.Load();

            return AddLoader(resourceResLoader);
        }

        public string LoadFromRemote(string path, Callback<Object> onSuccessed, Callback onFailed) {
            // The extension is kept here, unlike the Resources branch, so "Login.ab" resolves
            // through GetUrl to the persistent data path, then the platform name, then "Login.ab".
            var dirInfo = new DirInfo {
                path = path,
                root = Configs.persistentDataPath + "/" + Configs.PlatformName,
            };

            var goResLoader = new GOResLoader(dirInfo);
            //添加加载完成回调
            goResLoader.onComplete += onSuccessed;
            goResLoader.onFailed += onFailed;
            goResLoader.Load();

            return AddLoader(goResLoader);
        }

        private Dictionary<string, List<ResLoader>> loaders = new Dictionary<string, List<ResLoader>>();

        private string AddLoader(ResLoader loader) {
            var guid = FileUtil.GenerateGUID();
            // Each call generates a new GUID, so a list here normally holds just the one loader
            // added below.
            if (!loaders.ContainsKey(guid)) {
                loaders.Add(guid, new List<ResLoader>());
            }

            loaders[guid].Add(loader);

            return guid;
        }

        public void Dispose(string guid) {
            // An unknown GUID is logged as an error and ignored, so a second Dispose for the same
            // GUID only logs.
            if (!loaders.ContainsKey(guid)) {
                Error("GOLoader.Dispose() loader not found by guid ", guid);
                return;
            }
            for (var i = 0; i < loaders[guid].Count; i++) {
                loaders[guid][i].Dispose();
            }
            loaders.Remove(guid);
        }
    }
}
