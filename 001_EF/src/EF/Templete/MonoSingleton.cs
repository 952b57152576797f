using UnityEngine;

namespace EF.Templete
{
    /// <summary>
    /// One shared component, on a GameObject of its own made on first use.
    /// </summary>
    public class MonoSingleton<T> : MonoBehaviourExtension where T : MonoBehaviour
    {
        private static T instance;

        public static T Instance
        {
            get
            {
                if (instance == null) instance = new GameObject(typeof(T).Name).AddComponent<T>();
                return instance;
            }
        }
    }
}
