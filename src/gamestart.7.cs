/*
 * Runs the title-screen account and session-start flow: registration and login panels, a terms
 * panel, a reward list, heroine name entry, and loading saved data to resume or begin the story.
 * Panels are built from Resources prefabs under myui and found again later by GameObject.Find with
 * fixed names, so the names set right after instantiation must match those lookups. Server calls
 * go through getpost with an endpoint and method names, and the handlers checkreward1, getreward2
 * and sfset1 read the reply from tf["sf"] and merge it into sf. Shared state is sf, tf, af and the
 * creatdone flag, which both name entry and character creation use.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine.Networking;

public partial class gamestart : MonoBehaviour
{
    void showsignin()
    {
        mylog("showsignin");
        // Menu input stays off while the panel is open; dislogin1 turns it back on after the panel
        // fades out.
        GameObject.Find("ui_opg1").GetComponent<CanvasGroup>().interactable = false;
        GameObject signin = Instantiate((GameObject)myload("ui/ui_signin", typeof(GameObject))) as GameObject;
        signin.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = signin.GetComponent<RectTransform>();
        float s = 1;
        // On screens at least twice as wide as tall (for example 2160x1080, aspect 2.0) the panel
        // is shrunk to 80% so it fits.
        if (UnityEngine.Camera.main.aspect >= 2) {
            s = 0.8f;
        }
        rt.localScale = new Vector3(s, s, 1);
        rt.localPosition = new Vector3(0, 0, 0);
        // Zero offsets stretch the panel to fill its parent's anchors.
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
        signin.name = "ui_signin";
        settext(signin.transform.Find("bg/inputtext1").gameObject.GetComponent<Text>(),af["loginbginput1"]);
        settext(signin.transform.Find("bg/inputtext2").gameObject.GetComponent<Text>(),af["loginbginput2"]);
        settext(signin.transform.Find("bg/inputtext3").gameObject.GetComponent<Text>(),af["loginbginput3"]);
        settext(signin.transform.Find("bg/Text1").gameObject.GetComponent<Text>(),af["signinbgtext1"]);
        settext(signin.transform.Find("bg/bt1/Text").gameObject.GetComponent<Text>(),af["ui_cancel"]);
        settext(signin.transform.Find("bg/bt2/Text").gameObject.GetComponent<Text>(),af["loginbgbt2"]);
        settext(signin.transform.Find("bg/bt3/Text").gameObject.GetComponent<Text>(),af["loginbgbt4"]);

        settext(signin.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["loginbt2"]);
        settext(signin.transform.Find("bt2/Text").gameObject.GetComponent<Text>(),af["loginbt1"]);
        
        Button bt = signin.transform.Find("bt2").gameObject.GetComponent<Button>();
        // The outer bt2 switches to the login panel. The bg buttons are cancel (bt1), submit
        // registration (bt2) and show terms (bt3).
        bt.onClick.AddListener(delegate { playse1("page","0");showlogin(false);});

        bt=signin.transform.Find("bg/bt1").gameObject.GetComponent<Button>();
		bt.onClick.AddListener(delegate { playse1("page","0");dislogin();});

        bt=signin.transform.Find("bg/bt2").gameObject.GetComponent<Button>();
        bt.onClick.AddListener(delegate { playse1("page","0");StartCoroutine(entersignin());});

        bt=signin.transform.Find("bg/bt3").gameObject.GetComponent<Button>();
        bt.onClick.AddListener(delegate { playse1("page","0");showservice();});

        // The login panel is removed so that dislogin's lookup falls through to ui_signin while
        // this panel is up.
        Destroy(GameObject.Find("ui_login"));
    }
    void showservice()
    {
        mylog("showservice");
        GameObject service = Instantiate((GameObject)myload("ui/ui_service", typeof(GameObject))) as GameObject;
        service.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = service.GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);
        rt.localPosition = new Vector3(0, 0, 0);
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
        service.name = "ui_service";

        settext(service.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
        settext(service.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["loginbgbt4"]);
        GameObject go1 = service.transform.Find("Image/scrollrect/Text").gameObject;
        string t = af["ui_service"];
        settext(go1.GetComponent<Text>(),t);
        rt = go1.GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);

        
        // Estimates the line count of the terms text to size the scroll content. A newline starts
        // a new line, and a run of more than 10 characters wraps. first counts line breaks, not
        // lines.
        int i = 0;
        int r = 0;
        int first = 0;
        while (i < t.Length)
        {
            if (t[i] == '\n')
            {
                r = 0;
                first++;
            }
            else
            {
                // When an 11th character arrives on the current line, it counts as a wrap and
                // starts the new line. Example: 15 letters, then "\n", then "xy" gives first = 2
                // (one wrap and one newline).
                if (r >= 10)
                {
                    r = 0;
                    first++;
                }
                r++;
            }
            i++;
        }
        // Adds 10 lines of padding at 78 units per line plus 10. For first = 2 this gives
        // (2+10)*78+10 = 946.
        first = (first + 10) * 78 + 10;
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, first);

        Button bt = service.transform.Find("backbt").gameObject.GetComponent<Button>();
        // Looks up the panel by name at click time rather than capturing it, so the name set above
        // must not change.
        bt.onClick.AddListener(delegate { playse1("page", "0"); StartCoroutine(FadeOut(GameObject.Find("ui_service"), 0.3f, string.Empty));});

        StartCoroutine(FadeIn(service, 0.3f, string.Empty));
    }

    /// <summary>
    /// Closes whichever account panel exists, login first and then registration. dislogin1 is named
    /// as the step after the fade.
    /// </summary>
    void dislogin()
    {
        GameObject lo = GameObject.Find("ui_login");
        if (!lo)
        {
            lo = GameObject.Find("ui_signin");
        }
        StartCoroutine(FadeOut(lo, 0.4f, "dislogin1"));
    }
    void dislogin1()
    {
        GameObject.Find("ui_opg1").GetComponent<CanvasGroup>().interactable = true;
    }
    /// <summary>
    /// Validates the login form in a fixed order: empty username, empty password, then an
    /// email-shaped username. Only the first failure is shown. On success it posts the hashed
    /// password together with the device uuid.
    /// </summary>
    IEnumerator enterlogin()
    {
        mylog("enterlogin");
        GameObject out1 = GameObject.Find("ui_login");
        string ius = out1.transform.Find("bg").Find("inputtext1").Find("InputField").GetComponent<InputField>().text;
        string ip1 = out1.transform.Find("bg").Find("inputtext2").Find("InputField").GetComponent<InputField>().text;
        string pattern = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
        if (ius == string.Empty)
        {
            showalert(af["wrongpw2"], string.Empty);
        }
        else if (ip1 == string.Empty)
        {
            showalert(af["wrongpw3"], string.Empty);
        }
        else if (!Regex.IsMatch(ius, pattern))
        {
            showalert(af["wrongpw4"], string.Empty);
        }
        else
        {
            // The password is hashed before it is sent, and the same hash is what gets stored in
            // PlayerPrefs and _pw.
            ip1 = Md5Sum(ip1);
            mylog(ius);

            string url = rooturl + "login.php";
            WWWForm form = new WWWForm();
            form.AddField("username", ius);
            form.AddField("pw", ip1);
            form.AddField("uuid", _uuid);

            WWW myPost = new WWW(url, form);
            showwaiticon();
            yield return myPost;
            diswaiticon();
            mylog(myPost.text);
            // A reply that contains "html" is treated as a server-side error page, not a login
            // answer.
            if (myPost.text.IndexOf("html") != -1)
            {
                showalert(af["wrongpw6"], string.Empty);
            }
            else if (myPost.text == "13")
            {
                PlayerPrefs.SetString("username", ius);
                PlayerPrefs.SetString("pw", ip1);
                _username = ius;
                _pw = ip1;
                // Save forces the stored credentials to disk now rather than leaving that to
                // Unity.
                PlayerPrefs.Save();
                showalert(af["loginc"], string.Empty);
                dislogin();
                // Refreshes the reward badge for the newly logged-in account.
                checkreward();
            }
            else
            {
                showalert(af["wrongpw7"], string.Empty);
            }
        }
    }

    /// <summary>
    /// Fetches the reward list. checkreward1 then reads the reply that sits in tf["sf"].
    /// </summary>
    void checkreward() {
        StartCoroutine(getpost("getreward.php", false, "checkreward1", "checkreward"));
    }
    void checkreward1()
    {
        string tempdata = tf["sf"];
        // Merges the reply into sf, so sf["num"] and the r0, r1, … entries used by showreward0 are
        // now current.
        sf.setvalues(JsonConvert.DeserializeObject<Dictionary<string, string>>(tempdata));
        GameObject opg1 = GameObject.Find("ui_opg1");
        // A count of zero or less hides the badge on opbt3 by setting its alpha to 0. Otherwise
        // the badge shows the count.
        if (strtonum(sf["num"]) <= 0)
        {
            opg1.transform.Find("opbt3").Find("Image").gameObject.GetComponent<CanvasGroup>().alpha = 0;
        }
        else
        {
            opg1.transform.Find("opbt3").Find("Image").gameObject.GetComponent<CanvasGroup>().alpha = 1;
            settext(opg1.transform.Find("opbt3").Find("Image/Text").gameObject.GetComponent<Text>(),sf["num"]);
        }
        
    }

    void changepw()
    {
        // Uses the logged-in name if there is one. Otherwise it takes whatever was typed into the
        // login panel.
        string username = _username;
        if (username == string.Empty) {
            username = GameObject.Find("ui_login").transform.Find("bg/inputtext1/InputField").gameObject.GetComponent<InputField>().text;
        }
        if (username == string.Empty) {
            showalert(af["changepwf"], string.Empty);
            return;
        }

        // The username is passed as the extra post value. changepw1 only shows a notice and does
        // not change any local state.
        StartCoroutine(getpost("changepw.php", false, "changepw1", "changepw", "error_to_start", string.Empty, username));
    }
    void changepw1() {
        showalert(af["changepw"], string.Empty);
    }

    /// <summary>
    /// Validates the registration form in this order: password mismatch, empty username, empty
    /// password, bad email shape. It then posts to the signin endpoint in the same way as
    /// enterlogin.
    /// </summary>
    IEnumerator entersignin()
    {
        mylog("entersignin");
        GameObject out1 = GameObject.Find("ui_signin");
        string ius = out1.transform.Find("bg").Find("inputtext1").Find("InputField").GetComponent<InputField>().text;
        string ip1 = out1.transform.Find("bg").Find("inputtext2").Find("InputField").GetComponent<InputField>().text;
        string ip2 = out1.transform.Find("bg").Find("inputtext3").Find("InputField").GetComponent<InputField>().text;
        string pattern = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
        
        // The mismatch check comes first, so two empty password fields pass it and are then caught
        // by the empty-password check.
        if (ip1 != ip2)
        {
            showalert(af["wrongpw1"], string.Empty);
            // Both password fields are cleared on a mismatch so the user must retype them.
            out1.transform.Find("bg").Find("inputtext2").Find("InputField").GetComponent<InputField>().text = string.Empty;
            out1.transform.Find("bg").Find("inputtext3").Find("InputField").GetComponent<InputField>().text = string.Empty;
        }
        else if (ius == string.Empty)
        {
            showalert(af["wrongpw2"], string.Empty);
        }
        else if (ip1 == string.Empty)
        {
            showalert(af["wrongpw3"], string.Empty);
        }
        else if (!Regex.IsMatch(ius, pattern))
        {
            showalert(af["wrongpw4"], string.Empty);
        }
        else
        {
            ip1 = Md5Sum(ip1);
            mylog(ius);

            string url = rooturl+"signin.php";
            WWWForm form = new WWWForm();
            form.AddField("username", ius);
            form.AddField("pw", ip1);
            form.AddField("uuid", _uuid);

            WWW myPost = new WWW(url, form);
            showwaiticon();
            yield return myPost;
            diswaiticon();
            mylog(myPost.text);
            if (myPost.text.IndexOf("html") != -1)
            {
                showalert(af["wrongpw6"], string.Empty);
            }
            else if (myPost.text == "13")
            {
                PlayerPrefs.SetString("username", ius);
                PlayerPrefs.SetString("pw", ip1);
                _username = ius;
                _pw = ip1;
                PlayerPrefs.Save();
                showalert(af["signinc"], string.Empty);
                // Here the reward check starts before the panel is dismissed, while enterlogin
                // does the reverse. Neither call depends on the other.
                checkreward();
                dislogin();
            }
            else
            {
                showalert(af["wrongpw5"], string.Empty);
            }
        }
    }

    void showwebsite()
    {
        mylog("showwebsite");
        Application.OpenURL("http://hydrozoa.dalvivex.example/mm/");
    }

    /// <summary>
    /// Builds the reward panel, fills it from sf through showreward0, and wires Back to disreward.
    /// </summary>
    void showreward()
    {
        mylog("showreward");
        GameObject reward = Instantiate((GameObject)myload("ui/ui_reward", typeof(GameObject))) as GameObject;
        reward.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = reward.GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);
        rt.localPosition = new Vector3(0, 0, 0);
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
        reward.name = "ui_reward";

        showreward0();

        settext(reward.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
        Button bt = reward.transform.Find("backbt").gameObject.GetComponent<Button>();
        // Clearing listeners first means only this close handler runs.
        bt.onClick.RemoveAllListeners();
        bt.onClick.AddListener(delegate
        {
            playse1("page", "0");
            disreward();
        });

        StartCoroutine(FadeIn(reward, 0.3f, string.Empty));
    }
    /// <summary>
    /// Rebuilds the reward rows from sf: sf["num"] gives the count, and each sf["r"+i] holds a JSON
    /// object with title, text, sqlid, type and id_c.
    /// </summary>
    void showreward0() {
        Transform tn2 = GameObject.Find("ui_reward").transform.Find("Image/scrollrect/content");
        // Destroy is deferred to the end of the frame, so childCount stays fixed during this loop
        // and index-based removal reaches every old row.
        for (int i = 0; i < tn2.childCount; i++)
        {
            Destroy(tn2.transform.GetChild(i).gameObject);
        }
        int n = strtonum(sf["num"]);
        for (int i = 0; i < n; i++)
        {
            GameObject clone3 = (GameObject)Instantiate(myload("ui/ui_reward_bt", typeof(GameObject))) as GameObject;
            clone3.transform.SetParent(tn2);
            clone3.GetComponent<Button>().enabled = true;
            RectTransform rt0 = clone3.GetComponent<RectTransform>();
            rt0.localScale = new Vector3(1, 1, 1);
            Dictionary<string, string> myd3 = JsonConvert.DeserializeObject<Dictionary<string, string>>(sf["r" + i]);
            settext(clone3.transform.Find("Text0").gameObject.GetComponent<Text>(),myd3["title"]);
            settext(clone3.transform.Find("Text1").gameObject.GetComponent<Text>(), myd3["text"]);
            // The Image child starts hidden. getreward shows it once that row is claimed.
            clone3.transform.Find("Image").gameObject.SetActive(false);
            // The row name carries the server id. The click handler recovers it by stripping the
            // 9-character "ui_itembt" prefix, for example "ui_itembt42" gives "42".
            clone3.name = "ui_itembt" + myd3["sqlid"];
            // Type "0" loads the icon from ui/keep plus id_c and type "1" from ui/ plus id_c. Any
            // other type keeps the prefab's sprite.
            if (myd3["type"] == "0")
            {
                clone3.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/keep" + myd3["id_c"],typeof(Sprite));
            }
            if (myd3["type"] == "1")
            {
                clone3.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/" + myd3["id_c"],typeof(Sprite));
            }
            Button bt2 = clone3.gameObject.GetComponent<Button>();
            bt2.onClick.RemoveAllListeners();
            bt2.onClick.AddListener(delegate
            {
                string temp1 = clone3.name.Substring(9);
                playse1("page", "0");
                getreward(temp1);
            });
        }
    }

    /// <summary>
    /// Marks the row as claimed and records its id in tf["tempitem"]. getreward1 and getreward2 use
    /// that id for the request and for the fade-out.
    /// </summary>
    void getreward(string num) {
        GameObject.Find("ui_reward").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(true);
        tf["tempitem"] = num;
        getreward1();
    }

    void getreward1()
    {
        StartCoroutine(getpost("getreward0.php", false, "getreward2", "getreward1", "error_to_start", string.Empty, tf["tempitem"]));
    }

    /// <summary>
    /// Applies the post-claim reply in the same way as checkreward1, then fades out the claimed
    /// row, which is found through tf["tempitem"].
    /// </summary>
    void getreward2()
    {
        string tempdata = tf["sf"];
        sf.setvalues(JsonConvert.DeserializeObject<Dictionary<string, string>>(tempdata));
        GameObject opg1 = GameObject.Find("ui_opg1");
        if (strtonum(sf["num"]) <= 0)
        {
            opg1.transform.Find("opbt3").Find("Image").gameObject.GetComponent<CanvasGroup>().alpha = 0;
        }
        else
        {
            opg1.transform.Find("opbt3").Find("Image").gameObject.GetComponent<CanvasGroup>().alpha = 1;
            settext(opg1.transform.Find("opbt3").Find("Image/Text").gameObject.GetComponent<Text>(), sf["num"]);
        }
        StartCoroutine(FadeOut(GameObject.Find("ui_reward").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"]).gameObject, 0.3f, string.Empty));
    }

    void disreward()
    {
        StartCoroutine(FadeOut(GameObject.Find("ui_reward"), 0.3f, string.Empty));
    }

    /// <summary>
    /// Leaves the title screen: stops music, locks the menu, and fades a black overlay in over one
    /// second. The overlay is placed under myalert so it sits above the cleared UI. disstart1 is
    /// named as the follow-up.
    /// </summary>
    void disstart()
	{
		mylog ("disstart");
        stopbgm();
        GameObject.Find("ui_opg1").GetComponent<CanvasGroup>().interactable = false;
        GameObject blackscreen = (GameObject)Instantiate(myload(("ui/ui_black"), typeof(GameObject))) as GameObject;
        blackscreen.name = "black";
        blackscreen.transform.SetParent(myalert.transform);
        blackscreen.transform.localPosition = new Vector3(0, 0, 0);
        blackscreen.transform.localScale = new Vector3(1, 1, 1);
        RectTransform rectt = blackscreen.GetComponent<RectTransform>();
        rectt.anchoredPosition = new Vector2(0, 0);
        rectt.offsetMin = new Vector2(0, 0);
        rectt.offsetMax = new Vector2(0, 0);
        StartCoroutine(FadeIn(blackscreen, 1f, "disstart1"));
    }

    void disstart1()
    {
        // The scene and UI are cleared while fully black, then the overlay is removed and the save
        // data is requested.
        allclear();
        Destroy(GameObject.Find("black"));
        sfset();
	}

    void sfset() {
        StartCoroutine(getpost("getsf.php", false, "sfset1", "sfset"));
    }

    /// <summary>
    /// sf is cleared before merging so that no keys from an earlier session survive.
    /// </summary>
    void sfset1()
    {
        sf.clear();
        string tempdata = tf["sf"];
        sf.setvalues(JsonConvert.DeserializeObject<Dictionary<string, string>>(tempdata));
        // An empty "fish" value means the payload is incomplete, so the same request is sent again
        // until it is filled.
        if (sf["fish"] == string.Empty)
        {
            sfset();
        }
        else
        {
            // The raw payload is dropped once it is applied. tempnum is carried over into tf.
            tf["sf"] = string.Empty;
            tf["tempnum"] = sf["tempnum"];
            // An onmiao value of "2" resumes an event. Every other value goes through calsf.
            if (sf["onmiao"] == "2")
            {
                intoevent();
            }
            else
            {
                calsf();
            }
        }
    }

    /// <summary>
    /// Rebuilds the speaker table from the localized defaults. Each of the three characters whose
    /// is1pic is not "1" is then mapped from its name to "cha".
    /// </summary>
    void calsf() {
        fgtalk.Clear();
        fgtalk = JsonConvert.DeserializeObject<Dictionary<string, string>>(af["fg_name"]);
        for (int i = 1;i <= 3;i++) {
            if (sf["cha"+i+"_is1pic"] != "1") {
                fgtalk[sf["cha" + i + "_name"]] = "cha";
            }
        }

        // endstart values 2, 3 and 4 first create all three characters and then call startgame,
        // recokeep or endcha1. Any other value skips creation.
        if (sf["endstart"] == "2")
        {
            StartCoroutine(calsf1("startgame"));
        }
        else if (sf["endstart"] == "3")
        {
            StartCoroutine(calsf1("recokeep"));
        }
        else if (sf["endstart"] == "4")
        {
            StartCoroutine(calsf1("endcha1"));
        }
        else
        {
            startgame();
        }
    }

    /// <summary>
    /// Creates cha1 to cha3 one at a time, polling every frame until creatdone turns true before
    /// starting the next. SendMessage then calls the named method on this GameObject.
    /// </summary>
    IEnumerator calsf1(string func = "startgame")
    {
        for (int i = 1;i <= 3;i++) {
            creatdone = false;
            StartCoroutine(creatcha("cha" + i));
            while (!creatdone)
            {
                yield return null;
            }
        }
        SendMessage(func);
    }

    void startgame()
    {
        // The tomain flag set by creat4cha sends the player to the main screen once and is then
        // cleared.
        if (tf["tomain"] == "1")
        {
            showmain();
            tf["tomain"] = string.Empty;
        }
        else
        {
            readks(sf["event"], true);
            // An empty or "0" endstart starts from *startgame and "1" starts from *creat4cha2,
            // both at time 1. Other values continue at *day, and endstart "2" arrives here through
            // calsf1.
            if (sf["endstart"] == string.Empty || sf["endstart"] == "0")
            {
                sf["time"] = "1";
                jumpscript("*startgame");
            }
            else if (sf["endstart"] == "1")
            {
                sf["time"] = "1";
                jumpscript("*creat4cha2");
            }
            else
            {
                jumpscript("*day");
            }
        }
    }

    void shownameedit()
    {
        mylog("shownameedit");
        GameObject nameedit = (GameObject)Instantiate(myload(("ui/ui_nameedit"), typeof(GameObject))) as GameObject;
        nameedit.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = nameedit.GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);
        rt.localPosition = new Vector3(0, 0, 0);
        rt.offsetMax = new Vector2(0, 0);
        rt.offsetMin = new Vector2(0, 0);
        nameedit.name = "ui_nameedit";

        // On screens with aspect 2 or more, the foreground is moved down by 200 units.
        if (UnityEngine.Camera.main.aspect >= 2)
        {
            Vector3 tempv3 = nameedit.transform.Find("fg").gameObject.GetComponent<RectTransform>().localPosition;
            nameedit.transform.Find("fg").gameObject.GetComponent<RectTransform>().localPosition = new Vector3(tempv3.x, tempv3.y - 200,0);
        }

        // The current name is shown as the placeholder, so leaving the field empty keeps that
        // name.
        string i2 = sf["heroine_name"];
        settext(nameedit.transform.Find("bg").Find("InputField").Find("Placeholder").gameObject.GetComponent<Text>(),i2);
        settext(nameedit.transform.Find("bg").Find("Image").Find("Text").gameObject.GetComponent<Text>(),af["nameeditt0"]);
        settext(nameedit.transform.Find("bg").Find("Text1").gameObject.GetComponent<Text>(), af["nameeditt1"]);
        settext(nameedit.transform.Find("bg").Find("Text2").gameObject.GetComponent<Text>(), af["nameeditt2"]);
        settext(nameedit.transform.Find("bg").Find("Text3").gameObject.GetComponent<Text>(), af["nameeditt3"]);
        settext(nameedit.transform.Find("bg").Find("Button").Find("Text").gameObject.GetComponent<Text>(), af["nameeditbt"]);

        Button bt = nameedit.transform.Find("bg").Find("Button").gameObject.GetComponent<Button>();
		bt.onClick.AddListener(delegate { playse1("page","0");entername();});

        // Resetting creatdone lets checkname keep trimming input until entername sets it to true.
        creatdone = false;
        StartCoroutine(FadeIn(nameedit, 1f, string.Empty));
    }

    /// <summary>
    /// Runs every frame while creatdone is false and cuts the typed name to its first 3 characters,
    /// for example "Alexa" becomes "Ale".
    /// </summary>
    IEnumerator checkname() {
        while (!creatdone) {

            GameObject inname = GameObject.Find("ui_nameedit").transform.Find("bg/InputField").gameObject;
            string temptext = inname.GetComponent<InputField>().text;
            if (temptext.Length > 3) {
                temptext = temptext.Substring(0,3);
                inname.GetComponent<InputField>().text = temptext;
            }
            yield return null;
        }
    }

    void entername()
    {
        mylog("entername");
        GameObject inname = GameObject.Find("ui_nameedit");
        string inname1 = inname.transform.Find("bg").Find("InputField").GetComponent<InputField>().text;
        // An empty field is only rejected when there is no stored name to fall back on.
        if (inname1 == string.Empty && sf["heroine_name"] == string.Empty)
        {
            showalert(af["wrongname1"], string.Empty);
            return;
        }
        if (inname1.Length > 3)
        {
            showalert(af["wrongname2"], string.Empty);
            return;
        }
        if (inname1 == string.Empty)
        {
            inname1 = sf["heroine_name"];
        }
        // Setting creatdone to true ends the checkname loop.
        creatdone = true;
        if (inname1.Length > 3) {
            inname1 = inname1.Substring(0, 3);
        }
        sf["heroine_name"] = inname1;
        // Input is locked during the one-second fade. readscript is named as the follow-up.
        inname.GetComponent<CanvasGroup>().interactable = false;
        StartCoroutine(FadeOut(inname, 1f, "readscript"));
    }

    void creat4cha(bool tomain = false) {
        mylog("creat4cha");
        if (tomain) {
            tf["tomain"] = "1";
        }
        int i = 1;
        bool inkeep = false;
        // Scans item1_1, item1_2, … until it reaches an empty value. Any entry other than "-1"
        // counts as a kept item, for example item1_1 = "-1" and item1_2 = "5" gives true. If
        // item1_1 is empty, nothing is kept.
        while (sf["item1_" + i] != string.Empty) {
            if (sf["item1_"+i] != "-1") {
                inkeep = true;
                break;
            }
            i++;
        }
        if (inkeep)
        {
            // When kept items exist, the player chooses between *usekeep and *creat4cha2.
            // Otherwise creation goes straight on.
            showchoose(af["askusekeep"],"*usekeep","*creat4cha2");
        }
        else
        {
            creat4cha2();
        }
    }

    void creat4cha2()
    {
        // The heroine name is encoded with JsonConvert.ToString, which quotes and escapes it.
        // mylanguage is placed inside quotes as it is.
        string postdata = "{\"heroine_name\":" + JsonConvert.ToString(sf["heroine_name"]) + ",\"la\":\"" + mylanguage + "\"}";

        StartCoroutine(getpost("creatcha.php", true,"creat4cha1","creat4cha2","error_to_start", string.Empty, postdata));
    }

    void creat4cha1()
    {
        calsf();
    }

    /// <summary>
    /// Resets the network error counter, shows the error, and returns to a freshly built start
    /// screen.
    /// </summary>
    void error_to_start()
    {
        neterror = 0;
        showalert(af["neterror"], string.Empty);
        cleartostart();
    }

    /// <summary>
    /// Does the same clearing as allclear and then rebuilds the start screen through showstart.
    /// </summary>
    void cleartostart()
    {
        tf["bg"] = string.Empty;
        GameObject temp1 = GameObject.Find("root");
        // Index-based destruction works here because Destroy only takes effect at the end of the
        // frame, so the children stay in place during the loop.
        for (int i = 0; i < temp1.transform.childCount; i++)
        {
            Destroy(temp1.transform.GetChild(i).gameObject);
        }
        temp1 = GameObject.Find("myui");
        for (int i = 0; i < temp1.transform.childCount; i++)
        {
            Destroy(temp1.transform.GetChild(i).gameObject);
        }
        showstart();
    }

    void allclear() {
        // Clearing tf["bg"] makes later code treat the background as unset.
        tf["bg"] = string.Empty;
        GameObject temp1 = GameObject.Find("root");
        for (int i = 0; i < temp1.transform.childCount; i++)
        {
            Destroy(temp1.transform.GetChild(i).gameObject);
        }
        temp1 = GameObject.Find("myui");
        for (int i = 0; i < temp1.transform.childCount; i++)
        {
            Destroy(temp1.transform.GetChild(i).gameObject);
        }
    }

    void usekeep()
    {
        GameObject use = (GameObject)Instantiate(myload(("ui/ui_keep"), typeof(GameObject))) as GameObject;
        use.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = use.GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
        // The kept-item panel is named ui_shop, so lookups by that name will find it.
        use.name = "ui_shop";

        // usekeep_1 runs alongside the 0.3-second fade-in.
        StartCoroutine(usekeep_1());
        StartCoroutine(FadeIn(use, 0.3f, string.Empty));
    }
}
