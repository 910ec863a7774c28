/*
 * Startup, sound settings, touch handling, server requests and pop-up dialogs for a Unity scene,
 * plus helpers that turn numbers into display text. Start loads saved settings from PlayerPrefs,
 * writes defaults where a key was never set, sets the volumes and hands over to afset. Every
 * request goes through getpost: it waits on the shared ongetpost flag so only one runs at a time,
 * posts the identity fields and passes the reply to getpost1. getpost1 merges the reply into sf
 * and calls a follow-up method by name through SendMessage, or counts the failure and may switch
 * rooturl. Dialogs, the wait icon and the select panel are prefabs found again by their GameObject
 * name.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

public partial class gamestart : MonoBehaviour
{
    /// <summary>
    /// Only while this is true does Update raycast a held touch against the hair, arm, face, body
    /// and tail boxes.
    /// </summary>
    private bool onmomo;
    /// <summary>
    /// Counts failed replies in a row in getpost1. A good reply resets it, and the eleventh failure
    /// in a row shows the no-network text.
    /// </summary>
    private int neterror;
    /// <summary>
    /// True while a getpost request is in flight. Any other getpost coroutine waits until it is
    /// cleared.
    /// </summary>
    private bool ongetpost;
    /// <summary>
    /// The value is copied by waittime, waittime0 and showalert and handed to readscript.
    /// </summary>
    private int scriptnum;
    private bool onmacro;
    private bool creatdone;
    private int gametouch;
    private int addt;
    private int tempn;
    private int game1ontouch;
    private int gametime;
    private string _uuid = string.Empty;
    private string _username = string.Empty;
    private string _pw = string.Empty;
    /// <summary>
    /// Sent as the postid field unless postidc is set. It goes up by one for each reply that
    /// getpost1 accepts.
    /// </summary>
    private int _postid = 1;
    /// <summary>
    /// Upper bound of the ids that rechaarr lists, which run from 1 to _chanum.
    /// </summary>
    private int _chanum = 3;
    /// <summary>
    /// For _se and _music, 2 means on and 1 means off. 0 only comes from a PlayerPrefs key that was
    /// never set.
    /// </summary>
    private int _se = 2;
    private int _music = 2;
    public Font font2;
    private Dictionary<string, string> fgtalk = new Dictionary<string, string> ();
    private Dictionary<string, Sprite> bodysprite = new Dictionary<string, Sprite> ();
    private Dictionary<string, Sprite> facesprite = new Dictionary<string, Sprite> ();
    private Dictionary<string, Sprite> hairsprite = new Dictionary<string, Sprite> ();
    private Dictionary<string, Sprite> fgsprite = new Dictionary<string, Sprite> ();
    private Dictionary<string, string> fgstorage = new Dictionary<string, string> ();
    private Dictionary<string, Sprite> faceimg = new Dictionary<string, Sprite> ();
    private float cz = -1;
    private float rz = -2;
    private float lz = -3;

    private string chtext = string.Empty;
    private string cuttext = string.Empty;
    private float lx = -6;
    private float rx = 6;
    private float fx = 8;

    /// <summary>
    /// Starts at the first entry of rooturls. getpost and getpost1 move it to the next entry,
    /// wrapping back to index 0, and every URL in this class is built on it.
    /// </summary>
    private string rooturl = rooturls [0];
    public GameObject myalert;
    public GameObject myui;
    private Dictionary<string, string> abfiles = new Dictionary<string, string> ();
    private Dictionary<string, int> testge = new Dictionary<string, int> ();
    private List<bool> game1list = new List<bool> ();
    private bool noskip = true;
    private bool wait = true;
    private string checkdayendev = string.Empty;
    void Start ()
    {
        // PlayerPrefs returns an empty string or 0 for a missing key, and the checks below treat
        // those values as never set.
        _uuid = PlayerPrefs.GetString ("uuid");
        _username = PlayerPrefs.GetString ("username");
        _pw = PlayerPrefs.GetString ("pw");
        _se = PlayerPrefs.GetInt ("se");
        _music = PlayerPrefs.GetInt ("music");

        mylanguage = PlayerPrefs.GetString ("mylanguage");
        // A stored 0 becomes 2 (on) and is saved, so the sound switches only ever see 2 or 1.
        if (_se == 0) {
            _se = 2;
            PlayerPrefs.SetInt ("se", _se);
            PlayerPrefs.Save ();
        }

        if (_music == 0) {
            _music = 2;
            PlayerPrefs.SetInt ("music", _music);
            PlayerPrefs.Save ();
        }

        // On first run the device identifier becomes the uuid and is saved, so every later request
        // sends the same value.
        if (_uuid == string.Empty) {
            _uuid = SystemInfo.deviceUniqueIdentifier;
            PlayerPrefs.SetString ("uuid", _uuid);
            PlayerPrefs.Save ();
        }

        // The language value ends in a slash because it is put in front of resource paths, as with
        // mylanguage + "nonet" in getpost1.
        if (mylanguage == string.Empty) {
            mylanguage = "CHZ/";
            PlayerPrefs.SetString ("mylanguage", mylanguage);
            PlayerPrefs.Save ();
        }
        // The on volume is 1 on Android and 0.5 elsewhere, and 0 when the setting is anything but
        // 2. flipsound uses the same rule.
        if (_music == 2) {
            GameObject.Find ("bgm").GetComponent<AudioSource> ().volume = 0.5f;
            if (Application.platform == RuntimePlatform.Android) {
                GameObject.Find ("bgm").GetComponent<AudioSource> ().volume = 1;
            }
        } else {
            GameObject.Find ("bgm").GetComponent<AudioSource> ().volume = 0;
        }
        if (_se == 2) {
            GameObject.Find ("se1").GetComponent<AudioSource> ().volume = 0.5f;
            if (Application.platform == RuntimePlatform.Android) {
                GameObject.Find ("se1").GetComponent<AudioSource> ().volume = 1;
            }
        } else {
            GameObject.Find ("se1").GetComponent<AudioSource> ().volume = 0;
        }
        // On Android, if androidc1.IsCorrect() returns false, Start returns here and afset is
        // never called.
        if (Application.platform == RuntimePlatform.Android && androidc1.IsCorrect () == false) {
            return;
        }
        afset ();
    }

    /// <summary>
    /// The top bar's sound settings: music and sound effects each switch between 2 (on) and 1
    /// (off; 0 would read as unset in Start), are saved at once and set the volumes as Start does.
    /// </summary>
    void showmusicset ()
    {
        // The panel is parented under myui and stretched over it with zero offsets.
        GameObject go = (GameObject)Instantiate (myload ("ui/ui_musicset", typeof(GameObject)));
        go.transform.SetParent (myui.transform);
        Resources.UnloadUnusedAssets ();
        RectTransform rtf = go.GetComponent<RectTransform> ();
        rtf.localScale = new Vector3 (1, 1, 1);
        rtf.localPosition = new Vector3 (0, 0, 0);
        rtf.offsetMin = new Vector2 (0, 0);
        rtf.offsetMax = new Vector2 (0, 0);
        go.name = "ui_musicset";
        settext (go.transform.Find ("backbt/Text").gameObject.GetComponent<UnityEngine.UI.Text> (), af ["ui_back"]);
        settext (go.transform.Find ("Button1/Text").gameObject.GetComponent<UnityEngine.UI.Text> (), af ["ui_music"]);
        settext (go.transform.Find ("Button2/Text").gameObject.GetComponent<UnityEngine.UI.Text> (), af ["ui_se"]);
        // Each switch's Image mark is shown only while its setting is 2.
        go.transform.Find ("Button1/Image").gameObject.SetActive (_music == 2);
        go.transform.Find ("Button2/Image").gameObject.SetActive (_se == 2);
        // vol follows the same platform rule as Start and is captured by both switch listeners.
        float vol = 0.5f;
        if (Application.platform == RuntimePlatform.Android) {
            vol = 1;
        }
        UnityEngine.UI.Button button = go.transform.Find ("Button1").gameObject.GetComponent<UnityEngine.UI.Button> ();
        button.onClick.RemoveAllListeners ();
        button.onClick.AddListener (delegate {
            // flipsound gets the setting by value, so the listener stores the returned value back
            // into the field.
            _music = flipsound (go, "Button1", "music", "bgm", _music, vol);
        });
        button = go.transform.Find ("Button2").gameObject.GetComponent<UnityEngine.UI.Button> ();
        button.onClick.RemoveAllListeners ();
        button.onClick.AddListener (delegate {
            _se = flipsound (go, "Button2", "se", "se1", _se, vol);
        });
        button = go.transform.Find ("backbt").gameObject.GetComponent<UnityEngine.UI.Button> ();
        button.onClick.RemoveAllListeners ();
        button.onClick.AddListener (delegate {
            playse1 ("page", "0");
            StartCoroutine (FadeOut (go, 0.3f));
        });
        StartCoroutine (FadeIn (go, 0.3f));
    }

    /// <summary>
    /// One switch of showmusicset: flips the setting between 2 and 1, saves it, sets the volume of
    /// the source and the switch's mark, and returns the new setting.
    /// </summary>
    int flipsound (GameObject go, string bt, string key, string source, int v, float vol)
    {
        playse1 ("page", "0");
        // 2 becomes 1 and 1 becomes 2. Because Start rewrites a stored 0, no other value arrives
        // here.
        v = v == 2 ? 1 : 2;
        PlayerPrefs.SetInt (key, v);
        PlayerPrefs.Save ();
        GameObject.Find (source).GetComponent<AudioSource> ().volume = v == 2 ? vol : 0;
        go.transform.Find (bt + "/Image").gameObject.SetActive (v == 2);
        return v;
    }

    /// <summary>
    /// Makes up to 100 new codes: "A" plus 11 random digits, then spaces at index 4 and 9. For
    /// example, "A12345678901" becomes "A123 4567 8901". Any code already in CHS/actnum or made
    /// earlier in this run is skipped. The new codes are logged with spaces and again without them.
    /// </summary>
    void rannum ()
    {
        List<string> mylist = new List<string> ();

        List<string> newnum = new List<string> ();

        TextAsset txt = (TextAsset)Resources.Load ("CHS/actnum", typeof(TextAsset));
        string[] Parts = Regex.Split (txt.text, "\n", RegexOptions.IgnoreCase);

        foreach (string par in Parts) {
            mylist.Add (par);
        }
        mylog (mylist.Count);
        for (int ii = 0; ii < 100; ii++) {
            string ar = "A";
            for (int j = 0; j < 11; j++) {
                // Range(0, 9.99f) is a float below 9.99, so the int cast gives a digit from 0 to
                // 9.
                int num = (int)UnityEngine.Random.Range (0, 9.99f);
                ar += num;
            }
            ar = ar.Insert (4, " ");
            ar = ar.Insert (9, " ");
            bool re = false;
            foreach (string st in mylist) {
                if (st == ar) {
                    re = true;
                    break;
                }
            }
            if (re == false) {
                // Adding to mylist as well as newnum means a repeat inside the same batch is also
                // caught.
                mylist.Add (ar);
                newnum.Add (ar);
            }
        }
        string aaa = string.Empty;
        foreach (string st in newnum) {
            aaa += st + "\n";
        }
        mylog (aaa);
        aaa = aaa.Replace (" ", string.Empty);
        mylog (aaa);
    }

    public static int strtonum (string text)
    {
        // An empty string gives 0. Any other text goes to int.Parse, which throws if the text is
        // not a whole number.
        if (text == string.Empty) {
            return 0;
        }
        return int.Parse (text);
    }

    public static float strtonumf (string text)
    {
        if (text == string.Empty) {
            return 0;
        }
        return float.Parse (text);
    }

    public static string numtostr (int num)
    {
        return num.ToString ();
    }

    public static string numftostr (float num)
    {
        return num.ToString ();
    }

    static void mylog (object temp)
    {
        Debug.Log (temp);
    }

    void closegame ()
    {
        Application.Quit ();
    }

    void Update ()
    {
        // On Android, the back key opens a yes/no dialog. With onfunc true, yes calls closegame by
        // name and no does nothing.
        if (Application.platform == RuntimePlatform.Android) {
            if (Input.GetKeyDown (KeyCode.Escape)) {
                showchoose (af ["ui_escape"], "closegame", string.Empty, true);
            }
        }
        // While the button or touch is held, the touchp particles follow the pointer in world
        // space every frame.
        if (Input.GetMouseButton (0)) {
            Vector3 mmm = Camera.main.ScreenToWorldPoint (Input.mousePosition);
            mmm.z = 0;
            GameObject p_temp = GameObject.Find ("touchp");
            p_temp.transform.localPosition = mmm;
            p_temp.GetComponent<ParticleSystem> ().Play ();
            bool re = false;
            // On phones, the first touch's fingerId is checked. re is true only when the pointer
            // is not over a UI element, so taps on buttons never reach the raycast.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android) {
                if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject (Input.touches [0].fingerId) == false)
                    re = true;
            } else if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject () == false) {
                re = true;
            }
            if (re && onmomo) {
                Ray ray = Camera.main.ScreenPointToRay (Input.mousePosition);
                RaycastHit2D hit = Physics2D.Raycast (ray.origin, ray.direction);
                if (hit) {
                    if (hit.collider != null) {
                        mylog (hit.transform.name);
                        // Both hair boxes map to "hair" and both arm boxes map to "hand". Any
                        // other collider name does nothing.
                        if (hit.transform.name == "fhairbox" || hit.transform.name == "bhairbox") {
                            showmomo ("hair");
                        } else if (hit.transform.name == "labox" || hit.transform.name == "rabox") {
                            showmomo ("hand");
                        } else if (hit.transform.name == "facebox") {
                            showmomo ("face");
                        } else if (hit.transform.name == "bodybox") {
                            showmomo ("body");
                        } else if (hit.transform.name == "tailbox") {
                            showmomo ("tail");
                        }
                    }
                }
            }
        }
    }

    public static string Md5Sum (string strToEncrypt)
    {
        System.Text.UTF8Encoding ue = new System.Text.UTF8Encoding ();
        byte[] bytes = ue.GetBytes (strToEncrypt);
        return md5get (bytes);
    }

    private static string md5get (byte[] bytes)
    {
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider ();   
        byte[] result = md5.ComputeHash (bytes);
        string md5Str = string.Empty;  
        // Each byte becomes two lowercase hex digits, so 0x0a gives "0a" and not "a". The 16 MD5
        // bytes give 32 characters.
        for (int i = 0; i < result.Length; i++) {
            md5Str += Convert.ToString (result [i], 16).PadLeft (2, '0');
        }
        return md5Str.PadLeft (32, '0');
    }

    IEnumerator getbundle (string name, string bname)
    {
        // If the request fails with a network or HTTP error, a new copy of this coroutine is
        // started for the same name. The request object is disposed either way.
        string path = rooturl + name;
        UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle (path);
        yield return uwr.SendWebRequest ();
        if (uwr.isNetworkError || uwr.isHttpError) {
            StartCoroutine (getbundle (name, bname));
        }
        uwr.Dispose ();
    }

    void settext (UnityEngine.UI.Text tobj, string text0)
    {
        // Only "CHS/" swaps in font2. Every other language keeps the Text's own font.
        if (mylanguage == "CHS/") {
            tobj.font = font2;
        }
        tobj.text = text0;
    }

    /// <summary>
    /// savesf decides whether the reply is merged into sf. func is called by name after a good
    /// reply, funcre after a failed one, and funcwrong only when checknet finds no network.
    /// </summary>
    public IEnumerator getpost (string url, bool savesf = true, string func = "", string funcre = "", string funcwrong = "", string withsf = "", string data = "", bool postidc = false)
    {
        // timeout is how long the request may run before it is dropped. timer1 is how long it may
        // take before rooturl is moved on. mycheck_ios.php gets 10 seconds for both.
        float timeout = 6;
        float timer1 = 2;
        if (url == "mycheck_ios.php") {
            timeout = 10;
            timer1 = 10;
        }

        url = rooturl + url;
        mylog ("getpost" + url);
        if (checknet ()) {
            // Coroutines run on the main thread, so between this loop ending and the flag being
            // set no other getpost can slip in.
            while (ongetpost) {
                yield return null;
            }
            ongetpost = true;
            WWWForm sum = new WWWForm ();
            sum.AddField ("uuid", _uuid);
            sum.AddField ("username", _username);
            sum.AddField ("pw", _pw);
            sum.AddField ("version", Application.version);
            sum.AddField ("la", mylanguage);

            string plan = "pc";
            if (Application.platform == RuntimePlatform.Android) {
                plan = "android";
            } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                plan = "ios";
            }
            sum.AddField ("plan", plan);
            // With postidc set, the request sends -1 in place of the counter.
            if (postidc) {
                sum.AddField ("postid", - 1);
            } else {
                sum.AddField ("postid", _postid);
            }

            if (withsf != string.Empty) {
                sum.AddField ("sf", withsf);
            }
            if (data != string.Empty) {
                sum.AddField ("data", data);
            }
            WWW ww = new WWW (url, sum);

            showwaiticon ();

            float timer = 0;
            bool failed = false;
            // Waits frame by frame, adding up deltaTime. Once past timeout, the request is
            // disposed and marked failed.
            while (!ww.isDone) {
                if (timer > timeout) {
                    failed = true;
                    ww.Dispose ();
                    break;
                }
                timer += Time.deltaTime;
                yield return null;
            }

            // A slow reply, including a timed-out one, moves rooturl to the next server for later
            // calls. This reply is still used. For example, with three roots, index 2 wraps to 0.
            if (timer > timer1 && rooturls.Length > 1) {
                for (int i = 0; i < rooturls.Length; i++) {
                    if (rooturl == rooturls [i]) {
                        int jj = i + 1;
                        if (jj >= rooturls.Length) {
                            jj = 0;
                        }
                        rooturl = rooturls [jj];
                        break;
                    }
                }
            }


            diswaiticon ();
            // The flag is cleared before getpost1, so a callback it triggers can start a new
            // request at once.
            ongetpost = false;
            string re = string.Empty;
            if (failed) {
                mylog ("timeout");
                // The timeout text contains "html", so getpost1 counts it as a failure.
                re = "htmltimeout" + rooturl;
            } else {
                mylog (ww.text);
                re = ww.text;
                ww.Dispose ();
            }
            getpost1 (func, funcre, re, savesf);
        } else if (funcwrong != string.Empty) {
            SendMessage (funcwrong);
        }
    }

    void getpost1 (string func, string funcre, string temp, bool savesf = true)
    {
        // A reply counts as good only when it is non-empty and does not contain "html" anywhere.
        if (temp != string.Empty && temp.IndexOf ("html") == - 1) {
            neterror = 0;
            // A reply of exactly "13" shows the netusererror text and calls cleartostart, unless
            // func is disandroidact.
            if (temp == "13" && func != "disandroidact") {
                showalert (af ["netusererror"]);
                cleartostart ();
                return;
            }
            _postid++;
            mylog (_postid);
            tf ["nocha"] = string.Empty;

            if (savesf) {

                // With savesf set, the reply must be a JSON object whose values are strings. Each
                // key overwrites the entry in sf with the same key.
                Dictionary<string, string> ftemp = JsonConvert.DeserializeObject<Dictionary<string, string>> (temp);
                foreach (KeyValuePair<string, string> kvp in ftemp) {
                    sf [kvp.Key] = kvp.Value;
                }
                sf.clearupdata ();
            }

            if (func != string.Empty) {
                mylog (func);
                // The raw reply is stored in tf["sf"] before the callback is sent, so the callback
                // can read it.
                tf ["sf"] = temp;
                SendMessage (func);
            }
        } else {
            // A 404 page moves rooturl on, just as a slow reply does in getpost.
            if (temp.IndexOf ("404 Not Found") != - 1 && rooturls.Length > 1) {
                for (int i = 0; i < rooturls.Length; i++) {
                    if (rooturl == rooturls [i]) {
                        int jj = i + 1;
                        if (jj >= rooturls.Length) {
                            jj = 0;
                        }
                        rooturl = rooturls [jj];
                        break;
                    }
                }
            }
            mylog ("neterror" + neterror);
            // neterror holds the number of earlier failures. On the eleventh failure in a row, the
            // nonet text is shown and the counter reset. afset is called again if func was afset1,
            // otherwise cleartostart is called, and funcre is not sent.
            if (neterror >= 10) {
                TextAsset txt = (TextAsset)Resources.Load (mylanguage + "nonet", typeof(TextAsset));
                string ss = txt.text;
                showalert (ss);
                neterror = 0;
                if (func == "afset1") {
                    afset ();
                } else {
                    cleartostart ();
                }
                return;
            }
            // Only the first failure of a run is sent to pickerr.
            if (neterror == 0) {
                StartCoroutine (pickerr (temp));
            }
            neterror++;
            if (funcre != string.Empty) {
                SendMessage (funcre);
            }
        }
    }

    /// <summary>
    /// Posts the failed reply with uuid, username and version to pickerr.php on the current
    /// rooturl. The response is disposed without being read.
    /// </summary>
    IEnumerator pickerr (string temp)
    {
        WWWForm sum = new WWWForm ();
        sum.AddField ("uuid", _uuid);
        sum.AddField ("username", _username);
        sum.AddField ("data", temp);
        sum.AddField ("version", Application.version);
        string url = rooturl + "pickerr.php";
        WWW ww = new WWW (url, sum);
        yield return ww;
        ww.Dispose ();
    }

    public bool checknet ()
    {
        // Only NotReachable counts as offline. The alert appears only when af["nonetwork"] is
        // non-empty.
        if (Application.internetReachability == NetworkReachability.NotReachable) {
            mylog ("no network");
            if (af ["nonetwork"] != string.Empty) {
                showalert (af ["nonetwork"]);
            }
            return false;
        }
        mylog ("network");
        return true;
    }

    IEnumerator waittime (float time)
    {
        mylog ("wait" + time);
        // scriptnum is copied before the wait, so readscript gets the position from when the wait
        // began even if scriptnum changes meanwhile.
        int nn = scriptnum;
        yield return new WaitForSeconds (time);
        readscript (nn);
    }

    IEnumerator waittime0 (float time, string func, GameObject clone = null)
    {
        mylog ("wait" + time);
        int nn = 0;
        if (func == "readscript") {
            nn = scriptnum;
        }
        yield return new WaitForSeconds (time);
        // When a clone is given, it is passed as the SendMessage argument. Otherwise an empty func
        // or "gettro4" does nothing after the wait.
        if (clone) {
            SendMessage (func, clone);
        } else if (func != string.Empty && func != "gettro4") {
            if (func == "readscript") {
                readscript (nn);
            } else {
                SendMessage (func);
            }
        }
    }

    public bool playse1 (string name, string ws = "0", bool loop = false)
    {
        mylog ("playse");
        AudioSource aud = GameObject.Find ("se1").GetComponent<AudioSource> ();
        aud.clip = (AudioClip)myload ("se/" + name, typeof(AudioClip));
        aud.Play ();
        if (loop) {
            aud.loop = true;
        } else {
            aud.loop = false;
        }
        // With ws "1", readscript runs again once the clip has finished playing, and the method
        // returns false. Otherwise it returns true at once.
        if (ws == "1") {
            StartCoroutine (waittime (aud.clip.length));
            return false;
        } else {
            return true;
        }
    }

    void stopse1 ()
    {
        AudioSource aud = GameObject.Find ("se1").GetComponent<AudioSource> ();
        aud.loop = false;
        aud.Stop ();
    }

    string _bgm;

    public void playbgm (string name)
    {
        mylog ("playbgm_" + name);
        // Asking for the track already playing does nothing, so it does not restart. stopbgm
        // clears _bgm so the same name can play again.
        if (_bgm == name) {
            return;
        }
        _bgm = name;
        AudioSource aud = GameObject.Find ("bgm").GetComponent<AudioSource> ();
        aud.clip = (AudioClip)myload ("bgm/" + name, typeof(AudioClip));
        aud.Play ();
    }

    void stopbgm ()
    {
        mylog ("stopbgm");
        _bgm = string.Empty;
        AudioSource aud = GameObject.Find ("bgm").GetComponent<AudioSource> ();
        aud.Stop ();
    }

    void changemoney ()
    {
        // Without the ui_top bar, only the sound plays and no count animation runs.
        if (GameObject.Find ("ui_top")) {
            StartCoroutine (changemoney1 ());
        } else {
            playse1 ("money", "0");
        }
    }

    IEnumerator changemoney1 ()
    {
        mylog ("changemoney");
        UnityEngine.UI.Text t1 = GameObject.Find ("ui_top").transform.Find ("bg/Image/Text").gameObject.GetComponent<UnityEngine.UI.Text> ();
        // The shown number moves toward the target by 100 per frame and is clamped at the target.
        // For example, 250 to 1000 shows 350, 450 … 950, 1000. When sf["onmiao"] is "2",
        // miao_money is the target.
        int omoney = strtonum (t1.text);
        int tmoney = strtonum (sf ["money"]);
        if (sf ["onmiao"] == "2") {
            tmoney = strtonum (sf ["miao_money"]);
        }
        if (omoney != tmoney) {
            playse1 ("money", "0");
        }

        if (omoney < tmoney) {
            while (omoney < tmoney) {
                omoney += 100;
                if (omoney > tmoney) {
                    omoney = tmoney;
                }
                if (t1) {
                    settext (t1, numtostr (omoney));
                    yield return null;
                }
            }    
        } else {
            while (omoney > tmoney) {
                omoney -= 100;
                if (omoney < tmoney) {
                    omoney = tmoney;
                }
                if (t1) {
                    settext (t1, numtostr (omoney));
                    yield return null;
                }
            }    
        }
    }

    IEnumerator changefish ()
    {
        mylog ("changefish");
        if (GameObject.Find ("ui_top")) {
            UnityEngine.UI.Text t1 = GameObject.Find ("ui_top").transform.Find ("bg/Image1/Text").gameObject.GetComponent<UnityEngine.UI.Text> ();
            int omoney = strtonum (t1.text);
            int tmoney = strtonum (sf ["fish"]);
            if (omoney != tmoney) {
                playse1 ("money", "0");
            }

            if (omoney < tmoney) {
                // Fish count by 1 per frame, and the loop stops if the text object is destroyed.
                while (omoney < tmoney && t1) {
                    omoney ++;
                    if (omoney > tmoney) {
                        omoney = tmoney;
                    }
                    settext (t1, numtostr (omoney));
                    yield return null;
                }    
            } else {
                while (omoney > tmoney && t1) {
                    omoney --;
                    if (omoney < tmoney) {
                        omoney = tmoney;
                    }
                    settext (t1, numtostr (omoney));
                    yield return null;
                }    
            }
        }
    }

    string retime ()
    {
        string[] times = Regex.Split (af ["times"], ",", RegexOptions.IgnoreCase);
        // sf["time"] is a 1-based index into the comma list in af["times"], so "1" picks the first
        // entry.
        return times [strtonum (sf ["time"]) - 1];
    }
    string reday ()
    {
        string aa = sf ["day"];
        if (sf ["onmiao"] == "2") {
            aa = sf ["miao_day"];
        }
        string re = string.Empty;
        // Chinese languages use rechanum plus "日". In English, 1, 2 and 3 become 1st, 2nd and 3rd
        // and any other number adds "th", so 4 becomes "4th". Other languages get an empty string.
        if (mylanguage == "CHS/" || mylanguage == "CHZ/") {
            re = rechanum (strtonum (aa)) + "日";
        } else if (mylanguage == "EN/") {
            int num = strtonum (aa);
            if (num == 1) {
                re = "1st";
            } else if (num == 2) {
                re = "2nd";
            } else if (num == 3) {
                re = "3rd";
            } else {
                re = numtostr (num) + "th";
            }
        }
        return re;
    }

    string remon ()
    {
        string re = string.Empty;
        string mm = sf ["mon"];
        if (sf ["onmiao"] == "2") {
            mm = sf ["miao_mon"];
        }
        if (mylanguage == "CHZ/" || mylanguage == "CHS/") {
            re = rechanum (strtonum (mm)) + "月";
        } else if (mylanguage == "EN/") {
            string ss = "JAN.,FEB.,MAR.,APR.,MAY.,JUN.,JUL.,AUG.,SEP.,OCT.,NOV.,DEC";
            string[] mons = Regex.Split (ss, ",", RegexOptions.IgnoreCase);
            // The month value is 1-based, so "1" picks "JAN.".
            re = mons [strtonum (mm) - 1];
        }
        return re;
    }

    /// <summary>
    /// Builds the number from its last digit to its first. nums is indexed by digit, and nums1[0]
    /// to nums1[3] are placed after the tens, hundreds, thousands and ten-thousands digits. Digits
    /// past the fifth are ignored, and 0 gives an empty string.
    /// </summary>
    string rechanum (int num)
    {
        string re = string.Empty;
        string[] nums = Regex.Split (af ["nums"], ",", RegexOptions.IgnoreCase);
        string[] nums1 = Regex.Split (af ["nums1"], ",", RegexOptions.IgnoreCase);
        string aa = numtostr (num);
        int ll = aa.Length;
        for (int i = ll - 1; i >= 0; i--) {
            int n = strtonum (aa.Substring (i, 1));
            if (i == ll - 1) {
                if (n != 0) {
                    re = nums [n];
                }
            } else if (i == ll - 2) {
                // For a two-digit number starting with 1, the leading digit is left out. For
                // example, 12 gives nums1[0]+nums[2], while 20 gives nums[2]+nums1[0].
                if (n == 1 && ll == 2) {
                    re = nums1 [0] + re;
                } else if (n != 0) {
                    re = nums [n] + nums1 [0] + re;
                } else {
                    // A zero is written only when a non-zero digit follows it. For example, 105
                    // gives nums[1]+nums1[1]+nums[0]+nums[5].
                    int m1 = strtonum (aa.Substring (i + 1, 1));
                    if (m1 != 0) {
                        re = nums [n] + re;
                    }
                }
            } else if (i == ll - 3) {
                if (n != 0) {
                    re = nums [n] + nums1 [1] + re;
                } else {
                    int m1 = strtonum (aa.Substring (i + 1, 1));
                    if (m1 != 0) {
                        re = nums [n] + re;
                    }
                }
            } else if (i == ll - 4) {
                if (n != 0) {
                    re = nums [n] + nums1 [2] + re;
                } else {
                    int m1 = strtonum (aa.Substring (i + 1, 1));
                    if (m1 != 0) {
                        re = nums [n] + re;
                    }
                }
            } else if (i == ll - 5) {
                if (n != 0) {
                    re = nums [n] + nums1 [3] + re;
                } else {
                    int m1 = strtonum (aa.Substring (i + 1, 1));
                    if (m1 != 0) {
                        re = nums [n] + re;
                    }
                }
            }
        }
        return re;
    }

    public void showwaiticon ()
    {
        mylog ("showwaiticon");
        // Any existing icon is removed first so only one is ever shown. The new icon sits under
        // myalert and is stretched over it.
        if (GameObject.Find ("waiticon")) {
            Destroy (GameObject.Find ("waiticon"));

        }
        GameObject go = (GameObject)Instantiate (myload ("ui/waiticon", typeof(GameObject)));
        go.transform.SetParent (myalert.transform);
        Resources.UnloadUnusedAssets ();
        go.transform.localPosition = new Vector3 (0, 0, 0); 
        go.transform.localScale = new Vector3 (1, 1, 1); 
        RectTransform rtf = go.GetComponent<RectTransform> (); 
        rtf.anchoredPosition = new Vector2 (0, 0); 
        rtf.offsetMax = new Vector2 (0, 0); 
        rtf.offsetMin = new Vector2 (0, 0); 
        go.name = "waiticon";
    }

    public void diswaiticon ()
    {
        mylog ("diswaiticon");
        Destroy (GameObject.Find ("waiticon"));
    }

    public void showalert (string text, string func = "", bool is1 = false, bool cantpass = false)
    {
        mylog ("showalert_" + text);
        // Empty text shows no dialog and runs func at once. "readscript" is called directly with
        // the current scriptnum.
        if (text == string.Empty) {
            if (func != string.Empty) {
                if (func == "readscript") {
                    readscript (scriptnum);
                } else {
                    SendMessage (func);
                }
            }
            return;
        }
        // A new alert replaces any open one. is1 picks the ui_alert1 prefab instead.
        if (GameObject.Find ("ui_alert")) {
            Destroy (GameObject.Find ("ui_alert"));
        }
        string abname = "ui/ui_alert";
        if (is1) {
            abname = "ui/ui_alert1";
        }
        GameObject go = (GameObject)Instantiate (myload (abname, typeof(GameObject)));
        go.transform.SetParent (myalert.transform);
        Resources.UnloadUnusedAssets ();
        go.transform.localScale = new Vector3 (1, 1, 1); 
        go.transform.localPosition = new Vector3 (0, 0, 0); 
        RectTransform rtf = go.GetComponent<RectTransform> (); 
        rtf.offsetMax = new Vector2 (0, 0); 
        rtf.offsetMin = new Vector2 (0, 0); 
        go.name = "ui_alert";
        settext (go.transform.Find ("button").Find ("Image").Find ("Text").gameObject.GetComponent<UnityEngine.UI.Text> (), text);
        UnityEngine.UI.Button button = go.transform.Find ("button").gameObject.GetComponent<UnityEngine.UI.Button> ();
        button.onClick.AddListener (() => {
            // With cantpass set, the button does nothing, so this alert stays until other code
            // removes it.
            if (!cantpass) {
                disalert (func);
            }
        });
        // The box starts at zero width and grows to full width over half a second.
        go.transform.Find ("button/Image").gameObject.GetComponent<RectTransform> ().localScale = new Vector3 (0, 1, 1);
        iTween.ScaleTo (go.transform.Find ("button/Image").gameObject, iTween.Hash ("x", 1, "time", 0.5f));
    }

    void disalert (string func = "")
    {
        mylog ("disalert");
        // func is passed on to FadeOut together with the alert object.
        StartCoroutine (FadeOut (GameObject.Find ("ui_alert"), 0.3f, func));
    }

    public void showalert0 ()
    {
        showalert (af ["failbuy"]);
    }

    /// <summary>
    /// tar1 is the target for yes and tar0 the target for no. onfunc decides whether dischoose
    /// treats the target as a method name or hands it to jumpscript.
    /// </summary>
    void showchoose (string text, string tar1, string tar0, bool onfunc = false)
    {
        mylog ("showchoose_" + text);
        if (GameObject.Find ("ui_yesorno")) {
            Destroy (GameObject.Find ("ui_yesorno"));
        }
        GameObject go = (GameObject)Instantiate (myload ("ui/ui_yesorno", typeof(GameObject)));
        go.transform.SetParent (myui.transform);
        Resources.UnloadUnusedAssets ();
        RectTransform rtf = go.GetComponent<RectTransform> (); 
        rtf.localScale = new Vector3 (1, 1, 1); 
        rtf.localPosition = new Vector3 (0, 0, 0); 
        go.name = "ui_yesorno";
        settext (go.transform.Find ("bg").Find ("Text").gameObject.GetComponent<UnityEngine.UI.Text> (), text);
        settext (go.transform.Find ("bg").Find ("Button1").Find ("Text").gameObject.GetComponent<UnityEngine.UI.Text> (), af ["yesorno_yes"]);
        settext (go.transform.Find ("bg").Find ("Button0").Find ("Text").gameObject.GetComponent<UnityEngine.UI.Text> (), af ["yesorno_no"]);
        UnityEngine.UI.Button button = go.transform.Find ("bg").Find ("Button1").gameObject.GetComponent<UnityEngine.UI.Button> (); 
        button.onClick.AddListener (() => {
            playse1 ("page");
            dischoose (tar1, onfunc);
        });
        button = go.transform.Find ("bg").Find ("Button0").gameObject.GetComponent<UnityEngine.UI.Button> (); 
        button.onClick.AddListener (() => {
            playse1 ("page");
            dischoose (tar0, onfunc);
        }); 
        StartCoroutine (FadeIn (go, 0.3f));
    }

    void dischoose (string tar, bool onfunc = false)
    {
        mylog ("dischoose");
        // With onfunc set, an empty target only closes the dialog.
        if (!onfunc) {
            jumpscript (tar);
        } else if (tar != string.Empty) {
            SendMessage (tar);
        }
        StartCoroutine (FadeOut (GameObject.Find ("ui_yesorno"), 0.3f));
    }

    List<int> rechaarr ()
    {
        List<int> re = new List<int> ();
        // Lists ids 1 to _chanum, then drops each one whose sf["chaN_equit"] is "2". For example,
        // with _chanum 3 and cha2 set to "2", the result is [1, 3].
        for (int i = 1; i <= _chanum; i++) {
            re.Add (i);
        }
        for (int i = 0; i < re.Count; i++) {
            if (sf ["cha" + re [i] + "_equit"] == "2") {
                re.RemoveAt (i);
                // Stepping back after RemoveAt keeps the element that moved into slot i from being
                // skipped.
                i--;
            }
        }
        return re;
    }

    /// <summary>
    /// Fills the buttons named Button0, Button1 and so on in order. tararr needs at least as many
    /// entries as textarr, and each choice closes the panel and jumps to its target.
    /// </summary>
    void showselect (List<string> textarr, List<string> tararr)
    {
        GameObject go = (GameObject)Instantiate (myload ("ui/ui_select", typeof(GameObject)));
        go.transform.SetParent (myui.transform);
        Resources.UnloadUnusedAssets ();
        RectTransform rtf = go.GetComponent<RectTransform> (); 
        rtf.localScale = new Vector3 (1, 1, 1); 
        rtf.localPosition = new Vector3 (0, 0, 0); 
        rtf.anchoredPosition = new Vector2 (0, 0);
        go.name = "ui_select";
        for (int i = 0; i < textarr.Count; i++) {
            GameObject go1 = go.transform.Find ("Button" + i).gameObject;
            settext (go1.transform.Find ("Text").gameObject.GetComponent<UnityEngine.UI.Text> (), textarr [i]);
            UnityEngine.UI.Button button = go1.GetComponent<UnityEngine.UI.Button> (); 
            button.onClick.RemoveAllListeners ();
            // Copying the target inside the loop gives each listener its own value. Capturing i
            // would leave every listener reading the final index.
            string temp = tararr [i];
            button.onClick.AddListener (() => {
                disselect ();
                jumpscript (temp);
            });
        }
        StartCoroutine (FadeIn (go, 0.3f));
    }
}
