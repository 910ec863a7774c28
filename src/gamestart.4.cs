/*
 * Stages backgrounds and standing figures for the script runner. It covers the screen with the
 * "bgbg" sprite of a "bgb" cover object, swaps the "bg" object beneath it with fades, and places,
 * slides and re-faces figures named "fg_" plus a position. Most routines are coroutines that
 * finish by resuming the caller, either through readscript with the scriptnum captured on entry or
 * through SendMessage with the given method name. The tf, sf and af string tables hold current
 * state and per-figure tuning, and fgstorage maps each position to the figure shown there. A face
 * change passes from changeface to a fade-in and then to clearface, which reports completion to
 * showfg through creatdone.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.UI;
using Anima2D;

public partial class gamestart : MonoBehaviour
{
	/// <summary>
	/// Makes the screen opaque at once. It reuses or builds the cover, forces its sprite to full
	/// alpha, then waits one frame before resuming, so the cover is drawn before the next step
	/// runs.
	/// </summary>
	private IEnumerator showblack (string func = "")
	{
		mylog ("showblack");
		// scriptnum is read on entry, so readscript resumes at the position current when the
		// command started, even if scriptnum changes during the wait.
		int nn = 0;
		if (func == "readscript") {
			nn = scriptnum;
		}
		GameObject clone;
		if (GameObject.Find ("bgb")) {
			clone = GameObject.Find ("bgb");
		} else {
			clone = (GameObject)Instantiate (myload ("bg/bgb", typeof(GameObject)));
			clone.transform.SetParent (GameObject.Find ("root").transform);
			float c = 1;
			// Screens wider than 16:9 scale the cover up to fill the width; for example, an aspect
			// of 2.0 gives 2.0 / 1.778, about 1.125.
			if (Camera.main.aspect > 1.778f) {
				c = Camera.main.aspect / 1.778f;
			}
			clone.transform.localPosition = new Vector3 (0f, 0f, -20f);
			clone.transform.localScale = new Vector3 (c, c, 1f);
			clone.name = "bgb";
		}
		clone.transform.Find ("bgbg").GetComponent <SpriteRenderer> ().color = new Color (1f, 1f, 1f, 1f);
		yield return null;
		if (func != string.Empty) {
			if (func == "readscript") {
				readscript (nn);
			} else {
				SendMessage (func);
			}
		}
	}
	
	/// <summary>
	/// Replaces the background under a cover that fades away over time seconds. Asking for the
	/// background already recorded in tf["bg"] skips all of this and only resumes the caller.
	/// </summary>
	private IEnumerator fadeinbg (string name0, string func, float time = 0.8f, float x = 0f, float y = 0f)
	{
		int nn = 0;
		if (func == "readscript") {
			nn = scriptnum;
		}
		mylog ("fadeinbg_" + name0);
		if (tf ["bg"] != name0) {
			tf ["bg"] = name0;
			float size = 1;
			if (Camera.main.aspect > 1.778f) {
				size = Camera.main.aspect / 1.778f;
			}
			GameObject clone;
			if (GameObject.Find ("bgb")) {
				clone = GameObject.Find ("bgb");
			} else {
				clone = Instantiate (myload ("bg/bgb", typeof(GameObject))) as GameObject;
				clone.transform.SetParent (GameObject.Find ("root").transform);
				clone.transform.localScale = new Vector3 (size, size, 1f);
				clone.transform.localPosition = new Vector3 (0f, 0f, -20f);
				clone.name = "bgb";
			}

			if (GameObject.Find ("bg")) {
				Destroy (GameObject.Find ("bg"));
			}
			GameObject clone2 = Instantiate (myload ("bg/" + name0, typeof(GameObject))) as GameObject;
			clone2.transform.SetParent (GameObject.Find ("root").transform);
			Resources.UnloadUnusedAssets ();
			clone2.transform.localPosition = new Vector3 (x, y, 0f);
			clone2.transform.localScale = new Vector3 (size, size, 1f);
			clone2.name = "bg";
			SpriteRenderer s1 = clone.transform.Find ("bgbg").GetComponent <SpriteRenderer> ();
			// The cover starts fully opaque so the swap itself is never seen.
			s1.color = new Color (1f, 1f, 1f, 1f);
			float alpha = 1;
			// With time 0.8 at 60 frames per second, alpha drops by about 0.021 each frame, so the
			// fade takes about 48 frames; the loop also stops if the cover is destroyed meanwhile.
			while (s1 && alpha > 0) {        
				alpha -= Time.deltaTime / time;
				if (alpha < 0) {
					alpha = 0;
				}
				s1.color = new Color (1f, 1f, 1f, alpha);
				yield return null;
			}
			
			mylog ("fadeinbgend");
			// The cover is removed after the fade, so the next showblack or fadeinbg builds a new
			// one.
			Destroy (clone);
			yield return null;
		}
		if (func != string.Empty) {
			if (func == "readscript") {
				readscript (nn);
			} else {
				SendMessage (func);
			}
		}
	}
	
	/// <summary>
	/// Fades a fresh cover in from transparent to opaque, then destroys everything under root, the
	/// cover included, and forgets the current background and all figure positions.
	/// </summary>
	private IEnumerator fadeoutbg (string func, float time = 0.8f)
	{
		mylog ("fadeoutbg_");
		int nn = 0;
		if (func == "readscript") {
			nn = scriptnum;
		}
		// Clearing the recorded name makes the next fadeinbg load a background even if it has the
		// same name as before.
		tf ["bg"] = string.Empty;
		if (GameObject.Find ("bgb")) {
			Destroy (GameObject.Find ("bgb"));
		}

		fgstorage.Clear ();
		float c = 1;
		if (Camera.main.aspect > 1.778f) {
			c = Camera.main.aspect / 1.778f;
		}
		GameObject clone = (GameObject)Instantiate (myload ("bg/bgb", typeof(GameObject)));
		clone.transform.SetParent (GameObject.Find ("root").transform);
		clone.transform.localScale = new Vector3 (c, c, 1f);
		clone.transform.localPosition = new Vector3 (0f, 0f, -20f);
		clone.name = "bgb";
		SpriteRenderer s1 = clone.transform.Find ("bgbg").GetComponent <SpriteRenderer> ();
		s1.color = new Color (1f, 1f, 1f, 0f);
		float alpha = 0f;
		while (alpha < 1f) {
			alpha += Time.deltaTime / time;
			if (alpha > 1f) {
				alpha = 1f;
			}
			s1.color = new Color (1f, 1f, 1f, alpha);
			yield return null;
		}
		mylog ("fadeoutbg");
		GameObject p = GameObject.Find ("root");
		// Destroy takes effect at the end of the frame, so the children stay in place while the
		// loop runs and counting up by index reaches each one.
		for (int i = 0; i < p.transform.childCount; i++) {
			Destroy (p.transform.GetChild (i).gameObject);
		}
		yield return null;
		if (func != string.Empty) {
			if (func == "readscript") {
				readscript (nn);
			} else {
				SendMessage (func);
			}
		}
	}
	
	/// <summary>
	/// Swaps the background instantly without a cover, and parents it to this object rather than to
	/// root.
	/// </summary>
	private void showbgback (string name0, float x = 0f, float y = 0f)
	{
		mylog ("showbgback_" + gameObject.name);
		if (GameObject.Find ("bg")) {
			Destroy (GameObject.Find ("bg"));
		}
		GameObject clone = Instantiate (myload ("bg/" + name0, typeof(GameObject))) as GameObject;
		clone.transform.SetParent (this.transform);
		Resources.UnloadUnusedAssets ();
		float size = 1;
		if (Camera.main.aspect > 1.778f) {
			size = Camera.main.aspect / 1.778f;
		}
		clone.transform.localPosition = new Vector3 (x, y, 0f);
		clone.transform.localScale = new Vector3 (size, size, 1f);
		clone.name = "bg";
	}

	private void disbgback ()
	{
		mylog ("disbgback_");
		if (GameObject.Find ("bg")) {
			Destroy (GameObject.Find ("bg"));
		}
	}

	/// <summary>
	/// Sets the face sprite of the figure at pos immediately, without a fade. Figures whose stored
	/// name starts with "cha" are looked up as "cha" plus tf["tempnum"]; Substring needs a stored
	/// name of at least three characters.
	/// </summary>
	private void changefaced (string pos, string facenums)
	{
		if (fgstorage.ContainsKey (pos)) {
			string name0 = fgstorage [pos];
			string name1 = "fg_" + pos;
			if (name0.Substring (0, 3) == "cha") {
				name0 = "cha" + tf ["tempnum"];
			}
			GameObject clone0 = GameObject.Find (name1);
			Transform face0;
			bool sp = true;
			// The skeleton layout picks the sprite source. The spine0 rig takes faces from the
			// preloaded faceimg table, the other two rigs load "fg/<name>_face<n>" from resources,
			// and a figure with none of the three face paths is left untouched.
			if (clone0.transform.Find ("spine0/spine1/spine2/neck/face")) {
				face0 = clone0.transform.Find ("spine0/spine1/spine2/neck/face");
			} else if (clone0.transform.Find ("spine/chest/neck/face")) {
				sp = false;
				face0 = clone0.transform.Find ("spine/chest/neck/face");
			} else if (clone0.transform.Find ("spine/spine1/chest/neck/face")) {
				sp = false;
				face0 = clone0.transform.Find ("spine/spine1/chest/neck/face");
			} else {
				sp = false;
				return;
			}

			GameObject clone = face0.Find ("faceimg").gameObject;
			if (sp) {
				clone.GetComponent <SpriteRenderer> ().sprite = faceimg [name0 + "face" + facenums];
			}else{
				clone.GetComponent <SpriteRenderer> ().sprite = (Sprite)myload ("fg/" + name0 + "_face" + facenums, typeof(Sprite));
			}
		}
	}

	/// <summary>
	/// Switches the figure at pos to face facenums with a cross-fade, first changing its body pose
	/// when the face calls for a different one. The new face is built as "tempface" over the
	/// current one and faded in; the fade is given "clearface" and the figure's name, and clearface
	/// then replaces the old face. Passing inm skips the 0.4 second wait that lets a pose change
	/// play.
	/// </summary>
	private IEnumerator changeface (string pos, string facenums, bool inm = false)
	{
		mylog ("changeface");
		if (fgstorage.ContainsKey (pos)) {
			string name0 = fgstorage [pos];
			int facenum = strtonum (facenums);
			string name1 = "fg_" + pos;
			string name2 = name0;
			GameObject clone0 = GameObject.Find (name1);
			if (name0.Substring (0, 3) == "cha") {
				name0 = "cha" + tf ["tempnum"];
				// name2 keys the pose table; for "cha" figures it comes from the chara entry in sf
				// rather than from the stored name.
				name2 = "chara" + sf [name0 + "_chara"];
			}
			string ss1 = af ["p_" + name2];
			// af["p_" + name2] is a JSON list that maps a face number to a pose number. For
			// example, with "[0,2,1]" face 1 uses pose 2, and a face past the end, such as 5,
			// falls back to pose 0.
			List<int> i1 = JsonConvert.DeserializeObject <List<int>> (ss1);
			int posenum = 0;
			if (facenum < i1.Count) {
				posenum = i1 [facenum];
			}
			if (name0.Substring (0, 3) == "cha") {
				Animator an = clone0.GetComponent <Animator> ();
				if (an.GetInteger ("posenum") != posenum) {
					an.SetInteger ("posenum", posenum);
					// The hair has its own Animator and gets the same pose so it follows the body.
					an = clone0.transform.Find ("spine0/spine1/spine2/neck/face/hair").GetComponent <Animator> ();
					an.SetInteger ("posenum", posenum);
					if (!inm) {
						yield return new WaitForSeconds (0.4f);
					}
				}
				if (clone0) {
					Transform face0 = clone0.transform.Find ("spine0/spine1/spine2/neck/face");
					GameObject clone = (GameObject)Instantiate (myload ("body/faceimg", typeof(GameObject)));
					clone.transform.SetParent (face0);
					Resources.UnloadUnusedAssets ();
					// A z of -0.02 sets the new face just off the current one; clearface resets it
					// to 0 once it takes over.
					clone.transform.localPosition = new Vector3 (0f, 0f, -0.02f);
					clone.transform.localScale = new Vector3 (1f, 1f, 1f);
					clone.transform.localRotation = Quaternion.identity;
					clone.tag = "cha";
					Color c = clone0.GetComponent <SpriteMeshInstance> ().color;
					// The face copies the body's tint but starts at alpha 0, so the fade brings it
					// in without a colour jump.
					clone.GetComponent <SpriteRenderer> ().color = new Color (c.r, c.g, c.b, 0);
					clone.GetComponent <SpriteRenderer> ().sprite = faceimg [name0 + "face" + facenum];
					clone.name = "tempface";
					StartCoroutine (spriteFadeIn (clone, 0.3f, "clearface", name1, 0, 0));
				}
			} else {
				Animator an = clone0.GetComponent <Animator> ();
				if (an.GetInteger ("posenum") != posenum) {
					an.SetInteger ("posenum", posenum);
					if (!inm) {
						yield return new WaitForSeconds (0.4f);
					}
				}

				if (clone0) {
					GameObject clone = (GameObject)Instantiate (myload ("body/faceimg", typeof(GameObject)));
					string facepath = "spine/chest/neck/face";
					if (!clone0.transform.Find (facepath)) {
						facepath = "spine/spine1/chest/neck/face";
					}
					Transform face0 = clone0.transform.Find (facepath);
					// Tagging with the figure name lets showfg find and tint every part of the
					// figure by tag.
					clone.tag = name0;
					Color c = clone0.GetComponent <SpriteMeshInstance> ().color;
					clone.GetComponent <SpriteRenderer> ().color = new Color (c.r, c.g, c.b, 0);
					// Waits until an earlier change's tempface has been renamed, because clearface
					// finds the new face by that name and two at once would clash.
					while (face0.transform.Find ("tempface")) {
						yield return null;
					}
					clone.transform.SetParent (face0);
					Resources.UnloadUnusedAssets ();
					clone.transform.localPosition = new Vector3 (0f, 0f, -0.02f);
					clone.transform.localScale = new Vector3 (1f, 1f, 1f);
					clone.transform.localRotation = Quaternion.identity;
					clone.GetComponent <SpriteRenderer> ().sprite = (Sprite)myload ("fg/" + name0 + "_face" + facenum, typeof(Sprite));
					clone.name = "tempface";
					StartCoroutine (spriteFadeIn (clone, 0.3f, "clearface", name1, 0, 0));
				}
			}
		}
	}
	
	/// <summary>
	/// Finishes a face change on the figure named name0: it drops the old faceimg, promotes
	/// tempface to faceimg and moves it back to z 0. creatdone is set before any check, so a
	/// waiting showfg is released even when the figure is gone.
	/// </summary>
	private void clearface (string name0)
	{
		mylog ("clearface");
		creatdone = true;
		GameObject fg0 = GameObject.Find (name0);
		if (!fg0) {
			return;
		}
		GameObject face0 = null;
		// The rig layout is told apart by which bones exist, matching the three face paths used by
		// changeface and changefaced.
		if (fg0.transform.Find ("spine") && fg0.transform.Find ("spine/chest")) {
			face0 = fg0.transform.Find ("spine/chest/neck/face").gameObject;
		} else if (fg0.transform.Find ("spine/spine1")) {
			face0 = fg0.transform.Find ("spine/spine1/chest/neck/face").gameObject;
		} else {
			face0 = fg0.transform.Find ("spine0/spine1/spine2/neck/face").gameObject;
		}
		Destroy (face0.transform.Find ("faceimg").gameObject);
		GameObject clone = face0.transform.Find ("tempface").gameObject;
		clone.name = "faceimg";
		clone.transform.localPosition = new Vector3 (0f, 0f, 0);
	}
	
	/// <summary>
	/// Places the figure described by elm at a position (l, c, r, j or jj; default c) with face n
	/// (default 0). One of four entrances is chosen by page and move, then the face is set through
	/// changeface, and the caller resumes once clearface has run.
	/// </summary>
	private IEnumerator showfg (Dictionary <string, string> elm, string func = "")
	{
		mylog ("showfg_" + elm["storage"]);
		int nn = 0;
		if (func == "readscript") {
			nn = scriptnum;
		}
		if (!elm.ContainsKey ("n")) {
			elm ["n"] = "0";
		}
		if (!elm.ContainsKey ("pos")) {
			elm ["pos"] = "c";
		}
		// For "cha" entries the key combines storage with tf["tempnum"]; a one-picture character
		// swaps in its picture name.
		string cha = elm["storage"] + tf["tempnum"];
		if (sf [cha + "_is1pic"] == "1") {
			elm ["storage"] = sf [cha + "_pic"];
		}
		string storage = elm ["storage"];
		// Variant names share their base figure's tuning. For example, "fg_zkh" still loads the
		// prefab fg/fg_zkh, but its height comes from af["fgy_fg_zk"], and fgstorage and the tag
		// lookups use "fg_zk".
		if (elm ["storage"] == "fg_c1h") {
			storage = "fg_c1";
		} else if (elm ["storage"] == "fg_zkh") {
			storage = "fg_zk";
		} else if (elm ["storage"] == "fg_hxh") {
			storage = "fg_hx";
		} else if (elm["storage"].Length > 7 && elm["storage"].Substring(0,7) == "fg_poet") {
			storage = "fg_poet";
		} else if (elm ["storage"] == "fg_lu1") {
			storage = "fg_lu";
		} 
		GameObject clone;
		float y;
		if (elm ["storage"].Substring (0, 3) == "cha") {
			clone = getcha (cha);
			y = strtonumf (sf [cha + "_height"]);
		} else {
			GameObject tclone0 = myload ("fg/" + elm ["storage"], typeof(GameObject)) as GameObject;
			// A missing prefab still resumes the caller, so the script does not stall, and
			// fgstorage is left unchanged.
			if (!tclone0) {
				if (func != string.Empty) {
					if (func == "readscript") {
						readscript (nn);
					} else {
						SendMessage (func);
					}
				}
				yield break;
			}else{
				clone = Instantiate (tclone0, new Vector3 (0, 0, 0), Quaternion.identity);
				y = strtonumf (af ["fgy_" + storage]);
			}
		}
		fgstorage [elm ["pos"]] = storage;
		// Every figure sits 0.6 lower, and 0.2 lower again on screens at least twice as wide as
		// tall.
		y -= 0.6f;
		if (Camera.main.aspect >= 2) {
			y -= 0.2f;
		}
		
		clone.transform.SetParent (this.transform);
		float size = 1;
		// Close-up positions j and jj enlarge the figure 1.5 or 1.8 times. Their y becomes -4.7,
		// or a per-figure value from af for names starting with "fg".
		if (elm ["pos"] == "j") {
			size *= 1.5f;
			y = -4.7f;
			if (elm ["storage"].Substring (0, 2) == "fg") {
				y = strtonumf (af ["fgj_" + storage]);
			}
		}
		if (elm ["pos"] == "jj") {
			size *= 1.8f;
			y = -4.7f;
			if (elm ["storage"].Substring (0, 2) == "fg") {
				y = strtonumf (af ["fgjj_" + storage]);
			}
		}
		float dz = cz;
		if (elm ["pos"] == "l") {
			dz = lz;
		}
		if (elm ["pos"] == "r") {
			dz = rz;
		}

		clone.transform.localScale = new Vector3 (size, size, 1f);
		string times = sf ["time"];
		if (sf ["onmiao"] == "2") {
			times = sf ["miao_time"];
		}
		// When the time setting is "3", every object tagged with this figure's name is tinted a
		// cool grey.
		if (times == "3" ){
			GameObject[] fgs = GameObject.FindGameObjectsWithTag (storage);
			for (int i = 0; i < fgs.Length; i++) {
				if (fgs [i] && fgs [i].GetComponent <SpriteMeshInstance> ()) {
					fgs [i].GetComponent <SpriteMeshInstance> ().color = new Color (0.75f, 0.75f, 0.8f);
				} else if (fgs [i] && fgs [i].GetComponent <SpriteRenderer> ()) {
					fgs [i].GetComponent <SpriteRenderer> ().color = new Color (0.75f, 0.75f, 0.8f);
				}
			}
		}
		
		Resources.UnloadUnusedAssets ();
		string pos = elm ["pos"];
		float x = 0f;
		if (pos == "l") {
			x = lx;
		}
		if (pos == "r" ) {
			x = rx;
		}
		clone.name = "fg_" + pos;
		// The figure is named and recorded in fgstorage first so that changefaced can find it and
		// set the starting face before the entrance.
		changefaced (elm ["pos"], elm ["n"]);
		if (elm ["page"] == "back") {
			// A back page covers the screen with showblack. showblack is not given func, so this
			// coroutine still resumes the caller itself at the end.
			StartCoroutine (showblack ());
			yield return null;
			if (clone) {
				clone.transform.localPosition = new Vector3 (x, y, dz);
			}
			yield return null;
		} else if (elm ["move"] != "1" || pos == "c") {
			// A centre figure has no side to slide in from, so it cross-fades as without move.
			// Waits for an earlier cross-fade to finish, since only one tempbgbg is handled at a
			// time.
			while (GameObject.Find ("bg").transform.Find ("tempbgbg")) {
				yield return null;
			}
			// The figure waits at z 2 and the copy at z 3 while the original bgbg fades over 0.8
			// seconds. The copy then takes the original's place and name, leaving the background
			// as it was and the figure at its own depth.
			clone.transform.localPosition = new Vector3 (x, y, 2f);
			GameObject tempbgbg = Instantiate (GameObject.Find ("bg").transform.Find ("bgbg").gameObject);
			tempbgbg.transform.SetParent (GameObject.Find ("bg").transform);
			tempbgbg.transform.localPosition = new Vector3 (0, 0, 3f);
			tempbgbg.transform.localScale = new Vector3 (2f, 2, 1f);
			tempbgbg.name = "tempbgbg";
			SpriteRenderer s1 = GameObject.Find ("bg").transform.Find ("bgbg").gameObject.GetComponent <SpriteRenderer> ();
			float alpha = 1;
			while (alpha > 0) {        
				alpha -= Time.deltaTime / 0.8f;
				if (alpha < 0) {
					alpha = 0;
				}
				s1.color = new Color (1f, 1f, 1f, alpha);
				yield return null;
			}
			Destroy (GameObject.Find ("bg").transform.Find ("bgbg").gameObject);
			yield return null;
			clone.transform.localPosition = new Vector3 (x, y, dz);
			tempbgbg.transform.localPosition = new Vector3 (0f, 0f, 0);
			tempbgbg.name = "bgbg";
		} else if (elm ["pos"] == "l") {
			// Entering from the left pushes any centre figure to the right: it is renamed fg_r at
			// once, and its fgstorage entry moves to r after the slide.
			float dz1 = rz;
			GameObject clone1 = null;
			if (fgstorage.ContainsKey ("c")) {
				clone1 = GameObject.Find ("fg_c");
				clone1.name = "fg_r";
			}
			float time = 0.8f;
			float nx = lx + 16f;
			if (clone) {
				clone.transform.localPosition = new Vector3 (-16f, y, dz);
				x = clone.transform.localPosition.x;
				float tx = Time.deltaTime / time * nx;
				// The slide runs for a frame count fixed from the first frame's deltaTime. For
				// example, lx of -4 gives nx 12; at 0.02 seconds per frame that is 40 frames of
				// 0.3 each, ending at -4 only if the frame time stays steady.
				int tt = (int)(time / Time.deltaTime);
				for (int i = 0; i < tt; i++) {
					if (clone) {
						float dx = clone.transform.localPosition.x + tx;
						clone.transform.localPosition = new Vector3 (dx, y, dz);
						if (clone1 != null) {
							// The centre figure moves rx times the same per-frame fraction, so
							// over the slide it travels about rx from the centre.
							float u = clone1.transform.localPosition.x + Time.deltaTime / time * rx;
							clone1.transform.localPosition = new Vector3 (u, clone1.transform.localPosition.y, dz1);
						}
						yield return null;
					}
				}

			}
			if (clone1 != null) {
				fgstorage ["r"] = fgstorage ["c"];
				fgstorage.Remove ("c");
			}
		} else {
			// Any other position with move slides in from x 16 toward rx and pushes a centre
			// figure to the left as fg_l.
			float dz1 = lz;
			GameObject clone1 = null;
			if (fgstorage.ContainsKey ("c")) {
				clone1 = GameObject.Find ("fg_c");
				clone1.name = "fg_l";
			}
			if (clone) {
				clone.transform.localPosition = new Vector3 (16f, y, dz);
				float time = 0.8f;
				float nx = rx - 16f;
				x = clone.transform.localPosition.x;
				// Unlike the left slide, this loop is time-based: it stops once x reaches 16 + nx,
				// which is rx, so the last step may pass that point slightly.
				while (clone && clone.transform.localPosition.x > x + nx) {
					float dx = clone.transform.localPosition.x + Time.deltaTime / time * nx;
					clone.transform.localPosition = new Vector3 (dx, y, dz);
					if (clone1 != null) {
						float u = clone1.transform.localPosition.x + Time.deltaTime / time * -rx;
						clone1.transform.localPosition = new Vector3 (u, clone1.transform.localPosition.y, dz1);
					}
					yield return null;
				}
			}
			if (clone1 != null) {
				fgstorage ["l"] = fgstorage ["c"];
				fgstorage.Remove ("c");
			}
		}
		// creatdone is cleared before changeface starts and set again by clearface, so this loop
		// waits for the face cross-fade to finish; inm is true, which skips changeface's pose
		// wait.
		creatdone = false;
		StartCoroutine (changeface (elm ["pos"], elm ["n"], true));
		while (!creatdone) {
			yield return null;
		}
		if (func != string.Empty) {
			if (func == "readscript") {
				readscript (nn);
			} else {
				SendMessage (func);
			}
		}
	}
}
