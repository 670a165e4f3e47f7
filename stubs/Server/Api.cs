// Stand-in for the game's servers: the FENREREN SDK's REST API (root-mounted /v1, /v2, /oauth/token,
// /v1/admin) computed from the request against the in-memory state, plus the test-only /standin switches.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    static class Api
    {
        static JObject S { get { return Program.State; } }
        static JObject Seed { get { return Program.Seed; } }
        static string AppId { get { return (string)Seed["app"]["id"]; } }
        static readonly HashSet<string> Tokens = new HashSet<string>(), AdminTokens = new HashSet<string>();
        static readonly Random Rng = new Random();
        static readonly string[] Catalogues = { "currencies", "gachas", "products", "assets", "formulas", "stores" };
        static readonly string[] Logins = { "facebook", "google", "custom", "anonymous" };
        static Dictionary<string, JObject> Cur, Gacha, Product, Formula;
        /// <summary>Test-only switch (POST /standin/billing {"paid":true}); billing answers unpaid otherwise.</summary>
        static bool BillingPaid;

        public static void Init()
        {
            foreach (var k in new[] { "clients", "identities", "users", "profiles", "banks", "ents", "purchases", "friends", "blocks", "stamps" })
                if (!(S[k] is JObject)) S[k] = new JObject();
            foreach (var k in new[] { "invites", "analytics" })
                if (!(S[k] is JArray)) S[k] = new JArray();
            if (!(S["assets"] is JArray))
            {
                var assets = new JArray();
                foreach (JObject a in Seed["assets"])
                {
                    var custom = (JObject)(Seed["assetDefaults"]?[(string)a["assetType"]]?.DeepClone() ?? new JObject());
                    custom.Merge(a["custom"]);
                    a["custom"] = custom;
                    a["appId"] = AppId;
                    if (a["description"] == null) a["description"] = "";
                    assets.Add(Ided(a));
                }
                S["assets"] = assets;
            }
            foreach (var c in Catalogues)
                if (S["stamps"][c] == null) S["stamps"][c] = Json.Now();
            Cur = Index("currencies");
            foreach (var c in Cur.Values)
                foreach (var kv in new Dictionary<string, JToken> { { "appId", AppId }, { "developerId", "standin" }, { "active", true },
                    { "platform", new JArray() }, { "canServerEdit", true }, { "canClientEdit", true } })
                    if (c[kv.Key] == null) c[kv.Key] = kv.Value;
            Gacha = Index("gachas"); Product = Index("products"); Formula = Index("formulas"); Index("stores");
        }

        static JObject Ided(JObject o)
        {
            if (o["_id"] is JValue) o["_id"] = Json.Oid((string)o["_id"]);
            return o;
        }

        static Dictionary<string, JObject> Index(string key)
        {
            return Seed[key].Cast<JObject>().Select(Ided).ToDictionary(o => Json.Id(o));
        }

        static string NewId()
        {
            long seq = (long?)S["seq"] ?? 0;
            S["seq"] = ++seq;
            return string.Format("{0:x8}{1:x16}", DateTimeOffset.UtcNow.ToUnixTimeSeconds(), seq);
        }

        static JObject Env(IEnumerable<JToken> items) { return new JObject { ["resources"] = new JArray(items.ToArray()) }; }
        static JObject Env(params JToken[] items) { return Env((IEnumerable<JToken>)items); }
        static T Need<T>(T item, string what) where T : class { if (item == null) throw new Fail(400, what); return item; }
        static JObject Sub(string key, string id)
        {
            var o = S[key][id] as JObject;
            if (o == null) S[key][id] = o = new JObject();
            return o;
        }
        static JArray List(string key, string id)
        {
            var a = S[key][id] as JArray;
            if (a == null) S[key][id] = a = new JArray();
            return a;
        }

        /// <summary>Sorted by id, "count" per page, "last" cursor, "nextPage" link while more remain.</summary>
        static JObject Paged(Req req, IEnumerable<JToken> items, int defCount)
        {
            string last = req.Q("last");
            var list = items.OrderBy(Json.Id, StringComparer.Ordinal)
                .Where(x => last == null || string.CompareOrdinal(Json.Id(x), last) > 0).ToList();
            int count;
            if (!int.TryParse(req.Q("count"), out count) || count <= 0) count = defCount;
            var env = Env(list.Take(count));
            if (list.Count > count)
            {
                var q = req.Query.Where(k => k.Key != "last").Select(k => k.Key + "=" + k.Value).ToList();
                q.Add("last=" + Json.Id(list[count - 1]));
                env["nextPage"] = req.Link(string.Join("&", q));
            }
            return env;
        }

        static JObject One(JToken item, ref int status)
        {
            if (item == null) { status = 404; return Env(); }
            return Env(item);
        }

        public static JToken Handle(Req req, ref int status)
        {
            var s = req.Seg;
            JToken answer = Route(req, s, ref status);
            if (req.Method != "GET") Program.Save();
            return answer;
        }

        static JToken Route(Req req, string[] s, ref int status)
        {
            if (s.Length >= 2 && s[s.Length - 2] == "oauth" && s[s.Length - 1] == "token") return Token(req, ref status);
            if (s[0] == "standin") return Switch(req);
            if (req.Method == "POST" && s.Any(x => x == "analytics" || x == "events"))
            {
                var events = (JArray)S["analytics"];
                events.Add(new JObject { ["path"] = req.Path, ["at"] = Json.Now(), ["body"] = req.Text.TrimStart().StartsWith("{") ? (JToken)req.Body : req.Text });
                while (events.Count > 1000) events.RemoveAt(0);
                return Env();
            }
            if (s[0] == "v1" && s.Length >= 4 && s[1] == "admin" && s[2] == "apps")
            {
                CheckToken(req, true);
                return Admin(req, s, ref status);
            }
            if ((s[0] == "v1" || s[0] == "v2") && s.Length >= 5 && s[1] == "app")
            {
                CheckToken(req, false);
                if (s[2] != AppId) throw new Fail(400, "Unknown app " + s[2]);
                if (s[0] == "v1" && s[3] == "apps" && s[4] == "versions" && s.Length == 7 && s[6] == "assets")
                    return Paged(req, S["assets"], 500);
                if (s[3] == "version" && s.Length > 5)
                {
                    var p = s.Skip(5).ToArray();
                    if (s[0] == "v2" && p[0] == "profiles" && p.Length == 1 && req.Method == "GET")
                        return Paged(req, S["profiles"].Values().Where(x => (string)x["identityId"] == req.Q("identityId")), 100);
                    if (s[0] == "v1") return V1(req, p, ref status);
                }
            }
            throw new Fail(404, "No such endpoint: " + req.Method + " " + req.Path);
        }

        static JToken Token(Req req, ref int status)
        {
            var form = new Dictionary<string, string>(req.Query);
            foreach (var kv in req.Text.Split('&'))
            {
                int e = kv.IndexOf('=');
                if (e > 0) form[Uri.UnescapeDataString(kv.Substring(0, e))] = Uri.UnescapeDataString(kv.Substring(e + 1));
            }
            foreach (var p in req.Body.Properties()) form[p.Name] = (string)p.Value;
            string id, secret;
            form.TryGetValue("client_id", out id);
            form.TryGetValue("client_secret", out secret);
            var tokens = id == AppId && secret == (string)Seed["app"]["secret"] ? Tokens
                : id == (string)Seed["admin"]["id"] && secret == (string)Seed["admin"]["secret"] ? AdminTokens : null;
            if (tokens == null)
            {
                status = 401;
                return new JObject { ["error"] = "invalid_client", ["errorMessages"] = new JArray("Unknown client id or secret") };
            }
            string token = Guid.NewGuid().ToString("N");
            tokens.Add(token);
            return new JObject { ["access_token"] = token, ["token_type"] = "bearer" };
        }

        static void CheckToken(Req req, bool admin)
        {
            string t = req.Header("access_token");
            if (t == null || !(Tokens.Contains(t) || AdminTokens.Contains(t)))
                throw new Fail(401, "Invalid or expired access token");
            if (admin && !AdminTokens.Contains(req.Header("admin_access_token") ?? ""))
                throw new Fail(401, "Invalid or expired admin access token");
        }

        /// <summary>Test-only switches: expire tokens, make billing answer paid, dump or reset the state.</summary>
        static JToken Switch(Req req)
        {
            switch (req.Seg.Length > 1 ? req.Seg[1] : "")
            {
                case "expire-tokens":
                    int n = Tokens.Count + AdminTokens.Count;
                    Tokens.Clear(); AdminTokens.Clear();
                    return new JObject { ["expired"] = n };
                case "billing":
                    if (req.Method == "POST") BillingPaid = (bool?)req.Body["paid"] ?? false;
                    return new JObject { ["paid"] = BillingPaid };
                case "state":
                    return S;
                case "reset":
                    Program.State = new JObject();
                    Init();
                    return new JObject { ["reset"] = true };
            }
            throw new Fail(404, "Unknown switch");
        }

        static JToken V1(Req req, string[] p, ref int status)
        {
            string m = req.Method;
            var b = req.Body;
            switch (p[0])
            {
                case "clients":
                    if (m == "POST")
                    {
                        string id = NewId();
                        b.Remove("lastUpdatedBy");
                        b["_id"] = Json.Oid(id);
                        if (b["deviceIds"] == null) b["deviceIds"] = new JObject();
                        b["createdAt"] = Json.Date(Json.Now());
                        S["clients"][id] = b;
                        return Env(b);
                    }
                    break;
                case "identities":
                    if (m == "POST" && p.Length == 1) return Env(Identify(b));
                    if (m == "PUT" && p.Length == 2) return Env(AddLogins(Need(S["identities"][p[1]] as JObject, "Unknown identity"), b));
                    break;
                case "users":
                    return Users(req, p, ref status);
                case "profiles":
                    return Profiles(req, p, ref status);
                case "config":
                    return Config(req, p, ref status);
            }
            throw new Fail(404, "No such endpoint: " + m + " " + req.Path);
        }

        // ---- identities, users, profiles ----

        static bool SameLogin(string kind, JToken a, JToken b)
        {
            Func<string, bool> eq = k => a[k] != null && (string)a[k] == (string)b[k];
            switch (kind)
            {
                case "facebook": return eq("facebookId") || eq("thirdPartyId");
                case "google": return eq("googleId");
                case "custom": return eq("userId") && (string)a["authenticationProviderId"] == (string)b["authenticationProviderId"];
                default: return eq("id");
            }
        }

        static JObject Owner(string kind, JToken info)
        {
            return S["identities"].Values().Cast<JObject>().FirstOrDefault(i => i[kind] is JObject && SameLogin(kind, info, i[kind]));
        }

        /// <summary>POST identities: find-or-create by login (same facebook/google/custom/anonymous id, same identity).</summary>
        static JObject Identify(JObject b)
        {
            var found = Logins.Where(k => b[k] is JObject).Select(k => Owner(k, b[k])).FirstOrDefault(x => x != null);
            if (found == null)
            {
                string id = NewId(), uid = NewId();
                found = new JObject { ["_id"] = Json.Oid(id), ["appIds"] = new JArray(AppId), ["userId"] = uid, ["createdAt"] = Json.Date(Json.Now()) };
                S["identities"][id] = found;
                S["users"][uid] = new JObject { ["_id"] = Json.Oid(uid), ["identityId"] = id, ["deviceIds"] = new JArray(), ["profiles"] = new JObject() };
            }
            string client = (string)b["clientId"];
            var devices = (JArray)S["users"][(string)found["userId"]]["deviceIds"];
            if (client != null && !devices.Any(d => (string)d == client)) devices.Add(client);
            return AddLogins(found, b);
        }

        /// <summary>PUT identities/{id}: adds login info. A login owned by another identity moves only if that one has no profiles.</summary>
        static JObject AddLogins(JObject identity, JObject b)
        {
            foreach (var kind in Logins.Where(k => b[k] is JObject))
            {
                var other = Owner(kind, b[kind]);
                if (other != null && other != identity)
                {
                    if (S["profiles"].Values().Any(pr => (string)pr["identityId"] == Json.Id(other)))
                        throw new Fail(409, "This " + kind + " login belongs to another identity");
                    other.Remove(kind);
                }
                var info = identity[kind] as JObject ?? new JObject();
                info.Merge(b[kind]);
                identity[kind] = info;
            }
            return identity;
        }

        static JToken Users(Req req, string[] p, ref int status)
        {
            if (p.Length < 2) throw new Fail(404, "No such endpoint");
            var user = S["users"][p[1]] as JObject;
            if (p.Length == 2 && req.Method == "GET") return One(user, ref status);
            Need(user, "Unknown user " + p[1]);
            if (p.Length == 3 && p[2] == "contact" && req.Method == "PUT")
            {
                var c = new JObject();
                foreach (var k in new[] { "emails", "phones" }) if (req.Body[k] is JArray) c[k] = req.Body[k];
                user["contact"] = c;
                return Env(c);
            }
            if (p.Length >= 3 && p[2] == "socialities") return Social.Handle(req, p[1], p.Skip(3).ToArray(), ref status);
            throw new Fail(404, "No such endpoint");
        }

        static JToken Profiles(Req req, string[] p, ref int status)
        {
            var b = req.Body;
            string m = req.Method;
            if (p.Length == 1 && m == "POST")
            {
                var identity = Need(S["identities"][(string)b["identityId"] ?? ""] as JObject, "Unknown identity");
                string pid = NewId(), uid = (string)identity["userId"], app = (string)b["appId"] ?? AppId, now = Json.Now();
                var prof = new JObject { ["_id"] = Json.Oid(pid), ["appId"] = app, ["userId"] = uid, ["identityId"] = Json.Id(identity),
                    ["custom"] = b["custom"] as JObject ?? new JObject(), ["createdAt"] = Json.Date(now), ["lastUpdatedAt"] = Json.Date(now), ["lastUpdatedBy"] = "sdk" };
                S["profiles"][pid] = prof;
                var map = (JObject)S["users"][uid]["profiles"];
                ((JArray)(map[app] ?? (map[app] = new JArray()))).Add(pid);
                foreach (var c in Cur.Values.Where(c => c["start"] != null)) Bank(pid, c)["totalUnits"] = (long)c["start"];
                foreach (var a in Seed["starterAssets"] ?? new JArray()) NewEnt(pid, (string)a, null);
                return Env(prof);
            }
            if (p.Length < 2) throw new Fail(404, "No such endpoint");
            string id = p[1];
            var profile = S["profiles"][id] as JObject;
            if (p.Length == 2 && m == "GET") return One(profile, ref status);
            Need(profile, "Unknown profile " + id);
            if (p.Length == 2 && m == "PUT")
            {
                if (b["custom"] is JObject) profile["custom"] = b["custom"];
                profile["lastUpdatedAt"] = Json.Date(Json.Now());
                return Env(profile);
            }
            switch (p[2])
            {
                case "currencies": return Currencies(req, id, p, ref status);
                case "gachas": if (p.Length == 4 && m == "PUT") return Play(id, p[3], b); break;
                case "entitlements": return Entitlements(req, id, p, ref status);
                case "purchases": return Purchases(req, id, p, ref status);
            }
            throw new Fail(404, "No such endpoint");
        }

        // ---- config and catalogues ----

        static JObject VersionRecord()
        {
            var dirty = new JObject();
            foreach (var c in Catalogues) dirty[c] = Json.Date((string)S["stamps"][c]);
            var v = (JObject)Seed["config"].DeepClone();
            v["_id"] = Json.Oid((string)v["_id"]);
            v["appId"] = AppId;
            v["cacheDirtyAt"] = dirty;
            return v;
        }

        static JToken Config(Req req, string[] p, ref int status)
        {
            if (req.Method != "GET") throw new Fail(404, "No such endpoint");
            if (p.Length == 1) return Env(VersionRecord());
            Dictionary<string, JObject> index = null;
            switch (p[1])
            {
                case "currencies": index = Cur; break;
                case "gachas": index = Gacha; break;
                case "products": index = Product; break;
                case "stores": return Env(Seed["stores"].Children());
                case "assets":
                    if (p.Length == 2)
                    {
                        var all = S["assets"].Where(a => (req.Q("name") == null || (string)a["name"] == req.Q("name"))
                            && (req.Q("assetType") == null || (string)a["assetType"] == req.Q("assetType")));
                        return Paged(req, all, 500);
                    }
                    if (p[2] == "types") return Env(S["assets"].Select(a => (string)a["assetType"]).Distinct().Select(t => (JToken)t));
                    if (p[2] == "formula")
                    {
                        if (p.Length == 3) return Paged(req, Formula.Values, 500);
                        index = Formula; p = p.Skip(1).ToArray();
                    }
                    break;
            }
            if (index == null) throw new Fail(404, "No such endpoint");
            if (p.Length == 2) return Env(index.Values);
            JObject item;
            index.TryGetValue(p[2], out item);
            return One(item, ref status);
        }

        static JObject Asset(string name) { return S["assets"].Cast<JObject>().FirstOrDefault(a => (string)a["name"] == name); }

        // ---- currencies and energy ----

        static JObject CurByName(string name) { return Cur.Values.FirstOrDefault(c => (string)c["name"] == name); }
        static JObject CurById(JToken id) { JObject c; Cur.TryGetValue((string)id ?? "", out c); return Need(c, "Unknown currency " + id); }

        /// <summary>The profile's bank of a currency (its receipt), created at the lower bound (energy: full); energy recharges over time.</summary>
        static JObject Bank(string pid, JObject cur, bool create = true)
        {
            string cid = Json.Id(cur);
            var banks = Sub("banks", pid);
            var bank = banks[cid] as JObject;
            if (bank == null && create)
                banks[cid] = bank = new JObject { ["_id"] = Json.Oid(NewId()), ["currencyTypeId"] = cid, ["profileId"] = pid,
                    ["totalUnits"] = (long)cur["bounds"][0][cur["rechargeDurationS"] != null ? "upper" : "lower"], ["updatedAt"] = Json.Date(Json.Now()) };
            if (bank != null && cur["rechargeDurationS"] is JArray durations)
            {
                long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), from = (long?)bank["rechargedAt"] ?? now;
                long dur = Math.Max(1, (long)durations[0]), upper = (long)cur["bounds"][0]["upper"], units = (long)bank["totalUnits"];
                long n = (now - from) / dur;
                if (units < upper && n > 0) { bank["totalUnits"] = Math.Min(upper, units + n); from += n * dur; }
                bank["rechargedAt"] = (long)bank["totalUnits"] >= upper ? now : from;
            }
            return bank;
        }

        /// <summary>Checks (and unless dry, applies) a change of balance against the bound of the rule.</summary>
        static JObject Change(string pid, JObject cur, long amount, int rule, bool dry = false)
        {
            var bank = Bank(pid, cur);
            var bounds = (JArray)cur["bounds"];
            var bound = bounds[Math.Max(0, Math.Min(rule, bounds.Count - 1))];
            long total = (long)bank["totalUnits"] + amount;
            if (total < (long)bound["lower"])
                throw new Fail(400, "Failed Bound Constraint: " + cur["name"] + " would fall below its lower bound " + bound["lower"]);
            if (total > (long)bound["upper"])
                throw new Fail(400, "Failed Bound Constraint: " + cur["name"] + " would rise above its upper bound " + bound["upper"]);
            if (!dry)
            {
                bank["totalUnits"] = total;
                bank["updatedAt"] = Json.Date(Json.Now());
            }
            return bank;
        }

        /// <summary>Charges a price; a balance that is too low answers "Insufficient funds".</summary>
        static JObject Charge(string pid, JObject cur, long amount)
        {
            try { Change(pid, cur, -amount, 0, true); }
            catch (Fail) { throw new Fail(400, "Insufficient funds"); }
            return Change(pid, cur, -amount, 0);
        }

        static JToken Currencies(Req req, string pid, string[] p, ref int status)
        {
            var b = req.Body;
            if (p.Length == 3 && req.Method == "GET")
                return Env(Cur.Values.Select(c => Bank(pid, c, false)).Where(x => x != null));
            var cur = CurById(p.Length > 3 ? p[3] : "");
            if (p.Length == 4 && req.Method == "GET")
            {
                var bank = Bank(pid, cur, false);
                if (bank == null && cur["rechargeDurationS"] != null) throw new Fail(400, "Currency Bank is empty");
                return One(bank, ref status);
            }
            if (p.Length == 4 && req.Method == "PUT")
                return Env(Change(pid, cur, (long?)b["amount"] ?? 0, (int?)b["ruleIndex"] ?? 0));
            if (p.Length == 5 && p[4] == "convert" && req.Method == "PUT")
            {
                var rules = cur["exchangeRules"] as JArray;
                int ri = (int?)b["ruleIndex"] ?? 0;
                long k = (long?)b["coefficient"] ?? 1;
                if (rules == null || ri < 0 || ri >= rules.Count || k <= 0) throw new Fail(400, "No such exchange rule");
                var rule = rules[ri];
                var to = CurById(rule["toCurrencyId"]);
                long gain = (long)rule["toUnits"] * k;
                Change(pid, to, gain, 0, true);
                var from = Charge(pid, cur, (long)rule["fromUnits"] * k);
                return Env(new JObject { ["from"] = from, ["to"] = Change(pid, to, gain, 0) });
            }
            throw new Fail(404, "No such endpoint");
        }

        // ---- gachas, entitlements, conversions ----

        static JToken Pick(IEnumerable<JToken> items)
        {
            var list = items.ToList();
            long total = list.Sum(x => Math.Max(0, (long?)x["weight"] ?? 0)), r = (long)(Rng.NextDouble() * total);
            foreach (var x in list)
            {
                r -= Math.Max(0, (long?)x["weight"] ?? 0);
                if (r < 0) return x;
            }
            return list.LastOrDefault();
        }

        /// <summary>The double-quoted names of a criteria, e.g. assetName in ["A","B"].</summary>
        static List<string> Quoted(string criteria)
        {
            return (criteria ?? "").Split('"').Where((x, i) => i % 2 == 1).ToList();
        }

        static JObject Ents(string pid) { return Sub("ents", pid); }

        static JObject NewEnt(string pid, string assetName, JObject custom)
        {
            Need(Asset(assetName ?? ""), "Unknown asset " + assetName);
            string id = NewId(), now = Json.Now();
            var e = new JObject { ["_id"] = Json.Oid(id), ["assetName"] = assetName, ["profileId"] = pid, ["custom"] = custom ?? new JObject(),
                ["createdAt"] = Json.Date(now), ["lastUpdatedAt"] = Json.Date(now), ["lastUpdatedBy"] = "sdk" };
            Ents(pid)[id] = e;
            return e;
        }

        /// <summary>PUT profiles/{pid}/gachas/{gid}: charges the input's price, draws by bucket weight, grants entitlements.</summary>
        static JToken Play(string pid, string gid, JObject b)
        {
            JObject g, prod;
            Gacha.TryGetValue(gid, out g);
            if (g == null || !(bool)g["enable"]) throw new Fail(400, "Unknown or disabled gacha");
            string prodId = (string)b["productId"] ?? "";
            Product.TryGetValue(prodId, out prod);
            if (prod == null || (bool?)prod["enable"] == false || !g["productIds"].Any(x => (string)x == prodId))
                throw new Fail(400, "Product " + prodId + " is not an input of this gacha");
            var buckets = (g["buckets"] as JArray ?? new JArray()).Where(x => Quoted((string)x["criteria"]).Any(n => Asset(n) != null)).ToList();
            if (buckets.Count == 0) throw new Fail(400, "Gacha has no contents");
            var price = prod["price"] as JObject;
            if (price != null && (long?)price["count"] > 0)
                Charge(pid, CurByName((string)price["name"]) ?? CurById(price["currencyTypeId"]), (long)price["count"]);
            var won = new List<JToken>();
            for (int i = Math.Max(1, (int?)prod["unit"] ?? 1); i > 0; i--)
            {
                var names = Quoted((string)Pick(buckets)["criteria"]).Where(n => Asset(n) != null).ToList();
                won.Add(NewEnt(pid, names[Rng.Next(names.Count)], null));
            }
            return Env(won);
        }

        static JToken Entitlements(Req req, string pid, string[] p, ref int status)
        {
            var ents = Ents(pid);
            var b = req.Body;
            string m = req.Method;
            if (p.Length == 3 && m == "GET") return Paged(req, ents.Values(), 1000);
            if (p.Length == 3 && m == "POST") return Env(NewEnt(pid, (string)b["assetName"], b["custom"] as JObject));
            if (p.Length == 4 && p[3] == "reactions" && m == "POST") return Env(Convert(pid, b));
            var e = p.Length == 4 ? ents[p[3]] as JObject : null;
            if (m == "GET") return One(e, ref status);
            Need(e, "Unknown entitlement");
            if (m == "PUT")
            {
                if (b["custom"] is JObject) e["custom"] = b["custom"];
                e["lastUpdatedAt"] = Json.Date(Json.Now());
                return Env(e);
            }
            if (m == "DELETE") { ents.Remove(p[3]); return Env(e); }
            throw new Fail(404, "No such endpoint");
        }

        /// <summary>POST entitlements/reactions: consumes the ingredients of a formula and provisions a weighted outcome.</summary>
        static JObject Convert(string pid, JObject b)
        {
            JObject f;
            Formula.TryGetValue((string)b["formulaId"] ?? "", out f);
            if (f == null || !(bool)f["enabled"]) throw new Fail(400, "Unknown or disabled formula");
            var ents = Ents(pid);
            var picked = new Dictionary<string, List<JObject>>();
            var taken = new HashSet<JObject>();
            foreach (var ing in f["ingredients"]["entitlements"] ?? new JArray())
            {
                string iid = (string)ing["ingredientId"];
                var names = Quoted((string)ing["criteria"]);
                var given = b["ingredients"]?[iid] as JArray;
                var chosen = given != null
                    ? given.Select(x => ents[(string)x] as JObject).ToList()
                    : ents.Values().Cast<JObject>().Where(e => names.Contains((string)e["assetName"]) && !taken.Contains(e)).Take((int)ing["count"]).ToList();
                if (chosen.Count < (int)ing["count"] || chosen.Any(e => e == null || taken.Contains(e) || !names.Contains((string)e["assetName"])))
                    throw new Fail(400, "Not enough matching entitlements for ingredient " + iid);
                chosen.ForEach(e => taken.Add(e));
                picked[iid] = chosen;
            }
            var costs = (f["ingredients"]["currencies"] ?? new JArray()).Select(c => new { cur = CurById(c["currencyTypeId"]), n = (long)c["count"] }).ToList();
            foreach (var c in costs)
                try { Change(pid, c.cur, -c.n, 0, true); } catch (Fail) { throw new Fail(400, "Insufficient funds"); }
            var outcome = Pick(f["outcomes"]);
            var oe = outcome["entitlements"] as JObject ?? new JObject();
            var receipts = new JArray(costs.Select(c => Change(pid, c.cur, -c.n, 0)).ToArray());
            foreach (var c in outcome["currencies"] ?? new JArray())
                receipts.Add(Change(pid, CurById(c["currencyTypeId"]), (long)c["count"], 0));
            var consumedIds = oe["consumed"] != null ? oe["consumed"].Select(x => (string)x) : picked.Keys;
            var consumed = new JArray();
            foreach (var e in consumedIds.Where(picked.ContainsKey).SelectMany(k => picked[k]))
            {
                ents.Remove(Json.Id(e));
                consumed.Add(e);
            }
            var updated = new JArray();
            foreach (var u in oe["updated"] ?? new JArray())
                foreach (var e in picked.ContainsKey((string)u["ingredientId"] ?? "") ? picked[(string)u["ingredientId"]] : new List<JObject>())
                    if (ents[Json.Id(e)] != null)
                    {
                        ((JObject)e["custom"]).Merge(u["custom"]);
                        e["lastUpdatedAt"] = Json.Date(Json.Now());
                        updated.Add(e);
                    }
            var added = new JArray();
            foreach (var a in oe["added"] ?? new JArray())
                for (long i = (long?)a["count"] ?? 1; i > 0; i--)
                    added.Add(NewEnt(pid, (string)a["assetName"], (JObject)a["custom"]?.DeepClone()));
            var result = new JObject { ["formulaId"] = Json.Id(f),
                ["outcome"] = new JObject { ["name"] = outcome["name"], ["entitlements"] = new JObject { ["added"] = added, ["consumed"] = consumed, ["updated"] = updated }, ["currencies"] = receipts } };
            foreach (var k in new[] { "transactionId", "platform", "ipAddress" }) if (b[k] != null) result[k] = b[k];
            return result;
        }

        // ---- purchases ----

        /// <summary>POST purchases: billing checks the receipt (unpaid unless switched): Rejected, or Fulfilled and the sku provisioned.</summary>
        static JToken Purchases(Req req, string pid, string[] p, ref int status)
        {
            var list = Sub("purchases", pid);
            if (req.Method == "GET") return p.Length == 3 ? Env(list.Values()) : One(list[p[3]], ref status);
            if (req.Method != "POST" || p.Length != 3) throw new Fail(404, "No such endpoint");
            var b = req.Body;
            string tx = (string)(b["transactionId"] ?? b["orderId"]), sku = (string)(b["sku"] ?? b["productId"]), store = (string)b["store"] ?? "googlePlay";
            if (tx == null || sku == null) throw new Fail(400, "transactionId and sku are required");
            var old = list.Values().FirstOrDefault(x => (string)x["transactionId"] == tx);
            if (old != null) return Env(old);
            string id = NewId(), now = Json.Now();
            var prov = new JObject();
            var pur = new JObject { ["_id"] = Json.Oid(id), ["transactionId"] = tx, ["receipt"] = (string)b["receipt"] ?? "", ["store"] = store, ["sku"] = sku,
                ["provisioned"] = prov, ["createdAt"] = Json.Date(now), ["lastUpdatedAt"] = Json.Date(now) };
            string storeName = store == "googlePlay" ? "google" : store;
            var item = Seed["stores"].OrderBy(s => (string)s["name"] == storeName ? 0 : 1).Select(s => s["catalog"]?[sku] as JObject).FirstOrDefault(x => x != null);
            if (!BillingPaid) { pur["status"] = "Rejected"; pur["reason"] = "Billing: the receipt is not paid"; }
            else if (item == null) { pur["status"] = "Failed"; pur["reason"] = "Unknown sku"; }
            else
            {
                var cs = new JArray();
                foreach (var c in item["currencies"] ?? new JArray())
                {
                    var r = (JObject)Change(pid, Need(CurByName((string)c["name"]), "Unknown currency"), (long)c["count"], 0).DeepClone();
                    r["name"] = c["name"]; r["count"] = c["count"];
                    cs.Add(r);
                }
                var es = new JArray();
                foreach (var a in item["assets"] ?? new JArray())
                    for (long i = (long)a["count"]; i > 0; i--) es.Add(NewEnt(pid, (string)a["name"], null));
                prov["currencies"] = cs;
                prov["entitlements"] = es;
                pur["status"] = "Fulfilled";
            }
            list[id] = pur;
            return Env(pur);
        }

        // ---- admin ----

        static JToken Admin(Req req, string[] s, ref int status)
        {
            if (s[3] != AppId) throw new Fail(400, "Unknown app " + s[3]);
            if (s.Length == 5 && s[4] == "versions" && req.Method == "GET") return Paged(req, new[] { VersionRecord() }, 500);
            if (s.Length < 7 || s[4] != "versions" || s[6] != "assets") throw new Fail(404, "No such endpoint");
            var assets = (JArray)S["assets"];
            var b = req.Body;
            JObject asset;
            S["stamps"]["assets"] = Json.Now();
            switch (req.Method)
            {
                case "POST":
                    if (string.IsNullOrEmpty((string)b["name"]) || Asset((string)b["name"]) != null) throw new Fail(400, "Asset name missing or taken");
                    asset = new JObject { ["_id"] = Json.Oid(NewId()), ["appId"] = AppId };
                    assets.Add(asset);
                    break;
                case "PUT":
                    asset = Need(assets.Cast<JObject>().FirstOrDefault(a => Json.Id(a) == Json.Id(b)) ?? Asset((string)b["name"]), "Unknown asset");
                    break;
                case "DELETE":
                    asset = Need(s.Length == 8 ? Asset(s[7]) : null, "Unknown asset");
                    assets.Remove(asset);
                    return Env();
                default: throw new Fail(404, "No such endpoint");
            }
            foreach (var k in new[] { "name", "assetType", "description", "custom", "lastUpdatedBy" }) if (b[k] != null) asset[k] = b[k];
            return Env(asset);
        }
    }
}
