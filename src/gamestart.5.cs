/*
 * Handles the on-screen parts of scripted scenes. It removes, slides and moves standing sprites
 * whose slot letters (l, r, c, j, jj) are keyed in fgstorage, and crossfades the background. It
 * also opens and closes the talk window, sets the name plate and the face portrait, and pages long
 * message text. Most steps run as coroutines or timed callbacks and then hand control back: either
 * by calling readscript with a script index, or by passing a method name such as "readscript",
 * "showname" or "chp" to a helper that calls it when its fade or wait ends. chtext collects text
 * from showch and chr, chp shows as much as fits, and cuttext holds the rest until endp pages on.
 * The name and text methods Find "ui_talk", so showtalk must have built it first.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;
using System;
using Newtonsoft.Json;
using System.Security.Cryptography;
using System.Linq;

public partial class gamestart : MonoBehaviour
{
    /// <summary>
    /// 删除角色1
    /// elm pos tar move
    /// </summary>
    /// <param name="elm"></param>
    /// <param name="func"></param>
    /// <returns></returns>
    IEnumerator disfg(Dictionary<string, string> elm, string  func="")
    {
        mylog("disfg");
        // nn stays 0 unless the caller asked for "readscript"; then scriptnum is captured now, so
        // the resume after the fade uses the index from when the removal began, even if scriptnum
        // changes meanwhile.
        int nn=0;
        if (func=="readscript") {
            nn = scriptnum;
        }
        // Without a "bg" object nothing is removed and control goes straight to the callback at
        // the end.
        if (GameObject.Find("bg"))
        {
            if (elm["move"]!="1")
            {
                // Setting the background to z 3 and the removed sprites to z 2.5 puts both at a
                // larger z than the cloned background, which is placed at z 0 below, so the clone
                // can fade in over them.
                Vector3 v1=GameObject.Find("bg").transform.Find("bgbg").localPosition;
                GameObject.Find("bg").transform.Find("bgbg").localPosition=new Vector3(v1.x,v1.y,3);

                if (elm["pos"]=="a")
                {
                    // "a" removes every slot, so the whole slot map is emptied rather than
                    // removing keys one by one.
                    fgstorage.Clear();
                    if (GameObject.Find("fg_c"))
                    {
                        v1 = GameObject.Find("fg_c").transform.localPosition;
                        GameObject.Find("fg_c").transform.localPosition = new Vector3(v1.x, v1.y, 2.5f);
                    }
                    if (GameObject.Find("fg_l"))
                    {
                        v1 = GameObject.Find("fg_l").transform.localPosition;
                        GameObject.Find("fg_l").transform.localPosition = new Vector3(v1.x, v1.y, 2.5f);
                    }
            
                    if (GameObject.Find("fg_r"))
                    {
                        v1 = GameObject.Find("fg_r").transform.localPosition;
                        GameObject.Find("fg_r").transform.localPosition = new Vector3(v1.x, v1.y, 2.5f);
                    }
            
                    if (GameObject.Find("fg_j"))
                    {
                        v1 = GameObject.Find("fg_j").transform.localPosition;
                        GameObject.Find("fg_j").transform.localPosition = new Vector3(v1.x, v1.y, 2.5f);
                    }
            
                    if (GameObject.Find("fg_jj"))
                    {
                        v1 = GameObject.Find("fg_jj").transform.localPosition;
                        GameObject.Find("fg_jj").transform.localPosition = new Vector3(v1.x, v1.y, 2.5f);
                    }
                }
                else
                {
                    if (GameObject.Find("fg_"+elm["pos"]))
                    {
                        fgstorage.Remove(elm["pos"]);
                        v1 = GameObject.Find("fg_"+elm["pos"]).transform.localPosition;
                        GameObject.Find("fg_"+elm["pos"]).transform.localPosition = new Vector3(v1.x, v1.y, 2.5f);
                    }    
                }
                
                // Another transition may still own a "tempbgbg" clone; waiting frame by frame
                // until it is gone keeps two clones from sharing the name.
                while (GameObject.Find("bg").transform.Find("tempbgbg")) {
                    yield return null;
                }
                // The copy of the current background becomes the new background once it has faded
                // in over the sprites that are leaving.
                GameObject clone1 = Instantiate(GameObject.Find("bg").transform.Find("bgbg").gameObject);
                clone1.transform.SetParent(GameObject.Find("bg").transform);
                clone1.transform.localPosition=new Vector3(0,0,0);
                clone1.transform.localScale=new Vector3(2,2,1);
                clone1.name="tempbgbg";
                SpriteRenderer sp1=clone1.GetComponent<SpriteRenderer>();
                sp1.color=new Color(1,1,1,0);
                // alpha gains deltaTime/0.8 each frame and is clamped at 1, so the fade takes
                // about 0.8 s; at 60 fps each frame adds about 0.021, which is roughly 48 frames.
                float alpha=0;
                while (alpha < 1) {
                    alpha += Time.deltaTime / 0.8f;
                    if(alpha > 1){
                        alpha = 1;
                    }
                    sp1.color = new Color(1, 1, 1, alpha);
                    yield return null;
                }
                
                
                // The clone is now fully opaque, so the sprites can be destroyed without a visible
                // pop.
                if (elm["pos"]=="a")
                {
                   
                    if (GameObject.Find("fg_c"))
                    {
                        Destroy(GameObject.Find("fg_c"));
                    }
            
                    if (GameObject.Find("fg_l"))
                    {
                        Destroy(GameObject.Find("fg_l"));
                    }
            
                    if (GameObject.Find("fg_r"))
                    {
                        Destroy(GameObject.Find("fg_r"));
                    }
            
                    if (GameObject.Find("fg_j"))
                    {
                        Destroy(GameObject.Find("fg_j"));
                    }
            
                    if (GameObject.Find("fg_jj"))
                    {
                        Destroy(GameObject.Find("fg_jj"));
                    }    
                }
                else
                {
                    if (GameObject.Find("fg_"+elm["pos"]))
                    {
                        Destroy(GameObject.Find("fg_"+elm["pos"]));
                    }    
                }
                
                // Destroy only takes effect at the end of the frame, so the code yields once
                // before renaming the clone; otherwise two objects named "bgbg" would exist and
                // Find could return the old one.
                Destroy(GameObject.Find("bg").transform.Find("bgbg").gameObject);
                yield return null;
                clone1.name="bgbg";
                clone1.transform.localPosition=new Vector3(0,0,0);
                
                
            }
            else //如果move="1"
            {
                // With move "1" the sprite slides off screen instead of being covered. For "l", a
                // sprite in "r" slides toward the middle and takes slot "c". Any other pos makes
                // "fg_r" leave, and a sprite in "l" slides toward the middle.
                fgstorage.Remove(elm["pos"]);
                if (elm["pos"]=="l")
                {
                    GameObject clone1=null;
                    // The partner is renamed to "fg_c" before the slide starts, so the later Find
                    // and Destroy of "fg_" plus the removed slot cannot pick it up.
                    if (fgstorage.ContainsKey("r"))
                    {
                        clone1 = GameObject.Find("fg_r");
                        clone1.name="fg_c";
                    }
                    GameObject clone = GameObject.Find("fg_l");
                    if (clone)
                    {
                        float time = 0.8f;
                        // nx is the total x change for the leaving sprite, and the loop below only
                        // runs while it is negative. The sprite moves nx per 0.8 s, and the
                        // partner moves lx per 0.8 s over the same frames.
                        float nx = rx-16;
                        
                        float y = clone.transform.localPosition.y;
                        float x = clone.transform.localPosition.x;
                        // The loop stops once the sprite has moved nx past its start x, or as soon
                        // as it is destroyed elsewhere, since a destroyed Unity object tests
                        // false.
                        while (clone && clone.transform.localPosition.x > x + nx)
                        {
                            float dx = clone.transform.localPosition.x + Time.deltaTime / time  * nx;
                            clone.transform.localPosition = new Vector3(dx, y, cz);
                            if (clone1 != null)
                            {
                                float dx1 = clone1.transform.localPosition.x + Time.deltaTime / time  * lx;
                                clone1.transform.localPosition = new Vector3(dx1, clone1.transform.localPosition.y, cz);    
                            }
                            yield return null;   
                        }
                        
                        // The partner's slot entry is moved to "c" only after the slide, matching
                        // the rename done at the start.
                        if (clone1 != null)
                        {
                            fgstorage["c"] = fgstorage["r"];
                            fgstorage.Remove("r");
                        }
                        
                    }    
                }
                else
                {
                    GameObject clone1=null;
                    if (fgstorage.ContainsKey("l"))
                    {
                        clone1 = GameObject.Find("fg_l");
                        clone1.name="fg_c";
                    }
                    GameObject clone = GameObject.Find("fg_r");
                    if (clone)
                    {
                        // The right-hand slide is quicker, at 0.5 s. nx = 16 - rx must be positive
                        // for the loop to run, and the partner moves rx per 0.5 s.
                        float time = 0.5f;
                        float nx = 16-rx;
                        float x = clone.transform.localPosition.x;
                        float y = clone.transform.localPosition.y;
                        while (clone && clone.transform.localPosition.x < x + nx)
                        {
                            float dx = clone.transform.localPosition.x + Time.deltaTime / time  * nx;
                            clone.transform.localPosition = new Vector3(dx, y, cz);
                            if (clone1 != null)
                            {
                                float dx1 = clone1.transform.localPosition.x + Time.deltaTime / time  * rx;
                                clone1.transform.localPosition = new Vector3(dx1, clone1.transform.localPosition.y, cz);    
                            }
                            yield return null;   
                        }
                        if (clone1 != null)
                        {
                            fgstorage["c"] = fgstorage["l"];
                            fgstorage.Remove("l");
                            
                        }

                    }
                    
                }
                // Removes the sprite that slid off, found by its unchanged slot name.
                Destroy(GameObject.Find("fg_"+elm["pos"]));
            }
            
        }

        // An empty func means no resume. "readscript" resumes at the captured index, and any other
        // name is invoked through Unity's SendMessage on this object.
        if (func!=string.Empty) {
            if (func=="readscript") {
                readscript(nn);
            }
            else
            {
                SendMessage(func);    
            }
            
        }   
    }
    
    /// <summary>
    /// 移动立绘
    /// elm tar pos
    /// </summary>
    /// <param name="elm"></param>
    /// <param name="func"></param>
    /// <returns></returns>
    IEnumerator movefg(Dictionary<string, string> elm, string  func="")
    {
        bool b1 = false;
        // As in disfg, the script index is captured up front so the resume ignores later changes
        // to scriptnum.
        int nn=0;
        if (func=="readscript") {
            nn = scriptnum;
        }
        if (GameObject.Find("fg_"+elm["pos"]))
        {
            GameObject g1 = GameObject.Find("fg_"+elm["pos"]);
            float x = g1.transform.localPosition.x;
            float y = g1.transform.localPosition.y;
            float x1 = 0;
            // Target "l", "r" or "c" maps to the slot x values lx, rx or 0. Any other text is read
            // as a raw x through strtonumf, and b1 marks that no slot rename should follow.
            if (elm["tar"] == "l")
            {
                x1 = lx;
            }
            else if (elm["tar"] == "r")
            {
                x1 = rx;
            }
            else if (elm["tar"] == "c")
            {
                x1 = 0;
            }
            else
            {
                b1 = true;
                x1 = strtonumf(elm["tar"]);
            }

            // w is the signed distance, and x moves w/0.8 per second, so the move lasts about 0.8
            // s in either direction. For example, x = -4 and x1 = 4 give w = 8, about 0.13 per
            // frame at 60 fps. The sprite is held at z -1 while it moves.
            float w = x1 - x;
            if (x < x1)
            {
                while(x < x1){
                    x += Time.deltaTime * w / 0.8f;
                    if(x >= x1){
                        x = x1;
                    }
                    g1.transform.localPosition = new Vector3(x, y, -1);
                    yield return null;
                }
            }

            if (x > x1)
            {
                while(x > x1){
                    x += Time.deltaTime * w / 0.8f;
                    if(x <= x1){
                        x = x1;
                    }
                    g1.transform.localPosition = new Vector3(x, y, -1);
                    yield return null;
                }    
            }

            // Only moves to a named slot update fgstorage and rename the object to "fg_" plus the
            // target, so later Find calls by slot reach it. A raw x target keeps the old slot
            // name.
            if (!b1)
            {
                fgstorage[elm["tar"]] = fgstorage[elm["pos"]];
                fgstorage.Remove(elm["pos"]);
                g1.name="fg_"+elm["tar"];
            }

        }
        else
        {
            // With no sprite in that slot, one frame passes and the callback still runs, so the
            // script continues.
            yield return null;
        }

        if (func!=string.Empty) {
            if (func=="readscript") {
                readscript(nn);
            }
            else
            {
                SendMessage(func);    
            }
            
        }   
    }
    
    /// <summary>
    /// 文章前 显示立绘
    /// </summary>
    /// <param name="num"></param>
    private void showeitem(string num)
    {
        mylog("showeitem"+num);
        // Shows an item image at z -15 on a copy of the "fg/faceimg" prefab. Three callbacks
        // follow: a 0.3 s fade in, showeitem0 waits 1 s, and showeitem1 fades it out over 0.3 s
        // and then resumes the script.
        GameObject clone=(GameObject)Instantiate(myload("fg/faceimg",typeof(GameObject)));
        clone.transform.SetParent(transform);
        Resources.UnloadUnusedAssets();
        clone.transform.localPosition=new Vector3(0,0,-15);
        clone.transform.localScale=new Vector3(2,2,2);
        clone.transform.localRotation=Quaternion.identity;
        clone.GetComponent<SpriteRenderer>().sprite=(Sprite)myload("ui/e_item"+num,typeof(Sprite));
        clone.name="ui_eitem";
        StartCoroutine(spriteFadeIn(clone,0.3f,"showeitem0")); 
    }
    
    private void showeitem0()
    {
       StartCoroutine(waittime0(1f,"showeitem1")); 
    }
    
    private void showeitem1()
    {
       StartCoroutine(spriteFadeOut(GameObject.Find("ui_eitem"),0.3f,"readscript")); 
    }
    
    /// <summary>
    /// 加载文章窗口
    /// </summary>
    /// <param name="skip"></param>
    private void showtalk(string skip="")
    {
        // Any existing talk window is destroyed first, so only one "ui_talk" exists for the Find
        // calls in the other methods.
        if (GameObject.Find("ui_talk"))
        {
            Destroy(GameObject.Find("ui_talk"));
        }
        GameObject clone = Instantiate((GameObject)myload("ui/ui_talk",typeof(GameObject))) as GameObject;
        clone.transform.SetParent(myui.transform);
        Resources.UnloadUnusedAssets();
        // Zeroing both offsets stretches the window to fill its parent rect.
        RectTransform myrect0=clone.GetComponent<RectTransform>();
        myrect0.anchoredPosition=new Vector3(0,0,0);
        myrect0.offsetMax=new Vector2(0,0);
        myrect0.offsetMin=new Vector2(0,0);
        clone.transform.localPosition=new Vector3(0,0,0);
        clone.transform.localScale=new Vector3(1,1,1);
        clone.name="ui_talk";
        // The skip button is shown only when a jump label is given and gskip is set. Clicking it
        // removes the page-tap overlay and jumps to that label, so a pending endp cannot also
        // fire.
        if (skip!=string.Empty && gskip)
        {
            settext(clone.transform.Find("skip/Text").gameObject.GetComponent<Text>(), af["ui_skip"]);
            Button but1=clone.transform.Find("skip").gameObject.GetComponent<Button>();
            but1.onClick.RemoveAllListeners();
            but1.onClick.AddListener(() =>
            {
                playse1("page","0");
                Destroy(GameObject.Find("screentouch"));
                jumpscript(skip);
            });
            
            StartCoroutine(FadeIn(clone.transform.Find("skip").gameObject,0.2f)); 
        }
        else
        {
            clone.transform.Find("skip").gameObject.SetActive(false);
        }

        // After a 0.2 s delay the script resumes, which gives the window time to appear.
        StartCoroutine(waittime0(0.2f,"readscript"));
        
        
    }
    
    private void distalk()
    {
        // The text buffer is cleared so the next window starts with no leftover text.
        chtext = string.Empty;
        Animator an = GameObject.Find("ui_talk").transform.Find("image").GetComponent<Animator>();
        an.SetBool("show", false);
        // The window's hide animation gets 0.3 s before distalk0 destroys it and resumes the
        // script. The face, name and skip fades run alongside it.
        StartCoroutine(waittime0(0.3f,"distalk0")); 
        if (GameObject.Find("ui_face"))
        {
            StartCoroutine(disface());
        }

        if (GameObject.Find("ui_talk").transform.Find("name").gameObject.GetComponent<CanvasGroup>().alpha>0)
        {
            // false stops disname from resuming the script, because distalk0 already does so.
            disname(false);       
        }

        if (GameObject.Find("ui_talk").transform.Find("skip").gameObject.active)
        {
            StartCoroutine(FadeOut(GameObject.Find("ui_talk").transform.Find("skip").gameObject, 0.2f, string.Empty, 0, 0, true));    
        }
        
    }
    
    private void distalk0()
    {
        // scriptnum is read at this point, after the delay, not when distalk was called.
        Destroy(GameObject.Find("ui_talk"));
        readscript(scriptnum);
    }
    
    private void showname(Dictionary<string, string> elm)
    {
        string vname=elm["name"];
        if (vname=="cha") {
            vname=sf["cha"+tf["tempnum"]+"_name"];
        }
        // A missing face index defaults to "0". elm is changed in place, so the call made again
        // through the FadeOut callback sees the same value.
        if (!elm.ContainsKey("n")) {
            elm["n"]="0";
        }
        
        GameObject g = GameObject.Find("ui_talk").transform.Find("name").gameObject;
   
        // The raw name is checked against the heroine's: she gets the face portrait instead of a
        // name plate, and the plate's fade-out resumes the script.
        if (elm["name"]==af["heroine"]) {
            StartCoroutine(FadeOut(g, 0.3f,"readscript",0,0,false));
            StartCoroutine(showface(elm["n"])); 
        }
        else
        {
            StartCoroutine(disface());
            if (g.GetComponent<CanvasGroup>().alpha==0)
            {
                settext(g.transform.Find("Text0").gameObject.GetComponent<Text>(), vname);
                StartCoroutine(FadeIn(g, 0.3f,"readscript"));
            }
            else
            {
                // If a different name is shown, the plate fades out and showname runs again with
                // the same elm. That second pass sets the new text and does the highlighting, so
                // this pass returns early.
                if(g.transform.Find("Text0").gameObject.GetComponent<Text>().text != vname)
                {
                    StartCoroutine(FadeOut(g, 0.3f,"showname",0,0,false,elm));    
                    return;
                }
                else
                {
                readscript(scriptnum);    
                }
            }
        }
        
        
        // Each filled slot is checked: a sprite whose id matches fgtalk for the speaker gets the
        // face change, fgFadeWhite and z -4. The others get fgFadeBlack and their slot's usual z
        // (rz, lz or cz).
        if (fgstorage.ContainsKey("r"))
        {
            if (fgtalk.ContainsKey(vname) && fgstorage["r"]==fgtalk[vname])
            {
                StartCoroutine(changeface("r",elm["n"]));
                StartCoroutine(fgFadeWhite(fgstorage["r"],0.3f));
                Vector3 v2=GameObject.Find("fg_r").transform.localPosition;
               GameObject.Find("fg_r").transform.localPosition=new Vector3(v2.x,v2.y,-4);
            }
            else
            {
                StartCoroutine(fgFadeBlack(fgstorage["r"],0.3f));
                Vector3 v2=GameObject.Find("fg_r").transform.localPosition;
                GameObject.Find("fg_r").transform.localPosition=new Vector3(v2.x,v2.y,rz);
            }
        }

        if (fgstorage.ContainsKey("l"))
        {
            if (fgtalk.ContainsKey(vname) && fgstorage["l"]==fgtalk[vname])
            {
                StartCoroutine(changeface("l",elm["n"]));
                StartCoroutine(fgFadeWhite(fgstorage["l"],0.3f));
                Vector3 v2=GameObject.Find("fg_l").transform.localPosition;
                GameObject.Find("fg_l").transform.localPosition=new Vector3(v2.x,v2.y,-4);
            }
            else
            {
                StartCoroutine(fgFadeBlack(fgstorage["l"],0.3f));
                Vector3 v2=GameObject.Find("fg_l").transform.localPosition;
                GameObject.Find("fg_l").transform.localPosition=new Vector3(v2.x,v2.y,lz);
            }
        }
        if (fgstorage.ContainsKey("c"))
        {
            if (fgtalk.ContainsKey(vname) && fgstorage["c"]==fgtalk[vname])
            {
                StartCoroutine(changeface("c",elm["n"]));
                StartCoroutine(fgFadeWhite(fgstorage["c"],0.3f));
                Vector3 v2=GameObject.Find("fg_c").transform.localPosition;
                GameObject.Find("fg_c").transform.localPosition=new Vector3(v2.x,v2.y,-4);
            }
            else
            {
                StartCoroutine(fgFadeBlack(fgstorage["c"],0.3f));
                Vector3 v2=GameObject.Find("fg_c").transform.localPosition;
                GameObject.Find("fg_c").transform.localPosition=new Vector3(v2.x,v2.y,cz);
            }
        }
        
        // Slots "j" and "jj" get the same face and fade handling, but their z is left unchanged.
        if (fgstorage.ContainsKey("j"))
        {

            if (fgtalk.ContainsKey(vname) && fgstorage["j"]==fgtalk[vname])
            {
                StartCoroutine(changeface("j",elm["n"]));
                StartCoroutine(fgFadeWhite(fgstorage["j"],0.3f));
                
            }
            else
            {
                StartCoroutine(fgFadeBlack(fgstorage["j"],0.3f));
            }
        }
        if (fgstorage.ContainsKey("jj"))
        {

            if (fgtalk.ContainsKey(vname) && fgstorage["jj"]==fgtalk[vname])
            {
                StartCoroutine(changeface("jj",elm["n"]));
                StartCoroutine(fgFadeWhite(fgstorage["jj"],0.3f));
            
            }
            else
            {
                StartCoroutine(fgFadeBlack(fgstorage["jj"],0.3f));
            }
        }
        
    }
    private void changeface(Dictionary<string, string> elm)
    {
        // Passes the position and face index from the script element to the coroutine overload of
        // the same name.
        StartCoroutine(changeface(elm["pos"],elm["n"]));    
    }

    private void showname0(Dictionary<string, string> elm)
    {
        string vname=elm["name"];
        if (vname=="cha") {
            vname=sf["cha"+tf["tempnum"]+"_name"];
        }
        GameObject g = GameObject.Find("ui_talk").transform.Find("name").gameObject;
        // Same name-plate logic as showname without the portrait or sprite highlighting. Here any
        // alpha below 1 counts as hidden, so a plate that is still fading in is simply rewritten
        // and faded in again.
        if(g.GetComponent<CanvasGroup>().alpha < 1)
        {
            settext(g.transform.Find("Text0").gameObject.GetComponent<Text>(), vname);
            StartCoroutine(FadeIn(g, 0.3f,"readscript"));    
        }
        else
        {
            if(g.transform.Find("Text0").gameObject.GetComponent<Text>().text != vname)
            {
            StartCoroutine(FadeOut(g, 0.3f,"showname0",0,0,false,elm));    
            }
            else
            {
            readscript(scriptnum);    
            }
        }
    }
    
    private void disname(bool read=true)
    {
        mylog("disname");
        GameObject g = GameObject.Find("ui_talk").transform.Find("name").gameObject;
        // The plate fades only if it is visible, and the empty callback means the fade resumes
        // nothing.
        if(g.GetComponent<CanvasGroup>().alpha > 0)
        {
            StartCoroutine(FadeOut(g, 0.3f,"",0,0,false));
        }

        if (GameObject.Find("ui_face")) {
            StartCoroutine(disface()); 
        }

        // read defaults to true. distalk passes false because it resumes the script itself.
        if (read)
        {
            readscript(scriptnum);    
        }
    }
    
    IEnumerator changeface0(string nums)
    {
        mylog("changeface0");
        int facenum=strtonum(nums);
        
        // af["p_face_c13"] holds a JSON integer list indexed by face number that gives the
        // animator pose. A face number past its end uses pose 0.
        List<int> i1 = JsonConvert.DeserializeObject<List<int>>(af["p_face_c13"]);
        int posenum = 0;
        if (facenum < i1.Count)
        {
            posenum = i1[facenum];
        }

        GameObject clone0=GameObject.Find("ui_face");
        if (clone0)
        {

            Animator an=clone0.GetComponent<Animator>();
            int pn1 = an.GetInteger("posenum");
            // The 0.3 s wait runs only when the pose actually changes, which lets the animator
            // switch before the new face is laid over it.
            if (pn1!=posenum)
            {
                an.SetInteger("posenum",posenum);
                yield return new WaitForSeconds(0.3f); 
            }
        }
        // The portrait is checked again because it may have been destroyed during the wait, and a
        // destroyed object tests false.
        if (clone0)
        {
           
            GameObject clone=(GameObject)Instantiate(myload("fg/ui_faceimg",typeof(GameObject)));
            GameObject g = clone0.transform.Find("spine/neck/face").gameObject;
            clone.transform.SetParent(g.transform);
            Resources.UnloadUnusedAssets();
            // The new face sits at z -0.01, just in front of the current "faceimg", so fading it
            // in covers the old one.
            clone.transform.localPosition=new Vector3(0,0,-0.01f);
            clone.transform.localScale=new Vector3(1,1,1);
            clone.transform.localRotation=Quaternion.identity;
            clone.GetComponent<SpriteRenderer>().sprite=(Sprite)myload("fg/face_c13_face"+facenum,typeof(Sprite));
            clone.name="tempface";  
            // When the fade ends, clearface0 swaps the layers.
            StartCoroutine(spriteFadeIn(clone,0.3f,"clearface0")); 
        }
        yield return null;
    }
    
    private void clearface0()
    {
        mylog("clearface0");
        GameObject clone0=GameObject.Find("ui_face");
        if (!clone0)
        {
            return;
        }

        GameObject g = clone0.transform.Find("spine/neck/face").gameObject;
        // Deletes the old face and promotes "tempface" to "faceimg" at z 0, so the next change
        // finds the same names again.
        Destroy(g.transform.Find("faceimg").gameObject);
        GameObject g1 = g.transform.Find("tempface").gameObject;
        g1.name="faceimg";
        g1.transform.localPosition=new Vector3(0,0,0);
    }
    
    IEnumerator showface(string nums)
    {
        mylog("showface");
        if (!GameObject.Find("ui_face")) {
            // A new portrait starts 4 units left of fx at y -4, z -40, and slides right by 3.5
            // units over about 0.3 s, stopping once it has passed fx - 0.5.
            float x = fx-4;
            GameObject clone=Instantiate((GameObject)myload("fg/face_c13",typeof(GameObject))) as GameObject;
            clone.transform.SetParent(transform);
            Resources.UnloadUnusedAssets();
            clone.transform.localPosition=new Vector3(x,-4,-40);
            clone.transform.localScale=new Vector3(1,1,1);
            clone.name="ui_face";
            float time=0.3f;
            float nx=3.5f;
            clone.transform.Find("spine/neck/face/faceimg").gameObject.GetComponent<SpriteRenderer>().sprite=(Sprite)myload("fg/face_c13_face"+nums,typeof(Sprite));
            while (clone && clone.transform.localPosition.x < x + nx)
            {
                float dx = clone.transform.localPosition.x + Time.deltaTime / time  * nx;
                clone.transform.localPosition = new Vector3(dx, -4, -40);
                yield return null;
            }    
        }
        

        // Runs for a new or an existing portrait alike, so the pose and the face crossfade always
        // follow the requested face index.
        StartCoroutine(changeface0(nums));
        
    }
    
    IEnumerator disface()
    {
        GameObject clone = GameObject.Find("ui_face");
        if (clone)
        {
            float time = 0.3f;
            float nx = -3.5f;
            float x = clone.transform.localPosition.x;
            // Mirrors the slide-in: 3.5 units left over about 0.3 s, then the portrait is
            // destroyed.
            while (clone && clone.transform.localPosition.x > x + nx)
            {
                float dx = clone.transform.localPosition.x + Time.deltaTime / time  * nx;
                clone.transform.localPosition = new Vector3(dx, -4, -40);
                yield return null;
            }
            Destroy(clone);
        }
    }
    
    
   
    private void setfriende1()
    {
        // The key is built from the current character number in tf["tempnum"].
        sf["cha"+tf["tempnum"]+"friende1"]="2";
    }

    private void showch(string text)
    {
       chtext=chtext+text;
    }

    private void chp()
    {
        mylog(chtext);
        GameObject g2 = GameObject.Find("ui_talk").transform.Find("image/Text0").gameObject;
        RectTransform rt = g2.GetComponent<RectTransform>();
        Text vght=g2.GetComponent<Text>();
        settext(vght, chtext);
        // i1 is how many characters are cut from the end of the text. i2 is the last index the
        // English search may cut at.
        int i1=1;
        int i2=0;
        if (mylanguage=="CHS/"||mylanguage=="CHZ/")
        {
            // For Chinese, the first trimmed attempt keeps 63 characters and each further pass
            // keeps one fewer. For example, 100 characters gives i1 = 37, so the first try shows
            // 63 and moves the last 37 to cuttext. A text of 64 characters or fewer starts by
            // cutting 1.
            i1 = chtext.Length - 63;
            if (i1 < 1)
                i1 = 1; 
        }
        else if (mylanguage=="EN/")
        {
            // For English, each pass cuts at the last space or punctuation mark at or before index
            // i2, which starts at 122 (or the last character) and then moves to just before the
            // previous cut, so the split falls on a word boundary. A stretch with no mark is cut
            // at i2.
            i2= Math.Min(chtext.Length - 1, 122);
        }
        // Trimming runs only while the rendered text is taller than its box. If the whole text
        // fits, cuttext is left as it was, and endp has emptied it.
        while (vght.preferredHeight > rt.rect.height)
        {
            if (mylanguage=="CHS/"||mylanguage=="CHZ/")
            {
                string str = chtext.Substring(0, chtext.Length - i1);
                cuttext =chtext.Substring(chtext.Length - i1);
                settext(vght, str);
                i1++;    
            }
            else if (mylanguage=="EN/")
            {
                string c6 = " .,-";
                char[] ch6 = c6.ToCharArray();
                int si = chtext.LastIndexOfAny(ch6, i2);
                // A result below 1 means no mark was found (-1) or the mark is the first
                // character. Then the cut falls at i2 itself, which keeps the substring non-empty.
                if (si < 1)
                    si = i2;
                string str = chtext.Substring(0, si);
                cuttext=chtext.Substring(si);
                settext(vght, str);
                i2 = si - 1;
            }
            
        }
        
        // After a 0.08 s fade in, chp1 waits for a tap.
        StartCoroutine(FadeIn(g2, 0.08f,"chp1"));
    }
    
    private void chp1()
    {
        mylog("chp1");
        // Adds a full-size "screentouch" button under the window's "sc" child. Tapping it calls
        // endp, which destroys the button so a page can only be advanced once.
        GameObject clone = (GameObject)Instantiate(myload("ui/screentouch",typeof(GameObject)));
        clone.transform.SetParent(GameObject.Find("ui_talk").transform.Find("sc"));
        Resources.UnloadUnusedAssets();
        RectTransform myrect0=clone.GetComponent<RectTransform>();
        myrect0.anchoredPosition=new Vector3(0,0,0);
        myrect0.offsetMin=new Vector2(0,0);
        myrect0.offsetMax=new Vector2(0,0);
        clone.transform.localPosition=new Vector3(1,1,1);
        clone.transform.localScale=new Vector3(1,1,1);
        clone.name="screentouch";
        Button vbut=clone.GetComponent<Button>();
        vbut.onClick.AddListener(() =>
        {
            endp();
        });
    }

    private void endp()
    {
        mylog("endp");
        string str = string.Empty;
        Destroy(GameObject.Find("screentouch"));
        // The next step is chosen before cuttext is cleared: leftover text means chp shows another
        // page, and none means the script resumes.
        if (cuttext!=string.Empty)
        {
            str = "chp";
        }
        else
        {
            str = "readscript";
        }

        // The overflow becomes the whole buffer for the next chp pass, which measures and trims it
        // again from the start.
        chtext = cuttext;
        cuttext = string.Empty;

        GameObject g = GameObject.Find("ui_talk").transform.Find("image/Text0").gameObject;

        // The current page fades out over 0.08 s before the chosen step runs.
        StartCoroutine(FadeOut(g, 0.08f,str,0,0,false));
    }
  

    
    private void chr()
    {
        // Adds a line break to the buffer, which chp then measures along with the rest of the
        // text.
        chtext=chtext+"\n";
    }


}
