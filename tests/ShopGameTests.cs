using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Run;

// Jobs 13-15 (mini games 1 and 2, pre-games) and 17-19 (the poet's shop: buy, sell, exchange), then
// the rules of reheight and reexp and the failed store purchase on Android.
public class ShopGameTests
{
    /// <summary>
    /// List is the prefix of shop rows and is completed with a row name.
    /// </summary>
    const string Touch = "ui_talk/sc/screentouch", List = "ui_shop/Image/scrollrect/content/";

    // A new game with three new characters, then into room n (4 is the poet's).
    static Host Room(int n)
    {
        Host h = Run.Game();
        Clicks(h, "ui_opg1/opbt0/Button", Touch, "ui_nameedit/bg/Button", Touch, "ui_yesorno/bg/Button0",
            "ui_main/ui_mainbt" + n, "ui_blankbt/ui_listbt0");
        return h;
    }

    // Room 1 after a skipped talk: the afternoon slot, when the mini games open; the talk gives trophy 2.
    static Host Afternoon()
    {
        Host h = Room(1);
        string s = Clicks(h, "ui_sys/Button0", "ui_talk/skip", Touch);
        Assert.Contains("ui_sys1/Button1/Text \"遊戲一\"", s);
        return h;
    }


    [Fact]
    public void mini_game_1_skipped_with_the_drumstick_raises_fame_and_moves_time()
    {
        Host h = Afternoon();
        string s = Clicks(h, "ui_sys1/Button1");
        // Text0 of the first rank row shows that row's fee.
        Assert.Contains("ui_itembt0/Text0 \"0\"", s);   // the rank list with its fee
        s = Clicks(h, "ui_selectrank/title/Button1", "ui_yesorno/bg/Button1", "ui_selectrank/title/Button2",
            "ui_yesorno/bg/Button1", "ui_selectrank/Image/scrollrect/content/ui_itembt0", Touch);
        Assert.Contains("ui_gametutor/Image1/Text \"教學0\"", s);
        for (int i = 0; i < 7; i++) s = Clicks(h, "screentouch");
        // Skipped: 10 beats count 14 of 20, grade 2; the drumstick doubles the exp.
        Assert.Equal("表現很好", Text("ui_gameend/Text0") + Text("ui_gameend/Text1") + Text("ui_gameend/Text2") + Text("ui_gameend/Text3"));
        Assert.Contains("ui_game1end/Image/Text \"名氣\"", s);
        Clicks(h, "ui_blankbt", Touch);   // a day event, then the room in the next slot
        // Fame is only checked to have passed 10, not for an exact value.
        Assert.True(int.Parse(gamestart.sf["cha1_fame"]) > 10);
        Assert.Equal("0", gamestart.sf["item3_1"]);
        // After the day event the time slot has moved on to 3.
        Assert.Equal("3", gamestart.sf["time"]);
        Assert.Equal("2", gamestart.sf["firstgame1"]);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void mini_game_1_tapped_on_every_marked_beat_gives_the_top_grade_and_trophy_8()
    {
        Host h = Afternoon();
        Clicks(h, "ui_sys1/Button1", "ui_selectrank/Image/scrollrect/content/ui_itembt0", Touch);
        for (int i = 0; i < 7; i++) Clicks(h, "screentouch");
        // addt is read by reflection on the running gamestart; the loop taps Button0 only on
        // frames where it is 1 and otherwise advances one frame, so the taps fall only where the
        // game arms them.
        FieldInfo armed = typeof(gamestart).GetField("addt", BindingFlags.Instance | BindingFlags.NonPublic);
        // The loop stops at the end screen or after 2000 frames; if it hits the bound, the grade
        // check below fails.
        for (int f = 0; f < 2000 && GameObject.Find("ui_gameend") == null; f++) {
            if ((int)armed.GetValue(h.Game) == 1) Assert.DoesNotContain("not ", h.Run("tap ui_game1/Button0"));
            else Loop.Frame();
        }
        Assert.Equal("完美演出", Text("ui_gameend/Text0") + Text("ui_gameend/Text1") + Text("ui_gameend/Text2") + Text("ui_gameend/Text3"));
        // tro8 is read only after Loop.Settle.
        Loop.Settle();
        Assert.Equal("1", gamestart.sf["tro8"]);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void mini_game_2_counts_a_popped_bubble_as_exp()
    {
        Host h = Afternoon();
        string s = Clicks(h, "ui_sys1/Button2", "ui_selectrank/Image/scrollrect/content/ui_itembt0", Touch);
        Assert.Contains("ui_gametutor", s);
        for (int i = 0; i < 6; i++) s = Clicks(h, "screentouch");
        // The tutorial taps end on the bubble board, and its first bubble is popped right away.
        Assert.Contains("ui_game2/bts/bt0_0/bt [button]", s);
        Clicks(h, "ui_game2/bts/bt0_0/bt");
        // Every tag of either kind comes up, the last of each list too.
        var tags = new HashSet<string>();
        // Each frame, until ui_game2/bts is gone, every child's label is added to tags.
        for (GameObject bts; (bts = GameObject.Find("ui_game2/bts")) != null; Loop.Frame()) {
            foreach (Transform b in bts.transform) tags.Add(b.Find("bt/Text").GetComponent<Text>().text);
        }
        // Every label seen must belong to one of the two 、-separated lists, game2tag0 or
        // game2tag1.
        Assert.Superset(new HashSet<string>(gamestart.af["game2tag0"].Split('、').Concat(gamestart.af["game2tag1"].Split('、'))), tags);
        s = h.Wait(12);
        Assert.Contains("ui_game1end/Image/Text \"交際\"", s);
        Clicks(h, "ui_blankbt", Touch);
        Assert.Equal("2", gamestart.sf["cha1_game2exp"]);   // 2 touches, grade 0 (x1)
        Assert.Equal("3", gamestart.sf["time"]);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void pre_games_1_and_2_keep_the_chosen_practice()
    {
        Host h = Room(1);
        string s = Clicks(h, "ui_sys/Button3", Touch, Touch);
        Assert.Contains("ui_blankbt/ui_listbt2/Text \"彈琴\"", s);
        // The second practice, listbt1, ends with cha1_game1mag1 at "2"; in the second pre-game
        // the first practice, listbt0, gives cha1_game2mag1 "1", so the test expects the list
        // index plus one.
        s = Clicks(h, "ui_blankbt/ui_listbt1");
        Assert.Contains("練習很有收穫", s);
        Clicks(h, Touch, Touch);
        Assert.Equal("2", gamestart.sf["cha1_game1mag1"]);
        // One practice moves time to slot 2.
        Assert.Equal("2", gamestart.sf["time"]);
        Clicks(h, "ui_sys/Button4", Touch, Touch, "ui_blankbt/ui_listbt0", Touch);
        Assert.Equal("1", gamestart.sf["cha1_game2mag1"]);
        Assert.Equal("1", gamestart.sf["tro5"]);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void shop_buys_a_book_for_money_and_an_item_for_fish()
    {
        Host h = Room(4);
        string s = Clicks(h, "ui_sys/Button1", List + "ui_itembt2");
        Assert.DoesNotContain(List + "ui_itembt2", s);
        // The book costs 100: money goes from 3000 to 2900, and its row leaves the list.
        Assert.Equal("2900", gamestart.sf["money"]);
        Assert.Equal("1", gamestart.sf["item2_2"]);
        s = Clicks(h, "ui_shop/bt2", List + "ui_itembt1");
        Assert.Contains("花5條魚買鼓槌?", s);
        s = Clicks(h, "ui_yesorno/bg/Button1");
        Assert.Contains("ui_itembt1/Text3 \"X2\"", s);
        // The fish total on the top bar reads 25 after paying 5.
        Assert.Contains("ui_top/bg/Image1/Text \"25\"", s);
        // A real-money row does nothing on pc.
        s = Clicks(h, List + "cost1");
        Assert.DoesNotContain("ui_alert", s);
        Assert.DoesNotContain("ui_androidbuy", s);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void shop_sells_a_kept_character_and_coins_and_shows_a_profile()
    {
        Host h = Room(4);
        // Tab bt2 lists kept characters; clicking a row's Button opens that character's profile
        // without selling.
        Clicks(h, "ui_sys/Button1", "ui_shopsys/bt2", List + "ui_itembt1/Button");
        Assert.Equal("李端", Text("ui_chainfo/Canvas/Button/ui_chaimg/Text0_0"));
        string s = Clicks(h, List + "ui_itembt1", "ui_yesorno/bg/Button1");
        Assert.DoesNotContain(List + "ui_itembt1", s);
        // Selling kept character 1 raises money from 3000 to 3300.
        Assert.Equal("3300", gamestart.sf["money"]);
        s = Clicks(h, "ui_shop/bt2", List + "ui_itembt1", "ui_shoptip/Button1");
        // The coins go for 50, which takes the top bar to 3350 and leaves coin1 at "0".
        Assert.Contains("ui_top/bg/Image/Text \"3350\"", s);
        Assert.Equal("0", gamestart.sf["coin1"]);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void shop_exchanges_a_trophy_for_fish_and_a_kept_character_for_a_prize()
    {
        Host h = Afternoon();
        // From the afternoon the test leaves the mini games and enters the poet's room 4 to reach
        // the shop, carrying trophy 2 from the skipped talk.
        Clicks(h, "ui_sys1/Button3", "ui_main/ui_mainbt4", "ui_blankbt/ui_listbt0", "ui_sys/Button1");
        string s = Clicks(h, "ui_shopsys/bt3", List + "ui_trobt2");
        Assert.Contains("ui_alert/button/Image/Text \"兌換成功\"", s);
        Assert.Contains("ui_trobt2 [button off]", s);
        // Trading trophy 2 brings fish to 35 and turns its row off, so it cannot be traded twice.
        Assert.Equal("35", gamestart.sf["fish"]);
        s = Clicks(h, List + "ui_pribt1", "ui_exkeep/Image/scrollrect/content/ui_exkpbt1", "ui_exkeep/enterbt");
        Assert.Contains("換到金杯", s);
        // The prize is paid with kept character 1, and item1_1 ends at "-1".
        Assert.Equal("-1", gamestart.sf["item1_1"]);
        Assert.Empty(Loop.Errors);
    }

    /// <summary>
    /// The Host here is never started, so only the private method itself runs.
    /// </summary>
    static object Call(string name, params object[] args) { return Run.Call(new Host(), name, args); }

    [Fact]
    public void reheight_gives_chi_cun_and_cm_with_the_tenth_cut_off()
    {
        // An empty string gives the same result as "0".
        Assert.Equal("7尺1(214cm)", Call("reheight", "0"));
        Assert.Equal("7尺1(214cm)", Call("reheight", ""));
        Assert.Equal("7尺3(220cm)", Call("reheight", "0.3"));
        // All five cases agree with whole cm = 214 + 20 × input, cut toward zero (for -0.19, 214 -
        // 3.8 = 210.2 gives 210), then 尺 = cm / 30 with one 寸 digit after it that is left off when
        // zero (210 gives 7尺).
        Assert.Equal("7尺(210cm)", Call("reheight", "-0.19"));
        Assert.Equal("5尺3(160cm)", Call("reheight", "-2.7"));
    }

    [Fact]
    public void reexp_mirrors_negatives_and_floors_to_tens_before_thirds()
    {
        Assert.Equal(10, Call("reexp", 0));
        Assert.Equal(10, Call("reexp", 1));
        Assert.Equal(16, Call("reexp", 10));
        // 99 and 100 fall into different tens, which is why their results differ by 3.
        Assert.Equal(160, Call("reexp", 99));
        Assert.Equal(163, Call("reexp", 100));
        // Negative input must give the same value as its positive mirror, so -100 must equal 100.
        Assert.Equal(163, Call("reexp", -100));
        Assert.Equal(613, Call("reexp", 200));
    }

    [Fact]
    public void a_store_purchase_declined_on_android_shows_failbuy()
    {
        Host h = Room(4);
        Clicks(h, "ui_sys/Button1", "ui_shop/bt2");
        Loop.Platform = RuntimePlatform.Android;   // start-up stops on Android (androidc1), so switch here
        string s = Clicks(h, List + "cost1");
        // A dump line that ends right after Image means the row's busy child is present.
        Assert.Contains(List + "cost1/Image\n", s);   // the row's busy mark
        s = Clicks(h, "ui_androidbuy/Button0");
        Assert.Contains("ui_alert/button/Image/Text \"購買失敗\"", s);
        Assert.DoesNotContain(List + "cost1/Image\n", s);
        // PayPal and Alipay: the order is made, the server finds it unpaid.
        foreach (string b in new[] { "Button1", "Button2" }) {
            // Each way closes the last alert, reopens the row and answers its yes/no with Button1
            // before the server's reply shows.
            s = Clicks(h, "ui_alert/button", List + "cost1", "ui_androidbuy/" + b, "ui_yesorno/bg/Button1");
            Assert.Contains("ui_alert/button/Image/Text \"未付款\"", s);
        }
        // The first address opened carries paymentID order1, the first order made in this run.
        Assert.Contains("paypal/auth.php?paymentID=order1", Loop.Opened[0]);
        Assert.Empty(Loop.Errors);
    }
}
