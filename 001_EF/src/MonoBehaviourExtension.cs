using UnityEngine;
using Logger = Template.Logger;

/// <summary>
/// MonoBehaviour with the same log methods as ClassExtension.
/// </summary>
public class MonoBehaviourExtension : MonoBehaviour
{
    public void Debug(params object[] args)
    {
        Logger.Debug(string.Concat(args));
    }

    public void LInfo(params object[] args)
    {
        Logger.Info(string.Concat(args));
    }

    public void Error(params object[] args)
    {
        Logger.Error(string.Concat(args));
    }
}
