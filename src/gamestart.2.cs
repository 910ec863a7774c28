/*
 * Runs a small story-script interpreter on the game's UI, along with helpers for list-button
 * overlays, height text and fade or move animations. readks cuts the script text into the static
 * token list myarr and resets spritenum. jumpscript raises the scriptnum generation and picks a
 * start token, then readscript calls readscript0 once per token until a command pauses. A pausing
 * command starts a coroutine or a UI action, and the coroutines record scriptnum when they start.
 * When they finish they call readscript with that recorded number, so a callback started before a
 * later jump is ignored. State is shared through myarr, spritenum, scriptnum, onmacro and the sf,
 * tf and af string tables.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using System.Security.Cryptography;
using UnityEngine.Networking;

public partial class gamestart : MonoBehaviour {

    /// <summary>
    /// Fades ui_select out over 0.3 s. Because distit defaults to true, FadeOut then destroys it.
    /// </summary>
    void disselect()
    {
        StartCoroutine(FadeOut(GameObject.Find("ui_select"), 0.3f, ""));
    }

    /// <summary>
    /// Builds a click-catching overlay named ui_blankbt and lays one button per entry of tempt
    /// along a diagonal inside it. A click on button i sends tempd[i] as a message, so tempd needs
    /// at least as many entries as tempt. disfunc names the message sent when the overlay itself is
    /// clicked, and num chooses a horizontal column.
    /// </summary>
    void showlistbt(List<string> tempt, List<string> tempd, bool bt1 = false, string disfunc = "", int num = 0)
    {
        // Only one overlay exists at a time: any older one and its buttons are removed before the
        // new one is built.
        if (GameObject.Find("ui_blankbt"))
        {
            Destroy(GameObject.Find("ui_blankbt"));
        }
        GameObject clone = Instantiate(myload("ui/ui_blankbt", typeof(GameObject))) as GameObject;
        clone.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt0 = clone.GetComponent<RectTransform>();
        rt0.localScale = new Vector3(1, 1, 1);
        rt0.localPosition = new Vector3(0, 0, 0);
        // Zero offsets make the overlay's rect match its anchor area inside myui, so it can catch
        // clicks across that area.
        rt0.anchoredPosition = new Vector2(0, 0);
        rt0.offsetMax = new Vector2(0, 0);
        rt0.offsetMin = new Vector2(0, 0);
        clone.name = "ui_blankbt";
        Button bt1b = clone.GetComponent<Button>();
        bt1b.onClick.RemoveAllListeners();
        // An empty disfunc means a background click just fades the overlay away through
        // disblankbt. Otherwise the named method is called by SendMessage.
        if (disfunc == "")
        {
            bt1b.onClick.AddListener(() =>
            {
                disblankbt();
            });
        }
        else
        {
            bt1b.onClick.AddListener(() =>
            {
                SendMessage(disfunc);
            });
        }
        // num 1 to 4 shifts the list left or right by a fixed amount. Any other value leaves dx at
        // 0.
        int dx = 0;
        if (num == 1)
        {
            dx = -788;
        }
        else if (num == 2)
        {
            dx = -400;
        }
        else if (num == 3)
        {
            dx = -14;
        }
        else if (num == 4)
        {
            dx = 373;
        }
        // Layout example for 3 entries with num 0: height = 300 + 2*35 = 370 and width = 450, so
        // justxp = -(150 - 185) = 35 and justyp = -(50 - 225) = 175. Buttons land at (35,175),
        // (70,25) and (105,-125).
        int alert = tempt.Count;
        float height = 300 + (alert - 1) * 35;
        float width = 150 * alert;
        float justxp = -(150 - height / 2f) + dx;
        float justyp = -(50 - width / 2f);
        for (int num4 = 0; num4 < alert; num4++)
        {
            string urlt = "ui/ui_listbt";
            if (bt1)
            {
                urlt = "ui/ui_listbt1";
            }
            GameObject clone3 = Instantiate(myload(urlt, typeof(GameObject))) as GameObject;
            clone3.transform.SetParent(clone.transform);
            rt0 = clone3.GetComponent<RectTransform>();
            rt0.localScale = new Vector3(1, 1, 1);
            // Each further button moves 35 right and 150 down from the previous one.
            rt0.anchoredPosition = new Vector2(justxp + 35 * num4, justyp - 150 * num4);
            // The index is stored in the name, and the click handler reads it back.
            clone3.name = "ui_listbt" + num4;
            settext(clone3.transform.Find("Text").gameObject.GetComponent<Text>(), tempt[num4]);
            Button bt1t = clone3.GetComponent<Button>();
            bt1t.onClick.RemoveAllListeners();
            bt1t.onClick.AddListener(() =>
            {
                playse1("page", "0");
                // Substring(9) drops the 9-character "ui_listbt" prefix, so "ui_listbt2" gives
                // index 2 and sends tempd[2]. The "page" sound effect plays first.
                SendMessage(tempd[strtonum(clone3.name.Substring(9))]);
            });
        }
        // FadeIn keeps the overlay non-interactable until the fade is done, so clicks during the
        // 0.3 s are ignored.
        StartCoroutine(FadeIn(clone, 0.3f, ""));
    }

    /// <summary>
    /// Fades the overlay out and destroys it. Nothing happens if no overlay exists.
    /// </summary>
    void disblankbt()
    {
        if (GameObject.Find("ui_blankbt"))
        {
            StartCoroutine(FadeOut(GameObject.Find("ui_blankbt"), 0.3f, ""));
        }
    }

    /// <summary>
    /// Turns a numeric string into height text: centimetres first, then a count of 30 cm 尺 units
    /// with one decimal digit.
    /// </summary>
    string reheight(string nums)
    {
        float lf = strtonumf(nums);
        // The sum is done in decimal, so an input like -0.2 gives exactly (2.5*20) = 50 before
        // truncation. Example: "0" gives 54 + 160 = 214 cm.
        int lsum = (int)(((decimal)lf + 2.7m) * 20) + 160;
        decimal llsum = (decimal)lsum / 30;
        int cun = (int)llsum;
        // 214/30 = 7.133..., so cun = 7 and cha = (int)1.33 = 1, giving "7尺1(214cm)". For 210 cm,
        // cha is 0 and the shorter "7尺(210cm)" form is returned.
        int cha = (int)((llsum - cun) * 10);
        string nn = cun + "尺" + cha + "(" + lsum + "cm)";    
        if (cha == 0)
        {
            nn = cun + "尺(" + lsum + "cm)";
        }
        return nn;
    }

    /// <summary>
    /// Starts the getpost request for upsf.php and passes the tf["upsf"] entry as its last
    /// argument.
    /// </summary>
    void upsf()
    {
        StartCoroutine(getpost("upsf.php", true, "", "upsf", "error_to_start", "", tf["upsf"]));
    }

    /// <summary>
    /// Same request shape as upsf, for desf.php, with tf["desf"].
    /// </summary>
    void desf()
    {
        StartCoroutine(getpost("desf.php", true, "", "desf", "error_to_start", "", tf["desf"]));
    }

    /// <summary>
    /// Loads the script stored in sf["event1"] and runs it from its first token.
    /// </summary>
    void readevent1()
    {
        bool sk = true;
        // Only the value "2" turns skipping off. Every other value, including empty, leaves it on.
        if (sf["event1skip"] == "2")
        {
            sk = false;
        }
        readks(sf["event1"], sk);
        // The flag is cleared so the next call falls back to skippable unless something sets it
        // again.
        sf["event1skip"] = "";
        // An empty target starts at token 0 and raises scriptnum, so callbacks still pending from
        // an older script are ignored.
        jumpscript("");
    }

    /// <summary>
    /// Tokenizes script text into myarr. A "[" command becomes one token that keeps its "[" but
    /// loses the closing "]". Plain text and "@" lines become one token per line, and empty tokens
    /// are dropped after trimming. The skip flag is stored in gskip for other code to read.
    /// </summary>
    public static void readks(string content, bool skip = true)
    {
        mylog("readks_" + content.Length);
        gskip = skip;
        int len = content.Length;
        string text = content;
        int zhishu = 0;
        int pos = 0;
        bool inyh = false;
        bool inyh1 = false;
        bool inkh1 = false;
        bool infh = false;
        // These replacements tidy whitespace around brackets, "@", "=", "," and line breaks, so
        // "[bg storage = bg1 ]" becomes "[bg storage=bg1]". A single pass only halves runs of
        // spaces: three spaces become two.
        text = text.Replace("\r", "");
        text = text.Replace("\t", "");
        text = text.Replace("  ", " ");
        text = text.Replace("[ ", "[");
        text = text.Replace(" ]", "]");
        text = text.Replace(" \n", "\n");
        text = text.Replace(" @", "@");
        text = text.Replace("@ ", "@");
        text = text.Replace("\n ", "\n");
        text = text.Replace(" [", "[");
        text = text.Replace("] ", "]");
        text = text.Replace("\n\n", "\n");
        text = text.Replace(" =", "=");
        text = text.Replace("= ", "=");
        text = text.Replace(", ", ",");
        text = text.Replace(" ,", ",");
        Dictionary<int, string> myarr0 = new Dictionary<int, string>();
        // The loop bound is the original length, and the replacements can only shorten the text,
        // hence the break.
        for (int xyz = 0; xyz < len; xyz++)
        {
            if (xyz >= text.Length)
            {
                break;
            }
            string str = text.Substring(xyz, 1);
            // The quote flags simply toggle, and the single paren flag is cleared by any ")".
            // While any of these flags is set, "]", "[" and newlines inside strings or parentheses
            // do not end a token in the normal way.
            if (str == "\"")
            {
                if (inyh)
                {
                    inyh = false;
                }
                else
                {
                    inyh = true;
                }
            }
            else if (str == "'")
            {
                if (inyh1)
                {
                    inyh1 = false;
                }
                else
                {
                    inyh1 = true;
                }
            }
            else if (str == "(")
            {
                inkh1 = true;
            }
            else if (str == ")")
            {
                inkh1 = false;
            }
            // A ";" sets the comment flag even inside quotes or parentheses. At the next newline,
            // everything from the current token start up to that newline is discarded.
            if (str == ";")
            {
                infh = true;
            }
            if (str == "\n" && infh)
            {
                infh = false;
                pos = xyz + 1;
            }
            // "]" and newline close the current token without including themselves. When nothing
            // has been collected since the last cut, only the start moves forward.
            if ((str == "]" || str == "\n") && (!inyh && !inyh1 && !infh && !inkh1))
            {
                if (pos >= xyz)
                {
                    pos = xyz + 1;
                }
                else
                {
                    myarr0[zhishu] = text.Substring(pos, xyz - pos);
                    zhishu++;
                    pos = xyz + 1;
                }
            }
            else if (str == "[" && (!inyh && !inyh1 && !infh && !inkh1))
            {
                if (pos >= xyz)
                {
                    pos = xyz;
                }
                else
                {
                    myarr0[zhishu] = text.Substring(pos, xyz - pos);
                    zhishu++;
                    pos = xyz;
                }
            }
            else if (str == "\n" && pos < xyz)
            {
                myarr0[zhishu] = text.Substring(pos, xyz - pos);
                zhishu++;
                pos = xyz;
            }
        }
        // Text after the last "]" or newline is never stored, so a script's final line needs a
        // trailing delimiter.
        myarr.Clear();
        for (int num5 = 0; num5 < zhishu; num5++)
        {
            myarr0[num5] = myarr0[num5].Trim();
            if (myarr0[num5].Length > 0)
            {
                myarr.Add(myarr0[num5]);
            }
        }
        // Resets the read position but leaves scriptnum unchanged. jumpscript is what starts
        // execution.
        spritenum = 0;
    }

    /// <summary>
    /// Raises the scriptnum generation, moves spritenum to the token equal to target, or to 0 when
    /// it is empty or not found, and runs from there.
    /// </summary>
    void jumpscript(string target)
    {
        scriptnum++;
        mylog("jump_" + target);
        if (target != "")
        {
            for (int index = 0; index < myarr.Count; index++)
            {
                string ss = myarr[index];
                // Whole trimmed tokens are compared, so a label line "*start" matches only the
                // target "*start". The first match wins.
                if (ss == target)
                {
                    spritenum = index;
                    readscript(scriptnum);
                    return;
                }
            }
        }
        spritenum = 0;
        readscript(scriptnum);
    }

    /// <summary>
    /// Drops calls whose generation is older than scriptnum; those come from coroutines started
    /// before a later jump. Otherwise it runs tokens until one returns false.
    /// </summary>
    void readscript(int num)
    {
        mylog("readscript" + num);
        if (num < scriptnum)
        {
            return;
        }
        while (readscript0())
        {
        }
    }

    /// <summary>
    /// Runs the token at spritenum and moves past it. Returns true to go straight on to the next
    /// token. Returns false when the script must wait for a coroutine, for user input or for a
    /// nested readscript that has already run.
    /// </summary>
    bool readscript0()
    {
        // Past the end of myarr the loop simply stops.
        if (spritenum > myarr.Count - 1)
        {
            return false;
        }
        string nn = myarr[spritenum];
        mylog(nn);
        // The position advances before the token is handled, so a later readscript resumes at the
        // following token.
        spritenum++;
        if (nn.Length < 1)
        {
            return true;
        }
        string left = nn.Substring(0, 1);
        // Plain text is shown with showch. Lines starting with ";" or "*" are skipped.
        if (left != "[" && left != "@")
        {
            if (left == ";")
            {
                return true;
            }
            if (left == "*")
            {
                return true;
            }
            showch(nn);
            return true;
        }
        // Every command between a macro start and its endmacro is skipped. Macro bodies are never
        // run here. The stored token has no closing bracket, so "[endmacro" alone is enough.
        if (nn.Length >= 9 && (nn.Substring(0, 9) == "[endmacro" || nn.Substring(0, 9) == "@endmacro"))
        {
            if (onmacro)
            {
                onmacro = false;
                return true;
            }
        }
        // Plain text, ";" and "*" lines are handled above this check, so they still run inside a
        // macro body.
        if (onmacro)
        {
            return true;
        }
        if (nn.Length > 6 && (nn.Substring(0, 6) == "[macro" || nn.Substring(0, 6) == "@macro"))
        {
            if (!onmacro)
            {
                onmacro = true;
                return true;
            }
        }
        // The leading "[" or "@" is removed. For "[bg storage=bg1 time=1", what is left is "bg
        // storage=bg1 time=1".
        nn = nn.Substring(1);
        Dictionary<string, string> args = new Dictionary<string, string>();
        string fxxx = "";
        // Splits on runs of spaces and "=" only where an even number of double quotes follows,
        // meaning outside quoted values. Quotes stay part of the value.
        string reg = "[ =]+(?=((?:[^\"]*\"[^\"]*\")*)[^\"]*$)";
        string[] array = Regex.Split(nn, reg, RegexOptions.IgnoreCase);
        string key0 = "";
        for (int index = 0; index < array.Length; index++)
        {
            // Regex.Split also puts the lookahead's captured group into the array, so only even
            // indexes are real parts. The first is the command, then keys and values alternate.
            // The example gives bg with storage=bg1 and time=1.
            if (index % 2 == 0 && array[index] != "")
            {
                if (fxxx == "")
                {
                    fxxx = array[index];
                }
                else if (key0 == "")
                {
                    key0 = array[index];
                }
                else
                {
                    args[key0] = array[index];
                    key0 = "";
                }
            }
        }
        string func2 = fxxx;
        // "s" stops reading until something calls readscript or jumpscript again.
        if (func2 == "s")
        {
            return false;
        }
        if (func2 == "wait")
        {
            // time is required. The Dictionary indexer throws when a key is missing, and the same
            // holds for the other required arguments below.
            float time = strtonumf(args["time"]);
            StartCoroutine(waittime(time));
            return false;
        }
        if (func2 == "jump")
        {
            // jumpscript has already run the new position in a nested loop, so returning false
            // ends this older loop.
            jumpscript(args["target"]);
            return false;
        }
        if (func2 == "checknet")
        {
            return checknet();
        }
        if (func2 == "playse")
        {
            if (!args.ContainsKey("wait"))
            {
                args["wait"] = "0";
            }
            // playse1's result decides whether reading goes on at once.
            bool willplay = playse1(args["storage"], args["wait"]);
            return willplay;
        }
        if (func2 == "playbgm")
        {
            playbgm(args["storage"]);
            return true;
        }
        if (func2 == "stopbgm")
        {
            stopbgm();
            return true;
        }
        if (func2 == "select")
        {
            List<string> list = new List<string>
            {
                args["text1"],
                args["text2"]
            };
            List<string> tempt = list;
            list = new List<string>
            {
                args["target1"],
                args["target2"],
            };
            List<string> tempd = list;
            showselect(tempt, tempd);
            return false;
        }
        if (func2 == "showstart")
        {
            showstart();
            return false;
        }
        if (func2 == "shownameedit")
        {
            shownameedit();
            return false;
        }
        if (func2 == "creat4cha")
        {
            creat4cha(true);
            return false;
        }
        if (func2 == "bg" || func2 == "showbg")
        {
            // Defaults: position (0,0) and a 0.8 s fade.
            if (!args.ContainsKey("x"))
            {
                args["x"] = "0";
            }
            if (!args.ContainsKey("y"))
            {
                args["y"] = "0";
            }
            if (!args.ContainsKey("time"))
            {
                args["time"] = "0.8";
            }
            // In the mode where sf["onmiao"] is "2", the time value comes from miao_time instead.
            string temppa = sf["time"];
            if (sf["onmiao"] == "2")
            {
                temppa = sf["miao_time"];
            }
            // Only these four backgrounds have an "_1" variant, used when the time value is "3" or
            // night=1. For example, storage=bg2 with time "3" loads "bg2_1".
            if (args["storage"] == "bg1" || args["storage"] == "bg2" || args["storage"] == "bg7" || args["storage"] == "bg10")
            {
                if (temppa == "3")
                {
                    args["storage"] = args["storage"] + "_1";
                }
                else if (args.ContainsKey("night") && args["night"] == "1")
                {
                    args["storage"] = args["storage"] + "_1";
                }
            }
            // page=back sets the background with showbgback and carries on without waiting.
            // Otherwise the fade calls readscript when it ends.
            if (args.ContainsKey("page") && args["page"] == "back")
            {
                showbgback(args["storage"], strtonumf(args["x"]), strtonumf(args["y"]));
                return true;
            }
            StartCoroutine(fadeinbg(args["storage"], "readscript", strtonumf(args["time"]), strtonumf(args["x"]), strtonumf(args["y"])));
            return false;
        }
        if (func2 == "disbg")
        {
            if (!args.ContainsKey("time"))
            {
                args["time"] = "0.8";
            }
            // page=back clears the background without waiting. The normal path resumes after the
            // fade.
            if (args.ContainsKey("page") && args["page"] == "back")
            {
                disbgback();
                return true;
            }
            StartCoroutine(fadeoutbg("readscript",strtonumf(args["time"])));
            return false;
        }
        if (func2 == "showtalk")
        {
            if (!args.ContainsKey("skip"))
            {
                args["skip"] = "";
            }
            showtalk(args["skip"]);
            return false;
        }
        if (func2 == "distalk")
        {
            distalk();
            return false;
        }
        if (func2 == "showname")
        {
            showname(args);
            return false;
        }
        if (func2 == "changeact")
        {
            changeact(strtonum(args["n"]));
            return true;
        }
        if (func2 == "changeface")
        {
            changeface(args);
            return true;
        }
        if (func2 == "showname0")
        {
            showname0(args);
            return false;
        }
        if (func2 == "disname")
        {
            disname(true);
            return false;
        }
        if (func2 == "showfg")
        {
            if (!args.ContainsKey("page"))
            {
                args["page"] = "fore";
            }
            if (!args.ContainsKey("move"))
            {
                args["move"] = "0";
            }
            StartCoroutine(showfg(args, "readscript"));
            return false;
        }
        if (func2 == "disfg")
        {
            // A back-page disfg has nothing to do here, so reading simply continues.
            if (args.ContainsKey("page") && args["page"] == "back")
            {
                return true;
            }
            if (!args.ContainsKey("move"))
            {
                args["move"] = "0";
            }
            StartCoroutine(disfg(args, "readscript"));
            return false;
        }
        if (func2 == "movefg")
        {
            StartCoroutine(movefg(args, "readscript"));
            return false;
        }
        if (func2 == "shake")
        {
            shake();
            return false;
        }
        // showblack takes no action and reading continues.
        if (func2 == "showblack")
        {
            return true;
        }
        if (func2 == "showchoose")
        {
            showchoose(args["text"], args["tar1"], args["tar0"],false);
            return false;
        }
        if (func2 == "tips")
        {
            string text = "";
            string nname = sf["cha" + tf["tempnum"] + "_name"];
            if (sf["onmiao"] == "2")
            {
                nname = sf["miao_cha_name"];
            }
            // num must be "0" or "1". Any other value shows an alert with empty text. The alert
            // resumes the script through readscript.
            if (args["num"] == "0")
            {
                text = nname + af["tips0"];
            }
            else if (args["num"] == "1")
            {
                text = nname + af["tips1"];
            }
            showalert(text, "readscript");
            return false;
        }
        if (func2 == "showitem")
        {
            showeitem(args["num"]);
            return false;
        }
        if (func2 == "endevent")
        {
            if (!args.ContainsKey("func"))
            {
                args["func"] = "";
            }
            if (!args.ContainsKey("pass"))
            {
                args["pass"] = "";
            }
            // pass=true continues the script right after the message. Otherwise reading waits.
            endevent(args["func"]);
            if (args["pass"] == "true")
            {
                return true;
            }
            return false;
        }
        if (func2 == "p")
        {
            chp();
            return false;
        }
        if (func2 == "r")
        {
            chr();
            return true;
        }
        if (func2 == "ftalk")
        {
            if (!args.ContainsKey("wait"))
            {
                args["wait"] = "1";
            }
            ftalk(args["text"], args["wait"]);
            return false;
        }
        if (func2 == "hnickname1")
        {
            string zzz = af["hnickname1"];
            showch(zzz);
            return true;
        }
        if (func2 == "hnickname2")
        {
            string xxx = sf["heroine_name"];
            showch(xxx);
            return true;
        }
        // Default is af["hnickname1"]; chara 12 switches to af["hnickname2"]. friende1 "2"
        // overrides both with the heroine's own name.
        if (func2 == "hnickname")
        {
            string zzz = af["hnickname1"];
            if (sf["cha" + tf["tempnum"] + "_chara"] == "12")
            {
                zzz = af["hnickname2"];
            }
            if (sf["cha" + tf["tempnum"] + "friende1"] == "2")
            {
                zzz = sf["heroine_name"];
            }
            showch(zzz);
            return true;
        }
        if (func2 == "cnickname1")
        {
            string zzz = sf["cha" + tf["tempnum"] + "_namel"] + af["cnickname1"];
            showch(zzz);
            return true;
        }
        // Default is the _namel value plus the af suffix. With friende1 "2", _namef is used, or
        // _namen when chara is 10 or more, and a one-character result gets the af prefix. chara 12
        // always ends with the plain _namen.
        if (func2 == "cnickname")
        {
            string zzz = sf["cha" + tf["tempnum"] + "_namel"] + af["cnickname1"];
            if (sf["cha" + tf["tempnum"] + "friende1"] == "2")
            {
                zzz = sf["cha" + tf["tempnum"] + "_namef"];
                if (strtonum(sf["cha" + tf["tempnum"] + "_chara"]) >= 10)
                {
                    zzz = sf["cha" + tf["tempnum"] + "_namen"];
                }
                if (zzz.Length == 1)
                {
                    zzz = af["cnicknamepre"] + zzz;
                }
            }
            if (strtonum(sf["cha" + tf["tempnum"] + "_chara"]) == 12)
            {
                zzz = sf["cha" + tf["tempnum"] + "_namen"];
            }
            showch(zzz);
            return true;
        }
        if (func2 == "cnickname2")
        {
            string zzz = sf["cha" + tf["tempnum"] + "_namel"] + af["cnickname2"];
            showch(zzz);
            return true;
        }
        if (func2 == "tro")
        {
            gettro(args["num"]);
            return true;
        }
        if (func2 == "checkmeet")
        {
            // Both thresholds are checked, so a meet count of 9 or more grants tro 39 and 40 in
            // the same step.
            int tempt = strtonum(sf["cha" + tf["tempnum"] + "_meet"]);
            if (tempt >= 2)
            {
                gettro("39");
            }
            if (tempt >= 9)
            {
                gettro("40");
            }
            return true;
        }
        // Fallback for commands that name a field: "cha_name" shows sf["cha" + tempnum + "_name"].
        // Substring throws for command names shorter than the length taken, here 3 and below 4.
        if (func2.Substring(0, 3) == "cha")
        {
            string ssss = sf["cha" + tf["tempnum"] + func2.Substring(3)];
            if (func2.Substring(3) == "_ah2")
            {
                // "_ah2" shows one entry of a list in af, chosen by the ah1 value and split on
                // "、". The stored ah2 value is the index.
                string[] ss2 = af["ah" + sf["cha" + tf["tempnum"] + "_ah1"]].Split('、');
                ssss = ss2[strtonum(sf["cha" + tf["tempnum"] + "_ah2"])];
            }
            // "_op" shows _opn. When _type is "1", it is prefixed by the same list entry used for
            // _ah2.
            if (func2.Substring(3) == "_op")
            {
                ssss = sf["cha" + tf["tempnum"] + "_opn"];
                if (sf["cha" + tf["tempnum"] + "_type"] == "1")
                {
                    string[] ss2 = af["ah" + sf["cha" + tf["tempnum"] + "_ah1"]].Split('、');
                    string lch = ss2[strtonum(sf["cha" + tf["tempnum"] + "_ah2"])];
                    ssss = lch + ssss;
                }
            }
            showch(ssss);
            return true;
        }
        // Same lookup as the "cha" prefix, but the character number comes from sf["vnum"] instead
        // of tf["tempnum"].
        if (func2.Substring(0, 4) == "vcha")
        {
            string ssss = sf["cha" + sf["vnum"] + func2.Substring(4)];
            showch(ssss);
            return true;
        }
        // Substring(4) also skips one separator character, so "var_gold" shows sf["gold"].
        if (func2.Substring(0, 3) == "var")
        {
            string ssss = sf[func2.Substring(4)];
            showch(ssss);
            return true;
        }
        // Unknown commands are ignored and reading continues.
        return true;
    }


    /// <summary>
    /// SendMessage uses Unity's default RequireReceiver option, so a name with no matching method
    /// reports an error.
    /// </summary>
    void endevent(string func)
    {
        if (func != "")
        {
            SendMessage(func);
        }
    }

    /// <summary>
    /// Lowers a CanvasGroup's alpha to 0 over time seconds while sliding it by (x, y). It then
    /// destroys the object when distit is true and calls func. Without a CanvasGroup, the animation
    /// is skipped, but the destroy and the callback still happen.
    /// </summary>
    public IEnumerator FadeOut(GameObject temp, float time, string func = "", float x = 0, float y = 0, bool distit = true, object funcp = null)
    {
        mylog("fadeout" + temp.name);
        int tempsc = 0;
        // The generation is recorded now. If a jump happens during the fade, the final readscript
        // call is ignored.
        if (func == "readscript")
        {
            tempsc = scriptnum;
        }
        CanvasGroup alpha = temp.GetComponent<CanvasGroup>();
        if (alpha)
        {
            alpha.interactable = false;
            RectTransform rr = temp.GetComponent<RectTransform>();
            float alltime = 0;
            float dx = rr.anchoredPosition.x + x;
            float dy = rr.anchoredPosition.y + y;
            // Each frame removes deltaTime/time of alpha. For time 0.3 at 60 fps, that is about
            // 0.056 per frame, so about 18 frames. The loop also ends when the elapsed time passes
            // time or the component is destroyed.
            while (alpha && alpha.alpha > 0)
            {
                alltime += Time.deltaTime;
                if (alltime > time)
                {
                    break;
                }
                if (x != 0)
                {
                    float tempp = rr.anchoredPosition.x + Time.deltaTime / time * x;
                    rr.anchoredPosition = new Vector2(tempp, rr.anchoredPosition.y);
                }
                if (y != 0)
                {
                    float tempp = rr.anchoredPosition.y + Time.deltaTime / time * y;
                    rr.anchoredPosition = new Vector2(rr.anchoredPosition.x, tempp);
                }
                alpha.alpha -= Time.deltaTime / time;
                if (alpha.alpha > 1)
                {
                    alpha.alpha = 1;
                }
                yield return null;
            }
            // An early break can leave alpha above 0 or the position short, so both are forced to
            // their end values: alpha 0 and start plus offset.
            if (rr)
            {
                rr.anchoredPosition = new Vector2(dx, dy);
                alpha.alpha = 0;
            }
        }
        mylog("fadeoutend");
        if (distit && temp)
        {
            Destroy(temp);
            // Unity carries out Destroy at the end of the frame. Waiting one frame means a
            // callback that searches by name no longer finds the object.
            yield return null;
        }
        if (func != "")
        {
            if (func == "readscript")
            {
                readscript(tempsc);
            }
            else
            {
                // When funcp is set, it is passed as the SendMessage argument.
                if (funcp != null)
                {
                   SendMessage(func,funcp);
                }
                else
                {
                    SendMessage(func);
                }
            }
        }
    }


    /// <summary>
    /// Raises a CanvasGroup from alpha 0 to 1 over time seconds while moving it by (x, y) to start
    /// plus offset. It then makes the group interactable and calls func, passing the object itself
    /// when sendclone is true.
    /// </summary>
    IEnumerator FadeIn(GameObject temp,float time,string func = "", float x = 0, float y = 0, bool sendclone = false)
    {
        mylog("fadein");
        int tempsc = 0;
        if (func == "readscript")
        {
            tempsc = scriptnum;
        }
        CanvasGroup alpha = temp.GetComponent<CanvasGroup>();
        if (alpha)
        {
            alpha.interactable = false;
            RectTransform rr = temp.GetComponent<RectTransform>();
            alpha.alpha = 0;
            // The target is the current position plus the offset. Each step is clamped so it does
            // not pass the target in the direction of motion.
            float dx = rr.anchoredPosition.x + x;
            float dy = rr.anchoredPosition.y + y;
            float alltime = 0;
            while (alpha && alpha.alpha < 1)
            {
                alltime += Time.deltaTime;
                if (alltime > time)
                {
                    break;
                }
                if (x != 0)
                {
                    float tempp = rr.anchoredPosition.x + Time.deltaTime / time * x;
                    if (x > 0 && tempp > dx)
                    {
                        tempp = dx;
                    }
                    if (x < 0 && tempp < dx)
                    {
                        tempp = dx;
                    }
                    rr.anchoredPosition = new Vector2(tempp, rr.anchoredPosition.y);
                }
                if (y != 0)
                {
                    float tempp = rr.anchoredPosition.y + Time.deltaTime / time * y;
                    if (y > 0 && tempp > dy)
                    {
                        tempp = dy;
                    }
                    if (y < 0 && tempp < dy)
                    {
                        tempp = dy;
                    }
                    rr.anchoredPosition = new Vector2(rr.anchoredPosition.x, tempp);
                }
                float temp0 = alpha.alpha + Time.deltaTime / time;
                if (temp0 > 1)
                {
                    temp0 = 1;
                }
                if (temp0 < 0)
                {
                    temp0 = 0;
                }
                alpha.alpha = temp0;
                yield return null;
            }
            // After the loop, the position and the full alpha are forced in case the time limit
            // cut it short.
            if (rr)
            {
                rr.anchoredPosition = new Vector2(dx, dy);
                alpha.alpha = 1;
            }
        }
        mylog("fadeinend");
        if (alpha)
        {
            alpha.interactable = true;
        }
        if (func != "")
        {
            if (func == "readscript")
            {
                readscript(tempsc);
            }
            else if(sendclone)
            {
                SendMessage(func,temp);
            }
            else
            {
                SendMessage(func);
            }
        }
    }

    /// <summary>
    /// Slides a CanvasGroup object by (x, y) over time seconds without touching alpha, then calls
    /// func. Without a CanvasGroup nothing moves, but func is still called.
    /// </summary>
    IEnumerator FadeMove(GameObject temp, float time, string func, float x = 0, float y = 0)
    {
        int tempsc = 0;
        if (func == "readscript")
        {
            tempsc = scriptnum;
        }
        mylog("fademove");
        CanvasGroup alpha = temp.GetComponent<CanvasGroup>();
        if (alpha)
        {
            alpha.interactable = false;
            RectTransform rr = temp.GetComponent<RectTransform>();
            float dx = rr.anchoredPosition.x + x;
            float dy = rr.anchoredPosition.y + y;
            bool cando = true;
            float alltime = 0;
            // Ends when any moving axis reaches its target, when time elapses or when the
            // transform is gone. With x and y both 0, it just waits time seconds.
            while (cando && rr)
            {
                alltime += Time.deltaTime;
                if (alltime > time)
                {
                    break;
                }
                float ddxx = rr.anchoredPosition.x;
                float ddyy = rr.anchoredPosition.y;
                if (x != 0)
                {
                    ddxx = rr.anchoredPosition.x + Time.deltaTime / time * x;
                    if (x > 0 && ddxx > dx)
                    {
                        ddxx = dx;
                        cando = false;
                    }
                    if (x < 0 && ddxx < dx)
                    {
                        ddxx = dx;
                        cando = false;
                    }
                }
                if (y != 0)
                {
                    ddyy = rr.anchoredPosition.y + Time.deltaTime / time * y;
                    if (y > 0 && ddyy > dy)
                    {
                        ddyy = dy;
                        cando = false;
                    }
                    if (y < 0 && ddyy < dy)
                    {
                        ddyy = dy;
                        cando = false;
                    }
                }
                rr.anchoredPosition = new Vector2(ddxx, ddyy);
                yield return null;
            }
            // The final position is set exactly, since the last clamped step may have stopped one
            // axis early.
            if (rr)
            {
                rr.anchoredPosition = new Vector2(dx, dy);
            }
        }
        mylog("fademoveend");
        if (alpha)
        {
            alpha.interactable = true;
        }
        if (func != "")
        {
            if (func == "readscript")
            {
                readscript(tempsc);
            }
            else
            {
                SendMessage(func);
            }
        }
    }

    /// <summary>
    /// Sprite version of FadeOut: lowers SpriteRenderer alpha while moving the transform by (x, y).
    /// It destroys the object unless keep is true, then calls func.
    /// </summary>
    IEnumerator spriteFadeOut(GameObject temp, float time, string func,float x = 0, float y = 0, bool keep = false)
    {
        int tempsc = 0;
        if (func == "readscript")
        {
            tempsc = scriptnum;
        }
        mylog("spritefadeout");
        SpriteRenderer alpha = temp.GetComponent<SpriteRenderer>();
        if (alpha)
        {
            float alltime = 0;
            Transform rr = temp.GetComponent<Transform>();
            // Unlike the UI fade, there is no final snap, so after an early break alpha and
            // position stay where the last frame left them.
            while (alpha && alpha.color.a > 0)
            {
                alltime += Time.deltaTime;
                if (alltime > time)
                {
                    break;
                }
                if (x != 0)
                {
                    float tempp = rr.localPosition.x + Time.deltaTime / time * x;
                    rr.localPosition = new Vector3(tempp, rr.localPosition.y,rr.localPosition.z);
                }
                if (y != 0)
                {
                    float tempp = rr.localPosition.y + Time.deltaTime / time * y;
                    rr.localPosition = new Vector3(rr.localPosition.x, tempp,rr.localPosition.z);
                }
                float temp0 = alpha.color.a - Time.deltaTime / time;
                if (temp0 < 0)
                {
                    temp0 = 0;
                }
                if (temp0 > 1)
                {
                    temp0 = 1;
                }
                alpha.color = new Color(alpha.color.r, alpha.color.g, alpha.color.b, temp0);
                yield return null;
            }
        }
        mylog("spritefadeoutfin");
        // No frame passes between Destroy and the callback here, so the callback runs while the
        // object still exists.
        if (!keep)
        {
            Destroy(temp);
        }
        if (func != "")
        {
            if (func == "readscript")
            {
                readscript(tempsc);
            }
            else
            {
                SendMessage(func);
            }
        }
    }

    /// <summary>
    /// Sprite version of FadeIn: starts at alpha 0, fades to 1 while moving by (x, y), then snaps
    /// to full alpha and to start plus offset. funcp, when not empty, is passed as the SendMessage
    /// argument.
    /// </summary>
    IEnumerator spriteFadeIn(GameObject temp, float time, string func, string funcp = "", float x = 0, float y = 0)
    {
        int tempsc = 0;
        if (func == "readscript")
        {
            tempsc = scriptnum;
        }
        mylog("spritefadein");
        SpriteRenderer alpha = temp.GetComponent<SpriteRenderer>();
        if (alpha)
        {
            float alltime = 0;
            Transform rr = temp.GetComponent<Transform>();
            float py = rr.localPosition.y + y;
            float px = rr.localPosition.x + x;
            alpha.color = new Color(alpha.color.r, alpha.color.g, alpha.color.b, 0);
            while (alpha && alpha.color.a < 1)
            {
                alltime += Time.deltaTime;
                if (alltime > time)
                {
                    break;
                }
                if (x != 0)
                {
                    float tempp = rr.localPosition.x + Time.deltaTime / time * x;
                    rr.localPosition = new Vector3(tempp, rr.localPosition.y, rr.localPosition.z);
                }
                if (y != 0)
                {
                    float tempp = rr.localPosition.y + Time.deltaTime / time * y;
                    rr.localPosition = new Vector3(rr.localPosition.x, tempp, rr.localPosition.z);
                }
                float temp0 = alpha.color.a + Time.deltaTime / time;
                if (temp0 > 1)
                {
                    temp0 = 1;
                }
                if (temp0 < 0)
                {
                    temp0 = 0;
                }
                alpha.color = new Color(alpha.color.r, alpha.color.g, alpha.color.b, temp0);
                yield return null;
            }
            if (rr)
            {
                rr.localPosition = new Vector3(px, py, rr.localPosition.z);
                alpha.color = new Color(alpha.color.r, alpha.color.g, alpha.color.b, 1);
            }
        }
        mylog("spritefadeinend");
        // Any object named tempbg is destroyed once the fade finishes, before func runs.
        if (GameObject.Find("tempbg"))
        {
            Destroy(GameObject.Find("tempbg"));
        }
        if (func != "")
        {
            if (func == "readscript")
            {
                readscript(tempsc);
            }
            else
            {
                if (funcp != "")
                {
                    SendMessage(func, funcp);
                }
                else
                {
                    SendMessage(func);
                }
            }
        }
    }

    /// <summary>
    /// Moves a transform by (x, y) over time seconds, clamping each axis at its target. It ends at
    /// the target even if the time limit is reached first. func is not called.
    /// </summary>
    IEnumerator spriteMoveBy(GameObject bg, float time, string func, float x = 0, float y = 0)
    {
        Transform ss = bg.GetComponent<Transform>();
        float ax = x + ss.localPosition.x;
        float ay = y + ss.localPosition.y;
        float alltime = 0;
        // With x and y both 0, the loop never runs, because the position already equals the
        // target.
        while (ss.localPosition.x != ax || ss.localPosition.y != ay)
        {
            alltime += Time.deltaTime;
            if (alltime > time)
            {
                break;
            }
            if (x != 0)
            {
                float dd = ss.localPosition.x + Time.deltaTime / time * x;
                if (x > 0 && dd > ax)
                {
                    dd = ax;
                }
                if (x < 0 && dd < ax)
                {
                    dd = ax;
                }
                ss.localPosition = new Vector3(dd, ss.localPosition.y, ss.localPosition.z);
            }
            if (y != 0)
            {
                float dd = ss.localPosition.y + Time.deltaTime / time * y;
                if (y > 0 && dd > ay)
                {
                    dd = ay;
                }
                if (y < 0 && dd < ay)
                {
                    dd = ay;
                }
                ss.localPosition = new Vector3(ss.localPosition.x, dd, ss.localPosition.z);
            }
            yield return null;
        }
        ss.localPosition = new Vector3(ax, ay, ss.localPosition.z);
        yield break;
    }
}
