/*
 * Reads a file's bytes, taking them from BytesCache by path when present and otherwise reading the
 * file on a Loom worker thread. The result or failure is posted back to the main thread, where
 * OnComplete retains the bytes in the cache and adds the Release to onDispose.
 */
namespace EF.Loader {
    using Event;
    using Templete;
    using System.IO;

    public class FileResLoader : ResLoader, IResLoader<byte[]> {

        public FileResLoader(DirInfo dir,int guid) {
            this.dirInfo = dir;
            this.guid = guid;
            isDone = false;
            isDisposed = false;
        }

        public Callback<byte[]> onComplete {
            get;set;
        }

        public override void Load() {
            if (isDisposed) return;
            if (BytesCache.Instance.ContainsObject(dirInfo.path)) {
                byte[] bytes = BytesCache.Instance.GetObject(dirInfo.path);
                OnComplete(bytes);
                return;
            }
            var url = dirInfo.GetUrl();
            // File I/O runs off the main thread, and both outcomes are queued back, so the
            // file-read paths report on the main thread.
            Loom.RunAsync(() => {
                try {
                    using (Stream stream = File.OpenRead(url)) {
                        byte[] bytes = new byte[stream.Length];
                        stream.Read(bytes, 0, (int)stream.Length);
                        stream.Close();
                        Loom.QueueOnMainThread((obj) => {
                            OnComplete(bytes);
                        });
                    }
                }
                catch (System.Exception) {
                    // Any exception while opening or reading, such as a missing file, is reported
                    // as a failure rather than rethrown.
                    Loom.QueueOnMainThread(obj => {
                        OnFailed();
                    });
                }
            });
        }

        public void OnComplete(byte[] bytes) {
            isDone = true;
            // A result that arrives after Dispose is dropped without touching the cache or calling
            // back.
            if (isDisposed)  {
                bytes = null;
                return;
            }
            BytesCache.Instance.Retain(dirInfo.path,bytes);
            onDispose += () => {
                BytesCache.Instance.Release(dirInfo.path);
            };
            if(onComplete != null) {
                onComplete(bytes);
                onComplete = null;
            }
        }

        public override void OnFailed()
        {
            Error("FileResLoader.OnFailed() ", this.dirInfo.GetUrl());
            base.OnFailed();
        }

        public override void Dispose() {
            base.Dispose();
        }
    }
}
