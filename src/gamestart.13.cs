/*
 * Runs a scrolling tap-timing minigame and the results and experience screens that follow it.
 * Tutorial taps advance a page counter until the game starts, or it jumps straight to scoring when
 * skipping is saved. The showgame12 coroutine scrolls a strip of slots built from saved flags.
 * Through the shared addt field it decides what each tap on Button0 does, and taps change the
 * shared gametouch score. Scoring picks a result tier, then gameover4 animates experience and
 * level gain before disgameover0 clears the UI. Steps are chained by passing the next method's
 * name as a string to FadeIn, FadeOut or waittime0.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Random = UnityEngine.Random;
using RectTransform = UnityEngine.RectTransform;
using Text = UnityEngine.UI.Text;

public partial class gamestart : MonoBehaviour {
	/// <summary>
	/// Adds a full-screen tap catcher named "screentouch" with zero offsets and a default scale,
	/// and each tap on it goes to showgame1tutor02.
	/// </summary>
	private void showgame1tutor01(){
		GameObject clone;
		
		clone = (GameObject)Instantiate(myload("ui/screentouch", typeof(GameObject)));
		
		
		clone.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		
		RectTransform crt = clone.GetComponent<RectTransform> ();
		crt.anchoredPosition = new Vector3(0f,0f,0f);
		crt.offsetMin = new Vector2(0,0);
		crt.offsetMax = new Vector2(0,0);
		clone.transform.localPosition = new Vector3(0f,0f,0f);
		clone.transform.localScale = new Vector3(1f,1f,1f);
		clone.name = "screentouch";
		Button btn = clone.GetComponent<Button>();
		btn.onClick.AddListener(delegate ()
		{
			showgame1tutor02();
		});
	}
	
	private void showgame1tutor02(){
		// The catcher is found by the name given in showgame1tutor01 and destroyed so it cannot
		// take more taps while the text fades.
		Destroy(GameObject.Find("screentouch"));
		GameObject clone=GameObject.Find("ui_gametutor").transform.Find("Image1/Text").gameObject;
		// tf["t1"] counts tutorial pages as a string. For example "6" becomes "7", which closes
		// the whole tutorial panel; any other value only fades its text and continues with the
		// step named "showgame1tutor0".
		tf["t1"]=numtostr(strtonum(tf["t1"])+1);
		if (tf["t1"]=="7"){
			StartCoroutine(FadeOut(GameObject.Find("ui_gametutor"), 0.3f, "showgame10",0f,0f,true));
		}else{
			StartCoroutine(FadeOut(clone, 0.3f, "showgame1tutor0",0f,0f,false));
		}
	}
	
	private void showgame10(){
		// A saved value of "2" skips play entirely and scores straight from sf["gametn"].
		if (sf["game1skip"]=="2"){
			showgame101skip();
		}else{
			showgame101();
		}
	}
	private void showgame101skip(){
		mylog("showgame101skip");
		gametouch=0;
		int num=strtonum(sf["gametn"]);
		// The score is 1.4 times the saved count, truncated; for example gametn 10 gives gametouch
		// 14.
		gametouch=(int)((float)num*1.4f);
		gameover1("1");
	}
	/// <summary>
	/// game1list is built as three false padding slots, then one slot per saved flag sf["gamel0"]
	/// to sf["gamel{n-1}"] ("1" means true), then three more false slots. For example gameln 20
	/// gives 26 slots.
	/// </summary>
	private void showgame101(){
		playbgm("bgm5");
		gametouch=0;
		game1list.Clear();
		int num=strtonum(sf["gameln"]);
		for(int i=0;i<3;i++){
			game1list.Add(false);
		}
		for(int i=0;i<num;i++){
			if (sf["gamel"+i]=="1"){
				game1list.Add(true);
			}else{
				game1list.Add(false);
			}
		}
		for(int i=0;i<3;i++){
			game1list.Add(false);
		}
		num=game1list.Count;
		GameObject clone;
		clone = (GameObject)Instantiate(myload("ui/ui_game1", typeof(GameObject)));
		clone.transform.SetParent(myui.transform);
		Resources.UnloadUnusedAssets();
		RectTransform crt = clone.GetComponent<RectTransform> ();
		crt.localScale = new Vector3(1f,1f,1f);
		crt.localPosition = new Vector3(0f,0f,0f);
		crt.offsetMin = new Vector2(0,0);
		crt.offsetMax = new Vector2(0,0);
		clone.name = "ui_game1";
		float s=1f;
		// On screens at least twice as wide as tall, the background is squashed vertically to 0.9.
		if (Camera.main.aspect>=2f){
			s=0.9f;
		}
		clone.transform.Find("bg").localScale=new Vector3(1f,s,1f);
		GameObject b2c=clone.transform.Find("bg/mask1/bg2").gameObject;
		RectTransform crt2 = b2c.GetComponent<RectTransform> ();
		// The strip is 161 + 66 per slot for 12 + num slots + 196 wide. For num 26 that is 161 +
		// 2508 + 196 = 2865, and 66 is the same step showgame12 scrolls per slot.
		crt2.sizeDelta=new Vector2((float)(161+66*(12+num)+196),803f);
		crt2.localPosition=new Vector3(-1563f,-8f,0f);
		// The counter's total includes the six padding slots.
		settext(clone.transform.Find("bg/num").gameObject.GetComponent<Text>(),"0/"+num);
		settext(clone.transform.Find("bar/Text").gameObject.GetComponent<Text>(),af["ui_game1_t1"]);
		settext(clone.transform.Find("Button/Text").gameObject.GetComponent<Text>(),af["ui_game_skip"]);
		clone.transform.Find("bar/Image/Image").gameObject.GetComponent<Image>().fillAmount=0f;
		// The start x of -1563 is also the origin showgame12 uses to compute the second pass's end
		// point.
		crt2.anchoredPosition = new Vector3(-1563f,-8f,0f);
		
		Button btn = clone.transform.Find("Button").gameObject.GetComponent<Button>();
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener(delegate ()
		{
			skipgame1();
		});
		btn=clone.transform.Find("Button0").gameObject.GetComponent<Button>();
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener(delegate ()
		{
			touch0();
		});	
		// The scroll loop runs only while noskip is true; the skip button clears it, which ends
		// the scroll and leads to game1over.
		noskip=true;
		StartCoroutine(FadeIn(clone, 0.6f, "showgame11"));
	}
		
	private void skipgame1(){
		mylog("skipgame1");
		noskip=false;
	}
	
	private void showgame11(){
		tempn=0;
		StartCoroutine(showgame12(1));
	}
	
	/// <summary>
	/// state 1 scrolls the strip right until x reaches -697. state 0 scrolls to -1563 + width - 166
	/// (for width 2865 that is 1136) and widens mask2/Image2 by the same amount. Every 66 px
	/// crossed spawns a slot tile, and partway through each step (xx &gt;= 38) addt is set to judge
	/// taps.
	/// </summary>
	private IEnumerator showgame12 (int state) {
		mylog("showgame12");
		mylog(game1list.Count);
		GameObject clone,clone1;
		clone=GameObject.Find("ui_game1");
		clone1=clone.transform.Find("bg/mask1/bg2").gameObject;
		RectTransform b2t = clone1.GetComponent<RectTransform> ();
		float mydx=0f;
		int len=game1list.Count;
		if (state==1){
			mydx=-697f;
		}else if (state==0){
			mydx=-1563f+b2t.sizeDelta.x-161f-5f;
		}
		game1ontouch=1;
		// Starting xx at 66 makes the first frame set addt and spawn a tile at once.
		float xx=66f;	
		bool b1=true;
		while (mydx>b2t.anchoredPosition.x && noskip){
			
			// The speed of 66 px per 0.4 s does not depend on frame rate.
			float x=Time.deltaTime/0.4f*66f;
			xx+=x;
			float mx=b2t.anchoredPosition.x+x;
			// The position is clamped so the strip stops exactly on the target and the loop ends.
			if (mx>mydx){mx=mydx;}
			b2t.anchoredPosition=new Vector2(mx, b2t.anchoredPosition.y);
			if (state==0){
				GameObject p1=clone.transform.Find("bg/mask2/Image2").gameObject;
				RectTransform p1t = p1.GetComponent<RectTransform> ();
				p1t.sizeDelta=new Vector2((float)(p1t.sizeDelta.x+x), p1t.sizeDelta.y);
			}
			if (xx>=38f && b1){
				b1=false;
				if (state==0){
					// This maps the position to a 1-based slot. For example mx = -367 gives
					// (330)/66 - 2 = 3, so z = 4, the label reads "4/len" and game1list[3] is
					// checked.
					int z=(int)(mx+697f)/66-2;
					if (z>=0 && z<len){
						z=z+1;
						if (z<=len){
							settext(clone.transform.Find("bg/num").gameObject.GetComponent<Text>(),z+"/"+len);
							// A true slot rewards the tap (1). A tap next to a true slot on either
							// side does nothing (0). Anywhere else it costs a point (2).
							if (game1list[z-1]){
								addt=1;
							}else if (z<game1list.Count && game1list[z]){
								addt=0;
							}else if (z-2>=0 && game1list[z-2]){
								addt=0;
							}else{
								addt=2;
							}
						}
					}
				}else if (state==1){
					addt=0;
				}
			}
			if (xx>=66f){
				b1=true;
				xx=xx-66f;
				// Tiles are made only for the first len+9 steps, each placed 66 px further left at
				// -172-66*tempn. The first three and those from 3+len on lose their image.
				if (tempn<(len+9)){
					GameObject game1bg3;
					game1bg3= (GameObject)Instantiate(myload("ui/ui_game1_bg3", typeof(GameObject)));
					game1bg3.transform.SetParent(clone1.transform);
					RectTransform game1bg3t = game1bg3.GetComponent<RectTransform> ();
					game1bg3t.localScale = new Vector3(1f,1f,1f);
					game1bg3t.localPosition = new Vector3(0f,0f,0f);
					int t=-172-66*tempn;
					game1bg3t.anchoredPosition = new Vector2((float)t,8f);
					if (tempn<3){
						Destroy(game1bg3.transform.Find("Image").gameObject);
					}else if (tempn>=3 && tempn<(3+len)){
						Image img=game1bg3.transform.Find("Image").gameObject.GetComponent<Image>();
						img.sprite = (Sprite)myload("ui/ui_game1_t"+(int)Random.Range(1f,20f), typeof(Sprite));
						
						if (game1list[tempn-3]){
							img.color = new Color32(189,54,54,255);
						}else{
							img.color = new Color32(56,45,45,255);
							// When onmiao is "2", a false slot has about a one-in-nine chance to
							// show the alternate sprite.
							if (sf["onmiao"]=="2" && ((int)Random.Range(1f,10f))<2){
								img.sprite = (Sprite)myload("ui/ui_game1_tmiao", typeof(Sprite));
							}
						}
						
					}else{
						Destroy(game1bg3.transform.Find("Image").gameObject);
					}
				}
				tempn++;
			}
			
			yield return null;
		}
		// If the first pass ends normally, mask2 fades in and showgame13 starts the second pass. A
		// skip, or the end of the second pass, fades mask2 out toward game1over. addt is cleared
		// so late taps do nothing.
		if (state==1 && noskip){
			addt=0;
			StartCoroutine(FadeIn(clone.transform.Find("bg/mask2").gameObject, 1f, "showgame13"));
		}else{
			addt=0;
			StartCoroutine(FadeOut(clone.transform.Find("bg/mask2").gameObject, 0.3f, "game1over",0f,0f,true));
		}
	}
	
	private void showgame13(){
		GameObject.Find("ui_game1").transform.Find("bg/mask2/p1").gameObject.SetActive(true);
		StartCoroutine(showgame12(0));
	}
	
	/// <summary>
	/// addt 0 ignores the tap, 1 rewards it and any other value penalizes it.
	/// </summary>
	private void touch0(){
		if (addt==0){
			return;
		}else if (addt==1){
			StartCoroutine(addtouch());
		}else{
			StartCoroutine(subtouch());
		}
	}
	
	/// <summary>
	/// A good tap adds 2 and fills the bar toward gametouch / (2 × game1max for the rank), 0.01 per
	/// frame. For example max 10 and gametouch 8 give 0.4. Clearing addt stops a second reward in
	/// the same slot.
	/// </summary>
	private IEnumerator addtouch () {
		mylog("addtouch");
		playse1("win","0");
		GameObject clone=GameObject.Find("ui_game1");
		clone.transform.Find("bg/mask2/Image").gameObject.GetComponent<Animator>().Play("game1p2",-1,0f);
		addt=0;
		GameObject p1=clone.transform.Find("bg/game1p").gameObject;
		p1.transform.Find("Sparks").gameObject.GetComponent<ParticleSystem>().Play();
		p1.transform.Find("Sparks1").gameObject.GetComponent<ParticleSystem>().Play();
		p1.transform.Find("Sparks2").gameObject.GetComponent<ParticleSystem>().Play();
		gametouch=gametouch+2;
		float maxw=strtonumf(af["game1max"+tf["temprank"]])*2f;
		float w=gametouch/maxw;
		if (w>1f){w=1f;}
		if (w<0f){w=0f;}
		Image img1=clone.transform.Find("bar/Image/Image").gameObject.GetComponent<Image>();
		while (img1.fillAmount<w){
			img1.fillAmount=img1.fillAmount+0.01f;
			if (img1.fillAmount>w){
				img1.fillAmount=w;
			}
			yield return null;
		}
	}
	/// <summary>
	/// A bad tap costs 1, and the score may go negative; the bar target is clamped to 0, so it
	/// drains to empty.
	/// </summary>
	private IEnumerator subtouch () {
		mylog("subtouch");
		playse1("duang","0");
		gametouch=gametouch-1;
		addt=0;
		GameObject clone=GameObject.Find("ui_game1");
		float maxw=strtonumf(af["game1max"+tf["temprank"]])*2f;
		float w=gametouch/maxw;
		if (w>1f){w=1f;}
		if (w<0f){w=0f;}
		Image img1=clone.transform.Find("bar/Image/Image").gameObject.GetComponent<Image>();	
		while (img1.fillAmount>w){
			img1.fillAmount=img1.fillAmount-0.01f;
			if (img1.fillAmount<w){
				img1.fillAmount=w;
			}
			yield return null;
		}
	}
	
	private void game1over(){
		gameover1("1");
	}
	
	/// <summary>
	/// The tier comes from regamec unless sf["gamec"] is non-empty, which overrides it. Type 3 uses
	/// fixed bands instead: 0-2 gives 0, 3-5 gives 1, 6-8 gives 2, 9 and up gives 3. The tier picks
	/// the prefab and text, and the text's first four characters each go in their own Text, so it
	/// needs at least four characters.
	/// </summary>
	private void gameover1(string type){
		tf["type"]=type;
		mylog("gameover1");
		stopbgm();
		int gamemax=strtonum(af["game"+type+"max"+tf["temprank"]])*2;
		int gamec=regamec(gametouch,gamemax);
		if (sf["gamec"]!=string.Empty){
			gamec=strtonum(sf["gamec"]);
		}
		if (type=="3"){
			if (gametouch<=2){
				gamec=0;
			}else if (gametouch>2 && gametouch<=5){
				gamec=1;
			}else if (gametouch>5 && gametouch<=8){
				gamec=2;
			}else{
				gamec=3;
			}
		}
		GameObject clone;
		clone=(GameObject)Instantiate(myload("ui/ui_gameend"+gamec, typeof(GameObject)));
		clone.transform.SetParent(myui.transform);
		RectTransform crt = clone.GetComponent<RectTransform> ();
		crt.localScale = new Vector3(1f,1f,1f);
		crt.anchoredPosition = new Vector3(0f,0f,0f);
		clone.name = "ui_gameend";
		string str=af["ui_game"+type+"_over"+gamec];

		settext(clone.transform.Find("Text0").gameObject.GetComponent<Text>(),str.Substring(0,1));
		settext(clone.transform.Find("Text1").gameObject.GetComponent<Text>(),str.Substring(1,1));
		settext(clone.transform.Find("Text2").gameObject.GetComponent<Text>(),str.Substring(2,1));
		settext(clone.transform.Find("Text3").gameObject.GetComponent<Text>(),str.Substring(3,1));
		StartCoroutine(waittime0(1.5f,"gameover2"));
		// Tier 3 awards a trophy for types 1 and 2 only.
		if (gamec==3){
			if (type=="1"){
				gettro("8");
			}else if (type=="2"){
				gettro("9");
			}
		}
	}
	
	private void gameover2(){
		mylog("game1over2");
		GameObject clone;
		clone=(GameObject)Instantiate(myload("ui/ui_game1end", typeof(GameObject)));
		clone.transform.SetParent(myui.transform);
		RectTransform crt = clone.GetComponent<RectTransform> ();
		crt.localScale = new Vector3(1f,1f,1f);
		crt.anchoredPosition = new Vector3(0f,0f,0f);
		clone.name = "ui_game1end";
		settext(clone.transform.Find("Image/Text").gameObject.GetComponent<Text>(),af["tag"+tf["type"]]);
		// The stat shown is fame for type 1, commu for type 2 and knowledge for type 3, with the
		// miao_ variants when onmiao is "2"; gameover4 repeats this choice.
		string temp=sf["cha"+tf["tempnum"]+"_fame"];
		if (sf["onmiao"]=="2"){
			temp=sf["miao_cha_fame"];
		}
		if (tf["type"]=="2"){
			temp=sf["cha"+tf["tempnum"]+"_commu"];
			if (sf["onmiao"]=="2"){
				temp=sf["miao_cha_commu"];
			}
		}
		if (tf["type"]=="3"){
			temp=sf["miao_cha_knowledge"];
		}
		settext(clone.transform.Find("Image/Text1").gameObject.GetComponent<Text>(),temp);
		// The bar shows stored experience over reexp(level); type 3 divides by the fixed
		// af["game3exp"] instead.
		float xx=((float)strtonum(sf["cha"+tf["tempnum"]+"_game"+tf["type"]+"exp"])/reexp(strtonum(temp)));
		if (sf["onmiao"]=="2"){
			xx=((float)strtonum(sf["miao_cha_game"+tf["type"]+"exp"])/reexp(strtonum(temp)));
		}
		if (tf["type"]=="3"){
			xx=((float)strtonum(sf["miao_cha_game"+tf["type"]+"exp"])/strtonum(af["game3exp"]));
		}
		clone.transform.Find("Image/Image/Image").gameObject.GetComponent<Image>().fillAmount=xx;
		StartCoroutine(FadeIn(clone, 0.3f, "gameover3"));
	}
	
	/// <summary>
	/// Splits max into thirds. With max 20 the cut points are 6.67 and 13.33, so 6 gives 0, 7 gives
	/// 1, 14 gives 2 and 20 or more gives 3.
	/// </summary>
	int regamec(int num,int max){
		float xx=(max/3f);
		float xx2=xx*2;
		if (num<xx){
			return 0;
		}else if (num<xx2){
			return 1;
		}else if (num<max){
			return 2;
		}else if (num>=max){
			return 3;
		}
		return 0;
	}
	
	private void gameover3(){
		mylog("gameover3");
		StartCoroutine(gameover4());
	}
	
	private IEnumerator gameover4(){
		string temp=sf["cha"+tf["tempnum"]+"_fame"];
		if (sf["onmiao"]=="2"){
			temp=sf["miao_cha_fame"];
		}
		if (tf["type"]=="2"){
			temp=sf["cha"+tf["tempnum"]+"_commu"];
			if (sf["onmiao"]=="2"){
				temp=sf["miao_cha_commu"];
			}
		}
		if (tf["type"]=="3"){
			temp=sf["miao_cha_knowledge"];
		}
		GameObject clone = (GameObject)Instantiate(myload("ui/ui_blankbt", typeof(GameObject)));
		clone.transform.SetParent(myui.transform);
		RectTransform crt = clone.GetComponent<RectTransform> ();
		crt.localScale = new Vector3(1f,1f,1f);
		crt.localPosition = new Vector3(0f,0f,0f);
		crt.offsetMax = new Vector2(0,0);
		crt.offsetMin = new Vector2(0,0);
		clone.name = "ui_blankbt";
		Button btn = clone.GetComponent<Button>();
		int level=strtonum(temp);
		if (level<999){
			int gamemax=strtonum(af["game"+tf["type"]+"max"+tf["temprank"]])*2;
			int gamec=regamec(gametouch,gamemax);
			// The gain is score × per-rank experience × gamecoe × the tier coefficient; type 3
			// gives a flat 30 per point. The gain doubles when the matching item flag is set.
			float xi=strtonumf(af["gamecoe"]);
			int addnum=0;
			if (tf["type"]=="3"){
				addnum=gametouch*30;
			}else{
				addnum=(int)((float)gametouch*strtonumf(af["game"+tf["type"]+"exp"+tf["temprank"]])*xi*strtonumf(af["gamec"+gamec]));
			}
			bool useitem=false;
			if (tf["type"]=="1" && sf["game1useitem"]=="2"){
				useitem=true;
			}
			if (tf["type"]=="2" && sf["game2useitem"]=="2"){
				useitem=true;
			}
			if (tf["type"]=="3" && sf["tempuseitem"]=="1"){
				useitem=true;
			}
			if (useitem){
				addnum*=2;
			}
			Image img1=GameObject.Find("ui_game1end").transform.Find("Image/Image/Image").gameObject.GetComponent<Image>();	
			int ci=strtonum(sf["cha"+tf["tempnum"]+"_game"+tf["type"]+"exp"]);
			if (sf["onmiao"]=="2"){
				ci=strtonum(sf["miao_cha_game"+tf["type"]+"exp"]);
			}
			playse1("bell","0",true);
			// While wait is true each step yields a frame. Tapping the overlay clears it, so the
			// rest of the gain is applied in one frame.
			wait=true;				
			btn.onClick.RemoveAllListeners();
			btn.onClick.AddListener(delegate ()
			{
				wait=false;
				btn.onClick.RemoveAllListeners();
			});
			// Each step moves a tenth of the level's requirement (at least 1), and any overshoot
			// past addnum is taken back. For example cx 100, ci 95 and addnum 4 give ci 105 and
			// addnum -6, which settles at ci 99 and addnum 0.
			while(addnum>0){
				int cx=0;
				if (tf["type"]=="3"){
					cx=strtonum(af["game3exp"]);
				}else{
					cx=reexp(level);
				}
				int cx2=(int)((float)cx/10.0f);
				if (cx2<1){
					cx2=1;
				}
				addnum-=cx2;
				ci+=cx2;
				if (addnum<0){
					ci+=addnum;
					addnum=0;
				}
				float w1=((float)ci/(float)cx);
				if (w1>1f){
					w1=1f;
				}
				img1.fillAmount=w1;
				if (wait) yield return null;
				// Only experience above cx levels up: the excess returns to addnum, ci resets and
				// the level text updates. The loop stops at level 999.
				if (ci>cx){
					addnum+=ci-cx;
					level++;
					settext(GameObject.Find("ui_game1end").transform.Find("Image/Text1").gameObject.GetComponent<Text>(),numtostr(level));
					ci=0;
					
					if (level>=999){
						break;
					}
				}
				if (wait) yield return null;
			}
			stopse1();
		}
		// The score is saved, then the overlay is rebound so the next tap leaves the results.
		sf["temptouch"]=numtostr(gametouch);
		mylog(sf["temptouch"]);
		btn.onClick.RemoveAllListeners();
		btn.onClick.AddListener(delegate ()
		{
			disgameover();
			btn.onClick.RemoveAllListeners();
		});	
	}
	
	private void disgameover(){
		GameObject clone;
		clone=(GameObject)Instantiate(myload("ui/ui_topblack", typeof(GameObject)));
		clone.name = "ui_topblack";
		clone.transform.localPosition = new Vector3(0f,0f,0f);
		clone.transform.localScale = new Vector3(1f,1f,1f);
		StartCoroutine(FadeIn(clone.transform.Find("ui_black").gameObject, 1f, "disgameover0"));
	}
	
	private void disgameover0(){
		tf["bg"]="";
		// Destroy takes effect at the end of the frame, so childCount stays fixed and indexing
		// every child by i works.
		for(int i=0;i<myui.transform.childCount;i++){
			Destroy(myui.transform.GetChild(i).gameObject);
		}
		for(int i=0;i<transform.childCount;i++){
			Destroy(transform.GetChild(i).gameObject);
		}
		Destroy(GameObject.Find("ui_topblack"));
		// After clearing, time advances through addtime, or through miaoaddtime when onmiao is
		// "2".
		if (sf["onmiao"]!="2"){
			addtime();
		}else{
			miaoaddtime();
		}
	}
	
	private void gogame2(){
		StartCoroutine(FadeOut(GameObject.Find("ui_top"), 0.3f, "gogame20",0f,142f,true));
		disroomsys("");
	}

}
