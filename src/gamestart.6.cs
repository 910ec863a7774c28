using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
#if UNITY_ANDROID
using UnityEngine.Networking;
#endif
#if UNITY_IPHONE
using UnityEngine.Networking;
#endif

public partial class gamestart : MonoBehaviour {
    private void showstart() {
        mylog("showstart");
        playbgm("bgm3");
        Sprite aa = (Sprite)(myload("bg/open0", typeof(Sprite)));
        Sprite bb = (Sprite)(myload("bg/open1", typeof(Sprite)));
        GameObject cc = (GameObject)(myload("bg/open2", typeof(GameObject)));
        GameObject dd = (GameObject)(myload("ui/openlogo", typeof(GameObject)));
        GameObject bg0 = new GameObject();
        bg0.transform.SetParent(transform);
        bg0.AddComponent<SpriteRenderer>();
        bg0.GetComponent<SpriteRenderer>().sprite = aa;
        bg0.name = "open0";
        bg0.transform.localPosition = new Vector3(0f, 0f, 0f);
        float scale = 1f;
        if (Camera.main.aspect > 1.778f) {
            scale = Camera.main.aspect / 1.778f;
        }
        bg0.transform.localScale = new Vector3(scale, scale, 1f);
        StartCoroutine(spriteFadeIn(bg0, 1.5f, "showstart1"));
    }
    private void showstart1() {
        mylog("showstart1");
        Sprite aa = (Sprite)(myload("bg/open1", typeof(Sprite)));
        GameObject bg0 = new GameObject();
        bg0.transform.SetParent(transform);
        bg0.AddComponent<SpriteRenderer>();
        bg0.GetComponent<SpriteRenderer>().sprite = aa;
        bg0.name = "open1";
        bg0.transform.localPosition = new Vector3(0f, 0f, 0.1f);
        float scale = 1f;
        if (Camera.main.aspect > 1.778) {
            scale = Camera.main.aspect / 1.778f;
        }
        bg0.transform.localScale = new Vector3(scale, scale, 1f);
        StartCoroutine(spriteFadeOut(GameObject.Find("open0"), 0.3f, "showstart2")); 
    }
    private void showstart2() {
        mylog("showstart2");
        GameObject bg0 = (GameObject)Instantiate(myload("bg/open2", typeof(GameObject)));
        bg0.name = "open2";
        bg0.transform.SetParent(transform);
        bg0.transform.localPosition = new Vector3(0f, 0f, 0.2f);
        float scale = 1f;
        if (Camera.main.aspect > 1.778) {
            scale = Camera.main.aspect / 1.778f;
        }
        bg0.transform.localScale = new Vector3(scale, scale, 1f);
        StartCoroutine(spriteFadeOut(GameObject.Find("open1"), 1.5f, "showstart3")); 
    }
    private void showstart3() {
        mylog("showstart3");
        GameObject clone = (GameObject)Instantiate(myload("ui/openlogo", typeof(GameObject)));
        clone.transform.SetParent(myui.transform);
        UnityEngine.Resources.UnloadUnusedAssets();
        RectTransform crt = clone.GetComponent<RectTransform>();
        crt.localScale = new Vector3(1f, 1f, 1f);
        crt.localPosition = new Vector3(0f, 0f, 0f);
        crt.anchoredPosition = new Vector2(-318f, -399f);
        clone.name = "openlogo";
        playse1("opse");
        StartCoroutine(FadeIn(clone, 0.3f, "showstart4"));
    }
    private void showstart4() {
        GameObject clone = (GameObject)Instantiate(myload("ui/ui_opg1", typeof(GameObject)));
        clone.transform.SetParent(myui.transform);
        UnityEngine.Resources.UnloadUnusedAssets();
        RectTransform crt = clone.GetComponent<RectTransform>();
        crt.localScale = new Vector3(1f, 1f, 1f);
        crt.localPosition = new Vector3(0f, 0f, 0f);
        crt.offsetMin = new Vector2(0f, 0f);
        crt.offsetMax = new Vector2(0f, 0f);
        clone.name = "ui_opg1";
        string s1 = Application.version;
        settext(clone.transform.Find("vtext").gameObject.GetComponent<Text>(), " v" + s1 + " ©2018 by Sample Studio");

        settext(clone.transform.Find("opbt0").Find("Button").Find("Text").gameObject.GetComponent<Text>(), af["opbt0"]);
        settext(clone.transform.Find("opbt1").Find("Text").gameObject.GetComponent<Text>(), af["opbt1"]);
        settext(clone.transform.Find("opbt4").Find("Text").gameObject.GetComponent<Text>(), af["opbt4"]);
        if (strtonum(sf["num"]) <= 0) {
            clone.transform.Find("opbt3").Find("Image").gameObject.GetComponent<CanvasGroup>().alpha = 0f;
        } else {
            clone.transform.Find("opbt3").Find("Image").gameObject.GetComponent<CanvasGroup>().alpha = 1f;
            settext(clone.transform.Find("opbt3").Find("Image/Text").gameObject.GetComponent<Text>(), sf["num"]);
        }

        Button bt0 = clone.transform.Find("opbt0").Find("Button").GetComponent<Button>();
        bt0.onClick.RemoveAllListeners();
        bt0.onClick.AddListener(() => {
            playse1("opbt");
            disstart();
        });
        Button bt1 = clone.transform.Find("opbt1").GetComponent<Button>();
        bt1.onClick.RemoveAllListeners();
        bt1.onClick.AddListener(() => {
            playse1("page");
            showlogin();
        });
        Button bt2 = clone.transform.Find("opbt2").GetComponent<Button>();
        bt2.onClick.RemoveAllListeners();
        bt2.onClick.AddListener(() => {
            playse1("page");
            showwebsite();
        });

        Button bt3 = clone.transform.Find("opbt3").GetComponent<Button>();
        bt3.onClick.RemoveAllListeners();
        bt3.onClick.AddListener(() => {
            playse1("page");
            showreward();
        });
        Button bt4 = clone.transform.Find("opbt4").GetComponent<Button>();
        bt4.onClick.RemoveAllListeners();
        bt4.onClick.AddListener(() => {
            playse1("page");
            changelan();
        });
        StartCoroutine(FadeIn(clone, 0.5f, "showstart5"));
    }
    private void showstart5() {
        int ver1 = (int)(strtonumf(af["version1"]) * 1000);
        int ver2 = (int)(strtonumf(Application.version) * 1000);
        if (ver1 > ver2) {
            if (GameObject.Find("ui_wrongver")) {
                Destroy(GameObject.Find("ui_wrongver"));
            }
            GameObject clone = (GameObject)Instantiate(myload("ui/ui_wrongver", typeof(GameObject)));
            clone.transform.SetParent(myalert.transform);
            UnityEngine.Resources.UnloadUnusedAssets();
            clone.transform.localScale = new Vector3(1f, 1f, 1f);
            clone.transform.localPosition = new Vector3(0f, 0f, 0f);
            RectTransform crt = clone.GetComponent<RectTransform>();
            crt.offsetMax = new Vector2(0f, 0f);
            crt.offsetMin = new Vector2(0f, 0f);
            clone.name = "ui_wrongver";
            settext(clone.transform.Find("button/Image/Text").gameObject.GetComponent<Text>(), af["newver"]);
            settext(clone.transform.Find("button/Button/Text").gameObject.GetComponent<Text>(), af["newverbt"]);
            Button bt1 = clone.transform.Find("button").GetComponent<Button>();
            bt1.onClick.RemoveAllListeners();
            bt1.onClick.AddListener(() => {
                StartCoroutine(FadeOut(clone, 0.3f));
            });
            Button bt2 = clone.transform.Find("button/Button").GetComponent<Button>();
            bt2.onClick.RemoveAllListeners();
            bt2.onClick.AddListener(() => {
                StartCoroutine(FadeOut(clone, 0.3f));
                if (Application.platform == RuntimePlatform.Android) {
                    Application.OpenURL("http://games.example/mm/");
                } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                    Application.OpenURL("https://itunes.apple.com/cn/app/id0000000000?mt=8");
                } else {
                    Application.OpenURL("http://games.example/mm/");
                }
            });
            StartCoroutine(FadeIn(clone, 0.3f));
        }
    }

    private void ftalk(string text, string wait) {
		GameObject clone = (GameObject)Instantiate(myload("ui/ui_ftalk", typeof(GameObject)));
		clone.transform.SetParent(myui.transform);
		UnityEngine.Resources.UnloadUnusedAssets();
		clone.transform.localPosition = new Vector3(0, 0, 0);
		clone.transform.localScale = new Vector3(1, 1, 1);
		RectTransform crt = clone.GetComponent<RectTransform>();
		crt.offsetMax = new Vector2(0, 0);
		crt.offsetMin = new Vector2(0, 0);
		clone.name = "ui_ftalk";
        settext(clone.transform.Find("Text").GetComponent<Text>(), text);
        if (wait == "1") {
            Button buttonfr;
            buttonfr = clone.GetComponent<Button>();
            buttonfr.onClick.AddListener(() => {
                disftalk();
            });
            StartCoroutine(FadeIn(clone, 0.4f));
        } else {
            StartCoroutine(FadeIn(clone, 0.4f, "ftalk1"));
        }

	}
	private void ftalk1() {
        StartCoroutine(waittime0(1f, "disftalk"));
	}
	private void disftalk() {
		GameObject clone = GameObject.Find("ui_ftalk");
		StartCoroutine(FadeOut(clone, 0.4f, "readscript"));
	}

    private void afset() {
        mylog("afset");
        if (!checknet()) {
            TextAsset nonet = (TextAsset)UnityEngine.Resources.Load(mylanguage + "nonet", typeof(TextAsset));
            string msg = nonet.text;
            showalert(msg, "afset", false, false);
            return;
        }
        string data = "{\"la\":\"" + mylanguage + "\",\"version\":\"" + Application.version + "\"}";
        StartCoroutine(getpost("getaf.php", false, "afset1", "afset", string.Empty, string.Empty, data, false));
    }
    private void lrx() {
        float size = Camera.main.orthographicSize;
        float halfwidth = Camera.main.aspect * size;
        lx = 9.6f - halfwidth - 6f;
        rx = -lx;
        fx = 9.6f - halfwidth - 8f;
    }
    private void afset1() {
        string json = tf["sf"];
        sf.clear();
        af.setvalues(JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
        lrx();
        abfiles = JsonConvert.DeserializeObject<Dictionary<string, string>>(af["abfiles"]);
        if (af["onrestart"] == "1") {
            showalert(af["alert_onrestart"], string.Empty, false, true);
            return;
        }
        if (af["unc"] == "1") {
            showalert(af["alert_wrongid"], string.Empty, false, false);
            _username = string.Empty;
            _pw = string.Empty;
            PlayerPrefs.SetString("username", _username);
            PlayerPrefs.SetString("pw", _pw);
            PlayerPrefs.Save();
        }
        if (af["unc"] == "2") {
            showalert(af["alert_wrongid1"], string.Empty, false, false);
            _username = string.Empty;
            _pw = string.Empty;
            PlayerPrefs.SetString("username", _username);
            PlayerPrefs.SetString("pw", _pw);
            PlayerPrefs.Save();
        }
        StartCoroutine(afset1_0());
    }
    private void testmd5() {
        List<string> names = new List<string>();
        names.Add("main_eventbt");
        foreach (string name in names) {
            print(name);
            print(getFileHash("AssetBundles/" + name));
            print(getFileHash("AssetBundles_android/" + name));
            print(getFileHash("AssetBundles_ios/" + name));
        }
    }
    private IEnumerator afset1_0() {
        Dictionary<string, string> abs = JsonConvert.DeserializeObject<Dictionary<string, string>>(af["ab"]);
        abs.Remove("temp");
        if (abs.Count > 0) {
            GameObject clone = (GameObject)Instantiate(myload("ui/ui_loadbar", typeof(GameObject)));
            clone.transform.SetParent(myui.transform);
            UnityEngine.Resources.UnloadUnusedAssets();
            RectTransform crt = clone.GetComponent<RectTransform>();
            crt.localScale = new Vector3(1f, 1f, 1f);
            crt.offsetMin = new Vector2(0f, 0f);
            crt.offsetMax = new Vector2(0f, 0f);
            clone.name = "ui_loadbar";
            Image bar = clone.transform.Find("bar/Image").gameObject.GetComponent<Image>();
            bar.fillAmount = 0f;
            int total = abs.Count;
            int done = 0;
            foreach (KeyValuePair<string, string> p in abs) {
                string path = Application.persistentDataPath + "/" + p.Key;
                mylog(path);
                bool inside = isinsidefolder(Application.persistentDataPath, path);
                bool uptodate = false;
                if (inside && File.Exists(path) && getFileHash(path) == p.Value) {
                    uptodate = true;
                }
                mylog(uptodate);
                if (!uptodate && inside) {
                    string url = af["aburl"] + p.Key;
                    mylog(url);
                    WWW www = new WWW(url);
                    yield return www;
                    mylog("下载结束");
                    if (www.isDone && string.IsNullOrEmpty(www.error)) {
                        byte[] data = www.bytes;
                        FileInfo info = new FileInfo(path);
                        Stream stream = info.Create();
                        stream.Write(data, 0, data.Length);
                        stream.Close();
                        stream.Dispose();
                    }
                }
                done++;
                float progress = (float)done / (float)total;
                if (progress > 1f) {
                    progress = 1f;
                }
                bar.fillAmount = progress;
            }
            Destroy(clone);
        }
        afset1_1();
    }
    private static bool isinsidefolder(string basePath, string path) {
        try {
            string root = Path.GetFullPath(basePath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        } catch (Exception) {
            return false;
        }
    }
    public static string getFileHash(string filePath) {
        try {
            FileStream file = new FileStream(filePath, FileMode.Open);
            int length = (int)file.Length;
            byte[] data = new byte[length];
            file.Read(data, 0, length);
            file.Close();
            return md5get(data);
        } catch (FileNotFoundException e) {
            Console.WriteLine(e.Message);
            return string.Empty;
        }
    }
    private void testmiaogacha() {
        int count = strtonum(tf["temp1"]);
        if (count >= 100) {
            foreach (KeyValuePair<string, int> p in testge) {
                print(p.Key + "=" + p.Value);
            }
            return;
        }
        count++;
        tf["temp1"] = numtostr(count);
        StartCoroutine(getpost("miaogacha.php", true, "testmiaogacha2", "testmiaogacha", string.Empty, string.Empty, "1", false));
    }
    private void testmiaogacha2() {
        if (!testge.ContainsKey(sf["gachat"])) {
            testge[sf["gachat"]] = 0;
        }
        testge[sf["gachat"]]++;
        testmiaogacha();
    }
    private void afset1_1() {
        StartCoroutine(getpost("getreward.php", false, "afset2", "afset1_1", string.Empty, string.Empty, string.Empty, false));
    }
    private void afset2() {
        string json = tf["sf"];
        sf.setvalues(JsonConvert.DeserializeObject<Dictionary<string, string>>(json));
        cleartostart();
    }
    private IEnumerator checkact() {
        while (!creatdone) {
            GameObject field = GameObject.Find("ui_androidact").transform.Find("Image/InputField").gameObject;
            string code = field.GetComponent<InputField>().text;
            if (code.Length == 4) {
                code += " ";
                field.GetComponent<InputField>().text = code;
            } else if (code.Length == 9) {
                code += " ";
                field.GetComponent<InputField>().text = code;
            }
            yield return null;
        }
    }
    private void enterandroidact() {
        StartCoroutine(getpost("enterandroidact.php", true, "disandroidact", "enterandroidact", string.Empty, string.Empty, tf["tempitem"], false));
    }
    private void disandroidact() {
        if (sf["onandroidact"] == "2") {
            StartCoroutine(FadeOut(GameObject.Find("ui_androidact"), 0.3f, "cleartostart"));
        } else {
            showalert(af["wrongactnum"], string.Empty, false, false);
            GameObject.Find("ui_androidact").transform.Find("Image/Button").gameObject.GetComponent<Button>().interactable = true;
        }
    }
    private void testevent0() {
        Dictionary<string, string> data = new Dictionary<string, string>();
        mylog("starttest");
        mylanguage = "CHZ/";
        sf["eventtempnum"] = "0";
        tf["tempnum"] = "0";
        data["chara"] = "14";
        data["type"] = "0";
        data["fori"] = "0";
        data["ta"] = "0";
        data["sis"] = "0";
        data["op"] = "0";
        data["fami"] = "0";
        data["tag"] = "lu_e22";
        data["num"] = "0";
        sf["temp8"] = "张大虎";
        sf["cha0_temp10"] = "张大虎";
        sf["cha0_temp11"] = "阿虎";
        sf["time"] = "1";
        string json = JsonConvert.SerializeObject(data);
        StartCoroutine(getpost("testevent.php", true, "testevent", string.Empty, string.Empty, string.Empty, json, false));
    }
    private void testevent() {
        fgtalk.Clear();
        fgtalk = JsonConvert.DeserializeObject<Dictionary<string, string>>(af["fg_name"]);
        if (sf["cha0_is1pic"] != "1") {
            fgtalk[sf["cha0_name"]] = "cha";
        }
        StartCoroutine(testevent1());
    }
    private IEnumerator testevent1() {
        StartCoroutine(creatcha("cha0"));
        while (!creatdone) {
            yield return null;
        }
        tf["tempnum"] = "0";
        sf["heroine_name"] = "婉兒";
        sf["vnum"] = "0";
        sf["temp1"] = "aaa";
        sf["miao_event_end1"] = "*end1_3";
        sf["miaoevent"] = sf["text"];
        readks(sf["text"], true);
        readscript(scriptnum);
    }

    private void changelan() {
        if (mylanguage == "CHS/")
            mylanguage = "CHZ/";
        else mylanguage = "CHS/";
        PlayerPrefs.SetString("mylanguage", mylanguage);
        PlayerPrefs.Save();
        allclear();
        afset();
    }

    private void showlogin(bool al = true) {
        mylog("showlogin");
        GameObject.Find("ui_opg1").GetComponent<CanvasGroup>().interactable = false;
        GameObject clone = (GameObject)Instantiate(myload("ui/ui_login", typeof(GameObject)));
        clone.transform.SetParent(myui.transform);
        UnityEngine.Resources.UnloadUnusedAssets();
        RectTransform crt = clone.GetComponent<RectTransform>();
        float scale = 1f;
        if (Camera.main.aspect >= 2f) {
            scale = 0.8f;
        }
        crt.localScale = new Vector3(scale, scale, 1f);
        crt.localPosition = new Vector3(0f, 0f, 0f);
        crt.offsetMin = new Vector2(0f, 0f);
        crt.offsetMax = new Vector2(0f, 0f);
        clone.name = "ui_login";

        settext(clone.transform.Find("bg").Find("inputtext1").gameObject.GetComponent<Text>(), af["loginbginput1"]);
        settext(clone.transform.Find("bg").Find("inputtext2").gameObject.GetComponent<Text>(), af["loginbginput2"]);
        settext(clone.transform.Find("bg").Find("Text1").gameObject.GetComponent<Text>(), af["loginbgtext1"]);
        settext(clone.transform.Find("bg").Find("bt1/Text").gameObject.GetComponent<Text>(), af["ui_cancel"]);
        settext(clone.transform.Find("bg").Find("bt2/Text").gameObject.GetComponent<Text>(), af["ui_enter"]);
        settext(clone.transform.Find("bg").Find("bt3/Text").gameObject.GetComponent<Text>(), af["loginbgbt3"]);
        settext(clone.transform.Find("bt1").Find("Text").gameObject.GetComponent<Text>(), af["loginbt1"]);
        settext(clone.transform.Find("bt2").Find("Text").gameObject.GetComponent<Text>(), af["loginbt2"]);
        settext(clone.transform.Find("bg").Find("inputtext1/InputField/Placeholder").gameObject.GetComponent<Text>(), _username);

        Button button;
        button = clone.transform.Find("bt2").GetComponent<Button>();
        if (_username == string.Empty) {
            button.onClick.AddListener(() => 
            {
                playse1("page");
                showsignin();
            });
        } else {
            Destroy(clone.transform.Find("bt2").gameObject);
        }
        
        button = clone.transform.Find("bg").Find("bt1").GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() => {
            playse1("page");
            dislogin();
        });
        button = clone.transform.Find("bg").Find("bt2").GetComponent<Button>();    
        button.onClick.AddListener(() => 
        {
            playse1("page");
            StartCoroutine(enterlogin());
        });
        button = clone.transform.Find("bg").Find("bt3").GetComponent<Button>();
        button.onClick.AddListener(() => {
            playse1("page");
            changepw();
        });
        if (al) {
            StartCoroutine(FadeIn(clone, 0.3f));
        } else {
            clone.GetComponent<CanvasGroup>().alpha = 1;
            Destroy(GameObject.Find("ui_signin"));
        }
    }
}
