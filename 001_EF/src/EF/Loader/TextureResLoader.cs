/*
 * Decodes an encoded image byte array, such as PNG or JPG, into a Texture2D through
 * Texture2D.LoadImage. Load returns the texture held in ObjectCache under dirInfo.path when
 * present; otherwise a coroutine decodes the bytes and reports to OnComplete or OnFailed. A
 * delivered texture is retained in the cache and released on Dispose, and a texture that arrives
 * after Dispose is destroyed.
 */
using System.Collections;
using EF.Event;
using EF.Templete;
using UnityEngine;
using Logger = Template.Logger;

namespace EF.Loader
{
    public class TextureResLoader : ResLoader, IResLoader<Texture2D>
    {
        public Callback<Texture2D> onComplete { get; set; }

        private byte[] bytes;
        
        private int coroutineId;

        private Texture2D tex;
        
        /// <summary>
        /// The guid is left at its default, and Load sets the done and disposed flags instead of
        /// the constructor.
        /// </summary>
        public TextureResLoader(DirInfo dir, byte[] bytes)
        {
            dirInfo = dir;
            this.bytes = bytes;
        }

        public override void Load()
        {
            isDone = false;
            isDisposed = false;
            Debug("TextureResLoader.Load() " + dirInfo.path);
            if (ObjectCache.Instance.ContainsObject(dirInfo.path))
            {
                OnComplete(ObjectCache.Instance.GetObject(dirInfo.path) as Texture2D);
            }
            else
                coroutineId = CoroutineProxy.Instance.Invoke(LoadAsync());
        }

        private IEnumerator LoadAsync()
        {
            // The 50 by 50 size is only a placeholder; LoadImage resizes the texture to the
            // decoded image.
            tex = new Texture2D(50, 50);
            bool isSuccess = tex.LoadImage(bytes);
            // Yielding a plain object delays the report by one frame.
            yield return tex;
            if (isSuccess) OnComplete(tex);
            else
            {
                // A failed decode frees the placeholder texture before reporting failure.
                UnityEngine.Object.Destroy(tex);
                OnFailed();
            }
        }

        public void OnComplete(Texture2D t)
        {
            Debug("TextureResLoader.OnComplete() " + dirInfo.ToString());
            isDone = true;
            if (isDisposed)
            {
                UnityEngine.Object.Destroy(t);
            }
            else
            {
                ObjectCache.Instance.Retain(dirInfo.path, t);
                onDispose += () =>
                {
                    ObjectCache.Instance.Release(dirInfo.path);
                };
                if (onComplete != null)
                {
                    onComplete(t);
                    onComplete = null;
                }
            }
        }

        public override void Dispose()
        {
            Debug("TextureResLoader.OnDispose() " + dirInfo.GetUrl());
            base.Dispose();
            CoroutineProxy.Instance.Stop(coroutineId);
            // A texture decoded but not yet handed on is destroyed with the stopped coroutine.
            if (!isDone && tex != null) UnityEngine.Object.Destroy(tex);
        }

        public override void OnFailed()
        {
            base.OnFailed();
            Debug("TextureResLoader.OnFailed() " + dirInfo.GetUrl());
        }
    }
}
