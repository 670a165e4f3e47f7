// Stand-in for the game's servers: the SDK's social graph (V1/users/{userId}/socialities...):
// friends found by facebook ids or contact emails/phones of known users, invitations and blocks.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    static class Social
    {
        static JObject S { get { return Program.State; } }

        static JArray Set(string key, string uid)
        {
            var a = S[key][uid] as JArray;
            if (a == null) S[key][uid] = a = new JArray();
            return a;
        }
        static bool Has(string key, string uid, string other) { return Set(key, uid).Any(x => (string)x == other); }
        static void Put(string key, string uid, string other) { if (!Has(key, uid, other)) Set(key, uid).Add(other); }
        static void Drop(string key, string uid, string other) { foreach (var x in Set(key, uid).Where(x => (string)x == other).ToList()) x.Remove(); }
        static bool Blocked(string a, string b) { return Has("blocks", a, b) || Has("blocks", b, a); }

        static JObject Friend(string uid)
        {
            var u = S["users"][uid];
            var identity = S["identities"][(string)u["identityId"]];
            return new JObject { ["_id"] = Json.Oid(uid), ["userId"] = uid, ["identityId"] = u["identityId"], ["profiles"] = u["profiles"],
                ["facebookId"] = identity?["facebook"]?["facebookId"] };
        }

        static JObject Friends(string uid) { return new JObject { ["resources"] = new JArray(Set("friends", uid).Select(f => Friend((string)f)).ToArray()) }; }
        static JObject Env(JToken item) { return new JObject { ["resources"] = new JArray(item) }; }
        static JObject Blocks(string uid) { return Env(new JObject { ["blocks"] = Set("blocks", uid) }); }

        static JObject Invitation(string uid, string id, bool sentToo)
        {
            var inv = S["invites"].FirstOrDefault(i => Json.Id(i) == id && ((string)i["friendId"] == uid || (sentToo && (string)i["userId"] == uid)));
            if (inv == null) throw new Fail(400, "No such invitation");
            inv.Remove();
            return (JObject)inv;
        }

        public static JToken Handle(Req req, string uid, string[] p, ref int status)
        {
            string m = req.Method;
            var b = req.Body;
            if (p.Length == 0 && m == "GET") return Friends(uid);
            if (p.Length == 0 && m == "POST")
            {
                var fb = new HashSet<string>((b["facebookIds"] ?? new JArray()).Select(x => (string)x));
                var mails = new HashSet<string>((b["emails"] ?? new JArray()).Select(x => ((string)x).ToLowerInvariant()));
                var phones = new HashSet<string>((b["phones"] ?? new JArray()).Select(x => (string)x["countryCode"] + "|" + (string)x["number"]));
                foreach (var i in S["identities"].Values())
                {
                    string other = (string)i["userId"];
                    var c = S["users"][other]["contact"];
                    bool match = i["facebook"] != null && (fb.Contains((string)i["facebook"]["facebookId"] ?? "") || fb.Contains((string)i["facebook"]["thirdPartyId"] ?? ""))
                        || c != null && ((c["emails"] ?? new JArray()).Any(e => mails.Contains(((string)e).ToLowerInvariant()))
                            || (c["phones"] ?? new JArray()).Any(x => phones.Contains((string)x["countryCode"] + "|" + (string)x["number"])));
                    if (match && other != uid && !Blocked(uid, other)) { Put("friends", uid, other); Put("friends", other, uid); }
                }
                return Friends(uid);
            }
            if (p.Length == 1 && p[0] != "blocks" && p[0] != "invitations")
            {
                if (m == "GET")
                {
                    if (Has("friends", uid, p[0])) return Env(Friend(p[0]));
                    status = 404;
                    return new JObject { ["resources"] = new JArray() };
                }
                if (m == "DELETE") { Drop("friends", uid, p[0]); Drop("friends", p[0], uid); return Friends(uid); }
            }
            if (p[0] == "blocks")
            {
                if (m == "POST")
                {
                    string other = (string)b["blockId"] ?? "";
                    Put("blocks", uid, other);
                    Drop("friends", uid, other); Drop("friends", other, uid);
                    foreach (var i in S["invites"].Where(i => new[] { (string)i["userId"], (string)i["friendId"] }.OrderBy(x => x).SequenceEqual(new[] { uid, other }.OrderBy(x => x))).ToList())
                        i.Remove();
                }
                if (m == "DELETE" && p.Length == 2) Drop("blocks", uid, p[1]);
                return Blocks(uid);
            }
            if (p[0] == "invitations" && p.Length >= 2)
            {
                bool sent = p[1] == "sent";
                if (p.Length == 2 && m == "GET")
                    return new JObject { ["resources"] = new JArray(S["invites"].Where(i => (string)i[sent ? "userId" : "friendId"] == uid).ToArray()) };
                if (p.Length == 2 && m == "POST" && sent)
                {
                    string other = (string)b["friendId"] ?? "";
                    if (S["users"][other] == null || other == uid) throw new Fail(400, "Unknown friend " + other);
                    if (Blocked(uid, other)) throw new Fail(400, "Blocked");
                    var old = S["invites"].FirstOrDefault(i => (string)i["userId"] == uid && (string)i["friendId"] == other);
                    if (old != null) return Env(old);
                    var at = Json.Date(Json.Now());
                    var inv = new JObject { ["_id"] = Json.Oid(System.Guid.NewGuid().ToString("N").Substring(0, 24)), ["appId"] = Program.Seed["app"]["id"],
                        ["userId"] = uid, ["friendId"] = other, ["custom"] = b["custom"] as JObject ?? new JObject(), ["createdAt"] = at, ["lastUpdatedAt"] = at };
                    ((JArray)S["invites"]).Add(inv);
                    return Env(inv);
                }
                if (p.Length == 3 && m == "PUT" && !sent)
                {
                    string action = (string)b["action"];
                    if (action != "accept" && action != "decline") throw new Fail(400, "Unknown action " + action);
                    var inv = Invitation(uid, p[2], false);
                    if (action == "accept") { Put("friends", uid, (string)inv["userId"]); Put("friends", (string)inv["userId"], uid); }
                    return Env(inv);
                }
                if (p.Length == 3 && m == "DELETE") return Env(Invitation(uid, p[2], true));
            }
            throw new Fail(404, "No such endpoint");
        }
    }
}
