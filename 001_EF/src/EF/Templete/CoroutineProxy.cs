using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EF.Templete
{
    /// <summary>
    /// Runs coroutines for plain classes, each known by an id.
    /// </summary>
    public class CoroutineProxy : MonoSingleton<CoroutineProxy>
    {
        private readonly Dictionary<int, Coroutine> coroutines = new Dictionary<int, Coroutine>();
        private int lastId;

        public int Invoke(IEnumerator routine)
        {
            int id = ++lastId;
            coroutines[id] = StartCoroutine(routine);
            return id;
        }

        /// <summary>
        /// An id that was never started, or was stopped already, is ignored.
        /// </summary>
        public void Stop(int id)
        {
            if (!coroutines.TryGetValue(id, out Coroutine coroutine)) return;
            StopCoroutine(coroutine);
            coroutines.Remove(id);
        }
    }
}
