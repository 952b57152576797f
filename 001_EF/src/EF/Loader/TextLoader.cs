/*
 * Loads a text file as a string, from Resources or, when Config.Configs.IsRemote is set, from the
 * persistent data folder. Each call wraps one loader, passes it to ResLoaderProxy, and returns a
 * new guid. Dispose with that guid disposes the loader and forgets it, and it logs an error for an
 * unknown guid.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EF.Event;
using EF.Templete;
using EF.Utils;
using UnityEngine;

namespace EF.Loader
{
    public class TextLoader : Singleton<TextLoader>
    {
        private Dictionary<string, List<ResLoader>> loaders = new Dictionary<string, List<ResLoader>>();

        public string LoadAsync(string path, Callback<string> onSuccessed)
        {
            if (!Config.Configs.IsRemote) return LoadFromResources(path, onSuccessed, null);
            else return LoadFromRemote(path, onSuccessed, null);
        }

        public string LoadAsync(string path, Callback<string> onSuccessed, Callback onFailed)
        {
            if (!Config.Configs.IsRemote) return LoadFromResources(path, onSuccessed, onFailed);
            else return LoadFromRemote(path, onSuccessed, onFailed);
        }

        public string LoadFromResources(string path, Callback<string> onSuccessed, Callback onFailed)
        {
            // Resources paths omit the extension, so config.txt is loaded as config.
            DirInfo dirInfo = new DirInfo()
            {
                path = System.IO.Path.ChangeExtension(path, null),
            };
            ResourceResLoader loader = new ResourceResLoader(dirInfo, 0);
            loader.onComplete += (obj) =>
            {
                TextAsset t = obj as TextAsset;
                // A null cast is logged and fails the load.
                if (t == null)
                {
                    Error("TextLoader.LoadFromResources() option as TextAsset is null ", path);
                    if (onFailed != null) onFailed();
                }
                else if (onSuccessed != null)
                {
                    onSuccessed(t.text);
                    // Cleared after the call, so the success callback fires at most once for this
                    // request.
                    onSuccessed = null;
                }
            };
            // Both paths attach onFailed to the loader. In this path it can also run from the
            // completion callback when the asset is not a TextAsset.
            loader.onFailed += onFailed;
            ResLoaderProxy.Instance.AddLoader(loader);
            return AddLoader(loader);
        }

        public string LoadFromRemote(string path, Callback<string> onSuccessed, Callback onFailed)
        {
            DirInfo dirInfo = new DirInfo()
            {
                path = path,
                root = StringExtension.StringConcat(Config.Configs.persistentDataPath, "/", Config.Configs.PlatformName),
                loaderType = ResLoader.LoaderType.FILE
            };
            FileResLoader fileLoader = new FileResLoader(dirInfo, 1);
            fileLoader.onComplete += (bytes) =>
            {
                // The read bytes are passed by ref to EncryptUtil.Encypt, which may change them in
                // place, and only then decoded as UTF-8.
                Singleton<EncryptUtil>.Instance.Encypt(ref bytes);
                string s = Encoding.UTF8.GetString(bytes);
                if (onSuccessed != null)
                {
                    onSuccessed(s);
                    onSuccessed = null;
                }
            };
            fileLoader.onFailed += onFailed;
            ResLoaderProxy.Instance.AddLoader(fileLoader);
            return AddLoader(fileLoader);
        }

        private string AddLoader(ResLoader loader)
        {
            string guid = FileUtil.GenerateGUID();
            // Each request gets a fresh guid, so the list under it holds one loader.
            if (!loaders.ContainsKey(guid))
            {
                loaders.Add(guid, new List<ResLoader>());
            }

            loaders[guid].Add(loader);
            return guid;
        }

        public void Dispose(string guid)
        {
            if (!loaders.ContainsKey(guid))
            {
                Error("TextLoader.Dispose() loader not found by guid ", guid);
            }
            else
            {
                // Disposing runs each loader's onDispose, which releases its cache entry, before
                // the guid is removed.
                for (int i = 0; i < loaders[guid].Count; i++)
                {
                    loaders[guid][i].Dispose();
                }
                loaders.Remove(guid);
            }
        }
    }
}
