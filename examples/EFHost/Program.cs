// Plays the engine's part (it stands in for the Unity player): one GameObject with GameMain and
// SettingTest, frames running; each line of standard input is a button label, pressed on the
// next frame. At the end of input it runs a bounded number of frames so that pending work
// reports, then quits.
using System;
using System.Threading;
using UnityEngine;

var go = new GameObject("GameMain");
go.AddComponent<GameMain>();
go.AddComponent<SettingTest>();

var lines = new System.Collections.Concurrent.BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

// About 60 frames a second; after the last line, at most 10 seconds more.
int frames = 0;
while (frames < 600)
{
    if (lines.TryTake(out var label)) Player.Press(label.Trim());
    else if (lines.IsCompleted) frames++;
    Player.Frame();
    Thread.Sleep(16);
}
Player.Quit();
