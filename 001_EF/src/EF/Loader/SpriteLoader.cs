/*
 * Turns an image path into a Sprite, from Resources or from a file under the persistent data
 * folder, depending on Config.Configs.IsRemote. Each call builds loaders, hands them to
 * ResLoaderProxy, and records them under a generated guid that it returns. Passing that guid to
 * Dispose disposes every loader recorded under it. A remote load runs in two stages: a
 * FileResLoader reads the bytes, then a TextureResLoader decodes them, and both share one guid.
 */
using System;
using System.Collections.Generic;
using EF.Event;
using EF.Templete;
using EF.Utils;
using UnityEngine;

namespace EF.Loader
{
    public class SpriteLoader : Singleton<SpriteLoader>
    {
        /// <summary>
        /// Maps each returned guid to the loaders started for that request; a remote request can
        /// hold two.
        /// </summary>
        private Dictionary<string, List<ResLoader>> loaders = new Dictionary<string, List<ResLoader>>();

        public string LoadAsync(string path, Callback<Sprite> onSuccessed)
        {
            if (!Config.Configs.IsRemote) return LoadFromResources(path, onSuccessed, null);
            else return LoadFromRemote(path, onSuccessed, null);
        }

        public string LoadAsync(string path, Callback<Sprite> onSuccessed, Callback onFailed)
        {
            if (!Config.Configs.IsRemote) return LoadFromResources(path, onSuccessed, onFailed);
            else return LoadFromRemote(path, onSuccessed, onFailed);
        }

        public string LoadFromResources(string path, Callback<Sprite> onSuccessed, Callback onFailed)
        {
            // The extension is stripped because Resources paths are given without one; for
            // example, icons/a.png becomes icons/a.
            DirInfo dirInfo = new DirInfo()
            {
                path = System.IO.Path.ChangeExtension(path, null),
            };
            ResourceResLoader loader = new ResourceResLoader(dirInfo, 0);
            loader.onComplete += (obj) =>
            {
                if (onSuccessed != null)
                {
                    Texture2D t = obj as Texture2D;
                    // The sprite covers the whole texture, with its pivot at the centre, (0.5,
                    // 0.5) in normalised coordinates.
                    Sprite sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                    onSuccessed(sprite);
                    onSuccessed = null;
                }
            };
            loader.onFailed += onFailed;
            ResLoaderProxy.Instance.AddLoader(loader);
            return AddLoader(loader);
        }

        public string LoadFromRemote(string path, Callback<Sprite> onSuccessed, Callback onFailed)
        {
            DirInfo dirInfo = new DirInfo()
            {
                path = path,
                root = StringExtension.StringConcat(Config.Configs.persistentDataPath, "/", Config.Configs.PlatformName),
                loaderType = ResLoader.LoaderType.FILE
            };
            FileResLoader fileLoader = new FileResLoader(dirInfo, 1);
            // The guid is made before the file loads, so the texture loader, created later inside
            // the callback, joins the same list and is disposed along with the file loader.
            string guid = FileUtil.GenerateGUID();
            fileLoader.onComplete += (bytes) =>
            {
                // The clone keeps path and root but switches the kind to TEXTURE, so the texture
                // cache is keyed by the same path.
                DirInfo textureDirInfo = dirInfo.Clone() as DirInfo;
                textureDirInfo.loaderType = ResLoader.LoaderType.TEXTURE;
                TextureResLoader textureResLoader = new TextureResLoader(textureDirInfo, bytes);
                textureResLoader.onComplete += (t) =>
                {
                    Sprite sprite = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f));
                    if (onSuccessed != null)
                    {
                        onSuccessed(sprite);
                        onSuccessed = null;
                    }
                };
                textureResLoader.onFailed += onFailed;
                AddLoader(guid, textureResLoader);
                ResLoaderProxy.Instance.AddLoader(textureResLoader);
            };
            fileLoader.onFailed += onFailed;
            ResLoaderProxy.Instance.AddLoader(fileLoader);
            AddLoader(guid, fileLoader);
            return guid;
        }

        private string AddLoader(ResLoader loader)
        {
            string guid = FileUtil.GenerateGUID();
            AddLoader(guid, loader);
            return guid;
        }

        private string AddLoader(string guid, ResLoader loader)
        {
            if (!loaders.ContainsKey(guid))
            {
                loaders.Add(guid, new List<ResLoader>());
            }

            loaders[guid].Add(loader);
            return guid;
        }

        public void Dispose(string guid)
        {
            // An unknown or already disposed guid is ignored without logging.
            if (!loaders.ContainsKey(guid)) return;
            for (int i = 0; i < loaders[guid].Count; i++)
            {
                loaders[guid][i].Dispose();
            }

            loaders.Remove(guid);
        }
    }
}
