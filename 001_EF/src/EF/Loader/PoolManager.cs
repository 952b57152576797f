/*
 * Hands out named ObjectPool lists of GameObjects and creates a pool the first time a key is
 * requested. Dispose destroys the pooled objects that still exist and empties the registry.
 */
using System.Collections.Generic;
using EF.Templete;
using UnityEngine;

namespace EF.Loader {
    public class PoolManager : Singleton<PoolManager> {
        /// <summary>
        /// The dictionary is static, so every PoolManager instance shares the same pools.
        /// </summary>
        private static Dictionary<string, ObjectPool> dict = new Dictionary<string, ObjectPool>();

        public ObjectPool GetPool(string key) {
            if (!dict.ContainsKey(key)) dict.Add(key, new ObjectPool());
            return dict[key];
        }

        public void Dispose() {
            var enmu = dict.GetEnumerator();
            while (enmu.MoveNext()) {
                enmu.Current.Value.Release();
            }
            dict.Clear();
        }
    }

    //对象池
    public class ObjectPool : ListBase<GameObject> {

        public override void Add(GameObject data) {
            base.Add(data);
        }

        public override void Release() {
            for (int i = list.Count - 1; i >= 0; i--) {
                if (list[i] != null) {
                    Object.Destroy(list[i]);
                }
            }
            base.Release();
        }
    }
}
