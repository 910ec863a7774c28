// The start: does the engine's part and no more. It builds the scene objects the game's code finds
// by name or holds in fields, drives the stand-in's frame loop (UnityEngine.Loop) and carries out a
// player's commands. play's Program and the tests both use this class.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class Host
{
    public gamestart Game;
    public GameObject Root, MyUI, MyAlert;
    List<GameObject> own;

    // Builds a fresh scene (the loop's state and gamestart's statics are reset first).
    public Host()
    {
        ResetStatics();
        Loop.Reset();
        var cam = new GameObject("Main Camera") { tag = "MainCamera" };
        cam.AddComponent<Camera>();
        new GameObject("EventSystem").AddComponent<EventSystem>();
        MyUI = new GameObject("myui");
        MyAlert = new GameObject("myalert");
        new GameObject("bgm").AddComponent<AudioSource>();
        new GameObject("se1").AddComponent<AudioSource>();
        new GameObject("touchp").AddComponent<ParticleSystem>();
        Root = new GameObject("root");
        Root.AddComponent<Animator>();   // the scene's animator on root ("shake")
        Game = Root.AddComponent<gamestart>();
        Game.myui = MyUI;
        Game.myalert = MyAlert;
        Game.font2 = new Font { name = "font2" };
        Root.AddComponent<mybuy>();
        own = Loop.Roots();
    }

    // Runs the first frames (gamestart.Start) until the game is idle.
    public string Start() { Loop.Settle(); return Show(); }

    // One command line: show, click PATH, tap PATH, type PATH TEXT, touch NAME, key NAME,
    // network on|off, wait SECONDS, quit.
    public string Run(string line)
    {
        string[] w = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
        KeyCode k;
        switch (w[0])
        {
            case "show": return Show();
            case "click": return w.Length > 1 ? Click(line.Substring(6).Trim()) : "usage: click PATH";
            case "tap": return w.Length > 1 ? Click(line.Substring(4).Trim(), false) : "usage: tap PATH";
            case "key": return w.Length > 1 && Enum.TryParse(w[1], true, out k) ? Key(k) : "usage: key NAME (escape, ...)";
            case "network":
                if (w.Length < 2 || (w[1] != "on" && w[1] != "off")) return "usage: network on|off";
                Loop.NetworkOff = w[1] == "off";
                return Show();
            case "type": return w.Length > 2 ? Type(w[1], w[2]) : "usage: type PATH TEXT";
            case "touch": return w.Length > 1 ? Touch(w[1]) : "usage: touch NAME";
            case "wait":
                float s;
                return w.Length > 1 && float.TryParse(w[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out s) ? Wait(s) : "usage: wait SECONDS";
            case "quit": Loop.Quit = true; return "bye";
            default: return "commands: show, click PATH, tap PATH, type PATH TEXT, touch NAME, key NAME, network on|off, wait SECONDS, quit";
        }
    }

    // The active objects under myui, myalert and root, and the game's own top objects (a prefab
    // with a Canvas of its own, made without a parent): path, [button] (or [button off] when it
    // cannot be clicked now), [input "its text"] for an InputField, and the object's Text; [hidden]
    // after the path when it or a parent is faded out (CanvasGroup alpha 0).
    public string Show()
    {
        var sb = new StringBuilder();
        foreach (var top in new[] { MyUI, MyAlert, Root })
            for (int i = 0; i < top.transform.childCount; i++) List(top.transform.GetChild(i), "", false, sb);
        foreach (var g in Loop.Roots()) if (!own.Contains(g)) List(g.transform, "", false, sb);
        return sb.ToString().TrimEnd('\n');
    }

    static void List(Transform t, string prefix, bool hidden, StringBuilder sb)
    {
        if (!t || !t.gameObject.activeSelf) return;
        string path = prefix + t.name;
        sb.Append(path);
        CanvasGroup cg;
        hidden = hidden || (t.TryGetComponent(out cg) && cg.enabled && cg.alpha <= 0);
        if (hidden) sb.Append(" [hidden]");
        Button b;
        if (t.TryGetComponent(out b)) sb.Append(Clickable(b) ? " [button]" : " [button off]");
        InputField f;
        if (t.TryGetComponent(out f)) sb.Append(" [input \"" + f.text + "\"]");
        Text tx;
        if (t.TryGetComponent(out tx) && !string.IsNullOrEmpty(tx.text)) sb.Append(" \"" + tx.text.Replace("\n", "\\n") + "\"");
        sb.Append('\n');
        for (int i = 0; i < t.childCount; i++) List(t.GetChild(i), path + "/", hidden, sb);
    }

    // A player can press it: active, enabled, interactable, and no parent CanvasGroup blocks it.
    static bool Clickable(Button b)
    {
        if (!b.enabled || !b.interactable || !b.gameObject.activeInHierarchy) return false;
        for (Transform t = b.transform; t != null; t = t.parent)
        {
            CanvasGroup g;
            if (t.TryGetComponent(out g) && g.enabled && !g.interactable) return false;
        }
        return true;
    }

    // Runs the onClick of the Button at that path (as GameObject.Find takes it), then settles, or
    // runs just one frame (a tap, for the mini games' timing).
    public string Click(string path, bool settle = true)
    {
        GameObject g = GameObject.Find(path);
        Button b;
        if (g == null) return "unknown path: " + path;
        if (!g.TryGetComponent(out b)) return "not a button: " + path;
        if (!Clickable(b)) return "not clickable now: " + path;
        try { b.onClick.Invoke(); } catch (Exception ex) { Loop.Error(ex); }
        if (settle) Loop.Settle(); else Loop.Frame();
        return Show();
    }

    // Presses the key for one frame (the Android back key is Escape).
    public string Key(KeyCode key)
    {
        Input.keyDown = key;
        Loop.Settle();
        return Show();
    }

    // Sets the text of the InputField at that path; a placeholder's field appears when asked for.
    public string Type(string path, string text)
    {
        GameObject g = GameObject.Find(path);
        int cut = path.IndexOf('/');
        if (g == null && cut > 0)
        {
            GameObject top = GameObject.Find(path.Substring(0, cut));
            Transform t = top != null ? top.transform.Find(path.Substring(cut + 1)) : null;
            g = (object)t != null ? t.gameObject : null;   // not `t != null`: that is a test, which sees no invented child
        }
        InputField f = g != null ? g.GetComponent<InputField>() : null;
        if (f == null) return "no input field at " + path;
        f.text = text;
        Loop.Settle();
        return Show();
    }

    // Presses the pointer for one frame with the hit box NAME under it.
    public string Touch(string name)
    {
        Input.mouseHeld = true;
        Physics2D.hitName = name;
        Loop.Frame();
        Input.mouseHeld = false;
        Physics2D.hitName = null;
        Loop.Settle();
        return Show();
    }

    // Runs that much game time.
    public string Wait(float seconds)
    {
        Loop.Run(seconds);
        return Show();
    }

    // gamestart keeps state in static fields; a new Host puts them back as a fresh process has
    // them (the values seen before the first game ran; collections come back empty).
    static List<KeyValuePair<FieldInfo, object>> fresh;
    static void ResetStatics()
    {
        var fields = typeof(gamestart).GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
            .Where(f => !f.IsLiteral && !f.IsInitOnly).ToList();
        if (fresh == null)
        {
            fresh = fields.Select(f => new KeyValuePair<FieldInfo, object>(f, f.GetValue(null))).ToList();
            return;
        }
        foreach (var kv in fresh)
        {
            object v = kv.Value;
            if (v is Array a) v = a.Clone();
            else if (v != null && !(v is string) && !v.GetType().IsValueType) v = Activator.CreateInstance(v.GetType());
            kv.Key.SetValue(null, v);
        }
    }
}
