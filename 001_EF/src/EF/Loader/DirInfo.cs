/*
 * Describes where a resource lives with a root, a path beneath it and a loader type; GetUrl joins
 * the root and path, and Clone makes a shallow copy.
 */
using System;

namespace EF.Loader {
    /// <summary>
    /// 资源信息
    /// </summary>
    public class DirInfo : ICloneable {
        /// <summary>
        /// 资源下载路径，相对于Root下的路径
        /// </summary>
        public string path;
        /// <summary>
        /// 资源根目录
        /// </summary>
        public string root;
        /// <summary>
        /// 加载类型
        /// </summary>
        public ResLoader.LoaderType loaderType;

        public DirInfo() { }

        public DirInfo(string path, string root, ResLoader.LoaderType loaderType) {
            this.path = path;
            this.root = root;
            this.loaderType = loaderType;
        }

        public string GetUrl() {
            // For example, root "a" and path "b.ab" give "a/b.ab", and a null root, as in the
            // Resources branch of GOLoader, gives "/b.ab".
            return root + "/" + path;
        }

        public object Clone() {
            return MemberwiseClone();
        }
    }
}
