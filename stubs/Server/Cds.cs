// Stand-in for the game's servers: the cloud data store that BaaSCloudDataStoreService calls, mounted
// under /cds/: basic-auth login with a session cookie, logout, and Mongo-style collections created on
// demand (select with where/sort/skip/limit/select/randomize in a raw JSON query, insert, update, upsert, delete).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    /// <summary>
    /// Handle routes on the path segments after the first. Login decodes the Basic credentials,
    /// compares them with the seed's cds user and password, and adds a new GUID to the static
    /// Sessions set, which lives only in memory; every later request must present that id in the
    /// cds_session cookie or get 401. Collections are JArrays under State["cds"], created empty on
    /// first use. Each collection takes its objectIds from a per-name counter in State["cdsSeq"]
    /// that only grows, so a deleted id is never handed out again, and any objectId in a request
    /// body is dropped. Reads and upserts parse the JSON object that starts at the first '{' of the
    /// raw query. Find filters it through Match, then sorts, shuffles, skips and limits the result.
    /// An upsert with no match inserts a row built from the plain equalities of its where, then
    /// applies the body, and every route that changes data calls Program.Save.
    /// </summary>
    static class Cds
    {
        const string Cookie = "cds_session";
        static readonly HashSet<string> Sessions = new HashSet<string>();
        static readonly Random Rng = new Random();
        static JObject S { get { return Program.State; } }

        static void Reply(Req req, int status, JToken body)
        {
            Program.Send(req.Ctx.Response, status, body.ToString(Formatting.None), "application/json");
        }

        static string Session(Req req)
        {
            foreach (var part in (req.Header("Cookie") ?? "").Split(';'))
            {
                var kv = part.Trim().Split(new[] { '=' }, 2);
                if (kv.Length == 2 && kv[0] == Cookie && Sessions.Contains(kv[1])) return kv[1];
            }
            return null;
        }

        public static void Handle(Req req)
        {
            var s = req.Seg.Skip(1).ToArray();
            var res = req.Ctx.Response;
            if (s.Length == 2 && s[0] == "user" && s[1] == "login")
            {
                string auth = req.Header("Authorization") ?? "", pair = null;
                if (auth.StartsWith("Basic ")) try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(auth.Substring(6).Trim())); } catch (FormatException) { }
                var cds = Program.Seed["cds"];
                if (pair != (string)cds["user"] + ":" + (string)cds["password"])
                {
                    res.AddHeader("WWW-Authenticate", "Basic realm=\"cds\"");
                    Reply(req, 401, new JObject { ["error"] = "Invalid user or password" });
                    return;
                }
                string id = Guid.NewGuid().ToString("N");
                Sessions.Add(id);
                res.AddHeader("Set-Cookie", Cookie + "=" + id + "; Path=/");
                Reply(req, 200, new JObject { ["status"] = "ok", ["user"] = cds["user"] });
                return;
            }
            if (s.Length == 2 && s[0] == "user" && s[1] == "logout")
            {
                var id = Session(req);
                if (id != null) Sessions.Remove(id);
                res.AddHeader("Set-Cookie", Cookie + "=; Path=/; Expires=Thu, 01 Jan 1970 00:00:00 GMT");
                Reply(req, 200, new JObject { ["status"] = "ok" });
                return;
            }
            if (Session(req) == null) { Reply(req, 401, new JObject { ["error"] = "Not logged in" }); return; }

            string m = req.Method;
            bool store = s.Length >= 2 && s[0] == "store", upsert = s.Length == 3 && s[0] == "run" && s[1] == "upsert";
            if (!store && !upsert) { Reply(req, 404, new JObject { ["error"] = "No such path" }); return; }
            string name = upsert ? s[2] : s[1];
            var rows = S["cds"]?[name] as JArray;
            if (rows == null)
            {
                if (S["cds"] == null) S["cds"] = new JObject();
                S["cds"][name] = rows = new JArray();
            }
            var body = req.Body;
            body.Remove("objectId");
            if (store && s.Length == 2 && m == "GET") { Reply(req, 200, Select(rows, Query(req))); return; }
            if (store && s.Length == 2 && m == "POST") { Reply(req, 201, Insert(name, rows, body)); Program.Save(); return; }
            if (upsert && m == "PUT")
            {
                var where = Query(req)["where"] as JObject ?? new JObject();
                var row = Find(rows, Query(req)).FirstOrDefault();
                if (row == null) row = Insert(name, rows, Equalities(where, new JObject()));
                foreach (var p in body.Properties()) row[p.Name] = p.Value;
                Reply(req, 200, row);
                Program.Save();
                return;
            }
            long oid;
            var found = store && s.Length == 3 && long.TryParse(s[2], out oid) ? rows.Cast<JObject>().FirstOrDefault(r => (long?)r["objectId"] == oid) : null;
            if (found == null) { Reply(req, 404, new JObject { ["error"] = "No such object" }); return; }
            if (m == "GET") Reply(req, 200, found);
            else if (m == "PUT") { foreach (var p in body.Properties()) found[p.Name] = p.Value; Reply(req, 200, found); }
            else if (m == "DELETE") { found.Remove(); Reply(req, 200, new JObject { ["status"] = "ok" }); }
            else Reply(req, 404, new JObject { ["error"] = "No such path" });
            Program.Save();
        }

        /// <summary>The conditions are the raw (possibly URL-escaped) JSON of the query string, after any plain "a=b&amp;".</summary>
        static JObject Query(Req req)
        {
            string q = req.RawQuery;
            if (q.Contains("%7B") || q.Contains("%7b") || q.Contains("%22")) q = Uri.UnescapeDataString(q);
            int i = q.IndexOf('{');
            return i < 0 ? new JObject() : Json.Obj(q.Substring(i));
        }

        static JObject Insert(string name, JArray rows, JObject body)
        {
            var seq = S["cdsSeq"] as JObject;
            if (seq == null) S["cdsSeq"] = seq = new JObject();
            long id = ((long?)seq[name] ?? 0) + 1;
            seq[name] = id;
            body["objectId"] = id;
            rows.Add(body);
            return body;
        }

        /// <summary>The plain equalities of a where (also inside $and), which an upsert writes into a new row.</summary>
        static JObject Equalities(JObject where, JObject row)
        {
            foreach (var p in where.Properties())
                if (p.Name == "$and") foreach (JObject w in p.Value) Equalities(w, row);
                else if (!p.Name.StartsWith("$") && !(p.Value is JObject o && o.Properties().Any(x => x.Name.StartsWith("$")))) row[p.Name] = p.Value;
            return row;
        }

        static JArray Select(JArray rows, JObject q)
        {
            var cols = (q["select"] as JObject)?.Properties().Select(p => p.Name).ToList();
            return new JArray(Find(rows, q).Select(r => cols == null ? r : new JObject(r.Properties().Where(p => cols.Contains(p.Name)))).ToArray());
        }

        /// <summary>The stored rows that match, sorted, randomized, skipped and limited as the query asks.</summary>
        static List<JObject> Find(JArray rows, JObject q)
        {
            var list = rows.Cast<JObject>().Where(r => !(q["where"] is JObject w) || Match(r, w)).ToList();
            if (q["sort"] is JObject sort)
                list.Sort((a, b) => sort.Properties().Select(p => (Cmp(a[p.Name], b[p.Name]) ?? 0) * ((int?)p.Value < 0 ? -1 : 1)).FirstOrDefault(c => c != 0));
            if ((int?)q["randomize"] == 1) list = list.OrderBy(_ => Rng.Next()).ToList();
            IEnumerable<JObject> page = list.Skip(Math.Max(0, (int?)q["skip"] ?? 0));
            if ((int?)q["limit"] > 0) page = page.Take((int)q["limit"]);
            return page.ToList();
        }

        static bool Match(JObject row, JObject where)
        {
            foreach (var p in where.Properties())
            {
                if (p.Name == "$and" && !p.Value.All(w => Match(row, (JObject)w))) return false;
                if (p.Name == "$or" && !p.Value.Any(w => Match(row, (JObject)w))) return false;
                if (p.Name.StartsWith("$")) continue;
                var v = row[p.Name];
                if (p.Value is JObject ops && ops.Properties().Any(o => o.Name.StartsWith("$")))
                {
                    if (!ops.Properties().All(o => Op(v, o.Name, o.Value))) return false;
                }
                else if (!Eq(v, p.Value)) return false;
            }
            return true;
        }

        static bool Op(JToken v, string op, JToken arg)
        {
            int? c = Cmp(v, arg);
            switch (op)
            {
                case "$ne": return !Eq(v, arg);
                case "$gt": return c > 0;
                case "$gte": return c >= 0;
                case "$lt": return c < 0;
                case "$lte": return c <= 0;
                case "$in": return arg.Any(x => Eq(v, x));
                case "$nin": return !arg.Any(x => Eq(v, x));
                case "$exists": return (v != null) == (bool)arg;
                case "$elemMatch": return v is JArray a && a.Any(x => x is JObject o && Match(o, (JObject)arg));
            }
            return false;
        }

        /// <summary>Equality as in Mongo: an array field matches when one of its elements does.</summary>
        static bool Eq(JToken a, JToken b)
        {
            if (a is JArray arr && !(b is JArray)) return arr.Any(x => Eq(x, b));
            if (a is JContainer || b is JContainer) return JToken.DeepEquals(a, b);
            return Cmp(a, b) == 0;
        }

        /// <summary>Compares numbers, strings, booleans and nulls of the same kind; other pairs do not compare.</summary>
        static int? Cmp(JToken a, JToken b)
        {
            var x = a as JValue ?? JValue.CreateNull();
            var y = b as JValue ?? JValue.CreateNull();
            bool xn = x.Type == JTokenType.Integer || x.Type == JTokenType.Float, yn = y.Type == JTokenType.Integer || y.Type == JTokenType.Float;
            if (xn && yn) return ((double)x).CompareTo((double)y);
            if (x.Type == JTokenType.Null && y.Type == JTokenType.Null) return 0;
            if (x.Type != y.Type) return null;
            if (x.Type == JTokenType.String) return string.CompareOrdinal((string)x, (string)y);
            if (x.Type == JTokenType.Boolean) return ((bool)x).CompareTo((bool)y);
            return null;
        }
    }
}
