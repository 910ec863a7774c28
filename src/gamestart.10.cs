/*
 * Runs the shop's server-backed purchase and sale flows and rebuilds the shop screens for them.
 * Payment flows post a form of account and platform fields, and a JSON reply whose "fish" value
 * differs from the local one is copied into sf. The flag ongetpost makes these coroutines wait for
 * each other. tf["androidbuy2"] holds the order id that getandroidbuy1 stores and that the two
 * check coroutines send back. The sale screens build cards named "ui_itembt" plus an index, and
 * the sale callbacks find a card again by that name through tf["tempitem"].
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Net.NetworkInformation;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using System.Resources;

public partial class gamestart : MonoBehaviour
{

    #region 安卓内购2
    /// <summary>
    /// Asks the server to confirm the stored order and applies the reply in the same way as
    /// androidbuy1check1. It sends the stored order under the field "data" instead of "paymentID".
    /// </summary>
    IEnumerator androidbuy2check1()
    {
        // When checknet fails, nothing is posted and no alert is shown.
        if (checknet ())
        {
            // Waits one frame at a time until any other post that uses ongetpost has cleared it.
            // Only then does it claim the flag.
            while (ongetpost)
            {
                yield return null;
            }
            // Setting the flag before the first yield keeps a second waiting coroutine from
            // starting its own post in the meantime.
            ongetpost = true;
            WWWForm sum = new WWWForm();
            sum.AddField("uuid", _uuid);
            sum.AddField("username", _username);
            sum.AddField("pw", _pw);
            sum.AddField("version", Application.version);
            sum.AddField("la", mylanguage);
            string plan = "pc";
            if (Application.platform == RuntimePlatform.Android)
            {
                plan = "android";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                plan = "ios";
            }
            sum.AddField("plan", plan);
            sum.AddField("postid", -1);
            // If getandroidbuy1 has not stored an order, or its create request failed, this value
            // is empty.
            sum.AddField("data", tf["androidbuy2"]);//订单
            string url = "https://game-shop.example:14433/alint2/checkorder.php";
            WWW ww = new WWW(url, sum);
            yield return ww;
            ongetpost = false;
            mylog(ww.text);
            string temp = ww.text;
            ww.Dispose();
            diswaiticon();
            bool giveok1 = false;
            bool giveok2 = false;
            // disalert runs before any result alert below is shown.
            disalert("");
            // A reply that is empty or contains "html" is not parsed, so it ends in the
            // not-detected alert.
            if (temp != string.Empty && temp.IndexOf("html")==-1)
            {
                Dictionary<string, string> myc = JsonConvert.DeserializeObject<Dictionary<string, string>>(temp);
                // Success means the server's "fish" differs from the local value. For example,
                // with sf["fish"]="100", a reply of {"fish":"150"} counts as success, while
                // {"fish":"100"} does not.
                if (myc.ContainsKey("fish") && myc["fish"] != sf["fish"])//成功
                {
                    giveok1 = true;
                    // Every key in the reply overwrites sf, including keys that are not "fish".
                    foreach (KeyValuePair<string, string> _kvp in myc)
                    {
                        sf[_kvp.Key] = _kvp.Value;
                    }
                    // The whole reply is written into sf before clearupdata and changefish run.
                    sf.clearupdata();
                    StartCoroutine(changefish());
                    showalert(af["ui_androidbuy2check3"], "", false, false);
                }
                // When "geta" is "2", the same success text is shown even though fish did not
                // change. For example, {"fish":"100","geta":"2"} with sf["fish"]="100" shows it.
                if (myc.ContainsKey("geta") && myc["geta"] == "2")//已经给过了
                {
                    giveok2 = true;
                }
            }
            // On success only the success alert is shown. Otherwise the result depends on geta,
            // and a missing or different geta gives the not-detected alert.
            if (!giveok1)
            {
                if (giveok2)
                {
                    showalert(af["ui_androidbuy2check3"], "", false, false);//已经给过了
                }
                else
                {
                    showalert(af["ui_androidbuy2check2"], "", false, false);//没有检测到
                }
            }
        }
    }
    #endregion

    #region BRAINTREE sample2后的测试
    /// <summary>
    /// Creates an order for the goods id num and opens the server's auth page for it in the
    /// browser. It then asks the player to confirm, and that confirmation leads to
    /// androidbuy1check.
    /// </summary>
    IEnumerator getandroidbuy1(string num)//create order
    {
        if (checknet ())
        {
            while (ongetpost)
            {
                yield return null;
            }
            ongetpost = true;
            WWWForm sum = new WWWForm();
            sum.AddField("uuid", _uuid);
            sum.AddField("username", _username);
            sum.AddField("pw", _pw);
            sum.AddField("version", Application.version);
            sum.AddField("la", mylanguage);
            string plan = "pc";
            if (Application.platform == RuntimePlatform.Android)
            {
                plan = "android";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                plan = "ios";
            }
            sum.AddField("plan", plan);
            sum.AddField("postid", -1);
            // num is sent unchanged as "gooddata".
            sum.AddField("gooddata", num);
            string url = rooturl + "paypal/createorder.php";
            WWW ww = new WWW(url, sum);
            yield return ww;
            ongetpost = false;
            mylog(ww.text);
            // The whole reply text is treated as the order id.
            string orderInfo = ww.text;
            ww.Dispose();
            // Clearing the stored order first means a failed create leaves no earlier id for the
            // checks to send.
            tf["androidbuy2"] = string.Empty;
            if (orderInfo!=string.Empty)
            {
                tf["androidbuy2"] = orderInfo;
                // The id goes into the query string unencoded, for example "paymentID=ABC123".
                string url1 = rooturl+"paypal/auth.php?paymentID=" + orderInfo;
                Application.OpenURL(url1);//打开网页
                // The spinner stays up for three seconds after the browser opens, and only then
                // does the confirm prompt appear.
                yield return new WaitForSeconds(3);//等3秒
                diswaiticon();//关闭转圈
                // The string passed here matches the name of the method androidbuy1check.
                showchoose(af["ui_androidbuy2check"], "androidbuy1check", "", true);//跳转后询问
            }
            else
            {
                diswaiticon();
                showalert(af["alert_androidbuy2w1"], "", false, false);//连接失败
            }
        }
    }

    /// <summary>
    /// Shows a waiting alert and then starts the verify post. The posting coroutine calls disalert
    /// before it shows its own result.
    /// </summary>
    void androidbuy1check()
    {
        showalert(af["ui_androidbuy2check1"], "", false, false);
        StartCoroutine(androidbuy1check1());
    }

    /// <summary>
    /// Verifies the payment stored by getandroidbuy1. The success, already-given and not-detected
    /// rules are the same as in androidbuy2check1.
    /// </summary>
    IEnumerator androidbuy1check1()
    {
        if (checknet ())
        {
            while (ongetpost)
            {
                yield return null;
            }
            ongetpost = true;
            WWWForm sum = new WWWForm();
            sum.AddField("uuid", _uuid);
            sum.AddField("username", _username);
            sum.AddField("pw", _pw);
            sum.AddField("version", Application.version);
            sum.AddField("la", mylanguage);
            string plan = "pc";
            if (Application.platform == RuntimePlatform.Android)
            {
                plan = "android";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                plan = "ios";
            }
            sum.AddField("plan", plan);
            sum.AddField("postid", -1);
            // The stored order must come from an earlier getandroidbuy1, otherwise an empty id is
            // sent.
            sum.AddField("paymentID", tf["androidbuy2"]);
            string url = rooturl + "paypal/verifyorder.php";
            WWW ww = new WWW(url, sum);
            yield return ww;
            ongetpost = false;
            string temp = ww.text;
            ww.Dispose();
            diswaiticon();
            bool giveok1 = false;
            bool giveok2 = false;
            disalert("");
            // This check and everything after it match androidbuy2check1 line for line, so a
            // change to one should be made in both.
            if (temp != string.Empty && temp.IndexOf("html") == -1)
            {
                Dictionary<string, string> myc = JsonConvert.DeserializeObject<Dictionary<string, string>>(temp);
                if (myc.ContainsKey("fish") && myc["fish"] != sf["fish"])//成功
                {
                    giveok1 = true;
                    foreach (KeyValuePair<string, string> _kvp in myc)
                    {
                        sf[_kvp.Key] = _kvp.Value;
                    }
                    sf.clearupdata();
                    StartCoroutine(changefish());
                    showalert(af["ui_androidbuy2check3"], "", false, false);
                }
                if (myc.ContainsKey("geta") && myc["geta"] == "2")//已经给过了
                {
                    giveok2 = true;
                } 
            }
            if (!giveok1)
            {
                if (giveok2)
                {
                    showalert(af["ui_androidbuy2check3"], "", false, false);//已经给过了
                }
                else
                {
                    showalert(af["ui_androidbuy2check2"], "", false, false);//没有检测到
                }
            }
        }
    }

    #endregion

    /// <summary>
    /// Public entry that takes a text, keeps it in tf["temp1"] and posts it at once. tocheck1 reads
    /// it back from there.
    /// </summary>
    public void tocheck(string text)
    {
        mylog("tocheck");
        mylog(text);
        tf["temp1"] = text;
        tocheck1();
    }

    /// <summary>
    /// Chooses the check script by platform. On any platform other than Android or iPhone, nothing
    /// is posted.
    /// </summary>
    void tocheck1()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // The names tocheck2, tocheck1 and buyposterror are handed to getpost as strings, and
            // tocheck1 is also the method making this call.
            StartCoroutine(getpost("mycheck_google.php", true, "tocheck2", "tocheck1", "buyposterror", string.Empty, tf["temp1"], false));
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            StartCoroutine(getpost("mycheck_ios.php", true, "tocheck2", "tocheck1", "buyposterror", string.Empty, tf["temp1"], false));
        }
    }

    /// <summary>
    /// Hides the marker on the shop card whose name equals tf["tempitem"]. Unlike the sale paths,
    /// this lookup has no "ui_itembt" prefix, so tf["tempitem"] must hold the full card name.
    /// </summary>
    void tocheck2()
    {
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/" + tf["tempitem"]+"/Image").gameObject.SetActive(false);
        // Only the values "113" and "115" in sf["temp"] lead to changefish. Any other value,
        // including empty, shows the buyposterror alert.
        if(sf["temp"]=="113"|| sf["temp"] == "115")
        {
            StartCoroutine(changefish());
        }
        else
        {
            buyposterror();
        }
    }

    void buyposterror()
    {
        showalert(af["buyposterror"], "", false, false);
    }

    /// <summary>
    /// Relabels and repositions the ui_shopsys side buttons, rewires their clicks and the ui_shop
    /// back button, then starts building the sell list. Both ui_shopsys and ui_shop must already be
    /// in the scene.
    /// </summary>
    void showshop2()
    {
        GameObject clone = GameObject.Find("ui_shopsys");
        // bt1 gets the ui_shopbt2 text and bt2 gets ui_shopbt1, so the button labels and the shop
        // numbers are swapped.
        settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(), af["ui_shopbt2"]);
        settext(clone.transform.Find("bt2/Text").gameObject.GetComponent<Text>(), af["ui_shopbt1"]);
        settext(clone.transform.Find("bt3/Text").gameObject.GetComponent<Text>(), af["ui_shopbt3"]);
        settext(clone.transform.Find("bt4/Text").gameObject.GetComponent<Text>(), af["ui_shopbt4"]);
        clone.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-202f, -424f);
        clone.transform.Find("bt2").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-147f, -244f);
        clone.transform.Find("bt3").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-147f, -604f);
        // If bt1's marker was showing, it is passed to bt3 before bt1's marker is hidden just
        // below.
        if (GameObject.Find("ui_shopsys").transform.Find("bt1/Image").gameObject.active == true)
        {
            GameObject.Find("ui_shopsys").transform.Find("bt3/Image").gameObject.SetActive(true);
        }
        clone.transform.Find("bt1/Image").gameObject.SetActive(false);
        Button tempb = clone.transform.Find("bt2").gameObject.GetComponent<Button>();
        // Removing listeners before adding one keeps repeated calls to showshop2 from stacking
        // handlers on the same button.
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page","0",false);
            showshop1();
        });
        tempb = clone.transform.Find("bt3").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page", "0", false);
            showshop3();
        });
        tempb = clone.transform.Find("bt4").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page", "0", false);
            showshop4();
        });
        // bt4 is hidden unless sf["onmiao"] is "2". In that case it is only moved and is not set
        // active here.
        if (sf["onmiao"] != "2")
        {
            clone.transform.Find("bt4").gameObject.SetActive(false);
        }
        else
        {
            clone.transform.Find("bt4").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-147f, -784f);
        }
        clone = GameObject.Find("ui_shop");
        settext(clone.transform.Find("backbt/Text").gameObject.GetComponent<Text>(), af["ui_back"]);
        tempb = clone.transform.Find("backbt").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page","0",false);
            disshop();
        });
        // bt2 of ui_shop is set active here, and showshop2_1 then gives it its label and click.
        clone.transform.Find("bt2").gameObject.SetActive(true);
        StartCoroutine(showshop2_1());
    }

    /// <summary>
    /// Builds the list of kept items for sale as a grid of cards, newest index first. bt2 switches
    /// to the coin list in showshop2_2.
    /// </summary>
    IEnumerator showshop2_1()
    {
        GameObject clone = GameObject.Find("ui_shop");
        settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(), af["ui_itembt1"]);
        settext(clone.transform.Find("bt2/Text").gameObject.GetComponent<Text>(), af["ui_itembt3"]);
        clone.transform.Find("bt3").gameObject.SetActive(false);
        clone.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(441f, -165f);
        clone.transform.Find("bt2").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(726f, -153f);
        Button tempb = clone.transform.Find("bt2").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page","0",false);
            StartCoroutine(showshop2_2());
        });

        GameObject clone1 = clone.transform.Find("Image").Find("scrollrect").Find("content").gameObject;
        // Destroy takes effect at the end of the frame, so childCount stays stable while this loop
        // runs and every old card is removed.
        for (int i = 0; i < clone1.transform.childCount; i += 1)
        {
            Destroy(clone1.transform.GetChild(i).gameObject);
        }
        // The old layout group is destroyed and one frame passes before the grid is added, because
        // Destroy only completes at the end of the frame.
        if (clone1.GetComponent<VerticalLayoutGroup>())
        {
            Destroy(clone1.GetComponent<VerticalLayoutGroup>());
            yield return null;
        }
        if (!clone1.GetComponent<GridLayoutGroup>())
        {
            GridLayoutGroup temp2 = clone1.AddComponent<GridLayoutGroup>();
            temp2.cellSize = new Vector2(308, 528);
            temp2.spacing = new Vector2(45, 25);
        }
        // Slots are read from sf as item1_1, item1_2 and so on until the first empty value. A slot
        // is skipped when its value is "-1" or its "item1_l" entry is "2".
        List<int> str2 = new List<int>();
        int j = 1;
        // For example, item1_1="a", item1_2="-1", item1_3="b" with item1_l3="2", and item1_4=""
        // give str2=[1].
        while (sf["item1_"+j]!=string.Empty)
        {
            if (sf["item1_" + j] != "-1"&&sf["item1_l" + j] != "2")
            {
                str2.Add(j);
            }
            j++;
        }
        // Walking str2 backwards creates the highest slot first, so it becomes the first child of
        // the grid.
        for(int i = str2.Count - 1; i >= 0; i--)
        {
            j = str2[i];
            GameObject temp1 = Instantiate((GameObject)myload("ui/ui_shop_bt1", typeof(GameObject)));
            temp1.transform.SetParent(clone1.transform);
            // The slot index is kept in the name. Substring(9) strips the nine characters of
            // "ui_itembt" to get it back, for example "ui_itembt7" becomes "7".
            temp1.name = "ui_itembt" + j;
            temp1.GetComponent<Button>().enabled = true;
            RectTransform temp13 = temp1.GetComponent<RectTransform>();
            temp13.localScale = new Vector3(1f, 1f, 1f);
            settext(temp1.transform.Find("Text0").gameObject.GetComponent<Text>(), af["keep" + sf["item1_" + j+"c"]]);
            settext(temp1.transform.Find("Text1").gameObject.GetComponent<Text>(), af["ui_item_bt1_t1"]);
            settext(temp1.transform.Find("Text2").gameObject.GetComponent<Text>(), af["keep" + sf["item1_" + j + "c"]+"c"]);
            settext(temp1.transform.Find("Button/Text").gameObject.GetComponent<Text>(), sf["item1_"+j+"name"]);
            temp1.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/keep" + sf["item1_" + j + "c"], typeof(Sprite));
            temp1.transform.Find("Image").gameObject.SetActive(false);

            tempb = temp1.gameObject.GetComponent<Button>();
            tempb.onClick.RemoveAllListeners();
            tempb.onClick.AddListener(delegate
            {
                playse1("page","0",false);
                // The handler reads the index from the card's name and not from j, because j is
                // one variable shared across the loop and would hold its last value.
                salekeep(temp1.name.Substring(9));
            });
            tempb = temp1.transform.Find("Button").gameObject.GetComponent<Button>();
            tempb.onClick.RemoveAllListeners();
            // Copying the slot value into a loop-local variable lets each button's handler keep
            // its own value.
            string temp11 = sf["item1_" + j];
            tempb.onClick.AddListener(delegate
            {
                showrecha(temp11, 0);
            });
        }
    }

    /// <summary>
    /// A new, unparented card for kept slot num, filled as the sell list's cards are. Image1's
    /// button opens the profile; the marker "Image" starts hidden. The caller parents and names it.
    /// </summary>
    GameObject rekeepbt(string num)
    {
        GameObject temp1 = Instantiate((GameObject)myload("ui/ui_keep_bt", typeof(GameObject)));
        temp1.GetComponent<Button>().enabled = true;
        settext(temp1.transform.Find("Text0").gameObject.GetComponent<Text>(), af["keep" + sf["item1_" + num + "c"]]);
        settext(temp1.transform.Find("Text1").gameObject.GetComponent<Text>(), af["ui_item_bt1_t1"]);
        settext(temp1.transform.Find("Text2").gameObject.GetComponent<Text>(), af["keep" + sf["item1_" + num + "c"] + "c"]);
        settext(temp1.transform.Find("Button/Text").gameObject.GetComponent<Text>(), sf["item1_" + num + "name"]);
        temp1.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/keep" + sf["item1_" + num + "c"], typeof(Sprite));
        temp1.transform.Find("Image").gameObject.SetActive(false);
        Button tempb = temp1.transform.Find("Image1").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        // A local copy, so the handler reads the slot's value as it was when the card was built.
        string temp11 = sf["item1_" + num];
        tempb.onClick.AddListener(delegate
        {
            playse1("page", "0", false);
            showrecha(temp11, 0);
        });
        return temp1;
    }

    /// <summary>
    /// Remembers the slot in tf["tempitem"] and asks for confirmation with a prompt built from the
    /// slot's name and kind. Confirming calls salekeep01.
    /// </summary>
    void salekeep(string num)
    {
        tf["tempitem"] = num;
        string tempt = af["ui_salekeep0"] + sf["item1_" + num + "name"] + af["ui_salekeep1"] + af["keep" + sf["item1_" + num + "c"]] + af["ui_salekeep2"];
        showchoose(tempt, "salekeep01", "", true);
    }

    void salekeep01()
    {
        // The card's marker is shown while the sale is posted and stays until salekeepc fades the
        // card out.
        string temp1 = tf["tempitem"];
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt"+ temp1+"/Image").gameObject.SetActive(true);

        // The index is inserted without quotes, so it must be numeric. For example, "3" becomes
        // {"tempitem":3}.
        tf["tempitem1"] = "{\"tempitem\":"+tf["tempitem"]+"}";
        salekeep1();
    }

    void salekeep1()
    {
        // This posts the body from tf["tempitem1"] and passes its own name as the fourth argument,
        // as tocheck1 does.
        StartCoroutine(getpost("salekeep.php", true, "salekeepc", "salekeep1", "error_to_start", string.Empty, tf["tempitem1"], false));
    }

    /// <summary>
    /// After a successful sale, updates money and fades out the sold card, found again through
    /// tf["tempitem"].
    /// </summary>
    void salekeepc()
    {
        changemoney();
        StartCoroutine(FadeOut(GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"]).gameObject, 0.3f, "", 0, 0, true));
    }

    /// <summary>
    /// Builds the coin list as a vertical column of rows, one for each coin type the player holds.
    /// bt2 switches back to the kept-item grid.
    /// </summary>
    IEnumerator showshop2_2()//金币
    {
        GameObject clone = GameObject.Find("ui_shop");
        settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(), af["ui_itembt3"]);
        settext(clone.transform.Find("bt2/Text").gameObject.GetComponent<Text>(), af["ui_itembt1"]);
        clone.transform.Find("bt3").gameObject.SetActive(false);
        clone.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(726f, -165f);
        clone.transform.Find("bt2").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(441f, -153f);
        Button tempb = clone.transform.Find("bt2").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page","0",false);
            StartCoroutine(showshop2_1());
        });

        GameObject clone1 = clone.transform.Find("Image").Find("scrollrect").Find("content").gameObject;
        for (int i = 0; i < clone1.transform.childCount; i += 1)
        {
            Destroy(clone1.transform.GetChild(i).gameObject);
        }
        if (clone1.GetComponent<GridLayoutGroup>())
        {
            Destroy(clone1.GetComponent<GridLayoutGroup>());
            yield return null;
        }
        // childControlHeight is false, so each row keeps the prefab's height while its width is
        // stretched to the column.
        if (!clone1.GetComponent<VerticalLayoutGroup>())
        {
            VerticalLayoutGroup temp2 = clone1.AddComponent<VerticalLayoutGroup>();
            temp2.childAlignment = TextAnchor.UpperCenter;
            temp2.childControlHeight = false;
            temp2.childControlWidth = true;
            temp2.spacing = 10f;
        }
        // af["coincount"] sets how many coin types are checked, from 1 up to that number
        // inclusive.
        int all = strtonum(af["coincount"]);
        for (int i = 1; i <= all; i++)
        {
            if (sf["coin" + i]!=string.Empty)
            {
                // A coin type is listed only if its sf count is non-empty and above zero. Its
                // count is shown as "X" followed by the number.
                if (strtonum(sf["coin" + i])>0)
                {
                    GameObject temp1 = (GameObject)Instantiate(myload("ui/ui_shop_bt", typeof(GameObject)));
                    temp1.transform.SetParent(clone1.transform);
                    temp1.name = "ui_itembt" + i;
                    temp1.GetComponent<Button>().enabled = true;
                    RectTransform temp13 = temp1.GetComponent<RectTransform>();
                    temp13.localScale = new Vector3(1f, 1f, 1f);
                    settext(temp1.transform.Find("Text0").gameObject.GetComponent<Text>(), af["coin" + i]);
                    settext(temp1.transform.Find("Text1").gameObject.GetComponent<Text>(), af["coin" + i + "t"]);
                    settext(temp1.transform.Find("Text2").gameObject.GetComponent<Text>(), af["coin" + i + "c"]);
                    settext(temp1.transform.Find("Text3").gameObject.GetComponent<Text>(), "X" + sf["coin" + i]);
                    temp1.transform.Find("Image0").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/icon1", typeof(Sprite));
                    temp1.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = (Sprite)myload("ui/coin1", typeof(Sprite));

                    tempb = temp1.gameObject.GetComponent<Button>();
                    tempb.onClick.RemoveAllListeners();
                    tempb.onClick.AddListener(delegate
                    {
                        playse1("page","0",false);
                        // The same name-to-index recovery as on the kept-item cards. The handler
                        // opens the sale panel for this coin type.
                        salecoin(temp1.name.Substring(9));
                    });
                }
            }
        }
    }

    /// <summary>
    /// Marks the coin row as busy and opens a sale panel with three quantity buttons. Each button
    /// posts a different amount, and salecoinc then updates or removes the row.
    /// </summary>
    void salecoin(string num)
    {
        tf["tempitem"] = num;
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(true);
        GameObject clone = (GameObject)Instantiate(myload("ui/ui_shoptip", typeof(GameObject)));
        clone.transform.SetParent(myui.transform);
        // Releases assets that nothing references any more, right after the panel is created.
        Resources.UnloadUnusedAssets();
        RectTransform temp13 = clone.GetComponent<RectTransform>();
        temp13.localScale = new Vector3(1f, 1f, 1f);
        // Zero offsets stretch the panel to fill myui.
        temp13.offsetMin = new Vector2(0f, 0f);
        temp13.offsetMax = new Vector2(0f, 0f);
        clone.name = "ui_shoptip";
        settext(clone.transform.Find("Button0/Text").gameObject.GetComponent<Text>(), af["ui_shoptip1"]);
        settext(clone.transform.Find("Button1/Text").gameObject.GetComponent<Text>(), af["ui_shoptip2"]);
        settext(clone.transform.Find("Button2/Text").gameObject.GetComponent<Text>(), af["ui_shoptip3"]);
        Button tempb = clone.transform.Find("Button0").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page","0",false);
            // The body carries the coin index and the amount. For example, index "2" gives
            // {"b":2,"n":1}, and the other buttons send 10 and 1000.
            tf["tempitem1"] = "{\"b\":" + num + ",\"n\":" + 1 + "}";
            salecoin1();
            // The panel fades out right after the post starts. Tapping the backdrop closes it
            // without selling and clears the item's busy overlay.
            StartCoroutine(FadeOut(clone, 0.3f, "", 0, 0, true));
        });
        tempb = clone.transform.Find("Button1").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page","0",false);
            // The amount sent here is 10.
            tf["tempitem1"] = "{\"b\":" + num + ",\"n\":" + 10 + "}";
            salecoin1();
            StartCoroutine(FadeOut(clone, 0.3f, "", 0, 0, true));
        });
        tempb = clone.transform.Find("Button2").gameObject.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            playse1("page","0",false);
            tf["tempitem1"] = "{\"b\":" + num + ",\"n\":" + 1000 + "}";
            salecoin1();
            StartCoroutine(FadeOut(clone, 0.3f, "", 0, 0, true));
        });
        tempb = clone.GetComponent<Button>();
        tempb.onClick.RemoveAllListeners();
        tempb.onClick.AddListener(delegate
        {
            GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(false);
            StartCoroutine(FadeOut(clone, 0.3f, "", 0, 0, true));
        });
        StartCoroutine(FadeIn(clone, 0.3f, "", 0, 0, false));
    }

    /// <summary>
    /// Posts the body stored by the chosen button. Like salekeep1, it passes its own name as the
    /// fourth argument to getpost.
    /// </summary>
    void salecoin1()
    {
        StartCoroutine(getpost("salecoins.php", true, "salecoinc", "salecoin1", "error_to_start", string.Empty, tf["tempitem1"], false));
    }

    /// <summary>
    /// Runs after a successful sale. It reads the coin count now in sf for the row stored in
    /// tf["tempitem"].
    /// </summary>
    void salecoinc()
    {
        changemoney();
        // A count of zero or less fades the row away. Otherwise the busy marker is hidden and the
        // count is refreshed, for example to "X5" when five remain.
        int temp1 = strtonum(sf["coin" + tf["tempitem"]]);
        if(temp1 <= 0)
        {
            StartCoroutine(FadeOut(GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"]).gameObject, 0.3f, "", 0, 0, true));
        }
        else
        {
            GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"] + "/Image").gameObject.SetActive(false);
            settext(GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"] + "/Text3").gameObject.GetComponent<Text>(), "X" + temp1);
        }
    }
  
}
