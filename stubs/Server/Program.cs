// Stands in for the PELTAFEN mobile API ({ApiUrl}/api/{Name}/), the DocumentDB query endpoint (dbs/fandb/colls/ebTournaments/docs) and the files host ({FilesUrl}/tournamentfiles/{tid}/{file}), from a JSON data file kept in memory.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

var file = args.FirstOrDefault(a => a.EndsWith(".json", StringComparison.OrdinalIgnoreCase)) ?? "tournament.json";
var builder = WebApplication.CreateBuilder(args.Where(a => a != file).ToArray());
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var dir = Directory.GetCurrentDirectory(); // dotnet run starts in the project folder: look up from it for a relative path
while (!File.Exists(Path.Combine(dir, file)) && Path.GetDirectoryName(dir) is string up) dir = up;
var srv = new PELTAFEN.Server.Srv(File.ReadAllText(Path.Combine(dir, file)));
app.Run(srv.Handle);
app.Run();

namespace PELTAFEN.Server
{
    public class Srv
    {
        const string AppKey = "YOUR_APPLICATION_KEY", DocKey = "YOUR_DOCDB_MASTER_KEY", Coll = "dbs/fandb/colls/ebTournaments";
        readonly JsonArray T, M, U, SK, A;
        readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        readonly Dictionary<string, string> devices = new Dictionary<string, string>();
        readonly Dictionary<string, JsonObject> deviceTournaments = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, JsonObject> periods = new Dictionary<string, JsonObject>(StringComparer.OrdinalIgnoreCase);
        HttpContext c;

        record R(int Code, string Body = "", string Type = "application/json");

        public Srv(string json)
        {
            var db = JsonNode.Parse(json).AsObject();
            Dates(db, DateTime.UtcNow.Date);
            T = Arr(db, "tournaments"); M = Arr(db, "matchups"); U = Arr(db, "users"); SK = Arr(db, "sk"); A = Arr(db, "alerts");
            foreach (var t in T)
            {
                var tid = S(t, "id");
                foreach (var g in Arr(t, "g"))
                {
                    g["tid"] = tid; g["tc"] = Arr(g, "t").Count;
                    foreach (var tm in Arr(g, "t")) tm["gid"] = S(g, "id");
                    foreach (var s in Arr(g, "s")) { s["gid"] = S(g, "id"); s["tid"] = tid; foreach (var p in Arr(s, "p")) p["sid"] = S(s, "id"); }
                }
                foreach (var v in Arr(t, "v")) v["tid"] = tid;
                foreach (var f in Arr(t, "f")) { f["tid"] = tid; f["fs"] = Encoding.UTF8.GetByteCount(S(f, "x") ?? ""); }
            }
            foreach (JsonObject m in M) { m["type"] = "matchup"; m["si"] = Tour(S(m, "tid"))?["si"]?.DeepClone(); Touch(m); }
        }

        // "@<days>" strings in the data file are dates relative to today (UTC midnight).
        static void Dates(JsonNode n, DateTime day)
        {
            if (n is JsonObject o) foreach (var k in o.Select(p => p.Key).ToList()) Fix(o[k], v => o[k] = v, day);
            else if (n is JsonArray a) for (int i = 0; i < a.Count; i++) { int j = i; Fix(a[i], v => a[j] = v, day); }
        }
        static void Fix(JsonNode v, Action<JsonNode> set, DateTime day)
        {
            if (v is JsonValue && v.GetValueKind() == System.Text.Json.JsonValueKind.String && v.ToString().StartsWith("@") && double.TryParse(v.ToString().Substring(1), NumberStyles.Float, CultureInfo.InvariantCulture, out var d)) set(Iso(day.AddMinutes(Math.Round(d * 1440))));
            else Dates(v, day);
        }

        static JsonArray Arr(JsonNode n, string k) => n?[k] as JsonArray ?? new JsonArray();
        static string S(JsonNode n, string k) { var s = n?[k]?.ToString(); return string.IsNullOrEmpty(s) ? null : s; }
        static bool Eq(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        static string Iso(DateTime d) => d.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        static DateTime Date(JsonNode n, string k) => DateTime.TryParse(S(n, k), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : DateTime.SpecifyKind(DateTime.MinValue, DateTimeKind.Utc);
        static bool B(string s) => string.Equals(s, "true", StringComparison.OrdinalIgnoreCase);
        static R J(JsonNode n) => new R(200, n.ToJsonString());
        static R Err(int code, string msg) => new R(code, new JsonObject { ["error"] = msg }.ToJsonString());
        static JsonArray List(IEnumerable<JsonNode> items) => new JsonArray(items.Select(i => i.DeepClone()).ToArray());
        static JsonObject Without(JsonNode n, params string[] keys) { var o = n.DeepClone().AsObject(); foreach (var k in keys) o.Remove(k); return o; }

        string Q(string k) { var v = c.Request.Query[k].ToString(); return string.IsNullOrEmpty(v) ? null : v; }
        JsonNode Tour(string id) => T.FirstOrDefault(t => Eq(S(t, "id"), id));
        JsonNode Find(IEnumerable<JsonNode> items, string id) => items.FirstOrDefault(x => Eq(S(x, "id"), id));
        IEnumerable<JsonNode> Groups(JsonNode t) => t == null ? T.SelectMany(x => Arr(x, "g")) : Arr(t, "g");
        IEnumerable<JsonNode> Sections(JsonNode t) => Groups(t).SelectMany(g => Arr(g, "s"));
        IEnumerable<JsonNode> Placements() => Sections(null).SelectMany(s => Arr(s, "p"));
        IEnumerable<JsonNode> Alive(string tid) => A.Where(a => Eq(S(a, "tid"), tid) && Date(a, "ed") > DateTime.UtcNow).OrderByDescending(a => Date(a, "cd"));
        JsonNode Access(string skid) => SK.FirstOrDefault(a => Eq(S(a, "id"), skid) && Date(a, "ed") > DateTime.UtcNow);
        JsonObject Head(JsonNode t) => Without(t, "g", "v", "f", "pg", "sp");
        JsonObject Shared(JsonNode t) { var h = Head(t); h["pv"] = Find(Arr(t, "v"), S(t, "pvi"))?.DeepClone(); return h; }

        JsonArray Locations(JsonNode t) => new JsonArray((t == null ? T.SelectMany(x => Arr(x, "v")) : Arr(t, "v")).Select(v =>
            (JsonNode)new JsonObject { ["id"] = S(v, "id"), ["n"] = S(v, "n"), ["sn"] = S(v, "sn"), ["al"] = S(v, "al"), ["ar"] = S(v, "ar"), ["l"] = Arr(v, "l").DeepClone() }).ToArray());

        void Touch(JsonObject m)
        {
            foreach (var k in new[] { "sd", "ed" }) if (m[k] != null) m[k + "u"] = new DateTimeOffset(Date(m, k)).ToUnixTimeMilliseconds();
            var loc = T.SelectMany(t => Arr(t, "v")).SelectMany(v => Arr(v, "l").Select(l => (v, l))).FirstOrDefault(x => Eq(S(x.l, "Key"), S(m, "tmlid")));
            m["tmln"] = loc.l == null ? null : S(loc.l, "Value"); m["tmlsn"] = m["tmln"]?.DeepClone(); m["tmvsn"] = loc.v == null ? null : S(loc.v, "sn");
        }

        JsonObject MatchupAdmin(JsonNode m)
        {
            var sp = Tour(S(m, "tid"))?["sp"] ?? new JsonObject();
            var done = periods.TryGetValue(S(m, "id"), out var ps) ? ps : new JsonObject();
            return new JsonObject
            {
                ["rqs"] = new JsonArray(Arr(sp, "rqs").Select(x => x.ToString()).Where(x => !done.ContainsKey(x)).Select(x => (JsonNode)x).ToArray()),
                ["ll"] = S(sp, "ll"), ["qpl"] = S(sp, "qpl"), ["qps"] = Arr(sp, "qps").DeepClone(),
                ["locs"] = Locations(Tour(S(m, "tid"))), ["t"] = B(S(sp, "t")),
            };
        }

        // POST AdminScores / SKScores: location+time, reset, winner override or one period score.
        R Write(JsonObject m, JsonNode sk)
        {
            string lq = Q("lqpid"), wti = Q("wti");
            if (Q("mlbl") != null || Q("sd") != null || Q("ed") != null)
            {
                if (sk != null && !B(S(sk, "bl"))) return new R(401);
                foreach (var k in new[] { "sd", "ed" }) if (Q(k) != null)
                    {
                        if (!DateTime.TryParse(Q(k), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d)) return Err(400, "Invalid " + k);
                        m[k] = Iso(d);
                    }
                m["mlbl"] = Q("mlbl"); m["tmlid"] = Q("tmli");
            }
            else if (lq == "RESET")
            {
                foreach (var k in new[] { "lqpid", "lqp", "litb", "latp", "lbtp", "wti", "orr" }) m[k] = null;
                periods.Remove(S(m, "id"));
            }
            else if (sk == null && wti != null)
            {
                if (!Eq(wti, S(m, "asti")) && !Eq(wti, S(m, "bsti"))) return Err(409, "The winner is not in this matchup");
                if (lq != null) Period(m, lq);
                m["wti"] = wti; m["orr"] = Q("orr");
            }
            else if (lq != null)
            {
                if (sk != null && !B(S(sk, "bs"))) return new R(401);
                Period(m, lq);
                if (lq.StartsWith("F", StringComparison.OrdinalIgnoreCase))
                {
                    int a = (int)m["latp"], b = (int)m["lbtp"];
                    m["wti"] = a > b ? S(m, "asti") : b > a ? S(m, "bsti") : null; m["orr"] = null;
                }
            }
            else return Err(400, "Nothing to save");
            m["md"] = Iso(DateTime.UtcNow);
            Touch(m);
            return new R(200);
        }

        void Period(JsonObject m, string lq)
        {
            int.TryParse(Q("latp"), out var a); int.TryParse(Q("lbtp"), out var b);
            var id = S(m, "id");
            if (!periods.ContainsKey(id)) periods[id] = new JsonObject();
            periods[id][lq] = new JsonObject { ["a"] = a, ["b"] = b, ["tb"] = Q("litb"), ["at"] = Iso(DateTime.UtcNow) };
            var qps = Tour(S(m, "tid"))?["sp"]?["qps"] as JsonArray;
            m["lqpid"] = lq; m["lqp"] = qps?.FirstOrDefault(x => S(x, "Key") == lq)?["Value"]?.ToString() ?? lq;
            m["litb"] = Q("litb"); m["latp"] = a; m["lbtp"] = b;
        }

        public async Task Handle(HttpContext ctx)
        {
            var body = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
            R r;
            lock (this)
            {
                c = ctx;
                try { r = Route(ctx.Request.Method.ToUpperInvariant(), ctx.Request.Path.Value.Trim('/'), body); }
                catch (Exception ex) { r = Err(500, ex.Message); }
            }
            ctx.Response.StatusCode = r.Code;
            if (r.Body.Length > 0) { ctx.Response.ContentType = r.Type; await ctx.Response.WriteAsync(r.Body); }
        }

        R Route(string verb, string path, string body)
        {
            if (verb == "POST" && path == Coll + "/docs") return DocDb(body);
            if (verb == "GET" && path.StartsWith("tournamentfiles/"))
            {
                var parts = path.Split('/');
                var f = parts.Length == 3 ? Arr(Tour(parts[1]) ?? new JsonObject(), "f").FirstOrDefault(x => S(x, "fn") + S(x, "fe") == Uri.UnescapeDataString(parts[2])) : null;
                return f == null ? new R(404) : new R(200, S(f, "x") ?? "", S(f, "fe")?.TrimStart('.') == "pdf" ? "application/pdf" : "text/plain; charset=utf-8");
            }
            if (!path.StartsWith("api/")) return new R(404);
            if (c.Request.Headers["X-ZUMO-APPLICATION"].ToString() != AppKey) return Err(401, "Invalid application key");
            var name = path.Substring(4);
            var admin = tokens.ContainsKey(c.Request.Headers["X-Token"].ToString());
            var adminOnly = new[] { "AdminScores", "AdminPlacements", "AdminGroupPlacements", "AdminTournaments", "SKAdmin", "AdminAlert" };
            if (!admin && adminOnly.Contains(name)) return new R(401);
            JsonNode t = Tour(Q("id")), x;
            switch (verb + " " + name)
            {
                case "POST Auth":
                    var u = U.FirstOrDefault(z => Eq(S(z, "e"), Q("e")) && S(z, "p") == Q("p"));
                    if (u == null) return new R(401);
                    var token = Guid.NewGuid().ToString("N");
                    tokens[token] = S(u, "e");
                    return new R(200, token, "text/plain");
                case "POST Device":
                    var dev = Q("i") != null && devices.ContainsKey(Q("i")) ? Q("i") : Guid.NewGuid().ToString("N");
                    devices[dev] = c.Request.QueryString.Value;
                    return new R(200, dev, "text/plain");
                case "GET DeviceTournaments":
                case "GET DeviceTournamentSettings":
                    var dt = Q("t") ?? Q("id");
                    if (name == "DeviceTournamentSettings" && Tour(dt) == null) return new R(404);
                    return J(deviceTournaments.TryGetValue(dt ?? "", out var kept) ? kept.DeepClone()
                        : new JsonObject { ["tid"] = dt, ["aa"] = false, ["as"] = false, ["ss"] = true, ["md"] = Iso(DateTime.UtcNow) });
                case "POST DeviceTournaments":
                    if (Tour(Q("tid")) == null) return Err(404, "Unknown tournament");
                    deviceTournaments[Q("tid")] = new JsonObject { ["tid"] = Q("tid"), ["aa"] = B(Q("aa")), ["as"] = B(Q("as")), ["ss"] = B(Q("ss")), ["md"] = Iso(DateTime.UtcNow) };
                    return new R(200);
                case "GET RTTournament":
                    return t == null ? Err(404, "Unknown tournament") : J(Head(t));
                case "GET RTGroups":
                    return t == null ? Err(404, "Unknown tournament") : J(List(Arr(t, "g").Select(g => Without(g, "t", "s"))));
                case "GET RTGroup":
                    x = Find(Groups(Tour(Q("t"))), Q("id"));
                    return x == null ? Err(404, "Unknown group") : J(x.DeepClone());
                case "GET RTVenues":
                    return t == null ? Err(404, "Unknown tournament") : J(List(Arr(t, "v")));
                case "GET RTDocuments":
                    return t == null ? Err(404, "Unknown tournament") : J(List(Arr(t, "f")));
                case "GET RTScores":
                    var id = Q("id");
                    Func<JsonNode, bool> pick = Q("sid") != null ? m => Eq(S(m, "sid"), Q("sid"))
                        : Q("tid") != null ? m => Eq(S(m, "ati"), Q("tid")) || Eq(S(m, "bti"), Q("tid"))
                        : Q("gid") != null ? m => Eq(S(m, "gid"), Q("gid"))
                        : m => new[] { "gid", "sid", "ati", "bti" }.Any(k => Eq(S(m, k), id));
                    return J(List(M.Where(pick).OrderBy(m => (long?)m["sdu"] ?? 0)));
                case "GET RTAlertMessages":
                    return J(List(Alive(Q("id")).Where(a => (bool?)a["swa"] != false)));
                case "GET VenueLocations":
                    return J(Locations(t));
                case "GET Groups":
                    return t == null ? Err(404, "Unknown tournament") : J(List(Arr(t, "g").Select(g => Without(g, "s", "tc", "tid"))));
                case "GET Sections":
                    x = Find(Groups(null), Q("id"));
                    return x == null ? Err(404, "Unknown group") : J(Arr(x, "s").DeepClone());
                case "GET SKAdminSectionsGroup":
                    return t == null ? Err(404, "Unknown tournament") : J(new JsonArray(Arr(t, "g").Select(g =>
                        (JsonNode)new JsonObject { ["id"] = S(g, "id"), ["n"] = S(g, "n"), ["i"] = g["i"]?.DeepClone(), ["s"] = Arr(g, "s").DeepClone() }).ToArray()));
                case "GET AdminScores":
                    x = Find(M, Q("id"));
                    return x == null ? Err(404, "Unknown matchup") : J(MatchupAdmin(x));
                case "POST AdminScores":
                    x = Find(M, Q("id"));
                    return x == null ? Err(404, "Unknown matchup") : Write(x.AsObject(), null);
                case "GET SKScores":
                case "POST SKScores":
                    var acc = Access(Q("skid"));
                    if (acc == null) return Err(400, "The access code used is expired or deleted");
                    x = Find(M, Q("id"));
                    if (x == null) return Err(404, "Unknown matchup");
                    if (!Eq(S(x, "tid"), S(acc, "tid"))) return new R(401);
                    return verb == "GET" ? J(MatchupAdmin(x)) : Write(x.AsObject(), acc);
                case "POST SKPlacementAlert":
                    Console.WriteLine($"Placement override needed: matchup {Q("id")} from score keeper {Q("skid")}");
                    return new R(200);
                case "GET AdminPlacements":
                    x = Find(Placements(), Q("id"));
                    if (x == null) return Err(404, "Unknown placement");
                    var pf = x.DeepClone(); pf["tms"] ??= new JsonArray();
                    return J(pf);
                case "POST AdminGroupPlacements":
                    var full = JsonNode.Parse(body);
                    x = Find(Placements(), S(full, "id"));
                    if (x == null) return Err(404, "Unknown placement");
                    x["tms"] = Arr(full, "tms").DeepClone(); x["or"] = S(full, "or");
                    if ((int?)x["sts"] == 7) x["sts"] = 3;
                    return new R(200);
                case "GET AdminGroupPlacements":
                    return t == null ? Err(404, "Unknown tournament") : J(new JsonArray(Arr(t, "pg").Select(pg => (JsonNode)new JsonObject
                    {
                        ["id"] = S(pg, "id"), ["n"] = S(pg, "n"),
                        ["ps"] = List(Arr(pg, "ps").Select(p => Find(Placements(), p.ToString())).Where(p => p != null).Select(p => Without(p, "tms", "or"))),
                    }).ToArray()));
                case "GET AdminTournaments":
                    var mine = Arr(U.First(z => Eq(S(z, "e"), tokens[c.Request.Headers["X-Token"].ToString()])), "t").Select(z => z.ToString()).ToList();
                    return J(new JsonArray(T.Where(z => mine.Count == 0 || mine.Any(i => Eq(i, S(z, "id")))).Select(z =>
                    {
                        var f = Shared(z);
                        f["aa"] = List(Alive(S(z, "id"))); f["saa"] = false; f["ssa"] = false; f["sss"] = false;
                        return (JsonNode)f;
                    }).ToArray()));
                case "GET SKAdmin":
                    return J(List(SK.Where(a => Eq(S(a, "tid"), Q("id")))));
                case "POST SKAdmin":
                    if (Tour(Q("tid")) == null) return Err(404, "Unknown tournament");
                    var create = Q("id") == null || Guid.TryParse(Q("id"), out var g0) && g0 == Guid.Empty;
                    x = create ? new JsonObject { ["id"] = Guid.NewGuid().ToString(), ["tid"] = Q("tid"), ["c"] = NewCode(), ["cd"] = Iso(DateTime.UtcNow) } : Find(SK, Q("id"));
                    if (x == null) return Err(404, "Unknown access");
                    if (Q("p") == null || SK.Any(a => a != x && Eq(S(a, "tid"), Q("tid")) && S(a, "p") == Q("p"))) return Err(403, "Pin in use");
                    long.TryParse(Q("ed"), out var ticks);
                    x["p"] = Q("p"); x["ed"] = Iso(DateTime.UtcNow.AddTicks(ticks)); x["g"] = Q("g"); x["s"] = Q("s");
                    foreach (var k in new[] { "bs", "bl", "bp" }) x[k] = B(Q(k));
                    if (create) SK.Add(x);
                    return J(x.DeepClone());
                case "DELETE SKAdmin":
                    x = SK.FirstOrDefault(a => Eq(S(a, "id"), Q("skid")) && Eq(S(a, "tid"), Q("id")));
                    if (x == null) return Err(404, "Unknown access");
                    SK.Remove(x);
                    return new R(200);
                case "POST SKAuth":
                    x = SK.FirstOrDefault(a => Eq(S(a, "c"), Q("c")) && S(a, "p") == Q("p") && Date(a, "ed") > DateTime.UtcNow);
                    if (x == null) return new R(401);
                    var ska = x.DeepClone(); ska["t"] = Shared(Tour(S(x, "tid")));
                    return J(ska);
                case "POST AdminAlert":
                    if (Tour(Q("tid")) == null) return Err(404, "Unknown tournament");
                    long.TryParse(Q("swae"), out var life);
                    var al = new JsonObject
                    {
                        ["id"] = Guid.NewGuid().ToString(), ["m"] = Q("m"), ["tid"] = Q("tid"), ["cd"] = Iso(DateTime.UtcNow),
                        ["ed"] = Iso(DateTime.UtcNow.AddTicks(life)), ["im"] = Q("swai") == "High" ? 3 : 2, ["spt"] = B(Q("spt")), ["swa"] = B(Q("swa")),
                    };
                    A.Add(al);
                    return J(al.DeepClone());
                case "DELETE AdminAlert":
                    x = Find(A, Q("id"));
                    if (x == null) return Err(404, "Unknown alert");
                    A.Remove(x);
                    return new R(200);
            }
            return Err(404, "Unknown api " + verb + " " + name);
        }

        string NewCode()
        {
            string code;
            do code = new string(Enumerable.Range(0, 4).Select(_ => (char)('A' + RandomNumberGenerator.GetInt32(26))).ToArray());
            while (SK.Any(a => Eq(S(a, "c"), code)));
            return code;
        }

        // The client signs with HMACSHA256 over the UTF-8 bytes of the key literal (Manager.RealtimeAndApi.cs GenerateMasterKeyAuthorizationSignature).
        R DocDb(string body)
        {
            // Only the signature is checked here. The real service also refuses a request whose
            // x-ms-date lies too far from its own clock, while in this stub any date passes as
            // long as it is signed, even an empty one.
            var date = c.Request.Headers["x-ms-date"].FirstOrDefault() ?? "";
            var payload = "post\ndocs\n" + Coll + "\n" + date.ToLowerInvariant() + "\n\n";
            // The HMAC key is the UTF-8 bytes of the key text. The real service base64-decodes its
            // master key and signs with those bytes, so a signature accepted here would not match
            // there.
            var sig = Convert.ToBase64String(new HMACSHA256(Encoding.UTF8.GetBytes(DocKey)).ComputeHash(Encoding.UTF8.GetBytes(payload)));
            if (WebUtility.UrlDecode(c.Request.Headers["authorization"].FirstOrDefault() ?? "") != "type=master&ver=1.0&sig=" + sig) return Err(401, "Bad signature");
            // Any POST to the docs path is read as a query. The real service runs a query only
            // when the request carries the x-ms-documentdb-isquery header and the
            // application/query+json content type; otherwise it takes the body as a new document
            // to create.
            var spec = JsonNode.Parse(body);
            var sql = Regex.Replace(S(spec, "query") ?? "", @"\s+", " ").Trim();
            var prm = Arr(spec, "parameters").ToDictionary(p => S(p, "name"), p => S(p, "value"));
            // Only one shape of SQL is understood: a projection, a root alias, at most one JOIN
            // over an array, a WHERE of equalities and an optional order by. Anything else, such
            // as DESC, TOP or a query with no WHERE, gets 400, where the real service accepts the
            // full query grammar.
            var q = Regex.Match(sql, @"^SELECT (.+?) FROM root (\w+)(?: JOIN (\w+) in \2\.(\w+))? WHERE (.+?)(?: order by (\w+)\.(\w+))?$", RegexOptions.IgnoreCase);
            if (!q.Success) return Err(400, "Unsupported query");
            string root = q.Groups[2].Value, join = q.Groups[3].Value;
            var rows = T.Concat(M).SelectMany(d => join == "" ? new[] { new Dictionary<string, JsonNode> { [root] = d } }
                : Arr(d, q.Groups[4].Value).Select(e => new Dictionary<string, JsonNode> { [root] = d, [join] = e }).ToArray());
            foreach (var cond in Regex.Split(q.Groups[5].Value, @"\s+and\s+", RegexOptions.IgnoreCase))
            {
                var alts = Regex.Matches(cond, @"(\w+)\.(\w+)\s*=\s*(@\w+)").Select(a => a.Groups).ToList();
                // A condition keeps a row if any of its alias.field = @param parts matches, so OR
                // is honoured and every other operator is ignored. A condition with no such part
                // drops every row. Values compare as text without case, while the real service
                // compares by type and with case.
                rows = rows.Where(r => alts.Any(a => prm.TryGetValue(a[3].Value, out var v) && Eq(S(r[a[1].Value], a[2].Value), v))).ToList();
            }
            // Only numeric values sort here, with a missing value counting as 0. A text value
            // makes the cast throw, and the request ends as 500, where the real service also
            // orders strings.
            if (q.Groups[6].Success) rows = rows.OrderBy(r => (long?)r[q.Groups[6].Value][q.Groups[7].Value] ?? 0).ToList();
            var proj = q.Groups[1].Value;
            var docs = rows.Select(r =>
            {
                var o = new JsonObject();
                if (Regex.IsMatch(proj, @"^\w+$")) o[proj] = r[proj].DeepClone();
                else foreach (Match f in Regex.Matches(proj, @"(\w+)\.(\w+)")) if (r[f.Groups[1].Value][f.Groups[2].Value] is JsonNode n) o[f.Groups[2].Value] = n.DeepClone();
                return (JsonNode)o;
            }).ToArray();
            // Every matching row comes back in one response with a fixed _rid. The real service
            // pages results, sending a continuation header when more remain, and gives the
            // collection's own resource id.
            return J(new JsonObject { ["_rid"] = "ebTournaments", ["Documents"] = new JsonArray(docs), ["_count"] = docs.Length });
        }
    }
}
