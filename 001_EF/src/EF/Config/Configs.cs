using UnityEngine;

namespace EF.Config
{
    public enum UnityPlatform
    {
        UNITY_EDITOR,
        UNITY_STANDALONE,
        UNITY_ANDROID,
        UNITY_IPHONE
    }

    /// <summary>
    /// The framework's settings; the game sets them before it starts loading.
    /// </summary>
    public static class Configs
    {
        /// <summary>
        /// Load from persistentDataPath/PlatformName (true) or from Resources (false).
        /// </summary>
        public static bool IsRemote = false;

        public static string persistentDataPath = Application.persistentDataPath;

        public static string PlatformName = "StandaloneLinux64";

        public static UnityPlatform Platform = UnityPlatform.UNITY_STANDALONE;

        /// <summary>
        /// The resource server; HttpLoader's paths are relative to it.
        /// </summary>
        public static string ResServerUrl = "http://127.0.0.1:8080";

        /// <summary>
        /// The version file on the resource server, relative to ResServerUrl.
        /// </summary>
        public static string RemoteVersionFileUrl = "version.txt";

        /// <summary>
        /// The local version file that ResUpdate writes.
        /// </summary>
        public static string LocalVersionFileUrl
        {
            get { return persistentDataPath + "/version.txt"; }
        }

        public static string ClientVersion = "1.0.0";

        public static string RemoteClientVersion = "1.0.0";
    }
}
