// Stand-in for the game's servers: one small HTTP program on 127.0.0.1 that serves the SDK's REST API,
// the cloud data store of the game's BaaS classes, and the CDN folder. State lives in memory (optionally
// saved to a file) and is seeded from seed.json. Billing answers unpaid unless a test switches it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    /// <summary>An answer that ends a request early: status plus error message (SDK envelope).</summary>
    class Fail : Exception
    {
        public readonly int Status;
        public Fail(int status, string message) : base(message) { Status = status; }
    }

    /// <summary>One request as the handlers see it.</summary>
    class Req
    {
        public string Method, Path, RawQuery, Text;
        public string[] Seg;
        public Dictionary<string, string> Query = new Dictionary<string, string>();
        public HttpListenerContext Ctx;
        JObject body;
        public JObject Body { get { return body ?? (body = Json.Obj(Text)); } }
        public string Q(string key, string def = null) { string v; return Query.TryGetValue(key, out v) ? v : def; }
        public string Header(string name) { return Ctx.Request.Headers[name]; }
        /// <summary>Absolute URL of this path with a new query (used for nextPage links).</summary>
        public string Link(string query) { return "http://" + Ctx.Request.Url.Authority + Path + "?" + query; }
    }

    static class Json
    {
        public static JToken Parse(string text)
        {
            using (var r = new JsonTextReader(new StringReader(text)) { DateParseHandling = DateParseHandling.None })
                return JToken.ReadFrom(r);
        }
        public static JObject Obj(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new JObject();
            try { return Parse(text) as JObject ?? new JObject(); } catch (JsonException) { return new JObject(); }
        }
        public static string Now() { return DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ss.fffZ"); }
        public static JObject Date(string iso) { return new JObject { ["dateTime"] = iso }; }
        public static JObject Oid(string id) { return new JObject { ["$oid"] = id }; }
        public static string Id(JToken o) { return (string)o["_id"]?["$oid"] ?? (string)o["_id"]; }
    }

    class Program
    {
        public static JObject Seed, State;
        public static string StateFile, CdnDir;
        public static readonly object Lock = new object();

        static int Main(string[] args)
        {
            string seedFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json"), port = null;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
                if (a == "--port") { port = v; i++; }
                else if (a == "--seed") { seedFile = v; i++; }
                else if (a == "--state") { StateFile = v; i++; }
                else if (a == "--cdn") { CdnDir = v; i++; }
                else if (a == "--stdin") new Thread(() => { Console.In.ReadToEnd(); Environment.Exit(0); }) { IsBackground = true }.Start();
                else if (!a.StartsWith("--") && port == null) port = a;
                else { Console.Error.WriteLine("usage: Server.exe [PORT] [--port N] [--seed FILE] [--state FILE] [--cdn DIR] [--stdin]"); return 2; }
            }
            Seed = Json.Obj(File.ReadAllText(seedFile));
            port = port ?? (string)Seed["port"] ?? "5180";
            CdnDir = CdnDir ?? FindCdn();
            State = StateFile != null && File.Exists(StateFile) ? Json.Obj(File.ReadAllText(StateFile)) : new JObject();
            Api.Init();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("stand-in server on http://127.0.0.1:" + port + "/ (cdn: " + (CdnDir ?? "none") + ")");
            while (true)
            {
                var ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        /// <summary>Default CDN folder: LORVINOR/cdn of the repository above the program or the working folder.</summary>
        static string FindCdn()
        {
            foreach (var start in new[] { AppDomain.CurrentDomain.BaseDirectory, Directory.GetCurrentDirectory() })
                for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                {
                    string c = Path.Combine(d.FullName, "LORVINOR", "cdn");
                    if (Directory.Exists(c)) return c;
                }
            return null;
        }

        static void Handle(HttpListenerContext ctx)
        {
            var res = ctx.Response;
            try
            {
                string raw = ctx.Request.RawUrl, path = raw, query = "";
                int q = raw.IndexOf('?');
                if (q >= 0) { path = raw.Substring(0, q); query = raw.Substring(q + 1); }
                path = Uri.UnescapeDataString(path);
                var req = new Req { Ctx = ctx, Method = ctx.Request.HttpMethod, Path = path, RawQuery = query,
                    Seg = path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries) };
                foreach (var kv in query.Split('&'))
                {
                    int e = kv.IndexOf('=');
                    if (e > 0) req.Query[Uri.UnescapeDataString(kv.Substring(0, e))] = Uri.UnescapeDataString(kv.Substring(e + 1));
                }
                using (var sr = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) req.Text = sr.ReadToEnd();
                Console.WriteLine(req.Method + " " + raw);

                if (req.Seg.Length > 0 && req.Seg[0] == "cdn") { ServeFile(req); return; }
                if (req.Seg.Length == 0 || (req.Seg.Length == 1 && req.Seg[0] == "ping")) { Send(res, 200, "pong", "text/plain"); return; }
                if (req.Seg[0] == "cds") { lock (Lock) Cds.Handle(req); return; }
                JToken answer;
                int status = 200;
                try { lock (Lock) answer = Api.Handle(req, ref status); }
                catch (Fail f)
                {
                    status = f.Status;
                    answer = new JObject { ["resources"] = new JArray(), ["errorMessages"] = new JArray(f.Message) };
                }
                Send(res, status, answer.ToString(Formatting.None), "application/json");
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                try { Send(res, 500, new JObject { ["errorMessages"] = new JArray(e.Message) }.ToString(), "application/json"); } catch { }
            }
        }

        public static void Send(HttpListenerResponse res, int status, string text, string type)
        {
            Send(res, status, Encoding.UTF8.GetBytes(text), type + "; charset=utf-8");
        }

        public static void Send(HttpListenerResponse res, int status, byte[] data, string type)
        {
            res.StatusCode = status;
            res.ContentType = type;
            res.Headers["Date"] = DateTime.UtcNow.ToString("r");
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.OutputStream.Close();
        }

        /// <summary>GET /cdn/&lt;path&gt;: a file of the CDN folder; any query (e.g. "?p=") is ignored.</summary>
        static void ServeFile(Req req)
        {
            string rel = string.Join("/", req.Seg.Skip(1));
            string file = CdnDir == null ? null : Path.GetFullPath(Path.Combine(CdnDir, rel));
            if (file == null || !file.StartsWith(Path.GetFullPath(CdnDir)) || !File.Exists(file))
            {
                Send(req.Ctx.Response, 404, "not found", "text/plain");
                return;
            }
            string ext = Path.GetExtension(file).ToLowerInvariant();
            string type = ext == ".json" ? "application/json" : ext == ".txt" ? "text/plain" : ext == ".png" ? "image/png" : "application/octet-stream";
            Send(req.Ctx.Response, 200, File.ReadAllBytes(file), type);
        }

        /// <summary>Writes the state file (when one was given) after a change; access tokens are never saved.</summary>
        public static void Save()
        {
            if (StateFile == null) return;
            string tmp = StateFile + ".tmp";
            File.WriteAllText(tmp, State.ToString(Formatting.None));
            if (File.Exists(StateFile)) File.Delete(StateFile);
            File.Move(tmp, StateFile);
        }
    }
}
