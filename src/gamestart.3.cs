/*
 * Builds character images and tints tagged sprites for scene changes. creatcha assembles a hidden
 * body, face and hair from prefabs and sprites chosen by the sf settings for one character id. It
 * renders them with its cameras through getTexture2d into sprites stored in faceimg under keys
 * such as id+"body", id+"cloth", id+"hair" and id+"face"+n, then sets creatdone. getchas and
 * getcha read those cached sprites, so creatcha must finish first for ids without a prebuilt
 * picture, and releasechas nulls them again. fgFadeWhite and fgFadeBlack step tagged objects
 * toward a light or dark color, using tf entries "fw"+tag and "fb"+tag as running flags that each
 * checks against the other.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public partial class gamestart : MonoBehaviour {
    /// <summary>
    /// Collects the objects that make up one standing figure so they can be handled together. The
    /// first entry is temp itself, and null in gives null out. When the sprite mesh name does not
    /// start with "fg_", the facetest node is added, plus whichever of the four mm_hair children
    /// exist, so the list holds two to six objects. The mm_hair node is expected to exist under
    /// facetest.
    /// </summary>
    List<GameObject> getfgm(GameObject temp) {
        if (temp == null) {
            return null;
        }
        List<GameObject> fgml = new List<GameObject>();
        fgml.Add(temp);
        if (temp.GetComponent<Anima2D.SpriteMeshInstance>().spriteMesh.name.Substring(0, 3) != "fg_") {
            Transform tr0 = temp.transform.Find("body/chest/neck/facetest");
            fgml.Add(tr0.gameObject);
            // Find returns null for a missing child, and Unity's bool conversion on the Transform
            // makes each check skip a hair part the model lacks.
            if (tr0.transform.Find("mm_hair").Find("mm_hairf_h")) {
                fgml.Add(tr0.transform.Find("mm_hair").Find("mm_hairf_h").gameObject);
            }
            if (tr0.transform.Find("mm_hair").Find("mm_hairb_h")) {
                fgml.Add(tr0.transform.Find("mm_hair").Find("mm_hairb_h").gameObject);
            }
            if (tr0.transform.Find("mm_hair").Find("mm_hairf_a")) {
                fgml.Add(tr0.transform.Find("mm_hair").Find("mm_hairf_a").gameObject);
            }
            if (tr0.transform.Find("mm_hair").Find("mm_hairb_a")) {
                fgml.Add(tr0.transform.Find("mm_hair").Find("mm_hairb_a").gameObject);
            }
        }
        return fgml;
    }
    /// <summary>
    /// Coroutine that brightens every object with the tag by a fixed 0.05 per channel each frame
    /// until the first object's red reaches the target, then snaps all of them to the exact target.
    /// The step is per frame, so the fade length depends on frame rate: red starting at 0.5 with
    /// target 1 takes about ten frames. Whether it ends normally or is interrupted, it clears its
    /// flag and then resumes the script or sends func.
    /// </summary>
    IEnumerator fgFadeWhite(string tag, float time, string func = "") {
        mylog("fgfadewhite_" + tag);
        int nn = 0;
        // scriptnum is captured now so readscript resumes at the position current when the fade
        // began, even if scriptnum changes during the frames the fade spans.
        if (func == "readscript") {
            nn = scriptnum;
        }
        // A second call for the same tag while this flag is "1" skips the whole fade body.
        if (tf["fw" + tag] != "1") {
            GameObject[] g1 = GameObject.FindGameObjectsWithTag(tag);
            // With no tagged objects nothing is tinted and the flag is never set, yet func still
            // runs below.
            if (g1.Length > 0) {
                tf["fw" + tag] = "1";
                float mr = 1;
                float mg = 1;
                float mb = 1;
                // The target comes from sf["time"], or from sf["miao_time"] when onmiao is "2". A
                // value of "3" lowers it to 0.75, 0.75, 0.8; anything else keeps 1, 1, 1.
                string times = sf["time"];
                if (sf["onmiao"] == "2") {
                    times = sf["miao_time"];
                }
                if (times == "3") {
                    mr = 0.75f;
                    mg = 0.75f;
                    mb = 0.8f;
                }
                float dt = 0.05f;
                // Starting at 2 keeps the loop from running when the first object has neither
                // renderer type.
                float dr = 2f;
                float dg = 2f;
                float db = 2f;
                // Only the first object's red decides when the loop ends. Every object receives
                // that object's stepped color, so objects with different starting colors match it
                // after the first frame.
                if (g1[0] && g1[0].GetComponent<Anima2D.SpriteMeshInstance>()) {
                    dr = g1[0].GetComponent<Anima2D.SpriteMeshInstance>().color.r;
                } else if (g1[0] && g1[0].GetComponent<SpriteRenderer>()) {
                    dr = g1[0].GetComponent<SpriteRenderer>().color.r;
                } else {
                    mylog(g1[0].name);
                }
                while (dr < mr) {
                    // The object list is fetched again every frame, so objects tagged after the
                    // fade started are tinted too.
                    g1 = GameObject.FindGameObjectsWithTag(tag);
                    if (g1[0] && g1[0].GetComponent<Anima2D.SpriteMeshInstance>()) {
                        dr = g1[0].GetComponent<Anima2D.SpriteMeshInstance>().color.r + dt;
                        dg = g1[0].GetComponent<Anima2D.SpriteMeshInstance>().color.g + dt;
                        db = g1[0].GetComponent<Anima2D.SpriteMeshInstance>().color.b + dt;
                    } else if (g1[0] && g1[0].GetComponent<SpriteRenderer>()) {
                        dr = g1[0].GetComponent<SpriteRenderer>().color.r + dt;
                        dg = g1[0].GetComponent<SpriteRenderer>().color.g + dt;
                        db = g1[0].GetComponent<SpriteRenderer>().color.b + dt;
                    }
                    // This check comes after the step is computed but before it is written. Once a
                    // black fade for this tag is flagged, the loop stops without changing colors
                    // this frame and skips the final snap.
                    if (tf["fb" + tag] == "1") {
                        break;
                    }
                    foreach (GameObject g in g1) {
                        if (g && g.GetComponent<Anima2D.SpriteMeshInstance>()) {
                            Color temp = g.GetComponent<Anima2D.SpriteMeshInstance>().color;
                            // Alpha is kept from each object's own color, so fades never change
                            // transparency.
                            g.GetComponent<Anima2D.SpriteMeshInstance>().color = new Color(dr, dg, db, temp.a);
                        } else if (g && g.GetComponent<SpriteRenderer>()) {
                            Color temp = g.GetComponent<SpriteRenderer>().color;
                            g.GetComponent<SpriteRenderer>().color = new Color(dr, dg, db, temp.a);
                        }
                    }
                    yield return null;
                }
                // Snapping to the exact target removes the overshoot or shortfall of the 0.05
                // steps. It also applies the target at once when the first object had no renderer
                // and the loop never ran.
                if (tf["fb" + tag] != "1") {
                    foreach (GameObject g in g1) {
                        if (g && g.GetComponent<Anima2D.SpriteMeshInstance>()) {
                            g.GetComponent<Anima2D.SpriteMeshInstance>().color = new Color(mr, mg, mb, g.GetComponent<Anima2D.SpriteMeshInstance>().color.a);
                        } else if (g && g.GetComponent<SpriteRenderer>()) {
                            g.GetComponent<SpriteRenderer>().color = new Color(mr, mg, mb, g.GetComponent<SpriteRenderer>().color.a);
                        }
                    }
                }
            }
        }
        // Cleared on every path, including the skipped ones, so the next fade for this tag can
        // start.
        tf["fw" + tag] = "0";
        if (func != string.Empty) {
            if (func == "readscript") {
                readscript(nn);
            } else {
                // SendMessage calls the named method on the components of this GameObject.
                SendMessage(func);
            }
        }

    }
    /// <summary>
    /// Mirror of fgFadeWhite that darkens toward 0.5 per channel, or 0.25, 0.25, 0.3 when the same
    /// time value is "3". It lowers each channel by 0.05 per frame while the first object's red
    /// stays above the target. It sets and clears the "fb" flag and breaks out when the "fw" flag
    /// for the tag is set. Red starting at 1 with target 0.5 needs about ten frames before the
    /// final snap.
    /// </summary>
    IEnumerator fgFadeBlack(string tag, float time, string func = "") {
        mylog("fgfadeblack_" + tag);
        int nn = 0;
        if (func == "readscript") {
            nn = scriptnum;
        }
        if (tf["fb" + tag] != "1") {
            GameObject[] g1 = GameObject.FindGameObjectsWithTag(tag);
            if (g1.Length > 0) {
                tf["fb" + tag] = "1";
                float mr = 0.5f;
                float mg = 0.5f;
                float mb = 0.5f;
                string times = sf["time"];
                if (sf["onmiao"] == "2") {
                    times = sf["miao_time"];
                }
                if (times == "3") {
                    mr = 0.25f;
                    mg = 0.25f;
                    mb = 0.3f;
                }
                float dt = 0.05f;
                // Starting at -1 keeps the loop from running when the first object has neither
                // renderer type; the snap below then sets the target directly.
                float dr = -1f;
                float dg = -1f;
                float db = -1f;
                if (g1[0] && g1[0].GetComponent<Anima2D.SpriteMeshInstance>()) {
                    dr = g1[0].GetComponent<Anima2D.SpriteMeshInstance>().color.r;
                } else if (g1[0] && g1[0].GetComponent<SpriteRenderer>()) {
                    dr = g1[0].GetComponent<SpriteRenderer>().color.r;
                }
                while (dr > mr) {
                    g1 = GameObject.FindGameObjectsWithTag(tag);
                    if (g1[0] && g1[0].GetComponent<Anima2D.SpriteMeshInstance>()) {
                        dr = g1[0].GetComponent<Anima2D.SpriteMeshInstance>().color.r - dt;
                        dg = g1[0].GetComponent<Anima2D.SpriteMeshInstance>().color.g - dt;
                        db = g1[0].GetComponent<Anima2D.SpriteMeshInstance>().color.b - dt;
                    } else if (g1[0] && g1[0].GetComponent<SpriteRenderer>()) {
                        dr = g1[0].GetComponent<SpriteRenderer>().color.r - dt;
                        dg = g1[0].GetComponent<SpriteRenderer>().color.g - dt;
                        db = g1[0].GetComponent<SpriteRenderer>().color.b - dt;
                    }
                    if (tf["fw" + tag] == "1") {
                        break;
                    }
                    foreach (GameObject g in g1) {
                        if (g && g.GetComponent<Anima2D.SpriteMeshInstance>()) {
                            Color temp = g.GetComponent<Anima2D.SpriteMeshInstance>().color;
                            g.GetComponent<Anima2D.SpriteMeshInstance>().color = new Color(dr, dg, db, temp.a);
                        } else if (g && g.GetComponent<SpriteRenderer>()) {
                            Color temp = g.GetComponent<SpriteRenderer>().color;
                            g.GetComponent<SpriteRenderer>().color = new Color(dr, dg, db, temp.a);
                        }
                    }
                    yield return null;
                }
                if (tf["fw" + tag] != "1") {
                    foreach (GameObject g in g1) {
                        if (g && g.GetComponent<Anima2D.SpriteMeshInstance>()) {
                            g.GetComponent<Anima2D.SpriteMeshInstance>().color = new Color(mr, mg, mb, g.GetComponent<Anima2D.SpriteMeshInstance>().color.a);
                        } else if (g && g.GetComponent<SpriteRenderer>()) {
                            g.GetComponent<SpriteRenderer>().color = new Color(mr, mg, mb, g.GetComponent<SpriteRenderer>().color.a);
                        }
                    }
                }
            }
        }
        tf["fb" + tag] = "0";
        if (func != string.Empty) {
            if (func == "readscript") {
                readscript(nn);
            } else {
                SendMessage(func);
            }
        }
    }
    /// <summary>
    /// Picks the sprite that stands for a character on screen. Ids longer than two characters that
    /// start with "fg" load a prebuilt sprite, so "fg12" loads "fg/fg12_s". Ids marked _is1pic load
    /// the prebuilt sprite named by their _pic setting. Any other id returns the composite body
    /// captured by creatcha, which must have run for that id first.
    /// </summary>
    Sprite getchas(string data) {
        if ((data.Length > 2) && (data.Substring(0, 2) == "fg")) {
            return (Sprite)myload("fg/" + data + "_s", typeof(Sprite));
        } else if (sf[data + "_is1pic"] == "1") {
            return (Sprite)myload("fg/" + sf[data + "_pic"] + "_s", typeof(Sprite));
        } else {
            return faceimg[data + "body"];
        }
    }
    /// <summary>
    /// Drops every cached sprite whose key begins with data; data "cha1" clears "cha1body",
    /// "cha1cloth", "cha1hair" and "cha1face0". Keys are copied into a new list first so the
    /// dictionary can be written while looping. Entries are set to null rather than removed, which
    /// is why creatcha checks both ContainsKey and null. UnloadUnusedAssets then lets Unity free
    /// assets no longer referenced.
    /// </summary>
    void releasechas(string data) {
        foreach (var key in new List<string>(faceimg.Keys)) {
            if (key.Substring(0, data.Length) == data) {
                faceimg[key] = null;
            }
        }
        Resources.UnloadUnusedAssets();
    }
    /// <summary>
    /// Builds a posable character from the pose prefab and the sprites creatcha cached for data,
    /// placed at the character's _height offset. The cloth capture goes on the body mesh, face0 on
    /// the face renderer and the hair capture on a hair mesh. It reads faceimg[data+"cloth"],
    /// [data+"hair"] and [data+"face0"], which creatcha fills only for ids starting with "cha". The
    /// returned object is not parented.
    /// </summary>
    GameObject getcha(string data) {
        GameObject body = (GameObject)Instantiate(myload("body/fg1_pose", typeof(GameObject)));
        float height = strtonumf(sf[data + "_height"]);
        body.transform.localPosition = new Vector3(0, height, 1);
        body.transform.localRotation = new Quaternion(0, 0, 0, 0);
        body.name = "body";
        body.GetComponent<Anima2D.SpriteMeshInstance>().spriteMesh.sprite = faceimg[data + "cloth"];
        body.transform.Find("spine0/spine1/spine2/neck/face/faceimg").gameObject.GetComponent<SpriteRenderer>().sprite = faceimg[data + "face0"];
        // The hair prefab is chosen by the _hair number, so _hair "4" loads body/fg1_h4. It is
        // attached under the face node at zero offset so it follows the head bones.
        GameObject hair = (GameObject)Instantiate(myload("body/fg1_h" + sf[data + "_hair"], typeof(GameObject)));
        hair.transform.SetParent(body.transform.Find("spine0/spine1/spine2/neck/face"));
        hair.transform.localPosition = new Vector3(0, 0, 0);
        hair.transform.localRotation = new Quaternion(0, 0, 0, 0);
        hair.name = "hair";
        Anima2D.SpriteMesh hairmesh = (Anima2D.SpriteMesh)myload("body/fg1_hf" + sf[data + "_hair"] + "_temp", typeof(Anima2D.SpriteMesh));
        hairmesh.sprite = faceimg[data + "hair"];
        // Style "2" gets no back-hair tint here; every other style tints its fg1_hb<hair>_1 part.
        if (sf[data + "_hair"] != "2") {
            Material m1 = (Material)myload("body/bodysprite", typeof(Material));
            float hval = strtonumf(sf[data + "_hval"]);
            float hsat = strtonumf(sf[data + "_hsat"]);
            float hhue = strtonumf(sf[data + "_hhue"]);
            // An empty dye setting is defaulted to "18" and written back to sf, so later reads see
            // the default too.
            if (sf[data + "_hairdye"] == string.Empty) {
                sf[data + "_hairdye"] = "18";
            }
            int hdnum = strtonum(sf[data + "_hairdye"]);
            // Dye numbers 19 to 27 take a preset instead of the character's own values.
            // af["hair"+n+"c"] is split on commas and read as hue, saturation and value at indexes
            // 0, 1 and 2. Other numbers, including the default 18, keep _hhue, _hsat and _hval.
            if ((hdnum >= 19) && (hdnum <= 27)) {
                string[] cn = af["hair" + hdnum + "c"].Split(',');
                hval = strtonumf(cn[2]);
                hsat = strtonumf(cn[1]);
                hhue = strtonumf(cn[0]);
            }
            // Cloned so this character's hair color is set on its own copy rather than on the
            // loaded material.
            var m2 = Instantiate(m1);
            m2.SetFloat("_Val", hval);
            m2.SetFloat("_Sat", hsat);
            m2.SetFloat("_Hue", hhue);
            hair.transform.Find("fg1_hb" + sf[data + "_hair"] + "_1").gameObject.GetComponent<Anima2D.SpriteMeshInstance>().sharedMaterial = m2;
        }
        // Face height is clamped to 0.98 through 1.03 and applied as the Y scale of the face node,
        // so a parsed 1.1 becomes 1.03 and 0.9 becomes 0.98.
        float fw = strtonumf(sf[data + "_fw"]);
        if (fw < 0.98f) {
            fw = 0.98f;
        }
        if (fw > 1.03f) {
            fw = 1.03f;
        }
        body.transform.Find("spine0/spine1/spine2/neck/face").transform.localScale = new Vector3(1, fw, 1);
        Resources.UnloadUnusedAssets();
        return body;
    }
    /// <summary>
    /// Coroutine that renders one character's composite images into faceimg. Ids marked _is1pic use
    /// a prebuilt picture, so it only sets creatdone and exits. Otherwise it builds an offscreen
    /// body with tinted cloth layers and a face, then walks each expression setting mouth, brows,
    /// blush and eyes. It captures the body, and for "cha" ids the cloth, hair and each face, then
    /// destroys the temporary objects, sets creatdone and hides the wait icon. creatdone turning
    /// true signals the captures are in place.
    /// </summary>
    IEnumerator creatcha(string data = "") {
        mylog("creatcha_" + data);
        if (sf[data + "_is1pic"] == "1") {
            creatdone = true;
            yield break;
        }
        showwaiticon();
        // m1 is the loaded material itself, set to the body's value and saturation with hue 0. The
        // base body, face, mouth, brows and some eye layers share it, while cloth, iris and hair
        // get clones with their own values.
        Material m1 = (Material)myload("body/bodysprite", typeof(Material));
        m1.SetFloat("_Val", strtonumf(sf[data + "_bval"]));
        m1.SetFloat("_Sat", strtonumf(sf[data + "_bsat"]));
        m1.SetFloat("_Hue", 0);
        int clothlayernum = strtonum(sf[data + "_clothlayernum"]);
        mylog(sf[data + "_cloth"]);
        GameObject clonebody = (GameObject)Instantiate(myload("body/fg1_c" + sf[data + "_cloth"], typeof(GameObject)));
        // Placed far from the scene at -100, -100, 100 while its own cameras render it.
        clonebody.transform.localPosition = new Vector3(-100, -100, 100);
        clonebody.name = "bodyimg";
        clonebody.GetComponent<SpriteRenderer>().material = m1;
        // Layer children are numbered from 1 while the sf keys count from 0. With _cloth "3" and
        // _clothpat0 "4", the first pass finds child fg1_c3_1_1 and gives it sprite
        // body/fg1_c3_1_4, tinted by _clothval0, _clothsat0 and _clothhue0.
        for (int ii = 0; ii < clothlayernum; ii++) {
            int j = ii + 1;
            SpriteRenderer s = (clonebody.transform.Find("fg1_c" + sf[data + "_cloth"] + "_" + j + "_1")).GetComponent<SpriteRenderer>();
            string cli = "fg1_c" + sf[data + "_cloth"] + "_" + j + "_" + sf[data + "_clothpat" + ii];
            s.sprite = (Sprite)myload("body/" + cli, typeof(Sprite));
            var m2 = Instantiate(m1);
            m2.SetFloat("_Val", strtonumf(sf[data + "_clothval" + ii]));
            m2.SetFloat("_Sat", strtonumf(sf[data + "_clothsat" + ii]));
            m2.SetFloat("_Hue", strtonumf(sf[data + "_clothhue" + ii]));
            s.material = m2;
        }
        GameObject cloneface = (GameObject)Instantiate(myload("body/fg1_faceimg", typeof(GameObject)));
        cloneface.transform.SetParent(clonebody.transform);
        cloneface.transform.localPosition = new Vector3(-0.4649878f, 5.225187f, -0.2f);
        cloneface.name = "faceimg";
        cloneface.GetComponent<SpriteRenderer>().material = m1;

        // Each af entry for the character's _chara value is a JSON list of ints with one element
        // per expression, for brows, eyes, mouth, blush and mouth variants. The loop below runs
        // b.Count times, so e, m and s1 must be at least that long.
        List<int> b = JsonConvert.DeserializeObject<List<int>>(af["face_chara" + sf[data + "_chara"] + "_b"]);
        List<int> e = JsonConvert.DeserializeObject<List<int>>(af["face_chara" + sf[data + "_chara"] + "_e"]);
        List<int> m = JsonConvert.DeserializeObject<List<int>>(af["face_chara" + sf[data + "_chara"] + "_m"]);
        List<int> s1 = JsonConvert.DeserializeObject<List<int>>(af["face_chara" + sf[data + "_chara"] + "_s"]);
        List<int> m1n = JsonConvert.DeserializeObject<List<int>>(af["face_chara" + sf[data + "_chara"] + "_m1"]);
        // _mou is 1-based, so mouth 2 picks m1n[1]. Every 1 in the mouth list is then replaced
        // with that number, so an entry of 1 stands for the value picked from m1n.
        int mounum = strtonum(sf[data + "_mou"]);
        int mtn = m1n[mounum - 1];
        for (int n = 0; n < m.Count; n++) {
            if (m[n] == 1) {
                m[n] = mtn;
            }
        }
        for (int i = 0; i < b.Count; i++) {
            SpriteRenderer s = (cloneface.transform.Find("m")).GetComponent<SpriteRenderer>();
            // Names are joined with no separator: _mou "2" with m[i] 3 loads body/fg1_m23.
            s.sprite = (Sprite)myload("body/fg1_m" + sf[data + "_mou"] + m[i], typeof(Sprite));
            s.material = m1;
            s = cloneface.transform.Find("b").GetComponent<SpriteRenderer>();
            s.sprite = (Sprite)myload("body/fg1_b" + sf[data + "_bow"] + b[i], typeof(Sprite));
            s.material = m1;
            s = cloneface.transform.Find("shy").GetComponent<SpriteRenderer>();
            // The same face object is reused for every expression, so parts an expression lacks
            // are cleared rather than left over from the previous one.
            if (s1[i] == 0) {
                s.sprite = null;
            }
            else {
                s.sprite = (Sprite)myload("body/fg1_shy", typeof(Sprite));
            }
            s = cloneface.transform.Find("e1").GetComponent<SpriteRenderer>();
            // Eye codes up to 2, and code 5, use four layers, and only e2 gets a clone with hue
            // from _ec and value and saturation 1. Other codes show just e1 and clear e2 to e4.
            if ((e[i]<= 2) || (e[i] == 5)) {
                s.sprite = (Sprite)myload("body/fg1_e" + sf[data + "_eye"] + "_" + e[i] + "_1", typeof(Sprite));
                s.material = m1;
                s = cloneface.transform.Find("e2").GetComponent<SpriteRenderer>();
                s.sprite = (Sprite)myload("body/fg1_e" + sf[data + "_eye"] + "_" + e[i] + "_2", typeof(Sprite));
                var m2 = Instantiate(m1);
                m2.SetFloat("_Val", 1);
                m2.SetFloat("_Sat", 1);
                m2.SetFloat("_Hue", strtonumf(sf[data + "_ec"]));
                s.material = m2;
                s = cloneface.transform.Find("e3").GetComponent<SpriteRenderer>();
                s.sprite = (Sprite)myload("body/fg1_e" + sf[data + "_eye"] + "_" + e[i] + "_3", typeof(Sprite));
                s = cloneface.transform.Find("e4").GetComponent<SpriteRenderer>();
                s.sprite = (Sprite)myload("body/fg1_e" + sf[data + "_eye"] + "_" + e[i] + "_4", typeof(Sprite));
                s.material = m1;
            }
            else {
                s = cloneface.transform.Find("e1").GetComponent<SpriteRenderer>();
                s.sprite = (Sprite)myload("body/fg1_e" + sf[data + "_eye"] + "_" + e[i] + "_1", typeof(Sprite));
                s.material = m1;
                s = cloneface.transform.Find("e2").GetComponent<SpriteRenderer>();
                s.sprite = null;
                s = cloneface.transform.Find("e3").GetComponent<SpriteRenderer>();
                s.sprite = null;
                s = cloneface.transform.Find("e4").GetComponent<SpriteRenderer>();
                s.sprite = null;
            }
            // Yields a frame between setting up an expression and capturing it, which also spreads
            // the loading of many expressions over frames.
            yield return null;
            // Hair, the body capture and, for "cha" ids, the cloth and hair captures are made
            // once, with the first expression in place.
            if (i == 0) {
                float hval = strtonumf(sf[data + "_hval"]);
                float hsat = strtonumf(sf[data + "_hsat"]);
                float hhue = strtonumf(sf[data + "_hhue"]);
                if (sf[data + "_hairdye"] == string.Empty) {
                    sf[data + "_hairdye"] = "18";
                }
                int hdnum = strtonum(sf[data + "_hairdye"]);
                if ((hdnum >= 19) && (hdnum <= 27)) {
                    string[] cn = af["hair" + hdnum + "c"].Split(',');
                    hval = strtonumf(cn[2]);
                    hsat = strtonumf(cn[1]);
                    hhue = strtonumf(cn[0]);
                }
                var m2 = Instantiate(m1);
                m2.SetFloat("_Val", hval);
                m2.SetFloat("_Sat", hsat);
                m2.SetFloat("_Hue", hhue);
                GameObject clonehair = (GameObject)Instantiate(myload("body/fg1_h" + sf[data + "_hair"] + "img", typeof(GameObject)));
                clonehair.transform.SetParent(cloneface.transform);
                clonehair.transform.localPosition = new Vector3(0, 0, 0);
                clonehair.name = "hairimg";
                // The front-hair child suffix is 1 for styles 7 and 9 and 2 for the rest. Style 2
                // has no back-hair child tinted.
                string tname = "2";
                if ((sf[data + "_hair"] == "7") || (sf[data + "_hair"] == "9")) {
                    tname = "1";
                }
                s = clonehair.transform.Find("fg1_hf" + sf[data + "_hair"] + "_" + tname).GetComponent<SpriteRenderer>();
                s.material = m2;
                if (sf[data + "_hair"] != "2") {
                    s = clonehair.transform.Find("fg1_hb" + sf[data + "_hair"] + "_1").GetComponent<SpriteRenderer>();
                    s.material = m2;
                }
                float fw = strtonumf(sf[data + "_fw"]);
                if (fw < 0.98f) {
                    fw = 0.98f;
                }
                if (fw > 1.03f) {
                    fw = 1.03f;
                }
                cloneface.transform.localScale = new Vector3(1, fw, 1);
                yield return null;

                // Each capture follows one pattern. It keeps the camera's target, renders once
                // into a new 1024 by 1024 RenderTexture and copies it to a Texture2D with
                // getTexture2d. It wraps that as a sprite with a centered pivot and 100 pixels per
                // unit, waits a frame, restores the target and releases the RenderTexture, whose
                // pixels now live in the Texture2D.
                Camera cc = cloneface.transform.Find("bodycamera").gameObject.GetComponent<Camera>();
                RenderTexture tr = cc.targetTexture;
                RenderTexture bodyrt0 = new RenderTexture(1024, 1024, 24, RenderTextureFormat.ARGB32);
                cc.targetTexture = bodyrt0;
                cc.Render();
                if (faceimg.ContainsKey(data + "body") && (faceimg[data + "body"] != null)) {
                    faceimg[data + "body"] = null;
                }
                faceimg[data + "body"] = Sprite.Create(getTexture2d(bodyrt0, "/fg1_body_temp.png"), new Rect(0, 0, bodyrt0.width, bodyrt0.height), new Vector2(0.5f, 0.5f), 100);
                yield return null;
                cc.targetTexture = tr;
                bodyrt0.Release();

                // Only ids longer than three characters starting with "cha", such as "cha1", get
                // cloth, hair and face captures. The face scale is reset to 1 first, since getcha
                // applies the _fw scale to its own face node.
                if ((data.Length > 3) && (data.Substring(0, 3) == "cha")) {
                    cloneface.transform.localScale = new Vector3(1, 1, 1);
                    yield return null;
                    cc = clonebody.transform.Find("creatcamera").gameObject.GetComponent<Camera>();
                    tr = cc.targetTexture;
                    // 1300 by 1024 for the cloth capture; the face capture below uses 299 by 368.
                    RenderTexture bodyrt = new RenderTexture(1300, 1024, 24, RenderTextureFormat.ARGB32);
                    cc.targetTexture = bodyrt;
                    cc.Render();
                    if (faceimg.ContainsKey(data + "cloth") && (faceimg[data + "cloth"] != null)) {
                        Destroy(faceimg[data + "cloth"]);
                        faceimg[data + "cloth"] = null;
                    }
                    faceimg[data + "cloth"] = Sprite.Create(getTexture2d(bodyrt, "/fg1_hf8_temp.png"), new Rect(0, 0, bodyrt.width, bodyrt.height), new Vector2(0.5f, 0.5f), 100);
                    yield return null;
                    cc.targetTexture = tr;
                    bodyrt.Release();

                    cc = clonehair.transform.Find("haircamera").gameObject.GetComponent<Camera>();
                    tr = cc.targetTexture;
                    RenderTexture hairrt = new RenderTexture(1024, 1024, 24, RenderTextureFormat.ARGB32);
                    cc.targetTexture = hairrt;
                    cc.Render();
                    if (faceimg.ContainsKey(data + "hair") && (faceimg[data + "hair"] != null)) {
                        Destroy(faceimg[data + "hair"]);
                        faceimg[data + "hair"] = null;
                    }
                    faceimg[data + "hair"] = Sprite.Create(getTexture2d(hairrt, "/fg1_hf8_temp.png"), new Rect(0, 0, hairrt.width, hairrt.height), new Vector2(0.5f, 0.5f), 100);
                    yield return null;
                    cc.targetTexture = tr;
                    hairrt.Release();
                }

                Destroy(clonehair);
                Resources.UnloadUnusedAssets();
            }
            // Runs for every expression, storing captures under data+"face"+i, such as "cha1face0"
            // and "cha1face1"; getcha uses face0.
            if ((data.Length > 3) && (data.Substring(0, 3) == "cha")) {
                Camera cc = cloneface.transform.Find("facecamera").gameObject.GetComponent<Camera>();
                RenderTexture tr = cc.targetTexture;
                RenderTexture facert = new RenderTexture(299, 368, 24, RenderTextureFormat.ARGB32);
                cc.targetTexture = facert;
                cc.Render();
                if (faceimg.ContainsKey(data + "face" + i) && (faceimg[data + "face" + i] != null)) {
                    Destroy(faceimg[data + "face" + i]);
                    faceimg[data + "face" + i] = null;
                }
                faceimg[data + "face" + i] = Sprite.Create(getTexture2d(facert, "/fg1_hf8_temp.png"), new Rect(0, 0, facert.width, facert.height), new Vector2(0.5f, 0.5f), 100);
                yield return null;
                cc.targetTexture = tr;
                facert.Release();
            }
        }
        // Destroying the face and body also removes every child built on them; creatdone is set
        // only after this cleanup.
        Destroy(cloneface);
        Destroy(clonebody);
        Resources.UnloadUnusedAssets();
        creatdone = true;
        diswaiticon();
    }
    /// <summary>
    /// Copies a render texture's pixels into a new ARGB32 Texture2D without mipmaps. ReadPixels
    /// reads from whichever RenderTexture is active, so the target is made active for the read and
    /// the previous one is restored afterwards. Null input returns null.
    /// </summary>
    public Texture2D getTexture2d(RenderTexture renderT, string path = "/a1.png") {
        if (renderT == null) {
            return null;
        }
        int w = renderT.width;
        int h = renderT.height;
        Texture2D t2 = new Texture2D(w, h, TextureFormat.ARGB32, false);
        //将激活的渲染贴图置为当前渲染贴图,也就是你在Camera中设置的target texture
        RenderTexture old = RenderTexture.active;
        RenderTexture.active = renderT;
        //参数对应相机的background的Rect大小，从左下角开始渲染
        t2.ReadPixels(new Rect(0, 0, w, h), 0, 0);
        //保存像素到贴图 
        t2.Apply();
        t2.name = "mm";
        //turn off the RenderTexture
        RenderTexture.active = old;
        return t2;
    }
}
