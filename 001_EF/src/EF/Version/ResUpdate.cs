/*
 * Keeps the resource files in the persistent data path in step with a server manifest. Initialize
 * stops at once when the client version differs from the remote one. When no local manifest
 * exists, it first copies the listed files from StreamingAssets; then HotUpdate fetches the remote
 * manifest, deletes local files whose hash changed or that the server no longer lists, and
 * downloads the missing files of one module. The two manifests, the status and the progress
 * counters are state shared with the asynchronous request callbacks, and remoteVersion must be
 * loaded before DeleteObsoleteFiles or DownloadNewFiles runs.
 */
using EF.Config;
using EF.Event;
using EF.Loader;
using EF.Templete;
using EF.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace EF.Version
{
    public class ResUpdate : Singleton<ResUpdate>
    {
        /// <summary>
        /// Manifest of the files held in the sandbox; null until loaded, edited entry by entry
        /// during deletion and download, and written back to disk by UpdateLocalVersion.
        /// </summary>
        public ResVersion localVersion;
        /// <summary>
        /// Set only inside the HotUpdate callback; DeleteObsoleteFiles and DownloadNewFiles read it
        /// without a null check.
        /// </summary>
        public ResVersion remoteVersion;

        public Callback onFailed;
        public Callback onComplete;
        public Callback onClientObsolete;
        public Callback<Callback, float> onDownload;
        
        /// <summary>
        /// Moves to CopyData in CopyData, to Download when DownloadNewFiles starts, and to Complete
        /// after its onFinished callback has run.
        /// </summary>
        public ResUpdateStatus status = ResUpdateStatus.None;

        //当前拷贝文件的进度
        public float copyDataProgress = 0;

        //当前下载文件的进度
        public float downloadProgress = 0;

        //当前下载文件数
        public int currDownloadFileCount = 0;

        //下载文件总数
        public int downloadTotalCount = 0;

        //当前下载文件大小
        public float currDownloadFileSize = 0;

        //下载总大小
        public float downloadTotalSize = 0;
        
        /// <summary>
        /// 初始化
        /// </summary>
        public void Initialize()
        {
            // A mismatched client version ends the update before any file is touched.
            if (!ClientEnable())
            {
                OnClientObsolete();
                return;
            }

            localVersion = GetLocalVersion();
            // A missing local manifest leads to the StreamingAssets copy first; both outcomes of
            // the copy continue into HotUpdate.
            if (localVersion == null)
            {
                // After a successful copy the manifest just written is reloaded, so the hot update
                // compares against the copied files.
                Callback onCopySucc = () =>
                {
                    localVersion = GetLocalVersion();
                    HotUpdate();
                };

                // After a failed copy the hot update still runs, with localVersion left null.
                Callback onCopyied = () =>
                {
                    HotUpdate();
                };

                CopyData(onCopySucc, onCopyied);
            }
            else
            {
                HotUpdate();
            }
        }

        /// <summary>
        /// 热更新
        /// </summary>
        public void HotUpdate()
        {
            LInfo("HotUpdate");
            GetRemoteVersion(delegate (ResVersion ver)
            {
                //远程版本文件
                remoteVersion = ver;

                if (localVersion == null)
                {
                    // "version:-1" parses to an empty manifest, so nothing is deleted and every
                    // file of the module counts as missing.
                    localVersion = new ResVersion("version:-1");
                }
                //删除本地不需要的文件
                DeleteObsoleteFiles();

                //下载新文件
                DownloadNewFiles(100, delegate ()
                {
                    // Runs after every counted file of module 100 has been saved and the manifest
                    // rewritten, or at once when none is missing.
                    OnComplete();
                });
            });
        }

        /// <summary>
        /// 通过比较远程的版本文件与本地的版本文件，得到与本地不同的文件列表
        /// </summary>
        public void DownloadNewFiles(int module, Callback onFinished)
        {
            LInfo("下载文件 module ",module);
            status = ResUpdateStatus.Download;
            // There are two passes over the remote manifest: the first only counts files and
            // bytes, so the progress denominator is known before any download callback can run.
            Dictionary<string, ResInfo>.Enumerator iterator = remoteVersion.data.GetEnumerator();
            currDownloadFileSize = 0;
            currDownloadFileCount = 0;
            downloadTotalCount = 0;
            downloadTotalSize = 0;

            //遍历文件清单
            while (iterator.MoveNext())
            {
                string path = iterator.Current.Key;
                ResInfo remote = iterator.Current.Value;
                //本地没有且属于该模块的文件需要下载
                if (localVersion == null || !localVersion.Contains(path))
                {
                    // Modules are kept as strings, so module 100 matches the name "100".
                    if (!remote.modules.Contains(module.ToString())) continue;
                    // Paths that resolve outside the sandbox are skipped in both passes, which
                    // keeps the counted total equal to the number of requests started.
                    if (GetDataFilePath(path) == null) continue;

                    downloadTotalCount++;
                    downloadTotalSize += remote.size;

                }
            }
            
            LInfo("downloadTotalSize " ,downloadTotalSize ," downloadTotalCount ",downloadTotalCount);
            //证明没有需要下载的文件
            if (downloadTotalCount == 0)
            {
                // With no file to fetch, the method reports success at once; a null onFinished
                // instead falls through to the second pass, which starts no request.
                if (onFinished != null)
                {
                    onFinished();
                    status = ResUpdateStatus.Complete;
                    return;
                }
            }

            // Dictionary enumerators are single-pass, so the second loop needs a fresh one.
            iterator = remoteVersion.data.GetEnumerator();
            while (iterator.MoveNext())
            {
                string path = iterator.Current.Key;
                ResInfo remote = iterator.Current.Value;
                //本地没有且属于该模块的文件需要下载
                if (localVersion == null || !localVersion.Contains(path))
                {
                    if (!remote.modules.Contains(module.ToString())) continue;
                    string savePath = GetDataFilePath(path);
                    if (savePath == null) continue;
                    
                    // path, remote and savePath are declared inside the loop, so each callback
                    // captures the values for its own file.
                    Callback<UnityWebRequest> callback = delegate (UnityWebRequest req)
                    {
                        currDownloadFileCount++;
                        currDownloadFileSize += req.downloadHandler.data.Length;
                        // Progress is received bytes over the manifest's declared total, e.g.
                        // files of 300 and 700 bytes give 0.3 after the smaller one arrives.
                        downloadProgress = currDownloadFileSize / downloadTotalSize;
                        LInfo("downloadProgress " , downloadProgress);
                        byte[] bytes = req.downloadHandler.data;
                        // Written here, before the local version lists it.
                        FileUtil.PasteFile(savePath, bytes);

                        //对本地资源版本文件更新
                        localVersion.UpdateResInfo(path, remote);

                        // onFinished fires only after this callback has run once for every counted
                        // file.
                        if (currDownloadFileCount.Equals(downloadTotalCount))
                        {
                            LInfo("下载完成");
                            UpdateLocalVersion();
                            
                            if (onFinished != null)
                            {
                                onFinished();
                                status = ResUpdateStatus.Complete;
                            }
                        }

                    };
                    
                    HttpLoader.Instance.HttpGetAsync(path , 5, -1  , callback, OnFailed);
                }
            }
        }


        /// <summary>
        /// 通过比较本地的与远程的清单文件来确定是否需要删除多余的文件
        /// </summary>
        private void DeleteObsoleteFiles()
        {
            if (localVersion == null) return;
            // Deletions are queued and run after the loop, because removing from localVersion.data
            // while enumerating it would make the enumerator throw InvalidOperationException.
            List<Callback> callbackList = new List<Callback>();
            Dictionary<string, ResInfo>.Enumerator iterator = localVersion.data.GetEnumerator();
            while (iterator.MoveNext())
            {
                string path = iterator.Current.Key;
                ResInfo localInfo = iterator.Current.Value;
                ResInfo remoteInfo = remoteVersion.GetResInfo(path);
               
                // This method never deletes the "version" entry.
                if (!path.Equals("version"))
                {
                    //文件存储路径
                    string url = GetDataFilePath(path);
                    // ResInfo equality compares hashes only, and a null remoteInfo makes Equals
                    // false, so both changed and removed files are queued.
                    bool equal = localInfo.Equals(remoteInfo);
                    if (remoteInfo == null || !equal)
                    {
                        callbackList.Add(delegate()
                        {
                            // url is null for a path outside the sandbox; in that case only the
                            // manifest entry is dropped.
                            if (url != null && File.Exists(url))
                                File.Delete(url);
                            localVersion.Remove(path);
                        });

                    }
                }
            }

            for (int i = 0; i < callbackList.Count; i++)
            {
                callbackList[i]();
            }
            
            callbackList.Clear();
        }

        public void OnClientObsolete()
        {
            Error("客户端已过期！");
            if (onClientObsolete != null)
            {
                onClientObsolete();
            }
        }

        public void OnComplete()
        {
            LInfo("更新完成");
            if (onComplete != null)
            {
                onComplete();
            }
        }

        /// <summary>
        /// Passed as the failure callback of the remote manifest request and of each file download.
        /// </summary>
        public void OnFailed()
        {
            LInfo("更新失败");
            if (onFailed != null)
            {
                onFailed();
            }
        }

        /// <summary>
        /// 获取手机上之前下载的 清单信息
        /// </summary>
        /// <returns></returns>
        public ResVersion GetLocalVersion()
        {
            LInfo(" GetLocalVersion " + Configs.LocalVersionFileUrl);
            // Returns null when the file is missing; a malformed file makes the ResVersion
            // constructor throw.
            if (!File.Exists(Configs.LocalVersionFileUrl))
                return null;

            //这里存储的Localversion是来自 版本文件中的数据 (至于版本文件有没有下载，则需要进行对比)
            byte[] bytes = FileUtil.LoadFile(Configs.LocalVersionFileUrl);
            string versionFile = Encoding.UTF8.GetString(bytes);
            
            return new ResVersion(versionFile);
        }

        /// <summary>
        /// 获取服务器上的版本清单信息
        /// </summary>
        /// <param name="callback"></param>
        public void GetRemoteVersion(Callback<ResVersion> callback)
        {
            Callback<UnityWebRequest> cb = delegate (UnityWebRequest req)
            {
                LInfo("请求远程版本文件信息 " + req.downloadHandler.text);
                if (callback != null)
                {
                    callback(new ResVersion(req.downloadHandler.text));
                    // Cleared after the first delivery, so a repeated response cannot hand the
                    // manifest over twice.
                    callback = null;
                }
            };

            HttpLoader.Instance.HttpGetAsync(Configs.RemoteVersionFileUrl , 5 , 3 ,cb, OnFailed);
        }

        /// <summary>
        /// 将初始数据全部从steamingAssets 复制到沙盒文件中
        /// </summary>
        public void CopyData(Callback onCopySuccessed, Callback onCopyFailed)
        {
            LInfo("复制文件");
            status = ResUpdateStatus.CopyData;
            string src = Application.streamingAssetsPath;
            string des = Configs.persistentDataPath;
            // On iPhone, the StreamingAssets root goes through FileUtil.AddFile2Preamble before it
            // is used as a request root.
            if (Configs.Platform == UnityPlatform.UNITY_IPHONE) src = FileUtil.AddFile2Preamble(src);

            // curr counts the entries handled, both skipped and copied, and is shared by every
            // per-file callback.
            int curr = 0;

            Callback<string> onLoaded = 
            delegate (string content)
            {
                LInfo("content " + content);
                ResVersion resVer = new ResVersion(content);
                Dictionary<string, ResInfo>.Enumerator iterator = resVer.data.GetEnumerator();
                while (iterator.MoveNext())
                {
                    string path = iterator.Current.Key;

                    DirInfo dirInfo = new DirInfo()
                    {
                        path = path,
                        root = src,
                        loaderType = ResLoader.LoaderType.HTTP_GET
                    };

                    if (path.Equals("version"))
                    {
                        // version 条目不拷贝
                        curr++;
                        continue;
                    }

                    string savePath = GetDataFilePath(path);
                    if (savePath == null)
                    {
                        curr++;
                        continue;
                    }

                    Callback<UnityWebRequest> cb = delegate (UnityWebRequest req)
                    {
                        byte[] bytes = req.downloadHandler.data;
                    
                        FileUtil.PasteFile(savePath, bytes);
                    
                        curr++;
                        // The ratio is exactly 1 only when curr equals the entry count; e.g. curr
                        // 2 of 4 entries gives 0.5.
                        copyDataProgress = (float)curr / resVer.data.Count;
                        LInfo("copyDataProgress " , copyDataProgress);
                        if (copyDataProgress == 1)
                        {
                            // The local version file is written once every file is copied, so a copy
                            // that stops halfway is made again at the next start.
                            FileUtil.PasteFile(Configs.LocalVersionFileUrl, Encoding.UTF8.GetBytes(content));
                            onCopySuccessed();
                            // Cleared so success is reported only once.
                            onCopySuccessed = null;
                        }

                    };

                    HttpLoader.Instance.HttpGetAsync(dirInfo ,5 , 3 ,  cb, null);

                }

                // Every entry was skipped: there is nothing to copy.
                if (curr == resVer.data.Count)
                {
                    FileUtil.PasteFile(Configs.LocalVersionFileUrl, Encoding.UTF8.GetBytes(content));
                    onCopySuccessed();
                }
            };
            
            // Runs only when version.txt itself cannot be loaded; cleared so the failure is
            // reported once.
            Callback onFailed = delegate ()
            {
                Error("onFailed ");
                onCopyFailed();
                onCopyFailed = null;
            };
            
            // Everything above starts from this call: the manifest comes from version.txt under
            // StreamingAssets, and each entry is then fetched from there.
            LoadVersionFileFromSteramingAssets(onLoaded, onFailed);
        }

        /// <summary>
        /// 从steamingAssets 中加载版本文件
        /// </summary>
        private void LoadVersionFileFromSteramingAssets(Callback<string> onSuccessed, Callback onFailed)
        {
            string url = Application.streamingAssetsPath;
            if (Configs.Platform == UnityPlatform.UNITY_IPHONE) url = FileUtil.AddFile2Preamble(url);

            DirInfo dirInfo = new DirInfo()
            {
                path = "version.txt",
                root = url,
                loaderType = ResLoader.LoaderType.HTTP_GET
            };


            LInfo("LoadVersionFileFromSteramingAssets url " + dirInfo.GetUrl());

            Callback onWWWFailed = delegate ()
            {
                Error("onWWWFailed ");
                if (onFailed != null)
                {
                    onFailed();
                    onFailed = null;
                }
            };

            Callback<UnityWebRequest> cb = delegate (UnityWebRequest req)
            {
                string text = req.downloadHandler.text;
                // An empty response is treated like a failed request.
                if (!string.IsNullOrEmpty(text))
                {
                    if (onSuccessed != null)
                    {
                        onSuccessed(text);
                        // Cleared so a repeated response reports success only once.
                        onSuccessed = null;
                    }
                }
                else
                {
                    onWWWFailed();
                }
            };
            
            HttpLoader.Instance.HttpGetAsync(dirInfo ,5, 3 , cb ,onWWWFailed);
        }
        

        /// <summary>
        /// 获取沙盒目录下的文件完整路径，不在沙盒目录内时返回 null
        /// </summary>
        private static string GetDataFilePath(string path)
        {
            // Both paths are made absolute, so ".." segments are resolved before the prefix check.
            string root = Path.GetFullPath(Configs.persistentDataPath);
            string full = Path.GetFullPath(Path.Combine(root, path));
            // The trailing separator stops a sibling such as /p/data2 from passing for the root
            // /p/data; e.g. "ui/a.png" gives /p/data/ui/a.png, while "../x" resolves to /p/x and
            // yields null.
            string prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? root : root + Path.DirectorySeparatorChar;
            return full.StartsWith(prefix, StringComparison.Ordinal) ? full : null;
        }

        /// <summary>
        /// 判断客户端是否是最新版本
        /// </summary>
        /// <returns></returns>
        public bool ClientEnable()
        {
            LInfo("local version " , Configs.ClientVersion ," remote version ", Configs.RemoteClientVersion);
            // Exact equality: any difference, higher or lower, counts as obsolete.
            return Configs.RemoteClientVersion.Equals(Configs.ClientVersion);
        }

        public void OnApplicationQuit()
        {
            // Saves the manifest on quit, so files already downloaded stay listed for the next
            // start.
            UpdateLocalVersion();
        }

        /// <summary>
        /// 更新本地版本文件
        /// </summary>
        public void UpdateLocalVersion()
        {
            LInfo("更新本地版本文件 " + (localVersion == null) );
            if (localVersion == null) return;
            string saveURL = Configs.persistentDataPath + "/version.txt";
            
            // The file is deleted and recreated, so it holds the full current manifest.
            FileUtil.DeleteFile(saveURL);
            FileUtil.CreatText(saveURL, localVersion.ToString());
            LInfo("更新本地版本文件 " +localVersion.ToString());
        }
    }
}
