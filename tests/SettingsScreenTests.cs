/*
 * Tests UI settings, the cell parsers and screen navigation. The constructor loads the UI settings
 * in local mode and runs frames until they report ready. Dispose clears the base layer and then
 * the settings, because both are singletons that later tests reuse. Screen records how often its
 * escape and exit hooks are called.
 */
using System.Linq;
using EF.Config;
using EF.Setting;
using EF.UI;
using UnityEngine;
using Xunit;

public class SettingsScreenTests : EngineTest
{
    public SettingsScreenTests()
    {
        Configs.IsRemote = false;
        bool ready = false;
        UISettings.Instance.Initialize(() => ready = true);
        RunUntil(() => ready);
    }

    public override void Dispose()
    {
        UIBaseLayerProxy.Instance.Dispose();
        UISettings.Instance.OnDispose();
        base.Dispose();
    }

    /// <summary>A game's screen.</summary>
    private sealed class Screen : UIBase
    {
        public int escapes, exits;
        public Screen(string name) : base(UIBaseLayerProxy.Instance, UISettings.Instance.Get(name)) { }
        public override void OnKeyboardEsc() { escapes++; }
        public override void OnExit() { exits++; }
    }

    [Fact]
    public void UISettingsHoldTheRowsOfUICsv()
    {
        Assert.Equal(new[] { "Login", "Main" }, UISettings.Instance.list.Select(s => s.name));
        Assert.True(UISettings.Instance.Contains("Main"));
        Assert.Equal(0, UISettings.Instance.Get("Main").layer);
        Assert.Null(UISettings.Instance.Get("None"));
        UISettings.Instance.OnDispose();
        // OnDispose empties the settings dictionary.
        Assert.Empty(UISettings.Instance.dict);
    }

    [Fact]
    public void TableAndConverterCells()
    {
        var table = new Table("a,b\nc", ',');
        // "a,b\nc" has rows ["a","b"] and ["c"]; a cell outside either row gives null rather than
        // throwing.
        Assert.Equal("c", table.GetCell(1, 0));
        Assert.Null(table.GetCell(1, 1));
        Assert.Null(table.GetCell(2, 0));
        // An empty element converts to Vector3.zero, and the trailing ';' adds no element.
        Assert.Equal(new[] { new Vector3(1, 2, 3), Vector3.zero }, (Vector3[])Converter.ConvertCell("Vector3[]", "1,2,3;;"));
        Assert.Equal(new[] { 1, 0, 3 }, (int[])Converter.ConvertCell("int[]", "1,,3"));
        // "bool" trims and ignores case, and an empty cell counts as true.
        Assert.Equal((false, true), ((bool)Converter.ConvertCell("bool", " FALSE "), (bool)Converter.ConvertCell("bool", "")));
        Assert.Null(Converter.ConvertCell("unknown", "1"));
    }

    [Fact]
    public void ScreensNavigateOnTheBaseLayer()
    {
        var proxy = UIBaseLayerProxy.Instance;
        var login = new Screen("Login");
        var main = new Screen("Main");
        proxy.AddUI(login);
        proxy.AddUI(main);

        proxy.NavTo("Login");
        RunUntil(() => proxy.curr == login);
        Assert.Equal("Login(Clone)", login.gameObject.name);
        proxy.NavTo("Main");
        RunUntil(() => proxy.curr == main);
        Assert.Equal(new UIBase[] { login, main }, proxy.list);
        // Navigating to Main keeps Login in the list underneath and calls its OnExit once.
        Assert.Equal(1, login.exits);

        Player.PressKey(KeyCode.Escape);
        Frames(1);
        // The Escape key reaches both screens, not only the current one.
        Assert.Equal((1, 1), (login.escapes, main.escapes));

        proxy.NavBack();
        Assert.Equal(new UIBase[] { login }, proxy.list);
        Assert.Null(main.gameObject);
        Assert.True(login.isEnable);

        proxy.NavTo("Nope");
        Assert.Contains("UIProxy.NavTo() ui not found in dict Nope", LogLines);
        // Destroy finds "Login" from "login", so this lookup ignores case.
        proxy.Destroy("login");
        Assert.Empty(proxy.list);
        Assert.Null(login.gameObject);
        // Going back with no screen open closes nothing and throws nothing.
        proxy.NavBack();
        Assert.Null(proxy.curr);

        // A screen destroyed earlier gets a new GameObject when it is navigated to again.
        proxy.NavTo("Login");
        RunUntil(() => proxy.curr == login);
        Assert.Equal(new UIBase[] { login }, proxy.list);
        Assert.NotNull(login.gameObject);
    }
}
