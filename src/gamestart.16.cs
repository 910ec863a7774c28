/*
 * Runs two modes from shared save strings: a normal mode with up to three character rows, and a
 * miao mode built around one character. intoevent2 enters the miao mode. If a start event is still
 * unplayed, it plays it through the server and the script; otherwise it marks the start as done
 * and checks the day's end. Every screen is instantiated under myui, stretched to fill it, filled
 * from the text table af and the save table sf, and faded in. The tf table carries values between
 * steps, such as tempitem, tempnum1, t1 and upsf. Game 3 runs as a chain: a server call, a
 * first-time tutorial of five taps, an item question, a skip question and a start banner, each
 * step named in the fade, dialog or wait before it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public partial class gamestart : MonoBehaviour {

	void intoevent2(){
		// Removes the ui_black overlay and clears the screen before any branch runs.
		Destroy(GameObject.Find("ui_black"));
		allclear();
		// Picks the first unplayed start event in the order 0, 1, 2, where a flag counts as played
		// once it holds "2". Event 2 also waits until miaodidzy is "2". Each event branch loads
		// the miao script, stores its event key in tempitem and jumps to its own label.
		if(sf["miao_start"]!="2" && sf["miao_startevent0"]!="2"){
			readks(sf["miaoevent"],true);
			// tempitem must be set before miaostart, which passes it to getpost.
			tf["tempitem"]="miao_startevent0";
			miaostart();
			jumpscript("*start");
		}else if(sf["miao_start"]!="2" && sf["miao_startevent1"]!="2"){
			readks(sf["miaoevent"],true);
			tf["tempitem"]="miao_startevent1";
			miaostart();
			jumpscript("*start1");
		}else if(sf["miao_start"]!="2" && sf["miao_startevent2"]!="2" && sf["miaodidzy"]=="2"){
			readks(sf["miaoevent"],true);
			tf["tempitem"]="miao_startevent2";
			miaostart();
			jumpscript("*start2");
		}else{
			// upsf is handed its key through tf["upsf"], so the key is set just before the call.
			// The check skips the write when miao_start is already "2".
			if(sf["miao_start"]!="2"){
				tf["upsf"]="miao_start";
				upsf();
			}
			readks(sf["miaoevent"],true);
			// With every start event played, the day end is checked straight away.
			miaocheckdayend();
		}
	}

	/// <summary>
	/// Posts to miaostart.php with the start event key held in tempitem as the extra value.
	/// </summary>
	void miaostart(){
		StartCoroutine(getpost("miaostart.php",true,"","miaostart","error_to_start","",tf["tempitem"],false));
	}

	/// <summary>
	/// Builds the miao room: bgm11, the two button columns, then the top bar, which is only
	/// refreshed if one already exists.
	/// </summary>
	void miaoshowmain(){
		playbgm("bgm11");
		miaoshowroombt();
		miaoshowtop0();
	}

	/// <summary>
	/// Builds the normal main screen: one button per character row plus the poet row, a right
	/// column holding only the event info button, and the top bar. Zeroing both offsets stretches
	/// each panel over myui.
	/// </summary>
	void showmain(){
		playbgm("bgm8");
		GameObject ui_main = (GameObject) Instantiate(myload("ui/ui_main", typeof(GameObject)));
		ui_main.transform.SetParent(myui.transform); 
		Resources.UnloadUnusedAssets ();
		RectTransform rt=ui_main.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		rt.localPosition= new Vector3(0f,0f,0f);
		rt.offsetMax= new Vector2(0f,0f);
		rt.offsetMin= new Vector2(0f,0f);
		ui_main.name="ui_main";
		// Rows 1 to 3 are the characters (a row not in rechaarr is destroyed); row 4 is the poet,
		// whose room showroombt builds. The row number is the showlistbt column.
		System.Collections.Generic.List<int> chaarr=rechaarr();
		// Rows 1 to 3 get a portrait, a name and a type label. Row 4 keeps its prefab look and
		// only gets the click handler.
		for(int k=1;k<=4;k++){
			GameObject clone=ui_main.transform.Find("ui_mainbt"+k).gameObject;
			if(k<4){
				if(!chaarr.Contains(k)){
					Destroy(clone);
					continue;
				}
				clone.transform.Find("mask/Image").GetComponent<Image>().sprite=getchas("cha"+k);
				RectTransform rt1=clone.transform.Find("mask/Image").GetComponent<RectTransform>();
				// The portrait's y position follows the stored height h: y = -(54 + 121 * ((-h -
				// 1.2) / 1.5)), so every 1.5 of height moves it 121 up. For h = 1.5: -2.7 / 1.5 =
				// -1.8, 121 * -1.8 = -217.8, 54 - 217.8 = -163.8, so y = 163.8. For h = 0, y =
				// 42.8.
				rt1.anchoredPosition=new Vector2(4f,-(54f+121f*((-strtonumf(sf["cha"+k+"_height"])-1.2f)/1.5f)));
				// SetNativeSize runs before the scale, so the sprite first takes its own pixel
				// size and is then enlarged to 1.3 times.
				clone.transform.Find("mask/Image").GetComponent<Image>().SetNativeSize();
				clone.transform.Find("mask/Image").GetComponent<RectTransform>().localScale=new Vector3(1.3f,1.3f,1f);
				settext(clone.transform.Find("Text1").gameObject.GetComponent<Text>(),sf["cha"+k+"_name"]);
				// The stored type number picks the af key typeN; for example, type 2 reads
				// af["type2"].
				settext(clone.transform.Find("Text2").gameObject.GetComponent<Text>(),af["type"+sf["cha"+k+"_type"]]);
			}
			Button button1=clone.GetComponent<Button>();
			// Clearing the listeners first leaves exactly one handler on each button.
			button1.onClick.RemoveAllListeners();
			// Each delegate captures its own clone, so a click sends that button's row and not the
			// loop's last value.
			button1.onClick.AddListener(delegate (){
				playse1("page","0",false);
				// "ui_mainbt" is 9 characters; intoroom reads tempnum1.
				tf["tempnum1"]=clone.name.Substring(9);
				// A one-entry list: the label ui_sysbt1 paired with intoroom as its action.
				System.Collections.Generic.List<string> tempt=new System.Collections.Generic.List<string>{af["ui_sysbt1"]};
				System.Collections.Generic.List<string> tempd=new System.Collections.Generic.List<string>{"intoroom"};
				showlistbt(tempt,tempd,false,string.Empty,strtonum(tf["tempnum1"]));
			});
		}
		// Like the room's ui_sys, the column starts 361 to the right and slides in; intoroom
		// slides it back out.
		GameObject ui_sys = (GameObject) Instantiate(myload("ui/ui_sys1", typeof(GameObject)));
		ui_sys.transform.SetParent(myui.transform); 
		rt=ui_sys.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		rt.offsetMax= new Vector2(0f,0f);
		rt.offsetMin= new Vector2(0f,0f);
		rt.anchoredPosition=new Vector2(361f, 0f);
		ui_sys.name="ui_sys";
		// Alpha starts at 0 so the column stays invisible until its FadeIn.
		ui_sys.GetComponent<CanvasGroup>().alpha=0;
		// The event info is the way into the other mode; nothing else opens it.
		addsysbt(ui_sys,0,af["ui_sysbt2"],"showeventinfo");
		// Both fades take 0.3 seconds and name no follow-up step. ui_main fades where it stands,
		// while ui_sys moves by -361 to end at x 0.
		StartCoroutine(FadeIn(ui_main,0.3f,string.Empty,0f,0f,false));
		StartCoroutine(FadeIn(ui_sys,0.3f,string.Empty,-361f,0f,false));
		showtop0();
	}


	/// <summary>
	/// Shows the miao top bar: month, day, time icon, miao money and fish. If ui_top already
	/// exists, only those five values are rewritten. Otherwise it is built from ui_miaotop with the
	/// ball row and the settings button, placed 142 up and slid down into view.
	/// </summary>
	void miaoshowtop0(){
		string miao="miao_";
		if(GameObject.Find("ui_top")){
			GameObject ui_top=GameObject.Find("ui_top");
			settext(ui_top.transform.Find("bg/Text1").gameObject.GetComponent<Text>(),remon());
			settext(ui_top.transform.Find("bg/Text3").gameObject.GetComponent<Text>(),reday());
			// The time icon sprite is ui/ui_timeicoN, where N is the stored miao time value.
			ui_top.transform.Find("bg/timeimg").gameObject.GetComponent<Image>().sprite=myload("ui/ui_timeico"+sf[miao+"time"],typeof(Sprite)) as Sprite;
			settext(ui_top.transform.Find("bg/Image/Text").gameObject.GetComponent<Text>(),sf[miao+"money"]);
			// fish has no miao_ prefix, so both top bars show the same value.
			settext(ui_top.transform.Find("bg/Image1/Text").gameObject.GetComponent<Text>(),sf["fish"]);
		}else{
			GameObject ui_top = Instantiate((GameObject)myload("ui/ui_miaotop", typeof(GameObject)));
			ui_top.transform.SetParent(myui.transform); 
			Resources.UnloadUnusedAssets ();
			RectTransform rt=ui_top.GetComponent<RectTransform>();
			rt.localScale= new Vector3(1f,1f,1f);
			rt.localPosition= new Vector3(0f,0f,0f);
			rt.offsetMax= new Vector2(0f,0f);
			rt.offsetMin= new Vector2(0f,0f);
			// The bar starts 142 above its resting place; the FadeIn below moves it by -142.
			rt.anchoredPosition=new Vector2(0f, 142);
			ui_top.name="ui_top";
			settext(ui_top.transform.Find("bg/Text1").gameObject.GetComponent<Text>(),remon());
			settext(ui_top.transform.Find("bg/Text3").gameObject.GetComponent<Text>(),reday());
			ui_top.transform.Find("bg/timeimg").gameObject.GetComponent<Image>().sprite=myload("ui/ui_timeico"+sf[miao+"time"],typeof(Sprite)) as Sprite;
			settext(ui_top.transform.Find("bg/Image/Text").gameObject.GetComponent<Text>(),sf[miao+"money"]);
			settext(ui_top.transform.Find("bg/Image1/Text").gameObject.GetComponent<Text>(),sf["fish"]);
			settext(ui_top.transform.Find("Image2/Text").gameObject.GetComponent<Text>(),af["ui_ball"]);
			// Balls 1 to ballnum get the ball sprite and have their Flames child switched on; the
			// rest keep the prefab look. This happens only when the bar is built, so the refresh
			// branch leaves the balls as they were.
			int i=strtonum(sf["ballnum"]);
			for(int j = 1;j<=i;j++){
				GameObject button_GameObj=ui_top.transform.Find("Image2/Image"+j).gameObject;
				button_GameObj.GetComponent<Image>().sprite=myload("ui/ui_ball",typeof(Sprite)) as Sprite;
				button_GameObj.transform.Find("Flames").gameObject.SetActive(true);
			}
			// The listener is added only on creation, so a refresh never stacks a second handler.
			Button button1=ui_top.transform.Find("bg/Button").gameObject.GetComponent<Button>();
			button1.onClick.AddListener(delegate (){
				playse1("page","0",false);
				showmusicset();
			});
			ui_top.GetComponent<CanvasGroup>().alpha=0;
			// Looks the bar up again by name, which finds the object just created.
			StartCoroutine(FadeIn(GameObject.Find("ui_top"),0.3f,string.Empty,0f,-142f,false));
		}
	}

	void showtop0(){
		// As miaoshowtop0 for the normal mode: no balls, and the normal time and money keys.
		GameObject ui_top=GameObject.Find("ui_top");
		// isnew gates the one-time work: the click handler, the hide and the slide-in. The five
		// values are written on every call.
		bool isnew=false;
		if(!ui_top){
			isnew=true;
			ui_top = Instantiate((GameObject)myload("ui/ui_top", typeof(GameObject)));
			ui_top.transform.SetParent(myui.transform); 
			Resources.UnloadUnusedAssets ();
			RectTransform rt=ui_top.GetComponent<RectTransform>();
			rt.localScale= new Vector3(1f,1f,1f);
			rt.localPosition= new Vector3(0f,0f,0f);
			rt.offsetMax= new Vector2(0f,0f);
			rt.offsetMin= new Vector2(0f,0f);
			rt.anchoredPosition=new Vector2(0f, 142);
			ui_top.name="ui_top";
			Button button1=ui_top.transform.Find("bg/Button").gameObject.GetComponent<Button>();
			button1.onClick.AddListener(delegate (){
				playse1("page","0",false);
				showmusicset();
			});
		}
		settext(ui_top.transform.Find("bg/Text1").gameObject.GetComponent<Text>(),remon());
		settext(ui_top.transform.Find("bg/Text3").gameObject.GetComponent<Text>(),reday());
		ui_top.transform.Find("bg/timeimg").gameObject.GetComponent<Image>().sprite=myload("ui/ui_timeico"+sf["time"],typeof(Sprite)) as Sprite;
		settext(ui_top.transform.Find("bg/Image/Text").gameObject.GetComponent<Text>(),sf["money"]);
		settext(ui_top.transform.Find("bg/Image1/Text").gameObject.GetComponent<Text>(),sf["fish"]);
		if(isnew){
			ui_top.GetComponent<CanvasGroup>().alpha=0;
			StartCoroutine(FadeIn(ui_top,0.3f,string.Empty,0f,-142f,false));
		}
	}

	/// <summary>
	/// Builds the two miao room columns, ui_sys on the right starting at x 361 and ui_sys1 on the
	/// left starting at x -361. Each slides 361 toward the centre as it fades in. j and j1 hold the
	/// next free slot in each column, so skipped buttons leave no gap. For example, if only
	/// miao_cha_game1mag2 is empty, the right column is talk 0, pregame1 1, shop 2, info 3.
	/// </summary>
	void miaoshowroombt(){
		onmomo=true;
		StartCoroutine(fgFadeWhite("cha",0.3f,string.Empty));
		GameObject ui_sys = (GameObject) Instantiate(myload("ui/ui_sys1", typeof(GameObject)));
		ui_sys.transform.SetParent(myui.transform); 
		RectTransform rt=ui_sys.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		rt.offsetMax= new Vector2(0f,0f);
		rt.offsetMin= new Vector2(0f,0f);
		rt.anchoredPosition=new Vector2(361f, 0f);
		ui_sys.name="ui_sys";
		ui_sys.GetComponent<CanvasGroup>().alpha=0;
		GameObject ui_sys1 = (GameObject) Instantiate(myload("ui/ui_sys1", typeof(GameObject)));
		ui_sys1.transform.SetParent(myui.transform); 
		rt=ui_sys1.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		rt.offsetMax= new Vector2(0f,0f);
		rt.offsetMin= new Vector2(0f,0f);
		rt.anchoredPosition=new Vector2(-361f, 0f);
		ui_sys1.name="ui_sys1";
		ui_sys1.GetComponent<CanvasGroup>().alpha=0;
		int j1=0;
		int j=0;
		addsysbt(ui_sys,j,af["ui_sysbt13"],"miaogotalk");j=j+1;
		// Each pregame button is added only while that game's mag2 value is empty.
		if(sf["miao_cha_game1mag2"]==string.Empty){
			addsysbt(ui_sys,j,af["ui_sysbt9"],"miaogopregame1");j=j+1;
		}
		if(sf["miao_cha_game2mag2"]==string.Empty){
			addsysbt(ui_sys,j,af["ui_sysbt10"],"miaogopregame2");j=j+1;
		}
		addsysbt(ui_sys,j,af["ui_sysbt11"],"miaogoshop");j=j+1;
		addsysbt(ui_sys,j,af["ui_sysbt16"],"miaoshowinfo");j=j+1;
		addsysbt1(ui_sys1,j1,af["ui_sysbt3"],"miaoshowfginfo");j1=j1+1;
		// The game 1 and game 2 buttons appear only when checkcangame1 and checkcangame2 allow
		// them. Stats, game 3 and leave are always added.
		if(checkcangame1()){
			addsysbt1(ui_sys1,j1,af["ui_sysbt7"],"miaogogame1");j1=j1+1;
		}
		if(checkcangame2()){
			addsysbt1(ui_sys1,j1,af["ui_sysbt8"],"miaogogame2");j1=j1+1;
		}
		addsysbt1(ui_sys1,j1,af["ui_sysbt15"],"miaogogame3");j1=j1+1;
		addsysbt1(ui_sys1,j1,af["ui_sysbt14"],"miaoleave");j1=j1+1;
		StartCoroutine(FadeIn(ui_sys,0.3f,string.Empty,-361f,0f,false));
		StartCoroutine(FadeIn(ui_sys1,0.3f,string.Empty,361f,0f,false));
	}

	/// <summary>
	/// Opens the stats panel for the miao character. Labels come from af and values from the
	/// miao_cha_ keys. Text3, Text7 and Button3 are hidden. The home line is the fixed miaoah text,
	/// and the type is miaotype rather than the stored-type lookup that showfginfo uses.
	/// </summary>
	void miaoshowfginfo(){
		GameObject ui_fginfo = (GameObject) Instantiate(myload("ui/ui_fginfo", typeof(GameObject)));
		ui_fginfo.transform.SetParent(myui.transform); 
		Resources.UnloadUnusedAssets ();
		RectTransform rt=ui_fginfo.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		rt.localPosition= new Vector3(0f,0f,0f);
		rt.offsetMin= new Vector2(0f,0f);
		rt.offsetMax= new Vector2(0f,0f);
		ui_fginfo.name="ui_fginfo";
		ui_fginfo.transform.Find("Text7").gameObject.SetActive(false);
		ui_fginfo.transform.Find("Text3").gameObject.SetActive(false);
		settext(ui_fginfo.transform.Find("Text1").gameObject.GetComponent<Text>(),af["tag7"]);
		settext(ui_fginfo.transform.Find("Text2").gameObject.GetComponent<Text>(),af["tag8"]);
		settext(ui_fginfo.transform.Find("Text4").gameObject.GetComponent<Text>(),af["tag1"]);
		settext(ui_fginfo.transform.Find("Text5").gameObject.GetComponent<Text>(),af["tag2"]);
		settext(ui_fginfo.transform.Find("Text6").gameObject.GetComponent<Text>(),af["tag3"]);
		settext(ui_fginfo.transform.Find("Text8").gameObject.GetComponent<Text>(),af["tag4"]);
		settext(ui_fginfo.transform.Find("Text9").gameObject.GetComponent<Text>(),af["tag10"]);
		settext(ui_fginfo.transform.Find("Text10").gameObject.GetComponent<Text>(),af["tag11"]);
		settext(ui_fginfo.transform.Find("Text11").gameObject.GetComponent<Text>(),af["tag12"]);
		settext(ui_fginfo.transform.Find("Text12").gameObject.GetComponent<Text>(),af["tag9"]);
		settext(ui_fginfo.transform.Find("Text13").gameObject.GetComponent<Text>(),af["tag14"]);
		settext(ui_fginfo.transform.Find("Text14").gameObject.GetComponent<Text>(),af["tag15"]);
		settext(ui_fginfo.transform.Find("Text14/Text").gameObject.GetComponent<Text>(),af["miaoah"]);
		settext(ui_fginfo.transform.Find("Button/Text").gameObject.GetComponent<Text>(),af["relist"]);
		settext(ui_fginfo.transform.Find("Button1/Text").gameObject.GetComponent<Text>(),af["ui_fginfobt1"]);
		settext(ui_fginfo.transform.Find("Button2/Text").gameObject.GetComponent<Text>(),af["ui_fginfobt2"]);
		settext(ui_fginfo.transform.Find("Text1/Text").gameObject.GetComponent<Text>(),sf["miao_cha_name"]);
		settext(ui_fginfo.transform.Find("Text2/Text").gameObject.GetComponent<Text>(),af["miaotype"]);
		settext(ui_fginfo.transform.Find("Text4/Text").gameObject.GetComponent<Text>(),sf["miao_cha_fame"]);
		// At 999 or more a stat is drawn white with a dark outline; below that the prefab colours
		// stay.
		if(strtonum(sf["miao_cha_fame"])>=999){
			ui_fginfo.transform.Find("Text4/Text").gameObject.GetComponent<Text>().color=new Color32(255,255,255,255);
			ui_fginfo.transform.Find("Text4/Text").gameObject.GetComponent<Outline>().effectColor=new Color32(96,77,77,255);
		}
		settext(ui_fginfo.transform.Find("Text5/Text").gameObject.GetComponent<Text>(),sf["miao_cha_commu"]);
		if(strtonum(sf["miao_cha_commu"])>=999){
			ui_fginfo.transform.Find("Text5/Text").gameObject.GetComponent<Text>().color=new Color32(255,255,255,255);
			ui_fginfo.transform.Find("Text5/Text").gameObject.GetComponent<Outline>().effectColor=new Color32(96,77,77,255);
		}
		settext(ui_fginfo.transform.Find("Text6/Text").gameObject.GetComponent<Text>(),sf["miao_cha_knowledge"]);
		if(strtonum(sf["miao_cha_knowledge"])>=999){
			ui_fginfo.transform.Find("Text6/Text").gameObject.GetComponent<Text>().color=new Color32(255,255,255,255);
			ui_fginfo.transform.Find("Text6/Text").gameObject.GetComponent<Outline>().effectColor=new Color32(96,77,77,255);
		}
		settext(ui_fginfo.transform.Find("Text8/Text").gameObject.GetComponent<Text>(),sf["miao_cha_tired"]);
		settext(ui_fginfo.transform.Find("Text13/Text").gameObject.GetComponent<Text>(),reheight(sf["miao_cha_height"]));
		// The "???" is always replaced, because the three branches cover every value.
		string str1="???";
		int ii=strtonum(sf["miao_cha_game1like"]);
		// Liking bands: below 3 gives like1, 3 to 6 gives like2, 7 or more gives like3. A value of
		// 5 gives like2.
		if(ii<3){
			str1=af["like1"];
		}else if (ii<7){
			str1=af["like2"];
		}else{
			str1=af["like3"];
		}
		settext(ui_fginfo.transform.Find("Text9/Text").gameObject.GetComponent<Text>(),str1);
		str1="???";
		ii=strtonum(sf["miao_cha_game2like"]);
		if(ii<3){
			str1=af["like1"];
		}else if (ii<7){
			str1=af["like2"];
		}else{
			str1=af["like3"];
		}
		settext(ui_fginfo.transform.Find("Text10/Text").gameObject.GetComponent<Text>(),str1);
		str1="???";
		ii=strtonum(sf["miao_cha_game3like"]);
		if(ii<3){
			str1=af["like1"];
		}else if (ii<7){
			str1=af["like2"];
		}else{
			str1=af["like3"];
		}
		settext(ui_fginfo.transform.Find("Text11/Text").gameObject.GetComponent<Text>(),str1);
		// The feeling line is always feel5.
		str1=af["feel5"];
		settext(ui_fginfo.transform.Find("Text12/Text").gameObject.GetComponent<Text>(),str1);
		// An empty exp value is written back into sf as "0" before use, so the save table keeps
		// that default.
		if(sf["miao_cha_game1exp"]==string.Empty){
			sf["miao_cha_game1exp"]="0";
		}
		// The bar fill is exp divided by reexp of the stat's level. With exp 30 and reexp
		// returning 120, the fill is 0.25. Image.fillAmount clamps to the range 0 to 1.
		float f1=strtonumf(sf["miao_cha_game1exp"])/reexp(strtonum(sf["miao_cha_fame"]));
		ui_fginfo.transform.Find("Text4/Image/Image").gameObject.GetComponent<Image>().fillAmount=f1;
		// At 999 the bar is forced full, whatever the ratio.
		if(strtonum(sf["miao_cha_fame"])>=999){
			ui_fginfo.transform.Find("Text4/Image/Image").gameObject.GetComponent<Image>().fillAmount=1;
		}
		if(sf["miao_cha_game2exp"]==string.Empty){
			sf["miao_cha_game2exp"]="0";
		}
		f1=strtonumf(sf["miao_cha_game2exp"])/reexp(strtonum(sf["miao_cha_commu"]));
		ui_fginfo.transform.Find("Text5/Image/Image").gameObject.GetComponent<Image>().fillAmount=f1;
		if(strtonum(sf["miao_cha_commu"])>=999){
			ui_fginfo.transform.Find("Text5/Image/Image").gameObject.GetComponent<Image>().fillAmount=1;
		}
		if(sf["miao_cha_game3exp"]==string.Empty){
			sf["miao_cha_game3exp"]="0";
		}
		// The knowledge bar measures against the fixed af game3exp, not against reexp.
		f1=strtonumf(sf["miao_cha_game3exp"])/strtonumf(af["game3exp"]);
		ui_fginfo.transform.Find("Text6/Image/Image").gameObject.GetComponent<Image>().fillAmount=f1;
		if(strtonum(sf["miao_cha_knowledge"])>=999){
			ui_fginfo.transform.Find("Text6/Image/Image").gameObject.GetComponent<Image>().fillAmount=1;
		}
		// Clicking the panel itself closes it through disfginfo. Button, Button1 and Button2 open
		// showrelist, showrelist1 and showrelist2.
		Button button1=ui_fginfo.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			disfginfo();
		});
		button1=ui_fginfo.transform.Find("Button").gameObject.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			showrelist();
		});
		button1=ui_fginfo.transform.Find("Button1").gameObject.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			showrelist1();
		});
		button1=ui_fginfo.transform.Find("Button2").gameObject.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			showrelist2();
		});
		// Button3 is shown and wired only in showfginfo, for room characters.
		ui_fginfo.transform.Find("Button3").gameObject.SetActive(false);
		StartCoroutine(FadeIn(ui_fginfo,0.3f,"",0,0,false));
	}

	void showfginfo(){
		// As miaoshowfginfo for the character in tempnum1, the room's character.
		string cha="cha"+tf["tempnum1"];
		GameObject ui_fginfo = (GameObject) Instantiate(myload("ui/ui_fginfo", typeof(GameObject)));
		ui_fginfo.transform.SetParent(myui.transform); 
		Resources.UnloadUnusedAssets ();
		RectTransform rt=ui_fginfo.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		rt.localPosition= new Vector3(0f,0f,0f);
		rt.offsetMin= new Vector2(0f,0f);
		rt.offsetMax= new Vector2(0f,0f);
		ui_fginfo.name="ui_fginfo";
		ui_fginfo.transform.Find("Text7").gameObject.SetActive(false);
		ui_fginfo.transform.Find("Text3").gameObject.SetActive(false);
		settext(ui_fginfo.transform.Find("Text1").gameObject.GetComponent<Text>(),af["tag7"]);
		settext(ui_fginfo.transform.Find("Text2").gameObject.GetComponent<Text>(),af["tag8"]);
		settext(ui_fginfo.transform.Find("Text4").gameObject.GetComponent<Text>(),af["tag1"]);
		settext(ui_fginfo.transform.Find("Text5").gameObject.GetComponent<Text>(),af["tag2"]);
		settext(ui_fginfo.transform.Find("Text6").gameObject.GetComponent<Text>(),af["tag3"]);
		settext(ui_fginfo.transform.Find("Text8").gameObject.GetComponent<Text>(),af["tag4"]);
		settext(ui_fginfo.transform.Find("Text9").gameObject.GetComponent<Text>(),af["tag10"]);
		settext(ui_fginfo.transform.Find("Text10").gameObject.GetComponent<Text>(),af["tag11"]);
		settext(ui_fginfo.transform.Find("Text11").gameObject.GetComponent<Text>(),af["tag12"]);
		settext(ui_fginfo.transform.Find("Text12").gameObject.GetComponent<Text>(),af["tag9"]);
		settext(ui_fginfo.transform.Find("Text13").gameObject.GetComponent<Text>(),af["tag14"]);
		settext(ui_fginfo.transform.Find("Text14").gameObject.GetComponent<Text>(),af["tag15"]);
		// The home line is built by rehome from the character's ah1, ah2, chara, fori and type
		// values.
		settext(ui_fginfo.transform.Find("Text14/Text").gameObject.GetComponent<Text>(),rehome(sf[cha+"_ah1"],sf[cha+"_ah2"],sf[cha+"_chara"],sf[cha+"_fori"],sf[cha+"_type"]));
		settext(ui_fginfo.transform.Find("Button/Text").gameObject.GetComponent<Text>(),af["relist"]);
		settext(ui_fginfo.transform.Find("Button1/Text").gameObject.GetComponent<Text>(),af["ui_fginfobt1"]);
		settext(ui_fginfo.transform.Find("Button2/Text").gameObject.GetComponent<Text>(),af["ui_fginfobt2"]);
		settext(ui_fginfo.transform.Find("Button3/Text").gameObject.GetComponent<Text>(),af["relist3"]);
		settext(ui_fginfo.transform.Find("Text1/Text").gameObject.GetComponent<Text>(),sf[cha+"_name"]);
		settext(ui_fginfo.transform.Find("Text2/Text").gameObject.GetComponent<Text>(),af["type"+sf[cha+"_type"]]);
		settext(ui_fginfo.transform.Find("Text8/Text").gameObject.GetComponent<Text>(),sf[cha+"_tired"]);
		settext(ui_fginfo.transform.Find("Text13/Text").gameObject.GetComponent<Text>(),reheight(sf[cha+"_height"]));
		// Each stat: value, white text with a dark outline from 999 up, and the exp bar (full from
		// 999); the third bar is measured against the fixed game3exp amount.
		string[] stats={"_fame","_commu","_knowledge"};
		// The index i maps the rows. i=0 uses fame, Text4, game1exp over reexp, and the Text9
		// liking; i=1 uses commu, Text5, game2exp and Text10; i=2 uses knowledge, Text6, game3exp
		// over af game3exp, and Text11.
		for(int i=0;i<3;i++){
			Transform t1=ui_fginfo.transform.Find("Text"+(i+4));
			settext(t1.Find("Text").gameObject.GetComponent<Text>(),sf[cha+stats[i]]);
			int ii=strtonum(sf[cha+stats[i]]);
			if(ii>=999){
				t1.Find("Text").gameObject.GetComponent<Text>().color=new Color32(255,255,255,255);
				t1.Find("Text").gameObject.GetComponent<Outline>().effectColor=new Color32(96,77,77,255);
			}
			if(sf[cha+"_game"+(i+1)+"exp"]==string.Empty){
				sf[cha+"_game"+(i+1)+"exp"]="0";
			}
			// f1 starts as the game3 ratio and is replaced for the first two stats, so only i=2
			// keeps it.
			float f1=strtonumf(sf[cha+"_game3exp"])/strtonumf(af["game3exp"]);
			if(i<2){
				f1=strtonumf(sf[cha+"_game"+(i+1)+"exp"])/reexp(ii);
			}
			if(ii>=999){
				f1=1;
			}
			t1.Find("Image/Image").gameObject.GetComponent<Image>().fillAmount=f1;
			// Liking: 0 to 2 gives like1, 3 to 6 like2, 7 and up like3.
			int jj=strtonum(sf[cha+"_game"+(i+1)+"like"]);
			string str1=af["like3"];
			if(jj<3){
				str1=af["like1"];
			}else if (jj<7){
				str1=af["like2"];
			}
			settext(ui_fginfo.transform.Find("Text"+(i+9)+"/Text").gameObject.GetComponent<Text>(),str1);
		}
		settext(ui_fginfo.transform.Find("Text12/Text").gameObject.GetComponent<Text>(),af["feel5"]);
		Button button1=ui_fginfo.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			disfginfo();
		});
		button1=ui_fginfo.transform.Find("Button").gameObject.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			showrelist();
		});
		button1=ui_fginfo.transform.Find("Button1").gameObject.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			showrelist1();
		});
		button1=ui_fginfo.transform.Find("Button2").gameObject.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			showrelist2();
		});
		// Unlike the miao panel, Button3 stays visible here and opens showrelist3.
		button1=ui_fginfo.transform.Find("Button3").gameObject.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			showrelist3();
		});
		StartCoroutine(FadeIn(ui_fginfo,0.3f,"",0,0,false));
	}
	
	/// <summary>
	/// Closes the room columns, logs the call and opens the info sheet. showinfo1 fills the sheet's
	/// text and back button before it fades in.
	/// </summary>
	void miaoshowinfo(){
		disroomsys(string.Empty);
		mylog("showinfo");
		GameObject ui_info = (GameObject) Instantiate(myload("ui/ui_info", typeof(GameObject)));
		ui_info.transform.SetParent(myui.transform); 
		Resources.UnloadUnusedAssets ();
		RectTransform rt=ui_info.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1,1f,1f);
		rt.localPosition= new Vector3(0f,0f,0f);
		rt.offsetMin= new Vector2(0f,0f);
		rt.offsetMax= new Vector2(0f,0f);
		ui_info.name="ui_info";
		showinfo1();
		StartCoroutine(FadeIn(ui_info,0.3f,string.Empty,0f,0f,false));
	}

	void showinfo1(){
		GameObject ui_info=GameObject.Find("ui_info");
		settext(ui_info.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
		GameObject text1=ui_info.transform.Find("Image/scrollrect/Text").gameObject;
		string str1=af["ui_info"];
		settext(text1.GetComponent<Text>(),str1);
		RectTransform rt=text1.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		// The scroll text is sized as showeventinfo does: a line per newline or per 24 characters,
		// 78 units a line.
		int enternum=0;
		int enter=0;
		for(int i=0;i<str1.Length;i++){
			if(str1[i]=='\n' || enternum>=24){
				enternum=0;
				enter=enter+1;
			}
			if(str1[i]!='\n'){
				enternum=enternum+1;
			}
		}
		// Example: 50 characters with no newline. At indexes 24 and 48 the counter has reached 24,
		// so enter is 2 and the height is 2 * 78 + 10 = 166; the short trailing line adds nothing.
		// A newline adds one to enter and is not counted as a character.
		rt.sizeDelta=new Vector2(rt.sizeDelta.x,enter*78+10);
		Button button1=ui_info.transform.Find("backbt").gameObject.GetComponent<Button>();
		button1.onClick.RemoveAllListeners();
		button1.onClick.AddListener(delegate (){
			playse1("page","0",false);
			// The room columns are rebuilt at once while the sheet fades out.
			StartCoroutine(FadeOut(GameObject.Find("ui_info"),0.3f,string.Empty,0f,0f,true,null));
			miaoshowroombt();
		});
	}

	/// <summary>
	/// Clears the room columns and the top bar, then posts to miaogotalk.php with readevent1 named
	/// as the next step, the slot where gogame30 names showgame3.
	/// </summary>
	void miaogotalk(){
		disroomsys(string.Empty);
		distop();
		miaogotalk0();
	}

	void miaogotalk0(){
		StartCoroutine(getpost("miaogotalk.php",true,"readevent1","miaogotalk0","error_to_start","","",false));
	}

	/// <summary>
	/// Each of these five methods slides the top bar 142 up as it fades, reversing its slide-in.
	/// Each names the step that runs after the fade (gopregame10 here) and clears the room columns.
	/// </summary>
	void miaogopregame1(){
		StartCoroutine(FadeOut(GameObject.Find("ui_top"),0.3f,"gopregame10",0f,142f,true,null));
		disroomsys(string.Empty);
	}

	void miaogopregame2(){
		StartCoroutine(FadeOut(GameObject.Find("ui_top"),0.3f,"gopregame20",0f,142f,true,null));
		disroomsys(string.Empty);
	}

	void miaogogame1(){
		StartCoroutine(FadeOut(GameObject.Find("ui_top"),0.3f,"gogame10",0f,142f,true,null));
		disroomsys(string.Empty);
	}

	void miaogogame2(){
		StartCoroutine(FadeOut(GameObject.Find("ui_top"),0.3f,"gogame20",0f,142f,true,null));
		disroomsys(string.Empty);
	}

	/// <summary>
	/// Game 3's chain continues in gogame30.
	/// </summary>
	void miaogogame3(){
		StartCoroutine(FadeOut(GameObject.Find("ui_top"),0.3f,"gogame30",0f,142f,true,null));
		disroomsys(string.Empty);
	}
	
	/// <summary>
	/// Posts to gogame3.php with showgame3 named as the next step.
	/// </summary>
	void gogame30(){
		StartCoroutine(getpost("gogame3.php",true,"showgame3","gogame30","error_to_start","","",false));
	}

	/// <summary>
	/// Stops the music before the game. The first visit sets firstgame3 through upsf and shows the
	/// tutorial, which ends in showgame30; later visits go to showgame30 directly.
	/// </summary>
	void showgame3(){
		stopbgm();
		if(sf["firstgame3"]!="2"){
			tf["upsf"]="firstgame3";
			upsf();
			showgame3tutor();
		}else{
			showgame30();
		}
	}
	
	/// <summary>
	/// Builds the tutorial overlay. On screens with an aspect of 2 or wider, such as 2.16, the
	/// picture is squashed to 0.74 of its height. t1 is the step counter, running 0 to 4. The text
	/// starts empty, and the first step is drawn once the overlay has faded in.
	/// </summary>
	void showgame3tutor(){
		GameObject ui_gametutor = (GameObject) Instantiate(myload("ui/ui_game3tutor", typeof(GameObject)));
		ui_gametutor.transform.SetParent(myui.transform); 
		Resources.UnloadUnusedAssets ();
		RectTransform rt=ui_gametutor.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		rt.offsetMin= new Vector2(0f,0f);
		rt.offsetMax= new Vector2(0f,0f);
		ui_gametutor.name="ui_gametutor";
		float pdf1=1f;
		if(Camera.main.aspect>=2){
			pdf1=0.74f;
		}
		ui_gametutor.transform.Find("Image").localScale=new Vector3(1f,pdf1,1f);
		settext(ui_gametutor.transform.Find("Image1/Text").gameObject.GetComponent<Text>(),""); 
		tf["t1"]="0";
		StartCoroutine(FadeIn(ui_gametutor,0.3f,"showgame3tutor0",0f,0f,false)); 
	}
	
	/// <summary>
	/// Draws tutorial step t1. The text key is game3tutor plus a variant plus the step. The variant
	/// is the first of af miaoevent1 to miaoevent4 that equals "2", defaulting to 1. With only
	/// miaoevent3 at "2" and t1 at 2, the key is game3tutor32.
	/// </summary>
	void showgame3tutor0(){
		GameObject gg=GameObject.Find("ui_gametutor").transform.Find("Image1/Text").gameObject;
		string item1="1";
		if(af["miaoevent1"]=="2"){
			item1="1";
		}else if(af["miaoevent2"]=="2"){
			item1="2";
		}else if(af["miaoevent3"]=="2"){
			item1="3";
		}else if(af["miaoevent4"]=="2"){
			item1="4";
		}
		settext(gg.GetComponent<Text>(),af["game3tutor"+item1+tf["t1"]]);
		// Once the text has faded in, showgame3tutor01 puts up the tap layer.
		StartCoroutine(FadeIn(gg,0.3f,"showgame3tutor01",0f,0f,false));
		// The tips follow the step: tip1 shows on step 1 and hides on step 2, tip2 shows on step 3
		// and hides on step 4, when tip4 fades in with the miaoitem1 text.
		if(tf["t1"]=="1"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip1").gameObject.SetActive(true);
		}
		if(tf["t1"]=="2"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip1").gameObject.SetActive(false);
		}
		if(tf["t1"]=="3"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip2").gameObject.SetActive(true); 
		}
		if(tf["t1"]=="4"){
			GameObject.Find("ui_gametutor").transform.Find("Image/tip2").gameObject.SetActive(false);
			GameObject gg0=GameObject.Find("ui_gametutor").transform.Find("Image/tip4").gameObject;
			settext(gg0.transform.Find("Text").gameObject.GetComponent<Text>(),af["miaoitem1"]); 
			StartCoroutine(FadeIn(gg0,0.3f,"",0f,0f,false));
		}
	} 
	
	/// <summary>
	/// Covers the screen with a screentouch button; one tap advances the tutorial. A new layer is
	/// made for each step and destroyed on its tap, so its listener fires once.
	/// </summary>
	void showgame3tutor01(){
		GameObject ui_screentouch = (GameObject) Instantiate(myload("ui/screentouch", typeof(GameObject)));
		ui_screentouch.transform.SetParent(myui.transform); 
		Resources.UnloadUnusedAssets ();
		RectTransform rt1=ui_screentouch.GetComponent<RectTransform>();
		rt1.anchoredPosition=new Vector3(0f, 0f, 0f);
		rt1.offsetMin= new Vector2(0f,0f);
		rt1.offsetMax= new Vector2(0f,0f);
		ui_screentouch.transform.localPosition=new Vector3(0f,0f,0f);
		ui_screentouch.transform.localScale=new Vector3(1f,1f,1f);
		ui_screentouch.name="screentouch";
		Button button1=ui_screentouch.GetComponent<Button>();
		button1.onClick.AddListener(delegate (){
			showgame3tutor02();
		});
	}
	
	void showgame3tutor02(){
		Destroy(GameObject.Find("screentouch"));
		GameObject gg=GameObject.Find("ui_gametutor").transform.Find("Image1/Text").gameObject;
		// t1 is stored as text, so it is parsed, raised by one and written back. Reaching 5 after
		// step 4 fades the whole overlay out into showgame30; otherwise only the text fades out
		// and the next step is drawn.
		tf["t1"]=numtostr(strtonum(tf["t1"])+1);
		if(tf["t1"]=="5"){
			StartCoroutine(FadeOut(GameObject.Find("ui_gametutor"),0.3f,"showgame30",0f,0f,true,null));
		}else{
			StartCoroutine(FadeOut(gg,0.3f,"showgame3tutor0",0f,0f,false,null));
		}
	}
	
	/// <summary>
	/// tempuseitem is reset to "0" on each entry and becomes "1" only through showgame3useitem. The
	/// item question is asked only when miaoitem1 is at least 1, and either answer leads to the
	/// skip question.
	/// </summary>
	void showgame30(){
		sf["tempuseitem"]="0";
		if(strtonum(sf["miaoitem1"])>0){
			showchoose(af["ui_game3_useitem"],"showgame3useitem","showgame301",true);
		}else{
			showgame301();
		}
	}
	
	void showgame3useitem(){
		sf["tempuseitem"]="1";
		showgame301();
	}
	
	void showgame301(){
		showchoose(af["ui_askskipgame"],"showgame301skip","showgame3011",true);
	}
	
	/// <summary>
	/// Skipping sets gametouch without play. Random.Range(3f, 9f) truncated to int gives 3 to 8,
	/// and 9 only when the float is exactly 9. The result goes to gameover1 for game "3".
	/// </summary>
	void showgame301skip(){
		gametouch=(int)UnityEngine.Random.Range(3f, 9f);
		gameover1("3");
	}
	
	/// <summary>
	/// Shows the start banner: the first four characters of af ui_game3start go one each into Text0
	/// to Text3. That text needs at least four characters, or Substring throws. After 3.5 seconds,
	/// showgame302 starts play.
	/// </summary>
	void showgame3011(){
		GameObject ui_game3start = (GameObject) Instantiate(myload("ui/ui_game3start", typeof(GameObject)));
		ui_game3start.transform.SetParent(myui.transform); 
		RectTransform rt=ui_game3start.GetComponent<RectTransform>();
		rt.localScale= new Vector3(1f,1f,1f);
		rt.anchoredPosition=new Vector2(0f, 0f);
		ui_game3start.name="ui_game3start";
		string str1=af["ui_game3start"];
		settext(ui_game3start.transform.Find("Text0").gameObject.GetComponent<Text>(),str1.Substring(0,1));
		settext(ui_game3start.transform.Find("Text1").gameObject.GetComponent<Text>(),str1.Substring(1,1));
		settext(ui_game3start.transform.Find("Text2").gameObject.GetComponent<Text>(),str1.Substring(2,1));
		settext(ui_game3start.transform.Find("Text3").gameObject.GetComponent<Text>(),str1.Substring(3,1));
		StartCoroutine(waittime0(3.5f,"showgame302",null));
	}
	
	/// <summary>
	/// Starts play: bgm10 begins, the banner is removed, and gametime and gametouch are zeroed
	/// before showgame303 takes over, so no count from a skip or an earlier round carries in.
	/// </summary>
	void showgame302(){
		playbgm("bgm10");
		Destroy(GameObject.Find("ui_game3start"));
		gametime=0;
		gametouch=0;
		showgame303();
	}
	
}
