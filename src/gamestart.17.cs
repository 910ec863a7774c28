/*
 * Runs a ten-round matching minigame, one day of a timed event (posting state to the server,
 * picking the day-end script, showing a stats summary, leaving), an end-of-event rank panel with a
 * gacha draw, and an asset loader. Steps are chained by method names: FadeIn, FadeOut, FadeMove,
 * waittime0 and getpost take the name of the method to run next, so the summary goes miaoshowsmr,
 * miaoshowsmr1, miaodissmr, then miaocheckdayend again. State is shared through the static mydic
 * stores: sf holds event values, tf carries temporary values between steps, and af supplies
 * display text and event flags.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Security.Cryptography;
using UnityEngine.UI;
using UnityEngine.Networking;
using Newtonsoft.Json;


public partial class gamestart : MonoBehaviour
{
	public static List<string> myarr = new List<string>();
	public static List<string> macroarr = new List<string>();
	public static List<string> callstorage = new List<string>();
	public static string nowfile = string.Empty;
	public static string nowmacro = string.Empty;
	public static string mytag = string.Empty;
	public static int spritenum = 0;
	public static bool waitclick = false;
	public static string mylanguage = "CHZ/";

	/// <summary>
	/// Static, so every gamestart instance reads and writes the same values; code here treats
	/// string.Empty as "not set".
	/// </summary>
	public static mydic sf = new mydic();
	public static mydic f = new mydic();
	public static mydic tf = new mydic();
	public static mydic af = new mydic();
	public static Dictionary<string, Dictionary<string, string>> mp = new Dictionary<string, Dictionary<string, string>>();
	
	static string[] rooturls = new string[]{
		"https://api1.game.example:14433/172/",
		"https://api2.game.example:14433/mms/172/",
		"https://api3.game.example:14433/mms/172/",
	};
	private static bool gskip = true;
	
	/// <summary>
	/// Each round reads four comma-separated indices into the game3dic list, starting at
	/// gametime*4: the first picks the question key and the next three the answers. For example, at
	/// gametime 2 with entries 8 to 11 being "5","7","5","1", Button2 is correct. Ten rounds need
	/// at least 40 entries.
	/// </summary>
	private void showgame303()
	{
		string[] missorder = Regex.Split(sf["game3text"], ",", RegexOptions.IgnoreCase);
		List<game3dic> game3theme = JsonConvert.DeserializeObject<List<game3dic>>(sf["game3dic"]);
		
		GameObject myui303 = (GameObject)Instantiate(myload("ui/ui_game3", typeof(GameObject)));
		myui303.transform.SetParent(myui.transform);
		myui303.transform.localPosition = new Vector3(0f,0f,0f);
		RectTransform uirec303 = myui303.GetComponent<RectTransform>();
		uirec303.localScale = new Vector3(1f,1f,1f);
		uirec303.anchoredPosition = new Vector2(0f,0f);
		uirec303.offsetMax = new Vector2(0f,0f);
		uirec303.offsetMin = new Vector2(0f,0f);
		myui303.name = "ui_game3";

		// The question shows the chosen entry's key, and the buttons show entries' val.
		string showtext = af["ui_game3q1"] + game3theme[strtonum(missorder[gametime*4])].key + af["ui_game3q2"];
		settext(myui303.transform.Find("Image/Text").gameObject.GetComponent<Text>(),showtext);
		showtext = game3theme[strtonum(missorder[gametime*4+1])].val;
		settext(myui303.transform.Find("Button1/Text").gameObject.GetComponent<Text>(),showtext);
		showtext = game3theme[strtonum(missorder[gametime*4+2])].val;
		settext(myui303.transform.Find("Button2/Text").gameObject.GetComponent<Text>(),showtext);
		showtext = game3theme[strtonum(missorder[gametime*4+3])].val;
		settext(myui303.transform.Find("Button3/Text").gameObject.GetComponent<Text>(),showtext);
		settext(myui303.transform.Find("Button/Text").gameObject.GetComponent<Text>(),af["ui_game_skip"]);
		// gametime starts at 0, so the counter shows 1/10 on the first round.
		settext(myui303.transform.Find("Image/num").gameObject.GetComponent<Text>(),(gametime+1) + "/10");
		
		// A button is correct when its index string equals the question's index string. The
		// results are stored in locals so that each click handler captures the result for this
		// round only.
		bool iswin1 = false;
		if(missorder[gametime*4+1] == missorder[gametime*4]){
			iswin1 = true;
		}
		bool iswin2 = false;
		if(missorder[gametime*4+2] == missorder[gametime*4]){
			iswin2 = true;
		}
		bool iswin3 = false;
		if(missorder[gametime*4+3] == missorder[gametime*4]){
			iswin3 = true;
		}
		Button mybtn1 = myui303.transform.Find("Button").gameObject.GetComponent<Button>();
		mybtn1.onClick.RemoveAllListeners();
		mybtn1.onClick.AddListener(()=> {
			skipgame3();
		});
		mybtn1 = myui303.transform.Find("Button1").gameObject.GetComponent<Button>();
		mybtn1.onClick.RemoveAllListeners();
		mybtn1.onClick.AddListener(()=> {
			game3enter(iswin1);
		});
		mybtn1 = myui303.transform.Find("Button2").gameObject.GetComponent<Button>();
		mybtn1.onClick.RemoveAllListeners();
		mybtn1.onClick.AddListener(()=> {
			game3enter(iswin2);
		});
		mybtn1 = myui303.transform.Find("Button3").gameObject.GetComponent<Button>();
		mybtn1.onClick.RemoveAllListeners();
		mybtn1.onClick.AddListener(()=> {
			game3enter(iswin3);
		});
		
		// The callback name is empty, so nothing runs after the fade-in; input comes only from the
		// buttons.
		StartCoroutine(FadeIn(myui303, 0.3f, string.Empty, 0,0));
	}
	/// <summary>
	/// The panel is found by the name set in showgame303 and faded out. The round is scored and a
	/// face is set, then the next round is scheduled or the game ends.
	/// </summary>
	private void game3enter(bool t){
		StartCoroutine(FadeOut(GameObject.Find("ui_game3"), 0.3f, string.Empty, 0,0));
		if(t){
			gametouch++;
			playse1("win","0",false);
			string typenum = "1";
			// The first of miaoevent1 to miaoevent4 that equals "2" decides the face. For example,
			// if only miaoevent2 is "2", a win shows face 2 and a loss face 3; with no flag set,
			// the result is 1 on a win and 5 on a loss.
			if(af["miaoevent1"] == "2"){
				typenum = "1";
			}
			else if(af["miaoevent2"] == "2"){
				typenum = "2";
			}
			else if(af["miaoevent3"] == "2"){
				typenum = "1";
			}
			else if(af["miaoevent4"] == "2"){
				typenum = "1";
			}
			StartCoroutine(changeface("c",typenum,false));
			StartCoroutine(fgFadeWhite(fgstorage["c"],0.3f,string.Empty));
		}
		else{
			playse1("duang","0",false);
			string typenum = "5";
			if(af["miaoevent1"] == "2"){
				typenum = "5";
			}
			else if(af["miaoevent2"] == "2"){
				typenum = "3";
			}
			else if(af["miaoevent3"] == "2"){
				typenum = "1";
			}
			else if(af["miaoevent4"] == "2"){
				typenum = "1";
			}
			StartCoroutine(changeface("c",typenum,false));
			StartCoroutine(fgFadeWhite(fgstorage["c"],0.3f,string.Empty));
		}
		
		// The round counter rises after either result, so a wrong answer also uses a round. After
		// the tenth answer, gameover1 gets the same code as a skip.
		gametime++;
		if(gametime >= 10){
			gameover1("3");
		}
		else{
			StartCoroutine(waittime0(0.5f,"showgame303",null));
		}
	}
	/// <summary>
	/// Ends the minigame at once with the same code used after ten rounds.
	/// </summary>
	private void skipgame3(){
		gameover1("3");
	}
	private void miaogoshop(){
		disroomsys("gopoetshop1");
	}
	private void miaoaddtime(){
		stopbgm();
		sf["game1skip"] = sf["game1skip"];
		sf["game2skip"] = sf["game2skip"];
		sf["game1useitem"] = sf["game1useitem"];
		sf["game2useitem"] = sf["game2useitem"];
		// The serialized sf text is kept in tf["tempitem"] because miaoaddtime0 reads it again as
		// the request body. It must stay unchanged until the request finishes.
		tf["tempitem"] = sf.reupdatatext();
		mylog(tf["tempitem"]);
		miaoaddtime0();
	}
	private void miaoaddtime0(){
		// The fourth argument names the method making the request, the same pattern as in miaorest
		// and miaogacha1; miaoaddtime1 is named as the method to run next.
		StartCoroutine(getpost("miaoaddtime.php", true, "miaoaddtime1","miaoaddtime0","error_to_start", string.Empty,tf["tempitem"]));
	}
	private void miaoaddtime1(){
		mylog("miaoaddtime1");
		// "2" means the event has ended, so the four event flags are cleared and game3enter falls
		// back to its default faces. "3" shows a different alert and also leaves. Any other value
		// continues the day.
		if(sf["noevent"] == "2"){
			showalert(af["alert_miaoeventend"],string.Empty, false, false);
			af["miaoevent1"] = "0";
			af["miaoevent2"] = "0";
			af["miaoevent3"] = "0";
			af["miaoevent4"] = "0";
			miaoleave();
		}
		else if(sf["noevent"] == "3"){
			showalert(af["alert_miaonoball"],string.Empty, false, false);
			miaoleave();
		}
		else{
			miaocheckdayend();
		}
	}
	/// <summary>
	/// The day-end checks run in priority order: miao_cha_dayevent0, then miao_cha_dayevent1 (which
	/// also starts bgm9), then miao_dayevent. The first non-empty one has its script loaded, its
	/// key handed to desf through tf["desf"], and its script run from the start. This method runs
	/// again after the summary panel closes and after a normal gacha.
	/// </summary>
	private void miaocheckdayend(){
		int time = strtonum(sf["miao_time"]);
		subtime();
		string savepoint;
		for(int i = 0;i <= 1;i++){
			savepoint = "miao_cha_dayevent" + i;
			if(sf[savepoint] != string.Empty){
				if(i != 0){
					playbgm("bgm9");
				}
				mylog(savepoint);
				tf["desf"] = savepoint;
				readks(sf[savepoint],true);
				desf();
				jumpscript(string.Empty);
				return;
			}
		}
		savepoint = "miao_dayevent";
		if(sf[savepoint] != string.Empty){
			playbgm("bgm9");
			readks(sf[savepoint],true);
			tf["desf"] = savepoint;
			desf();
			jumpscript(string.Empty);
			return;
		}
		
		adtime();
		// On the first pass the summary flag is not "2". It is set through tf["upsf"] and upsf,
		// and the summary is shown; closing it re-enters here, and the flag now sends control to
		// the later branches.
		if(sf["miao_day_showsmr"] != "2"){
			stopbgm();
			tf["upsf"] = "miao_day_showsmr";
			upsf();
			miaoshowsmr();
		}
		else if(sf["miao_event_end"] != string.Empty){
			playbgm("bgm9");
			readks(sf["miaoevent"],true);
			jumpscript("*end");
		}
		else{
			// miao_cha_dayevent2 is checked only after the summary has been shown. It also starts
			// a miaorest request before its script runs; otherwise the event script returns to
			// *showmain.
			savepoint = "miao_cha_dayevent2";
			if(sf[savepoint] != string.Empty){
				playbgm("bgm9");
				readks(sf[savepoint],true);
				miaorest();
				jumpscript(string.Empty);
				return;
			}
			readks(sf["miaoevent"],true);
			jumpscript("*showmain");
		}
	}
	private void miaorest(){
		StartCoroutine(getpost("miaorest.php", true, string.Empty,"miaorest","error_to_start", string.Empty, string.Empty));
	}
	private void miaoshowsmr(){
		GameObject myuismr = (GameObject)Instantiate(myload("ui/ui_smr", typeof(GameObject)));
		myuismr.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform uirec = myuismr.GetComponent<RectTransform>();
		float ksize = 1f;
		// The scale depends on the screen aspect: 2 or wider uses 0.9, below 1.4 uses 0.83, and
		// anything else 1. For example, 16:9 (about 1.78) stays at 1, and 4:3 (about 1.33) becomes
		// 0.83.
		if(Camera.main.aspect >= 2){
			ksize = 0.9f;
		}
		if(Camera.main.aspect < 1.4){
			ksize = 0.83f;
		}
		uirec.localScale = new Vector3(ksize,ksize,1f);
		uirec.localPosition = new Vector3(0f,0f,0f);
		uirec.offsetMax = new Vector2(0f,0f);
		uirec.offsetMin = new Vector2(0f,0f);
		myuismr.name = "ui_smr";
		List<int> nowlist = rechaarr();
		
		myuismr.transform.Find("Image0").gameObject.SetActive(false);
		myuismr.transform.Find("Image2").gameObject.SetActive(false);
		
		GameObject nowok = myuismr.transform.Find("Image1").gameObject;
		string showtext = sf["miao_cha_name"];
		// The title is the character name followed by action text. Actions 3, 4 and 12 with
		// changerank "1" add the rank-change text after the action text.
		if(sf["miao_cha_lastact"] == "6" && sf["miao_cha_changerank"] == "1"){
			showtext += af["act6_1"];
		}
		else if((sf["miao_cha_lastact"] == "3" || sf["miao_cha_lastact"] == "4"
		|| sf["miao_cha_lastact"] == "12") && sf["miao_cha_changerank"] == "1"){
			showtext += af["act" + sf["miao_cha_lastact"]] + af["act3_1"];
		}
		else if(sf["miao_cha_lastact"] == "7"){
			showtext += af["act7_miao"];
		}
		else{
			showtext += af["act" + sf["miao_cha_lastact"]];
		}
		settext(nowok.transform.Find("Text0").gameObject.GetComponent<Text>(),showtext);
		
		// The previous and current stats are copied into tf as lastn1 to lastn6 and n1 to n6, so
		// each change slot can look them up by the stat number it stores.
		tf["lastn1"] = sf["miao_cha_lastfame"];
		tf["lastn2"] = sf["miao_cha_lastcommu"];
		tf["lastn3"] = sf["miao_cha_lastknowledge"];
		tf["lastn4"] = sf["miao_cha_lasttired"];
		tf["lastn5"] = sf["miao_cha_lastmoney"];
		tf["lastn6"] = sf["miao_cha_lastenyi"];
		tf["n1"] = sf["miao_cha_fame"];
		tf["n2"] = sf["miao_cha_commu"];
		tf["n3"] = sf["miao_cha_knowledge"];
		tf["n4"] = sf["miao_cha_tired"];
		tf["n5"] = sf["miao_cha_money"];
		tf["n6"] = sf["miao_cha_enyi"];
		
		// Up to three change slots show "tag old→ new" for the stat number in
		// sf["miao_cha_changeNname"]; empty slots get empty text. A drop is red, except for stat
		// 4, where a rise is red. For example, stat 2 going from 30 to 25 is red, and stat 4 going
		// from 10 to 15 is also red.
		for(int i = 1;i <= 3;i++){
			showtext = string.Empty;
			if(sf["miao_cha_change"+i+"name"] != string.Empty){
				string nowkey = sf["miao_cha_change"+i+"name"];
				showtext = af["tag"+nowkey] + " ";
				showtext += tf["lastn"+nowkey] + "→ ";
				showtext += tf["n"+nowkey];
				
				settext(nowok.transform.Find("Text"+i).gameObject.GetComponent<Text>(),showtext);
				
				int nowk = strtonum(tf["lastn"+nowkey]);
				int laterk = strtonum(tf["n"+nowkey]);
				bool isred = false;
				if(nowkey == "4"){
					if(nowk < laterk){
						isred = true;
					}
				}
				else{
					if(nowk > laterk){
						isred = true;
					}
				}
				
				if(isred){
					nowok.transform.Find("Text"+i).gameObject.GetComponent<Text>().color = new Color32(255,189,189, 255);
				}
				else{
					nowok.transform.Find("Text"+i).gameObject.GetComponent<Text>().color = new Color32(251,255,184, 255);
				}
			}
			else{
				settext(nowok.transform.Find("Text"+i).gameObject.GetComponent<Text>(),showtext);
			}
		}
		
		
		StartCoroutine(FadeIn(nowok, 0.3f, "miaoshowsmr1",0,0));
	}
	private void miaoshowsmr1(){
		// A full-screen touch catcher is added only after the summary has faded in, so a tap
		// during the fade cannot close it early.
		GameObject myui4 = (GameObject)Instantiate(myload("ui/screentouch", typeof(GameObject)));
		myui4.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform uirec = myui4.GetComponent<RectTransform>();
		uirec.anchoredPosition = new Vector3(0f, 0f, 0f);
		uirec.offsetMin = new Vector2(0f,0f);
		uirec.offsetMax = new Vector2(0f,0f);
		myui4.transform.localPosition = new Vector3(0f,0f,0f);
		myui4.transform.localScale = new Vector3(1f,1f,1f);
		myui4.name = "screentouch";
		Button mytoubtn = myui4.GetComponent<Button>();
		mytoubtn.onClick.AddListener(()=> {
			miaodissmr();
		});
	}
	/// <summary>
	/// The catcher is removed first so it cannot fire twice; the summary then fades out and day-end
	/// dispatch runs again.
	/// </summary>
	private void miaodissmr(){
		Destroy(GameObject.Find("screentouch"));
		StartCoroutine(FadeOut(GameObject.Find("ui_smr"), 0.3f, "miaocheckdayend",0,0));
	}
	/// <summary>
	/// The black overlay is placed under myalert so it covers the other UI. miaoleave1 runs only
	/// once it is fully opaque, and then clears onmiao and resets the scene.
	/// </summary>
	private void miaoleave(){
		onmomo = false;
		stopbgm();
		
		GameObject blackobj = (GameObject)Instantiate(myload("ui/ui_black", typeof(GameObject)));
		blackobj.name = "ui_black";
		blackobj.transform.SetParent(myalert.transform);
		blackobj.transform.localPosition = new Vector3(0f,0f,0f);
		blackobj.transform.localScale = new Vector3(1f,1f,1f);
		RectTransform uirec = blackobj.GetComponent<RectTransform>();
		uirec.anchoredPosition = new Vector2(0f,0f);
		uirec.offsetMax = new Vector2(0f,0f);
		uirec.offsetMin = new Vector2(0f,0f);
		StartCoroutine(FadeIn(blackobj, 0.5f, "miaoleave1",0,0));
	}
	private void miaoleave1(){
		Destroy(GameObject.Find("ui_black"));
		tf["desf"] = "onmiao";
		desf();
		allclear();
		calsf();
	}

	private void shownw(){
		GameObject fgobj = (GameObject)Instantiate(myload("fg/fg_nw", typeof(GameObject)));
		fgobj.name = "fg_nw";
		fgobj.transform.SetParent(transform);
		fgobj.transform.localPosition = new Vector3(0f,0f,0f);
		fgobj.transform.localScale = new Vector3(1f,1f,1f);
		// Fading out the black child reveals the fg_nw sprite beneath it.
		StartCoroutine(spriteFadeOut(fgobj.transform.Find("black").gameObject, 0.5f,string.Empty,0,0,true));
	}
	private void disnw(){
		GameObject fgobj = GameObject.Find("fg_nw");
		// If no fg_nw exists, nothing happens. Otherwise the black cover fades back in before
		// disnw1 destroys the object.
		if(fgobj != null){
			StartCoroutine(spriteFadeIn(fgobj.transform.Find("black").gameObject, 0.5f,"disnw1", string.Empty,0,0));
		}
	}
	private void disnw1(){
		Destroy(GameObject.Find("fg_nw"));
	}
	private void miaoshowendrank(){
		GameObject myui4 = (GameObject)Instantiate(myload("ui/ui_endrank", typeof(GameObject)));
		myui4.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform uirec = myui4.GetComponent<RectTransform>();
		// The panel is placed 1300 units below centre; the FadeMove at the end is given 1300
		// upward to bring it in, and dismissal moves it by -1280.
		uirec.localScale = new Vector3(0.85f,0.85f,1f);
		uirec.localPosition = new Vector3(0f,-1300f,0f);
		myui4.name = "ui_endrank";
		settext(myui4.transform.Find("Text1").gameObject.GetComponent<Text>(),af["ui_endrank1"]);
		settext(myui4.transform.Find("Text2").gameObject.GetComponent<Text>(),af["ui_endrank2"]);
		settext(myui4.transform.Find("Text3").gameObject.GetComponent<Text>(),af["ui_endrank3"]);
		
		List<Vector2> posRestore = new List<Vector2>();
		// Empty values default to "4", meaning no row is marked, and to image "0". For example,
		// with end "2" and endr "1", Text2/Image1 is replaced by a text showing the character
		// name.
		if(sf["miao_cha_end"] == string.Empty){
			sf["miao_cha_end"] = "4";
		}
		if(sf["miao_cha_endr"] == string.Empty){
			sf["miao_cha_endr"] = "0";
		}
		if(sf["miao_cha_end"] != "4"){
			Transform nowfke = myui4.transform.Find("Text"+sf["miao_cha_end"]);
			string imageStr = "Image"+sf["miao_cha_endr"];
			Transform findobje = nowfke.Find(imageStr);
			// The image's position is saved before Destroy so the name text can take the same
			// spot.
			posRestore.Add(findobje.gameObject.GetComponent<RectTransform>().localPosition);
			Destroy(findobje.gameObject);
			nowfke = myui4.transform.Find("Text"+sf["miao_cha_end"]);
			
			GameObject newobje = (GameObject)Instantiate(myload("ui/ui_endrankt", typeof(GameObject)));
			newobje.transform.SetParent(nowfke);
			newobje.name = "ui_text";
			settext(newobje.GetComponent<Text>(),sf["miao_cha_name"]);
			uirec = newobje.GetComponent<RectTransform>();
			uirec.localScale = new Vector3(1f,1f,1f);
			uirec.localPosition = posRestore[0];
			posRestore.RemoveAt(0);
		}
		Button mybtn = myui4.gameObject.GetComponent<Button>();
		mybtn.onClick.RemoveAllListeners();
		mybtn.onClick.AddListener(()=> {
			playse1("opse","0",false);
			StartCoroutine(FadeMove(GameObject.Find("ui_endrank"), 0.3f, "miaodisendrank", 0f, -1280f));
		});
		playse1("opse","0",false);
		StartCoroutine(FadeMove(myui4, 0.3f, string.Empty, 0f, 1300f));
	}
	/// <summary>
	/// Closing the rank panel starts a gacha of type "1". miaogacha5 then routes to
	/// miaodisendrank1, which runs the script label stored in miao_event_end1.
	/// </summary>
	private void miaodisendrank(){
		miaogacha0("1");
	}
	private void miaodisendrank1(){
		Destroy(GameObject.Find("ui_endrank"));
		readks(sf["miaoevent"],true);
		jumpscript(sf["miao_event_end1"]);
	}
	private void miaoend(){
		allclear();
		intoevent();
	}
	private void miaogacha(){
		miaogacha0("0");
	}
	/// <summary>
	/// The type is kept in tf["miaogachatype"] for the branch in miaogacha5, and it is also sent as
	/// the request body through tf["tempitem"].
	/// </summary>
	private void miaogacha0(string num = "0"){
		tf["miaogachatype"] = num;
		GameObject gachauiobj = (GameObject)Instantiate(myload("ui/ui_gacha", typeof(GameObject)));
		gachauiobj.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform uirec = gachauiobj.GetComponent<RectTransform>();
		uirec.anchoredPosition = new Vector3(0f, 0f, 0f);
		gachauiobj.transform.localPosition = new Vector3(0f,0f,0f);
		gachauiobj.transform.localScale = new Vector3(1f,1f,1f);
		gachauiobj.name = "ui_gacha";
		tf["tempitem"] = num;
		miaogacha1();
	}
	private void miaogacha1(){
		StartCoroutine(getpost("miaogacha.php", true, "miaogacha2","miaogacha1",string.Empty, string.Empty, tf["tempitem"]));
	}
	/// <summary>
	/// sf["gachac"] gives the sprite path under ui/ and sf["gachat"] gives the text key for the
	/// prize name. The reveal fades in for 0.5 s, stays for 1 s, then fades out over 0.5 s.
	/// </summary>
	private void miaogacha2(){
		playse1("win","0",false);
		
		GameObject myui2 = GameObject.Find("ui_gacha");
		myui2.transform.Find("Image").gameObject.GetComponent<Image>().sprite = (Sprite) myload("ui/gacha1", typeof(Sprite));
		
		GameObject nowobje3 = myui2.transform.Find("getitem").gameObject;
		nowobje3.transform.Find("Image1").gameObject.GetComponent<Image>().sprite = (Sprite) myload("ui/"+sf["gachac"], typeof(Sprite));
		string showtext = af["ui_gacha1"]+af[sf["gachat"]]+af["ui_gacha2"];
		settext(nowobje3.transform.Find("Image2/Text").gameObject.GetComponent<Text>(),showtext);
		
		StartCoroutine(FadeIn(nowobje3, 0.5f, "miaogacha3",0,0));
	}
	private void miaogacha3(){
		StartCoroutine(waittime0(1f,"miaogacha4",null));
	}
	private void miaogacha4(){
		StartCoroutine(FadeOut(GameObject.Find("ui_gacha"), 0.5f, "miaogacha5",0,0));
	}
	private void miaogacha5(){
		if(tf["miaogachatype"] == "1"){
			miaodisendrank1();
		}
		else{
			miaocheckdayend();
		}
	}
	public void settfnum(string key, string value){
		tf[key] = value;
	}
	private void cleartempnum(){
		tf["tempnum"] = "0";
	}
	private void taketempnum(){
		tf["tempnum"] = sf["eventtempnum"];
	}
	private void shake(){
		// Layer -1 lets the Animator pick the layer, and time 0 restarts the shake even if it is
		// already playing.
		GetComponent<Animator>().Play("shake", -1, 0f);
		StartCoroutine(waittime(0.7f));
	}
	public void failbuy(){
		// tf["tempitem"] must hold the shop entry name, because the purchased mark under that
		// entry is hidden.
		GameObject.Find("ui_shop").transform.Find("Image/scrollrect/content/"+tf["tempitem"]+"/Image").gameObject.SetActive(false);
		showalert(af["ui_failbuy"],string.Empty, false, false);
		diswaiticon();
	}
	/// <summary>
	/// The bundle key is the last path segment, so "ui/ui_gacha" looks up "ui_gacha" in abfiles;
	/// paths not listed there load from Resources. Every open bundle is unloaded first, keeping
	/// objects already loaded, because Unity refuses to load a bundle that is still open.
	/// </summary>
	UnityEngine.Object myload(string path, Type systemTypeInstance)
	{
		// 路徑去掉前面資料夾名稱
		string bundleName = Path.GetFileName(path);

		if(abfiles.ContainsKey(bundleName))	//加载Asset Bundle
		{
			AssetBundle.UnloadAllAssetBundles(false);
			AssetBundle ab = AssetBundle.LoadFromFile(Path.Combine(Application.persistentDataPath,abfiles[bundleName]));
			if(ab == null)
			{
				Debug.Log("Failed to load AssetBundle!");
				return null;
			}
			return ab.LoadAsset(bundleName,systemTypeInstance);
		}
		else	//讀取Resources底下的物件
		{
			return Resources.Load(path,systemTypeInstance);
		}
	}
	/// <summary>
	/// Waits 0.1 s, then unloads the bundle while keeping the assets already taken from it.
	/// </summary>
	IEnumerator deab(AssetBundle abw)
	{
		yield return new WaitForSeconds(0.1f);
		abw.Unload(false);
	}
}
