/*
 * Drives the game through a Host that clicks, types into or touches named UI paths; each call
 * returns a text dump of the screen, which the tests search with Assert.Contains. The story tests
 * build on one another's helpers: Opening reaches the question about kept characters, Room goes on
 * from there to a new save and the first character's room, and Talk plays one short conversation.
 * Results are read back from the static gamestart.sf dictionary and from Loop.Errors. The rule
 * tests load script text straight through gamestart.readks and start it with Call(h, "jumpscript",
 * label).
 */
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Run;

// Jobs 8-12 and 16 (start a game, story scripts, main screen, room, touch, day and time), then the
// rules of the script reader and of the date words.
public class StoryTests
{
    /// <summary>
    /// Path of the full-screen touch area, clicked to advance a script that is waiting on a page.
    /// </summary>
    const string Touch = "ui_talk/sc/screentouch";

    // From the title through the opening script and the name edit to the question about kept characters.
    static Host Opening()
    {
        Host h = Run.Game();
        h.Click("ui_opg1/opbt0/Button");
        h.Click(Touch);
        h.Type("ui_nameedit/bg/InputField", "阿花");
        h.Click("ui_nameedit/bg/Button");
        h.Click(Touch);
        return h;
    }

    // A new save with three new characters, then into the first one's room.
    static Host Room()
    {
        Host h = Opening();
        // Button0 takes the new-characters path, whereas Button1 opens the shop of kept
        // characters.
        h.Click("ui_yesorno/bg/Button0");
        h.Click("ui_main/ui_mainbt1");
        h.Click("ui_blankbt/ui_listbt0");
        return h;
    }

    // A talk that takes the short branch; it ends in addtime.
    static string Talk(Host h)
    {
        h.Click("ui_sys/Button0");
        h.Click(Touch);
        h.Click(Touch);
        h.Click("ui_select/Button1");
        // The screen after the final page, which the day-end test searches for the letter text.
        return h.Click(Touch);
    }

    [Fact]
    public void new_game_with_a_kept_character_then_goes_on_at_the_day()
    {
        Host h = Opening();
        h.Click("ui_yesorno/bg/Button1");
        h.Click("ui_shop/Image/scrollrect/content/ui_keepbt1");
        string s = h.Click("ui_shop/enterbt");
        Assert.Contains("ui_main/ui_mainbt1/Text1 \"李端\"", s);
        Assert.Contains("ui_main/ui_mainbt3/Text1 \"孟浩然\"", s);
        Assert.Equal("阿花", gamestart.sf["heroine_name"]);
        Assert.Equal("2", gamestart.sf["item1_l1"]);
        // The same player again: the saved game goes on at *day and then the main screen.
        string data = Loop.DataPath;
        h = new Host();
        Loop.DataPath = data;
        s = h.Start();
        s = h.Click("ui_opg1/opbt0/Button");
        Assert.Contains("ui_main/ui_mainbt1/Text1 \"李端\"", s);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void talk_script_shows_names_pages_choice_and_gives_a_trophy()
    {
        Host h = Room();
        string s = h.Click("ui_sys/Button0");
        Assert.Contains("ui_talk/name/Text0 \"李白\"", s);
        Assert.Contains("ui_talk/skip [button]", s);
        Assert.Contains("fg_c", s);
        h.Click(Touch);
        s = h.Click(Touch);
        Assert.Contains("ui_select/Button0/Text \"聊詩\"", s);
        s = h.Click("ui_select/Button0");
        Assert.Contains("\"李白念了一首新寫的詩。\\n你聽得很入神。\"", s);
        h.Click(Touch);
        Assert.Equal("1", gamestart.sf["tro2"]);
        Assert.Equal("3", gamestart.sf["cha1_act"]);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void main_screen_shows_top_bar_and_characters_and_enters_a_room()
    {
        Host h = Opening();
        string s = h.Click("ui_yesorno/bg/Button0");
        Assert.Contains("ui_top/bg/Text1 \"四月\"", s);
        Assert.Contains("ui_top/bg/Text3 \"十日\"", s);
        Assert.Contains("ui_top/bg/Image/Text \"3000\"", s);
        Assert.Contains("ui_top/bg/Image1/Text \"30\"", s);
        // The time-of-day icon is checked on the live Image component's sprite name rather than in
        // the text dump.
        Assert.Equal("ui_timeico1", GameObject.Find("ui_top/bg/timeimg").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.Contains("ui_main/ui_mainbt2/Text1 \"杜甫\"", s);
        h.Click("ui_main/ui_mainbt2");
        s = h.Click("ui_blankbt/ui_listbt0");
        Assert.Contains("ui_sys/Button0/Text \"聊天\"", s);
        Assert.Contains("ui_sys1/Button1/Text \"離開\"", s);
        Assert.Equal("1", gamestart.sf["cha2_meet"]);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void room_gives_money_and_a_book_shows_info_and_leaves()
    {
        Host h = Room();
        h.Click("ui_sys/Button1");
        h.Click(Touch);
        h.Click("ui_blankbt/ui_listbt2");
        string s = h.Click(Touch);
        Assert.Contains("ui_top/bg/Image/Text \"2000\"", s);
        Assert.Contains("ui_alert/button/Image/Text \"李白很開心\"", s);
        s = h.Click("ui_alert/button");
        Assert.DoesNotContain("送錢", s);
        h.Click("ui_sys/Button1");
        h.Click(Touch);
        h.Click("ui_item/Image/scrollrect/content/ui_itembt1");
        h.Click(Touch);
        Assert.Equal("20", gamestart.sf["cha1_knowledge"]);
        s = h.Click("ui_sys1/Button0");
        Assert.Contains("ui_fginfo/Text6/Text \"20\"", s);
        h.Click("ui_fginfo");
        s = h.Click("ui_sys1/Button1");
        Assert.Contains("ui_main/ui_mainbt1 [button]", s);
        Assert.Empty(Loop.Errors);
    }

    [Fact]
    public void touching_the_face_runs_its_touch_script()
    {
        Host h = Room();
        string s = h.Touch("facebox");
        Assert.Contains("ui_talk/image/Text0 \"臉紅了。\"", s);
        s = h.Click(Touch);
        Assert.Contains("ui_sys/Button0 [button]", s);
        Assert.Equal("1", gamestart.sf["tro44"]);
    }

    [Fact]
    public void three_actions_end_the_day_with_summary_and_day_event()
    {
        Host h = Room();
        Talk(h);
        // After one talk the room's buttons are back and the time slot has gone from 1 to 2.
        Assert.Contains("ui_sys/Button0 [button]", h.Click(Touch));
        Assert.Equal("2", gamestart.sf["time"]);
        Talk(h);
        // The second talk needs one more touch before the third talk, whose last page shows the
        // letter; the touch after it opens the summary.
        h.Click(Touch);
        string s = Talk(h);
        Assert.Contains("你收到一封信", s);
        s = h.Click(Touch);
        Assert.Contains("ui_smr/Image0/Text1 \"恩義 0→ 15\"", s);
        // The summary screen is dismissed by the bare "screentouch" name, not by the talk path.
        s = h.Click("screentouch");
        Assert.Contains("又是新的一天，阿花整理好心情出門。", s);
        s = h.Click(Touch);
        Assert.Contains("ui_top/bg/Text3 \"十一日\"", s);
        Assert.DoesNotContain("fg_c", s);
        Assert.Equal("1", gamestart.sf["time"]);
        Assert.Empty(Loop.Errors);
    }

    // ---- rules ----

    static string Bgm(Host h)
    {
        // _bgm is a non-public instance field, so it is read by reflection from h.Game to see
        // which track the last playbgm stored.
        return (string)typeof(gamestart).GetField("_bgm", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(h.Game);
    }

    [Fact]
    public void script_reader_keeps_labels_quoted_arguments_and_one_character_text()
    {
        new Host();
        // Traced: "*a" stays as a label, the "; note" line is dropped, spaces around "=" are
        // removed while the quoted "x y]" stays whole, the single character "嗯" is kept as text,
        // and [p] and [r] are stored without their closing bracket.
        gamestart.readks("*a\n; note [p]\n[bg storage=\"x y]\" time = 1]\n嗯[p]\n[r]\n");
        Assert.Equal(new[] { "*a", "[bg storage=\"x y]\" time=1", "嗯", "[p", "[r" }, gamestart.myarr);
    }

    [Fact]
    public void script_runner_reads_arguments_jumps_to_labels_and_skips_macro_bodies()
    {
        Host h = Run.Game();
        gamestart.readks("[playbgm storage=a]\n*b\n[playbgm time=\"1 2\" storage=b]\n");
        // Jumping to *b skips the first playbgm, and the quoted time argument does not stop
        // storage=b from being read.
        Call(h, "jumpscript", "*b");
        Assert.Equal("b", Bgm(h));
        // The macro body and the ";" line are both passed over, so only d plays.
        gamestart.readks("[macro name=m]\n[playbgm storage=m]\n[endmacro]\n; [playbgm storage=c]\n[playbgm storage=d]\n");
        Call(h, "jumpscript", "");
        Assert.Equal("d", Bgm(h));
        // A figure slid in at the centre (pos defaults to c) is placed and the script goes on.
        gamestart.readks("[bg storage=room]\n[showfg storage=fg_poet move=1]\n[playbgm storage=e]\n");
        Call(h, "jumpscript", "");
        // Settle lets the slide-in finish before the script's next tag is checked.
        Loop.Settle();
        Assert.Equal("e", Bgm(h));
        Assert.NotNull(GameObject.Find("fg_c"));
    }

    [Fact]
    public void english_page_is_cut_after_a_word_so_that_it_fits()
    {
        // Longer than 122 characters with a letter at length - 122, then shorter than 122 with line breaks.
        foreach ((string line, int n) in new[] { ("Hello there", 20), ("one two", 6) }) {
            Host h = Run.Game();
            gamestart.mylanguage = "EN/";
            // Each repeat is one line ending in [r]; for example, "Hello there" makes 12
            // characters per line with its break, so 20 lines give 240.
            gamestart.readks("[showtalk]\n" + string.Concat(Enumerable.Repeat(line + "[r]", n)) + "[p]\n");
            Call(h, "jumpscript", "");
            Loop.Settle();
            // In both cases the page holds four full lines and then only the first word of the
            // fifth, e.g. "Hello there\n" four times followed by "Hello".
            Assert.Equal(string.Concat(Enumerable.Repeat(line + "\n", 4)) + line.Split(' ')[0], Text("ui_talk/image/Text0"));
            Assert.Empty(Loop.Errors);
        }
    }

    [Fact]
    public void date_words_in_chinese_and_english()
    {
        Host h = new Host();
        // The digit words and unit words that rechanum builds its numbers from.
        gamestart.af["nums"] = "零,一,二,三,四,五,六,七,八,九";
        gamestart.af["nums1"] = "十,百,千,萬";
        string[] words = new[] { 10, 11, 20, 100, 105, 1050, 20304 }.Select(n => (string)Call(h, "rechanum", n)).ToArray();
        // Traced: 10 gives 十, not 一十; in 105 the skipped tens place becomes 零; 20304 gives
        // 二萬零三百零四.
        Assert.Equal(new[] { "十", "十一", "二十", "一百", "一百零五", "一千零五十", "二萬零三百零四" }, words);
        gamestart.sf["mon"] = "4";
        gamestart.sf["day"] = "21";
        gamestart.sf["miao_day"] = "3";
        Assert.Equal("四月", Call(h, "remon"));
        Assert.Equal("二十一日", Call(h, "reday"));
        // Once onmiao is set, reday reads miao_day (3) instead of day (21).
        gamestart.sf["onmiao"] = "2";
        Assert.Equal("三日", Call(h, "reday"));
        gamestart.mylanguage = "EN/";
        // In English the day gets an ordinal suffix; 3 gives "3rd" and 12 gives "12th".
        Assert.Equal("3rd", Call(h, "reday"));
        gamestart.sf["miao_day"] = "12";
        gamestart.sf["miao_mon"] = "1";
        Assert.Equal("12th", Call(h, "reday"));
        // With onmiao still set, remon reads miao_mon 1 and gives the English short month.
        Assert.Equal("JAN.", Call(h, "remon"));
    }
}
