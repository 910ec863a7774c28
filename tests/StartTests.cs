/*
 * Starts fresh games and checks the title screen, the settings kept in PlayerPrefs, the downloaded
 * bundles, the account screens against the in-process server, rewards, the version and website
 * buttons, sound, network loss and the Android stop. The last two tests feed made-up replies
 * straight to the private getpost1 through Run.Call and watch its retries. Many expected texts
 * come from gamestart.af or a resource file rather than fixed strings, so the tests follow the
 * loaded language table. Tests that change a Loop setting put it back or run last in their own
 * flow.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Net.Http;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Run;

// Jobs 1-7, 23-25 of shared/JOBS.md (start-up, title, accounts, rewards, sound, network, Android),
// then getpost1's failure rules.
public class StartTests
{
    /// <summary>
    /// With no alert on screen, GetComponent is called on null and throws, which fails the test.
    /// </summary>
    static string Alert() { return Text("ui_alert/button/Image/Text"); }
    static float Volume(string name) { return GameObject.Find(name).GetComponent<AudioSource>().volume; }

    [Fact]
    public void start_keeps_settings_loads_table_and_bundle_and_shows_title()
    {
        Host h = Run.Game();
        Assert.Contains("ui_opg1/vtext \" v1.0", h.Show());
        Assert.Equal("開始", Text("ui_opg1/opbt0/Button/Text"));
        Assert.Equal("2", Text("ui_opg1/opbt3/Image/Text"));
        Assert.Equal("CHZ/", PlayerPrefs.GetString("mylanguage"));
        Assert.Equal(SystemInfo.deviceUniqueIdentifier, PlayerPrefs.GetString("uuid"));
        Assert.Equal(2, PlayerPrefs.GetInt("se"));
        Assert.Equal(2, PlayerPrefs.GetInt("music"));
        Assert.Equal(0.5f, Volume("bgm"));
        // Every bundle named in ab except temp must sit in Loop.DataPath with the hash listed for
        // it.
        foreach (JProperty ab in JObject.Parse(gamestart.af["ab"]).Properties()) {
            if (ab.Name != "temp") Assert.Equal((string)ab.Value, gamestart.getFileHash(Path.Combine(Loop.DataPath, ab.Name)));
        }
        Assert.Null(GameObject.Find("ui_loadbar"));
        Assert.Null(GameObject.Find("ui_wrongver"));
        // A bundle whose download fails keeps the file it has.
        string kept = Path.Combine(Loop.DataPath, "mmb2");
        File.WriteAllText(kept, "old");
        gamestart.af["ab"] = "{\"mmb2\":\"0\"}";
        // Call returns object, so the result is cast to the coroutine's IEnumerator before it is
        // started on the game.
        h.Game.StartCoroutine((System.Collections.IEnumerator)Call(h, "afset1_0"));
        Loop.Settle();
        Assert.Equal("old", File.ReadAllText(kept));
    }

    [Fact]
    public void language_button_swaps_table_and_keeps_choice()
    {
        Host h = Run.Game();
        h.Click("ui_opg1/opbt4");
        Assert.Equal("CHS/", PlayerPrefs.GetString("mylanguage"));
        Assert.Equal("开始", Text("ui_opg1/opbt0/Button/Text"));
        h.Click("ui_opg1/opbt4");
        Assert.Equal("CHZ/", PlayerPrefs.GetString("mylanguage"));
        // Switching back reloads the table itself, not just the button text.
        Assert.Equal("開始", gamestart.af["opbt0"]);
    }

    [Fact]
    public async Task log_in_checks_fields_then_password()
    {
        Host h = Run.Game();
        // The random name keeps accounts apart, since the server lives for the whole process and
        // keeps accounts across tests.
        string user = "login" + Path.GetRandomFileName().Replace(".", "") + "@test.com";
        await new HttpClient().PostAsync(Loop.Server + "/signin.php", new FormUrlEncodedContent(new Dictionary<string, string> {
            { "username", user }, { "pw", gamestart.Md5Sum("secret") }, { "uuid", "other" } }));
        h.Click("ui_opg1/opbt1");
        h.Click("ui_login/bg/bt2");
        Assert.Equal(gamestart.af["wrongpw2"], Alert());
        h.Type("ui_login/bg/inputtext1/InputField", user);
        h.Type("ui_login/bg/inputtext2/InputField", "wrong");
        h.Click("ui_login/bg/bt2");
        Assert.Equal(gamestart.af["wrongpw7"], Alert());
        h.Type("ui_login/bg/inputtext2/InputField", "secret");
        h.Click("ui_login/bg/bt2");
        Assert.Equal(gamestart.af["loginc"], Alert());
        Assert.Equal(user, PlayerPrefs.GetString("username"));
        // PlayerPrefs keeps the MD5 of the password, not the password typed.
        Assert.Equal(gamestart.Md5Sum("secret"), PlayerPrefs.GetString("pw"));
        Assert.Null(GameObject.Find("ui_login"));
    }

    [Fact]
    public void sign_up_shows_terms_and_makes_account()
    {
        Host h = Run.Game();
        string user = "new" + Path.GetRandomFileName().Replace(".", "") + "@test.com";
        h.Click("ui_opg1/opbt1");
        h.Click("ui_login/bt2");
        h.Click("ui_signin/bg/bt3");
        Assert.Equal(gamestart.af["ui_service"], Text("ui_service/Image/scrollrect/Text"));
        h.Click("ui_service/backbt");
        Assert.Null(GameObject.Find("ui_service"));
        h.Type("ui_signin/bg/inputtext1/InputField", user);
        h.Type("ui_signin/bg/inputtext2/InputField", "pw123");
        h.Type("ui_signin/bg/inputtext3/InputField", "pw123");
        h.Click("ui_signin/bg/bt2");
        Assert.Equal(gamestart.af["signinc"], Alert());
        Assert.Equal(user, PlayerPrefs.GetString("username"));
        Assert.Null(GameObject.Find("ui_signin"));
    }

    [Fact]
    public void change_password_confirms()
    {
        Host h = Run.Game();
        h.Click("ui_opg1/opbt1");
        h.Type("ui_login/bg/inputtext1/InputField", "someone@test.com");
        // Only the user name is filled in before bt3, and that is enough to get the changepw
        // alert.
        h.Click("ui_login/bg/bt3");
        Assert.Equal(gamestart.af["changepw"], Alert());
    }

    [Fact]
    public void claiming_a_reward_removes_it_and_counts_badge_down()
    {
        Host h = Run.Game();
        h.Click("ui_opg1/opbt3");
        Assert.NotNull(GameObject.Find("ui_reward/Image/scrollrect/content/ui_itembt2"));
        h.Click("ui_reward/Image/scrollrect/content/ui_itembt1");
        Assert.Null(GameObject.Find("ui_reward/Image/scrollrect/content/ui_itembt1"));
        // Two rewards start on the badge; claiming one leaves num and the badge at "1".
        Assert.Equal("1", gamestart.sf["num"]);
        Assert.Equal("1", Text("ui_opg1/opbt3/Image/Text"));
        h.Click("ui_reward/Image/scrollrect/content/ui_itembt2");
        Assert.Contains("ui_opg1/opbt3/Image/Text [hidden]", h.Show());   // the badge is faded out, not removed
    }

    [Fact]
    public void website_and_new_version_buttons_open_addresses()
    {
        // A version below the server's brings up the wrong-version alert at start; finally
        // restores 1.0 because Loop.Version is static and later tests would see it.
        Loop.Version = "0.9";
        try {
            Host h = Run.Game();
            Assert.Equal(gamestart.af["newver"], Text("ui_wrongver/button/Image/Text"));
            h.Click("ui_wrongver/button/Button");
            Assert.Null(GameObject.Find("ui_wrongver"));
            h.Click("ui_opg1/opbt2");
            // Opened keeps both addresses in order: the new-version button's first, then the
            // website's.
            Assert.Equal(new[] { "http://games.example/mm/", "http://hydrozoa.dalvivex.example/mm/" }, Loop.Opened);
        } finally {
            Loop.Version = "1.0";
        }
    }

    [Fact]
    public void sound_settings_from_top_bar_switch_and_are_kept()
    {
        Host h = Run.Game();
        h.Click("ui_opg1/opbt0/Button");
        // Clicks the first prompt found among name edit, yes/no and talk tap, waiting 0.2s each
        // round, for at most 40 rounds until the top bar's button exists.
        for (int i = 0; i < 40 && GameObject.Find("ui_top/bg/Button") == null; i++) {
            foreach (string p in new[] { "ui_nameedit/bg/Button", "ui_yesorno/bg/Button0", "ui_talk/sc/screentouch" }) {
                if (GameObject.Find(p) != null) { h.Click(p); break; }
            }
            h.Wait(0.2f);
        }
        h.Click("ui_top/bg/Button");
        h.Click("ui_musicset/Button1");
        // Music setting 1 means off: bgm volume drops to 0 and the button's Image goes away.
        Assert.Equal(1, PlayerPrefs.GetInt("music"));
        Assert.Equal(0f, Volume("bgm"));
        Assert.Null(GameObject.Find("ui_musicset/Button1/Image"));
        h.Click("ui_musicset/Button2");
        Assert.Equal(1, PlayerPrefs.GetInt("se"));
        Assert.Equal(0f, Volume("se1"));
        h.Click("ui_musicset/Button2");
        Assert.Equal(2, PlayerPrefs.GetInt("se"));
        // The effects setting toggles between 1 and 2, and 2 restores a volume of 0.5.
        Assert.Equal(0.5f, Volume("se1"));
    }

    [Fact]
    public void no_network_shows_nonet_text_then_nonetwork_alert()
    {
        Host h = Run.Game(network: false);
        Assert.Equal(File.ReadAllText(Path.Combine(Loop.ResourcesDir, "CHZ/nonet.txt")), Alert());
        Assert.Null(GameObject.Find("ui_opg1"));
        // Turning the network back on before closing the alert lets the start-up go on to the
        // title.
        Loop.NetworkOff = false;
        h.Click("ui_alert/button");
        Assert.NotNull(GameObject.Find("ui_opg1"));
        // The host command cuts the network again after start-up, so starting the game raises the
        // nonetwork alert.
        h.Run("network off");
        h.Click("ui_opg1/opbt0/Button");
        Assert.Equal(gamestart.af["nonetwork"], Alert());
    }

    [Fact]
    public void android_stops_after_sound_settings_and_back_key_asks_to_quit()
    {
        Host h = Run.Game(RuntimePlatform.Android);
        // On Android with music at 2, bgm plays at 1, not the 0.5 seen on Windows.
        Assert.Equal(1f, Volume("bgm"));
        Assert.Equal(2, PlayerPrefs.GetInt("music"));
        // opbt0 is empty because start-up stopped before the table loaded and the title never
        // appeared.
        Assert.Equal("", gamestart.af["opbt0"]);
        Assert.Null(GameObject.Find("ui_opg1"));
        h.Run("key escape");
        h.Click("ui_yesorno/bg/Button1");
        Assert.True(Loop.Quit);
    }

    // getpost1's failure rules, fed fake replies.
    class Retry : MonoBehaviour { public int n; void again() { n++; } }

    /// <summary>
    /// funcre is the method name getpost1 calls on failure; Retry.again counts those calls in n.
    /// </summary>
    static void Reply(Host h, string func, string funcre, string reply) { Call(h, "getpost1", func, funcre, reply, false); }

    [Fact]
    public void failed_replies_retry_move_server_and_the_eleventh_shows_nonet()
    {
        Host h = Run.Game();
        Retry r = h.Root.AddComponent<Retry>();
        FieldInfo root = typeof(gamestart).GetField("rooturl", BindingFlags.Instance | BindingFlags.NonPublic);
        string first = (string)root.GetValue(h.Game);
        // One failed reply is enough to move rooturl to another server.
        Reply(h, "changepw1", "again", "<html><h1>404 Not Found</h1></html>");
        Assert.NotEqual(first, root.GetValue(h.Game));
        for (int i = 1; i < 10; i++) {
            Reply(h, "changepw1", "again", i % 2 == 0 ? "" : "<html>500</html>");
        }
        // The 404 and the nine failures that follow, alternating "" and a 500 page, each call
        // again once, so n reaches 10 and no alert shows yet.
        Assert.Equal(10, r.n);
        Assert.Null(GameObject.Find("ui_alert"));
        Reply(h, "changepw1", "again", "");
        // The eleventh failure in a row does not retry: n stays at 10 and the nonet alert shows
        // instead.
        Assert.Equal(10, r.n);
        Assert.Equal(File.ReadAllText(Path.Combine(Loop.ResourcesDir, "CHZ/nonet.txt")), Alert());
        Loop.Settle();
        Assert.NotNull(GameObject.Find("ui_opg1"));
        Reply(h, "changepw1", "again", "");
        // After the alert settles back to the title, the count starts over, so the next failure
        // retries again.
        Assert.Equal(11, r.n);
    }

    [Fact]
    public void reply_13_is_a_user_error_back_to_title()
    {
        Host h = Run.Game();
        h.Click("ui_opg1/opbt1");
        // "13" is taken as a user error instead of being retried.
        Reply(h, "changepw1", "again", "13");
        Assert.Equal(gamestart.af["netusererror"], Alert());
        Loop.Settle();
        Assert.Null(GameObject.Find("ui_login"));
        Assert.NotNull(GameObject.Find("ui_opg1"));
    }
}
