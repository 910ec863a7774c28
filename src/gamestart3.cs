/*
 * Runs the end-of-round event flow and several UI panels of the gamestart component, keeping game
 * state as strings in the sf, tf and af dictionaries. checkdayend starts a coroutine that checks
 * event keys in a fixed priority order. The coroutine steps the round time back while events are
 * read and restores it before the later checks. It then passes one event to readks and jumpscript,
 * or shows the stat summary, the main screen or a room script. Server calls go through getpost,
 * which receives the next-step methods as name strings rather than calls. The rest builds the
 * trophy toast, the keep-box selection panel and the shop list, each from a prefab loaded with
 * myload and parented under myui.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public partial class gamestart : MonoBehaviour
{
    private void addtime0()
    {
        // Sends addtime.php with the body already stored in tf["tempitem"]; addtime1 and this
        // method's own name are handed to getpost as strings and not called directly.
        StartCoroutine(getpost("addtime.php", true, "addtime1", "addtime0", "error_to_start", string.Empty, tf["tempitem"]));
    }

    private void addtime1()
    {
        mylog("addtime1");
        // Clearing checkdayendev first makes the coroutine skip its desf replay branch and start
        // at the contact events; any key left here would be replayed through desf.
        checkdayendev = string.Empty;
        checkdayend();
    }

    private void setinroom0()
    {
        // With inroom not "1", the last branch of checkdayend1 goes to showmain instead of
        // reloading the room script.
        sf["inroom"] = "0";
    }

    private void subtime()//跳過事件
    {
        // The flag allows only one step back at a time; adtime steps forward and clears it, so
        // subtime and adtime work as a pair.
        if (tf["subtime"] == "1")
        {
            return;
        }
        tf["subtime"] = "1";//防止事件重複切換導致切換兩次

        //座標跳離開場時 如果只是回首頁跳事件再進來會雙重跳過事件
        //因此必需在離開場景時也判斷一次 不只是進來主要場景

        int tempnum = strtonum(sf["time"]);
        // miao_time is used when onmiao is "2", and time otherwise; the same test picks which key
        // gets the new value.
        if(sf["onmiao"] == "2")//1:大谷翔平  2:妙手仔
        {
            tempnum = strtonum(sf["miao_time"]);
        }

        // Counts down through 3, 2 and 1: 2 becomes 1, and 1 becomes 0, which wraps to 3; any
        // value below 1 also ends at 3.
        tempnum--;
        if (tempnum < 1)
        {
            tempnum = 3;
        }

        if (sf["onmiao"] != "2")
        {
            sf["time"] = numtostr(tempnum);
        }
        else
        {
            sf["miao_time"] = numtostr(tempnum);
        }
    }

    private void adtime()//恢復經過的時間(如果沒經過就不作用)
    {
        // Only undoes a step made by subtime; when the flag isn't "1", nothing changes, so a
        // second call has no effect.
        if (tf["subtime"] != "1")
        {
            return;
        }
        tf["subtime"] = "0";//恢復經過的時間 以防離開場景時跳過時間

        int tempnum = strtonum(sf["time"]);
        if (sf["onmiao"] == "2")//1:大谷翔平  2:妙手仔
        {
            tempnum = strtonum(sf["miao_time"]);
        }

        // Mirrors subtime: 3 becomes 4, which wraps to 1, so subtime followed by adtime returns
        // any value from 1 to 3 to where it started, e.g. 1 → 3 → 1.
        tempnum++;
        if (tempnum > 3)
        {
            tempnum = 1;
        }

        if(sf["onmiao"] != "2")
        {
            sf["time"] = numtostr(tempnum);
        }
        else
        {
            sf["miao_time"] = numtostr(tempnum);
        }
    }

    /* 事件判斷函數 */
    private void checkdayend()//結束該回合後檢查
    {
        // Wraps the coroutine so it can start from a plain call, as in addtime1, or by name, as
        // dissmr passes it to FadeOut.
        StartCoroutine(checkdayend1());
    }

    /// <summary>
    /// Dispatches at most one new event per run and ends with yield break right after it;
    /// checkdayendev holds the key being checked at each step, and that key is what a later run
    /// replays through desf.
    /// </summary>
    private IEnumerator checkdayend1()
    {
        //因為該回合的回合數2(結束聯絡)會在這一邊給換了時間
        //因此先判斷聯絡人贈禮事件在修改時間 再判斷結束聯絡的時間 以上的所有問題都要再切換場景時修復時間
        //但後來發現切換場景時修復時間會造成一個英文語言的bug 再加上其實只要重設成原本一進來的時間

        int time = strtonum(sf["time"]);//下面會把時間減掉1

        // A key left in checkdayendev is loaded as tf["desf"] and run through desf. The loop then
        // polls ongetpost once per frame until that request is done, before any other check.
        if (checkdayendev != string.Empty)//如果是前章結束事件
        {
            tf["desf"] = checkdayendev;//把上一次的事件設為des事件讀取進來
            desf();

            while (ongetpost)
            {
                yield return null;
            }
        }

        // From here the time is stepped back. Branches that return before adtime leave
        // tf["subtime"] at "1", so the time stays back until adtime runs on a later pass.
        subtime();//先讀取事件在扣掉時間 因此寫在這邊 已經過的時間要跳過

        //先讀取聯絡人的事件
        for (int i = 0; i <= 1; i++)
        {
            // The order is cha1 to cha3 with dayevent0, then cha1 to cha3 with dayevent1. Every
            // dayevent0 outranks every dayevent1, and only the dayevent1 round switches music to
            // bgm9.
            for (int j = 1; j <= 3; j++)
            {
                checkdayendev = "cha" + j + "_dayevent" + i;

                if (sf[checkdayendev] != string.Empty)
                {
                    if(i != 0)
                    {
                        playbgm("bgm9");
                    }

                    mylog(checkdayendev);
                    // tf["tempnum"] carries the contact number j, 1 to 3, for the script that
                    // readks loads.
                    tf["tempnum"] = numtostr(j);

                    bool tempbo = true;
                    if (sf[checkdayendev + "skip"] == "2")
                    {
                        tempbo = false;//如果是這次才獲得的事件代表他剛出現就應該要跳過 但是如果讀取時間變為這次開始就不會跳過事件 因此要這樣判斷

                        //但還有一個問題是如果我最後一次獲得的事件是這次跳過事件
                        //那就會在跳過事件後又自動觸發 因此跳過後把他重置
                    }
                    readks(sf[checkdayendev], tempbo);
                    // The skip marker is cleared whether or not it was "2", so a false flag
                    // affects this one read only.
                    sf[checkdayendev + "skip"] = string.Empty;

                    // Every event branch jumps with an empty label; only the room branches at the
                    // end pass a named label.
                    jumpscript(string.Empty);
                    yield break;
                }
            }
        }

        /*如果遊戲當中有其他的結束事件*/
        //再來是結束事件 妙手仔的月之文會優先觸發
        checkdayendev = "event_send";//妙手仔寄給自己的信
        // event_send and then dayeventp are checked before adtime, so they are read while the time
        // is still stepped back.
        if (sf[checkdayendev] != string.Empty)
        {
            playbgm("bgm9");

            readks(sf[checkdayendev], true);
            jumpscript(string.Empty);
            yield break;
        }

        /*如果遊戲當中有其他的結束事件*/

        //再來是結束事件
        checkdayendev = "dayeventp";//接到一堆妙手仔的電話
        if (sf[checkdayendev] != string.Empty)
        {
            playbgm("bgm9");

            readks(sf[checkdayendev], true);
            jumpscript(string.Empty);
            yield break;
        }

        //在來是回合結束的時間地點聯絡 因此在這邊讀取新的回合時間
        //但時間不能套用到其他角色 因此全部都讀取完再來更新時間
        adtime();//恢復被跳過的時間 這樣才不會切換新事件場景後又一次跳到下一回合 以為自己跳兩次

        //再來是回合結束時前章需要顯示SMR的數值顯示
        checkdayendev = "day_showsmr";
        // Only the exact value "2" shows the summary. Music stops here instead of switching to
        // bgm9, and dismissing the summary leads back to checkdayend through dissmr.
        if (sf[checkdayendev] == "2")
        {
            mylog(sf[checkdayendev]);

            stopbgm();
            showsmr();
            yield break;
        }
        //再來是結束事件 
        checkdayendev = "event_end";
        if (sf[checkdayendev] != string.Empty)
        {
            playbgm("bgm9");
            readks(sf[checkdayendev], true);
            jumpscript(string.Empty);
            yield break;
        }

        //再來是結束事件必要事件 
        checkdayendev = "dayevent";
        // dayevent ranks below event_end; both are read after the time has been restored.
        if (sf[checkdayendev] != string.Empty)
        {
            playbgm("bgm9");
            readks(sf[checkdayendev], true);

            jumpscript(string.Empty);
            yield break;
        }

        //因為每次更新時間完後都會再來判斷 因此可能會同時判斷到刪除在更新下次時間時會再次被刪掉 因此移到最後判斷
        //再來是聯絡人的 月之文(教學文)
        for (int i = 1; i <= 3; i++)
        {
            // cha1 to cha3 with dayevent2 are checked last among the events, with the same
            // skip-marker rule as the first loop.
            checkdayendev = "cha" + i + "_dayevent2";

            if (sf[checkdayendev] != string.Empty)
            {
                playbgm("bgm9");
                mylog(checkdayendev);
                tf["tempnum"] = numtostr(i);

                bool tempbo = true;
                if (sf[checkdayendev + "skip"] == "2")
                {
                    tempbo = false;//如果是這次才獲得的事件代表他剛出現就應該要跳過 但是如果讀取時間變為這次開始就不會跳過事件 因此要這樣判斷

                    //但還有一個問題是如果我最後一次獲得的事件是這次跳過事件
                    //那就會在跳過事件後又自動觸發 因此跳過後把他重置
                }
                readks(sf[checkdayendev], tempbo);
                sf[checkdayendev + "skip"] = string.Empty;

                jumpscript(string.Empty);
                yield break;
            }
        }

        /*確認有無結束任務失敗片段 優先權應該最高*/
        //判斷結束一回合是否已還有其他 事件 因此要為移到最後判斷
        if (sf["inroom"] != "1" || sf["tempnum"] == "0" || sf["tempnum"] == string.Empty || tf["tempnum"] == "0" || tf["tempnum"] == string.Empty)
        {
            showmain();
        }
        else
        {
            // sf["tempnum"] "4" picks a poet label, with poetend1 "2" choosing *intoroom_poet1;
            // any other number uses *intoroom.
            if(sf["tempnum"] == "4")
            {
                readks(sf["event"], true);

                if(sf["poetend1"] == "2")
                {
                    jumpscript("*intoroom_poet1");
                }
                else
                {
                    jumpscript("*intoroom_poet");
                }
            }
            else
            {
                readks(sf["event"], true);
                jumpscript("*intoroom");
            }
        }
    }

    /* 事件特殊效果可能的函數放在這裡 */
    private void showsmr()
    {
        // The panel is given the name ui_smr, which showsmr1 and dissmr later use with
        // GameObject.Find to reach it.
        GameObject clone1 = (GameObject)Instantiate(myload("ui/ui_smr", typeof(GameObject)));
        clone1.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform c1 = clone1.GetComponent<RectTransform>();

        // Scale follows the screen aspect, width over height: 2 or more gives 0.9, below 1.4 gives
        // 0.83, and anything else gives 1. For example, 16:9 (about 1.78) stays at 1 and 4:3
        // (about 1.33) gets 0.83.
        float tempnum = 1f;
        if(Camera.main.aspect >= 2f)
        {
            tempnum = 0.9f;
        }
        if (Camera.main.aspect < 1.4)
        {
            tempnum = 0.83f;
        }
        c1.localScale = new Vector3(tempnum, tempnum, 1f);
        c1.localPosition = new Vector3(0f, 0f, 0f);
        c1.offsetMax = new Vector2(0, 0);
        c1.offsetMin = new Vector2(0, 0);
        clone1.name = "ui_smr";

        // Slot Image{i} follows the position in the rechaarr list, while the stat keys use the
        // character number j read from it, so the list order decides which slot shows which
        // character.
        List<int> tempchaarr = rechaarr();

        for (int i = 0; i < tempchaarr.Count; i++)
        {
            int j = tempchaarr[i];
            GameObject clone3 = clone1.transform.Find("Image" + i).gameObject;
            string tempname = sf["cha" + j + "_name"];

            // Name suffix from the last action: 6 with changerank "1" adds act6_1. 3, 4 or 12 with
            // changerank "1" add that action's text plus act3_1. 16 adds act16, temp15 and act16_1
            // whatever changerank is. Any other case adds only that action's text.
            if (sf["cha" + j + "_lastact"] == "6" && sf["cha" + j + "_changerank"] == "1")
            {
                tempname += af["act6_1"];
            }
            else if((sf["cha" + j + "_lastact"] == "3" || sf["cha" + j + "_lastact"] == "4" || sf["cha" + j + "_lastact"] == "12") && sf["cha" + j + "_changerank"] == "1")
            {
                tempname += af["act" + sf["cha" + j + "_lastact"]] + af["act3_1"];
            }
            else if(sf["cha" + j + "_lastact"] == "16")
            {
                tempname += af["act16"] + sf["temp15"] + af["act16_1"];
            }
            else
            {
                tempname += af["act" + sf["cha" + j + "_lastact"]];
            }

            settext(clone3.transform.Find("Text0").gameObject.GetComponent<Text>(), tempname);

            //重置顯示
            tf["lastn1"] = sf["cha" + j + "_lastfame"];
            // The before and after values of six stats go into tf as lastn1 to lastn6 and n1 to
            // n6, so the loop below can look them up by stat number.
            tf["lastn2"] = sf["cha" + j + "_lastcommu"];
            tf["lastn3"] = sf["cha" + j + "_lastknowledge"];
            tf["lastn4"] = sf["cha" + j + "_lasttired"];
            tf["lastn5"] = sf["cha" + j + "_lastmoney"];
            tf["lastn6"] = sf["cha" + j + "_lastenyi"];

            tf["n1"] = sf["cha" + j + "_fame"];
            tf["n2"] = sf["cha" + j + "_commu"];
            tf["n3"] = sf["cha" + j + "_knowledge"];
            tf["n4"] = sf["cha" + j + "_tired"];
            tf["n5"] = sf["cha" + j + "_money"];
            tf["n6"] = sf["cha" + j + "_enyi"];

            for (int k = 1; k <= 3; k++)
            {
                tempname = string.Empty;
                // Up to three changed stats are shown. cha{j}_change{k}name holds a stat number
                // that picks the tag and the lastn/n pair; for example, "2" with 10 before and 8
                // after shows af["tag2"] followed by "10→ 8".
                if (sf["cha" + j + "_change" + k + "name"] != string.Empty)
                {
                    string tempme = sf["cha" + j + "_change" + k + "name"];
                    tempname = (af["tag" + tempme] + " " + tf["lastn" + tempme] + "→ " + tf["n" + tempme]);
                    settext(clone3.transform.Find("Text" + k).gameObject.GetComponent<Text>(), tempname);

                    //比較大小 
                    int aa = strtonum(tf["lastn" + tempme]);
                    int bb = strtonum(tf["n" + tempme]);

                    // boo is true for a fall in any stat except 4, where a rise sets it. Stat 2
                    // going from 10 to 8 and stat 4 going from 3 to 5 both get FFBDBD; equal
                    // values get FBFFB8.
                    bool boo = false;
                    if (tempme == "4")//勞累度變動剛好相反
                    {
                        if(aa < bb)
                        {
                            boo = true;
                        }
                    }
                    else
                    {
                        if(aa > bb)
                        {
                            boo = true;
                        }
                    }

                    if(boo)//+ FFBDBD
                    {
                        clone3.transform.Find("Text" + k).gameObject.GetComponent<Text>().color = new Color32(255, 189, 189, 255);
                    }
                    else//+ FBFFB8
                    {
                        clone3.transform.Find("Text" + k).gameObject.GetComponent<Text>().color = new Color32(251, 255, 184, 255);
                    }
                }
                else
                {
                    // Change slots with no stat named get empty text.
                    settext(clone3.transform.Find("Text" + k).gameObject.GetComponent<Text>(), string.Empty);
                }
            }
        }

        // All slot text and colours are set before the fade-in coroutine starts.
        StartCoroutine(showsmr1());
    }

    private IEnumerator showsmr1()//顯示背景
    {
        // Finds the panel through the name ui_smr given in showsmr, and rebuilds the same
        // character list to know how many slots to fade.
        GameObject clone = GameObject.Find("ui_smr");
        List<int> tempchaarr = rechaarr();

        for (int i = 0; i < tempchaarr.Count; i++)
        {
            // Slots fade in one after another, 0.3 s apart, with a further 0.3 s at the end. With
            // three characters, the screentouch button appears after 1.2 s, so the panel can't be
            // dismissed earlier.
            StartCoroutine(FadeIn(clone.transform.Find("Image" + i).gameObject, 0.3f));
            yield return new WaitForSeconds(0.3f);
        }
        yield return new WaitForSeconds(0.3f);

        GameObject clone1 = (GameObject)Instantiate(myload("ui/screentouch", typeof(GameObject)));
        clone1.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform c1 = clone1.GetComponent<RectTransform>();
        // The overlay button gets zero offsets and a zero position, and any click on it calls
        // dissmr.
        c1.anchoredPosition = new Vector3(0, 0, 0);
        c1.offsetMin = new Vector2(0, 0);
        c1.offsetMax = new Vector2(0, 0);
        clone1.transform.localPosition = new Vector3(0, 0, 0);
        clone1.transform.localScale = new Vector3(1, 1, 1);
        clone1.name = "screentouch";

        Button tempbut1 = clone1.GetComponent<Button>();
        tempbut1.onClick.AddListener(delegate {
            dissmr();

        });
    }

    private void dissmr()
    {
        // The overlay is destroyed first, then the panel fades out with checkdayend passed to
        // FadeOut by name.
        Destroy(GameObject.Find("screentouch"));
        StartCoroutine(FadeOut(GameObject.Find("ui_smr"), 0.3f, "checkdayend"));
    }

    /* =========現在本來在首頁的部分現在移到對話場景======= */
    private void changeact1()
    {
        // changeact1 to changeact12 only call changeact with a fixed number, giving each action
        // its own parameterless method.
        changeact(1);
    }

    private void changeact2()
    {
        changeact(2);
    }

    private void changeact3()
    {
        changeact(3);
    }

    private void changeact4()
    {
        changeact(4);
    }

    private void changeact5()
    {
        changeact(5);
    }

    private void changeact6()
    {
        changeact(6);
    }

    private void changeact7()
    {
        changeact(7);
    }

    private void changeact8()
    {
        changeact(8);
    }

    private void changeact9()
    {
        changeact(9);
    }

    private void changeact10()
    {
        changeact(10);
    }

    private void changeact11()
    {
        changeact(11);
    }

    private void changeact12()
    {
        changeact(12);
    }

    private void changeact(int num)
    {
        // Builds the request body by string concatenation: tempnum goes in unquoted and the action
        // quoted, so tempnum "2" with action 5 gives {"tempnum":2,"act":"5"}.
        tf["tempitem"] = "{\"tempnum\":" + tf["tempnum"] + ",\"act\":\"" + num + "\"}";
        changeact0();
    }

    private void changeact0()
    {
        // No next-step name is given here, only this method's own name and error_to_start.
        StartCoroutine(getpost("changeact.php", true, string.Empty, "changeact0", "error_to_start", string.Empty, tf["tempitem"]));
    }

    private void gettro(string num)
    {
        mylog("gettro" + num);
        // A trophy is requested only while tro{num} is neither "2" nor "1". tempitem1 keeps the
        // number so that gettro2 can find its text after the request.
        if((sf["tro"+ num] != "2") && (sf["tro" + num] != "1"))
        {
            // b is inserted unquoted, so num must be numeric text for the body to be valid JSON;
            // la carries mylanguage.
            tf["tempitem"] = "{\"b\":" + num + ",\"la\":\"" + mylanguage + "\"}";
            tf["tempitem1"] = num;
            gettro1();
        }
    }

    private void gettro1()
    {
        mylog("gettro1");
        // gettro2 is named as the next step, and no error step is given.
        StartCoroutine(getpost("gettro.php", true, "gettro2", "gettro1", string.Empty, string.Empty, tf["tempitem"], true));
    }

    private void gettro2()
    {
        mylog("gettro2");
        // If af has no text for this trophy, nothing is shown and only the number is logged.
        if(af["tro" + tf["tempitem1"]] == string.Empty)
        {
            mylog(tf["tempitem1"]);
            return;
        }

        GameObject clone1 = (GameObject)Instantiate(myload("ui/ui_tro", typeof(GameObject)));
        clone1.transform.SetParent(myui.transform);
        // The toast sits at (-380, 85) under myui. FadeIn gets offsets 0 and -170 and names
        // gettro3, and gettro4 later fades out with the opposite offset, 170.
        clone1.GetComponent<RectTransform>().anchoredPosition = new Vector2(-380f, 85f);
        clone1.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
        Resources.UnloadUnusedAssets();
        clone1.name = "ui_tro";

        settext(clone1.transform.Find("Text").gameObject.GetComponent<Text>(), af["gettro"] + af["tro" + tf["tempitem1"]]);

        StartCoroutine(FadeIn(clone1, 0.4f, "gettro3", 0f, -170f, true));
    }

    private void gettro3(GameObject clone)
    {
        mylog("gettro3");
        // The toast stays for 3 seconds through waittime0, which names gettro4 and passes the same
        // object on.
        StartCoroutine(waittime0(3f, "gettro4", clone));
    }

    private void gettro4(GameObject clone = null)
    {
        mylog("gettro4");
        // Unity's bool test on a GameObject is also false for a destroyed object, so an object
        // that is null or already gone is skipped.
        if (clone)
        {
            StartCoroutine(FadeOut(clone, 0.4f, string.Empty, 0f, 170f));
        }
    }

    private void end1()
    {
        // end1 through endlu2 each post to their own script, and all eight name recokeep as the
        // step after the request.
        StartCoroutine(getpost("end1.php", true, "recokeep", "end1", "error_to_start"));
    }

    private void end2()
    {
        StartCoroutine(getpost("end2.php", true, "recokeep", "end2", "error_to_start"));
    }

    private void endzk1()
    {
        StartCoroutine(getpost("endzk1.php", true, "recokeep", "endzk1", "error_to_start"));
    }

    private void endzk2()
    {
        StartCoroutine(getpost("endzk2.php", true, "recokeep", "endzk2", "error_to_start"));
    }

    private void endpoet1()
    {
        StartCoroutine(getpost("endpoet1.php", true, "recokeep", "endpoet1", "error_to_start"));
    }

    private void endpoet2()
    {
        StartCoroutine(getpost("endpoet2.php", true, "recokeep", "endpoet2", "error_to_start"));
    }

    private void endlu1()
    {
        StartCoroutine(getpost("endlu1.php", true, "recokeep", "endlu1", "error_to_start"));
    }

    private void endlu2()
    {
        StartCoroutine(getpost("endlu2.php", true, "recokeep", "endlu2", "error_to_start"));
    }

    private void recokeep()
    {
        // Builds the keep panel with item and box counters, up to three character buttons, and
        // back and enter buttons.
        GameObject clone1 = (GameObject)Instantiate(myload("ui/ui_recokeep", typeof(GameObject)));
        clone1.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();

        RectTransform c1 = clone1.GetComponent<RectTransform>();
        clone1.transform.localPosition = new Vector3(0, 0, 0);
        clone1.transform.localScale = new Vector3(1, 1, 1);

        c1.anchoredPosition = new Vector3(0, 0, 0);
        c1.offsetMin = new Vector2(0, 0);
        c1.offsetMax = new Vector2(0, 0);
        clone1.name = "ui_recokeep";

        // An empty item3_3 is shown as 0; clickreco uses the same rule.
        string tempstr = sf["item3_3"];
        if (tempstr == string.Empty)
        {
            tempstr = "0";
        }
        settext(clone1.transform.Find("Image/Text").gameObject.GetComponent<Text>(), af["ui_recokeep"] + tempstr);
        // The box line shows the kept count from getkeepnum against keepbox, e.g. 4/5.
        settext(clone1.transform.Find("Image/Text1").gameObject.GetComponent<Text>(), af["ui_recokeep1"] + getkeepnum() + "/" + sf["keepbox"]);
        settext(clone1.transform.Find("Image/Button/Text").gameObject.GetComponent<Text>(), af["ui_recokeep_bt"]);

        settext(clone1.transform.Find("backbt/Text").gameObject.GetComponent<Text>(), af["ui_cancel"]);
        settext(clone1.transform.Find("enterbt/Text").gameObject.GetComponent<Text>(), af["ui_enter"]);

        Button tempbut1 = clone1.transform.Find("Image/Button").gameObject.GetComponent<Button>();
        // RemoveAllListeners before AddListener leaves a single handler on each button.
        tempbut1.onClick.RemoveAllListeners();
        tempbut1.onClick.AddListener(delegate {
            playse1("page", "0");
            showshopend();

        });

        tempbut1 = clone1.transform.Find("backbt").gameObject.GetComponent<Button>();
        tempbut1.onClick.RemoveAllListeners();
        tempbut1.onClick.AddListener(delegate {
            playse1("page", "0");
            // The back button asks through showchoose and passes disrecokeep by name.
            showchoose(af["alert_askrecokeep"], "disrecokeep", string.Empty, true);
        });

        tempbut1 = clone1.transform.Find("enterbt").gameObject.GetComponent<Button>();
        // Enter starts disabled; clickreco enables it once a character is picked.
        tempbut1.interactable = false;
        tempbut1.onClick.RemoveAllListeners();
        tempbut1.onClick.AddListener(delegate {
            playse1("page", "0");
            enterrecokeep();
        });

        if (sf["event_reco"] == string.Empty)
        {
            // An empty event_reco defaults to all three characters. The list is split on "、", so
            // "1、3" keeps buttons 1 and 3 and destroys button 2.
            sf["event_reco"] = "1、2、3";
        }

        string[] reco_chaarr = Regex.Split(sf["event_reco"], "、", RegexOptions.IgnoreCase);

        for (int i = 1; i <= 3; i++)
        {
            GameObject clone = clone1.transform.Find("ui_mainbt" + i).gameObject;

            bool bo = false;
            for (int j = 0; j < reco_chaarr.Length; j++)
            {
                if (reco_chaarr[j] == numtostr(i))
                {
                    bo = true;
                    break;
                }
            }

            if (!bo)
            {
                Destroy(clone);
            }
            else
            {
                clone.transform.Find("mask/Image").GetComponent<Image>().sprite = getchas("cha" + i);

                RectTransform tempRT = clone.transform.Find("mask/Image").GetComponent<RectTransform>();
                // Worked example: height 1.2 gives (-1.2 - 1.2) / 1.5 = -1.6, times 121 is -193.6,
                // plus 54 is -139.6, so y becomes 139.6.
                float aaa = -(54 + 121f * ((-strtonumf(sf["cha" + i + "_height"]) - 1.2f) / 1.5f));
                tempRT.anchoredPosition = new Vector2(4, aaa);
                clone.transform.Find("mask/Image").GetComponent<Image>().SetNativeSize();
                clone.transform.Find("mask/Image").GetComponent<RectTransform>().localScale = new Vector3(1.3f, 1.3f, 1f);

                settext(clone.transform.Find("Text1").gameObject.GetComponent<Text>(), sf["cha" + i + "_name"]);
                settext(clone.transform.Find("Text2").gameObject.GetComponent<Text>(), af["type" + sf["cha" + i + "_type"]]);

                // clone is declared inside the loop body, so each listener captures its own button
                // and passes that button's name to clickreco.
                tempbut1 = clone.gameObject.GetComponent<Button>();
                tempbut1.onClick.RemoveAllListeners();
                tempbut1.onClick.AddListener(delegate {
                    playse1("page", "0");
                    clickreco(clone.name);
                });
            }
        }

        // The panel fades in only after all its buttons are wired.
        StartCoroutine(FadeIn(clone1, 0.3f));
    }

    private void clickreco(string names)
    {
        // Toggles one character's pick, shown by the active state of its Image child, and spends
        // or refunds one item3_3 on each toggle.
        GameObject clone = GameObject.Find("ui_recokeep");
        GameObject clone1 = clone.transform.Find(names).gameObject;

        // tempqqq counts slots picked so far, and the Find check skips destroyed slots; tempaaa is
        // the kept items plus those picks.
        int tempqqq = 0;
        for (int i = 1; i <= 3; i++)
        {
            if (clone.transform.Find("ui_mainbt" + i) && clone.transform.Find("ui_mainbt" + i + "/Image").gameObject.active)
            {
                tempqqq++;
            }
        }
        int tempaaa = getkeepnum() + tempqqq;


        if (!clone1.transform.Find("Image").gameObject.active)
        {
            bool boo = false;

            string tempstr = sf["item3_3"];
            if (tempstr == string.Empty)
            {
                tempstr = "0";
            }
            int aaa = strtonum(tempstr);

            tempaaa++;
            int bbb = strtonum(sf["keepbox"]);
            // A new pick needs room in the box and at least one item3_3. With 4 kept, keepbox 5
            // and one slot already picked, tempaaa becomes 6 and the pick is refused; with nothing
            // picked it becomes 5 and passes.
            if(tempaaa <= bbb  && aaa > 0)
            {
                boo = true;
            }

            if (boo)
            {
                clone1.transform.Find("Image").gameObject.SetActive(true);

                aaa--;
                clone.transform.Find("enterbt").gameObject.GetComponent<Button>().interactable = true;
                settext(clone.transform.Find("Image/Text").gameObject.GetComponent<Text>(), af["ui_recokeep"] + aaa);
                settext(clone.transform.Find("Image/Text1").gameObject.GetComponent<Text>(), af["ui_recokeep1"] + tempaaa + "/" + sf["keepbox"]);

                // The item count in sf changes right away, not when the choice is confirmed.
                sf["item3_3"] = numtostr(aaa);
            }
        }
        else
        {
            string tempstr = sf["item3_3"];
            if (tempstr == string.Empty)
            {
                tempstr = "0";
            }
            // Unpicking undoes both counts: one box place is freed and one item3_3 returned.
            tempaaa--;
            int aaa = strtonum(tempstr);

            aaa++;

            clone1.transform.Find("Image").gameObject.SetActive(false);
            settext(clone.transform.Find("Image/Text").gameObject.GetComponent<Text>(), af["ui_recokeep"] + aaa);
            sf["item3_3"] = numtostr(aaa);

            settext(clone.transform.Find("Image/Text1").gameObject.GetComponent<Text>(), af["ui_recokeep1"] + tempaaa + "/" + sf["keepbox"]);

            int bee = 0;
            for (int i = 1; i <= 3; i++)
            {
                if (clone.transform.Find("ui_mainbt" + i) && clone.transform.Find("ui_mainbt" + i + "/Image").gameObject.active)
                {
                    bee++;
                }
            }

            // Enter is disabled again once no slot is picked.
            if (bee <= 0)
            {
                clone.transform.Find("enterbt").gameObject.GetComponent<Button>().interactable = false;
            }
        }
    }

    private int getkeepnum()
    {
        // Scans item1_1, item1_2 and onward up to the first empty value, counting entries other
        // than "-1". For example, "5", "-1", "7", "" gives 2, and an empty item1_1 gives 0.
        int tempnum = 1;
        int beforenum = 0;

        for (; sf["item1_" + tempnum] != string.Empty; tempnum++)
        {
            if(sf["item1_" + tempnum] != "-1")
            {
                beforenum++;
            }
        }

        return beforenum;
    }

    private bool checkkeepbox()
    {
        int beforenum = getkeepnum();
        int tempnum = strtonum(sf["keepbox"]);

        // Returns true only while at least one free place remains: keepbox 3 with 3 kept gives
        // false, and with 2 kept gives true.
        if (tempnum < (beforenum + 1))
        {
            return false;
        }

        return true;
    }

    private void enterrecokeep()
    {
        GameObject clone = GameObject.Find("ui_recokeep");

        string tempstr = string.Empty;
        // Joins the picked slot numbers with "、" and adds a trailing "0", so slots 1 and 3 give
        // "1、3、0" and no picks give "0".
        for (int i = 1; i <= 3; i++)
        {
            if (clone.transform.Find("ui_mainbt" + i) && clone.transform.Find("ui_mainbt" + i + "/Image").gameObject.active)
            {
                tempstr += (i + "、");
            }
        }
        tempstr += "0";

        // d is a quoted string here, while disrecokeep sends an unquoted 0.
        tf["tempitem"] = "{\"d\":\"" + tempstr + "\",\"la\":\"" + mylanguage + "\"}";

        // The fade, the request and the alert all start in the same frame, without waiting for the
        // fade to finish.
        StartCoroutine(FadeOut(GameObject.Find("ui_recokeep"), 0.3f));
        enterrecokeep0();
        showalert(af["alert_recokeep"]);
    }

    private void disrecokeep()
    {
        tf["tempitem"] = "{\"d\":0,\"la\":\"" + mylanguage + "\"}";
        StartCoroutine(FadeOut(GameObject.Find("ui_recokeep"), 0.3f));
        enterrecokeep0();
    }

    private void enterrecokeep0()
    {
        // Confirm and cancel both post through here, and afset is named as the next step.
        StartCoroutine(getpost("recokeep.php", true, "afset", "enterrecokeep0", string.Empty, string.Empty, tf["tempitem"]));
    }


    /* ui_shop部份 */
    private void showshopcostcontent()
    {
        // Rebuilds the shop list: first the cost entries from af["costlist"], then the items from
        // af["itemlist"], both split on commas.
        GameObject clone = GameObject.Find("ui_shop");
        GameObject tempcontent = clone.transform.Find("Image/scrollrect/content").gameObject;

        for (int i = 0; i < tempcontent.transform.childCount; i++)//清空所有舊的
        {
            Destroy(tempcontent.transform.GetChild(i).gameObject);
        }

        string[] tempstr = Regex.Split(af["costlist"], ",", RegexOptions.IgnoreCase);
        for (int i = 0; i < tempstr.Length; i++)
        {
            GameObject clone2 = (GameObject)Instantiate(myload("ui/ui_shop_bt", typeof(GameObject)));
            clone2.transform.SetParent(tempcontent.transform);
            // Each cost button is named after its list entry, and that name goes to buycost on
            // click.
            clone2.name = tempstr[i];
            RectTransform clone3 = clone2.GetComponent<RectTransform>();
            clone3.localScale = new Vector3(1, 1, 1);

            settext(clone2.transform.Find("Text0").gameObject.GetComponent<Text>(), af[tempstr[i]]);
            settext(clone2.transform.Find("Text1").gameObject.GetComponent<Text>(), af[tempstr[i] + "t"]);

            // On Android the price text comes from af under the entry plus "c"; elsewhere it is
            // read from tf under af["costname"] plus the entry plus "c".
            if (UnityEngine.Application.platform == RuntimePlatform.Android)
            {
                settext(clone2.transform.Find("Text2").gameObject.GetComponent<Text>(), af[tempstr[i] + "c"]);
            }
            else
            {
                settext(clone2.transform.Find("Text2").gameObject.GetComponent<Text>(), tf[af["costname"] + tempstr[i] + "c"]);
            }

            clone2.transform.Find("Text3").gameObject.SetActive(false);

            // The sprite is picked by position in the list (cost0, cost1 and so on), not by the
            // entry name.
            clone2.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/cost" + i, typeof(Sprite));
            clone2.transform.Find("Image0").gameObject.SetActive(false);

            Button tempbut1 = clone2.gameObject.GetComponent<Button>();
            tempbut1.onClick.RemoveAllListeners();
            tempbut1.onClick.AddListener(delegate {
                playse1("page", "0");
                buycost(clone2.name);

            });
        }

        string[] tempstr2 = Regex.Split(af["itemlist"], ",", RegexOptions.IgnoreCase);

        for (int i = 0; i < tempstr2.Length; i++)
        {
            string ttt = tempstr2[i];
            GameObject clone2 = (GameObject)Instantiate(myload("ui/ui_shop_bt", typeof(GameObject)));
            clone2.transform.SetParent(tempcontent.transform);
            // The "ui_itembt" prefix is 9 characters long, so Substring(9) in the click handler
            // gives back the item id, e.g. "ui_itembt12" gives "12".
            clone2.name = "ui_itembt" + ttt;
            RectTransform clone3 = clone2.GetComponent<RectTransform>();
            clone3.localScale = new Vector3(1, 1, 1);

            settext(clone2.transform.Find("Text0").gameObject.GetComponent<Text>(), af["item" + ttt]);
            settext(clone2.transform.Find("Text1").gameObject.GetComponent<Text>(), af["item" + ttt + "t"]);
            settext(clone2.transform.Find("Text2").gameObject.GetComponent<Text>(), af["item" + ttt + "c"]);

            // Items 7, 8 and 13 hide the count. Others show "X" plus item3_{id}, with an empty
            // value shown as 0.
            if (ttt == "7" || ttt == "8" || ttt == "13")
            {
                clone2.transform.Find("Text3").gameObject.SetActive(false);
            }
            else
            {
                string tempstr1 = "0";
                if (sf["item3_" + ttt] != string.Empty)
                {
                    tempstr1 = sf["item3_" + ttt];
                }
                settext(clone2.transform.Find("Text3").gameObject.GetComponent<Text>(), "X" + tempstr1);
            }

            clone2.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/item" + ttt, typeof(Sprite));
            clone2.transform.Find("Image0").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/icon2", typeof(Sprite));
            Button tempbut1 = clone2.gameObject.GetComponent<Button>();
            tempbut1.onClick.RemoveAllListeners();
            tempbut1.onClick.AddListener(delegate {
                playse1("page", "0");
                buyitem(clone2.name.Substring(9));

            });
        }
    }
}
