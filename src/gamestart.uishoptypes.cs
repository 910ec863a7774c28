/*
 * Builds and drives the in-game shop screens: a side menu of shop sections, item lists created
 * from prefabs, and the purchase steps behind each entry. showshop1 sets up the menu and back
 * button, then starts showshop1_1, which clears the item list and fills it with either books or a
 * numbered item set, depending on sf["onmiao"]; showshop1_2 is the second tab and fills the list
 * through showshopcostcontent. Every purchase first stores the chosen item number in
 * tf["tempitem"], and sometimes a JSON body in tf["tempitem1"], then posts through getpost. The
 * matching completion method reads those same keys back, so the pending item must not be
 * overwritten before the reply arrives. Real-money entries go through buycost, which branches per
 * platform, and getandroidbuy2 fetches an order string before calling into Android.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

public partial class gamestart : MonoBehaviour
{
    /// <summary>
    /// Labels the four side buttons from af and places them. The second to fourth buttons open the
    /// other shop sections, and backbt closes the shop through disshop. It ends by starting
    /// showshop1_1, so the item list is always rebuilt when this menu opens.
    /// </summary>
    void showshop1()
    {
        var c0 = GameObject.Find("ui_shopsys");
        settext(c0.transform.Find("bt1/Text").gameObject.GetComponent<Text>(), af["ui_shopbt1"]);
        settext(c0.transform.Find("bt2/Text").gameObject.GetComponent<Text>(), af["ui_shopbt2"]);
        settext(c0.transform.Find("bt3/Text").gameObject.GetComponent<Text>(), af["ui_shopbt3"]);
        settext(c0.transform.Find("bt4/Text").gameObject.GetComponent<Text>(), af["ui_shopbt4"]);
        c0.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-202, -244);
        c0.transform.Find("bt2").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-147, -424);
        c0.transform.Find("bt3").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-147, -604);
        // When bt1's marker image is visible, that highlight moves to bt3. bt1's marker is hidden
        // in every case.
        if (GameObject.Find("ui_shopsys").transform.Find("bt1/Image").gameObject.active)
        {
            GameObject.Find("ui_shopsys").transform.Find("bt3/Image").gameObject.SetActive(true);
        }
        c0.transform.Find("bt1/Image").gameObject.SetActive(false);
        Button bttn = c0.transform.Find("bt2").gameObject.GetComponent<Button>();
        // Listeners are cleared before each AddListener because the same buttons are set up again
        // on every visit; without this one click would run its action several times.
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            showshop2();
        });
        bttn = c0.transform.Find("bt3").gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            showshop3();
        });
        bttn = c0.transform.Find("bt4").gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            showshop4();
        });
        // The fourth section exists only when sf["onmiao"] is exactly "2". For any other value,
        // including empty, the button is hidden and keeps its old position.
        if (sf["onmiao"] != "2")
        {
            c0.transform.Find("bt4").gameObject.SetActive(false);
        }
        else
        {
            c0.transform.Find("bt4").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(-147, -784);
        }
        var c1 = GameObject.Find("ui_shop");
        settext(c1.transform.Find("backbt/Text").gameObject.GetComponent<Text>(), af["ui_back"]);
        bttn = c1.transform.Find("backbt").gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            disshop();
        });
        c1.transform.Find("bt2").gameObject.SetActive(true);
        StartCoroutine(showshop1_1());
    }
    /// <summary>
    /// Coroutine for the first tab. It relabels and places bt1/bt2, points bt2 at showshop1_2 and
    /// hides bt3, then rebuilds the scroll content as a vertical list. Sets creatdone once every
    /// entry has been created.
    /// </summary>
    IEnumerator showshop1_1()
    {
        var clone = GameObject.Find("ui_shop");
        settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(), af["ui_itembt2"]);
        settext(clone.transform.Find("bt2/Text").gameObject.GetComponent<Text>(), af["ui_itembt3"]);
        clone.transform.Find("bt3").gameObject.SetActive(false);
        clone.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(441, -165);
        clone.transform.Find("bt2").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(726, -153);
        var bttn = clone.transform.Find("bt2").gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            StartCoroutine(showshop1_2());
        });
        var shopitems = clone.transform.Find("Image/scrollrect/content").gameObject;
        // Destroy takes effect at the end of the frame, so removing children by index here does
        // not shift the indices during the loop.
        for (int i = 0; i < shopitems.transform.childCount; i++)
        {
            Destroy(shopitems.transform.GetChild(i).gameObject);
        }
        // The content object may still hold a grid from another view. Waiting one frame after
        // destroying it lets the grid actually go before a vertical group is added to the same
        // object.
        if (shopitems.GetComponent<GridLayoutGroup>())
        {
            Destroy(shopitems.GetComponent<GridLayoutGroup>());
            yield return null;
        }
        // Only added when missing, so repeated visits reuse the existing vertical layout and its
        // settings.
        if (!shopitems.GetComponent<VerticalLayoutGroup>())
        {
            var vr = shopitems.AddComponent<VerticalLayoutGroup>() as VerticalLayoutGroup;
            vr.childAlignment = TextAnchor.UpperCenter;
            vr.childControlWidth = true;
            vr.childControlHeight = false;
            vr.spacing = 10;
        }
        if (sf["onmiao"] != "2")
        {

            // Books 1..bookcount are listed, but only those whose sf["item2_" + i] is not "1". All
            // books show the same price, af["bookc"]. If bookcount parses to 0, the list stays
            // empty.
            int m = strtonum(af["bookcount"]);
            for (int i = 1; i <= m; i++)
            {
                if (sf["item2_" + i] != "1")
                {
                    var clone0 = Instantiate(myload("ui/ui_shop_bt", typeof(GameObject))) as GameObject;
                    clone0.transform.SetParent(shopitems.transform);
                    // The entry name carries the item number and is read back in the click
                    // handler. "ui_itembt" is nine characters long, so for "ui_itembt7",
                    // Substring(9) gives "7".
                    clone0.name = "ui_itembt" + i;
                    RectTransform aRectTransform = clone0.GetComponent<RectTransform>() as RectTransform;
                    // Resets scale after SetParent, which keeps the world scale and can leave the
                    // entry scaled to the canvas.
                    aRectTransform.localScale = new Vector3(1, 1, 1);
                    settext(clone0.transform.Find("Text0").gameObject.GetComponent<Text>(), af["book" + i]);
                    settext(clone0.transform.Find("Text1").gameObject.GetComponent<Text>(), af["book" + i + "t"]);
                    settext(clone0.transform.Find("Text2").gameObject.GetComponent<Text>(), af["bookc"]);
                    clone0.transform.Find("Text3").gameObject.SetActive(false);
                    clone0.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = myload("ui/book1", typeof(Sprite)) as Sprite;
                    clone0.transform.Find("Image0").gameObject.GetComponent<Image>().sprite = myload("ui/icon1", typeof(Sprite)) as Sprite;
                    Button bttn2 = clone0.gameObject.GetComponent<Button>();
                    bttn2.onClick.RemoveAllListeners();
                    bttn2.onClick.AddListener(delegate () {
                        playse1("page", "0", false);
                        buybook(clone0.name.Substring(9));
                    });
                }
            }
        }
        else
        {
            // Lists every item 1..miaoitemcount. Each entry shows its name, text and price from
            // af, and the owned count from sf.
            int m = strtonum(af["miaoitemcount"]);
            for (int i = 1; i <= m; i++)
            {
                var clone0 = Instantiate(myload("ui/ui_shop_bt", typeof(GameObject))) as GameObject;
                clone0.transform.SetParent(shopitems.transform);
                clone0.name = "ui_itembt" + i;
                RectTransform aRectTransform = clone0.GetComponent<RectTransform>() as RectTransform;
                aRectTransform.localScale = new Vector3(1, 1, 1);
                settext(clone0.transform.Find("Text0").gameObject.GetComponent<Text>(), af["miaoitem" + i]);
                settext(clone0.transform.Find("Text1").gameObject.GetComponent<Text>(), af["miaoitem" + i + "t"]);
                settext(clone0.transform.Find("Text2").gameObject.GetComponent<Text>(), af["miaoitem" + i + "c"]);
                // A missing count is stored as "0" here, so the "X" label and later reads of
                // sf["miaoitem" + i] always have a number to show.
                if (sf["miaoitem" + i] == string.Empty)
                {
                    sf["miaoitem" + i] = "0";
                }
                settext(clone0.transform.Find("Text3").gameObject.GetComponent<Text>(), "X" + sf["miaoitem" + i]);
                clone0.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = myload("ui/miaoitem" + i, typeof(Sprite)) as Sprite;
                clone0.transform.Find("Image0").gameObject.GetComponent<Image>().sprite = myload("ui/icon1", typeof(Sprite)) as Sprite;
                Button bttn2 = clone0.gameObject.GetComponent<Button>();
                bttn2.onClick.RemoveAllListeners();
                bttn2.onClick.AddListener(delegate () {
                    playse1("page", "0", false);
                    buymiaoitem(clone0.name.Substring(9));
                });
            }
        }
        creatdone = true;
    }
    /// <summary>
    /// Opens a quantity chooser for item num. This path is used only for item "1". The three
    /// buttons post a JSON body with n set to 1, 10 or 1000; for item 1 with n 10 the body is
    /// {"b":1,"n":10}. The entry's marker image is shown while the chooser is open, and hidden
    /// again on any button or on a tap on the background.
    /// </summary>
    void buymiaoitem0(string num)
    {
        tf["tempitem"] = num;
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(true);
        var clone0 = Instantiate(myload("ui/ui_shoptip", typeof(GameObject))) as GameObject;
        clone0.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        RectTransform aRectTransform = clone0.GetComponent<RectTransform>() as RectTransform;
        aRectTransform.localScale = new Vector3(1, 1, 1);
        // Zero offsets stretch the chooser to fill its parent's rect under myui.
        aRectTransform.offsetMin = new Vector2(0, 0);
        aRectTransform.offsetMax = new Vector2(0, 0);
        clone0.name = "ui_shoptip";
        settext(clone0.transform.Find("Button0/Text").gameObject.GetComponent<Text>(), af["ui_shoptip11"]);
        settext(clone0.transform.Find("Button1/Text").gameObject.GetComponent<Text>(), af["ui_shoptip21"]);
        settext(clone0.transform.Find("Button2/Text").gameObject.GetComponent<Text>(), af["ui_shoptip31"]);
        Button bttn = clone0.transform.Find("Button0").gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            // Built before buymiaoitem1_1 runs, because that method posts whatever tf["tempitem1"]
            // holds at the time.
            tf["tempitem1"] = "{\"b\":" + num + ",\"n\":" + 1 + "}";
            buymiaoitem1_1();
            GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(false);
            StartCoroutine(FadeOut(clone0, 0.3f, string.Empty, 0f, 0f, true, null));

        });
        bttn = clone0.transform.Find("Button1").gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            tf["tempitem1"] = "{\"b\":" + num + ",\"n\":" + 10 + "}";
            buymiaoitem1_1();
            GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(false);
            StartCoroutine(FadeOut(clone0, 0.3f, string.Empty, 0f, 0f, true, null));

        });
        bttn = clone0.transform.Find("Button2").gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            tf["tempitem1"] = "{\"b\":" + num + ",\"n\":" + 1000 + "}";
            buymiaoitem1_1();
            GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(false);
            StartCoroutine(FadeOut(clone0, 0.3f, string.Empty, 0f, 0f, true, null));

        });
        // A tap on the panel's own button closes it without buying and only clears the marker.
        bttn = clone0.gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(false);
            StartCoroutine(FadeOut(clone0, 0.3f, string.Empty, 0f, 0f, true, null));
        });
        StartCoroutine(FadeIn(clone0, 0.3f, string.Empty, 0f, 0f, false));
    }
    /// <summary>
    /// Checks sf["miao_money"] against the single-unit price before any request. For money 50 and
    /// price 80, 50 - 80 &lt; 0 shows the no-money alert and stops. Item "1" goes to the quantity
    /// chooser. Every other item is bought one at a time through buymiaoitem1, with its marker
    /// shown until the reply.
    /// </summary>
    void buymiaoitem(string num)
    {
        int m = strtonum(sf["miao_money"]);
        int n = strtonum(af["miaoitem" + num + "c"]);
        if (m - n < 0)
        {
            showalert(af["nomoney"], string.Empty, false, false);
            return;
        }
        if (num == "1")
        {
            buymiaoitem0(num);
            return;
        }
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(true);
        tf["tempitem"] = num;
        buymiaoitem1();
    }
    /// <summary>
    /// Posts tf["tempitem"] to buymiaoitem.php. The completion and other steps are given to getpost
    /// as method names in strings, not as delegates.
    /// </summary>
    void buymiaoitem1()
    {
        StartCoroutine(getpost("buymiaoitem.php", true, "buymiaoitem2", "buymiaoitem1", "error_to_start", string.Empty,
            tf["tempitem"], false));
    }
    /// <summary>
    /// Posts the quantity JSON from tf["tempitem1"]. It uses the same completion, buymiaoitem2, as
    /// the single-item purchase.
    /// </summary>
    void buymiaoitem1_1()
    {
        StartCoroutine(getpost("buymiaoitems.php", true, "buymiaoitem2", "buymiaoitem1_1", "error_to_start", string.Empty,
            tf["tempitem1"], false));
    }
    /// <summary>
    /// Refreshes the money display, then rewrites the entry's "X" count from sf. It uses
    /// tf["tempitem"] to find both the entry and the count, so that key must still name the bought
    /// item.
    /// </summary>
    void buymiaoitem2()
    {
        changemoney();
        settext(GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"] + "/Text3").gameObject.GetComponent<Text>(), "X" + sf["miaoitem" + tf["tempitem"]]);
    }
    /// <summary>
    /// Checks sf["money"] against the shared book price af["bookc"] before posting. The marker
    /// image stays on while the request runs.
    /// </summary>
    void buybook(string num)
    {
        int m = strtonum(sf["money"]);
        int n = strtonum(af["bookc"]);
        if (m - n < 0)
        {
            showalert(af["nomoney"], string.Empty, false, false);
            return;
        }
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(true);
        tf["tempitem"] = num;
        buybook1();
    }
    void buybook1()
    {
        StartCoroutine(getpost("buybook.php", true, "buybook2", "buybook1", "error_to_start", string.Empty,
            tf["tempitem"], false));
    }
    /// <summary>
    /// After a book is bought, its entry fades out of the list, matching showshop1_1, which leaves
    /// owned books out on the next rebuild.
    /// </summary>
    void buybook2()
    {
        changemoney();
        StartCoroutine(FadeOut(
            GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"]).gameObject, 0.3f, string.Empty, 0f, 0f, true, null));
    }
    /// <summary>
    /// Second tab: swaps the labels and positions of bt1 and bt2 relative to showshop1_1 and points
    /// bt2 back to that tab. It resets the list layout the same way before handing the filling to
    /// showshopcostcontent.
    /// </summary>
    IEnumerator showshop1_2()
    {
        var clone = GameObject.Find("ui_shop");
        settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(), af["ui_itembt3"]);
        settext(clone.transform.Find("bt2/Text").gameObject.GetComponent<Text>(), af["ui_itembt2"]);
        clone.transform.Find("bt3").gameObject.SetActive(false);
        clone.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(726, -165);
        clone.transform.Find("bt2").gameObject.GetComponent<RectTransform>().anchoredPosition = new Vector2(441, -153);
        var bttn = clone.transform.Find("bt2").gameObject.GetComponent<Button>();
        bttn.onClick.RemoveAllListeners();
        bttn.onClick.AddListener(delegate () {
            playse1("page", "0", false);
            StartCoroutine(showshop1_1());
        });
        var shopitems = clone.transform.Find("Image/scrollrect/content").gameObject;
        for (int i = 0; i < shopitems.transform.childCount; i++)
        {
            Destroy(shopitems.transform.GetChild(i).gameObject);
        }
        if (shopitems.GetComponent<GridLayoutGroup>())
        {
            Destroy(shopitems.GetComponent<GridLayoutGroup>());
            yield return null;
        }
        if (!shopitems.GetComponent<VerticalLayoutGroup>())
        {
            var vr = shopitems.AddComponent<VerticalLayoutGroup>() as VerticalLayoutGroup;
            vr.childAlignment = TextAnchor.UpperCenter;
            vr.childControlWidth = true;
            vr.childControlHeight = false;
            vr.spacing = 10;
        }
        showshopcostcontent();
    }
    /// <summary>
    /// Builds a confirmation text from three af fragments around the price and item name; for price
    /// 30 it reads ui_buyitem0 + "30" + ui_buyitem1 + name + ui_buyitem2. The item is kept in
    /// tf["tempitem"] so that buyitem01, named by string in showchoose, can pick it up after
    /// confirmation.
    /// </summary>
    void buyitem(string num)
    {
        int n = strtonum(af["item" + num + "c"]);
        tf["tempitem"] = num;
        string str = af["ui_buyitem0"] + n + af["ui_buyitem1"] + af["item" + num] + af["ui_buyitem2"];
        showchoose(str, "buyitem01", string.Empty, true);
    }
    /// <summary>
    /// Checks the player's fish, not money, against the item's price. The JSON body for item 4 is
    /// {"tempitem":4}, with the number written unquoted.
    /// </summary>
    void buyitem01()
    {
        string num = tf["tempitem"];
        int m = strtonum(sf["fish"]);
        int n = strtonum(af["item" + num + "c"]);
        if (m - n < 0)
        {
            showalert(af["nofish"], string.Empty, false, false);
            return;
        }
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + num + "/Image").gameObject.SetActive(true);
        tf["tempitem1"] = "{\"tempitem\":" + tf["tempitem"] + "}";
        buyitem1();
    }
    void buyitem1()
    {
        StartCoroutine(getpost("buyitem.php", true, "buyitemc", "buyitem1", "error_to_start", string.Empty,
            tf["tempitem1"], false));
    }
    /// <summary>
    /// changefish runs as a coroutine while changemoney runs at once. The count label reads
    /// sf["item3_" + n], and the marker is cleared here rather than in the request method.
    /// </summary>
    void buyitemc()
    {
        StartCoroutine(changefish());
        changemoney();
        settext(GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"] + "/Text3").gameObject.GetComponent<Text>(), "X" + sf["item3_" + tf["tempitem"]]);
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/ui_itembt" + tf["tempitem"] + "/Image").gameObject.SetActive(false);
    }
    /// <summary>
    /// num here is the name of an entry under the content object, not a bare number, and it is
    /// prefixed with af["costname"] to form the product id. Android gets a chooser panel, iOS buys
    /// straight through the mybuy component on "root", and on other platforms only the marker image
    /// is shown.
    /// </summary>
    void buycost(string num)
    {
        tf["tempitem"] = num;
        GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/" + num + "/Image").gameObject.SetActive(true);
        num = af["costname"] + num;
        if (Application.platform == RuntimePlatform.Android)
        {
            // Removes any chooser still open, so at most one ui_androidbuy panel exists.
            Destroy(GameObject.Find("ui_androidbuy"));
            var clone0 = Instantiate(myload("ui/ui_androidbuy", typeof(GameObject))) as GameObject;
            clone0.transform.SetParent(myui.transform);
            clone0.name = "ui_androidbuy";
            RectTransform aRectTransform = clone0.GetComponent<RectTransform>() as RectTransform;
            aRectTransform.localScale = new Vector3(1, 1, 1);
            aRectTransform.offsetMax = new Vector2(0, 0);
            aRectTransform.offsetMin = new Vector2(0, 0);
            settext(clone0.transform.Find("Button0/Text").gameObject.GetComponent<Text>(), af["ui_androidbuy0"]);
            settext(clone0.transform.Find("Button1/Text").gameObject.GetComponent<Text>(), af["ui_androidbuy1"]);
            settext(clone0.transform.Find("Button2/Text").gameObject.GetComponent<Text>(), af["ui_androidbuy2"]);
            Button bttn = clone0.GetComponent<Button>();
            bttn.onClick.RemoveAllListeners();
            bttn.onClick.AddListener(delegate () {
                playse1("page", "0", false);
                StartCoroutine(FadeOut(clone0, 0.3f, string.Empty, 0f, 0f, true, null));
            });

            // Each of the three payment buttons stays only when its af flag is exactly "2";
            // otherwise it is destroyed, so the panel can end up with no payment option and only
            // the close-on-tap background.
            if (af["b_androidbuy0"] == "2")
            {
                bttn = clone0.transform.Find("Button0").gameObject.GetComponent<Button>();
                bttn.onClick.RemoveAllListeners();
                bttn.onClick.AddListener(delegate () {
                    playse1("page", "0", false);
                    StartCoroutine(FadeOut(clone0, 0.3f, string.Empty, 0f, 0f, true, null));
                    showwaiticon();
                    // The wait icon is hidden by waittime0 after 10 seconds, so it does not stay
                    // up when the purchase call brings no response.
                    StartCoroutine(waittime0(10f, "diswaiticon", null));
                    GameObject.Find("root").GetComponent<mybuy>().BuyConsumable(num);
                });
            }
            else
            {
                Destroy(clone0.transform.Find("Button0").gameObject);
            }

            if (af["b_androidbuy1"] == "2")
            {
                bttn = clone0.transform.Find("Button1").gameObject.GetComponent<Button>();
                bttn.onClick.RemoveAllListeners();
                bttn.onClick.AddListener(delegate () {
                    playse1("page", "0", false);
                    StartCoroutine(FadeOut(clone0, 0.3f, string.Empty, 0f, 0f, true, null));
                    showwaiticon();
                    StartCoroutine(getandroidbuy1(num));
                });
            }
            else
            {
                Destroy(clone0.transform.Find("Button1").gameObject);
            }

            if (af["b_androidbuy2"] == "2")
            {
                bttn = clone0.transform.Find("Button2").gameObject.GetComponent<Button>();
                bttn.onClick.RemoveAllListeners();
                bttn.onClick.AddListener(delegate () {
                    playse1("page", "0", false);
                    StartCoroutine(FadeOut(clone0, 0.3f, string.Empty, 0f, 0f, true, null));
                    showwaiticon();
                    StartCoroutine(getandroidbuy2(num));
                });
            }
            else
            {
                Destroy(clone0.transform.Find("Button2").gameObject);
            }

            StartCoroutine(FadeIn(clone0, 0.3f, string.Empty, 0f, 0f, false));
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            showwaiticon();
            StartCoroutine(waittime0(10f, "diswaiticon", null));
            GameObject.Find("root").GetComponent<mybuy>().BuyConsumable(num);
        }
    }
    /// <summary>
    /// Coroutine for the third Android payment option. It needs checknet to pass, then requests an
    /// order string from the server and hands it to an Android Java class along with the current
    /// activity. It ends by asking the player to confirm the payment through androidbuy2check.
    /// </summary>
    IEnumerator getandroidbuy2(string num)
    {

        if (checknet())
        {
            // ongetpost is a shared flag: the coroutine waits frame by frame until no other
            // request holds it, takes it, and clears it once the reply has arrived.
            while (ongetpost)
            {
                yield return null;
            }
            ongetpost = true;
            WWWForm f = new WWWForm();
            f.AddField("uuid", _uuid);
            f.AddField("username", _username);
            f.AddField("pw", _pw);
            f.AddField("version", Application.version);
            f.AddField("la", mylanguage);
            // The form reports the platform as "android" or "ios", and "pc" for anything else.
            string plan = "pc";
            if (Application.platform == RuntimePlatform.Android)
            {
                plan = "android";
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                plan = "ios";
            }
            f.AddField("plan", plan);
            // The product id from buycost is sent in "data". The reply text is used as the order
            // info as it stands.
            f.AddField("postid", -1);
            f.AddField("data", num);
            string url = "https://shop.gamestore.example:14433/alint2/orderinfo.php";
            WWW w = new WWW(url, f);
            yield return w;
            ongetpost = false;
            mylog(w.text);
            string orderInfo = w.text;
            w.Dispose();
            // Cleared first, so an empty reply never leaves an older order string in
            // tf["androidbuy2"].
            tf["androidbuy2"] = string.Empty;
            if (orderInfo != string.Empty)
            {
                tf["androidbuy2"] = orderInfo;
                AndroidJavaClass ajc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject ajc0 = ajc.GetStatic<AndroidJavaObject>("currentActivity");
                AndroidJavaObject ajc1 = new AndroidJavaObject("com.meldevik.mm.Alipayact");
                mylog("支付宝5a call payuniv2 start");
                ajc1.Call("payuniv2", orderInfo, ajc0);
                mylog("支付宝6a call payuniv2 end");
                // Waits a fixed three seconds after the Java call before hiding the wait icon and
                // showing the confirmation prompt.
                yield return new WaitForSeconds(3);
                diswaiticon();
                showchoose(af["ui_androidbuy2check"], "androidbuy2check", string.Empty, true);
            }
            else
            {
                diswaiticon();
                showalert(af["alert_androidbuy2w1"], string.Empty, false, false);
            }
        }
    }
    /// <summary>
    /// Runs when the player confirms in the prompt. It shows a follow-up alert and then starts
    /// androidbuy2check1.
    /// </summary>
    void androidbuy2check()
    {
        showalert(af["ui_androidbuy2check1"], string.Empty, false, false);
        StartCoroutine(androidbuy2check1());
    }
}
