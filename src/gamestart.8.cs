/*
 * Drives a shop panel with two views, plus a character info popup. usekeep_1 fills a grid with
 * owned item1 entries. chooseusekeepbt lets up to three of them be marked, and enterusekeep sends
 * the marked set to usekeep.php. usekeep_2 turns the same panel into a vertical list of pri
 * exchange buttons, and bt2 switches between the two views. showrecha fetches or builds character
 * data, then showchainfo0 builds a popup that fades in and is destroyed on click. Steps that take
 * no arguments pass their data through the sf, tf and af dictionaries.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;
public partial class gamestart : MonoBehaviour{
          /// <summary>
          /// Builds the selection view: shows back, enter and the counter, places bt1 and bt2 the
          /// opposite way round from usekeep_2, and resets the counter to 0/3.
          /// </summary>
          IEnumerator usekeep_1() {
            var root = GameObject.Find("ui_shop");
                    root.transform.Find("backbt").gameObject.SetActive(true);
                    root.transform.Find("enterbt").gameObject.SetActive(true);
                    root.transform.Find("Image/Text").gameObject.SetActive(true);
                    root.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition=new Vector3(-744,-50,0);
                    root.transform.Find("bt2").gameObject.GetComponent<RectTransform>().anchoredPosition=new Vector3(-456,-41,0);
                    settext(root.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["ui_itembt1"]);
                    settext(root.transform.Find("bt2/Text").gameObject.GetComponent<Text>(),af["ui_shopbt3"]);
                    settext(root.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
                    settext(root.transform.Find("enterbt/Text").gameObject.GetComponent<Text>(),af["ui_enter"]);
                    settext(root.transform.Find("Image/Text").gameObject.GetComponent<Text>(),"0/3");
                    settext(root.transform.Find("tipimage/Text").gameObject.GetComponent<Text>(),af["ui_manual_usekeep1"]);
                    Button buttonenterbt = root.transform.Find("enterbt").gameObject.GetComponent<Button>();
                    // Enter starts disabled because nothing is marked yet; chooseusekeepbt enables
                    // it once at least one entry is marked.
                    buttonenterbt.interactable = false;
// Clearing the listeners before adding one keeps handlers from stacking when the views are
// switched repeatedly, which would otherwise fire enterusekeep more than once per click.
buttonenterbt.onClick.RemoveAllListeners();
buttonenterbt.onClick.AddListener(()=>{
playse1("page","0",false);
enterusekeep();
});
                    Button buttonbackbt = root.transform.Find("backbt").gameObject.GetComponent<Button>();
                    buttonbackbt.interactable = true;
buttonbackbt.onClick.RemoveAllListeners();
buttonbackbt.onClick.AddListener(()=>{
playse1("page","0",false);
disusekeep();
});
Button buttonbt2 = root.transform.Find("bt2").gameObject.GetComponent<Button>();
buttonbt2.onClick.RemoveAllListeners();
buttonbt2.onClick.AddListener(()=>{
playse1("page","0",false);
StartCoroutine(usekeep_2());
});
            // Destroy is deferred to the end of the frame, so childCount stays fixed during this
            // loop and indexing by k reaches every old child.
            var content = root.transform.Find("Image/scrollrect/content").gameObject;
            for (int k=0; k<content.transform.childCount; k++)
            {
                Destroy(content.transform.GetChild(k).gameObject);
            }
            // The vertical group from usekeep_2 is removed and the coroutine waits one frame so
            // the deferred Destroy completes before a grid layout group is added to the same
            // object.
            if (content.GetComponent<VerticalLayoutGroup>())
            {
                Destroy(content.GetComponent<VerticalLayoutGroup>());
                yield return null;
            }
            // An existing grid group is reused as is; otherwise one is created with the entry cell
            // size and spacing.
            if (content.GetComponent<GridLayoutGroup>()) {

            }
            else {
                var group = content.AddComponent<GridLayoutGroup>();
                group.cellSize = new Vector2(308, 528);
                group.spacing = new Vector2(45, 25);
            }
            // Scans item1_1, item1_2 and onward until the first empty value, skipping "-1" slots.
            // For example, values "a", "-1", "b", "" give l1 = [1, 3], and anything after an empty
            // slot is never listed.
            List<int> l1 = new List<int>{};
                     int i = 1;
                     while(sf["item1_"+i] != string.Empty)
                    {
                      if(sf["item1_"+i] != "-1")
                      {
                        l1.Add(i);
                      }
                      i++;
                    }   
// Walks l1 backwards, so the highest index appears first in the grid.
for (int j1 = l1.Count-1; j1>=0; j1--)
{
i=l1[j1];
var obj = rekeepbt(numtostr(i));
obj.transform.SetParent(content.transform);
// The name holds the index after the 9-character prefix ui_keepbt; chooseusekeepbt and
// enterusekeep recover it with Substring(9).
obj.name = "ui_keepbt"+i;
var rect = obj.GetComponent<RectTransform>();
rect.localScale = new Vector3(1,1,1);
rect.localPosition = new Vector3(0,0,0);
// Entries whose item1_l value is "2" are still shown but cannot be clicked.
if(sf["item1_l"+i]=="2"){obj.GetComponent<Button>().interactable = false;}else{obj.GetComponent<Button>().interactable = true;}
var buttonobj = obj.gameObject.GetComponent<Button>();
    buttonobj.onClick.RemoveAllListeners();
    buttonobj.onClick.AddListener(()=>{
       playse1("page","0",false);
       // The index is read back from obj.name instead of i, because i is declared outside the loop
       // and a captured i would hold its last value for every button.
       chooseusekeepbt(obj.name.Substring(9));
    });
}
    }
          /// <summary>
          /// Builds the exchange view: hides back, enter and the counter, swaps the bt1 and bt2
          /// positions and labels, and makes bt2 return to usekeep_1.
          /// </summary>
          IEnumerator usekeep_2() {
            var root = GameObject.Find("ui_shop");
                    root.transform.Find("backbt").gameObject.SetActive(false);
                    root.transform.Find("enterbt").gameObject.SetActive(false);
                    root.transform.Find("Image/Text").gameObject.SetActive(false);
                    root.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition=new Vector3(-456,-50,0);
                    root.transform.Find("bt2").gameObject.GetComponent<RectTransform>().anchoredPosition=new Vector3(-744,-41,0);
                    settext(root.transform.Find("bt2/Text").gameObject.GetComponent<Text>(),af["ui_itembt1"]);
                    settext(root.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["ui_shopbt3"]);
Button buttonbt2 = root.transform.Find("bt2").gameObject.GetComponent<Button>();
buttonbt2.onClick.RemoveAllListeners();
buttonbt2.onClick.AddListener(()=>{
playse1("page","0",false);
StartCoroutine(usekeep_1());
});
            var content = root.transform.Find("Image/scrollrect/content").gameObject;
            // Same deferred-Destroy clearing as in usekeep_1.
            for (int i=0; i<content.transform.childCount; i++)
            {
                Destroy(content.transform.GetChild(i).gameObject);
            }
            // Mirrors usekeep_1: the grid is removed and one frame passes before a vertical group
            // is added.
            if (content.GetComponent<GridLayoutGroup>())
            {
                Destroy(content.GetComponent<GridLayoutGroup>());
                yield return null;
            }
            if (content.GetComponent<VerticalLayoutGroup>()) {

            }
            else {
                VerticalLayoutGroup group = content.AddComponent<VerticalLayoutGroup>();
                group.childAlignment = TextAnchor.UpperCenter;
                    // Rows are stretched to the content width, while each row keeps its own
                    // height.
                    group.childControlWidth=true;
                    group.childControlHeight=false;
                group.spacing = 10;
            }
// The row count comes from af["pricount"]. Row i shows af["pri"+i] and the sprite ui/pri + i, so
// these must exist for every i up to that count.
int all = strtonum(af["pricount"]);
mylog(all);
for (int i=1; i<=all; i++)
{
var obj = (GameObject)Instantiate(myload("ui/ui_shop_bt3",typeof(GameObject)));
obj.transform.SetParent(content.transform);
obj.name = "ui_pribt"+i;
obj.GetComponent<Button>().enabled = true;
var rect = obj.GetComponent<RectTransform>();
rect.localScale = new Vector3(1,1,1);
settext(obj.transform.Find("Text1").gameObject.GetComponent<Text>(),af["pri"+i]);
((obj.transform.Find("Image1").gameObject.GetComponent<Image>())).sprite = (Sprite)(myload("ui/pri"+i, typeof( Sprite )));
// The shared prefab carries fields this list does not use, so they are removed from each row.
Destroy(obj.transform.Find("Text0").gameObject);
Destroy(obj.transform.Find("Image2").gameObject);
Destroy(obj.transform.Find("Image3").gameObject);
var buttonobj = obj.gameObject.GetComponent<Button>();
    buttonobj.onClick.RemoveAllListeners();
    buttonobj.onClick.AddListener(()=>{
       playse1("page","0",false);
       // The prefix ui_pribt has 8 characters, so Substring(8) yields the row index passed to
       // exchangekeep.
       exchangekeep(obj.name.Substring(8));
    });
}
    }
    /// <summary>
    /// Toggles the mark image on ui_keepbt + num, allowing at most m = 3 marks. It first counts the
    /// marked entries into i and collects their names into cl, then either unmarks the clicked
    /// entry or marks it.
    /// </summary>
    void chooseusekeepbt(string num)
    {
      var root = GameObject.Find("ui_shop");
        var content = root.transform.Find("Image/scrollrect/content");
        var t1 = content.Find("ui_keepbt"+num).gameObject;
        List<string> cl = new List<string>();
        int i = 0;
int m = 3;
        for (int j=0; j<content.childCount; j++)
        {
            var t3 = content.GetChild(j);
            if (t3.transform.Find("Image").gameObject.active == true)
            {
            // For four specific names a paired string is also added to cl, so the name check below
            // matches either form.
            cl.Add(sf["item1_"+t3.name.Substring(9)+"name"]);
                if (sf["item1_"+t3.name.Substring(9)+"name"] == "黄巢")
                {
                    cl.Add("黃巢");
                }
                if (sf["item1_"+t3.name.Substring(9)+"name"] == "韩湘")
                {
                    cl.Add("韓湘");
                }
                if (sf["item1_"+t3.name.Substring(9)+"name"] == "李端")
                {
                    cl.Add("李端");
                }
                if (sf["item1_"+t3.name.Substring(9)+"name"] == "罗隐")
                {
                    cl.Add("羅隱");
                }
                i+=1;
            }
        }
        // Unmarking decrements the count, updates the counter text, and disables enter when the
        // count reaches zero.
        if (t1.transform.Find("Image").gameObject.active == true)
        {
            t1.transform.Find("Image").gameObject.SetActive(false);
            i-=1;
            settext(root.transform.Find("Image/Text").gameObject.GetComponent<Text>(),i+"/"+m);
            if(i>0){root.transform.Find("enterbt").gameObject.GetComponent<Button>().interactable = true;}else{root.transform.Find("enterbt").gameObject.GetComponent<Button>().interactable = false;}
        }else
        {
            // When three entries are already marked, a further click is ignored without any
            // message.
            if(m<=i){return;}
            // A marked entry with the same name blocks the click. For example, if ui_keepbt5 is
            // marked with name X, clicking another entry named X shows alert_samename instead.
            for(int j=0; j<cl.Count; j++)
            {
                if(sf["item1_"+num+"name"] == cl[j])
                {
                    showalert(af["alert_samename"], string.Empty, false,false);
                    return;
                }
            }
            t1.transform.Find("Image").gameObject.SetActive(true);
            i+=1;
            settext(root.transform.Find("Image/Text").gameObject.GetComponent<Text>(),i+"/"+m);
            if(i>0){root.transform.Find("enterbt").gameObject.GetComponent<Button>().interactable = true;}
        }
    }
    /// <summary>
    /// Serializes the marks into tf["tempitem"] as JSON with unquoted numeric values. For example,
    /// if ui_keepbt5 is marked with level "1" and ui_keepbt2 is unmarked with an empty level, the
    /// result is {"n0":5,"l5":1,"l2":0,"la":"&lt;mylanguage&gt;"}.
    /// </summary>
    void enterusekeep()
    {
gettro("38");
          var root = GameObject.Find("ui_shop");
          var content = root.transform.Find("Image/scrollrect/content");
                    tf["tempitem"] = "{";
                  // j counts only marked entries, so the n keys run n0, n1, n2 without gaps, while
                  // every listed entry gets an l key.
                  int j=0;
                  for (int i=0; i<content.childCount; i++)
                  {
                    var t1 = content.GetChild(i);
                    var s=t1.name.Substring(9);
                    if (t1.transform.Find("Image").gameObject.active == true)
                    {
tf["tempitem"] = tf["tempitem"] + "\"n" + j + "\":" + s + ",";j++;
}
                      // An empty level is written back to sf as "0", so this call changes stored
                      // state as well as building the payload.
                      if (sf["item1_l"+s] == string.Empty){sf["item1_l"+s] = "0";}
                      tf["tempitem"] = tf["tempitem"] + "\"l" + s + "\":" + sf["item1_l"+s] + ",";
}
tf["tempitem"] = tf["tempitem"] + "\"la\":\"" + mylanguage + "\"}";
    enterusekeep1();
    }
    /// <summary>
    /// Only posts the stored tf["tempitem"], so calling it again resends the same payload without
    /// rebuilding it or repeating gettro. The string arguments name disusekeep and enterusekeep1.
    /// </summary>
    void enterusekeep1()
    {
StartCoroutine(getpost("usekeep.php", true,"disusekeep","enterusekeep1","error_to_start",string.Empty, tf["tempitem"], false));
    }
    /// <summary>
    /// Fades ui_shop out over 0.3 seconds and passes "readscript" as the method name to FadeOut.
    /// </summary>
    void disusekeep()
    {
StartCoroutine(FadeOut(GameObject.Find("ui_shop"), 0.3f,"readscript",0,0,true,null));
    }
        /// <summary>
        /// Stores the id and type in tf because the later steps take no arguments. An id starting
        /// with fg (and longer than two characters) goes straight to the popup, an id with a cached
        /// c-name is built locally, and any other id is fetched first.
        /// </summary>
        void showrecha(string temp,int type = 0)
    {
mylog("showrecha_"+temp);
          tf["temp"]=temp;
          tf["rechatype"]=numtostr(type);
        if(temp.Length>2&&temp.Substring(0,2)=="fg")
        {
          showchainfo();return;
        }
        if(sf["c"+temp+"_name"]!=string.Empty)
        {
                StartCoroutine(showrecha3());return;
        }else
        {
          showrecha1();return;
        }
  }
    /// <summary>
    /// Posts tf["temp"] to getrecha.php, naming showrecha2 and showrecha1 in the call.
    /// </summary>
    void showrecha1()
    {
StartCoroutine(getpost("getrecha.php", true,"showrecha2","showrecha1","error_to_start",string.Empty, tf["temp"], false));
    }
    void showrecha2()
    {
                StartCoroutine(showrecha3());
    }
    /// <summary>
    /// Clears creatdone, starts creatcha, then waits a frame at a time until creatdone is true. If
    /// nothing sets the flag, showchainfo is never reached.
    /// </summary>
    IEnumerator showrecha3()
    {
              creatdone=false;
                StartCoroutine(creatcha("c"+tf["temp"]));
              while(!creatdone)
              {
                yield return null;
              }
          showchainfo();
  }
          /// <summary>
          /// Looks up a key in fgtalk by value, and the first match in enumeration order wins. If
          /// there is no match it retries with the last character removed, so "fg12" falls back to
          /// "fg1". It needs a non-empty fg for the trim.
          /// </summary>
          string getname(string fg)
          {
            foreach (KeyValuePair<string, string> kvp in fgtalk)
            {
              if(fg==kvp.Value)
              {
                return kvp.Key;
              }
            }
            fg = fg.Substring(0,fg.Length-1);
            foreach (KeyValuePair<string, string> kvp in fgtalk)
            {
              if(fg==kvp.Value)
              {
                return kvp.Key;
              }
            }
            return string.Empty;
          }
    void showchainfo()
    {
                    showchainfo0();
    }
          /// <summary>
          /// fori "1" selects af["ahf"+chara], and type "0" selects af["ahb"] unless chara is 12 or
          /// 14. Otherwise it joins two entries split on '、': for example, ah1 "2" and ah2 "0" give
          /// the third item of af["ah"] followed by the first item of af["ah2"].
          /// </summary>
          string rehome(string ah1,string ah2,string chara="",string fori="",string type="")
          {
            if(fori=="1")
            {
              return af["ahf"+chara];
            }
            if(type=="0"&&chara!="12"&&chara!="14")
            {
              return af["ahb"];
            }
string[] tempah = af["ah"].Split('、');
string mah1 = tempah[strtonum(ah1)];
string[] tempah1 = af["ah"+ah1].Split('、');
string mah2 = tempah1[strtonum(ah2)];
return mah1+mah2;
          }
                  /// <summary>
                  /// The key is "c" plus the id, unless the id itself starts with fg. The instance
                  /// is named ui_chainfo so dischainfo can find it.
                  /// </summary>
                  void showchainfo0()
                    {
mylog("showchainfo0");
                      var key = "c"+tf["temp"];
                      if(tf["temp"].Length>=2&&tf["temp"].Substring(0,2)=="fg")
                      {
                        key = tf["temp"];
                      }
                      var root = (GameObject)Instantiate(myload("ui/ui_chainfoimg", typeof(GameObject)));
                      root.name = "ui_chainfo";
                              root.transform.localPosition = new Vector3 (-5000, -5000, -5000);
                    Button buttonroot = root.transform.Find("Canvas/Button").gameObject.GetComponent<Button>();
                    buttonroot.onClick.RemoveAllListeners();
                    buttonroot.onClick.AddListener(()=>{
                      dischainfo();
                    });
                    // fg entries show only the portrait, the name from getname and the af story;
                    // the stat fields and both buttons are destroyed.
                    if(key.Length>=2&&key.Substring(0,2)=="fg")
                    {
                      ((root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image").gameObject.GetComponent<Image>())).sprite = getchas(key);
                      (root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image").gameObject.GetComponent<Image>()).SetNativeSize();                
                      ((root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image1").gameObject.GetComponent<Image>())).sprite = getchas(key);
                      (root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image1").gameObject.GetComponent<Image>()).SetNativeSize();                
                      root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image").GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text0_0").gameObject.GetComponent<Text>(),getname(key));
                      Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Text0_1").gameObject);
                      Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Text0_3").gameObject);
                      Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Text0_4").gameObject);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text0_2").gameObject.GetComponent<Text>(),af[key+"_story"]);
                      Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Text1").gameObject);
                      Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Text2").gameObject);
                      Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Text3").gameObject);
                      Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Button").gameObject);
                      Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Button1").gameObject);
                    }else
                    {
                      ((root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image").gameObject.GetComponent<Image>())).sprite = getchas(key);
                      (root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image").gameObject.GetComponent<Image>()).SetNativeSize();                
                      ((root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image1").gameObject.GetComponent<Image>())).sprite = getchas(key);
                      (root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image1").gameObject.GetComponent<Image>()).SetNativeSize();                
                      root.transform.Find("Canvas/Button/ui_chaimg/Panel/Image").GetComponent<RectTransform>().localScale = new Vector3(1,1,1);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text0_0").gameObject.GetComponent<Text>(),sf[key+"_name"]);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text0_1").gameObject.GetComponent<Text>(),af["type"+sf[key+"_type"]]);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text0_2").gameObject.GetComponent<Text>(),sf[key+"_story"]);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text0_3").gameObject.GetComponent<Text>(),rehome(sf[key+"_ah1"],sf[key+"_ah2"],sf[key+"_chara"],sf[key+"_fori"],sf[key+"_type"])+af["ui_chainfotext3"]);
                      // An empty or "0" meet value removes the meet line instead of showing a
                      // count.
                      if(sf[key+"_meet"]==string.Empty||sf[key+"_meet"]=="0")
                      {
                        Destroy(root.transform.Find("Canvas/Button/ui_chaimg/Text0_4").gameObject);
                      }else
                      {
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text0_4").gameObject.GetComponent<Text>(),rechanum(strtonum(sf[key+"_meet"]))+af["ui_chainfotext4"]);
                      }
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text1").gameObject.GetComponent<Text>(),af["tag1"]);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text1/Text").gameObject.GetComponent<Text>(),sf[key+"_fame"]);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text2").gameObject.GetComponent<Text>(),af["tag2"]);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text2/Text").gameObject.GetComponent<Text>(),sf[key+"_commu"]);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text3").gameObject.GetComponent<Text>(),af["tag3"]);
                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Text3/Text").gameObject.GetComponent<Text>(),sf[key+"_knowledge"]);

                      settext(root.transform.Find("Canvas/Button/ui_chaimg/Button/Text").gameObject.GetComponent<Text>(),af["relist3"]);
                    Button buttonButton = root.transform.Find("Canvas/Button/ui_chaimg/Button").gameObject.GetComponent<Button>();
                    buttonButton.onClick.RemoveAllListeners();
                    buttonButton.onClick.AddListener(()=>{
                      showrelist3(1);
                    });
                           // rechatype "1", set from the second argument of showrecha, hides the
                           // relist3 button.
                           if(tf["rechatype"] == "1")
                          {root.transform.Find("Canvas/Button/ui_chaimg/Button").gameObject.SetActive(false);}
                    }
StartCoroutine(FadeIn(root.transform.Find("Canvas/Button").gameObject, 0.3f,string.Empty,0,0,false));
}
                  /// <summary>
                  /// Fades the popup out and names dischainfo1, which destroys the whole ui_chainfo
                  /// object.
                  /// </summary>
                  void dischainfo()
                    {
StartCoroutine(FadeOut(GameObject.Find("ui_chainfo").transform.Find("Canvas/Button").gameObject, 0.3f,"dischainfo1",0,0,true,null));
                    }
                  void dischainfo1()
                    {
                      Destroy(GameObject.Find("ui_chainfo"));
                    }
    /// <summary>
    /// Returns true only when cha + i + _act is "1", "2", "4" or "5"; any other value, including
    /// empty, "0" and "3", gives false.
    /// </summary>
    bool cantin(int i)
    {
        if(sf["cha"+i+"_act"]=="1"||sf["cha"+i+"_act"]=="2"||sf["cha"+i+"_act"]=="4"||sf["cha"+i+"_act"]=="5")
        {
          return true;
        }
return false;
    }
}
