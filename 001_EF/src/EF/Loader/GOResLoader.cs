/*
 * Loads a prefab object from asset bundles through a chain of sub-loaders: the platform manifest
 * bundle, then every bundle the prefab depends on, then the prefab's own bundle, and finally the
 * prefab asset inside it. Each step reads a file with FileResLoader, passes the bytes through
 * EncryptUtil when Config.Configs.IsRemote is set, and builds an ABResLoader from them. Every
 * sub-loader is queued through ResLoaderProxy and kept in loaders, so Dispose can tear the whole
 * chain down. Any failing step calls OnFailed, and the finished object is cached in ObjectCache by
 * path.
 */
namespace EF.Loader {
    using System.Collections;
    using System.Collections.Generic;
    using Utils;
    using Event;
    using Templete;
    using UnityEngine;

    public class GOResLoader : ResLoader, IResLoader<UnityEngine.Object>
    {
        /// <summary>
        /// loaders
        /// </summary>
        List<ResLoader> loaders;

        /// <summary>
        /// manifest ab
        /// </summary>
        AssetBundle manifestAB;

        /// <summary>
        /// prefab ab
        /// </summary>
        AssetBundle prefabAB;

        /// <summary>
        /// coroutine ids
        /// </summary>
        List<int> coroutineIds; // use for dispose
        public GOResLoader(DirInfo dir) {
            dirInfo = dir;
            loaders = new List<ResLoader>();
            coroutineIds = new List<int>();
            isDone = false;
            isDisposed = false;
        }

        public Callback<UnityEngine.Object> onComplete { get; set; }

        public override void Load() {
            if (isDisposed) return;
            // A cached object skips the whole bundle chain but still takes a retain through
            // OnComplete.
            if (ObjectCache.Instance.ContainsObject(dirInfo.path)) {
                UnityEngine.Object obj = ObjectCache.Instance.GetObject(dirInfo.path);
                OnComplete(obj);
                return;
            }
            LoadManifest();
        }

        /// <summary>
        /// 加载Manifest
        /// </summary>
        void LoadManifest() {
            // The manifest bundle is named after the build platform, e.g. a platform name of
            // Android gives Android.ab, and it sits under the same root as the prefab.
            var loader = new FileResLoader(new DirInfo {
                path = StringExtension.StringConcat(Config.Configs.PlatformName, ".ab"), // 这里按照打包平台
                root = dirInfo.root,
                loaderType = LoaderType.FILE
            },1);
            loader.onComplete += (bytes) => {
                // Encypt takes the array by ref, so it may replace the array before the bytes
                // reach the bundle loader.
                if (Config.Configs.IsRemote)
                    Templete.Singleton<Utils.EncryptUtil>.Instance.Encypt(ref bytes);
                var abLoader = new ABResLoader(new DirInfo {
                    path = StringExtension.StringConcat(Config.Configs.PlatformName, ".ab"), // 这里按照打包平台
                    root = dirInfo.root,
                    loaderType = LoaderType.AB
                }, bytes);
                abLoader.onComplete += (ab) => {
                    manifestAB = ab;
                    // Reading the manifest asset is asynchronous, and its coroutine id is recorded
                    // so Dispose can stop it.
                    coroutineIds.Add(MonoSingleton<CoroutineProxy>.Instance.Invoke(LoadManifestAsync()));
                };
                abLoader.onFailed += () => {
                    OnFailed();
                };
                AddLoader(abLoader);
            };
            loader.onFailed += () => {
                OnFailed();
            };
            AddLoader(loader);
        }

        IEnumerator LoadManifestAsync() {
            // The asset name is fixed; the manifest is read from inside the bundle and then
            // queried for the prefab's dependencies.
            AssetBundleRequest req = manifestAB.LoadAssetAsync("AssetBundleManifest");
            while (!req.isDone) {
                yield return req;
                var manifest = req.asset as AssetBundleManifest;
                OnLoadManifestComplete(manifest);
            }
        }

        /// <summary>
        /// 加载Manifest完成
        /// </summary>
        /// <param name="t"></param>
        void OnLoadManifestComplete(AssetBundleManifest t) {
            // GetAllDependencies returns the full transitive list for the prefab's bundle path, so
            // no recursive walk is needed here.
            var depends = t.GetAllDependencies(dirInfo.path);
            // With no dependencies, the prefab bundle is loaded straight away.
            if (depends.Length == 0) {
                OnLoadDenpendsComplete();
                return;
            }
            LoadDependents(depends);
        }

        /// <summary>
        /// 加载依赖
        /// </summary>
        /// <param name="depends"></param>
        void LoadDependents(string[] depends) {
            // count is captured by every completion callback below and shared among them. For
            // example, with three dependencies, whichever bundle finishes third, in any order,
            // starts the prefab load.
            int count = 0;
            for (int i = 0; i < depends.Length; i++) {
                var path = depends[i];
                // This local shadows the dirInfo field; because it is declared inside the loop,
                // each callback captures its own dependency's info.
                var dirInfo = new DirInfo() {
                    path = path,
                    root = this.dirInfo.root,
                    loaderType = LoaderType.FILE
                };
                var loader = new FileResLoader(dirInfo,1);
                // Like the manifest and the prefab, dependency bytes are decoded when
                // Config.Configs.IsRemote is set.
                loader.onComplete += (bytes) => {
                    if (Config.Configs.IsRemote)
                        Templete.Singleton<Utils.EncryptUtil>.Instance.Encypt(ref bytes);
                    // A copy is taken so that switching loaderType to AB leaves the file loader's
                    // DirInfo untouched.
                    var abDir = dirInfo.Clone() as DirInfo;
                    abDir.loaderType = LoaderType.AB;
                    var abLoader = new ABResLoader(abDir, bytes);
                    abLoader.onComplete += (ab) => {
                        count++;
                        if (count == depends.Length) {
                            OnLoadDenpendsComplete();
                        }
                    };
                    // A single failing dependency fails the whole load; count then never reaches
                    // the total, so the prefab is never loaded.
                    abLoader.onFailed += () => {
                        OnFailed();
                    };
                    AddLoader(abLoader);
                };
                loader.onFailed += () => {
                    OnFailed();
                };
                AddLoader(loader);
            }
        }

        /// <summary>
        /// 加载依赖完成
        /// </summary>
        void OnLoadDenpendsComplete() {
            LoadPrefab();
        }

        /// <summary>
        /// 加载Prefab
        /// </summary>
        void LoadPrefab() {
            var loader = new FileResLoader(new DirInfo() {
                path = dirInfo.path,
                root = dirInfo.root,
                loaderType = LoaderType.FILE
            },1);
            loader.onComplete += (bytes) => {
                if (Config.Configs.IsRemote)
                Templete.Singleton<Utils.EncryptUtil>.Instance.Encypt(ref bytes);
                var abLoader = new ABResLoader(new DirInfo {
                    path = dirInfo.path,
                    root = dirInfo.root,
                    loaderType = LoaderType.AB
                }, bytes);
                abLoader.onComplete += (ab) => {
                    prefabAB = ab;
                    coroutineIds.Add(MonoSingleton<CoroutineProxy>.Instance.Invoke(LoadPrefabAsync()));
                };
                abLoader.onFailed += () => {
                    OnFailed();
                };
                AddLoader(abLoader);
            };
            loader.onFailed += () => {
                OnFailed();
            };
            AddLoader(loader);
        }

        IEnumerator LoadPrefabAsync() {
            // Builds the asset path from the bundle path without its extension, e.g.
            // "ui/main.ab" gives "assets/resources/ui/main.prefab".
            string prefabPath = "assets/resources/" + System.IO.Path.ChangeExtension(dirInfo.path, null) + ".prefab";
            var req = prefabAB.LoadAssetAsync(prefabPath);
            while (!req.isDone) {
                yield return req;
                UnityEngine.Object obj = req.asset;
                // 完成回调
                OnComplete(obj);
            }
        }

        /// <summary>
        /// Each sub-loader is tracked here for Dispose and also handed to ResLoaderProxy to be run.
        /// </summary>
        void AddLoader(ResLoader loader) {
            loaders.Add(loader);
            ResLoaderProxy.Instance.AddLoader(loader);
        }

        public void OnComplete(UnityEngine.Object t) {
            isDone = true;
            // An object that arrives after Dispose is destroyed instead of cached.
            if (isDisposed) {
                UnityEngine.Object.Destroy(t);
                return;
            }
            // Retaining per loader pairs with the Release queued on onDispose, so the cache count
            // follows the number of live loaders for this path.
            ObjectCache.Instance.Retain(dirInfo.path,t);
            onDispose += () => {
                ObjectCache.Instance.Release(dirInfo.path);
            };
            if (onComplete != null) {
                onComplete(t);
                onComplete = null;
            }
        }

        public override void OnFailed() {
            base.OnFailed();
        }

        public override void Dispose()
        {
            base.Dispose();
            // Coroutines are stopped first so no manifest or prefab read finishes into a disposed
            // loader. Then every sub-loader in the chain, finished or not, is disposed.
            for (int i = 0; i < coroutineIds.Count; i++) {
                MonoSingleton<CoroutineProxy>.Instance.Stop(coroutineIds[i]);
            }
            coroutineIds.Clear();
            for (int i = 0; i < loaders.Count; i++) {
                loaders[i].Dispose();
            }
            loaders.Clear();
        }
    }
}
