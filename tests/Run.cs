using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game keeps its state in statics and the stand-in's scene is one per process: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game the way play/ does, against the server stand-in started in-process.</summary>
public static class Run
{
    static int port;

    public static Host Game(RuntimePlatform platform = RuntimePlatform.WindowsPlayer, bool network = true)
    {
        if (port == 0) {
            port = new GameServer().Start(0);
        }
        Loop.Server = "http://127.0.0.1:" + port;
        Loop.DataPath = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Loop.DataPath);
        Loop.Platform = platform;
        Loop.NetworkOff = !network;
        Loop.Log = s => { };
        Host h = new Host();
        h.Start();
        return h;
    }

    // Clicks in order; each path must be there and clickable. Returns the last screen.
    public static string Clicks(Host h, params string[] paths)
    {
        string s = "";
        foreach (string p in paths) {
            s = h.Click(p);
            Assert.False(s.StartsWith("unknown path") || s.StartsWith("not "), p + ": " + s);
        }
        return s;
    }

    public static string Text(string path) { return GameObject.Find(path).GetComponent<Text>().text; }

    // One of the game's own private methods, called on h's gamestart.
    public static object Call(Host h, string name, params object[] args)
    {
        return typeof(gamestart).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(h.Game, args);
    }
}
