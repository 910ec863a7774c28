/*
 * Runs the end-of-run sequence and a side event screen. The ending ranking board awards trophies,
 * the character picker builds a request body, and a server post then leads to an optional keep
 * alert and a coroutine that multiplies each character's earnings and adds them to the money total
 * before the closing script. Other parts choose a touch-reaction script label from time, affection
 * and random rolls, run an event screen that spends balls, uses or buys item 14 over server posts,
 * and refresh shop item counts. State is shared through the sf, tf and af dictionaries. Panels are
 * found again by the GameObject names given when they are created. Later steps are passed by
 * method-name strings to getpost, FadeOut, showchoose and showalert.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Text.RegularExpressions;

public partial class gamestart : MonoBehaviour
{

    void showshopend()
	{
	    // Brings up the top bar before the shop panel. disshopend hides it again through distop.
	    showtop0 ();
        GameObject obj = (GameObject)Instantiate(myload("ui/ui_shopend", typeof(GameObject)));
        obj.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = obj.GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);
        // Zero offsets stretch the panel to fill its parent under myui.
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
        rt.localPosition = new Vector3(0f, 0f, 0f);
        // disshopend and useitem_2 both find the panel by the name "ui_shop", so this name must
        // not change.
        obj.name = "ui_shop";
        settext (obj.transform.Find ("backbt/Text").gameObject.GetComponent<Text> (), af ["ui_back"]);
        Button btn1 = obj.transform.Find("backbt").gameObject.GetComponent<Button>();
		// Old listeners are removed first so that a click runs only this handler.
		btn1.onClick.RemoveAllListeners();
		btn1.onClick.AddListener(delegate() {
            playse1("page","0",false);
            disshopend();
		});
        settext (obj.transform.Find ("bt1/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt1"]);
        showshopcostcontent ();
        StartCoroutine (FadeIn (obj, 0.3f, string.Empty, 0f, 0f, false));
	}

	/// <summary>
	/// Closes the shop in one of two ways. If a "ui_recokeep" panel is open, its counts are
	/// refreshed in place. Otherwise endcha0 continues the ending flow. In both cases the shop
	/// fades out and the top bar is hidden.
	/// </summary>
	void disshopend()
	{
        string tempstr = sf["item3_3"];
        // An empty item count is shown as "0".
        if (tempstr == string.Empty) {
            tempstr = "0";
        }
		if (GameObject.Find ("ui_recokeep")) {
            GameObject tempclone1 = GameObject.Find ("ui_recokeep");
            settext (tempclone1.transform.Find ("Image/Text").gameObject.GetComponent<Text> (), af ["ui_recokeep"] + tempstr);
            // Counts up to three "ui_mainbt" slots on the keep panel whose Image child is active,
            // and adds them to getkeepnum(). For example, getkeepnum() of 2 plus one active slot
            // gives "3/" followed by sf["keepbox"].
            int keepnum = 0;
            for (int k = 1; k <= 3; k++)
            {
                if (tempclone1.transform.Find("ui_mainbt" + k))
                {
                    if (tempclone1.transform.Find("ui_mainbt" + k + "/Image").gameObject.active)
                    {
                        keepnum++;
                    }
                }
            }
            int nownum = getkeepnum() + keepnum;
            settext (GameObject.Find ("ui_recokeep").transform.Find ("Image/Text1").gameObject.GetComponent<Text> (), af ["ui_recokeep1"] + (nownum) + "/" + sf ["keepbox"]);
		} else {
            endcha0();
		}
		StartCoroutine (FadeOut (GameObject.Find ("ui_shop"), 0.3f, string.Empty, 0f, 0f, true,null));
		distop ();
	}

    /// <summary>
    /// Builds the ranking board. It starts 1300 units below its resting point at 0.85 scale, and
    /// FadeMove slides it up by 1300.
    /// </summary>
    void showendrank()
    {
        GameObject obj = (GameObject)Instantiate(myload("ui/ui_endrank", typeof(GameObject)));
        obj.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = obj.GetComponent<RectTransform>();
        rt.localScale = new Vector3(0.85f, 0.85f, 1);
        rt.localPosition = new Vector3(0f, -1300f, 0f);
        obj.name = "ui_endrank";
        settext(obj.transform.Find("Text1").gameObject.GetComponent<Text>(), af["ui_endrank1"]);
        settext(obj.transform.Find("Text2").gameObject.GetComponent<Text>(), af["ui_endrank2"]);
        settext(obj.transform.Find("Text3").gameObject.GetComponent<Text>(), af["ui_endrank3"]);
        // The first loop records the position of each ranked character's placeholder image in
        // tempv and destroys the image. The second loop uses tempv as a queue. Both loops visit k
        // in the same order under the same condition, so each name label lands where its own
        // placeholder was.
        List<Vector2> tempv = new List<Vector2>();
        for (int k = 1; k <= 3; k++)
        {
            if (sf["cha" + k + "_end"] == "1" || sf["cha" + k + "_end"] == "2" || sf["cha" + k + "_end"] == "3")
            {
                if (sf["cha" + k + "_end"] == string.Empty) {
                    sf["cha" + k + "_end"] = "0";
                }
                // The column is "Text" plus the rank and the image is "Image" plus cha{k}_endr.
                // For example, end "2" with endr "1" uses Text2/Image1, and the position is local
                // to Text2, where the label is later parented.
                Transform tempclone = obj.transform.Find("Text" + sf["cha" + k + "_end"]);
                string tempstr = "Image" + sf["cha" + k + "_endr"];
                Transform tempclone1 = tempclone.Find(tempstr);
                tempv.Add(tempclone1.gameObject.GetComponent<RectTransform>().localPosition);
                Destroy(tempclone1.gameObject);
            }
        }
        for (int k = 1; k <= 3; k++)
        {
            if (sf["cha" + k + "_end"] == "1" || sf["cha" + k + "_end"] == "2" || sf["cha" + k + "_end"] == "3")
            {
                Transform tempclone = obj.transform.Find("Text" + sf["cha" + k + "_end"]);
                GameObject tempclone1 = (GameObject)Instantiate(myload("ui/ui_endrankt", typeof(GameObject)));
                tempclone1.transform.SetParent(tempclone);
                tempclone1.name = "ui_text" + k;
                settext(tempclone1.GetComponent<Text>(), sf["cha" + k + "_name"]);
                rt = tempclone1.GetComponent<RectTransform>();
                rt.localScale = new Vector3(1, 1, 1);
                // This takes the oldest recorded position and removes it from the queue.
                rt.localPosition = tempv[0];
                tempv.RemoveAt(0);
            }
            // Each rank awards one trophy: rank 1 gives "32", rank 2 gives "33" and rank 3 gives
            // "34".
            if (sf["cha" + k + "_end"] == "1")
            {
                gettro("32");
            }
            if (sf["cha" + k + "_end"] == "2")
            {
                gettro("33");
            }
            if (sf["cha" + k + "_end"] == "3")
            {
                gettro("34");
            }
        }
        // The whole board acts as a button. A click slides it down by 1280 and then calls
        // disendrank by name.
        Button btn1 = obj.gameObject.GetComponent<Button>();
        btn1.onClick.RemoveAllListeners();
        btn1.onClick.AddListener(delegate
        {
            playse1("opse", "0", false);
            StartCoroutine(FadeMove(GameObject.Find("ui_endrank"), 0.3f, "disendrank", 0f, -1280f));
        });
        playse1("opse", "0", false);
        StartCoroutine(FadeMove(obj, 0.3f, string.Empty, 0f, 1300f));
    }

    /// <summary>
    /// Removes the board, loads the script named in sf["event_end1"] and runs it from scriptnum.
    /// </summary>
    void disendrank()
    {
        Destroy (GameObject.Find ("ui_endrank"));
        readks (sf ["event_end1"],true);
        readscript (scriptnum);
    }

    /// <summary>
    /// If a love-ending script is set, it runs. Otherwise the flow skips straight to endcha2, the
    /// keep alert and settlement step.
    /// </summary>
    void checklove()
    {
        if (sf["event_endlove"] != string.Empty)
        {
            readks(sf["event_endlove"],true);
            readscript(scriptnum);
        }
        else
        {
            endcha2();
        }
    }

    /// <summary>
    /// Shows the picker of love-ending candidates. Slots 1 to 3 are kept only for characters listed
    /// in sf["event_love"]. The bottom button means no choice and passes "0" to endcha.
    /// </summary>
    void showendcha()
	{
        GameObject obj = (GameObject)Instantiate(myload("ui/ui_endcha", typeof(GameObject)));
        obj.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = obj.GetComponent<RectTransform>();
        obj.transform.localPosition = new Vector3(1, 1, 1);
        obj.transform.localScale = new Vector3(1, 1, 1);
        rt.anchoredPosition = new Vector3 (0f, 0f, 0f);
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
        obj.name = "ui_endcha";
        settext (obj.transform.Find ("Image/Text").gameObject.GetComponent<Text> (), af ["ui_endcha"]);
        settext (obj.transform.Find ("Image/Button/Text").gameObject.GetComponent<Text> (), af ["ui_endchabt"]);
        Button btn1 = obj.transform.Find ("Image/Button").gameObject.GetComponent<Button> ();
        btn1.onClick.RemoveAllListeners ();
        btn1.onClick.AddListener (delegate() {
            playse1("page","0",false);
            endcha("0");
        });
        // The list is split on the ideographic comma "、". A slot stays only if some element equals
        // numtostr(k).
        string[] strl = Regex.Split(sf["event_love"], "、", RegexOptions.IgnoreCase);
        for (int k = 1; k <= 3; k++) {
            GameObject clone = obj.transform.Find ("ui_mainbt" + k).gameObject;
            bool hase = false;
            for (int i = 0; i < strl.Length; i++) {
                if (strl [i] == numtostr (k)) {
                    hase = true;
                    break;
                }
            }
            if (!hase) {
                Destroy (clone);
			} else {
                clone.transform.Find ("mask/Image").GetComponent<Image> ().sprite = getchas ("cha" + k);
                RectTransform rt1 = clone.transform.Find ("mask/Image").GetComponent<RectTransform> ();
                // Sets the portrait's vertical offset from the character's height value. For
                // example, a height of 0 gives -(54 + 121 × (-1.2 / 1.5)), which is 42.8.
                float rty = -(54f + 121f * ((-strtonumf(sf["cha"+k+"_height"])-1.2f) / 1.5f));
                rt1.anchoredPosition = new Vector2(4f, rty);
                // SetNativeSize runs after the sprite is assigned, so the rect takes that sprite's
                // size before the 1.3 scale is applied.
                clone.transform.Find ("mask/Image").GetComponent<Image> ().SetNativeSize ();
                clone.transform.Find ("mask/Image").GetComponent<RectTransform>().localScale = new Vector3(1.3f,1.3f,1f);
                settext (clone.transform.Find ("Text1").gameObject.GetComponent<Text> (), sf ["cha" + k + "_name"]);
                settext (clone.transform.Find ("Text2").gameObject.GetComponent<Text> (), af ["type" + sf ["cha" + k + "_type"]]);
                btn1 = clone.GetComponent<Button> ();
                btn1.onClick.RemoveAllListeners ();
                btn1.onClick.AddListener (delegate() {
                    playse1("page","0",false);
                    // "ui_mainbt" is 9 characters long, so "ui_mainbt2" gives "2". clone is
                    // declared inside the loop, so each handler keeps its own slot.
                    endcha(clone.name.Substring(9));
                });
			}
		}
        StartCoroutine(FadeIn(obj, 0.3f, string.Empty, 0f, 0f, false));
	}

	/// <summary>
	/// Handles the pick. A chosen character gets its marker Image shown. The picker fades out and
	/// the endlove1 script loads. The jump is to "*love_0" for no choice, "*love_1" when exactly
	/// two candidates were listed, and "*love_2" otherwise.
	/// </summary>
	void endcha(string num)
	{
		if (num != "0") {
            GameObject.Find("ui_endcha").transform.Find("ui_mainbt" + num + "/Image").gameObject.SetActive(true);
		}
        StartCoroutine(FadeOut(GameObject.Find("ui_endcha"), 0.3f, string.Empty, 0f, 0f, true, null));

        string[] strl = Regex.Split(sf["event_love"], "、", RegexOptions.IgnoreCase);
        readks(sf["event_endlove1"],true);
        if (num == "0") {
			jumpscript ("*love_0");
		} else {
            if (strl.Length == 2)
            {
                jumpscript("*love_1");
            }
            else
            {
                jumpscript("*love_2");
            }
		}
		tf ["tempnum"] = num;
		// Builds the request body that endcha01 posts. For example, num "2" gives
		// {"d":2,"la":...}, with num inserted unquoted so it is a JSON number.
		tf ["tempitem0"] = "{\"d\":" + num + ",\"la\":\"" + mylanguage + "\"}";
	}

	/// <summary>
	/// When checkkeepbox() fails, the player can open the shop (showshopend) or go on (endcha01).
	/// Closing that shop leads back here through disshopend, so the check runs again.
	/// </summary>
	void endcha0()
	{
        if (!checkkeepbox()) {
            showchoose (af ["nokeepbox"], "showshopend", "endcha01",true);
		} else {
            endcha01();
		}
	}

    void endcha01()
    {
        // Posts the body that endcha stored. endcha1 runs next, and this same method's name fills
        // the second callback slot.
        StartCoroutine(getpost("endlove.php", true, "endcha1", "endcha01",string.Empty,string.Empty, tf["tempitem0"],false));
    }

    void endcha1()
    {
        if (sf["event_endlove2"] != string.Empty)
        {
            playbgm("bgm1");
            // Replaces the player's pick in tf["tempnum"] with sf["event_lovenum"]. endcha2 and
            // showmomo read this value later.
            tf["tempnum"] = sf["event_lovenum"];
            bool s1 = true;
            // A skip flag of "2" loads the script with false instead of true. The flag is cleared
            // right after, so it applies to this load only.
            if (sf["event_endlove2skip"]=="2") {
                s1 = false;
            }
            readks(sf["event_endlove2"], s1);
            sf["event_endlove2skip"] = string.Empty;
            readscript(scriptnum);
        }
        else
        {
            endcha2();
        }
    }

    /// <summary>
    /// Stops the music. When sf["event_getkeep"] is "1", it shows an alert with the tf["tempnum"]
    /// character's name, and closing it calls endcha3. Otherwise endcha3 runs at once.
    /// </summary>
    void endcha2()
    {
        stopbgm();
        if (sf["event_getkeep"] == "1") {
            playse1 ("win","0",false);
            showalert (af ["alert_getkeep0"] + sf ["cha" + tf ["tempnum"] + "_name"] + af ["alert_getkeep1"] + af ["alert_getkeep2"], "endcha3",true,false);
		} else {
            endcha3();
		}
    }

    void endcha3()
    {
        StartCoroutine(showsettle());
    }

    /// <summary>
    /// Coroutine that settles earnings one character at a time. It first sets time, month and day
    /// to fixed values. Characters whose _equit is "2" are skipped. When it finishes, it hides the
    /// top bar and runs end3_0.
    /// </summary>
    IEnumerator showsettle()
    {
        sf["time"] = "2";
        sf["mon"] = "4";
        sf["day"] = "12";
        showtop0();

        for (int tempi = 1; tempi <= 3; tempi++)
        {
            if (sf["cha" + tempi + "_equit"] != "2")
            {
                GameObject tempclone = (GameObject)Instantiate(myload("ui/ui_settle", typeof(GameObject)));
                tempclone.transform.SetParent(myui.transform);
                Resources.UnloadUnusedAssets();
                RectTransform rt1 = tempclone.GetComponent<RectTransform>();
                rt1.localScale = new Vector3(1, 1, 1);
                rt1.anchoredPosition = new Vector3(0f, 0f, 0f);
                tempclone.name = "ui_settle";

                // The starting amount is taken from cha{k}_enyi. The rank label stays hidden until
                // after the 0.8 second wait.
                settext(tempclone.transform.Find("Text").GetComponent<Text>(), sf["cha" + tempi + "_name"] + " " + af["tag6"]);
                settext(tempclone.transform.Find("Text1").GetComponent<Text>(), sf["cha" + tempi + "_enyi"]);
                tempclone.transform.Find("Text2").GetComponent<Text>().gameObject.SetActive(false);
                StartCoroutine(FadeIn(tempclone, 0.3f, string.Empty, 0f, 0f, false));
                yield return new WaitForSeconds(0.8f);
                // End "4" adds no rank bonus. Otherwise the multiplier is ×50 for rank 1, ×10 for
                // rank 2, ×5 for rank 3, and ×1 for any other value.
                if (sf["cha" + tempi + "_end"] != "4")
                {
                    tempclone.transform.Find("Text2").GetComponent<Text>().gameObject.SetActive(true);
                    settext(tempclone.transform.Find("Text2").GetComponent<Text>(), af["ui_settle" + sf["cha" + tempi + "_end"]]);
                    tempclone.transform.Find("Text2").GetComponent<Animator>().Play("ui_settlet", -1, 0f);
                    int temptf = 1;
                    if (sf["cha" + tempi + "_end"] == "1")
                    {
                        temptf = 50;
                    }
                    else if (sf["cha" + tempi + "_end"] == "2")
                    {
                        temptf = 10;
                    }
                    if (sf["cha" + tempi + "_end"] == "3")
                    {
                        temptf = 5;
                    }
                    int money2 = strtonum(tempclone.transform.Find("Text1").GetComponent<Text>().text);
                    int nm2 = money2 * temptf;
                    playse1("bell","0",true);
                    // The count-up moves about one fiftieth of the gap per frame, at least 1, and
                    // the last step is capped at the target. For example, 100 at ×10 rises by 90
                    // per frame and reaches 1000 after 10 frames. With ×1 the loop is skipped, but
                    // the bell still starts and stops.
                    int addmoney = (nm2 - money2) / 50;
                    if (addmoney < 1) {
                        addmoney = 1;
                    }
                    while (nm2 > money2)
                    {
                        money2 = money2 + addmoney;
                        if (money2 > nm2)
                        {
                            money2 = nm2;
                        }
                        settext(tempclone.transform.Find("Text1").GetComponent<Text>(), numtostr(money2));
                        yield return null;
                    }
                    stopse1();
                }
                // The character who won the love ending gets a further ×2, labelled with
                // af["ui_settle4"]. It uses the same count-up on the already multiplied amount.
                if (sf["event_lovenum"] == numtostr(tempi))
                {
                    tempclone.transform.Find("Text2").GetComponent<Text>().gameObject.SetActive(true);
                    settext(tempclone.transform.Find("Text2").GetComponent<Text>(), af["ui_settle4"]);
                    tempclone.transform.Find("Text2").GetComponent<Animator>().Play("ui_settlet", -1, 0f);
                    int temptf = 2;
                    int money2 = strtonum(tempclone.transform.Find("Text1").GetComponent<Text>().text);
                    int nm2 = money2 * temptf;
                    playse1("bell","0",true);
                    int addmoney = (nm2 - money2) / 50;
                    if (addmoney < 1)
                    {
                        addmoney = 1;
                    }
                    while (nm2 > money2)
                    {
                        money2 = money2 + addmoney;
                        if (money2 > nm2)
                        {
                            money2 = nm2;
                        }
                        settext(tempclone.transform.Find("Text1").GetComponent<Text>(), numtostr(money2));
                        yield return null;
                    }
                    stopse1();
                }
                playse1("bell","0",true);
                GameObject tempclone1 = (GameObject)Instantiate(myload("ui/ui_settlep", typeof(GameObject)));
                tempclone1.transform.SetParent(myui.transform);
                Resources.UnloadUnusedAssets();
                tempclone1.transform.localScale = new Vector3(1, 1, 1);
                tempclone1.transform.localPosition = new Vector3(2f, 1f, 0f);
                tempclone1.name = "ui_settlep";
                // The amount banked is read back from the displayed text, so it is the final value
                // of both count-ups.
                int money1 = strtonum(tempclone.transform.Find("Text1").GetComponent<Text>().text);
                StartCoroutine(FadeOut(tempclone, 0.8f, string.Empty, 0f, 0f, true, null));
                yield return new WaitForSeconds(1.3f);
                sf["money"] = numtostr(strtonum(sf["money"]) + money1);
                if (money1>0)
                {
                    playse1("money","0",false);
                    Text temptext = GameObject.Find ("ui_top").transform.Find("bg/Image/Text").gameObject.GetComponent<Text>();
                    // The top-bar counter counts up from the value it currently shows to the new
                    // sf["money"] total, using the same one-fiftieth step rule.
                    int money = strtonum(temptext.text);
                    int nm = strtonum(sf["money"]);
                    int addmoney = (nm - money) / 50;
                    if (addmoney < 1)
                    {
                        addmoney = 1;
                    }
                    while (nm > money)
                    {
                        money = money + addmoney;
                        if (money > nm)
                        {
                            money = nm;
                        }
                        settext(temptext, numtostr(money));
                        yield return null;
                    }
                }
            }
        }
        stopse1();
        yield return new WaitForSeconds(0.5f);
        distop();
        end3_0();
    }

    /// <summary>
    /// Fades the top bar out with a 142 vertical offset.
    /// </summary>
    void distop()
    {
        StartCoroutine (FadeOut (GameObject.Find ("ui_top"), 0.3f, string.Empty, 0f, 142f, true,null));
    }

    /// <summary>
    /// Loads the script named in sf["event_end2"] and runs it from scriptnum.
    /// </summary>
    void end3_0()
    {
        readks(sf["event_end2"], true);
        readscript(scriptnum);
    }

    void end3()
    {
        recokeep();
    }

    /// <summary>
    /// Marks the poet event as active before addtime runs.
    /// </summary>
    void poetevent1()
    {
        sf["onpoetevent"] = "1";
        addtime();
    }

    /// <summary>
    /// Picks the script label for touching a character: "*" plus part plus a suffix. The random
    /// digit is 1, 2 or 3, because Range returns at most 3.99 and the cast drops the fraction.
    /// </summary>
    void showmomo(string part)
    {
        gettro("44");
        onmomo = false;
        disroomsys(string.Empty);
        // Miao mode loads sf["miaomomo"]. Otherwise it loads the momo script of the tf["tempnum"]
        // character.
        if (sf["onmiao"] == "2")
        {
            readks(sf["miaomomo"],true);
        }
        else
        {
            readks(sf["cha" + tf["tempnum"] + "_eventmomo"],true);
        }
        string addstr = "*" + part;
        string htime = "d";
        if (sf["time"] == "3")
        {
            htime = "n";
        }
        string hlove = "n";
        // Affection of 40 or more selects "l" labels. Below that, the "n" labels are used.
        if (strtonum(sf["cha" + tf["tempnum"] + "_feel"]) >= 40)
        {
            hlove = "l";
        }
        int randnum = (int)UnityEngine.Random.Range(1f,3.99f);
        // In Miao mode the suffix is a knowledge tier plus the random digit. The tiers are 0 for 0
        // or less, 1 for up to 350, 2 for up to 700 and 3 above 700. For example, part "head",
        // knowledge 400 and roll 2 give "*head22".
        if (sf["onmiao"] == "2")
        {
            hlove = "0";
            int tempmk = strtonum(sf["miao_cha_knowledge"]);
            if (tempmk > 700)
            {
                hlove = "3";
            }
            else if (tempmk > 350)
            {
                hlove = "2";
            }
            else if (tempmk >0)
            {
                hlove = "1";
            }
            else
            {
                hlove = "0";
            }
            addstr = addstr + hlove + randnum;
            jumpscript(addstr);
        }
        else if (tf["tempnum"] == "4")
        {
            if (sf["poetend1"] != "2") {
                if (sf["event_poet1"] != "2")
                {
                    // Night body touches step tf["poetnum"] through 1, 2, 3 and back to 1, for
                    // example "*bodyn2". Reaching 3 also hides the top bar.
                    if ((sf["time"] == "3")&&(part=="body"))
                    {
                        if (tf["poetnum"] == string.Empty)
                        {
                            tf["poetnum"] = "1";
                        }
                        else if (tf["poetnum"] == "1")
                        {
                            tf["poetnum"] = "2";
                        }
                        else if (tf["poetnum"] == "2")
                        {
                            tf["poetnum"] = "3";
                            distop();
                        }
                        else
                        {
                            tf["poetnum"] = "1";
                        }
                        addstr = addstr + htime + tf["poetnum"];
                        jumpscript(addstr);
                    }
                    else
                    {
                        addstr = addstr + htime + randnum;
                        jumpscript(addstr);
                    }
                }
                else
                {
                    addstr = "*cantmomo";
                    jumpscript(addstr);
                }
            }
            else {
                addstr = "*refusemomo"+randnum;
                jumpscript(addstr);
            }
		} else {
            // Any other character uses time, affection and roll. For example, day, affection 40 or
            // more and roll 3 give "*headdl3".
            addstr = addstr + htime + hlove + randnum;
            jumpscript(addstr);
        }
    }

    /// <summary>
    /// Opens the event info panel. The first ballnum ball slots are lit, the description is sized
    /// to fit, and Enter calls getballnum.
    /// </summary>
    void showeventinfo() {
        mylog("showeventinfo");
        GameObject tempclone = Instantiate((GameObject)myload("ui/ui_eventinfo", typeof(GameObject)));
        tempclone.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = tempclone.GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);
        rt.localPosition = new Vector3(0f, 0f, 0f);
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
        tempclone.name = "ui_eventinfo";
        settext (tempclone.transform.Find ("backbt/Text").gameObject.GetComponent<Text> (), af ["ui_back"]);
        settext (tempclone.transform.Find ("enterbt/Text").gameObject.GetComponent<Text> (), af ["ui_enter1"]);
        settext (tempclone.transform.Find ("Image2/Text").gameObject.GetComponent<Text> (), af ["ui_ball"]);
        int ballnum = strtonum (sf ["ballnum"]);
        // Lights slots Image1 to ImageN, where N is sf["ballnum"], with the ball sprite and
        // flames.
        for (int i = 1; i <= ballnum; i++) {
            GameObject tempclone1 = tempclone.transform.Find ("Image2/Image" + i).gameObject;
            tempclone1.GetComponent<Image> ().sprite = (Sprite)myload ("ui/ui_ball", typeof(Sprite));
            tempclone1.transform.Find ("Flames").gameObject.SetActive (true);
        }
        GameObject tempclone2 = tempclone.transform.Find ("Image/scrollrect/Text").gameObject;
        string str1 = af ["miaoeventinfo"];
        settext (tempclone2.GetComponent<Text> (), str1);
        rt = tempclone2.GetComponent<RectTransform> ();
        rt.localScale = new Vector3 (1, 1, 1);
        int enternum = 0;
        int enter = 0;
        // Estimates wrapped height by counting line breaks: each newline counts, plus one wrap for
        // every 24 characters on a line. For example, 30 characters with no newline give one
        // break, so the height is 1 × 78 + 10 = 88.
        for (int i = 0; i < str1.Length; i++) {
            if (str1 [i] == '\n') {
                enternum = 0;
                enter = enter + 1;
			} else {
                if (enternum >= 24) {
                    enternum = 0;
                    enter = enter + 1;
				}
    			enternum = enternum + 1;
			}
		}
        enter = enter * 78+10;
        rt.sizeDelta = new Vector2 (rt.sizeDelta.x, enter);
        Button btn1 = tempclone.transform.Find ("backbt").gameObject.GetComponent<Button> ();
        btn1.onClick.AddListener (delegate() {
            playse1("page","0",false);
            StartCoroutine(FadeOut(GameObject.Find("ui_eventinfo"), 0.3f, string.Empty, 0f, 0f, true,null));
        });
        btn1 = tempclone.transform.Find("enterbt").gameObject.GetComponent<Button>();
        btn1.onClick.AddListener(delegate() {
            playse1("page","0",false);
            getballnum();
        });
        StartCoroutine(FadeIn(tempclone, 0.3f, string.Empty, 0f, 0f, false));
	}

    void getballnum()
    {
        // Asks the server for the ball count. getballnum1 runs next, getballnum fills the second
        // callback slot, and "error_to_start" fills the third.
        StartCoroutine(getpost("getballnum.php", true, "getballnum1", "getballnum", "error_to_start",string.Empty,string.Empty,false));
    }

    /// <summary>
    /// A positive ball count disables Enter so the event cannot be entered twice, then calls
    /// intoevent. With no balls, the player is offered to use item 14 if any are owned, or to buy
    /// it otherwise.
    /// </summary>
    void getballnum1()
    {
        int ballnum = strtonum(sf["ballnum"]);
        if (ballnum >0)
        {
            GameObject.Find("ui_eventinfo").transform.Find("enterbt").gameObject.GetComponent<Button>().interactable = false;
            intoevent();
        }
        else
        {
            if (strtonum(sf["item3_14"]) > 0)
            {
                showchoose(af["ui_useitem14"], "useitem14", string.Empty,true);
            }
            else
            {
                showchoose(af["ui_buyitem14"], "buyitem14", string.Empty,true);
            }
        }
    }

    void useitem14()
    {
        // Builds the request body {"fgnum":0,"itemnum":14}.
        tf["tempitem"] = "{\"fgnum\":"+0+",\"itemnum\":"+14+"}";
        useitem14_1();
    }

    void useitem(string id)
    {
        // Tab 4 of the shop: one consumable, fgnum 0 as for item 14. The row is found again by
        // tf["tempitem1"] when the reply has brought the new count.
        tf["tempitem1"] = id;
        tf["tempitem"] = "{\"fgnum\":"+0+",\"itemnum\":"+id+"}";
        useitem_1();
    }

    void useitem_1()
    {
        StartCoroutine(getpost("useitem.php", true, "useitem_2", "useitem_1", "error_to_start", string.Empty, tf["tempitem"], false));
    }

    /// <summary>
    /// Updates the shop row named ui_itembt plus the item id with "X" and the new count. At 0 or
    /// below the row's button is disabled, so a count of 0 shows "X0" on a disabled row.
    /// </summary>
    void useitem_2()
    {
        GameObject clone1 = GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem1"]).gameObject;
        settext(clone1.transform.Find("Text3").gameObject.GetComponent<Text>(), "X" + strtonum(sf["item3_" + tf["tempitem1"]]));
        if (strtonum(sf["item3_" + tf["tempitem1"]]) <= 0)
        {
            clone1.GetComponent<Button>().interactable = false;
        }
    }

    void useitem14_1()
    {
        StartCoroutine(getpost("useitem.php", true, "useitem14_2", "useitem14_1", "error_to_start", string.Empty, tf["tempitem"], false));
    }

    /// <summary>
    /// An sf["noevent"] value of "2" shows the event-ended alert. Otherwise the ball slots up to
    /// the new count are lit again on the still-open info panel.
    /// </summary>
    void useitem14_2()
    {
        if (sf["noevent"] == "2")
        {
            showalert(af["alert_miaoeventend"],string.Empty,false,false);
        }
        else
        {
            int ballnum = strtonum(sf["ballnum"]);
            for (int i = 1; i <= ballnum; i++)
            {
                GameObject tempclone1 = GameObject.Find("ui_eventinfo").transform.Find("Image2/Image" + i).gameObject;
                tempclone1.GetComponent<Image>().sprite = (Sprite)myload("ui/ui_ball", typeof(Sprite));
                tempclone1.transform.Find("Flames").gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Opens the same shop prefab as showshopend, under the same name "ui_shop", but without the
    /// top bar. Its Back button fades the shop out and rebuilds the info panel through
    /// showeventinfo, instead of calling disshopend.
    /// </summary>
    void buyitem14()
    {

        StartCoroutine(FadeOut(GameObject.Find("ui_eventinfo"), 0.3f, string.Empty, 0f, 0f, true,null));
        GameObject obj = (GameObject)Instantiate(myload("ui/ui_shopend", typeof(GameObject)));
        obj.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform rt = obj.GetComponent<RectTransform>();
        rt.localScale = new Vector3(1, 1, 1);
        rt.offsetMin = new Vector2(0, 0);
        rt.offsetMax = new Vector2(0, 0);
        rt.localPosition = new Vector3(0f, 0f, 0f);
        obj.name = "ui_shop";
        settext (obj.transform.Find ("backbt/Text").gameObject.GetComponent<Text> (), af ["ui_back"]);
        Button btn1 = obj.transform.Find("backbt").gameObject.GetComponent<Button>();
        btn1.onClick.RemoveAllListeners();
        btn1.onClick.AddListener(delegate() {
            playse1("page","0",false);
            StartCoroutine(FadeOut(GameObject.Find("ui_shop"), 0.3f, "showeventinfo", 0f, 0f, true,null));
        });
        settext (obj.transform.Find ("bt1/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt1"]);
        showshopcostcontent ();
        StartCoroutine (FadeIn (obj, 0.3f, string.Empty, 0f, 0f, false));
    }

    void intoevent()
    {
        StartCoroutine(getpost("miaoevent.php", true, "intoevent1","intoevent","error_to_start", string.Empty, string.Empty, false));
    }

    /// <summary>
    /// Handles the event reply. sf["noevent"] "2" means the event is over: the af miaoevent1 to 4
    /// flags are set to "0" and the player leaves. "3" means there are no balls, and the player
    /// also leaves. Any other value starts the event.
    /// </summary>
    void intoevent1()
    {
        if (sf["noevent"] == "2")
        {
            showalert(af["alert_miaoeventend"], string.Empty, false, false);
            af["miaoevent1"] = "0";
            af["miaoevent2"] = "0";
            af["miaoevent3"] = "0";
            af["miaoevent4"] = "0";
            miaoleave1();
        }
        else if (sf["noevent"] == "3")
        {
            showalert(af["alert_miaonoball"], string.Empty, false, false);
            miaoleave1();
        }
        else
        {
            // Clear empties the old dictionary instance, then the field is pointed at a new one
            // parsed from the JSON in af["fg_name"].
            fgtalk.Clear();
            fgtalk = JsonConvert.DeserializeObject<Dictionary<string, string>>(af["fg_name"]);

            stopbgm();
            GameObject tempclone = (GameObject)Instantiate(myload("ui/ui_black", typeof(GameObject)));
            tempclone.name = "ui_black";
            // A full-screen black cover is placed under myalert. It fades in over one second, and
            // then intoevent2 is called by name.
            tempclone.transform.SetParent(myalert.transform);
            tempclone.transform.localPosition = new Vector3(0f, 0f, 0f);
            tempclone.transform.localScale = new Vector3(1f, 1f, 1f);
            RectTransform rt = tempclone.GetComponent<RectTransform>();
            rt.anchoredPosition = new Vector2(0f, 0f);
            rt.offsetMax = new Vector2(0f, 0f);
            rt.offsetMin = new Vector2(0f, 0f);
            StartCoroutine(FadeIn(tempclone, 1f, "intoevent2", 0f, 0f,false));
        }
    }
}
