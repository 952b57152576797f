/*
 * Base for the asynchronous loaders. It holds the done and disposed flags, the DirInfo that names
 * the target, and two single-use hooks. Subclasses call OnFailed when a load fails and add cache
 * release steps to onDispose, which Dispose runs once and then clears.
 */
using System;
using EF.Event;
using EF.Utils;
using Template;
using UnityEngine;
using UnityEngine.Networking;
using Logger = Template.Logger;

namespace EF.Loader
{
    /// <summary>
    /// 资源加载器
    /// </summary>
    public abstract class ResLoader : ClassExtension, IEquatable<ResLoader>, IDisposable
    {
        /// <summary>
        /// Kinds of source a DirInfo can name; the loaders here set FILE, WWW and TEXTURE.
        /// </summary>
        public enum LoaderType
        {
            RESOURCE,
            FILE,
            WWW,
            AB,
            TEXTURE,
            HTTP_GET,
            HTTP_POST
        }

        /// <summary>
        /// 是否加载完成
        /// </summary>
        public bool isDone { get; set; }

        /// <summary>
        /// 是否被释放
        /// </summary>
        public bool isDisposed { get; set; }

        /// <summary>
        /// 加载器GUID
        /// </summary>
        public int guid { get; set; }

        public DirInfo dirInfo { get; set; }

        /// <summary>
        /// 加载失败的回调
        /// </summary>
        public Callback onFailed { get; set; }

        /// <summary>
        /// 此加载器释放前调用
        /// </summary>
        public Callback onDispose { get; set; }

        /// <summary>
        /// 开始加载
        /// </summary>
        public virtual void Load()
        {
        }

        /// <summary>
        /// 释放
        /// </summary>
        public virtual void Dispose()
        {
            // The flag is set before the hook runs, so a completion that arrives later sees the
            // loader as disposed.
            isDisposed = true;
            if (onDispose != null)
            {
                onDispose();
                onDispose = null;
            }
        }

        /// <summary>
        /// 当加载失败
        /// </summary>
        public virtual void OnFailed()
        {
            isDone = true;
            if (onFailed != null)
            {
                onFailed();
                onFailed = null;
            }
        }

        public bool Equals(ResLoader other)
        {
            if (other == null) return false;
            // Two loaders are equal when their DirInfo URLs match, whatever their type or guid.
            return this.dirInfo.GetUrl() == other.dirInfo.GetUrl();
        }
    }
}
