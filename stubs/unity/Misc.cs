// Stand-in for the rest of the Unity engine the game calls: math types, Application, PlayerPrefs,
// Input, Physics2D, Camera, textures, audio, Animator, renderers, Android calls. Not Unity; there is
// no renderer, sound or physics: values are stored and images are blank.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }
        public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, float d) { return new Vector2(a.x * d, a.y * d); }
        public override string ToString() { return "(" + x + ", " + y + ")"; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0) { }
        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }
        public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public override string ToString() { return "(" + x + ", " + y + ", " + z + ")"; }
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
        public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b) : this(r, g, b, 1) { }
        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color(Color32 c) { return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f); }
        /// <summary>
        /// A value outside 0 to 1 is truncated and wraps here, unlike Unity, which clamps each
        /// channel to 0 to 1 and rounds when converting to Color32.
        /// </summary>
        public static implicit operator Color32(Color c) { return new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255)); }
    }

    public struct Rect
    {
        public float x, y, width, height;
        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Ray
    {
        public Vector3 origin, direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public static class Random
    {
        /// <summary>
        /// Seeded with 0, so every run draws the same sequence, unlike Unity, which seeds its
        /// generator differently at each start.
        /// </summary>
        static System.Random rng = new System.Random(0);
        public static void InitState(int seed) { rng = new System.Random(seed); }
        public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
        /// <summary>
        /// This stub never returns max, unlike Unity, whose float Range includes max and whose
        /// value can be 1.
        /// </summary>
        public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
        public static float value { get { return (float)rng.NextDouble(); } }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum KeyCode { None = 0, Escape = 27 }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum TextureFormat { ARGB32 = 5 }
    public enum RenderTextureFormat { ARGB32 = 0 }

    public static class Application
    {
        public static RuntimePlatform platform { get { return Loop.Platform; } }
        public static string version { get { return Loop.Version; } }
        public static string persistentDataPath { get { Directory.CreateDirectory(Loop.DataPath); return Loop.DataPath; } }
        public static NetworkReachability internetReachability
        {
            get { return Loop.NetworkOff ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork; }
        }
        /// <summary>
        /// Records and prints the address, unlike Unity, which opens it in the browser or another
        /// app.
        /// </summary>
        public static void OpenURL(string url) { Loop.Opened.Add(url); Console.WriteLine("OpenURL " + url); }
        /// <summary>
        /// Only raises a flag that stops Loop.Run and Loop.Settle, unlike Unity, which ends the
        /// player.
        /// </summary>
        public static void Quit() { Loop.Quit = true; }
    }

    // Kept in <persistentDataPath>/playerprefs.json; values are "s:text" or "i:number".
    public static class PlayerPrefs
    {
        internal static Dictionary<string, string> data;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
        static Dictionary<string, string> D
        {
            get
            {
                if (data == null)
                    data = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();
                return data;
            }
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            string v; return D.TryGetValue(key, out v) && v.StartsWith("s:") ? v.Substring(2) : defaultValue;
        }
        public static void SetString(string key, string value) { D[key] = "s:" + value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v; return D.TryGetValue(key, out v) && v.StartsWith("i:") ? int.Parse(v.Substring(2)) : defaultValue;
        }
        public static void SetInt(string key, int value) { D[key] = "i:" + value; }
        /// <summary>
        /// Only this call writes the file, unlike Unity, which also writes preferences when the
        /// application quits. Values set without Save are lost when the process ends.
        /// </summary>
        public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(D)); }
    }

    // Stable for a machine, user and data folder (a fresh data folder is a fresh device).
    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier
        {
            get { return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName + "/" + Loop.DataPath))).ToLowerInvariant(); }
        }
    }

    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
    }

    // What the start sets: the pointer held down, its position, a key pressed this frame.
    public static class Input
    {
        public static bool mouseHeld;
        public static Vector3 mousePosition = new Vector3(960, 540, 0);
        public static KeyCode keyDown;
        public static bool GetMouseButton(int button) { return button == 0 && mouseHeld; }
        public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && keyDown == key; }
        public static Touch[] touches { get { return mouseHeld ? new[] { new Touch { fingerId = 0, position = mousePosition } } : new Touch[0]; } }
        internal static void EndFrame() { keyDown = KeyCode.None; }
        internal static void Clear() { mouseHeld = false; keyDown = KeyCode.None; mousePosition = new Vector3(960, 540, 0); }
    }

    public class Collider2D : Behaviour { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform { get { return (object)collider != null ? collider.transform : null; } }
        public static implicit operator bool(RaycastHit2D hit) { return (object)hit.collider != null; }
    }

    public static class Physics2D
    {
        // The name of the hit box the start puts under the pointer. There is no geometry: the ray
        // hits the active object of that name, or else a placeholder hit box of that name (the
        // art that holds the hit boxes is not written); with no name it hits nothing.
        public static string hitName;
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            if (string.IsNullOrEmpty(hitName)) return new RaycastHit2D();
            var g = GameObject.Find(hitName) ?? new GameObject(hitName, false, true, false);
            var c = g.comps.OfType<Collider2D>().FirstOrDefault() ?? new Collider2D { go = g };
            return new RaycastHit2D { collider = c };
        }
    }

    public class Camera : Behaviour
    {
        public float aspect = 16f / 9f;
        public float orthographicSize = 5.4f;
        public RenderTexture targetTexture;
        // The active camera tagged MainCamera.
        public static Camera main
        {
            get
            {
                for (int i = Loop.scene.Count - 1; i >= 0; i--)
                {
                    var g = Loop.scene[i];
                    if (g.Alive && g.tag == "MainCamera" && g.activeInHierarchy)
                        foreach (var c in g.comps) if (c is Camera cam && cam.enabled) return cam;
                }
                return null;
            }
        }
        /// <summary>
        /// Draws nothing, unlike Unity, which renders the camera's view into its target.
        /// </summary>
        public void Render() { }
        // The screen is 1920x1080 pixels.
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            return new Vector3((p.x / 1920f * 2 - 1) * orthographicSize * aspect, (p.y / 1080f * 2 - 1) * orthographicSize, p.z);
        }
        public Ray ScreenPointToRay(Vector3 p) { var w = ScreenToWorldPoint(p); w.z = -10; return new Ray(w, Vector3.forward); }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; }
        /// <summary>
        /// Copies nothing, so the texture stays blank, unlike Unity, which reads pixels from the
        /// active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { this.width = width; this.height = height; }
        public void Release() { }
    }

    public class Sprite : Object
    {
        public Rect rect = new Rect(0, 0, 100, 100);
        public Texture2D texture;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, name = texture != null ? texture.name : "" };
        }
    }

    public class Material : Object
    {
        Dictionary<string, float> floats = new Dictionary<string, float>();
        public void SetFloat(string name, float value) { floats[name] = value; }
        internal override Object Copy() { var m = (Material)base.Copy(); m.floats = new Dictionary<string, float>(floats); return m; }
    }

    public class Font : Object { }

    public class AudioClip : Object
    {
        /// <summary>
        /// Every clip reports half a second here, unlike Unity, which gives the clip's real length.
        /// </summary>
        public float length { get { return 0.5f; } }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1;
        public bool loop;
        public bool isPlaying;
        /// <summary>
        /// isPlaying stays true until Stop, unlike Unity, which clears it when a non-looping clip
        /// ends.
        /// </summary>
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    // Stored parameter values; Play records the state name.
    public class Animator : Behaviour
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        public string state;
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; }
        public void SetBool(string name, bool value) { values[name] = value; }
        public void SetInteger(string name, int value) { values[name] = value; }
        public int GetInteger(string name) { object v; return values.TryGetValue(name, out v) && v is int i ? i : 0; }
        public void SetFloat(string name, float value) { values[name] = value; }
        internal override Component CloneFor(GameObject g)
        {
            var a = (Animator)base.CloneFor(g); a.values = new Dictionary<string, object>(values); return a;
        }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Does nothing, unlike Unity, which starts emitting particles.
        /// </summary>
        public void Play() { }
    }

    public class Renderer : Component
    {
        public Material material;
        /// <summary>
        /// Both names give the same material here, unlike Unity, where reading material makes a
        /// copy for that renderer.
        /// </summary>
        public Material sharedMaterial { get { return material; } set { material = value; } }
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    // There is no Android here: calls do nothing and return the default.
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public T GetStatic<T>(string fieldName) { return default(T); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
