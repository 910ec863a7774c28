/*
 * Builds scrollable list panels that colour each row by a flag in sf, runs a one-time reward claim
 * for one of those lists, lays out the two button columns of a room screen, and opens a shop view.
 * Panels are instantiated from prefabs under myui and later found again by GameObject name, so
 * names such as ui_relist, ui_sys, ui_sys1 and ui_relistbt99 must stay unique while they are
 * shown. Methods pass state through tf keys: tempnum1 picks the character for the lists, tempitem
 * carries the list key from showrelist3 to the reward callbacks, and tempnum picks the room.
 * Buttons dispatch by method name through SendMessage, or through names handed to getpost and the
 * fade coroutines, so renaming a method breaks those links.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Newtonsoft.Json;

public partial class gamestart : MonoBehaviour
{
	void showrelist(){
		// The character number is read from tf before any UI work; it forms the sf key prefix
		// "cha"+temp1 used for every row below.
		string temp1=tf["tempnum1"];
		GameObject clone = Instantiate(myload("ui/ui_relist",typeof(GameObject))) as GameObject;
		clone.transform.SetParent (myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform cloneRT = clone.GetComponent<RectTransform>();
		cloneRT.localScale = new Vector3(1, 1, 1);
		cloneRT.localPosition = new Vector3(0, 0, 0);
		cloneRT.offsetMin = new Vector2(0f,0f);
		cloneRT.offsetMax = new Vector2(0f,0f);
		clone.name = "ui_relist";
		settext(clone.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
		settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["relist"]);
		Button buttonc = clone.transform.Find("backbt").gameObject.GetComponent<Button>();
		buttonc.onClick.RemoveAllListeners();
		buttonc.onClick.AddListener(delegate {
			disrelist();
		});
		
		GameObject content=clone.transform.Find("Image/scrollrect/content").gameObject;
		
		// Destroy is deferred to the end of the frame, so childCount stays the same during this
		// loop and every prefab child is reached by index.
		for (int i=0;i<content.transform.childCount;i++){
			Destroy(content.transform.GetChild(i).gameObject);
		}
		
		// Builds nine rows, j = 0 to 8, one for each game1rank label in af.
		for (int j=0;j<=8;j++){
			
			GameObject clone1 = Instantiate(myload("ui/ui_relistbt",typeof(GameObject))) as GameObject;
			clone1.transform.SetParent (content.transform);
			clone1.name = "ui_itembt"+j;
			
			RectTransform clone1RT = clone1.GetComponent<RectTransform>();
			clone1RT.localScale = new Vector3(1, 1, 1);
			settext(clone1.GetComponent<Text>(),af["game1rank"+j]);
			// A row is lit only when its e1 flag is exactly "2"; for temp1 = "3", row 0 reads
			// sf["cha3_game1rank0e1"].
			string chkone=sf["cha"+temp1+"_game1rank"+j+"e1"];
			// When onmiao is "2", a shared miao_cha_ key replaces the per-character key, so temp1
			// has no effect in that mode.
			if(sf["onmiao"]=="2") chkone=sf["miao_cha_game1rank"+j+"e1"];
			if(chkone=="2"){
				// Lit rows use an opaque warm tint; unlit rows use grey with alpha 192 of 255.
				clone1.GetComponent<Text>().color=new Color32(255,238,184,255);
			}else{
				clone1.GetComponent<Text>().color=new Color32(221,221,221,192);
			}
			
		}
			
		StartCoroutine(FadeIn(clone,0.3f));			
		
	}
	
	
	void showrelist1(){
		string temp1=tf["tempnum1"];
		GameObject clone = Instantiate(myload("ui/ui_relist",typeof(GameObject))) as GameObject;
		clone.transform.SetParent (myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform cloneRT = clone.GetComponent<RectTransform>();
		cloneRT.localScale = new Vector3(1, 1, 1);
		cloneRT.localPosition = new Vector3(0, 0, 0);
		cloneRT.offsetMin = new Vector2(0f,0f);
		cloneRT.offsetMax = new Vector2(0f,0f);
		clone.name = "ui_relist";
		settext(clone.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
		settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["relist1"]);
		Button buttonc = clone.transform.Find("backbt").gameObject.GetComponent<Button>();
		buttonc.onClick.RemoveAllListeners();
		buttonc.onClick.AddListener(delegate {
			disrelist();
		});
		
		GameObject content=clone.transform.Find("Image/scrollrect/content").gameObject;
		
		for (int i=0;i<content.transform.childCount;i++){
			Destroy(content.transform.GetChild(i).gameObject);
		}
		
		for (int j=0;j<=8;j++){
			
			GameObject clone1 = Instantiate(myload("ui/ui_relistbt",typeof(GameObject))) as GameObject;
			clone1.transform.SetParent (content.transform);
			clone1.name = "ui_itembt"+j;
			
			RectTransform clone1RT = clone1.GetComponent<RectTransform>();
			clone1RT.localScale = new Vector3(1, 1, 1);
			settext(clone1.GetComponent<Text>(),af["game1rank"+j]);
			// Unlike showrelist, this reads the key without the e1 suffix and lights the row when
			// its numeric value is positive, so "1" and "5" both count and "0" does not.
			string chkone=sf["cha"+temp1+"_game1rank"+j];
			if(sf["onmiao"]=="2") chkone=sf["miao_cha_game1rank"+j];
			if(strtonum(chkone)>0){
				clone1.GetComponent<Text>().color=new Color32(255,238,184,255);
			}else{
				clone1.GetComponent<Text>().color=new Color32(221,221,221,192);
			}
			
		}
			
		StartCoroutine(FadeIn(clone,0.3f));			
		
	}
	
	
	void showrelist2(){
		string temp1=tf["tempnum1"];
		GameObject clone = Instantiate(myload("ui/ui_relist",typeof(GameObject))) as GameObject;
		clone.transform.SetParent (myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform cloneRT = clone.GetComponent<RectTransform>();
		cloneRT.localScale = new Vector3(1, 1, 1);
		cloneRT.localPosition = new Vector3(0, 0, 0);
		cloneRT.offsetMin = new Vector2(0f,0f);
		cloneRT.offsetMax = new Vector2(0f,0f);
		clone.name = "ui_relist";
		settext(clone.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
		settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["relist2"]);
		Button buttonc = clone.transform.Find("backbt").gameObject.GetComponent<Button>();
		buttonc.onClick.RemoveAllListeners();
		buttonc.onClick.AddListener(delegate {
			disrelist();
		});
		
		GameObject content=clone.transform.Find("Image/scrollrect/content").gameObject;
		
		for (int i=0;i<content.transform.childCount;i++){
			Destroy(content.transform.GetChild(i).gameObject);
		}
		
		for (int j=0;j<=8;j++){
			
			GameObject clone1 = Instantiate(myload("ui/ui_relistbt",typeof(GameObject))) as GameObject;
			clone1.transform.SetParent (content.transform);
			clone1.name = "ui_itembt"+j;
			
			RectTransform clone1RT = clone1.GetComponent<RectTransform>();
			clone1RT.localScale = new Vector3(1, 1, 1);
			// Same layout as showrelist1, but labels and flags come from the game2rank keys.
			settext(clone1.GetComponent<Text>(),af["game2rank"+j]);
			string chkone=sf["cha"+temp1+"_game2rank"+j];
			if(sf["onmiao"]=="2") chkone=sf["miao_cha_game2rank"+j];
			if(strtonum(chkone)>0){
				clone1.GetComponent<Text>().color=new Color32(255,238,184,255);
			}else{
				clone1.GetComponent<Text>().color=new Color32(221,221,221,192);
			}
			
		}
			
		StartCoroutine(FadeIn(clone,0.3f));			
		
	}
	
	
	void showrelist3(int type=0){
		
		GameObject clone = Instantiate(myload("ui/ui_relist3",typeof(GameObject))) as GameObject;
		
		// cha becomes the sf key prefix for this list: "c"+tf["temp"] when opened from the
		// ui_chainfo canvas (type 1), otherwise "cha"+tf["tempnum1"] under myui.
		string cha="";
		if(type==1){
			cha="c"+tf["temp"];
			clone.transform.SetParent (GameObject.Find("ui_chainfo").transform.Find("Canvas"));
		}else{
			cha="cha"+tf["tempnum1"];
			clone.transform.SetParent (myui.transform);
		}
		// Stored so that getrelist3reward and getrelist3reward1 can rebuild the same sf keys after
		// the panel has been set up.
		tf["tempitem"]=cha;
		
		Resources.UnloadUnusedAssets();
		RectTransform cloneRT = clone.GetComponent<RectTransform>();
		cloneRT.localScale = new Vector3(1, 1, 1);
		cloneRT.localPosition = new Vector3(0, 0, 0);
		cloneRT.offsetMin = new Vector2(0f,0f);
		cloneRT.offsetMax = new Vector2(0f,0f);
		clone.name = "ui_relist";
		settext(clone.transform.Find("backbt/Text").gameObject.GetComponent<Text>(),af["ui_back"]);
		settext(clone.transform.Find("bt1/Text").gameObject.GetComponent<Text>(),af["relist3"]);
		Button buttonc = clone.transform.Find("backbt").gameObject.GetComponent<Button>();
		buttonc.onClick.RemoveAllListeners();
		buttonc.onClick.AddListener(delegate {
			disrelist();
		});
		
		GameObject content=clone.transform.Find("Image/scrollrect/content").gameObject;
		
		for (int i=0;i<content.transform.childCount;i++){
			Destroy(content.transform.GetChild(i).gameObject);
		}
		
		// A character-specific list is chosen through the character's _chara value; if af has no
		// text for it, the generic eventlist and eventlisttag pair is used for both.
		string neartext=af["eventlist_"+sf[cha+"_chara"]];
		string neartag=af["eventlisttag_"+sf[cha+"_chara"]];
		if(neartext==string.Empty){
			neartext=af["eventlist"];
			neartag=af["eventlisttag"];
		}
		// Texts are split on the ideographic comma and tags on the ASCII comma, and position i
		// pairs text i with tag i. For example, "A、B、C" with "1,2,3" gives three rows that check
		// cha+"_ree1", cha+"_ree2" and cha+"_ree3".
		string[] neartexts=neartext.Split('、');
		string[] neartags=neartag.Split(',');
		
		// Counts rows whose flag is "2"; the claim button is enabled only when this count reaches
		// the number of rows.
		int done=0;
		for (int i=0;i<neartexts.Length;i++){
			GameObject clone1=Instantiate(myload("ui/ui_relistbt",typeof(GameObject))) as GameObject;
			clone1.transform.SetParent (content.transform);
			clone1.name = "ui_relistbt"+i;
			
			RectTransform clone1RT = clone1.GetComponent<RectTransform>();
			clone1RT.localScale = new Vector3(1, 1, 1);
			clone1RT.localPosition = new Vector3(0, 0, 0);
			settext(clone1.GetComponent<Text>(),neartexts[i]);
			string rch=sf[cha+"_ree"+neartags[i]];
			if(rch=="2"){
				clone1.GetComponent<Text>().color=new Color32(255,238,184,255);
				done+=1;
			}else{
				clone1.GetComponent<Text>().color=new Color32(221,221,221,192);
			}
				
		}
		
		
		// A final button row is appended after the list; its name ui_relistbt99 is how
		// getrelist3reward1 finds it again.
		GameObject clone99 = Instantiate(myload("ui/ui_relist3_bt",typeof(GameObject))) as GameObject;
		clone99.transform.SetParent (content.transform);
		clone99.name = "ui_relistbt99";
		RectTransform clone99RT = clone99.GetComponent<RectTransform>();
		clone99RT.localScale = new Vector3(1, 1, 1);
		clone99RT.localPosition = new Vector3(0, 0, 0);
		if(sf[cha+"_reeget"]!="2"){
			settext(clone99.transform.Find("Text").gameObject.GetComponent<Text>(),af["relist3bt"]);
		}else{
			settext(clone99.transform.Find("Text").gameObject.GetComponent<Text>(),af["relist3bt1"]);
		}
		
		buttonc=clone99.GetComponent<Button>();
		// Claimable only when every row is done and the reward flag is not yet "2". With 3 rows
		// and 2 done, the button stays disabled.
		if(done>=neartexts.Length && sf[cha+"_reeget"]!="2"){
			
			buttonc.onClick.RemoveAllListeners();
			buttonc.onClick.AddListener(delegate {
				// The flag is set and the button disabled before the request starts, so a second
				// click cannot start another claim.
				sf[cha+"_reeget"]="2";
				buttonc.interactable=false;
				getrelist3reward();
			});
			
		}else{
			buttonc.interactable=false;
		}
		
		StartCoroutine(FadeIn(clone,0.3f));			
		
	}
	
	void getrelist3reward(){
		// Sends the list key kept in tf["tempitem"] and passes the callback names
		// getrelist3reward1, getrelist3reward and error_to_start as strings.
		StartCoroutine(getpost("getrelist3reward.php",true,"getrelist3reward1","getrelist3reward","error_to_start",string.Empty,tf["tempitem"]));
	}
	
	void getrelist3reward1(){
		string temp1=tf["tempitem"];
		GameObject gcane=GameObject.Find("ui_relistbt99");
		// Reads the reward flag again: if it is not "2", the button shows the unclaimed label;
		// otherwise the gain alert and changefish run and the claimed label is shown. The button
		// ends disabled in both cases.
		if(sf[temp1+"_reeget"]!="2"){
			settext(gcane.transform.Find("Text").gameObject.GetComponent<Text>(),af["relist3bt"]);
		}else{
			showalert(af["getfish"]+"X1");
			StartCoroutine(changefish());
			settext(gcane.transform.Find("Text").gameObject.GetComponent<Text>(),af["relist3bt1"]);
		}
		Button buttonc=gcane.GetComponent<Button>();
		buttonc.interactable=false;
	}
	
	void disrelist(){
		StartCoroutine(FadeOut(GameObject.Find("ui_relist"),0.3f));
	}
	
	/// <summary>
	/// Converts x to a value from a power curve minus a log term, floored to a multiple of ten and
	/// then divided by three. Negative x is mirrored, and 0 is treated as 1.
	/// </summary>
	int reexp(int x){
		if(x<0){
			x=-x;
		}
		if(x==0) x=1;
		
		double top=1200*Math.Pow(3,((float)x)/100-1.5f);
		// Math.Max holds the log argument at 100 or more, so bottom is fixed at 200 for any x
		// under 100.
		double bottom=(100)*Math.Log10(Math.Max(x,100));
		// For x = 100, top = 1200·3^-0.5 ≈ 692.8 and bottom = 200, giving floor(49.28)·10 = 490,
		// then 490/3 = 163 by integer division. For x = 0, treated as 1, top ≈ 233.5 and the
		// result is 30/3 = 10.
		int result=(int)Math.Floor((top-bottom)/10)*10;
		
		result=result/3;
		return result;
	}
	
	void disfginfo(){
		StartCoroutine(FadeOut(GameObject.Find("ui_fginfo"),0.3f));
	}
	
	void intoroom(){
		// Copies the selected character into tempnum, which intoroom0 posts and showroombt later
		// reads.
		tf["tempnum"]=tf["tempnum1"];
		disblankbt();
		StartCoroutine(FadeOut(GameObject.Find("ui_main"),0.3f));
		StartCoroutine(FadeOut(GameObject.Find("ui_sys"),0.3f,string.Empty,361f));
		distop();
		// Passes intoroom0 by name, so the room request is handed to fadeoutbg instead of being
		// started here.
		StartCoroutine(fadeoutbg("intoroom0",0.8f));
	}
	
	void intoroom0(){
		// Gives getpost the target character plus the method names readevent1, intoroom0 and
		// error_to_start.
		StartCoroutine(getpost("intoroom.php",true,"readevent1","intoroom0","error_to_start",string.Empty,tf["tempnum"]));
	}
	
	void intoroom3(){
		playbgm("bgm2");
		showtop0();
		showroombt();
	}
	
	/// <summary>
	/// Builds two panels from the same prefab: ui_sys on the left, filled by addsysbt, and ui_sys1
	/// on the right, filled by addsysbt1. Both start at alpha 0, offset 361 units outward, and
	/// FadeIn is given the opposite offset.
	/// </summary>
	void showroombt(){
		onmomo=true;
		StartCoroutine(fgFadeWhite("cha",0.3f));
		StartCoroutine(fgFadeWhite("fg_poet",0.3f));
		GameObject clone = Instantiate(myload("ui/ui_sys1",typeof(GameObject))) as GameObject;
		clone.transform.SetParent (myui.transform);
		RectTransform cloneRT = clone.GetComponent<RectTransform>();
		cloneRT.localScale = new Vector3(1, 1, 1);
		cloneRT.offsetMax = new Vector2(0f,0f);
		cloneRT.offsetMin = new Vector2(0f,0f);
		cloneRT.anchoredPosition=new Vector2(361f,0f);
		clone.name = "ui_sys";
		clone.GetComponent<CanvasGroup>().alpha=0;
		
		GameObject clone1 = Instantiate(myload("ui/ui_sys1",typeof(GameObject))) as GameObject;
		clone1.transform.SetParent (myui.transform);
		RectTransform cloneRT1 = clone1.GetComponent<RectTransform>();
		cloneRT1.localScale = new Vector3(1, 1, 1);
		cloneRT1.offsetMax = new Vector2(0f,0f);
		cloneRT1.offsetMin = new Vector2(0f,0f);
		cloneRT1.anchoredPosition=new Vector2(-361f,0f);
		clone1.name = "ui_sys1";
		clone1.GetComponent<CanvasGroup>().alpha=0;
		
		// Room 4 gets a fixed set of three left-column buttons and background music chosen by
		// poetend1; ui_sys1 gets no buttons in this case.
		if(tf["tempnum"]=="4"){
			if(sf["poetend1"]=="2"){
				playbgm("bgm7");
			}else{
				playbgm("bgm4");
			}
			int j=0;
			addsysbt(clone,j,af["ui_sysbt4"],"gopoettalk");
			j=j+1;
			addsysbt(clone,j,af["ui_sysbt11"],"gopoetshop");
			j=j+1;
			addsysbt(clone,j,af["ui_sysbt12"],"gomain");
		}else{
			int j=0;
			// i counts left-column slots and j counts right-column slots. Optional buttons advance
			// only their own counter, so each column stays packed without gaps.
			int i=0;
			addsysbt(clone,i,af["ui_sysbt4"],"gotalk");
			i=i+1;
			// The daily money and book buttons are hidden once their day flag is "1".
			if(sf["cha"+tf["tempnum"]+"_daymoney"]!="1"){
				addsysbt(clone,i,af["ui_sysbt5"],"gosendmoney");
				i=i+1;
			}
			if(sf["cha"+tf["tempnum"]+"_daybook"]!="1"){
				addsysbt(clone,i,af["ui_sysbt6"],"gosendbook");
				i=i+1;
			}
			// Copied before showfginfo and the game buttons are wired, because those flows read
			// tempnum1.
			tf["tempnum1"]=tf["tempnum"];
			addsysbt1(clone1,j,af["ui_sysbt3"],"showfginfo");
			j=j+1;
			if(checkcangame1()){
				addsysbt1(clone1,j,af["ui_sysbt7"],"gogame1");
				j=j+1;
			}
			if(checkcangame2()){
				addsysbt1(clone1,j,af["ui_sysbt8"],"gogame2");
				j=j+1;
			}
 			// The pregame buttons appear only while the character's game mag2 key is empty.
 			if(sf["cha"+tf["tempnum"]+"_game1mag2"]==string.Empty){
				addsysbt(clone,i,af["ui_sysbt9"],"gopregame1");
				i=i+1;
			}
			if(sf["cha"+tf["tempnum"]+"_game2mag2"]==string.Empty){
				addsysbt(clone,i,af["ui_sysbt10"],"gopregame2");
				i=i+1;
			}
			addsysbt1(clone1,j,af["ui_sysbt12"],"gomain");
		}
		StartCoroutine(FadeIn(clone,0.3f,string.Empty,-361f));
		StartCoroutine(FadeIn(clone1,0.3f,string.Empty,361f));
		
	}
	
	/// <summary>
	/// Buttons sit in a column at x = -208, with y = -220 - 150·j; j = 0 gives -220 and j = 2 gives
	/// -520.
	/// </summary>
	void addsysbt(GameObject clone,int j,string text,string func){
		
		GameObject canes=(GameObject)Instantiate(myload("ui/ui_sys_bt",typeof(GameObject)));
		canes.transform.SetParent (clone.transform);
		RectTransform canesRT=canes.GetComponent<RectTransform>();
		canesRT.localScale=new Vector3(1,1,1);
		canesRT.anchoredPosition=new Vector2(-208,-220-150f*j);
		canes.name="Button"+j;
		
		Text canestext=canes.transform.Find("Text").gameObject.GetComponent<Text>();
		settext(canestext,text);
		
		Button buttonc=canes.GetComponent<Button>();
		buttonc.onClick.RemoveAllListeners();
		buttonc.onClick.AddListener(delegate {
			playse1("page","0");
			// SendMessage calls the method named func on this GameObject's components, so func
			// must name an existing method such as one on this class.
			SendMessage(func);
		});
	}
	
	void addsysbt1(GameObject clone,int j,string text,string func){
		
		GameObject canes=(GameObject)Instantiate(myload("ui/ui_sys_bt1",typeof(GameObject)));
		canes.transform.SetParent (clone.transform);
		RectTransform canesRT=canes.GetComponent<RectTransform>();
		canesRT.localScale=new Vector3(1,1,1);
		// Same layout as addsysbt, mirrored to x = 208 with the ui_sys_bt1 prefab.
		canesRT.anchoredPosition=new Vector2(208,-220-150f*j);
		canes.name="Button"+j;
		
		Text canestext=canes.transform.Find("Text").gameObject.GetComponent<Text>();
		settext(canestext,text);
		
		Button buttonc=canes.GetComponent<Button>();
		buttonc.onClick.RemoveAllListeners();
		buttonc.onClick.AddListener(delegate {
			playse1("page","0");
			SendMessage(func);
		});
		
	}
	
	bool checkcangame1(){
		// onmiao "2" switches the check from time to miao_time; either way game 1 is available
		// only when the selected value is "2".
		if(sf["onmiao"]!="2" && sf["time"]=="2"){
			return true;
		}else if(sf["onmiao"]=="2" && sf["miao_time"]=="2"){
			return true;
		}
		return false;
	}
	
	bool checkcangame2(){
		// Game 2 is also available at time "3" once the rank3 e1 flag of the current character (or
		// of the miao_cha key) is "2".
		if(sf["onmiao"]!="2" && (sf["time"]=="2" || (sf["cha"+tf["tempnum"]+"_game2rank3e1"]=="2" && sf["time"]=="3"))){
			return true;
		}else if(sf["onmiao"]=="2" && (sf["miao_time"]=="2" || (sf["miao_cha_game2rank3e1"]=="2" && sf["miao_time"]=="3"))){
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// func is passed only to the ui_sys FadeOut, so any follow-up method is tied to that panel's
	/// fade; onmomo is cleared first.
	/// </summary>
	void disroomsys(string func=""){
		onmomo=false;
		StartCoroutine(FadeOut(GameObject.Find("ui_sys"),0.3f,func,361f));
		StartCoroutine(FadeOut(GameObject.Find("ui_sys1"),0.3f,string.Empty,-361f));
	}
	
	void gopoettalk(){
		// The talk request starts before the room buttons and the top bar are dismissed.
		gopoettalk0();
		disroomsys();
		distop();
	}
	
	void gopoettalk0(){
		StartCoroutine(getpost("gopoettalk.php",true,"gopoettalk1","gopoettalk0","error_to_start",string.Empty,string.Empty));
	}
	
	void gopoettalk1(){
		readevent1();
	}
	
	void gopoetshop(){
		// Opening the shop is chained by name through disroomsys, so gopoetshop1 is not called
		// directly here.
		disroomsys("gopoetshop1");
	}
	
	void gopoetshop1(){
		GameObject clone = Instantiate(myload("ui/ui_shop",typeof(GameObject))) as GameObject;
		clone.transform.SetParent (myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform cloneRT = clone.GetComponent<RectTransform>();
		cloneRT.localScale = new Vector3(1, 1, 1);
		cloneRT.offsetMin = new Vector2(0f,0f);
		cloneRT.offsetMax = new Vector2(0f,0f);
		cloneRT.localPosition = new Vector3(-258, 0, 0);
		clone.name = "ui_shop";
		
		GameObject clone1 = Instantiate(myload("ui/ui_shopsys",typeof(GameObject))) as GameObject;
		clone1.transform.SetParent (myui.transform);
		Resources.UnloadUnusedAssets();
		cloneRT = clone1.GetComponent<RectTransform>();
		cloneRT.localScale = new Vector3(1, 1, 1);
		cloneRT.offsetMin = new Vector2(0f,0f);
		cloneRT.offsetMax = new Vector2(0f,0f);
		cloneRT.localPosition = new Vector3(420, 0, 0);
		clone1.name = "ui_shopsys";
		
		// Counts the tro entries from 1 to trocount whose flag is "1". For example, trocount 5
		// with tro2 and tro4 set to "1" gives trodone = 2.
		int trocount=strtonum(af["trocount"]);
		int trodone=0;
		for (int i=1;i<=trocount;i++)
		{
			string temp1=sf["tro"+i];
			
			if(temp1=="1"){
				trodone+=1;
			}
		}
		
		// The bt1 badge is always hidden, although its text is still set below; only the bt3 badge
		// follows trodone.
		clone1.transform.Find("bt1/Image").gameObject.SetActive(false);
		if(trodone<=0){
			clone1.transform.Find("bt3/Image").gameObject.SetActive(false);
		}else{
			clone1.transform.Find("bt3/Image").gameObject.SetActive(true);
			settext(clone1.transform.Find("bt3/Image/Text").gameObject.GetComponent<Text>(),""+(trodone));
			settext(clone1.transform.Find("bt1/Image/Text").gameObject.GetComponent<Text>(),""+(trodone));
		}
		
		// Cleared before showshop1 so that showshopo waits for this build instead of an earlier
		// one.
		creatdone=false;
		showshop1();
		StartCoroutine(showshopo());
		
	}
	
	IEnumerator showshopo(){
		// Checks once per frame until creatdone becomes true; the shop panels are faded in only
		// after that.
		while(creatdone==false){
			yield return null;
		}
		
		// The movefg call with pos "c" and tar "4.9" runs only outside miao mode.
		if(sf["onmiao"]!="2"){
			Dictionary<string,string> dicc=new Dictionary<string, string>();
			dicc["pos"]="c";
			dicc["tar"]="4.9";
			StartCoroutine(movefg(dicc));
		}
		
		StartCoroutine(FadeIn(GameObject.Find("ui_shop"),0.3f));
		StartCoroutine(FadeIn(GameObject.Find("ui_shopsys"),0.3f,string.Empty,-420f));
	}
	
}
