using EF.Loader;
using EF.UI;
using EF.Utils;
using EF.Version;

/// <summary>
/// Starts the framework and ticks it each frame: put it on one GameObject of the game's first
/// scene.
/// </summary>
public class GameMain : MonoBehaviourExtension
{
    private static readonly UIProxy[] layers = { UIBaseLayerProxy.Instance, UIOverLayerProxy.Instance, UIGuideLayerProxy.Instance };

    void Awake()
    {
        ResLoaderProxy.Instance.Initialize(10);
        TimerUtil.Instance.Initialize();
    }

    void Update()
    {
        ResLoaderProxy.Instance.Update();
        ThreadSync.Instance.Update();
        foreach (var layer in layers) layer.Update();
    }

    void FixedUpdate()
    {
        TimerUtil.Instance.FixedUpdate();
        foreach (var layer in layers) layer.FixedUpdate();
    }

    void LateUpdate()
    {
        foreach (var layer in layers) layer.LateUpdate();
    }

    void OnGUI()
    {
        foreach (var layer in layers) layer.OnGUI();
    }

    void OnApplicationPause(bool pause)
    {
        foreach (var layer in layers) layer.OnApplicationPause(pause);
    }

    void OnApplicationQuit()
    {
        foreach (var layer in layers) layer.OnApplicationQuit();
        ResUpdate.Instance.OnApplicationQuit();
    }
}
