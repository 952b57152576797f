/*
 * Provides one shared LoaderProxy instance, which HttpLoader hands its requests to.
 */
using EF.Templete;
using UnityEngine;

namespace EF.Loader {
    public class ResLoaderProxy : LoaderProxy {
        public static readonly ResLoaderProxy Instance = new ResLoaderProxy();
    }
}
