/*
 * Runs the second mini-game and the two pre-game choice menus. gogame20 builds a rank list,
 * gogame21 checks and deducts the chosen rank's cost, and gogame22 posts the request. showgame2
 * leads, through a one-time tutorial, to showgame20. That method either computes the score
 * directly when skip is set or runs the timed button round in showgame22 and game2touch; both
 * paths end in gameover1("2"). When sf["onmiao"] is "2", the money, rank and description keys and
 * the server endpoints switch to their miao-prefixed forms. Steps pass state through tf entries
 * (tempnum, temprank, tempitem, t1) and the gametouch, gametime, game1list and noskip fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
public partial class gamestart : MonoBehaviour
{ 
	/// <summary>
	/// Instantiates the rank panel under myui and zeroes both offsets so it fills its parent. The
	/// name "ui_selectrank" is how showgame2useitem, showgame2skip and gogame21 find it again
	/// later.
	/// </summary>
	void gogame20() {
		GameObject clone = (GameObject)Instantiate(myload("ui/ui_selectrank", typeof(GameObject)));
		clone.transform.SetParent( myui.transform );
		Resources.UnloadUnusedAssets();
		RectTransform myrtf;
		myrtf = clone.GetComponent<RectTransform>();
		myrtf.localScale = new Vector3(1, 1, 1);
		myrtf.offsetMin = new Vector2(0, 0);
		myrtf.offsetMax = new Vector2(0, 0);
		clone.name = "ui_selectrank";
		settext( clone.transform.Find("title/Button1/Text").gameObject.GetComponent<Text>() , af["ui_selectrankbt1"] );
		settext( clone.transform.Find("title/Button2/Text").gameObject.GetComponent<Text>() , af["ui_selectrankbt2"] );
		Sprite clone10 = (Sprite)myload("ui/ui_opt", typeof(Sprite));
		Sprite clone1 = (Sprite)myload("ui/ui_opt_1", typeof(Sprite));
		// A stored use-item choice is reset to "0" when the item3_2 count is zero or below, so the
		// toggle cannot start as on without the item.
		if( strtonum(sf["item3_2"]) <= 0 ) {
			sf["game2useitem"] = "0";
		}
		// Each toggle shows ui_opt when its sf value is "2" and ui_opt_1 otherwise, the same
		// sprites the show and dis methods below set when they flip the value.
		if( sf["game2skip"] == "2" ) {
			clone.transform.Find("title/Button1").gameObject.GetComponent<Image>().sprite = clone10;
		}else {
			clone.transform.Find("title/Button1").gameObject.GetComponent<Image>().sprite = clone1;
		}
		if( sf["game2useitem"] == "2" ) {
			clone.transform.Find("title/Button2").gameObject.GetComponent<Image>().sprite = clone10;
		}else {
			clone.transform.Find("title/Button2").gameObject.GetComponent<Image>().sprite = clone1;
		}
		Button cloneB3 = clone.transform.Find("title/Button1").gameObject.GetComponent<Button>();
		cloneB3.onClick.RemoveAllListeners();
		// showchoose is handed the names showgame2skip and disgame2skip, the methods below that
		// set the flag and sprite.
		cloneB3.onClick.AddListener(delegate(){ 
			showchoose( af["ui_askskipgame"] , "showgame2skip" , "disgame2skip", true);

		});

		cloneB3 = clone.transform.Find("title/Button2").gameObject.GetComponent<Button>();
		cloneB3.onClick.RemoveAllListeners();
		cloneB3.onClick.AddListener(delegate(){ 
			// The item count is checked again at click time, so an item used up after the panel
			// opened gives the alert instead of the choice dialog.
			if( strtonum(sf["item3_2"]) <= 0 ) {
			showalert(af["alert_nogame2item"] ,string.Empty);
			}else {
			showchoose( af["ui_game2_useitem"] , "showgame2useitem" , "disgame2useitem", true);
			}

		});
		// Builds a two-line description from the two game2mag slots. A slot holding a positive
		// number looks up af["pregame2c"+number]; otherwise it uses af["nopre"]. For example, mag1
		// "3" with mag2 empty gives pregame2c3's text, a newline, then nopre's text.
		string tt0 = string.Empty;
		if( sf["onmiao"] != "2" ) {
			if( sf["cha"+tf["tempnum"]+"_game2mag1"] != string.Empty && strtonum(sf["cha"+tf["tempnum"]+"_game2mag1"]) > 0 ) {
				tt0 = tt0 + af["pregame2c"+sf["cha"+tf["tempnum"]+"_game2mag1"]] +"\n";
			}else {
			tt0 = tt0 + af["nopre"] +"\n";
			}
			if( sf["cha"+tf["tempnum"]+"_game2mag2"] != string.Empty && strtonum(sf["cha"+tf["tempnum"]+"_game2mag2"]) > 0 ) {
				tt0 = tt0 + af["pregame2c"+sf["cha"+tf["tempnum"]+"_game2mag2"]];
			}else {
				tt0 = tt0 + af["nopre"];
			}
		}else {
			if( sf["miao_cha_game2mag1"] != string.Empty && strtonum(sf["miao_cha_game2mag1"]) > 0 ) {
				tt0 = tt0 + af["pregame2c"+sf["miao_cha_game2mag1"]] +"\n";
			}else {
			tt0 = tt0 + af["nopre"] +"\n";
			}
			if( sf["miao_cha_game2mag2"] != string.Empty && strtonum(sf["miao_cha_game2mag2"]) > 0 ) {
				tt0 = tt0 + af["pregame2c"+sf["miao_cha_game2mag2"]];
			}else {
				tt0 = tt0 + af["nopre"];
			}
		}
		settext( clone.transform.Find("title/Text").gameObject.GetComponent<Text>() , af["ui_gogame2rank"] + tt0);

		settext( clone.transform.Find("backbt/Text").gameObject.GetComponent<Text>() , af["ui_back"] );
		cloneB3 = clone.transform.Find("backbt").gameObject.GetComponent<Button>();
		cloneB3.onClick.RemoveAllListeners();
		cloneB3.onClick.AddListener(delegate(){ 
			playse1("page","0");
			disgame1rank();

		});
		
		// Destroy only takes effect after the current frame, so childCount stays fixed during this
		// loop and every existing child is removed.
		GameObject myContent = clone.transform.Find("Image/scrollrect/content").gameObject;
		for (int i=0;i<myContent.transform.childCount;i++)
		{
			Destroy(myContent.transform.GetChild(i).gameObject);
		}
		// Children are added for ranks 9 down to 0. A rank gets a button only when its game2rank
		// count is at least 1, and rank 9 also needs time (or miao_time) to be "2".
		for(int i = 9 ; i >= 0 ; i-- ) {
			int sum = strtonum( sf["cha"+tf["tempnum"]+"_game2rank"+i] );
			if( sf["onmiao"] == "2" ) {
				sum = strtonum( sf["miao_cha_game2rank"+i] );
			}
			if( sum >= 1 ) {
				string timeflag = sf["time"];
				if( sf["onmiao"] == "2" ) {
					timeflag = sf["miao_time"];
				}
				if( i == 9 && timeflag != "2" ) {
					continue;
				}
				GameObject myPire = (GameObject)Instantiate(myload("ui/ui_selectrank_bt", typeof(GameObject)));
				myPire.transform.SetParent( myContent.transform );
				// The rank index rides in the object name: Substring(9) strips the nine characters
				// of "ui_itembt", so "ui_itembt7" gives "7". gogame21 uses that value for the cost
				// key and to find this button again.
				myPire.name = "ui_itembt"+i;
				myrtf = myPire.GetComponent<RectTransform>();
				myrtf.localScale = new Vector3(1, 1, 1);
				settext( myPire.transform.Find("Text").gameObject.GetComponent<Text>() , af["game2rank"+i] );
				settext( myPire.transform.Find("Text0").gameObject.GetComponent<Text>() , af["game2cost"+i] );
				Button cloneB2 = myPire.gameObject.GetComponent<Button>();
				cloneB2.onClick.RemoveAllListeners();
				cloneB2.onClick.AddListener(delegate(){
					playse1("page","0");
					gogame21( myPire.name.Substring(9));

				});
			}
		}
		StartCoroutine( FadeIn(clone,0.3f,string.Empty) );
	}

	/// <summary>
	/// Stores "2" for the use-item choice and swaps Button2 to the on sprite on the panel found by
	/// the name gogame20 gave it.
	/// </summary>
	void showgame2useitem() {
		sf["game2useitem"] = "2";
		Sprite clone = (Sprite)myload("ui/ui_opt", typeof(Sprite));
		GameObject myPire = GameObject.Find("ui_selectrank");
		myPire.transform.Find("title/Button2").gameObject.GetComponent<Image>().sprite = clone;
	}

	void disgame2useitem() {
		sf["game2useitem"] = "0";
		Sprite myPire = (Sprite)myload("ui/ui_opt_1", typeof(Sprite));
		GameObject clone = GameObject.Find("ui_selectrank");
		clone.transform.Find("title/Button2").gameObject.GetComponent<Image>().sprite = myPire;
	}
	/// <summary>
	/// Same pattern as the use-item pair, but for game2skip and Button1. showgame20 reads this flag
	/// to decide whether the round is played or skipped.
	/// </summary>
	void showgame2skip() {
		sf["game2skip"] = "2";
		Sprite clone = (Sprite)myload("ui/ui_opt", typeof(Sprite));
		GameObject myPire = GameObject.Find("ui_selectrank");
		myPire.transform.Find("title/Button1").gameObject.GetComponent<Image>().sprite = clone;
	}

	void disgame2skip() {
		sf["game2skip"] = "0";
		Sprite myPire = (Sprite)myload("ui/ui_opt_1", typeof(Sprite));
		GameObject clone = GameObject.Find("ui_selectrank");
		clone.transform.Find("title/Button1").gameObject.GetComponent<Image>().sprite = myPire;
	}

	/// <summary>
	/// tf["temprank"] is set before the balance check, so it holds the clicked rank even when
	/// payment fails. The cost comes from af["game2cost"+num] and the balance from money, or
	/// miao_money in onmiao mode. For example, balance 100 with cost 120 shows nomoney and changes
	/// nothing, while cost 80 leaves 20.
	/// </summary>
	void gogame21(string num) {
		tf["temprank"] = num;
		int clone0 = strtonum(af["game2cost"+num]);
		int clone = strtonum(sf["money"]);
		if( sf["onmiao"] == "2" ) {
			clone = strtonum(sf["miao_money"]);
		}
		if( clone < clone0 ) {
			showalert( af["nomoney"] , string.Empty );
			return;
		}
		if( sf["onmiao"] != "2" ) {
			sf["money"] = numtostr( clone - clone0 );
		}else {
			sf["miao_money"] = numtostr( clone - clone0 );
		}
		changemoney();
		GameObject myPire = GameObject.Find("ui_selectrank");
		// Activates the Image child of the paid rank's button, located through the name set in
		// gogame20.
		myPire.transform.Find("Image/scrollrect/content/ui_itembt"+num+"/Image").gameObject.SetActive(true);
		// The JSON body is built by concatenation with both values unquoted, e.g.
		// {"temprank":7,"tempnum":2}. gogame22 sends it and re-reads it from tf on every call.
		tf["tempitem"] = "{\"temprank\":"+tf["temprank"]+",\"tempnum\":"+tf["tempnum"]+"}";
		gogame22();
	}
	/// <summary>
	/// Posts tf["tempitem"] to the endpoint for the current mode. Alongside the body, it passes
	/// strings naming gogame13, this method and error_to_start.
	/// </summary>
	void gogame22() {
		if( sf["onmiao"] != "2" ) {
			StartCoroutine( getpost("gogame2.php",true,"gogame13","gogame22","error_to_start",string.Empty,tf["tempitem"]) );
		}else {
			StartCoroutine( getpost("miaogogame2.php",true,"gogame13","gogame22","error_to_start",string.Empty,tf["tempitem"]) );
		}
	}
	/// <summary>
	/// On the first visit (firstgame2 not "2") it names firstgame2 in tf["upsf"], calls upsf and
	/// shows the tutorial, which finishes in showgame20. Later visits go straight to showgame20.
	/// </summary>
	void showgame2() {
		gettro("7");
		if( sf["firstgame2"] != "2" ) {
			tf["upsf"] = "firstgame2";
			upsf();
			showgame2tutor();
		}else {
			showgame20();
		}
	}

	void showgame2tutor() {
		GameObject clone = (GameObject)Instantiate(myload("ui/ui_game2tutor", typeof(GameObject)));
		clone.transform.SetParent( myui.transform );
		Resources.UnloadUnusedAssets();
		RectTransform myrtf;
		myrtf = clone.GetComponent<RectTransform>();
		myrtf.localScale = new Vector3(1, 1, 1);
		myrtf.offsetMin = new Vector2(0, 0);
		myrtf.offsetMax = new Vector2(0, 0);
		clone.name = "ui_gametutor";
		// On screens at least twice as wide as high, the tutorial image is squashed vertically to
		// 0.74. For example, aspect 2.16 uses 0.74, while 16:9 (1.78) keeps 1.
		float clone0 = (float)1;
		if( Camera.main.aspect >= 2 ) {
			clone0 = (float)0.74;
			
		}
		clone.transform.Find("Image").localScale = new Vector3(1 , clone0 , 1);
		settext( clone.transform.Find("Image1/Text").gameObject.GetComponent<Text>() , string.Empty );
		// tf["t1"] is the tutorial step counter: showgame2tutor0 shows step t1, showgame2tutor02
		// advances it, and "6" ends the tutorial.
		tf["t1"] = "0";
		StartCoroutine( FadeIn(clone,0.3f,"showgame2tutor0") );

	}

	/// <summary>
	/// Shows af["game2tutor"+t1]. Step 1 shows tip1; steps 2 to 4 each hide the previous tip and
	/// show the next. Step 5 hides tip4 and fades in tip5 with the item2 text. The text fade is
	/// given showgame2tutor01, which adds the tap catcher for the step.
	/// </summary>
	void showgame2tutor0() {
		GameObject clone = GameObject.Find("ui_gametutor").transform.Find("Image1/Text").gameObject;
		settext(clone.GetComponent<Text>() , af["game2tutor"+tf["t1"]] );
		StartCoroutine( FadeIn(clone,0.3f,"showgame2tutor01") );
		if( tf["t1"] == "1" ) {
			GameObject.Find("ui_gametutor").transform.Find("Image/tip1").gameObject.SetActive(true);
		}
		if( tf["t1"] == "2" ) {
			GameObject.Find("ui_gametutor").transform.Find("Image/tip1").gameObject.SetActive(false);
			GameObject.Find("ui_gametutor").transform.Find("Image/tip2").gameObject.SetActive(true);
		}
		if( tf["t1"] == "3" ) {
			GameObject.Find("ui_gametutor").transform.Find("Image/tip2").gameObject.SetActive(false);
			GameObject.Find("ui_gametutor").transform.Find("Image/tip3").gameObject.SetActive(true);
		}
		if( tf["t1"] == "4" ) {
			GameObject.Find("ui_gametutor").transform.Find("Image/tip3").gameObject.SetActive(false);
			GameObject.Find("ui_gametutor").transform.Find("Image/tip4").gameObject.SetActive(true);
		}
		if( tf["t1"] == "5" ) {
			GameObject.Find("ui_gametutor").transform.Find("Image/tip4").gameObject.SetActive(false);
			GameObject myPire = GameObject.Find("ui_gametutor").transform.Find("Image/tip5").gameObject;
			settext( myPire.transform.Find("Text").gameObject.GetComponent<Text>() , af["item2"] );
			StartCoroutine( FadeIn(myPire,0.3f,string.Empty) );
		}
	}

	/// <summary>
	/// Adds a full-screen screentouch button after each text fade. Its click runs showgame2tutor02,
	/// which destroys it, so each step advances on one tap.
	/// </summary>
	void showgame2tutor01() {
		GameObject clone = (GameObject)Instantiate(myload("ui/screentouch", typeof(GameObject)));
		clone.transform.SetParent( myui.transform );
		Resources.UnloadUnusedAssets();
		RectTransform myrtf;
		myrtf = clone.GetComponent<RectTransform>();
		myrtf.anchoredPosition = new Vector3(0 , 0 , 0);
		myrtf.offsetMin = new Vector2(0 , 0);
		myrtf.offsetMax = new Vector2(0, 0);
		clone.transform.localPosition = new Vector3(0 , 0 , 0);
		clone.transform.localScale = new Vector3(1 , 1 , 1);
		clone.name = "screentouch";
		Button cloneB = clone.GetComponent<Button>();
		cloneB.onClick.AddListener(delegate(){ 
			showgame2tutor02();

		});
	}

	/// <summary>
	/// Advances t1 through a numeric round trip, e.g. "5" becomes "6". At "6" the whole tutorial
	/// fades out towards showgame20; otherwise only the text fades and showgame2tutor0 shows the
	/// next step.
	/// </summary>
	void showgame2tutor02() {
		Destroy( GameObject.Find("screentouch") );
		GameObject clone = GameObject.Find("ui_gametutor").transform.Find("Image1/Text").gameObject;
		tf["t1"] = numtostr( strtonum(tf["t1"]) + 1 );
		if( tf["t1"] == "6" ) {
			StartCoroutine( FadeOut(GameObject.Find("ui_gametutor"),0.3f,"showgame20",0f,0f,true) );
		}else {
			StartCoroutine( FadeOut(clone,0.3f,"showgame2tutor0",0f,0f,false) );
		}
	}


	void showgame20() {
		if( sf["game2skip"] == "2" ) {
			showgame201skip();
			return;
		}
		showgame201();
	}


	/// <summary>
	/// Computes gametouch without play as gametn × 1.4 × (1 − paopao), truncated to int. For
	/// example, gametn 30 and paopao 0.25 give about 31.5, stored as 31.
	/// </summary>
	void showgame201skip() {
		gametouch = 0;
		int myanimatorstate0 = strtonum(sf["gametn"]);
		float myanimatorstate = (float)1 - strtonumf(sf["paopao"]);
		gametouch = (int)( myanimatorstate0 * (1.4F*myanimatorstate) );
		mylog(myanimatorstate0+"_"+gametouch+"_"+myanimatorstate);
		gameover1("2");
	}

	/// <summary>
	/// game1list gets one entry per gamel0..gamel(gameln−1), true where the value is "1", then six
	/// false entries. Each entry is one 0.3 s tick in showgame22, and true entries spawn a button.
	/// The counter shows total/3, so gameln 24 gives 30 ticks and "10/10".
	/// </summary>
	void showgame201() {
		mylog("showgame201");
		playbgm("bgm6");
		gametouch = 0;
		game1list.Clear();
		int myanimatorstate = strtonum(sf["gameln"]);
		for(int i = 0 ; i < myanimatorstate ; i++ ) {
			if( sf["gamel"+i] == "1" ) {
				game1list.Add(true);
			}else {
				game1list.Add(false);
			}
		}
		for(int i = 0 ; i < 6 ; i++ ) {
			game1list.Add(false);
		}
		myanimatorstate = myanimatorstate + 6;
		GameObject clone = (GameObject)Instantiate(myload("ui/ui_game2", typeof(GameObject)));
		clone.transform.SetParent( myui.transform );
		Resources.UnloadUnusedAssets();
		RectTransform myrtf;
		myrtf = clone.GetComponent<RectTransform>();
		myrtf.localScale = new Vector3(1 , 1 , 1);
		myrtf.localPosition = new Vector3(0 , 0 , 0);
		myrtf.offsetMin = new Vector2(0 , 0);
		myrtf.offsetMax = new Vector2(0, 0);
		clone.name = "ui_game2";
		settext( clone.transform.Find("num").gameObject.GetComponent<Text>() , (myanimatorstate/3)+"/"+(myanimatorstate/3) );
		settext( clone.transform.Find("bar/Text").gameObject.GetComponent<Text>() , af["ui_game1_t1"] );
		clone.transform.Find("bar/Image/Image").gameObject.GetComponent<Image>().fillAmount = (float)0;
		settext(clone.transform.Find("Button/Text").gameObject.GetComponent<Text>() , af["ui_game_skip"]  );
		Button clone3 = clone.transform.Find("Button").gameObject.GetComponent<Button>();
		clone3.onClick.RemoveAllListeners();
		// noskip is the showgame22 loop condition, so it must be true before the fade hands over
		// to showgame21.
		noskip= true;
		clone3.onClick.AddListener(delegate(){
			skipgame1();
		});
		StartCoroutine( FadeIn(clone,0.6f,"showgame21") );
	}
	void showgame21() {
		StartCoroutine( showgame22() );
	}
		
	/// <summary>
	/// Each pass is one tick: spawn a button if game1list[tt0int] is true, wait 0.3 s, update the
	/// counter, then advance the index and decrement gametime. Since game2touch only lowers
	/// gametime further, gametime never exceeds Count − tt0int, so the index stays inside
	/// game1list.
	/// </summary>
	IEnumerator showgame22() {
		GameObject clone = GameObject.Find("ui_game2");
		int cloneI1 = game1list.Count;
		string[] tt0 = Regex.Split(af["game2tag0"],"、",RegexOptions.IgnoreCase);
		string[] tt1 = Regex.Split(af["game2tag1"],"、",RegexOptions.IgnoreCase);
		int tt0int = 0;
		gametime = game1list.Count;
		while (gametime > 0 && noskip ) {
			if( game1list[tt0int] ) {
				int clone0 = 0;
				// With probability paopao the button is type 1 (the ui_game2bt1 prefab); otherwise
				// it is type 0. For example, paopao 0.2 makes about one in five buttons type 1.
				float clone1 = strtonumf(sf["paopao"]);
				if( UnityEngine.Random.value <= clone1 ) {
					clone0 = 1;
				}
				GameObject myPire = (GameObject)Instantiate(myload("ui/ui_game2bt"+clone0, typeof(GameObject)));
				myPire.transform.SetParent( clone.transform.Find("bts") );
				// Names follow "bt<type>_<index>", e.g. "bt1_12". The handler passes Substring(2),
				// "1_12", and game2touch finds the object as "bts/bt"+that.
				myPire.name = "bt"+clone0+"_"+tt0int;
				RectTransform myrtf = myPire.GetComponent<RectTransform>();
				myrtf.localScale = new Vector3(1 , 1 , 1);
				// Random float positions cast to int: x from −740 to 740 and y from −298 to 352,
				// anchored inside bts.
				int temp1 = (int)UnityEngine.Random.Range(-740f,740f);
				int temp2 = (int)UnityEngine.Random.Range(-298f,352f);
				myrtf.anchoredPosition = new Vector3(temp1 , temp2 , 0);
				Button cloneB2 = myPire.transform.Find("bt").gameObject.GetComponent<Button>();
				cloneB2.onClick.RemoveAllListeners();
				string tt = string.Empty;
				if( clone0 == 0 ) {
					// The integer Random.Range excludes its upper bound, so every tag in the list
					// can be picked.
					tt = tt0[UnityEngine.Random.Range(0,tt0.Length)];
					Color clone10 = (Color)(new Color32( 231 , 231 , 255 , 255 ));
					Color temp10 = (Color)(new Color32( 102 , 125 , 182 , 255 ));
					// Type-0 buttons pick one of three colour pairs: below 0.3 the yellow pair,
					// below 0.6 the green pair, otherwise the default blue, roughly 30/30/40.
					float rrr = UnityEngine.Random.value;
					if( rrr < 0.3 ) {
						clone10 = (Color)(new Color32( 252 , 255 , 231 , 255 ));
						temp10 = (Color)(new Color32( 182 , 176 , 102 , 255 ));
					}else if( rrr < 0.6 ) {
						clone10 = (Color)(new Color32( 231 , 255 , 240 , 255 ));
						temp10 = (Color)(new Color32( 102 , 182 , 115 , 255 ));
					}
					ColorBlock cc = cloneB2.colors;
					cc.normalColor = clone10;
					cloneB2.colors = cc;
					myPire.transform.Find("bt/Text").gameObject.GetComponent<Text>().color = temp10;

					cloneB2.onClick.AddListener(delegate(){ 
						StartCoroutine( game2touch(0,myPire.name.Substring(2)) );

					});
				}else {
					tt = tt1[UnityEngine.Random.Range(0,tt1.Length)];
					// In onmiao mode, type-1 buttons show af["ui_miao"] instead of a tag from
					// game2tag1.
					if( sf["onmiao"] == "2" ) {
						tt = af["ui_miao"];
					}
					cloneB2.onClick.AddListener(delegate(){ 
						StartCoroutine( game2touch(1,myPire.name.Substring(2)) );

					});
				}
				settext( myPire.transform.Find("bt/Text").gameObject.GetComponent<Text>() , tt );
			}
			yield return new WaitForSeconds(0.3F);

			// Shows remaining ticks over the total, both in thirds with integer division; gametime
			// 17 of 30 shows "5/10". The clamp covers gametime pushed below zero by game2touch.
			int cloneI3 = gametime/3;
			if( cloneI3 < 0 ) {
				cloneI3 = 0;
			}
			settext( clone.transform.Find("num").gameObject.GetComponent<Text>() , (cloneI3)+"/"+(game1list.Count/3) );
			
			
			tt0int = tt0int + 1;
			gametime = gametime - 1;
		}
		// After the loop ends (time used up or noskip false), p1 is hidden and the bts fade-out is
		// given game2over, which calls gameover1("2").
		clone.transform.Find("p1").gameObject.SetActive(false);
		StartCoroutine( FadeOut(clone.transform.Find("bts").gameObject,0.3f,"game2over") );
	}
	/// <summary>
	/// Each tap adds 2 to gametouch. Type 1 also plays the num animation and removes 9 ticks (3
	/// counter units) from the round. The bar target is gametouch / (2 × af["game2max"+temprank]),
	/// clamped to 0..1; for example, game2max 20 with 15 taps gives 30/40 = 0.75.
	/// </summary>
	IEnumerator game2touch( int type , string num ) {
		mylog("game2touch"+num );
		playse1("win","0" );
		GameObject clone = GameObject.Find("ui_game2");
		gametouch = gametouch + 2;
		if( type == 1 ) {
			clone.transform.Find("num").gameObject.GetComponent<Animator>().Play("ui_game2a", -1, 0);
			gametime = gametime - 9;
			int cloneI3 = gametime/3;
			if( cloneI3 < 0 ) {
				cloneI3 = 0;
			}
				settext( clone.transform.Find("num").gameObject.GetComponent<Text>() , (cloneI3)+"/"+(game1list.Count/3) );
		}
		GameObject myPire = clone.transform.Find("bts/bt"+num).gameObject;
		myPire.transform.Find("bt/p2").gameObject.SetActive(true);
		StartCoroutine( FadeOut(myPire,0.3f,string.Empty) );
		float temp0 = strtonumf( af["game2max"+tf["temprank"]] ) * 2;
		float f0 = gametouch/temp0;
		if( f0 > 1 ) {
			f0 = 1;
		}
		if( f0 < 0 ) {
			f0 = 0;
		}
		Image temp = clone.transform.Find("bar/Image/Image").gameObject.GetComponent<Image>();
		// The fill rises 0.01 per frame up to the target and this loop never lowers it below a
		// previous value. When taps overlap, the bar ends at the highest target reached.
		while (temp.fillAmount < f0) {
			temp.fillAmount += 0.01F;
			if( temp.fillAmount > f0 ) {
				temp.fillAmount = f0;
			}
			yield return null;
		}
	}

	void game2over() {
		gameover1("2");
	}
	void gopregame1() {
		StartCoroutine( FadeOut(GameObject.Find("ui_top"),0.3f,"gopregame10",0f,142f,true) );
		disroomsys(string.Empty);
	}
	/// <summary>
	/// After readks on sf["event"], normal mode jumps to *pregame1e1, names event_pregame1e1 for
	/// upsf and returns, as long as that key is not "2". Otherwise sf["pregame1"] becomes
	/// ui_pregame11 plus the stored game1mag1 choice text, or ui_pregame10 when none is stored,
	/// before jumping to *pregame1.
	/// </summary>
	void gopregame10() {
		readks( sf["event"] , true );
		if( sf["onmiao"] != "2" ) {
			string tt0 = "event_pregame1e1";
			if( sf[tt0] != "2" ) {
				jumpscript("*pregame1e1");
				tf["upsf"] = tt0;
				upsf();
				return;
			}else {
				sf["pregame1"] = string.Empty;
				if( sf["cha"+tf["tempnum"]+"_game1mag1"] != string.Empty ) {
					sf["pregame1"] = af["ui_pregame11"]+af["pregame1c"+sf["cha"+tf["tempnum"]+"_game1mag1"]];
				}else {
					sf["pregame1"] = af["ui_pregame10"];
				}
				jumpscript("*pregame1");
			}
		}else {
			sf["pregame1"] = string.Empty;
			if( sf["miao_cha_game1mag1"] != string.Empty ) {
				sf["pregame1"] = af["ui_pregame11"]+af["pregame1c"+sf["miao_cha_game1mag1"]];
			}else {
				sf["pregame1"] = af["ui_pregame10"];
			}
			jumpscript("*pregame1");
		}
	}

	/// <summary>
	/// The second list holds the names of pregame1c1..pregame1c3 below, paired by position with the
	/// option texts.
	/// </summary>
	void showpregame1select() {
		List<string> sf0 = new List<string>() { af["pregame1c1"] , af["pregame1c2"] , af["pregame1c3"] };
		List<string> sf1 = new List<string>() { "pregame1c1" , "pregame1c2" , "pregame1c3" };
		showlistbt( sf0 , sf1 , false, "dissendmoney");
	}

	void pregame1c1() {
		pregame1c(1);
	}

	void pregame1c2() {
		pregame1c(2);
	}

	void pregame1c3() {
		pregame1c(3);
	}

	/// <summary>
	/// Builds the request body. Normal mode sends the character number unquoted and the choice
	/// quoted, e.g. tempnum 2 and choice 3 give {"tempnum":2,"tempn":"3"}; onmiao mode sends only
	/// tempn.
	/// </summary>
	void pregame1c(int num) {
		gettro("4");
		disblankbt();
		if( sf["onmiao"] != "2" ) {
			tf["tempitem"] = "{\"tempnum\":"+tf["tempnum"]+",\"tempn\":\""+num+"\"}";
		}else {
			tf["tempitem"] = "{\"tempn\":\""+num+"\"}";
		}
		gopregame11();
	}

	void nofunc() {
	}
	
	/// <summary>
	/// Sends tf["tempitem"] to the endpoint for the current mode, passing strings naming
	/// readevent1, this method and error_to_start.
	/// </summary>
	void gopregame11() {
		if( sf["onmiao"] != "2" ) {
			StartCoroutine( getpost("gopregame1.php",true,"readevent1","gopregame11","error_to_start",string.Empty,tf["tempitem"]) );
		}else {
			StartCoroutine( getpost("miaogopregame1.php",true,"readevent1","gopregame11","error_to_start",string.Empty,tf["tempitem"]) );
		}
	}

	void gopregame2() {
		StartCoroutine( FadeOut(GameObject.Find("ui_top"),0.3f,"gopregame20",0f,142f,true) );
		disroomsys(string.Empty);
	}
	/// <summary>
	/// Unlike gopregame10, the paths that set sf["pregame2"] fall through to a single jump to
	/// *pregame2 at the end. Only the first-time event branch returns early.
	/// </summary>
	void gopregame20() {
		readks( sf["event"] , true );
		if( sf["onmiao"] != "2" ) {
			string tt0 = "event_pregame2e1";
			if( sf[tt0] != "2" ) {
				jumpscript("*pregame2e1");
				tf["upsf"] = tt0;
				upsf();
				return;
			}else {
				sf["pregame2"] = string.Empty;
				if( sf["cha"+tf["tempnum"]+"_game2mag1"] != string.Empty ) {
					sf["pregame2"] = af["ui_pregame21"]+af["pregame2c"+sf["cha"+tf["tempnum"]+"_game2mag1"]];
				}else {
					sf["pregame2"] = af["ui_pregame20"];
				}
			}
		}else {
			sf["pregame2"] = string.Empty;
			if( sf["miao_cha_game2mag1"] != string.Empty ) {
				sf["pregame2"] = af["ui_pregame21"]+af["pregame2c"+sf["miao_cha_game2mag1"]];
			}else {
				sf["pregame2"] = af["ui_pregame20"];
			}
		}

		jumpscript("*pregame2");
	}

	void showpregame2select() {
		List<string> sf0 = new List<string>() { af["pregame2c1"] , af["pregame2c2"] , af["pregame2c3"] };
		List<string> sf1 = new List<string>() { "pregame2c1" , "pregame2c2" , "pregame2c3" };
		showlistbt( sf0 , sf1 , false, "dissendmoney");
	}

	void pregame2c1() {
		pregame2c(1);
	}

	void pregame2c2() {
		pregame2c(2);
	}

	void pregame2c3() {
		pregame2c(3);
	}

	/// <summary>
	/// Same body layout as pregame1c, but with gettro("5") and the gopregame2 endpoints.
	/// </summary>
	void pregame2c(int num) {
		gettro("5");
		disblankbt();
		if( sf["onmiao"] != "2" ) {
			tf["tempitem"] = "{\"tempnum\":"+tf["tempnum"]+",\"tempn\":\""+num+"\"}";
		}else {
			tf["tempitem"] = "{\"tempn\":\""+num+"\"}";
		}
		gopregame21();
	}
	
	void gopregame21() {
		if( sf["onmiao"] != "2" ) {
			StartCoroutine( getpost("gopregame2.php",true,"readevent1","gopregame21","error_to_start",string.Empty,tf["tempitem"]) );
		}else {
			StartCoroutine( getpost("miaogopregame2.php",true,"readevent1","gopregame21","error_to_start",string.Empty,tf["tempitem"]) );
		}
	}

	/// <summary>
	/// Copies tempnum from tf into sf and the current mylanguage into sf["la"]. The text from
	/// sf.reupdatatext() is then placed in tf["tempitem"] before addtime0 runs.
	/// </summary>
	void addtime() {
		stopbgm();
		sf["tempnum"] = tf["tempnum"];
		mylog("addtime");
		mylog(sf["cha1_act"]);
		mylog(sf["cha2_act"]);
		mylog(sf["cha3_act"]);
		sf["la"] = mylanguage;
		sf["game1skip"] = sf["game1skip"];
		sf["game2skip"] = sf["game2skip"];
		sf["game1useitem"] = sf["game1useitem"];
		sf["game2useitem"] = sf["game2useitem"];
		tf["tempitem"] = sf.reupdatatext();
		addtime0();
	}
}
