/*
 * Plays fresh games through the click helpers to check the ending, the miao event mode and the
 * third mini game, reading both the screen dump and the values in gamestart.sf; the last test
 * checks mydic's change record directly. NewGame clicks through the opening to the main screen,
 * Miao builds on it to enter the event mode, and PlayUntil then answers whichever known prompt is
 * showing until a wanted mark appears. Each test reads gamestart.sf after its clicks, because that
 * is static state of the game it just drove. An entry in Loop.Errors at the end fails any of the
 * play tests.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Run;

// Jobs 20 (endings), 21 (miao mode) and 22 (mini game 3), then the rule of mydic's change record.
public class EndMiaoTests
{
    /// <summary>
    /// Touch is the talk screen's tap area; Shop is the prefix of every shop list row and is
    /// completed with a row name such as ui_itembt3.
    /// </summary>
    const string Touch = "ui_talk/sc/screentouch", Shop = "ui_shop/Image/scrollrect/content/";

    // What a player does to get on: read, pick the first answer, close the summary, talk in room 1.
    static readonly string[][] Moves = {
        new[] { Touch + " [button]", Touch }, new[] { "ui_select/Button0 [button]", "ui_select/Button0" },
        new[] { "\nscreentouch [button]", "screentouch" }, new[] { "ui_blankbt/ui_listbt0 [button]", "ui_blankbt/ui_listbt0" },
        new[] { "ui_main/ui_mainbt1 [button]", "ui_main/ui_mainbt1" }, new[] { "ui_sys/Button0/Text \"聊天\"", "ui_sys/Button0" } };

    // Plays on until the screen shows mark.
    static string PlayUntil(Host h, string mark)
    {
        // The 120-move bound makes a run that keeps finding prompts but never the mark end in the
        // exception below rather than loop forever.
        for (int i = 0; i < 120; i++) {
            string s = h.Show();
            if (s.Contains(mark)) return s;
            // The first pair whose first string appears in the dump wins, so the order of Moves
            // decides which prompt is answered when several show at once; the second string is the
            // path clicked.
            string[] m = Array.Find(Moves, x => s.Contains(x[0]));
            // With no known prompt on screen the test fails, and the whole screen dump is the
            // failure message.
            Assert.True(m != null, s);
            h.Click(m[1]);
        }
        throw new Exception("never reached " + mark);
    }

    static Host NewGame()
    {
        Host h = Run.Game();
        // This is the same opening as ShopGameTests.Room, but it stays on the main screen without
        // entering a room.
        Clicks(h, "ui_opg1/opbt0/Button", Touch, "ui_nameedit/bg/Button", Touch, "ui_yesorno/bg/Button0");
        return h;
    }

    // From the main screen's event info into the miao main screen (one ball, the three start events).
    static Host Miao()
    {
        Host h = NewGame();
        Assert.Contains("ui_eventinfo/Image2/Image1/Flames", Clicks(h, "ui_sys/Button0"));
        Assert.Contains("喵！歡迎來到喵活動。", Clicks(h, "ui_eventinfo/enterbt"));
        // Three taps pass the welcome talk and land on the miao menu, whose Button2 reads 離開.
        Assert.Contains("ui_sys1/Button2/Text \"離開\"", Clicks(h, Touch, Touch, Touch));
        Assert.Equal("2", gamestart.sf["onmiao"]);
        // ballnum at "0" after entering is the state the two miao tests build on; the second test
        // buys more balls from here.
        Assert.Equal("0", gamestart.sf["ballnum"]);
        return h;
    }


    [Fact]
    public void ending_ranks_pays_the_partner_keeps_a_ticketed_character_and_restarts()
    {
        Host h = NewGame();
        // The first ending screen PlayUntil meets is the rank screen, whose first row must name
        // the partner.
        string s = PlayUntil(h, "ui_endrank [button]");
        Assert.Contains("ui_endrank/Text1/ui_text1 \"李白\"", s);
        Assert.Contains("ui_endcha/ui_mainbt3", Clicks(h, "ui_endrank", Touch, Touch));
        Assert.Contains("得到李白的珍藏", Clicks(h, "ui_endcha/ui_mainbt1", Touch, Touch));
        Clicks(h, "ui_alert/button");
        h.Wait(15);   // the settlement: 李白's enyi x50 (rank 1) x2 (partner)
        // cha1_enyi is read after the wait, so the check holds for whatever enyi this run reached;
        // 3000 is the money before the settlement.
        Assert.Equal(3000 + int.Parse(gamestart.sf["cha1_enyi"]) * 100, int.Parse(gamestart.sf["money"]));
        Assert.Contains("結局一", h.Show());
        s = Clicks(h, Touch);   // end1.php, then the record screen without the partner
        Assert.Contains("ui_recokeep/Image/Text \"記錄券:1\"", s);
        Assert.Contains("ui_recokeep/Image/Text1 \"珍藏:2/5\"", s);
        Assert.DoesNotContain("ui_recokeep/ui_mainbt1", s);
        // Buying shop row 3 from the record screen adds a ticket, which takes 記錄券 from 1 to 2 and
        // lets ui_mainbt2 keep one more character (珍藏 2/5 to 3/5).
        s = Clicks(h, "ui_recokeep/Image/Button", Shop + "ui_itembt3", "ui_yesorno/bg/Button1", "ui_shop/backbt");
        Assert.Contains("記錄券:2", s);
        s = Clicks(h, "ui_recokeep/ui_mainbt2");
        Assert.Contains("ui_recokeep/Image/Text1 \"珍藏:3/5\"", s);
        Assert.Contains("已記錄", Clicks(h, "ui_recokeep/enterbt"));   // recokeep.php, back to the title
        // This repeats NewGame's opening, but the last yes/no is answered with Button1 instead of
        // Button0, which leads to the list of kept characters where both kept ones must appear.
        s = Clicks(h, "ui_alert/button", "ui_opg1/opbt0/Button", Touch, "ui_nameedit/bg/Button", Touch, "ui_yesorno/bg/Button1");
        Assert.Contains("ui_keepbt2/Button/Text \"李白\"", s);
        Assert.Contains("ui_keepbt3/Button/Text \"杜甫\"", s);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void miao_mode_runs_its_days_to_the_ranking_and_leaves_then_a_bought_ball_lets_it_in_again()
    {
        Host h = Miao();
        Assert.Contains("ui_info/Image/scrollrect/Text \"說明\"", Clicks(h, "ui_sys/Button4"));
        Assert.Contains("ui_fginfo/Text1/Text \"喵喵\"", Clicks(h, "ui_info/backbt", "ui_sys1/Button0"));
        string s = Clicks(h, "ui_fginfo", "ui_sys/Button3", Shop + "ui_itembt2");
        Assert.Contains("ui_itembt2/Text3 \"X1\"", s);
        // Only one purchase of row 2 has happened in miao mode at this point, and it leaves
        // miao_money at 980.
        Assert.Equal("980", gamestart.sf["miao_money"]);
        Assert.Contains("ui_itembt14 [button off]", Clicks(h, "ui_shopsys/bt4"));   // tab 4: no ball item
        s = Clicks(h, "ui_shop/backbt", "ui_sys/Button0", Touch);   // miaogotalk.php, miaoaddtime.php
        Assert.Contains("喵喵在等你喔。", s);   // the afternoon's day event
        s = PlayUntil(h, "ui_endrank [button]");   // day 2 brought the gacha and the summary
        Assert.Equal("miaoitem1", gamestart.sf["gachat"]);
        // miao_cha_end holds the rank number, so the test looks for 喵喵 in that row of the rank
        // screen rather than in a fixed row.
        Assert.Contains("ui_endrank/Text" + gamestart.sf["miao_cha_end"] + "/ui_text \"喵喵\"", s);
        s = Clicks(h, "ui_endrank", Touch);   // a last gacha, the farewell, miaoleave
        Assert.Contains("ui_sys/Button0/Text \"活動\"", s);
        // Leaving empties onmiao, while miaoitem1 keeps the items the gachas gave.
        Assert.Equal("", gamestart.sf["onmiao"]);
        Assert.Equal("2", gamestart.sf["miaoitem1"]);
        // With no ball left, entering the event asks to buy one; the clicks that follow buy two
        // from row 14 and return to the event.
        Assert.Contains("買靈珠?", Clicks(h, "ui_sys/Button0", "ui_eventinfo/enterbt"));
        Clicks(h, "ui_yesorno/bg/Button1", Shop + "ui_itembt14", "ui_yesorno/bg/Button1", Shop + "ui_itembt14",
            "ui_yesorno/bg/Button1", "ui_shop/backbt");   // two balls for 3 fish each
        // Now entering asks to use a ball; accepting shows the event info again, and entering from
        // it reaches the miao menu with the third game's button.
        Assert.Contains("用靈珠?", Clicks(h, "ui_eventinfo/enterbt"));
        Assert.Contains("ui_eventinfo/Image2/Image1/Flames", Clicks(h, "ui_yesorno/bg/Button1"));
        Assert.Contains("ui_sys1/Button1/Text \"遊戲三\"", Clicks(h, "ui_eventinfo/enterbt"));
        Assert.Equal("2", gamestart.sf["onmiao"]);
        s = Clicks(h, "ui_sys/Button3", "ui_shopsys/bt4", Shop + "ui_itembt14");   // tab 4 uses the other
        Assert.Contains("ui_itembt14 [button off]", s);
        Assert.Contains("ui_itembt14/Text3 \"X0\"", s);
        // Of the two balls bought, one went on this entry, so ballnum is "1".
        Assert.Equal("1", gamestart.sf["ballnum"]);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void mini_game_3_with_a_hint_card_and_nine_right_answers_gives_five_levels()
    {
        Host h = Miao();
        // Buys shop row 1 and confirms it through the tip's Button0; this is the hint card the
        // test name refers to.
        Clicks(h, "ui_sys/Button3", Shop + "ui_itembt1", "ui_shoptip/Button0", "ui_shop/backbt");
        Assert.Contains("教學0", Clicks(h, "ui_sys1/Button1"));
        for (int i = 0; i < 5; i++) Clicks(h, "screentouch");
        // Button1 on the first yes/no brings up the skip question, and Button0 on it leads into
        // the ten rounds below.
        Assert.Contains("跳過遊戲?", Clicks(h, "ui_yesorno/bg/Button1"));
        string s = Clicks(h, "ui_yesorno/bg/Button0");
        // The test reads game3text as four entries per round: entry r*4 is matched against the
        // three that follow, and the position of its copy is the right button.
        string[] order = gamestart.sf["game3text"].Split(',');
        for (int r = 0; r < 10; r++) {
            Assert.Contains("ui_game3/Image/num \"" + (r + 1) + "/10\"", s);
            // The search starts just after entry r*4, so k is the copy's offset, from 1 to 3. For
            // example, in round r=2 the entries are 8 to 11; if entry 10 equals entry 8, then k is
            // 10-8=2 and Button2 is clicked.
            int k = Array.IndexOf(order, order[r * 4], r * 4 + 1) - r * 4;
            // In round 0, k%3+1 always names another button (k=1 gives 2, k=2 gives 3, k=3 gives
            // 1), so exactly one of the ten answers is wrong.
            s = Clicks(h, "ui_game3/Button" + (r == 0 ? k % 3 + 1 : k));   // the first one wrong
        }
        Assert.Equal("2", gamestart.sf["firstgame3"]);
        Assert.Equal("完美", Text("ui_gameend/Text0") + Text("ui_gameend/Text1"));   // over 8: grade 3
        h.Wait(5);   // the count-up: 9 x 30 exp, doubled by the card, is five levels of 100 and 40
        Assert.Equal("5", Text("ui_game1end/Image/Text1"));
        Assert.Contains("喵喵在等你喔。", Clicks(h, "ui_blankbt"));   // miaoaddtime.php: the afternoon
        Assert.Equal("5", gamestart.sf["miao_cha_knowledge"]);
        Assert.Equal("40", gamestart.sf["miao_cha_game3exp"]);
        // miaoitem1 is back at "0" once the game is over.
        Assert.Equal("0", gamestart.sf["miaoitem1"]);
        Assert.Empty(Loop.Errors);
    }

    /// <summary>
    /// Builds a mydic directly, with no game, to check its change record on its own.
    /// </summary>
    [Fact]
    public void mydic_records_every_set_until_clearupdata_and_reads_missing_keys_as_empty()
    {
        mydic d = new mydic();
        d["a"] = "1";
        // A set made before clearupdata is left out of the record.
        d.clearupdata();
        Assert.Equal("{}", d.reupdatatext());
        d["a"] = "1";
        d["b"] = "2";
        // The record is a JSON object of the keys set since the last clear, in the order they were
        // set, with string values.
        Assert.Equal("{\"a\":\"1\",\"b\":\"2\"}", d.reupdatatext());
        // A key never set reads as an empty string and does not throw.
        Assert.Equal("", d["c"]);
        d.clearupdata();
        Assert.Equal("{}", d.reupdatatext());
        // clearupdata empties only the record; the values stay readable.
        Assert.Equal("1", d["a"]);
    }
}
