/*
 * Base for typed configuration sets that keeps parsed rows in a list and in a string-keyed
 * dictionary. Load starts an asynchronous text load through TextLoader and remembers the returned
 * GUID. OnDispose uses that GUID to clear both collections and dispose the load. ConvertCell maps
 * a column type name to a parsed value by delegating to Converter.
 */
using System.Collections.Generic;
using EF.Event;
using EF.Loader;
using EF.Templete;
using UnityEngine;

namespace EF.Setting {
    public class SettingBase<T> {
        public List<T> list = new List<T>();
        public Dictionary<string, T> dict = new Dictionary<string, T>();

        public string guid;

        protected Table table;

        protected string path;

        protected void Load(string path, Callback<string> onComplete) {
            // The GUID is stored as soon as the load starts, so OnDispose has it whether or not
            // onComplete has run yet.
            guid = TextLoader.Instance.LoadAsync(path, onComplete);
        }

        /// <summary>
        /// 将txt里面的一个单元格数据转换成配置文件CSharpClass要求的类型
        /// </summary>
        /// <param name="type"></param>
        /// <param name="cell"></param>
        /// <returns></returns>
        protected object ConvertCell(string type, string cell) {
            switch (type) {
                case "string":
                    return cell;
                case "int":
                    return Converter.ToInt(cell);
                case "double":
                    return Converter.ToDouble(cell);
                case "Vector3":
                    return Converter.ToVector3(cell);
                case "Vector4":
                    return Converter.ToVector4(cell);
                case "Vector3[]":
                    return Converter.ToVector3Array(cell);
                case "int[]":
                    return Converter.ToIntArray(cell);
                case "bool":
                    return Converter.ToBool(cell);
                case "long":
                    return Converter.ToLong(cell);
                case "float":
                    return Converter.ToFloat(cell);
            }
            return null;
        }

        public virtual void OnDispose() {
            // Without a GUID, meaning Load never ran, nothing is cleared, even if list or dict
            // were filled some other way.
            if (string.IsNullOrEmpty(guid)) return;
            list.Clear();
            dict.Clear();

            TextLoader.Instance.Dispose(guid);
        }
    }
}
