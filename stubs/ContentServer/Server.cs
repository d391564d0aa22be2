// Stands in for the OpenText Content Server: a replacement written from the exporter's calls
// (shared/CONTENT_SERVER_API.md). This file is the HTTP side: the listener, tickets, the sign-in cookie
// and the routes of the REST API, the pulse comment feed and the CGI pages. Replies come from Store.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ContentServerStub
{
    /// <summary>A running server. Start with <see cref="Start"/>; stop with <see cref="Stop"/> or Dispose.</summary>
    public sealed class Server : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly ConcurrentDictionary<string, (int user, DateTime expires)> _tickets = new ConcurrentDictionary<string, (int, DateTime)>();
        readonly ConcurrentDictionary<string, int> _cookies = new ConcurrentDictionary<string, int>();
        Thread _loop;
        volatile bool _stopping;

        public Store Data { get; }
        /// <summary>Path of the CGI, e.g. "/otcs/cs.exe".</summary>
        public string CgiPath { get; }
        /// <summary>The full CGI URL the exporter is pointed at (WebFullCgiUrl), e.g. "http://127.0.0.1:8090/otcs/cs.exe".</summary>
        public string CgiUrl { get; }
        /// <summary>Scheme, host and port, e.g. "http://127.0.0.1:8090/".</summary>
        public string BaseUrl { get; }
        public int Port { get; }
        /// <summary>When set, one line per request is written here.</summary>
        public TextWriter Log { get; set; }

        Server(string dataFile, string prefix)
        {
            Data = new Store(dataFile);
            var uri = new Uri(prefix);
            if (!uri.IsLoopback) throw new ArgumentException("the stand-in listens on loopback addresses only: " + prefix);
            string path = uri.AbsolutePath.Trim('/');
            CgiPath = path.Length > 0 ? "/" + path : Data.CgiPath;
            Port = uri.Port;
            BaseUrl = $"{uri.Scheme}://{uri.Host}:{uri.Port}/";
            CgiUrl = BaseUrl.TrimEnd('/') + CgiPath;
            _listener.Prefixes.Add(BaseUrl); // the whole port: GET / shows the sign-in form too
        }

        /// <summary>Loads the data file and starts listening. The prefix's path (if any) is the CGI path,
        /// otherwise the data file's server.cgi_path is.</summary>
        public static Server Start(string dataFile, string prefix)
        {
            var s = new Server(dataFile, prefix);
            s._listener.Start();
            s._loop = new Thread(s.Accept) { IsBackground = true, Name = "ContentServer stand-in" };
            s._loop.Start();
            return s;
        }

        /// <summary>A loopback TCP port that is free at the moment of the call.</summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            try { return ((IPEndPoint)l.LocalEndpoint).Port; } finally { l.Stop(); }
        }

        public void Stop()
        {
            if (_stopping) return;
            _stopping = true;
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
            _loop?.Join(2000);
        }

        public void Dispose() => Stop();

        void Accept()
        {
            while (!_stopping)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) when (_stopping) { return; }
                catch (HttpListenerException) { continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        // ----- request plumbing ----------------------------------------------------------------------------------

        sealed class Reply
        {
            public int Status = 200;
            public string ContentType = "application/json; charset=utf-8";
            public byte[] Body = new byte[0];
            public string SetCookie;
        }

        static Reply Json(JToken body, int status = 200) =>
            new Reply { Status = status, Body = Encoding.UTF8.GetBytes(body.ToString(Formatting.None)) };

        static Reply Error(int status, string message) => Json(new JObject { ["error"] = message }, status);

        static Reply Html(string html, int status = 200) =>
            new Reply { Status = status, ContentType = "text/html; charset=utf-8", Body = Encoding.UTF8.GetBytes(html) };

        void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            Reply reply;
            string raw = req.RawUrl ?? "/";
            int q = raw.IndexOf('?');
            string path = Uri.UnescapeDataString(q < 0 ? raw : raw.Substring(0, q));
            if (path.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) path = new Uri(path).AbsolutePath;
            while (path.Contains("//")) path = path.Replace("//", "/");
            path = "/" + path.Trim('/');
            var query = HttpUtility.ParseQueryString(q < 0 ? "" : raw.Substring(q + 1));
            try { reply = Route(req, path, query); }
            catch (Exception e) { reply = Error(500, e.GetType().Name + ": " + e.Message); }
            try
            {
                var res = ctx.Response;
                res.StatusCode = reply.Status;
                res.ContentType = reply.ContentType;
                if (reply.SetCookie != null) res.AddHeader("Set-Cookie", reply.SetCookie);
                res.ContentLength64 = reply.Body.Length;
                res.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                res.Close();
            }
            catch (Exception) { /* the client went away */ }
            Log?.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {req.HttpMethod} {raw} -> {reply.Status}");
        }

        static NameValueCollection Form(HttpListenerRequest req)
        {
            using (var r = new StreamReader(req.InputStream, req.ContentEncoding ?? Encoding.UTF8))
                return HttpUtility.ParseQueryString(r.ReadToEnd());
        }

        static string Field(NameValueCollection form, string name) =>
            form.AllKeys.Where(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)).Select(k => form[k]).FirstOrDefault();

        static string NewSecret() => Convert.ToBase64String(Guid.NewGuid().ToByteArray().Concat(Guid.NewGuid().ToByteArray()).ToArray())
            .TrimEnd('=').Replace('+', '-').Replace('/', '_');

        static int IntArg(NameValueCollection query, string name, int dflt) =>
            int.TryParse(query[name]?.Split(',').Last(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) && v > 0 ? v : dflt;

        static int? ParseId(string s) => int.TryParse(s, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var v) ? v : (int?)null;

        Reply Route(HttpListenerRequest req, string path, NameValueCollection query)
        {
            if (path == CgiPath || path == "/") return CgiPage(req, query);
            if (path.StartsWith(CgiPath + "/api/", StringComparison.OrdinalIgnoreCase))
                return Api(req, path.Substring(CgiPath.Length + 1).Split('/'), query);
            if (string.Equals(path, CgiPath + "/pulse/statuses/public_timeline.json", StringComparison.OrdinalIgnoreCase))
            {
                if (CookieUser(req) == null) return Error(401, "not signed in: a valid LLCookie is required");
                int? dataId = ParseId(query["data_id"]);
                if (query["data_id"] != null && (dataId == null || Data.Node(dataId.Value) == null)) return Error(404, "no such node " + query["data_id"]);
                return Json(Data.Comments(dataId == null ? null : Data.Node(dataId.Value), CgiUrl));
            }
            return Error(404, "no route for " + path);
        }

        // ----- sign-in cookie and CGI pages (R1, R3) -------------------------------------------------------------

        JObject CookieUser(HttpListenerRequest req)
        {
            foreach (var part in (req.Headers["Cookie"] ?? "").Split(';'))
            {
                int eq = part.IndexOf('=');
                if (eq < 0 || part.Substring(0, eq).Trim() != "LLCookie") continue;
                string value = part.Substring(eq + 1).Trim().Trim('"');
                if (_cookies.TryGetValue(value, out int user)) return Data.Member(user);
            }
            return null;
        }

        string SignInForm(string message) =>
            $"<!DOCTYPE html><html><head><title>Content Server - Sign in</title></head><body><h1>Sign in</h1>" +
            (message == null ? "" : $"<p class='message'>{WebUtility.HtmlEncode(message)}</p>") +
            $"<form method='post' action='{CgiPath}'><input type='hidden' name='func' value='ll.login'/>" +
            "<label>User name <input type='text' name='username'/></label><label>Password <input type='password' name='password'/></label>" +
            "<button type='submit'>Sign in</button></form></body></html>";

        static string Page(string title, string body) =>
            $"<!DOCTYPE html><html><head><title>{WebUtility.HtmlEncode(title)}</title></head><body>{body}</body></html>";

        Reply CgiPage(HttpListenerRequest req, NameValueCollection query)
        {
            if (req.HttpMethod == "POST")
            {
                var form = Form(req);
                var user = Data.Login(Field(form, "username"), Field(form, "password"));
                if (user == null) return Html(SignInForm("Your log-in information is incorrect."), 401);
                string cookie = NewSecret();
                _cookies[cookie] = (int)user["id"];
                return new Reply
                {
                    ContentType = "text/html; charset=utf-8", SetCookie = $"LLCookie={cookie}; Path=/",
                    Body = Encoding.UTF8.GetBytes(Page("Signed in", $"<p>Signed in as {WebUtility.HtmlEncode((string)user["name"])}.</p>")),
                };
            }
            var me = CookieUser(req);
            string func = query["func"];
            if (func == null)
                return me == null ? Html(SignInForm(null)) : Html(Page("Content Server", $"<p>Signed in as {WebUtility.HtmlEncode((string)me["name"])}.</p>"));
            if (me == null) return Html(SignInForm("Please sign in."), 401);
            var node = Data.Node(ParseId(query["objId"] ?? query["nodeId"]) ?? int.MinValue);
            if (node == null) return Html(Page("Not found", "<p>No such object.</p>"), 404);
            string name = WebUtility.HtmlEncode((string)node["name"]);
            if (func == "doc.fetch")
            {
                var bytes = Data.Content(node, ParseId(query["vernum"]) ?? 0, out string mime);
                return bytes == null ? Html(Page("Not found", "<p>No such version.</p>"), 404) : new Reply { ContentType = mime, Body = bytes };
            }
            if (string.Equals(query["objAction"], "EditForm", StringComparison.OrdinalIgnoreCase))
            {
                if ((int)node["type"] != 223) return Html(Page("Not a form", $"<p>{name} is not a form.</p>"), 400);
                return Html(Page((string)node["name"], $"<h1>{name}</h1>{(string)node["form_html"] ?? "<form></form>"}"));
            }
            return Html(Page("Not found", "<p>No such page.</p>"), 404);
        }

        // ----- REST API ------------------------------------------------------------------------------------------

        JObject TicketUser(HttpListenerRequest req)
        {
            string ticket = req.Headers["OTCSTICKET"];
            if (ticket == null || !_tickets.TryGetValue(ticket, out var t)) return null;
            if (DateTime.UtcNow >= t.expires) { _tickets.TryRemove(ticket, out _); return null; }
            return Data.Member(t.user);
        }

        static Reply Page<T>(IList<T> all, NameValueCollection query, int defaultLimit, Func<T, JToken> shape, bool v2)
        {
            int limit = IntArg(query, "limit", defaultLimit), page = IntArg(query, "page", 1);
            int pages = (all.Count + limit - 1) / limit;
            var items = new JArray(all.Skip((page - 1) * limit).Take(limit).Select(shape));
            if (!v2) return Json(new JObject { ["data"] = items, ["page_total"] = pages, ["page"] = page, ["limit"] = limit, ["total_count"] = all.Count });
            return Json(new JObject
            {
                ["collection"] = new JObject { ["paging"] = new JObject { ["limit"] = limit, ["page"] = page, ["page_total"] = pages, ["total_count"] = all.Count } },
                ["results"] = items,
            });
        }

        Reply Api(HttpListenerRequest req, string[] s, NameValueCollection query)
        {
            // s = ["api", "v1"|"v2", resource, ...]
            if (s.Length == 3 && s[1] == "v1" && s[2] == "auth")
            {
                if (req.HttpMethod != "POST") return Error(405, "use POST");
                var form = Form(req);
                var user = Data.Login(Field(form, "username"), Field(form, "password"));
                if (user == null) return Error(401, "Invalid username or password");
                string ticket = NewSecret();
                var ttl = Data.TicketTtlSeconds;
                _tickets[ticket] = ((int)user["id"], ttl == null ? DateTime.MaxValue : DateTime.UtcNow.AddSeconds(ttl.Value));
                return Json(new JObject { ["ticket"] = ticket });
            }
            var me = TicketUser(req);
            if (me == null) return Error(401, "Authentication required: missing, unknown or expired OTCSTICKET");
            // Once a ticket is checked, every method except GET gets 405 here, whereas the real
            // REST API also takes POST, PUT and DELETE on nodes and other resources.
            if (req.HttpMethod != "GET") return Error(405, "only GET is served here");
            if (s.Length < 3) return Error(404, "no route");
            string v = s[1], res = s[2];
            int? id = s.Length > 3 ? ParseId(s[3]) : null;

            if (v == "v1" && res == "volumes" && s.Length == 4 && id != null)
            {
                var vol = Data.Volume(id.Value, me);
                return vol == null ? Error(404, "no volume of type " + id) : Json(new JObject { ["data"] = Data.Flat(vol) });
            }
            if (res == "nodes" && id != null)
            {
                var node = Data.Node(id.Value);
                if (node == null) return Error(404, $"Could not find the node {s[3]}");
                string sub = s.Length > 4 ? s[4] : null;
                int n = Store.IntOf(node, "id");
                switch (sub)
                {
                    // A single node is served only under v1 here; any other path under nodes/{id}
                    // that matches no case below gets 404. The real server also answers GET
                    // api/v2/nodes/{id}.
                    case null when v == "v1" && s.Length == 4:
                        var single = new JObject { ["data"] = Data.Flat(node) };
                        if (Store.IntOf(node, "type") == 749) // the email reader takes the whole reply as a flat node
                            foreach (var p in ((JObject)single["data"]).Properties()) single[p.Name] = p.Value.DeepClone();
                        return Json(single);
                    case "nodes" when s.Length == 5:
                        var types = (query.GetValues("where_type") ?? new string[0]).SelectMany(x => x.Split(','))
                            .Select(ParseId).Where(x => x != null).Select(x => x.Value).ToList();
                        var kids = Data.Filter(n, types);
                        return v == "v1"
                            ? Page(kids, query, 25, k => Data.Flat(k), false)
                            : Page(kids, query, 25, k =>
                            {
                                var data = new JObject { ["properties"] = Data.Flat(k) };
                                if (Store.IntOf(k, "type") == 749) data["emailproperties"] = Data.EmailProperties(k);
                                return new JObject { ["data"] = data };
                            }, true);
                    case "versions" when v == "v1" && s.Length == 5:
                        return Json(new JObject { ["data"] = Data.Versions(node) });
                    case "versions" when v == "v1" && s.Length == 6 && ParseId(s[5]) is int vn:
                        var one = Data.Versions(node).FirstOrDefault(x => (int)x["version_number"] == (vn == 0 ? Data.LastVersion(node) : vn));
                        return one == null ? Error(404, "no version " + vn) : Json(new JObject { ["data"] = one });
                    case "versions" when v == "v1" && s.Length == 7 && s[6] == "content" && ParseId(s[5]) is int cv:
                        var bytes = Data.Content(node, cv, out string mime);
                        return bytes == null ? Error(404, $"node {n} has no version {cv}") : new Reply { ContentType = mime, Body = bytes };
                    case "categories" when v == "v1" && s.Length == 5:
                        return Json(new JObject { ["data"] = Data.NodeCategories(node) });
                    case "categories" when v == "v1" && s.Length == 6 && ParseId(s[5]) is int cat:
                        var values = Data.CategoryValues(node, cat);
                        return values == null ? Error(404, $"category {cat} is not applied to node {n}") : Json(values);
                    case "classifications" when v == "v1":
                        return Json(new JObject { ["data"] = Data.Classifications(node) });
                    case "rmclassifications" when v == "v1":
                        var rm = Data.Rm(node);
                        return rm == null ? Error(400, $"node {n} is not under records management") : Json(new JObject { ["data"] = rm });
                    case "audit" when v == "v1":
                        return Page(Data.Audit(node), query, 25, a => a, false);
                    case "permissions" when v == "v2" && s.Length == 5:
                        return Json(new JObject { ["results"] = Data.Permissions(node) });
                }
                return Error(404, "no route");
            }
            if (res == "members")
            {
                if (v == "v2" && s.Length == 3)
                {
                    var types = (query.GetValues("where_type") ?? new string[0]).Select(ParseId).Where(x => x != null).ToList();
                    var all = Data.Members.Where(m => types.Count == 0 || types.Contains(Store.IntOf(m, "type"))).ToList();
                    return Page(all, query, 20, m => new JObject { ["data"] = new JObject { ["properties"] = Data.MemberRecord(m) } }, true);
                }
                if (v == "v2" && s.Length == 4 && s[3] == "assignments")
                    return Json(new JObject { ["results"] = Data.Assignments(me) });
                var member = id == null ? null : Data.Member(id.Value);
                if (member == null) return Error(404, "no such member " + (s.Length > 3 ? s[3] : ""));
                if (v == "v1" && s.Length == 4) return Json(new JObject { ["data"] = Data.MemberRecord(member) });
                if (v == "v2" && s.Length == 5 && s[4] == "members")
                {
                    if (Store.IntOf(member, "type") != 1) return Error(400, $"member {id} is not a group");
                    return Page(Data.GroupMembers(member), query, 20, m => new JObject { ["data"] = new JObject { ["properties"] = m } }, true);
                }
                return Error(404, "no route");
            }
            if (v == "v2" && res == "processes" && id != null)
            {
                if (s.Length == 5 && s[4] == "definition")
                {
                    var map = Data.Node(id.Value);
                    return map == null || Store.IntOf(map, "type") != 128 ? Error(404, $"no workflow map {id}") : Json(Data.ProcessDefinition(map));
                }
                if (s.Length == 7 && s[4] == "subprocesses" && s[6] == "activities" && Data.Workflow(id.Value) != null)
                {
                    var wf = Data.Workflow(ParseId(s[5]) ?? int.MinValue);
                    return wf == null ? Error(404, $"no subprocess {s[5]}") : Json(Data.Activities(wf));
                }
                return Error(404, $"no workflow {id}");
            }
            return Error(404, "no route");
        }
    }
}
