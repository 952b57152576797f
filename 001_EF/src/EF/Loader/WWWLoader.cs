/*
 * Starts WWW downloads and tracks them by guid. The path overloads point a DirInfo at the
 * persistent data folder for the current platform, and the DirInfo overloads take the caller's
 * target as is. Every route ends in one WWWResLoader that is passed to ResLoaderProxy and stored
 * under a new guid. Dispose with that guid disposes the loader, and it logs an error when the guid
 * is unknown.
 */
using System.Collections.Generic;
using EF.Event;
using EF.Templete;
using EF.Utils;
using UnityEngine;

namespace EF.Loader
{
    public class WWWLoader : Singleton<WWWLoader>
    {
        private Dictionary<string, List<ResLoader>> loaders = new Dictionary<string, List<ResLoader>>();

        //从可读写区域加载
        public string LoadAsync(string path, Callback<WWW> onSuccessed)
        {
            return LoadAsync(path, onSuccessed, null);
        }

        //从可读写区域加载
        public string LoadAsync(string path, Callback<WWW> onSuccessed, Callback onFailed)
        {
            // The root is the persistent data path joined to the platform name with a slash.
            DirInfo dirInfo = new DirInfo()
            {
                path = path,
                root = StringExtension.StringConcat(Config.Configs.persistentDataPath, "/", Config.Configs.PlatformName),
                loaderType = ResLoader.LoaderType.WWW
            };
            return LoadAsync(dirInfo, onSuccessed, onFailed);
        }
        public string LoadAsync(DirInfo dirInfo, Callback<WWW> onSuccessed, Callback onFailed)
        {
            WWWResLoader wwwLoader = new WWWResLoader(dirInfo, 1);
            // onSuccessed and onFailed are added to the loader's single-use hooks, so each runs at
            // most once.
            wwwLoader.onComplete += onSuccessed;
            wwwLoader.onFailed += onFailed;
            ResLoaderProxy.Instance.AddLoader(wwwLoader);
            return AddLoader(wwwLoader);
        }

        public string LoadAsync(DirInfo dirInfo, Callback<WWW> onSuccessed)
        {
            return LoadAsync(dirInfo, onSuccessed, null);
        }

        private string AddLoader(ResLoader loader)
        {
            string guid = FileUtil.GenerateGUID();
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
                Error("WWWLoader.Dispose() loader not found by guid ", guid);
            }
            else
            {
                for (int i = 0; i < loaders[guid].Count; i++)
                {
                    loaders[guid][i].Dispose();
                }
                loaders.Remove(guid);
            }
        }
    }
}
