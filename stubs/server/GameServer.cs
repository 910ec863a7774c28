// Stand-in for the game's server. It answers the game's PHP addresses by the last segment
// of the path, on 127.0.0.1, from the files in data/: the string table (af.json, af.CHS.json), the
// new save (save.json), the story scripts (scripts/*.ks), the character templates (chars.json) and
// one small bundle file (bundles/). Accounts and saves are kept in memory for the server's run.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dict = System.Collections.Generic.Dictionary<string, string>;

public class GameServer
{
    const string BundleName = "mmb1";
    static readonly string[] Stats = { "", "fame", "commu", "knowledge", "tired", "money", "enyi" };
    readonly string dir;
    readonly Dict accounts = new Dict();
    readonly Dictionary<string, Dict> saves = new Dictionary<string, Dict>();
    readonly Dictionary<string, Dictionary<string, Dict>> kept = new Dictionary<string, Dictionary<string, Dict>>();
    HttpListener http;
    byte[] bundle;
    string bundleMd5;
    int port, orders;

    public GameServer(string dataDir = null)
    {
        dir = dataDir ?? Path.Combine(AppContext.BaseDirectory, "data");
    }

    public static void Main(string[] args)
    {
        string env = Environment.GetEnvironmentVariable("SERVER_PORT");
        int port = args.Length > 0 ? int.Parse(args[0]) : string.IsNullOrEmpty(env) ? 8080 : int.Parse(env);
        port = new GameServer().Start(port);
        Console.WriteLine("game server stand-in on http://127.0.0.1:" + port + "/");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>Listens on 127.0.0.1:port (0 picks a free port) and returns the port.</summary>
    public int Start(int port = 0)
    {
        if (port == 0) {
            TcpListener t = new TcpListener(IPAddress.Loopback, 0);
            t.Start();
            port = ((IPEndPoint)t.LocalEndpoint).Port;
            t.Stop();
        }
        this.port = port;
        bundle = File.ReadAllBytes(Path.Combine(dir, "bundles", BundleName));
        bundleMd5 = string.Concat(MD5.HashData(bundle).Select(b => b.ToString("x2")));
        http = new HttpListener();
        http.Prefixes.Add("http://127.0.0.1:" + port + "/");
        http.Prefixes.Add("http://localhost:" + port + "/");
        http.Start();
        new Thread(Loop) { IsBackground = true }.Start();
        return port;
    }

    public void Stop()
    {
        http.Close();
    }

    void Loop()
    {
        while (true) {
            HttpListenerContext c;
            try {
                c = http.GetContext();
            } catch (Exception) {
                return;
            }
            Serve(c);
        }
    }

    void Serve(HttpListenerContext c)
    {
        string name = Uri.UnescapeDataString(c.Request.Url.Segments.Last());
        int code = 200;
        byte[] body;
        if (name == BundleName) {
            body = bundle;
        } else {
            string form = new StreamReader(c.Request.InputStream, Encoding.UTF8).ReadToEnd();
            string re;
            try {
                re = Answer(name, HttpUtility.ParseQueryString(form));
            } catch (Exception e) {
                Console.Error.WriteLine(e);
                code = 500;
                re = "<html>500 " + e.Message + "</html>";
            }
            if (re == null) {
                code = 404;
                re = "<html><body><h1>404 Not Found</h1></body></html>";
            }
            Console.WriteLine(name + " " + code);
            body = Encoding.UTF8.GetBytes(re);
        }
        try {
            c.Response.StatusCode = code;
            c.Response.ContentType = "text/plain; charset=utf-8";
            c.Response.ContentLength64 = body.Length;
            c.Response.OutputStream.Write(body, 0, body.Length);
            c.Response.Close();
        } catch (Exception) {
        }
    }

    // ---- data files -------------------------------------------------------------------------

    static Dict ReadDict(string path)
    {
        Dict d = JsonConvert.DeserializeObject<Dict>(File.ReadAllText(path));
        foreach (string k in d.Keys.Where(k => k.StartsWith("_")).ToList()) {
            d.Remove(k);
        }
        return d;
    }

    /// <summary>The string table for la: af.json, with af.CHS.json over it for CHS/.</summary>
    Dict Af(string la)
    {
        Dict af = ReadDict(Path.Combine(dir, "af.json"));
        if (la == "CHS/") {
            foreach (KeyValuePair<string, string> kv in ReadDict(Path.Combine(dir, "af.CHS.json"))) {
                af[kv.Key] = kv.Value;
            }
        }
        return af;
    }

    JObject Chars()
    {
        return JObject.Parse(File.ReadAllText(Path.Combine(dir, "chars.json")));
    }

    /// <summary>A script file; {key} is replaced by the table's text for key.</summary>
    string Script(string file, Dict af)
    {
        string s = File.ReadAllText(Path.Combine(dir, "scripts", file));
        return Regex.Replace(s, @"\{(\w+)\}", m => af.ContainsKey(m.Groups[1].Value) ? af[m.Groups[1].Value] : m.Value);
    }

    Dict NewSave(Dict af)
    {
        Dict s = ReadDict(Path.Combine(dir, "save.json"));
        foreach (string k in s.Keys.ToList()) {
            if (s[k].EndsWith(".ks")) {
                s[k] = Script(s[k], af);
            }
        }
        return s;
    }

    // ---- small helpers ----------------------------------------------------------------------

    static string G(Dict d, string k)
    {
        string v;
        return d.TryGetValue(k, out v) && v != null ? v : "";
    }

    static int N(string s)
    {
        int n;
        return int.TryParse(s, out n) ? n : 0;
    }

    static float F(string s)
    {
        float f;
        return float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out f) ? f : 0;
    }

    static void Add(Dict d, string k, int n)
    {
        d[k] = (N(G(d, k)) + n).ToString();
    }

    static string V(JObject j, string k)
    {
        return j != null && j[k] != null ? j[k].ToString() : "";
    }

    static Dict Pick(Dict s, params string[] keys)
    {
        Dict r = new Dict();
        foreach (string k in keys) {
            r[k] = G(s, k);
        }
        return r;
    }

    static Dict With(Dict r, Dict s, Func<string, bool> which)
    {
        foreach (KeyValuePair<string, string> kv in s) {
            if (which(kv.Key)) {
                r[kv.Key] = kv.Value;
            }
        }
        return r;
    }

    static int Reexp(int x)
    {
        if (x < 0) x = -x;
        if (x == 0) x = 1;
        double top = 1200 * Math.Pow(3, ((float)x) / 100 - 1.5f);
        double bottom = 100 * Math.Log10(Math.Max(x, 100));
        return (int)Math.Floor((top - bottom) / 10) * 10 / 3;
    }

    // ---- addresses --------------------------------------------------------------------------

    /// <summary>The reply for one address, or null when the address is unknown (404).</summary>
    string Answer(string name, NameValueCollection f)
    {
        string user = f["username"] ?? "", pw = f["pw"] ?? "", uuid = f["uuid"] ?? "", la = f["la"] ?? "", data = f["data"] ?? "";
        string known;
        bool valid = user != "" && accounts.TryGetValue(user, out known) && known == pw;
        string who = valid ? "u:" + user : "d:" + uuid;
        switch (name) {
            case "login.php":
                return valid ? "13" : "0";
            case "signin.php":
                if (user == "" || pw == "" || accounts.ContainsKey(user)) {
                    return "0";
                }
                accounts[user] = pw;
                if (saves.ContainsKey("d:" + uuid)) {
                    saves["u:" + user] = new Dict(saves["d:" + uuid]);
                    kept["u:" + user] = new Dictionary<string, Dict>(kept["d:" + uuid]);
                }
                return "13";
            case "pickerr.php":
                return "";
            case "createorder.php":
            case "orderinfo.php":
                return "order" + (++orders);
            case "verifyorder.php":
            case "checkorder.php":
                return "{\"paid\":\"0\",\"geta\":\"0\"}";
            case "mycheck_google.php":
            case "mycheck_ios.php":
                return "{\"temp\":\"0\"}";
        }
        Dict af = Af(la);
        if (name == "getaf.php") {
            Dict a = new Dict(af);
            a["ab"] = "{\"temp\":\"\",\"" + BundleName + "\":\"" + bundleMd5 + "\"}";
            a["abfiles"] = "{\"open0\":\"" + BundleName + "\"}";
            a["aburl"] = "http://127.0.0.1:" + port + "/ab/";
            a["unc"] = user != "" && !valid ? "1" : "0";
            return JsonConvert.SerializeObject(a);
        }
        Dict s;
        if (!saves.TryGetValue(who, out s)) {
            saves[who] = s = NewSave(af);
            kept[who] = new Dictionary<string, Dict>();
        }
        Dictionary<string, Dict> keep = kept[who];
        JObject j = data.TrimStart().StartsWith("{") ? JObject.Parse(data) : null;
        Dict r = Act(name, s, keep, af, j, data);
        return r == null ? null : JsonConvert.SerializeObject(r);
    }

    Dict Act(string name, Dict s, Dictionary<string, Dict> keep, Dict af, JObject j, string data)
    {
        bool miao = G(s, "onmiao") == "2";
        string mk = miao ? "miao_money" : "money";
        string cha = "cha" + V(j, "tempnum") + "_";
        switch (name) {
            case "getsf.php":
                return s;
            case "getreward.php":
                return With(Pick(s, "num"), s, k => Regex.IsMatch(k, @"^r\d+$"));
            case "getreward0.php":
                return Reward(s, keep, data);
            case "changepw.php":
                return new Dict();
            case "creatcha.php":
                return CreateChars(s, keep, af, V(j, "heroine_name"));
            case "usekeep.php": {
                List<string> picks = new List<string>();
                for (int i = 0; V(j, "n" + i) != "" && picks.Count < 3; i++) {
                    picks.Add(V(j, "n" + i));
                    s["item1_l" + V(j, "n" + i)] = "2";
                }
                s["usekeep"] = string.Join(",", picks);
                return With(new Dict(), s, k => k.StartsWith("item1_l"));
            }
            case "getrecha.php":
                return Prefixed("c" + data + "_", Kept(keep, data));
            case "getrelist3reward.php":
                s[data + "_reeget"] = "2";
                Add(s, "fish", 1);
                return Pick(s, data + "_reeget", "fish");
            case "intoroom.php": {
                s["tempnum"] = data;
                Add(s, "cha" + data + "_meet", 1);
                string label = data != "4" ? "*intoroom" : G(s, "poetend1") == "2" ? "*intoroom_poet1" : "*intoroom_poet";
                s["event1"] = "[jump target=" + label + "]\n" + Script("main.ks", af);
                return Pick(s, "event1", "event1skip", "tempnum", "cha" + data + "_meet");
            }
            case "gotalk.php": {
                string c = "cha" + data + "_";
                Add(s, c + "enyi", 5);
                Add(s, c + "feel", 10);
                string tags = G(af, "eventlisttag_" + G(s, c + "chara"));
                foreach (string t in (tags != "" ? tags : G(af, "eventlisttag")).Split(',')) {
                    if (G(s, c + "ree" + t) != "2") {
                        s[c + "ree" + t] = "2";
                        break;
                    }
                }
                s["event1"] = Script("talk.ks", af);
                return With(Pick(s, "event1", "event1skip"), s, k => k.StartsWith(c) && !k.EndsWith("eventmomo"));
            }
            case "gopoettalk.php":
                s["event1"] = Script("poettalk.ks", af);
                return Pick(s, "event1", "event1skip");
            case "miaogotalk.php":
                Add(s, "miao_cha_enyi", 5);
                s["event1"] = Script("miaotalk.ks", af);
                return Pick(s, "event1", "event1skip", "miao_cha_enyi");
            case "sendmoney.php": {
                int m = Math.Min(N(V(j, "tempmoney")), N(G(s, mk)));
                Add(s, mk, -m);
                Add(s, cha + "money", m);
                Add(s, cha + "enyi", m / 100);
                s[cha + "daymoney"] = "1";
                s["event1"] = Script("sendmoney.ks", af);
                return Pick(s, mk, "event1", "event1skip", cha + "money", cha + "enyi", cha + "daymoney");
            }
            case "sendbook.php": {
                string b = "item2_" + V(j, "tempbook");
                if (G(s, b) == "1") {
                    s[b] = "2";
                    Add(s, cha + "knowledge", 10);
                }
                s[cha + "daybook"] = "1";
                s["event1"] = Script("sendbook.ks", af);
                return Pick(s, b, "event1", "event1skip", cha + "knowledge", cha + "daybook");
            }
            case "gogame1.php":
            case "miaogogame1.php":
                return Game(s, af, j, "1");
            case "gogame2.php":
            case "miaogogame2.php":
                return Game(s, af, j, "2");
            case "gogame3.php":
                return Game3(s);
            case "gopregame1.php":
            case "miaogopregame1.php":
                return Pregame(s, af, j, "1");
            case "gopregame2.php":
            case "miaogopregame2.php":
                return Pregame(s, af, j, "2");
            case "addtime.php":
                return AddTime(s, af, j);
            case "miaoaddtime.php":
                return MiaoAddTime(s, af, j);
            case "upsf.php":
                s[data] = "2";
                return Pick(s, data);
            case "desf.php":
                s[data] = "";
                return Pick(s, data);
            case "changeact.php":
                s[cha + "act"] = V(j, "act");
                s[cha + "lastact"] = V(j, "act");
                return Pick(s, cha + "act", cha + "lastact");
            case "gettro.php": {
                string t = "tro" + V(j, "b");
                if (G(s, t) != "2") {
                    s[t] = "1";
                }
                return Pick(s, t);
            }
            case "end1.php":
            case "end2.php":
            case "endzk1.php":
            case "endzk2.php":
            case "endpoet1.php":
            case "endpoet2.php":
            case "endlu1.php":
            case "endlu2.php":
                s["endstart"] = "3";
                return With(Pick(s, "item3_3", "keepbox", "event_reco", "endstart"), s,
                    k => k.StartsWith("item1_") || Regex.IsMatch(k, @"^cha[123]_(height|name|type)$"));
            case "recokeep.php":
                foreach (string n in V(j, "d").Split('、')) {
                    if ((n == "1" || n == "2" || n == "3") && N(G(s, "item3_3")) > 0 && KeepCount(s) < N(G(s, "keepbox"))) {
                        Add(s, "item3_3", -1);
                        AddKeep(s, keep, Unprefixed("cha" + n + "_", s), Grade(G(s, "cha" + n + "_end")));
                    }
                }
                NewRun(s, af);
                return new Dict();
            case "endlove.php":
                return EndLove(s, keep, af, V(j, "d"));
            case "getballnum.php":
                return Pick(s, "ballnum", "item3_14");
            case "useitem.php": {
                string n = V(j, "itemnum"), it = "item3_" + n;
                if (N(G(s, it)) > 0) {
                    Add(s, it, -1);
                    if (n == "14") {
                        Add(s, "ballnum", 1);
                    } else {
                        s["miao_cha_tired"] = Math.Max(0, N(G(s, "miao_cha_tired")) - 10).ToString();
                    }
                }
                s["noevent"] = "";
                return Pick(s, "noevent", "ballnum", it, "miao_cha_tired");
            }
            case "miaoevent.php":
                return MiaoEvent(s, af);
            case "miaostart.php":
                s[data] = "2";
                if (data == "miao_startevent1") {
                    s["miaodidzy"] = "2";
                }
                return Pick(s, data, "miaodidzy");
            case "miaorest.php":
                s["miao_cha_tired"] = "0";
                s["miao_cha_dayevent2"] = "";
                return Pick(s, "miao_cha_tired", "miao_cha_dayevent2");
            case "miaogacha.php":
                s["gachac"] = "miaoitem1";
                s["gachat"] = "miaoitem1";
                Add(s, "miaoitem1", 1);
                return Pick(s, "gachac", "gachat", "miaoitem1");
            case "buybook.php": {
                int price = N(G(af, "bookc"));
                if (N(G(s, "money")) >= price && G(s, "item2_" + data) != "1") {
                    Add(s, "money", -price);
                    s["item2_" + data] = "1";
                }
                return Pick(s, "money", "item2_" + data);
            }
            case "buyitem.php": {
                string n = V(j, "tempitem");
                int price = N(G(af, "item" + n + "c"));
                if (N(G(s, "fish")) >= price) {
                    Add(s, "fish", -price);
                    Add(s, "item3_" + n, 1);
                }
                return Pick(s, "fish", "money", "item3_" + n);
            }
            case "buymiaoitem.php":
            case "buymiaoitems.php": {
                string b = j != null ? V(j, "b") : data;
                int price = N(G(af, "miaoitem" + b + "c"));
                int n = j != null ? N(V(j, "n")) : 1;
                if (price > 0) {
                    n = Math.Min(n, N(G(s, "miao_money")) / price);
                }
                Add(s, "miao_money", -n * price);
                Add(s, "miaoitem" + b, n);
                return Pick(s, "miao_money", "miaoitem" + b);
            }
            case "salekeep.php": {
                string slot = "item1_" + V(j, "tempitem");
                if (G(s, slot) != "" && G(s, slot) != "-1") {
                    Add(s, "money", N(G(af, "keep" + G(s, slot + "c") + "c")));
                    s[slot] = "-1";
                }
                return Pick(s, "money", slot);
            }
            case "salecoins.php": {
                string c = "coin" + V(j, "b");
                int n = Math.Min(N(V(j, "n")), N(G(s, c)));
                Add(s, c, -n);
                Add(s, "money", n * N(G(af, c + "c")));
                return Pick(s, c, "money");
            }
            case "exchangekeep.php":
                return ExchangeKeep(s, af, j);
            case "exchangefish.php": {
                string t = "tro" + data;
                if (G(s, t) == "1") {
                    s[t] = "2";
                    Add(s, "fish", N(G(af, t + "c")));
                }
                return Pick(s, "fish", t);
            }
        }
        return null;
    }

    // ---- rewards and kept characters --------------------------------------------------------

    Dict Reward(Dict s, Dictionary<string, Dict> keep, string sqlid)
    {
        List<string> left = new List<string>();
        for (int i = 0; i < N(G(s, "num")); i++) {
            string r = G(s, "r" + i);
            JObject o = JObject.Parse(r);
            if (V(o, "sqlid") != sqlid) {
                left.Add(r);
                continue;
            }
            Add(s, "fish", N(V(o, "fish")));
            if (V(o, "keep") != "") {
                AddKeep(s, keep, Kept(keep, V(o, "keep")), V(o, "id_c"), V(o, "keep"));
            }
        }
        for (int i = 0; i < N(G(s, "num")); i++) {
            s.Remove("r" + i);
        }
        s["num"] = left.Count.ToString();
        for (int i = 0; i < left.Count; i++) {
            s["r" + i] = left[i];
        }
        return With(Pick(s, "num", "fish"), s, k => Regex.IsMatch(k, @"^(r\d+|item1_.*)$"));
    }

    /// <summary>A kept character's fields: the player's own, else the template in chars.json.</summary>
    Dict Kept(Dictionary<string, Dict> keep, string id)
    {
        if (keep.ContainsKey(id)) {
            return keep[id];
        }
        JToken t = Chars()["keep"][id];
        return t != null ? t.ToObject<Dict>() : new Dict();
    }

    static Dict Prefixed(string p, Dict d)
    {
        Dict r = new Dict();
        foreach (KeyValuePair<string, string> kv in d) {
            r[p + kv.Key] = kv.Value;
        }
        return r;
    }

    static Dict Unprefixed(string p, Dict s)
    {
        Dict r = new Dict();
        foreach (KeyValuePair<string, string> kv in s) {
            if (kv.Key.StartsWith(p) && !kv.Key.Contains("dayevent") && !kv.Key.EndsWith("eventmomo")) {
                r[kv.Key.Substring(p.Length)] = kv.Value;
            }
        }
        return r;
    }

    static int KeepCount(Dict s)
    {
        int n = 0;
        for (int i = 1; G(s, "item1_" + i) != ""; i++) {
            if (G(s, "item1_" + i) != "-1") n++;
        }
        return n;
    }

    static string Grade(string end)
    {
        return end == "1" ? "10" : end == "2" ? "20" : "30";
    }

    /// <summary>Puts a character in the next empty keep slot (item1_N, its grade, name and level).</summary>
    static void AddKeep(Dict s, Dictionary<string, Dict> keep, Dict fields, string grade, string id = null)
    {
        if (id == null || keep.ContainsKey(id)) {
            int n = 200;
            while (keep.ContainsKey(n.ToString())) n++;
            id = n.ToString();
        }
        keep[id] = fields;
        int i = 1;
        while (G(s, "item1_" + i) != "") i++;
        s["item1_" + i] = id;
        s["item1_" + i + "c"] = grade;
        s["item1_" + i + "name"] = G(fields, "name");
        s["item1_l" + i] = "0";
    }

    Dict CreateChars(Dict s, Dictionary<string, Dict> keep, Dict af, string heroine)
    {
        if (heroine != "") {
            s["heroine_name"] = heroine;
        }
        JArray news = (JArray)Chars()["new"];
        string[] picks = G(s, "usekeep").Split(',', StringSplitOptions.RemoveEmptyEntries);
        for (int n = 1; n <= 3; n++) {
            Dict t = n <= picks.Length ? Kept(keep, G(s, "item1_" + picks[n - 1])) : news[n - 1].ToObject<Dict>();
            foreach (KeyValuePair<string, string> kv in t) {
                s["cha" + n + "_" + kv.Key] = kv.Value;
            }
            for (int i = 1; i <= 6; i++) {
                s["cha" + n + "_day0" + Stats[i]] = G(s, "cha" + n + "_" + Stats[i]);
            }
            s["cha" + n + "_eventmomo"] = Script("momo.ks", af);
        }
        s["cha4_eventmomo"] = Script("poetmomo.ks", af);
        s["usekeep"] = "";
        s["endstart"] = "2";
        s["time"] = "1";
        s["inroom"] = "0";
        s["tempnum"] = "0";
        return s;
    }

    /// <summary>After recokeep.php: a new save that keeps what lasts between runs.</summary>
    void NewRun(Dict s, Dict af)
    {
        Dict last = new Dict(s);
        s.Clear();
        foreach (KeyValuePair<string, string> kv in NewSave(af)) {
            if (!kv.Key.StartsWith("item1_") && !kv.Key.StartsWith("r")) {
                s[kv.Key] = kv.Value;
            }
        }
        foreach (KeyValuePair<string, string> kv in last) {
            if (Regex.IsMatch(kv.Key, @"^(fish|money|keepbox|ballnum|num|r\d+|item[123]_.*|coin\d+|tro\d+|pe\d+|miaoitem\d+|firstgame\d|miao_start.*|miaodidzy)$")) {
                s[kv.Key] = kv.Key.StartsWith("item1_l") ? "0" : kv.Value;
            }
        }
    }

    Dict ExchangeKeep(Dict s, Dict af, JObject j)
    {
        string b = V(j, "b"), stype = G(af, "pri" + b + "t");
        Dict r = new Dict();
        for (int i = 0; V(j, "n" + i) != ""; i++) {
            s["item1_" + V(j, "n" + i)] = "-1";
            r["item1_" + V(j, "n" + i)] = "-1";
        }
        string stack = stype.StartsWith("pe") ? stype : stype.StartsWith("3") ? "item3_11" : stype.StartsWith("2") ? "item3_10" : "item3_9";
        Add(s, stack, -N(V(j, "item")));
        string coin = "coin" + Math.Max(1, Math.Min(N(b), N(G(af, "coincount"))));
        Add(s, coin, 1);
        r[stack] = s[stack];
        r[coin] = s[coin];
        return r;
    }

    // ---- rooms, games and days --------------------------------------------------------------

    Dict Game(Dict s, Dict af, JObject j, string type)
    {
        bool miao = G(s, "onmiao") == "2";
        string mk = miao ? "miao_money" : "money", rank = V(j, "temprank");
        s[mk] = Math.Max(0, N(G(s, mk)) - N(G(af, "game" + type + "cost" + rank))).ToString();
        s["lastgame"] = type + ":" + rank + ":" + V(j, "tempnum");
        // As many beats (bubbles) as the rank's max: hitting every one gives the top grade.
        int n = 2 * N(G(af, "game" + type + "max" + rank)), on = 0;
        Dict r = Pick(s, mk);
        for (int i = 0; i < n; i++) {
            bool b = i % 2 == 0;
            on += b ? 1 : 0;
            r["gamel" + i] = s["gamel" + i] = b ? "1" : "0";
        }
        s["gameln"] = n.ToString();
        s["gametn"] = on.ToString();
        s["paopao"] = "0.2";
        s["gamec"] = "";
        s["event1"] = Script("game" + type + ".ks", af);
        string p = miao ? "miao_cha_" : "cha" + V(j, "tempnum") + "_";
        return With(With(r, Pick(s, "event1", "event1skip", "gameln", "gametn", "paopao", "gamec", "firstgame" + type), k => true),
            s, k => k.StartsWith(p) && !k.EndsWith("eventmomo") && !k.Contains("dayevent"));
    }

    Dict Game3(Dict s)
    {
        JArray quiz = (JArray)Chars()["game3"];
        int n = quiz.Count;
        List<int> order = new List<int>();
        for (int r = 0; r < 10; r++) {
            int p = r % n;
            int[] opts = { p, (p + 1) % n, (p + 2) % n };
            order.Add(p);
            for (int k = 0; k < 3; k++) {
                order.Add(opts[(k + r) % 3]);
            }
        }
        s["lastgame"] = "3:0:0";
        s["game3text"] = string.Join(",", order);
        s["game3dic"] = quiz.ToString(Formatting.None);
        return Pick(s, "firstgame3", "miaoitem1", "game3text", "game3dic");
    }

    Dict Pregame(Dict s, Dict af, JObject j, string type)
    {
        bool miao = G(s, "onmiao") == "2";
        string p = (miao ? "miao_cha_" : "cha" + V(j, "tempnum") + "_") + "game" + type + "mag";
        s[G(s, p + "1") == "" ? p + "1" : p + "2"] = V(j, "tempn");
        s["event1"] = "[jump target=*" + (miao ? "m" : "n") + "]\n" + Script("pregame.ks", af);
        return Pick(s, p + "1", p + "2", "event1", "event1skip");
    }

    /// <summary>Exp from the last mini game: temptouch (sent by addtime) against the table's game values.</summary>
    void ApplyGame(Dict s, Dict af, JObject j)
    {
        string[] g = G(s, "lastgame").Split(':');
        if (g.Length < 3 || V(j, "temptouch") == "") {
            return;
        }
        s["lastgame"] = "";
        string type = g[0], rank = g[1];
        bool miao = G(s, "onmiao") == "2";
        string p = miao ? "miao_cha_" : "cha" + g[2] + "_", stat = type == "1" ? "fame" : type == "2" ? "commu" : "knowledge";
        int touch = N(V(j, "temptouch")), add;
        if (type == "3") {
            add = touch * 30;
            if (G(s, "tempuseitem") == "1" && N(G(s, "miaoitem1")) > 0) {
                add *= 2;
                Add(s, "miaoitem1", -1);
            }
        } else {
            int max = N(G(af, "game" + type + "max" + rank)) * 2;
            int grade = touch >= max ? 3 : touch >= max * 2 / 3f ? 2 : touch >= max / 3f ? 1 : 0;
            add = (int)(touch * F(G(af, "game" + type + "exp" + rank)) * F(G(af, "gamecoe")) * F(G(af, "gamec" + grade)));
            if (G(s, "game" + type + "useitem") == "2" && N(G(s, "item3_" + type)) > 0) {
                add *= 2;
                Add(s, "item3_" + type, -1);
            }
            Add(s, p + "game" + type + "rank" + rank, 1);
            if (grade == 3) {
                s[p + "game" + type + "rank" + rank + "e1"] = "2";
                if (N(rank) < 9 && N(G(s, p + "game" + type + "rank" + (N(rank) + 1))) < 1) {
                    s[p + "game" + type + "rank" + (N(rank) + 1)] = "1";
                }
            }
        }
        int level = N(G(s, p + stat)), exp = N(G(s, p + "game" + type + "exp")) + add;
        while (level < 999) {
            int cx = type == "3" ? N(G(af, "game3exp")) : Reexp(level);
            if (cx <= 0 || exp <= cx) break;
            exp -= cx;
            level++;
        }
        s[p + stat] = level.ToString();
        s[p + "game" + type + "exp"] = exp.ToString();
        Add(s, p + "tired", 5);
        if (miao) {
            Add(s, p + "game" + type + "like", 1);
        }
    }

    /// <summary>The day's summary: last values, up to three changed stats, and a new snapshot.</summary>
    static void Summary(Dict s, string p)
    {
        int c = 1;
        for (int i = 1; i <= 6; i++) {
            string now = G(s, p + Stats[i]), last = G(s, p + "day0" + Stats[i]);
            s[p + "last" + Stats[i]] = last;
            if (last != now && c <= 3) {
                s[p + "change" + c++ + "name"] = i.ToString();
            }
            s[p + "day0" + Stats[i]] = now;
        }
        for (; c <= 3; c++) {
            s[p + "change" + c + "name"] = "";
        }
        s[p + "changerank"] = "";
    }

    static void Merge(Dict s, JObject j, string locked)
    {
        if (j == null) return;
        foreach (JProperty pr in j.Properties()) {
            if (!Regex.IsMatch(pr.Name, "^(" + locked + ")$")) {
                s[pr.Name] = pr.Value.ToString();
            }
        }
    }

    Dict AddTime(Dict s, Dict af, JObject j)
    {
        Merge(s, j, "time|day|mon|daynum|lastday|money|fish|event|endstart|onmiao|la|.*_eventmomo|miao_.*");
        ApplyGame(s, af, j);
        if (G(s, "onpoetevent") == "1") {
            s["onpoetevent"] = "";
            s["poetend1"] = "2";
        }
        int t = N(G(s, "time")) + 1, dn = N(G(s, "daynum"));
        string chaday = Script("chaday.ks", af);
        if (t > 3) {
            t = 1;
            dn++;
            for (int k = 1; k <= 3; k++) {
                Summary(s, "cha" + k + "_");
                s["cha" + k + "_daymoney"] = s["cha" + k + "_daybook"] = "";
                s["cha" + k + "_act"] = "0";
            }
            s["day_showsmr"] = "2";
            s["inroom"] = "0";
            int day = N(G(s, "day")) + 1;
            if (day > 30) {
                day = 1;
                Add(s, "mon", 1);
            }
            s["day"] = day.ToString();
            if (dn > N(G(s, "lastday"))) {
                EndGame(s, af);
            } else {
                s["dayevent"] = Script("day.ks", af);
                if (dn == 2) s["event_send"] = Script("send.ks", af);
                if (dn == N(G(s, "lastday"))) s["dayeventp"] = Script("phone.ks", af);
            }
        } else {
            int tn = N(G(s, "tempnum"));
            s["inroom"] = tn >= 1 && tn <= 4 ? "1" : "0";
            if (dn == 1 && t == 2) s["cha1_dayevent0"] = chaday;
            if (dn == 1 && t == 3) {
                s["cha2_dayevent1"] = chaday;
                s["cha2_dayevent1skip"] = "2";
            }
            if (dn == 2 && t == 2) s["cha3_dayevent2"] = chaday;
        }
        s["time"] = t.ToString();
        s["daynum"] = dn.ToString();
        s["eventtempnum"] = G(s, "tempnum");
        Dict r = Pick(s, "time", "day", "mon", "daynum", "inroom", "tempnum", "eventtempnum", "poetend1", "event", "money", "fish",
            "item3_1", "item3_2", "day_showsmr", "dayevent", "event_send", "dayeventp", "event_end", "event_end1", "event_love",
            "event_endlove", "event_endlove1");
        return With(r, s, k => Regex.IsMatch(k, @"^cha[123]_") && !k.EndsWith("eventmomo"));
    }

    /// <summary>The game's end: ranks by the stats, and the end scripts.</summary>
    void EndGame(Dict s, Dict af)
    {
        List<int> order = new List<int> { 1, 2, 3 };
        order.Sort((a, b) => Score(s, "cha" + b + "_") - Score(s, "cha" + a + "_"));
        List<string> love = new List<string>();
        for (int i = 0; i < 3; i++) {
            s["cha" + order[i] + "_end"] = (i + 1).ToString();
            s["cha" + order[i] + "_endr"] = "0";
        }
        for (int k = 1; k <= 3; k++) {
            if (G(s, "cha" + k + "_equit") != "2") love.Add(k.ToString());
        }
        s["event_end"] = Script("end.ks", af);
        s["event_end1"] = Script("end1.ks", af);
        s["event_love"] = string.Join("、", love);
        s["event_endlove"] = love.Count > 0 ? Script("endlove.ks", af) : "";
        s["event_endlove1"] = Script("love.ks", af);
    }

    static int Score(Dict s, string p)
    {
        return N(G(s, p + "fame")) + N(G(s, p + "commu")) + N(G(s, p + "knowledge")) + N(G(s, p + "enyi"));
    }

    Dict EndLove(Dict s, Dictionary<string, Dict> keep, Dict af, string d)
    {
        for (int k = 1; k <= 3; k++) {
            string p = "cha" + k + "_", e = G(s, p + "end");
            if (G(s, p + "equit") == "2") continue;
            int m = N(G(s, p + "enyi")) * (e == "1" ? 50 : e == "2" ? 10 : e == "3" ? 5 : 1);
            Add(s, "money", d == k.ToString() ? m * 2 : m);
        }
        List<string> reco = new List<string> { "1", "2", "3" };
        string ending;
        if (d == "1" || d == "2" || d == "3") {
            s["event_lovenum"] = d;
            s["event_endlove2"] = Script("love2.ks", af);
            s["event_getkeep"] = "0";
            if (KeepCount(s) < N(G(s, "keepbox"))) {
                s["event_getkeep"] = "1";
                AddKeep(s, keep, Unprefixed("cha" + d + "_", s), Grade(G(s, "cha" + d + "_end")));
                reco.Remove(d);
            }
            string route = G(s, "poetend1") == "2" ? "endpoet" : d == "1" ? "end" : d == "2" ? "endzk" : "endlu";
            ending = route + (route == "endpoet" ? "2" : G(s, "cha" + d + "_end") == "1" ? "1" : "2");
        } else {
            s["event_lovenum"] = "";
            s["event_endlove2"] = "";
            s["event_getkeep"] = "0";
            ending = G(s, "poetend1") == "2" ? "endpoet1" : "end3";
        }
        s["event_endlove2skip"] = "";
        s["event_reco"] = string.Join("、", reco);
        s["event_end2"] = "[jump target=*" + ending + "]\n" + Script("ending.ks", af);
        s["endstart"] = "4";
        return With(Pick(s, "event_lovenum", "event_endlove2", "event_endlove2skip", "event_getkeep", "event_end2", "event_reco", "endstart"),
            s, k => k.StartsWith("item1_"));
    }

    // ---- miao mode --------------------------------------------------------------------------

    static Dict MiaoKeys(Dict s)
    {
        return With(Pick(s, "onmiao", "ballnum", "noevent", "miaodidzy", "item3_14"), s, k => k.StartsWith("miao"));
    }

    Dict MiaoEvent(Dict s, Dict af)
    {
        s["noevent"] = "";
        if (G(s, "onmiao") != "2") {
            if (N(G(s, "ballnum")) <= 0) {
                s["noevent"] = "3";
                return Pick(s, "noevent", "ballnum");
            }
            Add(s, "ballnum", -1);
            s["onmiao"] = "2";
            foreach (string k in new[] { "miao_time=1", "miao_day=1", "miao_mon=5", "miao_daynum=1", "miao_money=1000", "miao_day_showsmr=2",
                "miao_event_end=", "miao_event_end1=", "miao_cha_end=", "miao_cha_endr=", "miao_dayevent=", "miao_cha_dayevent0=",
                "miao_cha_dayevent1=", "miao_cha_dayevent2=", "miao_cha_lastact=7" }) {
                s[k.Split('=')[0]] = k.Split('=')[1];
            }
            foreach (KeyValuePair<string, string> kv in Chars()["miao"].ToObject<Dict>()) {
                s["miao_cha_" + kv.Key] = kv.Value;
            }
            for (int i = 1; i <= 6; i++) {
                s["miao_cha_day0" + Stats[i]] = G(s, "miao_cha_" + Stats[i]);
            }
            s["miaomomo"] = Script("miaomomo.ks", af);
            s["miaoevent"] = Script("miao.ks", af);
        }
        return MiaoKeys(s);
    }

    Dict MiaoAddTime(Dict s, Dict af, JObject j)
    {
        Merge(s, j, "time|day|mon|money|fish|event|endstart|onmiao|la|miao_(time|day|mon|daynum|lastday|money)|miao_.*event.*|miaomomo|miaoevent");
        ApplyGame(s, af, j);
        s["noevent"] = G(s, "onmiao") == "2" ? "" : "2";
        int t = N(G(s, "miao_time")) + 1, dn = N(G(s, "miao_daynum"));
        if (t > 3) {
            t = 1;
            dn++;
            Summary(s, "miao_cha_");
            Add(s, "miao_day", 1);
            s["miao_day_showsmr"] = "";
            if (dn > N(G(s, "miao_lastday"))) {
                int score = Score(s, "miao_cha_");
                s["miao_event_end"] = "1";
                s["miao_event_end1"] = "*end1_1";
                s["miao_cha_end"] = score >= 80 ? "1" : score >= 40 ? "2" : "3";
                s["miao_cha_endr"] = "0";
            } else {
                s["miao_dayevent"] = Script("miaoday.ks", af);
            }
        } else {
            if (dn == 1 && t == 2) s["miao_cha_dayevent0"] = Script("miaochaday.ks", af);
            if (dn == 1 && t == 3) s["miao_cha_dayevent2"] = Script("miaorest.ks", af);
            if (dn == 2 && t == 2) s["miao_cha_dayevent1"] = Script("miaochaday.ks", af);
        }
        s["miao_time"] = t.ToString();
        s["miao_daynum"] = dn.ToString();
        Dict r = MiaoKeys(s);
        r.Remove("miaomomo");
        r.Remove("miaoevent");
        return r;
    }
}
