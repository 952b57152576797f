/*
 * Presses the SettingTest Decode and Load buttons, then waits until two False lines are logged,
 * which must come after the Load line.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class StartTests : EngineTest
{
    [Fact]
    public void SettingTestButtonsRunUnderGameMain()
    {
        host.AddComponent<SettingTest>();
        Player.Press("Decode");
        Frames(1);
        Player.Press("Load");
        RunUntil(() => LogLines.Count(l => l == "False") == 2);
        Assert.Contains("Decode", LogLines);
        // Both the object and the Material cast were found.
        Assert.Equal(new[] { "Load", "False", "False" }, LogLines.Where(l => l == "Load" || l == "False"));
    }
}
