namespace Template
{
    /// <summary>
    /// Writes the framework's log lines to the engine's console.
    /// </summary>
    public static class Logger
    {
        public static void Debug(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void Info(string message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void Error(string message)
        {
            UnityEngine.Debug.LogError(message);
        }
    }
}
