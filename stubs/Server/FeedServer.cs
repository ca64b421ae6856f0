// Working replacement of the app's remote servers: the feed host (shell, startup check, bottom
// line, did-you-know, tab feeds, settings, favourites, alerts, sign-in, crash reports, pages),
// the DoubleClick ad host and the image hosts. It listens on 127.0.0.1 and is reached as the
// app's HTTP proxy, so the app's own addresses stay as they are. Its data is under data/; its
// state (favourites, alerts, sign-ins, crash reports, the live game) is kept while it runs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class FeedServer : IDisposable
    {
        private const string Base = "http://m.scores.example/mobile/apps/sc/";
        private readonly string _data;
        private readonly object _lock = new object();
        private TcpListener _listener;

        /// <summary>A kept favourite: a team (with its id) or a whole sport.</summary>
        public class Favourite
        {
            public string Type;
            public string Sport;
            public int Id;
        }

        public List<Favourite> Favourites { get; } = new List<Favourite>();
        public Dictionary<string, bool> Alerts { get; } = new Dictionary<string, bool>();
        /// <summary>Signed-in user per device (the Udid header).</summary>
        public Dictionary<string, string> SignedIn { get; } = new Dictionary<string, string>();
        public List<string> CrashReports { get; } = new List<string>();
        /// <summary>"METHOD address" of every request, in order.</summary>
        public List<string> Requests { get; } = new List<string>();
        public DateTime FavoritesModified { get; private set; } = new DateTime(2026, 1, 1);
        /// <summary>Addresses (or parts of them) that fail with 500 while listed, as a broken server would.</summary>
        public HashSet<string> Failing { get; } = new HashSet<string>();
        public int Port { get; private set; }
        /// <summary>A remote server's answer waits this long (ms), a mobile network's round trip.</summary>
        private const int Latency = 200;
        private int _liveTicks;

        public FeedServer(string dataDir)
        {
            _data = dataDir;
            foreach (var a in Json("alerts.json")) Alerts[(string)a["id"]] = (bool)a["on"];
        }

        private JToken Json(string file) { return JToken.Parse(File.ReadAllText(Path.Combine(_data, file))); }

        #region HTTP

        public void Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public void Dispose() { _listener?.Stop(); }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                // Its own thread: the round trip's wait holds no thread-pool thread, which the app's
                // requests in the same process need.
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var head = ReadHead(stream);
                    if (head == null) return;
                    var lines = head.Split(new[] { "\r\n" }, StringSplitOptions.None);
                    var first = lines[0].Split(' ');
                    var headers = lines.Skip(1).Where(l => l.Contains(':')).ToDictionary(l => l.Substring(0, l.IndexOf(':')).Trim(), l => l.Substring(l.IndexOf(':') + 1).Trim(), StringComparer.OrdinalIgnoreCase);
                    var target = first[1];
                    var uri = target.StartsWith("http") ? new Uri(target) : new Uri("http://" + headers["Host"] + target);
                    string length;
                    var body = headers.TryGetValue("Content-Length", out length) ? ReadBody(stream, int.Parse(length)) : "";
                    Thread.Sleep(Latency);
                    Reply reply;
                    try { reply = Handle(first[0], uri, headers, body); }
                    catch (Exception ex) { reply = new Reply(500, "text/plain", ex.Message); }
                    Write(stream, reply);
                }
                catch (IOException) { }
            }
        }

        private static string ReadHead(Stream stream)
        {
            var sb = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0)
            {
                sb.Append((char)b);
                if (sb.Length >= 4 && sb.ToString(sb.Length - 4, 4) == "\r\n\r\n") return sb.ToString(0, sb.Length - 4);
            }
            return null;
        }

        private static string ReadBody(Stream stream, int length)
        {
            var buffer = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = stream.Read(buffer, read, length - read);
                if (n <= 0) break;
                read += n;
            }
            return Encoding.UTF8.GetString(buffer, 0, read);
        }

        /// <summary>Chunked, with no Content-Length, as the phone received it.</summary>
        private static void Write(Stream stream, Reply reply)
        {
            var status = reply.Status == 200 ? "200 OK" : reply.Status == 404 ? "404 Not Found" : reply.Status + " Error";
            var head = "HTTP/1.1 " + status + "\r\nContent-Type: " + reply.ContentType + "\r\nTransfer-Encoding: chunked\r\nConnection: close\r\n\r\n";
            var bytes = Encoding.ASCII.GetBytes(head);
            stream.Write(bytes, 0, bytes.Length);
            for (int i = 0; i < reply.Body.Length; i += 4096)
            {
                int n = Math.Min(4096, reply.Body.Length - i);
                var size = Encoding.ASCII.GetBytes(n.ToString("X") + "\r\n");
                stream.Write(size, 0, size.Length);
                stream.Write(reply.Body, i, n);
                stream.Write(new byte[] { 13, 10 }, 0, 2);
            }
            var end = Encoding.ASCII.GetBytes("0\r\n\r\n");
            stream.Write(end, 0, end.Length);
        }

        public class Reply
        {
            public Reply(int status, string contentType, string body) : this(status, contentType, Encoding.UTF8.GetBytes(body)) { }
            public Reply(int status, string contentType, byte[] body) { Status = status; ContentType = contentType; Body = body; }
            public int Status;
            public string ContentType;
            public byte[] Body;
        }

        #endregion

        #region Routing

        private static Reply JsonReply(JToken token) { return new Reply(200, "application/json", token.ToString(Newtonsoft.Json.Formatting.None)); }
        private static Reply Html(string title, string text) { return new Reply(200, "text/html", "<html><head><title>" + title + "</title></head><body><p>" + WebUtility.HtmlEncode(text) + "</p></body></html>"); }
        private static readonly Reply NotFound = new Reply(404, "text/plain", "not found");

        public Reply Handle(string method, Uri uri, IDictionary<string, string> headers, string body)
        {
            lock (_lock)
            {
                Requests.Add(method + " " + uri);
                if (Failing.Any(f => uri.ToString().Contains(f))) return new Reply(500, "text/plain", "failing");
                var query = Query(uri.Query);
                foreach (var kv in Query(body)) query[kv.Key] = kv.Value;
                string udid;
                headers.TryGetValue("Udid", out udid);
                var path = uri.AbsolutePath;
                var ext = Path.GetExtension(path);
                // Every image address is answered with one of two blank files, the GIF one only
                // when the path holds the gifLogo name from misc.json, and every .mp4 address with
                // sixteen zero bytes, whatever picture or video was asked for; the real image
                // hosts send the file at that address.
                if (ext == ".png" || ext == ".jpg" || ext == ".gif") return Image(path);
                if (ext == ".mp4") return new Reply(200, "video/mp4", new byte[16]);
                if (path.StartsWith("/DARTProxy/")) return Ad();
                if (path.StartsWith("/pages/")) return Page(path.Substring(7));
                if (!path.StartsWith("/mobile/apps/sc/")) return NotFound;
                switch (path.Substring(16))
                {
                    case "shellv2": return JsonReply(Shell());
                    case "startupCheckURL":
                        return JsonReply(new JObject
                        {
                            ["showTopEvents"] = false,
                            ["favoritesModified"] = FavoritesModified.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture),
                            ["chicletCacheVersion"] = (string)Json("misc.json")["chicletCacheVersion"]
                        });
                    case "bottomline": return BottomLine();
                    case "dyk": return JsonReply(new JObject { ["splashscreen"] = new JObject { ["didYouKnow"] = new JObject { ["text"] = Json("misc.json")["didYouKnow"] } } });
                    case "feed": return Feed(query.Get("type"), query.Get("sport"), query.Get("id"));
                    case "settings/prefs": return JsonReply(Preferences(udid));
                    case "settings/branch": return Branch(query.Get("node"));
                    case "settings/add": return ChangeFavourite(query, true);
                    case "settings/deleteFavorite": return ChangeFavourite(query, false);
                    case "settings/sport": return ToggleSport(query.Get("sportAbbrev"));
                    case "settings/alert":
                        if (!Alerts.ContainsKey(query.Get("id"))) return NotFound;
                        Alerts[query.Get("id")] = query.Get("switch") == "on";
                        return JsonReply(new JObject { ["status"] = "ok" });
                    case "settings/sort": return Sort(query);
                    case "login": return JsonReply(LoginFeed(udid));
                    case "loginAction": return Login(udid, query);
                    case "crashreport":
                        CrashReports.Add(body);
                        return Html("Thank you", "Your crash report was received (" + body.Length + " bytes).");
                }
                return NotFound;
            }
        }

        private static Dictionary<string, string> Query(string q)
        {
            var d = new Dictionary<string, string>();
            foreach (var part in (q ?? "").TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var kv = part.Split(new[] { '=' }, 2);
                d[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
            return d;
        }

        private Reply Image(string path)
        {
            var gif = "/" + (string)Json("misc.json")["gifLogo"] + ".";
            var file = path.Contains(gif) ? "blank.gif" : "blank.png";
            return new Reply(200, file.EndsWith("gif") ? "image/gif" : "image/png", File.ReadAllBytes(Path.Combine(_data, file)));
        }

        private Reply Ad()
        {
            var ad = Json("misc.json")["ad"];
            var xml = new XElement("ad", new XElement("image", new XElement("url", (string)ad["image"])), new XElement("clickThroughUrl", (string)ad["clickThrough"]));
            return new Reply(200, "text/xml", xml.ToString());
        }

        private Reply Page(string name)
        {
            var text = (string)Json("misc.json")["pages"][name];
            return text == null ? NotFound : Html(name, text);
        }

        private Reply BottomLine()
        {
            var feed = Json("misc.json")["bottomline"];
            var xml = new XElement("bottomline", new XAttribute("refresh", (int)feed["refresh"]),
                feed["sports"].Select(s => new XElement("sport", new XAttribute("name", (string)s["name"]),
                    s["items"].Select(i => new XElement("item", new XElement("link", (string)i["link"]), new XElement("text", (string)i["text"]))))));
            return new Reply(200, "text/xml", xml.ToString());
        }

        #endregion

        #region Feeds

        private JObject Teams { get { return (JObject)Json("teams.json"); } }

        private JToken Team(string sport, int id)
        {
            return Teams[sport]?["teams"].FirstOrDefault(t => (int)t["id"] == id);
        }

        /// <summary>The shell feed: My Teams gets its tabs and the myTeams list once there are team favourites.</summary>
        private JObject Shell()
        {
            var shell = (JObject)Json("shell.json");
            var teams = Favourites.Where(f => f.Type == "team").ToList();
            shell["myTeams"] = new JArray(teams.Select(f =>
            {
                var t = Team(f.Sport, f.Id);
                return new JObject { ["teamId"] = f.Id, ["teamName"] = t["name"], ["sportAbbrev"] = f.Sport, ["logo"] = t["logo"], ["linkURL"] = "http://m.scores.example/pages/team.html?id=" + f.Id };
            }));
            if (teams.Count > 0) shell["screen"]["cards"][0]["nativeView"] = Json("myteams.json")["nativeView"];
            return shell;
        }

        private Reply Feed(string type, string sport, string filter)
        {
            if (sport == "myteams") return MyTeamsFeed(type);
            if (!File.Exists(Path.Combine(_data, sport + ".json"))) return NotFound;
            var data = Json(sport + ".json");
            if (type == "refresh")
            {
                // Each refresh moves every live game on: the clock runs and the leader scores.
                _liveTicks++;
                return JsonReply(new JObject { ["events"] = new JArray(Events(data["scores"]).Where(e => (bool?)e["live"] == true)) });
            }
            var feed = type == "scores" && filter != null ? data["scores:" + filter] ?? data["scores"] : data[type];
            if (feed == null) return NotFound;
            if (type == "scores") foreach (var e in Events(feed)) Advance(e);
            return JsonReply(feed);
        }

        private IEnumerable<JToken> Events(JToken scores)
        {
            var events = scores["dates"].SelectMany(d => d["events"]).ToList();
            foreach (var e in events.Where(e => (bool?)e["live"] == true)) Advance(e);
            return events;
        }

        private void Advance(JToken e)
        {
            if ((bool?)e["live"] != true || (string)e["advanced"] == "y") return;
            e["advanced"] = "y";
            var team = e["teams"][0];
            team["score"] = (int.Parse((string)team["score"]) + 3 * _liveTicks).ToString();
            e["status"] = "3rd " + TimeSpan.FromSeconds(Math.Max(0, 480 - 60 * _liveTicks)).ToString(@"mm\:ss");
        }

        /// <summary>My Teams: the games and stories of the favourite teams, from every sport.</summary>
        private Reply MyTeamsFeed(string type)
        {
            var teams = Favourites.Where(f => f.Type == "team").ToList();
            var sports = Teams.Properties().Select(p => p.Name).ToList();
            if (type == "scores" || type == "refresh")
            {
                var events = sports.SelectMany(s => Events(Json(s + ".json")["scores"]).Where(e => e["teams"].Any(t => teams.Any(f => f.Sport == s && f.Id == (int)t["teamId"])))).ToList();
                if (type == "refresh") { _liveTicks++; return JsonReply(new JObject { ["events"] = new JArray(events.Where(e => (bool?)e["live"] == true)) }); }
                return JsonReply(new JObject { ["refreshRate"] = 15, ["expiration"] = 600, ["dates"] = new JArray(new JObject { ["date"] = "My games", ["events"] = new JArray(events) }) });
            }
            if (type == "news")
            {
                var logos = teams.Select(f => (string)Team(f.Sport, f.Id)["logo"]).ToList();
                var items = sports.SelectMany(s => Json(s + ".json")["news"]["sections"].SelectMany(x => x["items"])).Where(i => logos.Contains((string)i["logoName"])).ToList();
                foreach (var i in items) i["type"] = "story";
                return JsonReply(new JObject { ["sections"] = new JArray(new JObject { ["headerText"] = "", ["items"] = new JArray(items) }) });
            }
            return NotFound;
        }

        #endregion

        #region Settings and favourites

        private static JObject Cell(string text, string type, string onSel, string line2 = null)
        {
            var c = new JObject { ["tL1"] = text, ["cT"] = type, ["onSel"] = onSel };
            if (line2 != null) c["tL2"] = line2;
            return c;
        }

        private static JObject Screen(string type, string title, params JObject[] sections)
        {
            return new JObject
            {
                ["settingsScreenFeed"] = new JObject
                {
                    ["screenType"] = type, ["title"] = title, ["baseURL"] = Base, ["sortURL"] = "settings/sort", ["maxSports"] = 10,
                    ["omniture"] = new JObject { ["account"] = "NORROVIOMobile", ["pageName"] = "settings:" + title.ToLowerInvariant() },
                    ["sections"] = new JArray(sections)
                }
            };
        }

        private static JObject Section(string header, IEnumerable<JObject> cells) { return new JObject { ["header"] = header, ["contents"] = new JArray(cells) }; }

        private string Name(Favourite f) { return f.Type == "team" ? (string)Team(f.Sport, f.Id)["name"] : (string)Teams[f.Sport]["name"]; }

        private static string FavouriteQuery(Favourite f) { return "type=" + f.Type + "&sportAbbrev=" + f.Sport + "&objectId=" + (f.Type == "team" ? f.Id.ToString() : ""); }

        private JObject Preferences(string udid)
        {
            string user;
            SignedIn.TryGetValue(udid ?? "", out user);
            var sections = new List<JObject>();
            var teams = Favourites.Where(f => f.Type == "team").ToList();
            var sports = Favourites.Where(f => f.Type == "sport").ToList();
            if (teams.Count > 0) sections.Add(Section("My teams", teams.Select(f => Cell(Name(f), "Editable", "settings/deleteFavorite?" + FavouriteQuery(f)))));
            if (sports.Count > 0) sections.Add(Section("My sports", sports.Select(f => Cell(Name(f), "Editable", "settings/deleteFavorite?" + FavouriteQuery(f)))));
            sections.Add(Section("Add", new[] { Cell("Add teams", "Branch", "settings/branch?node=root"), Cell("Choose sports", "Branch", "settings/branch?node=sports") }));
            var alerts = new JObject
            {
                ["header"] = "Alerts",
                ["toggle"] = new JArray(new JObject
                {
                    ["text"] = "alerts",
                    ["sections"] = new JArray(Section("", Json("alerts.json").Select(a => Cell((string)a["text"], "APNSLeaf", "settings/alert?id=" + a["id"], Alerts[(string)a["id"]] ? "on" : "off"))))
                }, new JObject
                {
                    ["text"] = "about",
                    ["sections"] = new JArray(Section("", new[] { Cell("Help", "WebView", "http://m.scores.example/pages/help.html") }))
                })
            };
            sections.Add(alerts);
            sections.Add(Section("Account", new[] { Cell(user == null ? "Sign in" : "Signed in as " + user, "Login", "login") }));
            var crash = Cell("Send crash report", "WebView", "crashreport");
            crash["crashReport"] = true;
            sections.Add(Section("Support", new[] { crash }));
            return Screen("root", "Settings", sections.ToArray());
        }

        private Reply Branch(string node)
        {
            var teams = Teams;
            if (node == "root")
                return JsonReply(Screen("branch", "Add teams", Section("", teams.Properties().Select(p => Cell((string)p.Value["name"], "Branch", "settings/branch?node=" + p.Name)))));
            if (node == "sports")
                return JsonReply(Screen("checkmark", "Sports", Section("", teams.Properties().Select(p => Cell((string)p.Value["name"], "CheckMark", "settings/sport?sportAbbrev=" + p.Name, Favourites.Any(f => f.Type == "sport" && f.Sport == p.Name) ? "on" : "off")))));
            if (teams[node ?? ""] == null) return NotFound;
            var left = teams[node]["teams"].Where(t => !Favourites.Any(f => f.Type == "team" && f.Sport == node && f.Id == (int)t["id"]));
            return JsonReply(Screen("leaf", (string)teams[node]["name"], Section("", left.Select(t => Cell((string)t["name"], "Leaf", "settings/add?type=team&sportAbbrev=" + node + "&objectId=" + t["id"])))));
        }

        private Reply ChangeFavourite(Dictionary<string, string> q, bool add)
        {
            var sport = q.Get("sportAbbrev");
            var type = q.Get("type") ?? "team";
            int id;
            int.TryParse(q.Get("objectId"), out id);
            if (Teams[sport ?? ""] == null || (type == "team" && Team(sport, id) == null)) return NotFound;
            Favourites.RemoveAll(f => f.Type == type && f.Sport == sport && f.Id == id);
            if (add) Favourites.Add(new Favourite { Type = type, Sport = sport, Id = id });
            Modified();
            return JsonReply(new JObject { ["status"] = "ok" });
        }

        private Reply ToggleSport(string sport)
        {
            if (Teams[sport ?? ""] == null) return NotFound;
            if (Favourites.RemoveAll(f => f.Type == "sport" && f.Sport == sport) == 0) Favourites.Add(new Favourite { Type = "sport", Sport = sport });
            Modified();
            return JsonReply(new JObject { ["status"] = "ok" });
        }

        /// <summary>The new order, as "sport:id-sport:id" (teams) or "sport-sport" (sports).</summary>
        private Reply Sort(Dictionary<string, string> q)
        {
            var teams = q.ContainsKey("reorderedTeamAbbrev");
            var order = (teams ? q["reorderedTeamAbbrev"] : q.Get("reorderedSportAbbrev") ?? "").Split(new[] { '-' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var type = teams ? "team" : "sport";
            var moved = Favourites.Where(f => f.Type == type).OrderBy(f =>
            {
                var i = order.IndexOf(teams ? f.Sport + ":" + f.Id : f.Sport);
                return i < 0 ? int.MaxValue : i;
            }).ToList();
            Favourites.RemoveAll(f => f.Type == type);
            Favourites.AddRange(moved);
            Modified();
            return JsonReply(new JObject { ["status"] = "ok" });
        }

        private void Modified()
        {
            var now = DateTime.Now;
            FavoritesModified = now > FavoritesModified ? now : FavoritesModified.AddSeconds(1);
        }

        #endregion

        #region Sign-in

        private JArray LoginFeed(string udid)
        {
            var feed = new JArray(
                new JObject { ["omniture"] = new JObject { ["account"] = "NORROVIOMobile", ["pageName"] = "login" } },
                new JObject { ["loginURL"] = Base + "loginAction", ["createURL"] = "http://m.scores.example/pages/register.html", ["forgotURL"] = "http://m.scores.example/pages/forgot.html" });
            string user;
            if (SignedIn.TryGetValue(udid ?? "", out user)) feed.Add(new JObject { ["username"] = user });
            return feed;
        }

        private Reply Login(string udid, Dictionary<string, string> q)
        {
            var status = new JObject { ["omniture"] = new JObject { ["account"] = "NORROVIOMobile", ["pageName"] = "login" } };
            if (q.Get("action") == "logout")
            {
                SignedIn.Remove(udid ?? "");
                return JsonReply(new JArray(status, new JObject { ["loginStatus"] = "success" }));
            }
            var ok = Json("users.json").Any(u => (string)u["username"] == q.Get("username") && (string)u["password"] == q.Get("password"));
            if (ok) SignedIn[udid ?? ""] = q.Get("username");
            return JsonReply(new JArray(status, new JObject { ["loginStatus"] = ok ? "success" : "failure" }));
        }

        #endregion
    }

    internal static class DictionaryExtensions
    {
        internal static string Get(this Dictionary<string, string> d, string key)
        {
            string v;
            return d.TryGetValue(key, out v) ? v : null;
        }
    }
}
