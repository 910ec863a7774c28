// Stand-in for Unity's WWW, WWWForm and UnityWebRequest: not Unity. Real HTTP through HttpClient,
// polled each frame. When Loop.Server (GAME_SERVER) is set it replaces the scheme, host and port of
// every address, so all traffic goes to the server stand-in. With Loop.NetworkOff a request fails
// at once, as a device's does with no network.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    internal class Net
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(100) };
        internal static readonly List<Net> live = new List<Net>();   // until the game has seen the reply
        readonly CancellationTokenSource cts = new CancellationTokenSource();
        volatile bool done;
        bool counted = true;
        internal int status;
        internal byte[] body = new byte[0];
        internal string error;

        internal Net(string url, byte[] form)
        {
            lock (live) live.Add(this);
            if (Loop.NetworkOff) { error = "Cannot resolve destination host"; counted = false; done = true; return; }
            url = Rewrite(url);
            Interlocked.Increment(ref Loop.inflight);
            Task.Run(async () =>
            {
                try
                {
                    HttpResponseMessage r;
                    if (form != null)
                    {
                        var c = new ByteArrayContent(form);
                        c.Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
                        r = await client.PostAsync(url, c, cts.Token);
                    }
                    else r = await client.GetAsync(url, cts.Token);
                    status = (int)r.StatusCode;
                    body = await r.Content.ReadAsByteArrayAsync(cts.Token);
                    if (!r.IsSuccessStatusCode) error = status + " " + r.ReasonPhrase;
                }
                catch (Exception ex) { error = cts.IsCancellationRequested ? "Request aborted" : ex.Message; }
                Uncount();
                done = true;
            });
        }

        // The game has seen the reply once it reads isDone as true (Loop.Settle waits for that).
        internal bool isDone { get { if (done) Hand(); return done; } }
        internal void Cancel() { cts.Cancel(); Uncount(); Hand(); }
        void Hand() { lock (live) live.Remove(this); }
        void Uncount()
        {
            lock (live) { if (counted) { counted = false; Interlocked.Decrement(ref Loop.inflight); } }
        }

        internal string Text()
        {
            int skip = body.Length >= 3 && body[0] == 0xEF && body[1] == 0xBB && body[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(body, skip, body.Length - skip);
        }

        internal static string Rewrite(string url)
        {
            if (string.IsNullOrEmpty(Loop.Server)) return url;
            var s = new Uri(Loop.Server);
            return new UriBuilder(new Uri(url)) { Scheme = s.Scheme, Host = s.Host, Port = s.Port }.Uri.AbsoluteUri;
        }
    }

    public class WWWForm
    {
        List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) { fields.Add(new KeyValuePair<string, string>(fieldName, value ?? "")); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public byte[] data
        {
            get { return Encoding.UTF8.GetBytes(string.Join("&", fields.Select(f => Uri.EscapeDataString(f.Key) + "=" + Uri.EscapeDataString(f.Value)))); }
        }
    }

    // GET, or a form POST; text is the body also when error is set (a non-2xx status).
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly Net req;
        public WWW(string url) { req = new Net(url, null); }
        public WWW(string url, WWWForm form) { req = new Net(url, form.data); }
        public bool isDone { get { return req.isDone; } }
        public override bool keepWaiting { get { return !req.isDone; } }
        public byte[] bytes { get { return req.isDone ? req.body : new byte[0]; } }
        public string text { get { return req.isDone ? req.Text() : ""; } }
        public string error { get { return req.isDone ? req.error : null; } }
        public void Dispose() { if (!req.isDone) req.Cancel(); }
    }
}

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        readonly string url;
        Net req;
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            req = new Net(url, null);
            return new UnityWebRequestAsyncOperation { webRequest = this, check = () => req.isDone };
        }
        public bool isDone { get { return req != null && req.isDone; } }
        public bool isNetworkError { get { return isDone && req.status == 0; } }
        public bool isHttpError { get { return isDone && req.status >= 400; } }
        public string error { get { return isDone ? req.error : null; } }
        public void Dispose() { if (req != null && !req.isDone) req.Cancel(); }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest;
    }

    public static class UnityWebRequestAssetBundle
    {
        /// <summary>
        /// Returns a plain GET request with no bundle download handler, unlike Unity, whose request
        /// can give the loaded asset bundle.
        /// </summary>
        public static UnityWebRequest GetAssetBundle(string uri) { return new UnityWebRequest(uri); }
    }
}
