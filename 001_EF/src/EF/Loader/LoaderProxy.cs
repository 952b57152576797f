/*
 * Schedules ResLoaders with a cap on how many run at once. AddLoader either queues a loader or,
 * when an equal loader is already waiting or running, parks it as a duplicate; each Update then
 * starts queued loaders until limit running slots are filled. Handlers attached when a loader
 * starts free its slot on completion or failure, and pass a successful result to the parked
 * duplicates of the same key, so one real load serves them. Dispose handlers remove a loader from
 * every list. Initialize must be called first, since it creates the lists.
 */
namespace EF.Loader {
    using System.Collections.Generic;
    using UnityEngine;
    using Event;
    using Config;
    using Utils;
    using System;
    using System.Linq;

    public class LoaderProxy
    {
        /// <summary>
        /// Maximum number of loaders in runingLoaders at once; Initialize overwrites it.
        /// </summary>
        public int limit = 10;

        /// <summary>
        /// 等待中的Loader
        /// </summary>
        private List<ResLoader> waitingloaders;

        /// <summary>
        /// 正在运行中的Loader
        /// </summary>
        private List<ResLoader> runingLoaders;

        /// <summary>
        /// 相同的Loader
        /// </summary>
        private Dictionary<string, List<ResLoader>> duplicateLoaders;
        public void Initialize(int limit) {
            // Recreating the lists forgets any loaders already queued, without disposing them.
            this.limit = limit;
            waitingloaders = new List<ResLoader>();
            runingLoaders = new List<ResLoader>();
            duplicateLoaders = new Dictionary<string, List<ResLoader>>();
        }

        public void Update() {
            // Fresh loaders are started before duplicates, so duplicates only use slots the
            // waiting queue leaves free.
            PopLoader();
            PopDuplicateLoader();
        }

        /// <summary>
        /// Each started loader takes a running slot until its onComplete, onFailed or onDispose
        /// removes it.
        /// </summary>
        private void PopLoader() {
            // Loaders start in the order they were added. For example, with limit 10, 9 running
            // and 4 waiting, one starts this frame and the other 3 wait for a slot.
            while (waitingloaders.Count > 0 && runingLoaders.Count < limit) {
                ResLoader loader = waitingloaders[0];
                // A disposed loader at the head is dropped without using a slot.
                if (loader.isDisposed) {
                    ListRemove(waitingloaders, loader);
                    continue;
                }
                ListRemove(waitingloaders, loader);
                runingLoaders.Add(loader);
                // Handlers are attached before Load because a cache hit can complete the loader
                // inside Load itself.
                AddLoaderOnCompleteEvent(loader);
                loader.Load();
            }
        }

        private void PopDuplicateLoader() {
            var enumerator = duplicateLoaders.GetEnumerator();
            // At most one loader per key is started per call, and only the first in its list.
            while (enumerator.MoveNext() && runingLoaders.Count < limit) {
                List<ResLoader> sameLoaders = enumerator.Current.Value;
                // Lists emptied by dispose handlers are skipped but stay in the dictionary.
                if (sameLoaders.Count <= 0) continue;
                var loader = sameLoaders[0];
                if (loader.isDisposed) {
                    ListRemove(sameLoaders, loader);
                    continue;
                }
                // Contains compares with Equals, so while an equal loader is running the duplicate
                // stays parked and waits for its result. If that loader fails instead, the parked
                // one is started on its own in a later Update.
                if (runingLoaders.Contains(loader)) continue;
                ListRemove(sameLoaders, loader);
                runingLoaders.Add(loader);
                AddLoaderOnCompleteEvent(loader);
                loader.Load();
            }
        }

        /// <summary>
        /// Passes one result to every parked loader under key, then drops the key; each loader's
        /// own OnComplete does its caching and callbacks.
        /// </summary>
        private void DuplicateComplete(string key, byte[] bytes) {
            if (!duplicateLoaders.ContainsKey(key)) return;
            List<ResLoader> sameLoaders = duplicateLoaders[key];
            for (int i = 0; i < sameLoaders.Count; i++) {
                var loader = sameLoaders[i] as FileResLoader;
                Debug.Log(key + " --------- "); 
                // Loaders disposed before the result arrives are skipped, so they neither cache
                // nor call back.
                if (!loader.isDisposed) {
                    loader.OnComplete(bytes);
                }
            }
            sameLoaders.Clear();
            duplicateLoaders.Remove(key);
        }

        private void DuplicateComplete(string key, WWW www) {
            if (!duplicateLoaders.ContainsKey(key)) return;
            List<ResLoader> sameLoaders = duplicateLoaders[key];
            for (int i = 0; i < sameLoaders.Count; i++) {
                var loader = sameLoaders[i] as WWWResLoader;
                if (!loader.isDisposed) {
                    loader.OnComplete(www);
                }
            }
            sameLoaders.Clear();
            duplicateLoaders.Remove(key);
        }

        private void DuplicateComplete(string key, UnityEngine.Networking.UnityWebRequest req) {
            if (!duplicateLoaders.ContainsKey(key)) return;
            List<ResLoader> sameLoaders = duplicateLoaders[key];
            for (int i = 0; i < sameLoaders.Count; i++) {
                var loader = sameLoaders[i] as HttpGetResLoader;
                if (!loader.isDisposed) {
                    loader.OnComplete(req);
                }
            }
            sameLoaders.Clear();
            duplicateLoaders.Remove(key);
        }

        private void DuplicateComplete(string key, AssetBundle ab) {
            if (!duplicateLoaders.ContainsKey(key)) return;
            List<ResLoader> sameLoaders = duplicateLoaders[key];
            for (int i = 0; i < sameLoaders.Count; i++) {
                var loader = sameLoaders[i] as ABResLoader;
                if (!loader.isDisposed) {
                    loader.OnComplete(ab);
                }
            }
            sameLoaders.Clear();
            duplicateLoaders.Remove(key);
        }

        private void DuplicateComplete(string key, UnityEngine.Object obj) {
            if (!duplicateLoaders.ContainsKey(key)) return;
            List<ResLoader> sameLoaders = duplicateLoaders[key];
            for (int i = 0; i < sameLoaders.Count; i++) {
                var loader = sameLoaders[i] as ResourceResLoader;
                if (!loader.isDisposed) {
                    loader.OnComplete(obj);
                }
            }
            sameLoaders.Clear();
            duplicateLoaders.Remove(key);
        }

        private void DuplicateComplete(string key, Texture2D obj) {
            if (!duplicateLoaders.ContainsKey(key)) return;
            List<ResLoader> sameLoaders = duplicateLoaders[key];
            for (int i = 0; i < sameLoaders.Count; i++) {
                var loader = sameLoaders[i] as TextureResLoader;
                if (!loader.isDisposed) {
                    loader.OnComplete(obj);
                }
            }
            sameLoaders.Clear();
            duplicateLoaders.Remove(key);
        }
        
        /// <summary>
        /// Registers a loader without starting it; it can run no sooner than the next Update.
        /// </summary>
        public void AddLoader(ResLoader loader) {
            // The dispose handler is attached to every loader, duplicates included, so disposal
            // removes it from whichever list holds it.
            AddLoaderOnDisposeEvent(loader);
            // Contains compares by url (ResLoader.Equals), so a loader for a url that is already
            // queued or running is counted as a duplicate.
            if (waitingloaders.Contains(loader) || runingLoaders.Contains(loader)) {
                // Duplicates are grouped by the loader's URL.
                string key = loader.dirInfo.GetUrl();
                if (!duplicateLoaders.ContainsKey(key)) {
                    duplicateLoaders.Add(key, new List<ResLoader>());
                }
                duplicateLoaders[key].Add(loader);
                return;
            }
            // Only non-duplicates enter the waiting queue, where PopLoader starts them.
            waitingloaders.Add(loader);
        }

        /// <summary>
        /// Every handler passes the result on to the duplicates first and then frees the running
        /// slot; a failure frees the slot only.
        /// </summary>
        private void AddLoaderOnCompleteEvent(ResLoader loader) {
            loader.onFailed += () => ListRemove(runingLoaders, loader);
            // The loader is cast according to its loaderType, so the type in dirInfo must match
            // the loader's class. For a loaderType not listed here, only the failure handler is
            // attached, so the slot is freed only by failure or dispose.
            switch (loader.dirInfo.loaderType) {
                case ResLoader.LoaderType.FILE:
                    var fileResLoader = loader as FileResLoader;
                    fileResLoader.onComplete += (bytes) => {
                        DuplicateComplete(fileResLoader.dirInfo.ToString(), bytes);
                        ListRemove(runingLoaders, fileResLoader);
                    };
                    break;

                case ResLoader.LoaderType.WWW:
                    var wwwResLoader = loader as WWWResLoader;
                    wwwResLoader.onComplete += (www) => {
                        DuplicateComplete(wwwResLoader.dirInfo.ToString(), www);
                        ListRemove(runingLoaders, wwwResLoader);
                    };
                    break;

                case ResLoader.LoaderType.AB:
                    var abResLoader = loader as ABResLoader;
                    abResLoader.onComplete += (ab) => {
                        DuplicateComplete(abResLoader.dirInfo.ToString(), ab);
                        ListRemove(runingLoaders, abResLoader);
                    };
                    break;

                case ResLoader.LoaderType.TEXTURE:
                    var textureResLoader = loader as TextureResLoader;
                    textureResLoader.onComplete += (obj) => {
                        DuplicateComplete(textureResLoader.dirInfo.ToString(), obj);
                        ListRemove(runingLoaders, textureResLoader);
                    };
                    break;

                case ResLoader.LoaderType.RESOURCE:
                    var resourceResLoader = loader as ResourceResLoader;
                    resourceResLoader.onComplete += (obj) => {
                        DuplicateComplete(resourceResLoader.dirInfo.ToString(), obj);
                        ListRemove(runingLoaders, resourceResLoader);
                    };
                    break;

                case ResLoader.LoaderType.HTTP_GET:
                    var httpGetResLoader = loader as HttpGetResLoader;
                    httpGetResLoader.onComplete += (req) => {
                        DuplicateComplete(httpGetResLoader.dirInfo.ToString(), req);
                        ListRemove(runingLoaders, httpGetResLoader);
                    };
                    break;

                case ResLoader.LoaderType.HTTP_POST:
                    var httpPostResLoader = loader as HttpPostResLoader;
                    httpPostResLoader.onComplete += (req) => {
                        DuplicateComplete(httpPostResLoader.dirInfo.ToString(), req);
                        ListRemove(runingLoaders, httpPostResLoader);
                    };
                    break;
            }
        }

        private void AddLoaderOnDisposeEvent(ResLoader loader) {
            loader.onDispose += () => {
                // Removal works by hash code (see ListRemove), so a loader disposed while running
                // also frees its slot.
                if (waitingloaders.Contains(loader)) ListRemove(waitingloaders, loader);
                if (runingLoaders.Contains(loader)) ListRemove(runingLoaders, loader);
                // The duplicate list is only shrunk here; an emptied list stays until
                // DuplicateComplete or OnDispose clears it.
                if (duplicateLoaders.ContainsKey(loader.dirInfo.ToString())) {
                    ListRemove(duplicateLoaders[loader.dirInfo.ToString()], loader);
                }
            };
        }

        /// <summary>
        /// 从列表中移除Loader
        /// </summary>
        /// <param name="list"></param>
        /// <param name="loader"></param>
        private void ListRemove(List<ResLoader> list, ResLoader loader) {
            // Removes the first element whose GetHashCode equals the loader's, rather than one
            // found by Equals. With no match, Remove is passed null and the list is left as it is.
            list.Remove(list.Where(p => p.GetHashCode() == loader.GetHashCode()).FirstOrDefault());
        }

        /// <summary>
        /// 注销数据
        /// </summary>
        public void OnDispose() {
            // Each Dispose removes its loader from these lists, so copies are walked.
            foreach (var loader in waitingloaders.ToArray()) {
                loader.Dispose();
            }
            foreach (var loader in runingLoaders.ToArray()) {
                loader.Dispose();
            }
            // Parked duplicates are dropped from the dictionary without being disposed.
            duplicateLoaders.Clear();
        }

    }

}
