/*
 * Runs several room menus: a shop list built from one item list, sending money or a book, and
 * choosing a rank before the first minigame, plus its tutorial. Most flows share one shape: close
 * the room UI, check flags in sf, build or reuse a panel, then send a JSON payload through
 * getpost. Handoffs between steps pass method names as strings, such as "gomain1" to FadeOut or
 * "gogame13" to getpost. State moves through the string maps sf, af and tf, with tf["tempnum"],
 * tf["tempitem"] and tf["t1"] carrying values from one step to the next. The onmiao flag ("2")
 * switches keys, balances, endpoints and return screens.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using System;
using System.Text.RegularExpressions;
using UnityEngine.Purchasing;

public partial class gamestart: MonoBehaviour {
	
	/// <summary>
	/// Reuses the open ui_shop panel instead of creating one. It hides bt2 and bt3, rebuilds the
	/// content as a vertical list with one row per id in af["itemlistmiao"], and shows each id's
	/// count from sf["item3_"+id].
	/// </summary>
	System.Collections.IEnumerator showshop4_1() {
		var clone=GameObject.Find("ui_shop"); 
		settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["ui_itembt3"]);
		clone.transform.Find("bt2").gameObject.SetActive(false);
		clone.transform.Find("bt3").gameObject.SetActive(false);
		clone.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition=new Vector2(441,-165);
		
		var content=clone.transform.Find("Image").Find("scrollrect").Find("content").gameObject;
		for(int i=0;i<content.transform.childCount;i++){
			Destroy(content.transform.GetChild(i).gameObject);
		}
		// LayoutGroup components cannot share a GameObject, and Destroy only takes effect at the
		// end of the frame, so the coroutine waits one frame before adding the
		// VerticalLayoutGroup.
		if(content.GetComponent<GridLayoutGroup>()){
			Destroy(content.GetComponent<GridLayoutGroup>());
			yield return null;
		}
		if(!content.GetComponent<VerticalLayoutGroup>()){
			var vl1=content.AddComponent<VerticalLayoutGroup>();
			vl1.childAlignment = TextAnchor.UpperCenter;
			vl1.childControlWidth=true;
			vl1.childControlHeight=false;
			vl1.spacing=10;
		}	

		// Splits on a literal comma, so "1,3" yields the ids "1" and "3".
		List<string> list=new List<string>(Regex.Split(af["itemlistmiao"],",", RegexOptions.IgnoreCase));
		
		for(int i0=0;i0<list.Count;i0++){
			var a2 = list[i0];
			// An empty count string is treated as "0", so the label reads "X0" and the row is
			// disabled.
			string num3="0";
			if(sf["item3_"+a2]!=string.Empty){
				num3=sf["item3_"+a2];
			}
			
			
			var clone1 = (GameObject)Instantiate(myload("ui/ui_shop_bt",typeof(GameObject)));
			clone1.transform.SetParent(content.transform);
			
			clone1.name="ui_itembt"+a2;
			RectTransform parentRect1 = clone1.GetComponent<RectTransform>();
            parentRect1.localScale = new Vector3(1, 1, 1);
			settext(clone1.transform.Find("Text0").gameObject.GetComponent<Text>(),af["item"+a2]);
			settext(clone1.transform.Find("Text1").gameObject.GetComponent<Text>(),af["item"+a2+"t"]);
			clone1.transform.Find("Text2").gameObject.SetActive(false);
			settext(clone1.transform.Find("Text3").gameObject.GetComponent<Text>(),"X"+num3);
			clone1.transform.Find("Image1").gameObject.GetComponent<Image>().sprite= (Sprite)myload("ui/item"+a2,typeof(Sprite));
			clone1.transform.Find("Image0").gameObject.SetActive(false);
			
			var bt=clone1.gameObject.GetComponent<Button>();
			// Only rows with a positive count get a click handler. The rest stay visible but are
			// not interactable.
			if(strtonum(num3)>0){
				bt.onClick.RemoveAllListeners();
				bt.onClick.AddListener(()=>{
					playse1("page","0",false);
					// Substring(9) strips the 9-character "ui_itembt" prefix from the row name, so
					// "ui_itembt3" passes "3" to useitem.
					useitem(clone1.name.Substring( 9 ));
				});
			}else{
				bt.interactable=false;
			}
		}
		
	}
	
	
	/// <summary>
	/// Fades out both shop panels and restores the room. Outside onmiao it also sends the figure at
	/// position "c" back through movefg before showing the room buttons.
	/// </summary>
	void disshop(){
		StartCoroutine(FadeOut(GameObject.Find("ui_shop"),0.3f,string.Empty,0,0,true,null));
		StartCoroutine(FadeOut(GameObject.Find("ui_shopsys"),0.3f,string.Empty,0,0,true,null));
		
		if(sf["onmiao"]!="2"){
			Dictionary<String,String> movedata2=new Dictionary<String,String>();
			movedata2["pos"]="c";
			movedata2["tar"]="0";
			StartCoroutine(movefg(movedata2,string.Empty));
			
			showroombt();
		}else{
			miaoshowroombt();
		}
		
	}
	
	
	
	/// <summary>
	/// Clears the room UI first, then fades ui_top. gomain1 is the name handed to FadeOut, and it
	/// reloads the event script from sf["event"] and jumps to the *leave label.
	/// </summary>
	void gomain(){
		disroomsys(string.Empty);
		StartCoroutine(FadeOut(GameObject.Find("ui_top"),0.3f,"gomain1",0,142,true,null));
	}
	void gomain1(){
		readks(sf["event"],true);
		jumpscript("*leave");
	}
	
	
	void gotalk(){
		gotalk0();
		
		disroomsys(string.Empty);
		distop();
	}
	
	void gotalk0(){
		// The name "gotalk0" is passed to getpost next to "readevent1" and "error_to_start", and
		// the payload is just tf["tempnum"], not JSON.
		StartCoroutine(getpost("gotalk.php",true,"readevent1","gotalk0","error_to_start",string.Empty,tf["tempnum"],false));
	}
	
	
	void gosendmoney(){
		disroomsys("gosendmoney1");
	}
	/// <summary>
	/// Three exits, in order. If sf["event_sendmoneye1"] is not "2", the key goes to upsf and the
	/// intro script *sendmoneye1 runs. If the balance is under 100, *sendmoneye0 runs. Otherwise a
	/// button menu opens.
	/// </summary>
	void gosendmoney1(){
		
		
		readks(sf["event"],true);
		if(sf["event_sendmoneye1"]!="2"){
			tf["upsf"]="event_sendmoneye1";
			upsf();
			jumpscript("*sendmoneye1");
			return;
		}
		
		
		
		int num1=strtonum(sf["money"]);
		if(num1<100){
			jumpscript("*sendmoneye0");
			return;
		}
		
		
		// Buttons grow with the balance. For example, money 750 gives 100 and 500 plus Back, and
		// money 1000 or more adds the 1000 option. The two lists stay index-aligned, so each label
		// pairs with the method name at the same position.
		List<String> btdata1=new List<String>{af["ui_sendmoney1"]};
		List<String> funcdata1=new List<String>{"sendmoney100"};
		if(num1>=500){
			btdata1.Add(af["ui_sendmoney2"]);
			funcdata1.Add("sendmoney500");
		}
		if(num1>=1000){
			btdata1.Add(af["ui_sendmoney3"]);
			funcdata1.Add("sendmoney1000");
		}
		btdata1.Add(af["ui_back"]);
		funcdata1.Add("dissendmoney");
		showlistbt(btdata1,funcdata1,true,"dissendmoney",0);
	}
	
	void sendmoney100(){
		tf["tempmoney"]="100";
		gosendmoney2();
	}
	void sendmoney500(){
		tf["tempmoney"]="500";
		gosendmoney2();
	}
	void sendmoney1000(){
		tf["tempmoney"]="1000";
		gosendmoney2();
	}
	void gosendmoney2(){
		disblankbt();
		
		// The JSON is built by concatenation with unquoted values, so tf["tempmoney"] and
		// tf["tempnum"] must hold numeric text, giving for example {"tempmoney":500,"tempnum":2}.
		tf["tempitem"]="{\"tempmoney\":"+tf["tempmoney"]+",\"tempnum\":"+tf["tempnum"]+"}";
		gosendmoney0();
	}
	void gosendmoney0(){
		// The payload was already stored in tf["tempitem"], so this method can run again by name
		// without rebuilding it.
		StartCoroutine(getpost("sendmoney.php",true,"gosendmoney3","gosendmoney0","error_to_start",string.Empty,tf["tempitem"],false));
	}
	/// <summary>
	/// After the request, changemoney is called before readevent1 moves on.
	/// </summary>
	void gosendmoney3(){
		changemoney();
		readevent1();
	}
	
	
	/// <summary>
	/// Closes the amount menu and returns either to the onmiao main screen or to the room through
	/// intoroom3.
	/// </summary>
	void dissendmoney(){
		disblankbt();
		
		if(sf["onmiao"]=="2"){
			miaoshowmain();
		}else{
			intoroom3();
		}
	}
	
	
	void gosendbook(){
		disroomsys("gosendbook1");
	}
	/// <summary>
	/// Counts owned books by checking sf["item2_"+i]=="1" for i from 1 to af["bookcount"]. The
	/// no-book check runs before the first-time intro, so *sendbooke1 is only reached by a player
	/// who owns at least one book.
	/// </summary>
	void gosendbook1(){
		
		
		readks(sf["event"],true);
		int num1=0;
		int num2=strtonum(af["bookcount"]);
		for(int i=1;i<=num2;i++){
			if(sf["item2_"+i]=="1"){
				num1++;
			}
		}
		
		if(num1<=0){
			jumpscript("*sendbooke0");
			return;
		}
		
		if(sf["event_sendbooke1"]!="2"){
			tf["upsf"]="event_sendbooke1";
			upsf();
			jumpscript("*sendbooke1");
			return;
		}
		
		StartCoroutine(gosendbook2());
	}
	
	/// <summary>
	/// Builds a new ui_item panel stretched to fill myui. It drops bt2, bt3 and any ui_item_num
	/// child, and lists one button per owned book.
	/// </summary>
	System.Collections.IEnumerator gosendbook2(){
		var clone=(GameObject)Instantiate(myload("ui/ui_item",typeof(GameObject)));
		clone.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		
		
		RectTransform parentRect = clone.GetComponent<RectTransform>();
        parentRect.localScale = new Vector3(1, 1, 1);
		parentRect.offsetMin = new Vector2(0, 0);
		parentRect.offsetMax = new Vector2(0, 0);
		clone.name="ui_item";
		settext(clone.transform.Find("bt1").Find("Text").gameObject.GetComponent<Text>(),af["ui_itembt2"]);
		settext(clone.transform.Find("backbt").Find("Text").gameObject.GetComponent<Text>(),af["ui_back"]);
		clone.transform.Find("bt1").gameObject.GetComponent<RectTransform>().anchoredPosition=new Vector2(441,-165);
		Destroy(clone.transform.Find("bt2").gameObject);
		Destroy(clone.transform.Find("bt3").gameObject);
		
		var bt=clone.transform.Find("backbt").gameObject.GetComponent<Button>();
		bt.onClick.RemoveAllListeners();
		bt.onClick.AddListener(()=>{
			playse1("page","0",false);
			dissendbook();
		});
		
		if(clone.transform.Find("ui_item_num")){
			Destroy(clone.transform.Find("ui_item_num").gameObject);	
		}
		
		// Here the old rows are removed after the layout swap and its one-frame wait. In
		// showshop4_1 they are removed before it.
		var content=clone.transform.Find("Image/scrollrect/content").gameObject;
		if(content.GetComponent<GridLayoutGroup>()){
			Destroy(content.GetComponent<GridLayoutGroup>());
			yield return null;
		}
		if(!content.GetComponent<VerticalLayoutGroup>()){
			var vl1=content.AddComponent<VerticalLayoutGroup>();
			vl1.childAlignment = TextAnchor.UpperCenter;
			vl1.childControlWidth=true;
			vl1.childControlHeight=false;
			vl1.spacing=10;
		}		
		
		for(int i=0;i<content.transform.childCount;i++){
			Destroy(content.transform.GetChild(i).gameObject);
		}
		
		int all1=strtonum(af["bookcount"]);
		for(int i=1;i<=all1;i++){
			if(sf["item2_"+i]=="1"){
				var clone3 = (GameObject)Instantiate(myload("ui/ui_item_bt3",typeof(GameObject)));
				clone3.transform.SetParent(content.transform);
				// The row name encodes the book number so the click handler can recover it with
				// Substring(9). For example, "ui_itembt4" gives "4".
				clone3.name="ui_itembt"+i;
				parentRect = clone3.GetComponent<RectTransform>();
				parentRect.localScale = new Vector3(1, 1, 1);
				clone3.transform.Find("Text3").gameObject.SetActive(false);
				
				settext(clone3.transform.Find("Text0").gameObject.GetComponent<Text>(),af["book"+i]);
				settext(clone3.transform.Find("Text1").gameObject.GetComponent<Text>(),af["book"+i+"t"]);
				
				// Every book row uses the same ui/book1 sprite, while each row's text comes from
				// af["book"+i] and af["book"+i+"t"].
				clone3.transform.Find("Image1").gameObject.GetComponent<Image>().sprite= (Sprite)myload("ui/book1",typeof(Sprite));
				
				bt=clone3.gameObject.GetComponent<Button>();
				bt.onClick.RemoveAllListeners();
				bt.onClick.AddListener(()=>{
					playse1("page","0",false);
					sendbook(clone3.name.Substring( 9 ));
				});
			}
		}
		
		StartCoroutine(FadeIn(clone,0.3f,string.Empty,0,0,false));
	}
	
	
	void dissendbook(){
		StartCoroutine(FadeOut(GameObject.Find("ui_item"),0.3f,string.Empty,0,0,true,null));
		showroombt();
	}
	
	
	/// <summary>
	/// Shows the chosen row's Image child, found by path under the panel, then stores the book
	/// number and builds a payload such as {"tempbook":4,"tempnum":2}.
	/// </summary>
	void sendbook(String num){
		GameObject.Find("ui_item").transform.Find("Image/scrollrect/content/ui_itembt"+num+"/Image").gameObject.SetActive(true);
		tf["tempbook"]=num;
		tf["tempitem"]="{\"tempbook\":"+tf["tempbook"]+",\"tempnum\":"+tf["tempnum"]+"}";
		sendbook1();
	}
	void sendbook1(){
		StartCoroutine(getpost("sendbook.php",true,"sendbook2","sendbook1","error_to_start",string.Empty,tf["tempitem"],false));
	}
	/// <summary>
	/// After the request, this calls gettro("3"), closes the list, and copies the sent book's title
	/// from af into sf["tempbook"] before readevent1 continues.
	/// </summary>
	void sendbook2(){
		gettro("3");
		StartCoroutine(FadeOut(GameObject.Find("ui_item"),0.3f,string.Empty,0,0,true,null));
		sf["tempbook"]=af["book"+tf["tempbook"]];
		
		readevent1();
		
	}
	
	void gogame1(){
		StartCoroutine(FadeOut(GameObject.Find("ui_top"),0.3f,"gogame10",0,142,true,null));
		
		disroomsys(string.Empty);
	}
	/// <summary>
	/// Builds the ui_selectrank panel with two option toggles (skip and use item), a summary of the
	/// two game1mag values, and one button per unlocked rank.
	/// </summary>
	void gogame10(){
		var clone=(GameObject)Instantiate(myload("ui/ui_selectrank",typeof(GameObject)));
		clone.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform parentRect = clone.GetComponent<RectTransform>();
        parentRect.localScale = new Vector3(1, 1, 1);
		parentRect.offsetMin = new Vector2(0, 0);
		parentRect.offsetMax = new Vector2(0, 0);
		clone.name="ui_selectrank";
		settext(clone.transform.Find("title/Button1/Text").gameObject.GetComponent<Text>(),af["ui_selectrankbt1"]);
		settext(clone.transform.Find("title/Button2/Text").gameObject.GetComponent<Text>(),af["ui_selectrankbt2"]);
		Sprite sprite1 = (Sprite)myload("ui/ui_opt",typeof(Sprite));
		Sprite sprite2 = (Sprite)myload("ui/ui_opt_1",typeof(Sprite));
		// Having none of item 1 forces the use-item option off, so the toggle never shows as on
		// without the item.
		if(strtonum(sf["item3_1"])<=0){
			sf["game1useitem"]="0";
		}
		// A flag value of "2" shows the ui_opt sprite, and any other value shows ui_opt_1. The
		// four toggle methods below follow the same rule.
		if(sf["game1skip"]=="2"){
			clone.transform.Find("title/Button1").gameObject.GetComponent<Image>().sprite=sprite1;
		}else{
			clone.transform.Find("title/Button1").gameObject.GetComponent<Image>().sprite=sprite2;
		}
		if(sf["game1useitem"]=="2"){
			clone.transform.Find("title/Button2").gameObject.GetComponent<Image>().sprite=sprite1;
		}else{
			clone.transform.Find("title/Button2").gameObject.GetComponent<Image>().sprite=sprite2;
		}
		
		var bt=clone.transform.Find("title/Button1").gameObject.GetComponent<Button>();
		bt.onClick.RemoveAllListeners();
		bt.onClick.AddListener(()=>{
			showchoose(af["ui_askskipgame"],"showgame1skip","disgame1skip",true);
		});
		
		bt=clone.transform.Find("title/Button2").gameObject.GetComponent<Button>();
		bt.onClick.RemoveAllListeners();
		bt.onClick.AddListener(()=>{
			if(strtonum(sf["item3_1"])<=0){
				showalert(af["alert_nogame1item"],string.Empty,false,false);
			}else{
				showchoose(af["ui_game1_useitem"],"showgame1useitem","disgame1useitem",true);
			}
			
		});
		
		string game1rank1=string.Empty;
		
		if(sf["onmiao"]!="2"){
			// Per-character keys are built from tf["tempnum"], so tempnum "3" reads
			// "cha3_game1mag1". A positive value picks the text af["pregame1c"+value], and an
			// empty or non-positive value shows af["nopre"]. The onmiao branch reads the shared
			// miao_cha_ keys instead.
			if(sf["cha"+tf["tempnum"]+"_game1mag1"]!=string.Empty && strtonum(sf["cha"+tf["tempnum"]+"_game1mag1"])>0){
				game1rank1+=af["pregame1c"+sf["cha"+tf["tempnum"]+"_game1mag1"]]+"\n";
			}else{
				game1rank1+=af["nopre"]+"\n";
			}
			
			if(sf["cha"+tf["tempnum"]+"_game1mag2"]!=string.Empty && strtonum(sf["cha"+tf["tempnum"]+"_game1mag2"])>0){
				game1rank1+=af["pregame1c"+sf["cha"+tf["tempnum"]+"_game1mag2"]];
			}else{
				game1rank1+=af["nopre"];
			}
		}else{
			if(sf["miao_cha_game1mag1"]!=string.Empty && strtonum(sf["miao_cha_game1mag1"])>0){
				game1rank1+=af["pregame1c"+sf["miao_cha_game1mag1"]]+"\n";
			}else{
				game1rank1+=af["nopre"]+"\n";
			}
			
			if(sf["miao_cha_game1mag2"]!=string.Empty && strtonum(sf["miao_cha_game1mag2"])>0){
				game1rank1+=af["pregame1c"+sf["miao_cha_game1mag2"]];
			}else{
				game1rank1+=af["nopre"];
			}
			
		}
		
		settext(clone.transform.Find("title/Text").gameObject.GetComponent<Text>(),af["ui_gogame1rank"]+game1rank1);
		settext(clone.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
		bt=clone.transform.Find("backbt").gameObject.GetComponent<Button>();
		bt.onClick.RemoveAllListeners();
		bt.onClick.AddListener(()=>{
			playse1("page","0",false);
			disgame1rank();
		});
		
		var content=clone.transform.Find("Image/scrollrect/content").gameObject;
		for(int i=0;i<content.transform.childCount;i++){
			Destroy(content.transform.GetChild(i).gameObject);
		}
		
		// Ranks are listed from 9 down to 0, so higher indices appear first. A rank gets a row
		// only when its stored value is at least 1.
		for(int i=9;i>=0;i--){
			
			int tempnum1=strtonum(sf["cha"+tf["tempnum"]+"_game1rank"+i]);
			if(sf["onmiao"]=="2"){
				tempnum1=strtonum(sf["miao_cha_game1rank"+i]);
			}
			
			
			if(tempnum1>=1){
				
				var clone3=(GameObject)Instantiate(myload("ui/ui_selectrank_bt",typeof(GameObject)));
				clone3.transform.SetParent(content.transform);
				clone3.name="ui_itembt"+i;
				parentRect = clone3.GetComponent<RectTransform>();
				parentRect.localScale = new Vector3(1, 1, 1);
				settext(clone3.transform.Find("Text0").gameObject.GetComponent<Text>(),af["game1cost"+i]);
				
				// Outside onmiao, a rank whose event_game1rank{i}h flag is "2" gets the ui_eventh
				// suffix and becomes a disabled row with its cost hidden.
				if(sf["event_game1rank"+i+"h"]=="2" && sf["onmiao"]!="2"){
					settext(clone3.transform.Find("Text").gameObject.GetComponent<Text>(),af["game1rank"+i]+af["ui_eventh"]);
					clone3.gameObject.GetComponent<Button>().interactable=false;
					clone3.transform.Find("Image0").gameObject.SetActive(false);
					
					clone3.transform.Find("Text0").gameObject.SetActive(false);
				}else{
					settext(clone3.transform.Find("Text").gameObject.GetComponent<Text>(),af["game1rank"+i]);
					bt=clone3.gameObject.GetComponent<Button>();
					bt.onClick.RemoveAllListeners();
					bt.onClick.AddListener(()=>{
						playse1("page","0",false);
						gogame11(clone3.name.Substring( 9 ));
					});
				}
				
				
			}
		}
		
		StartCoroutine(FadeIn(clone,0.3f,string.Empty,0,0,false));
	}
	/// <summary>
	/// Each of these four toggles sets its flag to "2" or "0" and swaps its button's sprite. They
	/// look up ui_selectrank by name, so that panel must still exist.
	/// </summary>
	void showgame1useitem(){
		sf["game1useitem"]="2";
		Sprite sprite1 = (Sprite)myload("ui/ui_opt",typeof(Sprite));
		var clone=GameObject.Find("ui_selectrank");
		clone.transform.Find("title/Button2").gameObject.GetComponent<Image>().sprite=sprite1;
	}
	void disgame1useitem(){
		sf["game1useitem"]="0";
		Sprite sprite2 = (Sprite)myload("ui/ui_opt_1",typeof(Sprite));
		var clone=GameObject.Find("ui_selectrank");
		clone.transform.Find("title/Button2").gameObject.GetComponent<Image>().sprite=sprite2;
	}
	
	void showgame1skip(){
		sf["game1skip"]="2";
		Sprite sprite1 = (Sprite)myload("ui/ui_opt",typeof(Sprite));
		var clone=GameObject.Find("ui_selectrank");
		clone.transform.Find("title/Button1").gameObject.GetComponent<Image>().sprite=sprite1;
	}
	void disgame1skip(){
		sf["game1skip"]="0";
		Sprite sprite2 = (Sprite)myload("ui/ui_opt_1",typeof(Sprite));
		var clone=GameObject.Find("ui_selectrank");
		clone.transform.Find("title/Button1").gameObject.GetComponent<Image>().sprite=sprite2;
	}

	void disgame1rank(){
		if(sf["onmiao"]!="2"){
			StartCoroutine(FadeOut(GameObject.Find("ui_selectrank"),0.3f,"intoroom3",0,0,true,null));
		}else{
			StartCoroutine(FadeOut(GameObject.Find("ui_selectrank"),0.3f,"miaoshowmain",0,0,true,null));
		}
	}
	
	/// <summary>
	/// Money is taken locally before the request. For example, balance 300 and cost 200 leaves
	/// "100". The onmiao flag picks between sf["money"] and sf["miao_money"]. If the balance is
	/// short, an alert is shown and nothing changes.
	/// </summary>
	void gogame11(String num){
		tf["temprank"]=num;
		int cost=strtonum(af["game1cost"+num]);
		int num1=strtonum(sf["money"]);
		if(sf["onmiao"]=="2"){
			num1=strtonum(sf["miao_money"]);
		}
		if(num1<cost){
			showalert(af["nomoney"],string.Empty,false,false);
		}else{
			
			if(sf["onmiao"]!="2"){
				sf["money"]=numtostr(num1-cost);
			}else{
				sf["miao_money"]=numtostr(num1-cost);
			}
			changemoney();
			// Marks the chosen rank row by enabling its Image child, then builds a payload such as
			// {"temprank":5,"tempnum":2}.
			GameObject.Find("ui_selectrank").transform.Find("Image/scrollrect/content/ui_itembt"+num+"/Image").gameObject.SetActive(true);
			tf["tempitem"]="{\"temprank\":"+tf["temprank"]+",\"tempnum\":"+tf["tempnum"]+"}";
			gogame12();
		}
	}
	void gogame12(){
		
		if(sf["onmiao"]!="2"){
			// The onmiao flag chooses between gogame1.php and miaogogame1.php. The callback names
			// passed are the same in both branches.
			StartCoroutine(getpost("gogame1.php",true,"gogame13","gogame12","error_to_start",string.Empty,tf["tempitem"],false));
		}else{
			StartCoroutine(getpost("miaogogame1.php",true,"gogame13","gogame12","error_to_start",string.Empty,tf["tempitem"],false));
		}
	}
	/// <summary>
	/// Stops the music, then fades out the rank panel, with "readevent1" given to FadeOut as the
	/// method name to follow.
	/// </summary>
	void gogame13(){
		stopbgm();
		
		StartCoroutine(FadeOut(GameObject.Find("ui_selectrank"),0.3f,"readevent1",0,0,true,null));
	}
	
	
	/// <summary>
	/// Calls gettro("6"). If sf["firstgame1"] is not "2", the key goes to upsf and the tutorial
	/// runs; otherwise showgame10 runs.
	/// </summary>
	void showgame1(){
		
		gettro("6");
		
		if(sf["firstgame1"]!="2"){
			tf["upsf"]="firstgame1";
			upsf();
			showgame1tutor();
		}else{
			showgame10();
		}
	}
	
	/// <summary>
	/// The tutorial prefab is renamed "ui_gametutor", and showgame1tutor0 finds it by that name.
	/// tf["t1"] is reset to "0" as the step counter before the fade hands off to showgame1tutor0.
	/// </summary>
	void showgame1tutor(){
		var clone=(GameObject)Instantiate(myload("ui/ui_game1tutor",typeof(GameObject)));
		clone.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform parentRect = clone.GetComponent<RectTransform>();
        parentRect.localScale = new Vector3(1, 1, 1);
		parentRect.offsetMin = new Vector2(0, 0);
		parentRect.offsetMax = new Vector2(0, 0);
		clone.name="ui_gametutor";
		
		float img1y=1;
		
		// On screens at least twice as wide as tall, such as 2340x1080 (aspect about 2.17), the
		// image is squashed to 74% of its height.
		if(Camera.main.aspect>=2f){
			img1y=0.74f;
		}
		clone.transform.Find("Image").localScale=new Vector3(1,img1y,1);
		settext(clone.transform.Find("Image1/Text").gameObject.GetComponent<Text>(),string.Empty);
		tf["t1"]="0";
		StartCoroutine(FadeIn(clone,0.3f,"showgame1tutor0",0,0,false));
	}
	/// <summary>
	/// Shows the caption af["game1tutor"+t1], then fades it in with "showgame1tutor01" as the next
	/// name. It reads tf["t1"] but does not change it.
	/// </summary>
	void showgame1tutor0(){
		
		GameObject clone = GameObject.Find("ui_gametutor").transform.Find("Image1/Text").gameObject;
		settext(clone.GetComponent<Text>(),af["game1tutor"+tf["t1"]]);
		StartCoroutine(FadeIn(clone,0.3f,"showgame1tutor01",0,0,false));
		
		// Steps 1 to 5 each hide the previous tip and show the next, so tipN is shown at step N
		// and hidden at step N+1. Step 6 hides tip5 and fades in tip6 labelled with af["item1"].
		if(tf["t1"]=="1"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip1").gameObject.SetActive(true);
		}
		
		if(tf["t1"]=="2"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip1").gameObject.SetActive(false);
			GameObject.Find("ui_gametutor").transform.Find("Image/tip2").gameObject.SetActive(true);
		}
		if(tf["t1"]=="3"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip2").gameObject.SetActive(false);
			GameObject.Find("ui_gametutor").transform.Find("Image/tip3").gameObject.SetActive(true);
		}
		
		if(tf["t1"]=="4"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip3").gameObject.SetActive(false);
			GameObject.Find("ui_gametutor").transform.Find("Image/tip4").gameObject.SetActive(true);
		}
		
		if(tf["t1"]=="5"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip4").gameObject.SetActive(false);
			GameObject.Find("ui_gametutor").transform.Find("Image/tip5").gameObject.SetActive(true);
		}
		
		
		if(tf["t1"]=="6"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip5").gameObject.SetActive(false);
			GameObject clone2 = GameObject.Find("ui_gametutor").transform.Find("Image/tip6").gameObject;
			settext(clone2.transform.Find("Text").gameObject.GetComponent<Text>(),af["item1"]);
			StartCoroutine(FadeIn(clone2,0.3f,string.Empty,0,0,false));
		}
		
		
		
	}
	
	
	
}
