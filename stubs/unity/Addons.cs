// Stand-in for the two engine add-ons the game calls: iTween (ScaleTo, Hash) and Anima2D
// (SpriteMeshInstance, SpriteMesh). Not the add-ons themselves: only what the game uses.
using System.Collections;
using UnityEngine;

// Scales an object to the given x/y/z over "time" seconds, linearly, frame by frame.
public class iTween : MonoBehaviour
{
    Vector3 from, to;
    float time, elapsed;

    public static Hashtable Hash(params object[] args)
    {
        var h = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) h[args[i]] = args[i + 1];
        return h;
    }

    public static void ScaleTo(GameObject target, Hashtable args)
    {
        var t = target.AddComponent<iTween>();
        t.from = target.transform.localScale;
        t.to = new Vector3(Get(args, "x", t.from.x), Get(args, "y", t.from.y), Get(args, "z", t.from.z));
        t.time = Get(args, "time", 1f);
    }

    static float Get(Hashtable h, string key, float def) { return h.ContainsKey(key) ? System.Convert.ToSingle(h[key]) : def; }

    void Update()
    {
        elapsed += Time.deltaTime;
        float k = time <= 0 ? 1 : System.Math.Min(1f, elapsed / time);
        transform.localScale = from + (to - from) * k;
        if (k >= 1) Destroy(this);
    }
}

namespace Anima2D
{
    public class SpriteMesh : Object
    {
        public Sprite sprite;
    }

    // Its mesh is a placeholder named after its object until one is set.
    public class SpriteMeshInstance : MonoBehaviour
    {
        SpriteMesh _mesh;
        public SpriteMesh spriteMesh { get { return _mesh ?? (_mesh = new SpriteMesh { name = name }); } set { _mesh = value; } }
        public Color color = Color.white;
        public Material sharedMaterial;
    }
}
