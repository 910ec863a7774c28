/*
 * Builds two tabs of the shop screen and runs their exchanges. showshop3 and showshop4 relabel,
 * reorder and rewire the four side buttons of ui_shopsys so the open tab sits in slot bt1, and
 * showshop3_1 fills the scroll list of ui_shop with rows for the pri and tro entries counted in
 * af. Tapping a pri row opens the ui_exkeep picker, where rows are marked until the required count
 * is met; confirming serialises the choice into tf["tempitem0"] and posts it to exchangekeep.php.
 * Tapping a claimable tro row posts its index to exchangefish.php, and exchangefish2 then marks
 * the row and refreshes the badge counts. The steps share tf["tempitem"], the chosen entry index,
 * which the opening call must set before the later steps read it.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections;
using System.Collections.Generic;
using System;

using Newtonsoft.Json;

using UnityEngine.Purchasing;

using UnityEngine.Networking;


public partial class gamestart : MonoBehaviour {

	/// <summary>
	/// Opens the tab labelled ui_shopbt3: bt1 shows it as the current tab, and bt2, bt3 and bt4
	/// switch to showshop1, showshop2 and showshop4. Listeners are cleared before adding, so
	/// opening tabs repeatedly never stacks handlers on one button.
	/// </summary>
	private void showshop3 () {
		GameObject myui1 = GameObject.Find("ui_shopsys");
		settext (myui1.transform.Find ("bt1/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt3"]);
		settext (myui1.transform.Find ("bt2/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt1"]);
		settext (myui1.transform.Find ("bt3/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt2"]);
		settext (myui1.transform.Find ("bt4/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt4"]);
		// bt1, the current-tab slot, sits at x -202 while the others sit at x -147 on rows 180
		// apart (-244, -424, -604, -784); showshop4 uses the same rows in a different order.
		myui1.transform.Find ("bt1").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-202f, -604f);
		myui1.transform.Find ("bt2").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-147f, -244f);
		myui1.transform.Find ("bt3").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-147f, -424f);
		// The badge follows whichever button is labelled ui_shopbt3: here that label moves from
		// bt3 to bt1, so a visible bt3 badge is carried over to bt1 before bt3's is hidden.
		if (GameObject.Find ("ui_shopsys").transform.Find ("bt3/Image").gameObject.active) {
			GameObject.Find ("ui_shopsys").transform.Find ("bt1/Image").gameObject.SetActive (true);
		} 
		myui1.transform.Find ("bt3/Image").gameObject.SetActive (false);
		Button myui2 = myui1.transform.Find ("bt2").gameObject.GetComponent<Button> ();
		myui2.onClick.RemoveAllListeners ();
		myui2.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				showshop1 ();
			}
		);
		myui2 = myui1.transform.Find ("bt3").gameObject.GetComponent<Button> ();
		myui2.onClick.RemoveAllListeners ();
		myui2.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				showshop2 ();
			}
		);
		myui2 = myui1.transform.Find ("bt4").gameObject.GetComponent<Button> ();
		myui2.onClick.RemoveAllListeners ();
		myui2.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				showshop4 ();
			}
		);
		// bt4 is shown only when sf["onmiao"] is "2"; otherwise it is hidden and left out of the
		// layout.
		if (sf ["onmiao"] != "2") {
			myui1.transform.Find ("bt4").gameObject.SetActive (false);
		} else {
			myui1.transform.Find ("bt4").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-147f, -784f);
		}
		myui1 = GameObject.Find ("ui_shop");
		settext (myui1.transform.Find ("backbt/Text").gameObject.GetComponent<Text> (), af ["ui_back"]);
		myui2 = myui1.transform.Find ("backbt").gameObject.GetComponent<Button> ();
		myui2.onClick.RemoveAllListeners ();
		myui2.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				disshop ();
			}
		);
		// Run as a coroutine because the list rebuild has to wait one frame after removing the old
		// layout component.
		StartCoroutine (showshop3_1 ());
	}

	/// <summary>
	/// Rebuilds the ui_shop list as one vertical column: first a row for each pri entry (1 to
	/// pricount), then a row for each tro entry (1 to trocount).
	/// </summary>
	private IEnumerator showshop3_1 () { 
		GameObject myui1 = GameObject.Find ("ui_shop");
		settext (myui1.transform.Find ("bt1/Text").gameObject.GetComponent<Text> (), af ["ui_itembt4"]);
		myui1.transform.Find ("bt2").gameObject.SetActive (false);
		myui1.transform.Find ("bt3").gameObject.SetActive (false);
		myui1.transform.Find ("bt1").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (441f, -165f);
		GameObject myui2 = myui1.transform.Find ("Image").Find ("scrollrect").Find ("content").gameObject;
		// Destroy only takes effect at the end of the frame, so the children stay in place and
		// indexing by childCount still reaches every one of them.
		for (int i1 = 0; i1 < myui2.transform.childCount; i1++) {
			Destroy (myui2.transform.GetChild (i1).gameObject);
		}
		// The grid layout from another tab must be gone before a VerticalLayoutGroup can be added,
		// and its removal also only takes effect after the frame, hence the one-frame wait.
		if (myui2.GetComponent<GridLayoutGroup> ()) {
			Destroy (myui2.GetComponent<GridLayoutGroup> ());
			yield return null;
		}
		if (!myui2.GetComponent<VerticalLayoutGroup> ()) {
			VerticalLayoutGroup myui3 = myui2.AddComponent<VerticalLayoutGroup> ();
			myui3.childAlignment = TextAnchor.UpperCenter;
			myui3.childControlWidth = true;
			myui3.childControlHeight = false;
			myui3.spacing = 10f;
		}
		int all = strtonum (af ["pricount"]);
		int i;
		for (i = 1; i <= all; i++) {
			// Each pri row uses the shared row prefab with the count text and both marker images
			// removed, so only its name, icon and button remain.
			GameObject myui3 = (GameObject)Instantiate (myload ("ui/ui_shop_bt3", typeof(GameObject)));
			myui3.transform.SetParent (myui2.transform);
			myui3.name = "ui_pribt" + i;
			myui3.GetComponent<Button> ().enabled = true;
			RectTransform myui4 = myui3.GetComponent<RectTransform> ();
			myui4.localScale = new Vector3 (1f, 1f, 1f);
			settext (myui3.transform.Find ("Text1").gameObject.GetComponent<Text> (), af ["pri" + i]);
			myui3.transform.Find ("Image1").gameObject.GetComponent<Image> ().sprite = myload ("ui/pri" + i, typeof(Sprite)) as Sprite;
			Destroy (myui3.transform.Find ("Text0").gameObject);
			Destroy (myui3.transform.Find ("Image2").gameObject);
			Destroy (myui3.transform.Find ("Image3").gameObject);
			Button myui5 = myui3.gameObject.GetComponent<Button> ();
			myui5.onClick.RemoveAllListeners ();
			myui5.onClick.AddListener (
				delegate() { 
					playse1 ("page", "0", false);
					// "ui_pribt" is 8 characters, so Substring(8) recovers the entry index, e.g.
					// "ui_pribt3" gives "3". myui3 is declared inside the loop, so each delegate
					// captures its own row.
					exchangekeep (myui3.name.Substring(8));
				}
			);
		}
		all = strtonum (af ["trocount"]);
		for (i = 1; i <= all; i++) {
			GameObject myui3 = (GameObject)Instantiate (myload ("ui/ui_shop_bt3", typeof(GameObject)));
			myui3.transform.SetParent (myui2.transform);
			myui3.name = "ui_trobt" + i;
			RectTransform myui4 = myui3.GetComponent<RectTransform> ();
			myui4.localScale = new Vector3 (1f, 1f, 1f);
			settext (myui3.transform.Find ("Text1").gameObject.GetComponent<Text> (), af ["tro" + i]);
			settext (myui3.transform.Find ("Text0").gameObject.GetComponent<Text> (), "X" + af ["tro" + i + "c"]);
			// Every tro row uses the same icon, ui/tro1, whatever its index.
			myui3.transform.Find ("Image1").gameObject.GetComponent<Image> ().sprite = myload ("ui/tro1", typeof(Sprite)) as Sprite;
			Button myui5 = myui3.gameObject.GetComponent<Button> ();
			// The row state comes from sf["tro"+i]: "2" keeps Image2 and disables the button, "1"
			// hides both markers and makes the row clickable, and any other value keeps Image3
			// with the button disabled. exchangefish2 later puts a row into the same look as "2".
			if (sf ["tro" + i] == "2") {
				myui3.transform.Find ("Image3").gameObject.SetActive (false);
				myui5.enabled = false;
			} else if (sf ["tro" + i] == "1") {
				myui3.transform.Find ("Image2").gameObject.SetActive (false);
				myui3.transform.Find ("Image3").gameObject.SetActive (false);
				myui5.enabled = true;
				myui5.onClick.RemoveAllListeners ();
				myui5.onClick.AddListener (
					delegate() { 
						playse1 ("page", "0", false);
						exchangefish (myui3.name.Substring(8));
					}
				);
			} else {
				myui3.transform.Find ("Image2").gameObject.SetActive (false);
				myui5.enabled = false;
			}
		}
	}

	/// <summary>
	/// Opens the exchange picker for pri entry num: it highlights that shop row, slides the shop
	/// away and lists the rows that may be given up, then fades the picker in. tf["tempitem"] and
	/// tf["tempitemnum"] both hold num until the picker closes.
	/// </summary>
	private void exchangekeep (string num) {
		tf ["tempitem"] = num;
		tf ["tempitemnum"] = num;
		GameObject.Find ("ui_shop").transform.Find ("Image/scrollrect/content/ui_pribt" + tf ["tempitem"] + "/Image").gameObject.SetActive (true);
		// The shop slides 2000 units to the left; disexchangekeep slides it back by the same
		// amount.
		StartCoroutine (FadeMove (GameObject.Find ("ui_shop"), 0.5f, "", -2000f, 0f));
		GameObject myui = (GameObject)Instantiate(myload("ui/ui_keep1",typeof(GameObject)));
		// The panel is parented to the field this.myui, not to the local variable of the same
		// name.
		myui.transform.SetParent(this.myui.transform);
		Resources.UnloadUnusedAssets ();
		RectTransform myrect = myui.GetComponent<RectTransform> ();
		myrect.localScale = new Vector3 (1f, 1f, 1f);
		// Zero offsets stretch the panel to fill its parent exactly.
		myrect.offsetMin = new Vector2 (0f, 0f);
		myrect.offsetMax = new Vector2 (0f, 0f);
		myui.name = "ui_exkeep";
		settext (myui.transform.Find ("bt1/Text").gameObject.GetComponent<Text> (), af ["ui_itembt1"]);
		settext (myui.transform.Find ("backbt/Text").gameObject.GetComponent<Text> (), af ["ui_back"]);
		settext (myui.transform.Find ("enterbt/Text").gameObject.GetComponent<Text> (), af ["ui_enter"]);
		string num1 = af ["pri" + num + "c"];
		// af["pri"+num+"c"] is the number of rows that must be selected; the counter starts at 0
		// and enter stays disabled until chooseexchangekeepbt reaches that count.
		settext (myui.transform.Find ("Image/Text").gameObject.GetComponent<Text> (), "0" + "/" + num1);
		Button myui1 = myui.transform.Find ("enterbt").gameObject.GetComponent<Button> ();
		myui1.interactable = false;
		myui1.onClick.RemoveAllListeners ();
		myui1.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				enterexchangekeep ();
			}
		);
		myui1 = myui.transform.Find ("backbt").gameObject.GetComponent<Button> ();
		myui1.interactable = true;
		myui1.onClick.RemoveAllListeners ();
		myui1.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				disexchangekeep ();
			}
		);
		GameObject myui2 = myui.transform.Find ("Image").Find ("scrollrect").Find ("content").gameObject;
		string stype = af ["pri" + num + "t"];
		// A type of at least three characters starting with "pe" names a counted item: sf[stype]
		// copies of it are listed as ui_subsbt rows (type 1), and nothing is listed when that
		// count is empty.
		if (stype.Length >= 3 && "pe" == stype.Substring(0,2)) {
			if (sf [stype] != String.Empty) {
				int all = strtonum (sf [stype]);
				for (int i1 = 0; i1 < all; i1++) {
					GameObject clone = Instantiate (myload ("ui/ui_keep_bt", typeof(GameObject))) as GameObject;
					clone.transform.SetParent (myui2.transform);
					clone.name = "ui_subsbt" + i1;
					clone.GetComponent<Button> ().interactable = true;
					RectTransform rect = clone.GetComponent<RectTransform> ();
					rect.localScale = new Vector3 (1f, 1f, 1f);
					settext (clone.transform.Find ("Text0").gameObject.GetComponent<Text> (), af[stype]);
					clone.transform.Find ("Text1").gameObject.SetActive (false);
					clone.transform.Find ("Button").gameObject.SetActive (false);
					clone.transform.Find ("Image1").gameObject.GetComponent<Image> ().sprite = myload ("ui/" + stype, typeof(Sprite)) as Sprite;
					clone.transform.Find ("Image1").gameObject.GetComponent<Image> ().raycastTarget = false;
					clone.transform.Find ("Image").gameObject.SetActive (false);
					clone.transform.Find ("Image1/Image").gameObject.SetActive (false);
					clone.transform.Find ("Image1/Image1").gameObject.SetActive (false);
					Button myui4 = clone.gameObject.GetComponent<Button> ();
					myui4.enabled = true;
					myui4.onClick.RemoveAllListeners ();
					myui4.onClick.AddListener (
						delegate() { 
							playse1 ("page", "0", false);
							chooseexchangekeepbt (clone.name.Substring(9),1);
						}
					);
				}
			}
		} else {
			List<int> l1 = new List<int> ();
			int j1 = 1;
			// The scan stops at the first index whose sf entry is empty, so entries must be
			// numbered without gaps from 1. Matching entries have the requested type in "c", are
			// not "-1" and do not have "item1_l" set to "2".
			for (; sf["item1_"+j1] != String.Empty;) {
				if (sf["item1_"+j1] != "-1" && sf["item1_"+j1 + "c"] == stype && sf["item1_l"+j1] != "2") {
					l1.Add (j1);
				} 
				j1++;
			}
			// Walking the list backwards puts the highest index first in the panel.
			for (int k1 = l1.Count - 1; k1 >= 0; k1--) {
				j1 = l1 [k1];
				GameObject clone = rekeepbt (numtostr (j1));
				clone.transform.SetParent (myui2.transform);
				clone.name = "ui_exkpbt" + j1;
				RectTransform rect = clone.GetComponent<RectTransform> ();
				rect.localScale = new Vector3 (1f, 1f, 1f);
				rect.localPosition = new Vector3 (0f, 0f, 0f);
				clone.GetComponent<Button> ().interactable = true;
				// The icon's own button is removed so a tap anywhere on the row reaches only the
				// row's selection handler.
				Destroy (clone.transform.Find ("Image1").gameObject.GetComponent<Button> ());
				clone.transform.Find ("Image1/Image").gameObject.SetActive (false);
				Button myui4 = clone.gameObject.GetComponent<Button> ();
				myui4.onClick.RemoveAllListeners ();
				myui4.onClick.AddListener (
					delegate() { 
						playse1 ("page", "0", false);
						chooseexchangekeepbt (clone.name.Substring(9), 0);
					}
				);
			}
			string s1 = String.Empty;
			// Types 30-32, 20-22 and 10-12 may instead be paid with item3_11, item3_10 and item3_9
			// respectively; at most one of these branches can match, and nothing is added when the
			// held count is empty or zero.
			if (stype == "30" || stype == "31" || stype == "32") {
				if (sf ["item3_11"] != String.Empty && strtonum(sf ["item3_11"]) > 0) {
					s1 = "11";
				}
			} 
			if (stype == "20" || stype == "21" || stype == "22") {
				if (sf ["item3_10"] != String.Empty && strtonum(sf ["item3_10"]) > 0) {
					s1 = "10";
				}
			} 
			if (stype == "10" || stype == "11" || stype == "12") {
				if (sf ["item3_9"] != String.Empty && strtonum(sf ["item3_9"]) > 0) {
					s1 = "9";
				}
			} 
			if (s1 != String.Empty) {
				int all = strtonum (sf ["item3_" + s1]);
				for (int i1 = 0; i1 < all; i1++) {
					GameObject clone = Instantiate (myload ("ui/ui_keep_bt", typeof(GameObject))) as GameObject;
					clone.transform.SetParent (myui2.transform);
					clone.name = "ui_subsbt" + i1;
					clone.GetComponent<Button> ().interactable = true;
					RectTransform rect = clone.GetComponent<RectTransform> ();
					rect.localScale = new Vector3 (1f, 1f, 1f);
					settext (clone.transform.Find ("Text0").gameObject.GetComponent<Text> (), af["item" + s1]);
					clone.transform.Find ("Text1").gameObject.SetActive (false);
					clone.transform.Find ("Button").gameObject.SetActive (false);
					clone.transform.Find ("Image1").gameObject.GetComponent<Image> ().sprite = myload ("ui/item" + s1, typeof(Sprite)) as Sprite;
					clone.transform.Find ("Image1").gameObject.GetComponent<Image> ().raycastTarget = false;
					clone.transform.Find ("Image").gameObject.SetActive (false);
					clone.transform.Find ("Image1/Image").gameObject.SetActive (false);
					clone.transform.Find ("Image1/Image1").gameObject.SetActive (false);
					Button myui4 = clone.gameObject.GetComponent<Button> ();
					myui4.enabled = true;
					myui4.onClick.RemoveAllListeners ();
					myui4.onClick.AddListener (
						delegate() { 
							playse1 ("page", "0", false);
							chooseexchangekeepbt (clone.name.Substring(9), 1);
						}
					);
				}
			} 
		}
		StartCoroutine (FadeIn (myui, 0.3f, "", 0f, 0f, false));
	}

	/// <summary>
	/// Toggles the selection of one picker row and keeps the "selected/required" counter and the
	/// enter button in step. type 0 looks up an owned-item row and type 1 a substitute row.
	/// </summary>
	private void chooseexchangekeepbt (string num,int type) {
		int num2 = strtonum (af ["pri" + tf ["tempitem"] + "c"]);
		GameObject myui1 = GameObject.Find ("ui_exkeep");
		Transform myui2 = myui1.transform.Find("Image/scrollrect/content");
		// Both prefixes, "ui_exkpbt" and "ui_subsbt", are 9 characters long, which is why callers
		// pass name.Substring(9).
		string stype = "ui_exkpbt" + num;
		if (type == 1) {
			stype = "ui_subsbt" + num;
		}
		mylog (stype);
		GameObject myui3 = myui2.Find (stype).gameObject;
		int num1 = 0;
		// The count is recomputed from the Image markers of every row on each tap instead of being
		// stored, so it always matches what is shown.
		for (int i1 = 0; i1 < myui2.childCount; i1++) {
			Transform myui4 = myui2.GetChild (i1);
			if (myui4.Find ("Image").gameObject.active) {
				num1++;
			}
		}
		// Deselecting always lowers the count; with 3 required and 3 selected it becomes 2/3 and
		// enter is disabled again.
		if (myui3.transform.Find ("Image").gameObject.active) {
			myui3.transform.Find ("Image").gameObject.SetActive (false);
			num1--;
			settext (myui1.transform.Find ("Image/Text").gameObject.GetComponent<Text> (), num1 + "/" + num2);
			if (num1 == num2) {
				myui1.transform.Find ("enterbt").gameObject.GetComponent<Button> ().interactable = true;
			} else {
				myui1.transform.Find ("enterbt").gameObject.GetComponent<Button> ().interactable = false;
			}
		} else {
			// A new selection is accepted only below the required count, e.g. with 3 required, a
			// tap at 2/3 gives 3/3 and enables enter, while a tap at 3/3 changes nothing.
			if (num2 > num1) {
				myui3.transform.Find ("Image").gameObject.SetActive (true);
				num1++;
				settext (myui1.transform.Find ("Image/Text").gameObject.GetComponent<Text> (), num1 + "/" + num2);
				if (num1 == num2) {
					myui1.transform.Find ("enterbt").gameObject.GetComponent<Button> ().interactable = true;
				} 
			}
		}
	}

	/// <summary>
	/// Serialises the selection into tf["tempitem0"] by string concatenation. With entry 2, rows
	/// ui_exkpbt7 and ui_exkpbt5 selected and one substitute row, the result is
	/// {"b":2,"n0":7,"n1":5,"item":1,"la":"&lt;language&gt;"}.
	/// </summary>
	private void enterexchangekeep () {
		GameObject myui = GameObject.Find ("ui_exkeep");
		Transform myui1 = myui.transform.Find ("Image/scrollrect/content");
		tf ["tempitem0"] = "{\"b\":" + tf ["tempitemnum"] + ",";
		int num1 = 0;
		int num2 = 0;
		for (int i1 = 0; i1 < myui1.childCount; i1++) {
			Transform myui2 = myui1.GetChild (i1);
			if (myui2.Find ("Image").gameObject.active) {
				// Owned-item rows contribute their index as n0, n1, ... in panel order; substitute
				// rows are only counted.
				if (myui2.name.Substring(0,9) == "ui_exkpbt") {
					tf ["tempitem0"] += "\"n"+num1+"\":"+myui2.name.Substring(9) + ",";
					num1++;
				} else {
					num2++;
				}
			}
		}
		tf ["tempitem0"] += "\"item\":"+num2+",\"la\":\"" + gamestart.mylanguage + "\"}";
		enterexchangekeep1 ();
	}

	/// <summary>
	/// The payload is read from tf rather than passed in, so calling this again sends the same
	/// body. The callbacks are given as method-name strings, which must keep matching the methods
	/// here.
	/// </summary>
	private void enterexchangekeep1 () {
		StartCoroutine (getpost ("exchangekeep.php", true, "enterexchangekeep2", "enterexchangekeep1", "error_to_start", string.Empty,tf ["tempitem0"], false));
	}

	/// <summary>
	/// Closes the picker and shows the reward text af["pri"+entry+"rewardt"] for the entry that was
	/// exchanged.
	/// </summary>
	private void enterexchangekeep2 () {
		disexchangekeep ();
		showalert (af ["pri" + tf ["tempitem"] + "rewardt"], string.Empty, false, false);
	}

	/// <summary>
	/// Undoes exchangekeep: it clears the shop row highlight, fades the picker out and slides the
	/// shop back by +2000.
	/// </summary>
	private void disexchangekeep () {
		GameObject.Find ("ui_shop").transform.Find ("Image/scrollrect/content/ui_pribt" + tf ["tempitem"] + "/Image").gameObject.SetActive (false);
		StartCoroutine (FadeOut (GameObject.Find ("ui_exkeep"), 0.3f, "", 0f, 0f, true, null));
		StartCoroutine (FadeMove (GameObject.Find ("ui_shop"), 0.5f, "", 2000f, 0f));
	}

	/// <summary>
	/// Highlights tro row num and requests its exchange; the request body is only the index held in
	/// tf["tempitem"].
	/// </summary>
	private void exchangefish (string num) {
		tf ["tempitem"] = num;
		GameObject.Find ("ui_shop").transform.Find ("Image/scrollrect/content/ui_trobt" + tf ["tempitem"] + "/Image").gameObject.SetActive (true);
		exchangefish1 ();
	}

	private void exchangefish1 () {
		StartCoroutine (getpost ("exchangefish.php", true, "exchangefish2", "exchangefish1", "error_to_start", string.Empty,tf ["tempitem"], false));
	}

	/// <summary>
	/// Marks the exchanged tro row as done (highlight off, button disabled, Image2 shown) and shows
	/// the confirmation alert.
	/// </summary>
	private void exchangefish2 () {
		StartCoroutine (changefish ());
		GameObject myui = GameObject.Find ("ui_shop").transform.Find ("Image/scrollrect/content/ui_trobt" + tf ["tempitem"]).gameObject;
		myui.transform.Find ("Image").gameObject.SetActive (false);
		myui.GetComponent<Button> ().enabled = false;
		myui.transform.Find ("Image2").gameObject.SetActive (true);
		showalert (af ["exchangectext"], string.Empty, false, false);
		int allchar = strtonum (af ["trocount"]);
		int i1 = 0;
		// Counts the tro entries still at state "1". At zero the bt1 badge is hidden; otherwise
		// bt1's badge is shown and both bt1 and bt3 badges get the count, since either button may
		// carry the ui_shopbt3 label.
		for (int i = 1; i <= allchar; i++) {
			if (sf ["tro" + i] == "1") {
				i1++;
			}
		}
		if (i1 <= 0) {
			GameObject.Find ("ui_shopsys").transform.Find ("bt1/Image").gameObject.SetActive (false);
		} else {
			GameObject.Find ("ui_shopsys").transform.Find ("bt1/Image").gameObject.SetActive (true);
			settext (GameObject.Find ("ui_shopsys").transform.Find ("bt3/Image/Text").gameObject.GetComponent<Text> (), i1 + "");
			settext (GameObject.Find ("ui_shopsys").transform.Find ("bt1/Image/Text").gameObject.GetComponent<Text> (), i1 + "");
		}
	}

	/// <summary>
	/// Opens the tab labelled ui_shopbt4, the mirror of showshop3: bt1 becomes the current tab at
	/// the bottom row, and bt4, bt2 and bt3 switch to showshop1, showshop2 and showshop3.
	/// </summary>
	private void showshop4 () {
		GameObject myui1 = GameObject.Find ("ui_shopsys");
		settext (myui1.transform.Find ("bt1/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt4"]);
		settext (myui1.transform.Find ("bt2/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt2"]);
		settext (myui1.transform.Find ("bt3/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt3"]);
		settext (myui1.transform.Find ("bt4/Text").gameObject.GetComponent<Text> (), af ["ui_shopbt1"]);
		myui1.transform.Find ("bt4").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-147f, -244f);
		myui1.transform.Find ("bt2").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-147f, -424f);
		myui1.transform.Find ("bt3").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-147f, -604f);
		myui1.transform.Find ("bt1").gameObject.GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-202f, -784f);
		// The ui_shopbt3 label moves back to bt3 here, so a visible bt1 badge is carried over to
		// bt3 before bt1's is hidden.
		if (GameObject.Find ("ui_shopsys").transform.Find ("bt1/Image").gameObject.active) {
			GameObject.Find ("ui_shopsys").transform.Find ("bt3/Image").gameObject.SetActive (true);
		} 
		myui1.transform.Find ("bt1/Image").gameObject.SetActive (false);
		Button myui2 = myui1.transform.Find ("bt2").gameObject.GetComponent<Button> ();
		myui2.onClick.RemoveAllListeners ();
		myui2.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				showshop2 ();
			}
		);
		myui2 = myui1.transform.Find ("bt3").gameObject.GetComponent<Button> ();
		myui2.onClick.RemoveAllListeners ();
		myui2.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				showshop3 ();
			}
		);
		myui2 = myui1.transform.Find ("bt4").gameObject.GetComponent<Button> ();
		myui2.onClick.RemoveAllListeners ();
		myui2.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				showshop1 ();
			}
		);
		myui1 = GameObject.Find ("ui_shop");
		settext (myui1.transform.Find ("backbt/Text").gameObject.GetComponent<Text> (), af ["ui_back"]);
		myui2 = myui1.transform.Find ("backbt").gameObject.GetComponent<Button> ();
		myui2.onClick.RemoveAllListeners ();
		myui2.onClick.AddListener (
			delegate() { 
				playse1 ("page", "0", false);
				disshop ();
			}
		);
		// showshop3_1 hides ui_shop's bt2, so it is shown again before this tab fills the list.
		myui1.transform.Find ("bt2").gameObject.SetActive (true);
		StartCoroutine (showshop4_1 ());
	}
}
