// Stands in for the OpenText Content Server: a replacement written from the exporter's calls
// (shared/CONTENT_SERVER_API.md). This file holds the data model: it loads the one JSON data file and
// computes every reply body from it (nodes, versions, categories, members, permissions, ...).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ContentServerStub
{
    /// <summary>The data file, indexed, and the JSON shapes the exporter reads.</summary>
    public sealed class Store
    {
        // Subtypes that are containers unless a node says otherwise ("container": true/false).
        static readonly HashSet<int> ContainerTypes = new HashSet<int>
        { 0, 128, 130, 134, 136, 141, 142, 153, 154, 202, 204, 207, 215, 298, 412, 424, 751, 848, 20541 };

        static readonly Dictionary<int, string> TypeNames = new Dictionary<int, string>
        {
            [0] = "Folder", [1] = "Alias", [2] = "Generation", [128] = "Workflow Map", [130] = "Topic", [134] = "Reply",
            [136] = "Compound Document", [140] = "URL", [141] = "Enterprise Workspace", [142] = "Personal Workspace",
            [144] = "Document", [145] = "Text Document", [153] = "Workflow Step", [154] = "Workflow Attachment",
            [202] = "Project", [204] = "Task List", [205] = "Task Group", [206] = "Task", [207] = "Channel", [208] = "News",
            [212] = "Task Milestone", [215] = "Discussion", [223] = "Form", [230] = "Form Template", [298] = "Collection",
            [411] = "Physical Item", [749] = "Email", [751] = "Email Folder", [20541] = "Document Templates",
        };

        // Data keys that steer the computed record and are not copied through as they are.
        static readonly HashSet<string> Internal = new HashSet<string>
        {
            "children", "versions", "categories", "classifications", "rm", "audit", "permissions", "pulse_comments",
            "form_html", "email", "url", "generation_version", "is_physical_item_container", "owner_id", "creator_id",
            "modifier_id", "collected_ids", "attachment_folder_id", "order", "password", "members", "assignments",
        };

        public JObject Root { get; }
        public string DataDirectory { get; }
        public string CgiPath { get; }
        public double? TicketTtlSeconds { get; }

        readonly Dictionary<int, JObject> _nodes = new Dictionary<int, JObject>();
        readonly Dictionary<int, List<JObject>> _children = new Dictionary<int, List<JObject>>();
        readonly Dictionary<int, JObject> _members = new Dictionary<int, JObject>();
        readonly Dictionary<int, JObject> _categories = new Dictionary<int, JObject>();
        readonly Dictionary<int, JObject> _workflows = new Dictionary<int, JObject>();
        readonly Dictionary<(int node, int version), byte[]> _content = new Dictionary<(int, int), byte[]>();

        public Store(string dataFile)
        {
            dataFile = Path.GetFullPath(dataFile);
            DataDirectory = Path.GetDirectoryName(dataFile);
            // Dates stay the exact strings of the data file (no DateTime parsing, so no time-zone shifts).
            using (var reader = new JsonTextReader(new StreamReader(dataFile)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
                Root = JObject.Load(reader);
            var server = Root["server"] as JObject ?? new JObject();
            CgiPath = "/" + ((string)server["cgi_path"] ?? "/otcs/cs.exe").Trim('/');
            TicketTtlSeconds = server["ticket_ttl"]?.Type is JTokenType.Integer or JTokenType.Float ? (double?)server["ticket_ttl"] : null;

            foreach (JObject n in Arr(Root, "nodes")) AddNode(n, (int?)n["parent_id"] ?? -1);
            foreach (JObject m in Arr(Root, "members")) Add(_members, m, "member");
            foreach (JObject c in Arr(Root, "categories")) Add(_categories, c, "category");
            foreach (JObject w in Arr(Root, "workflows")) Add(_workflows, w, "workflow");
            var logins = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var m in _members.Values)
                if (Int(m, "type") == 0 && !logins.Add((string)m["name"])) throw Bad("duplicate user name " + m["name"]);
            foreach (var n in _nodes.Values) Check(n);
            foreach (var g in _members.Values) NoCycle(g, new HashSet<int>());
        }

        // The exporter expands groups recursively, so nested groups must not loop.
        void NoCycle(JObject group, HashSet<int> path)
        {
            if (!path.Add(Int(group, "id"))) throw Bad("group membership loops through member " + group["id"]);
            foreach (var id in Arr(group, "members")) if (Member((int)id) is JObject m) NoCycle(m, path);
            path.Remove(Int(group, "id"));
        }

        static InvalidDataException Bad(string what) => new InvalidDataException("data file: " + what);
        static IEnumerable<JToken> Arr(JToken o, string key) => o?[key] as JArray ?? new JArray();
        static int Int(JToken o, string key, int dflt = 0) => o?[key] == null || o[key].Type == JTokenType.Null ? dflt : (int)o[key];
        public static int IntOf(JToken o, string key, int dflt = 0) => Int(o, key, dflt);
        static JToken Val(JToken o, string key) => o?[key] ?? JValue.CreateNull();

        static void Add(Dictionary<int, JObject> map, JObject o, string what)
        {
            int id = Int(o, "id", int.MinValue);
            if (id == int.MinValue || map.ContainsKey(id)) throw Bad($"{what} without id or with a repeated id {id}");
            map[id] = o;
        }

        void AddNode(JObject n, int parentId)
        {
            if (n["parent_id"] == null) n["parent_id"] = parentId;
            parentId = Int(n, "parent_id", -1);
            Add(_nodes, n, "node");
            if (!_children.TryGetValue(parentId, out var list)) _children[parentId] = list = new List<JObject>();
            list.Add(n);
            foreach (JObject c in Arr(n, "children")) AddNode(c, Int(n, "id"));
        }

        void Check(JObject n)
        {
            int id = Int(n, "id");
            if (n["type"] == null) throw Bad($"node {id} has no type");
            int vn = 0;
            foreach (JObject v in Arr(n, "versions"))
            {
                int number = Int(v, "version_number", vn + 1);
                if (number <= vn) throw Bad($"node {id}: versions must ascend");
                vn = number;
                v["version_number"] = number;
                byte[] bytes;
                if (v["file"] != null) bytes = File.ReadAllBytes(Path.Combine(DataDirectory, (string)v["file"]));
                else bytes = Encoding.UTF8.GetBytes((string)v["content"] ?? "");
                _content[(id, number)] = bytes;
            }
            foreach (JObject c in Arr(n, "categories"))
                if (!_categories.ContainsKey(Int(c, "category_id"))) throw Bad($"node {id}: unknown category {c["category_id"]}");
        }

        // ----- lookups -------------------------------------------------------------------------------------------

        public JObject Node(int id) => _nodes.TryGetValue(id, out var n) ? n : null;
        public JObject Member(int id) => _members.TryGetValue(id, out var m) ? m : null;
        public JObject Workflow(int id) => _workflows.TryGetValue(id, out var w) ? w : null;
        public IEnumerable<JObject> Members => _members.Values.OrderBy(m => Int(m, "id"));

        /// <summary>The user with this login and password, or null.</summary>
        public JObject Login(string user, string password)
        {
            var m = _members.Values.FirstOrDefault(x => Int(x, "type") == 0 && string.Equals((string)x["name"], user, StringComparison.OrdinalIgnoreCase));
            bool deleted = m?["deleted"]?.Type == JTokenType.Boolean && (bool)m["deleted"];
            return m?["password"] != null && (string)m["password"] == password && !deleted ? m : null;
        }

        /// <summary>Children in data order; a collection also lists the nodes it collects.</summary>
        public List<JObject> Children(int id)
        {
            var list = _children.TryGetValue(id, out var l) ? new List<JObject>(l) : new List<JObject>();
            foreach (var c in Arr(Node(id), "collected_ids")) if (Node((int)c) is JObject n && !list.Contains(n)) list.Add(n);
            return list;
        }

        public bool IsContainer(JObject n)
        {
            if (n["container"]?.Type == JTokenType.Boolean) return (bool)n["container"];
            int type = Int(n, "type");
            return type == 411 ? n["is_physical_item_container"]?.Value<bool>() == true : ContainerTypes.Contains(type);
        }

        /// <summary>A key taken from the node or, when absent, from its nearest ancestor that has it.</summary>
        JToken Inherit(JObject n, string key)
        {
            for (var x = n; x != null; x = Node(Int(x, "parent_id", -1)))
                if (x[key] != null && x[key].Type != JTokenType.Null) return x[key].DeepClone();
            return JValue.CreateNull();
        }

        int VolumeRoot(JObject n)
        {
            var x = n;
            for (int depth = 0; depth < 1000 && Node(Int(x, "parent_id", -1)) is JObject p; depth++) x = p;
            return Int(x, "id");
        }

        public JObject Volume(int type, JObject user)
        {
            if (type == 142) return Node(Int(user, "personal_workspace_id", int.MinValue));
            return _nodes.Values.FirstOrDefault(n => Int(n, "type") == type && Int(n, "parent_id", -1) == -1);
        }

        // ----- nodes ---------------------------------------------------------------------------------------------

        /// <summary>The full flat node record (v1 listing element, v1 single node `data`, v2 `properties`).</summary>
        public JObject Flat(JObject n)
        {
            int id = Int(n, "id"), type = Int(n, "type");
            bool container = IsContainer(n);
            int kids = Children(id).Count;
            var last = Arr(n, "versions").LastOrDefault() as JObject;
            JToken owner = Inherit(n, "owner_id"), creator = Inherit(n, "creator_id"), modifier = Inherit(n, "modifier_id");
            // The record's size_formatted is an empty string for a version-bearing node and a bare
            // count for a container in this stub. Content Server formats both with a unit, such as
            // a size in KB or a count of items.
            var o = new JObject
            {
                ["id"] = id, ["parent_id"] = Int(n, "parent_id", -1), ["volume_id"] = -VolumeRoot(n),
                ["name"] = (string)n["name"] ?? "", ["type"] = type,
                ["type_name"] = (string)n["type_name"] ?? (TypeNames.TryGetValue(type, out var tn) ? tn : "Subtype " + type),
                ["container"] = container, ["container_size"] = kids,
                ["size"] = container ? kids : last != null ? _content[(id, LastVersion(n))].Length : 0,
                ["size_formatted"] = container ? kids.ToString(CultureInfo.InvariantCulture) : "",
                ["description"] = (string)n["description"] ?? "",
                ["create_date"] = Inherit(n, "create_date"), ["modify_date"] = Inherit(n, "modify_date"),
                ["owner_user_id"] = owner, ["create_user_id"] = creator, ["modify_user_id"] = modifier,
                ["wnd_owner"] = owner, ["wnd_createdby"] = creator, ["wnd_modifiedby"] = modifier,
                ["mime_type"] = n["mime_type"] ?? (last != null ? Version(n, last)["mime_type"] : JValue.CreateNull()),
                ["reserved"] = n["reserved"]?.Value<bool>() ?? false, ["reserved_user_id"] = Int(n, "reserved_user_id"),
                ["reserved_date"] = Val(n, "reserved_date"), ["original_id"] = Int(n, "original_id"),
                ["wnd_version"] = last != null ? (JToken)LastVersion(n) : JValue.CreateNull(),
                ["wnd_comments"] = Val(n, "wnd_comments"),
            };
            if (type == 411 && !container) o["order"] = n["order"] ?? Children(Int(n, "parent_id", -1)).IndexOf(n) + 1;
            o["cell_metadata"] = new JObject { ["data"] = new JObject { ["name"] = type == 140 ? (string)n["url"] ?? (string)n["name"] : (string)n["name"] } };
            if (type == 2)
                o["actions"] = new JArray(new JObject
                {
                    ["name"] = "Properties",
                    ["children"] = new JArray(new JObject
                    {
                        ["name"] = "Categories",
                        ["url"] = $"{CgiPath}?func=ll&objId={Int(n, "original_id")}&objAction=Properties&version={Int(n, "generation_version", 1)}&nexturl={WebUtility.UrlEncode(CgiPath)}",
                    }),
                });
            if (type == 749)
            {
                var e = EmailProperties(n);
                o["email_to"] = e["to"]; o["email_cc"] = e["cc"]; o["email_from"] = e["from"]; o["email_subject"] = e["subject"];
                o["email_sent_date"] = e["sentdate"]; o["email_received_date"] = e["receiveddate"];
                o["email_has_attachments"] = e["hasattachments"];
            }
            if (type == 206 || type == 212)
                foreach (var (k, v) in new (string, JToken)[] { ("comments", ""), ("milestone_id", 0), ("priority", 50), ("status", 0),
                    ("assigned_member_id", null), ("instructions", ""), ("due_date", null), ("start_date", null) })
                    o[k] = v ?? JValue.CreateNull();
            if (type == 208)
                foreach (var k in new[] { "image_id", "headline", "story", "effective_date", "expiration_date" }) o[k] = JValue.CreateNull();
            // Any other scalar in the data (task fields, news fields, ...) is copied through and wins over a default.
            foreach (var p in n.Properties())
                if (!Internal.Contains(p.Name) && !(p.Value is JContainer) && p.Name is not ("id" or "parent_id" or "type")) o[p.Name] = p.Value.DeepClone();
            return o;
        }

        public JObject EmailProperties(JObject n)
        {
            var e = n["email"] as JObject ?? new JObject();
            return new JObject
            {
                ["hasattachments"] = e["hasattachments"]?.Value<bool>() ?? Children(Int(n, "id")).Count > 0,
                ["to"] = Val(e, "to"), ["cc"] = Val(e, "cc"), ["from"] = Val(e, "from"), ["subject"] = e["subject"] ?? n["name"],
                ["sentdate"] = Val(e, "sentdate"), ["receiveddate"] = Val(e, "receiveddate"),
            };
        }

        /// <summary>Children of a node filtered by where_type (-1 every container, -3 every non-container).</summary>
        public List<JObject> Filter(int id, ICollection<int> whereTypes)
        {
            var all = Children(id);
            if (whereTypes.Count == 0) return all;
            return all.Where(c => whereTypes.Contains(Int(c, "type")) || whereTypes.Contains(-1) && IsContainer(c)
                                  || whereTypes.Contains(-3) && !IsContainer(c)).ToList();
        }

        // ----- versions ------------------------------------------------------------------------------------------

        /// <summary>The current (highest) version number, 0 when the node has no versions.</summary>
        public int LastVersion(JObject n) => Int(Arr(n, "versions").LastOrDefault(), "version_number");

        public JArray Versions(JObject n) => new JArray(Arr(n, "versions").Cast<JObject>().Select(v => Version(n, v)));

        public JObject Version(JObject n, JObject v)
        {
            int id = Int(n, "id");
            int number = Int(v, "version_number"); // numbered when the data was loaded
            string file = (string)v["file_name"] ?? (string)n["name"] ?? "";
            string ext = Path.GetExtension(file).TrimStart('.');
            bool locked = v["locked"]?.Value<bool>() ?? false;
            return new JObject
            {
                ["version_number"] = number, ["version_number_name"] = (string)v["version_number_name"] ?? number.ToString(CultureInfo.InvariantCulture),
                ["version_number_major"] = Int(v, "version_number_major"), ["version_number_minor"] = Int(v, "version_number_minor"),
                ["version_id"] = v["version_id"] ?? id * 1000 + number, ["id"] = id, ["name"] = file, ["file_name"] = file,
                ["file_type"] = (string)v["file_type"] ?? ext, ["mime_type"] = (string)v["mime_type"] ?? Mime(ext),
                ["file_size"] = _content[(id, number)].Length,
                ["create_date"] = v["create_date"] ?? Inherit(n, "create_date"), ["modify_date"] = v["modify_date"] ?? v["create_date"] ?? Inherit(n, "modify_date"),
                ["owner_id"] = v["owner_id"] ?? Inherit(n, "owner_id"), ["description"] = (string)v["description"] ?? "",
                ["locked"] = locked, ["locked_date"] = locked ? Val(v, "locked_date") : JValue.CreateNull(),
                ["locked_user_id"] = locked ? Val(v, "locked_user_id") : JValue.CreateNull(),
                ["provider_id"] = v["provider_id"] ?? 1, ["provider_name"] = (string)v["provider_name"] ?? "File System",
            };
        }

        /// <summary>Content bytes of a version; 0 means the latest. Null when there is no such version.</summary>
        public byte[] Content(JObject n, int version, out string mime)
        {
            if (version == 0) version = LastVersion(n);
            var v = Arr(n, "versions").Cast<JObject>().Select(x => Version(n, x)).FirstOrDefault(x => (int)x["version_number"] == version);
            mime = (string)v?["mime_type"];
            return v == null ? null : _content[(Int(n, "id"), version)];
        }

        static string Mime(string ext) => ext.ToLowerInvariant() switch
        {
            "txt" => "text/plain", "md" => "text/markdown", "html" or "htm" => "text/html", "pdf" => "application/pdf",
            "svg" => "image/svg+xml", "png" => "image/png", "eml" => "message/rfc822", "msg" => "application/vnd.ms-outlook",
            "csv" => "text/csv", "xml" => "text/xml", "json" => "application/json",
            "docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            _ => "application/octet-stream",
        };

        // ----- categories, classifications, RM, audit, permissions -----------------------------------------------

        public JArray NodeCategories(JObject n) => new JArray(Arr(n, "categories").Select(c => _categories[Int(c, "category_id")])
            .Select(c => new JObject { ["id"] = Int(c, "id"), ["name"] = (string)c["name"] }));

        /// <summary>`{"data":{key:value},"definitions":{catId first, then each attribute}}`, or null.</summary>
        public JObject CategoryValues(JObject n, int categoryId)
        {
            var inst = Arr(n, "categories").FirstOrDefault(c => Int(c, "category_id") == categoryId);
            if (inst == null) return null;
            var cat = _categories[categoryId];
            var defs = new JObject
            {
                [categoryId.ToString(CultureInfo.InvariantCulture)] = new JObject
                {
                    ["version_number"] = Int(cat, "version_number", 1), ["key"] = categoryId.ToString(CultureInfo.InvariantCulture),
                    ["name"] = (string)cat["name"], ["type"] = -18, ["multi_value"] = false, ["valid_values"] = new JArray(),
                },
            };
            foreach (JObject a in Arr(cat, "attributes"))
            {
                var d = new JObject
                {
                    ["key"] = (string)a["key"], ["name"] = (string)a["name"], ["type"] = Int(a, "type", -1),
                    ["multi_value"] = a["multi_value"]?.Value<bool>() ?? false, ["valid_values"] = a["valid_values"]?.DeepClone() ?? new JArray(),
                };
                if (a["persona"] != null) d["persona"] = a["persona"].DeepClone();
                if (a["attrType"] != null) d["attrType"] = a["attrType"].DeepClone();
                defs[(string)a["key"]] = d;
            }
            var data = new JObject();
            foreach (var p in (inst["values"] as JObject ?? new JObject()).Properties()) data[p.Name] = p.Value.DeepClone();
            return new JObject { ["data"] = data, ["definitions"] = defs };
        }

        public JArray Classifications(JObject n) => new JArray(Arr(n, "classifications").Select(c => c is JObject o
            ? new JObject { ["id"] = Val(o, "id"), ["name"] = (string)o["name"] } : new JObject { ["name"] = (string)c }));

        /// <summary>The RM classifications; null when the node is not under records management (→ 400).</summary>
        public JArray Rm(JObject n)
        {
            var rm = Arr(n, "rm").Cast<JObject>().ToList();
            if (rm.Count == 0) return null;
            return new JArray(rm.Select(r =>
            {
                var o = new JObject();
                foreach (var k in new[] { "name", "file_number", "rsi", "status", "status_date", "essential", "official" }) o[k] = Val(r, k);
                foreach (var p in r.Properties()) if (!o.ContainsKey(p.Name)) o[p.Name] = p.Value.DeepClone();
                return o;
            }));
        }

        public List<JObject> Audit(JObject n) => Arr(n, "audit").Cast<JObject>().Select(a => new JObject
        {
            ["id"] = Int(n, "id"), ["audit_name"] = Val(a, "audit_name"), ["audit_date"] = Val(a, "audit_date"), ["user_id"] = Val(a, "user_id"),
        }).ToList();

        /// <summary>The node's own access list or, when it has none, its nearest ancestor's (inheritance).</summary>
        public JArray Permissions(JObject n)
        {
            var x = n;
            while (x != null && x["permissions"] == null) x = Node(Int(x, "parent_id", -1));
            // The type here is only ever "public" (no right_id) or "custom". Content Server's
            // permissions also report "owner" and "group" entries, which this stub never produces.
            return new JArray(Arr(x, "permissions").Cast<JObject>().Select(p => new JObject
            {
                ["data"] = new JObject
                {
                    ["permissions"] = new JObject
                    {
                        ["right_id"] = Val(p, "right_id"), ["permissions"] = p["permissions"]?.DeepClone() ?? new JArray(),
                        ["type"] = p["right_id"]?.Type is null or JTokenType.Null ? "public" : "custom",
                    },
                },
            }));
        }

        // ----- members -------------------------------------------------------------------------------------------

        public JObject MemberRecord(JObject m)
        {
            int type = Int(m, "type");
            string first = (string)m["first_name"], last = (string)m["last_name"];
            var o = new JObject
            {
                ["id"] = Int(m, "id"), ["type"] = type, ["type_name"] = (string)m["type_name"] ?? (type == 0 ? "User" : type == 1 ? "Group" : "Unknown"),
                ["name"] = (string)m["name"] ?? "",
                ["display_name"] = (string)m["display_name"] ?? (type == 0 && (first ?? last) != null ? $"{first} {last}".Trim() : (string)m["name"]),
                ["deleted"] = m["deleted"]?.Value<bool>() ?? false,
            };
            if (type == 0)
            {
                o["first_name"] = first; o["middle_name"] = Val(m, "middle_name"); o["last_name"] = last;
                o["business_email"] = Val(m, "business_email");
            }
            foreach (var p in m.Properties())
                if (!Internal.Contains(p.Name) && !(p.Value is JContainer) && !o.ContainsKey(p.Name)) o[p.Name] = p.Value.DeepClone();
            return o;
        }

        public List<JObject> GroupMembers(JObject g) => Arr(g, "members").Select(id => Member((int)id)).Where(m => m != null)
            .Select(m => new JObject { ["id"] = Int(m, "id"), ["type"] = Int(m, "type"), ["name"] = (string)m["name"] }).ToList();

        /// <summary>The user's assignments with every key the exporter reads, filled from the node where one exists.</summary>
        public JArray Assignments(JObject user) => new JArray(Arr(user, "assignments").Cast<JObject>().Select(a =>
        {
            var n = Node(Int(a, "id"));
            var parent = n == null ? null : Node(Int(n, "parent_id", -1));
            int type = Int(a, "type", Int(n, "type"));
            int priority = Int(a, "priority", Int(n, "priority", 50)), status = Int(a, "status", Int(n, "status"));
            // In this stub, favorite is always false and followup_id is always 0, whatever the
            // user has set. Content Server reports the user's actual favorite and follow-up state
            // for the item.
            var o = new JObject
            {
                ["id"] = Int(a, "id"), ["name"] = (string)a["name"] ?? (string)n?["name"] ?? "", ["type"] = type,
                ["workflow_id"] = Val(a, "workflow_id"),
                ["container"] = a["container"]?.Value<bool>() ?? (n != null ? IsContainer(n) : ContainerTypes.Contains(type)),
                ["container_size"] = n != null ? Children(Int(n, "id")).Count : 0,
                ["date_due"] = a["date_due"] ?? Val(n, "due_date"), ["description"] = (string)a["description"] ?? (string)n?["description"] ?? "",
                ["favorite"] = false, ["followup_id"] = 0, ["from_user_id"] = a["from_user_id"] ?? Inherit(n ?? new JObject(), "creator_id"),
                ["instructions"] = (string)a["instructions"] ?? (string)n?["instructions"] ?? "",
                ["location_id"] = parent != null ? Int(parent, "id") : Int(a, "location_id"),
                ["location_name"] = (string)parent?["name"] ?? (string)a["location_name"] ?? "",
                ["maptask_subtype"] = Val(a, "maptask_subtype"), ["priority"] = priority,
                ["priority_name"] = priority >= 100 ? "High" : priority >= 50 ? "Medium" : "Low",
                ["status"] = status, ["status_name"] = StatusName(status),
                ["workflow_open_in_smart_ui"] = false, ["workflow_subworkflow_id"] = Val(a, "workflow_subworkflow_id"),
                ["workflow_subworkflow_task_id"] = Val(a, "workflow_subworkflow_task_id"),
            };
            foreach (var p in a.Properties()) if (!(p.Value is JContainer)) o[p.Name] = p.Value.DeepClone();
            return new JObject { ["data"] = new JObject { ["assignments"] = o } };
        }));

        static string StatusName(int s) => s switch
        {
            0 => "Pending", 1 => "In Process", 2 => "Issue", 3 => "On Hold", -1 => "Completed", -2 => "Cancelled", _ => "Status " + s,
        };

        // ----- workflows -----------------------------------------------------------------------------------------

        /// <summary>A workflow map's definition; the attachment folder is the map's own setting or its 154 child.</summary>
        public JObject ProcessDefinition(JObject map)
        {
            int? folder = (int?)map["attachment_folder_id"] ?? (int?)Children(Int(map, "id")).FirstOrDefault(c => Int(c, "type") == 154)?["id"];
            var packages = new JArray();
            if (folder != null) packages.Add(new JObject { ["type"] = 1, ["sub_type"] = 1, ["data"] = new JObject { ["attachment_folder_id"] = folder } });
            return new JObject { ["results"] = new JObject { ["definition"] = new JObject
            {
                ["name"] = (string)map["name"], ["map_id"] = Int(map, "id"), ["data_packages"] = packages,
            } } };
        }

        public JObject Activities(JObject wf) => new JObject { ["results"] = new JObject { ["data"] = new JArray(
            Arr(wf, "activities").Cast<JObject>().Select((a, i) => new JObject
            {
                ["id"] = i + 1, ["name"] = (string)a["name"] ?? "Step " + (i + 1), ["performer_id"] = Val(a, "performer_id"),
                ["action_properties"] = a["node_id"]?.Type is JTokenType.Integer
                    ? new JObject { ["node"] = new JObject { ["id"] = (int)a["node_id"], ["name"] = (string)Node((int)a["node_id"])?["name"] } }
                    : (JToken)JValue.CreateNull(),
            })) } };

        // ----- pulse comments ------------------------------------------------------------------------------------

        /// <summary>The comment feed of a node (or of every node), in the shape of the pulse public timeline.</summary>
        public JArray Comments(JObject only, string cgiUrl)
        {
            var result = new JArray();
            foreach (var n in only != null ? new[] { only } : _nodes.Values.OrderBy(x => Int(x, "id")).ToArray())
                foreach (JObject c in Arr(n, "pulse_comments"))
                {
                    string text = (string)c["text"] ?? "";
                    string Link(int id) => $"{cgiUrl}?func=ll&objId={id}&objAction=Open";
                    string rich = WebUtility.HtmlEncode(text);
                    if (c["link_node_id"] != null && Node((int)c["link_node_id"]) is JObject target)
                    {
                        string name = WebUtility.HtmlEncode((string)target["name"]);
                        rich = $"<span class='OTCSP_sgmprefix'><span class='OTCSP_nodeLink' url='{Link((int)target["id"])}'>{name}</span></span>"
                             + $"<div class='functionMenuDiv'></div>{rich} <a href='{Link((int)target["id"])}'>{name}</a>";
                    }
                    bool reply = c["reply_to"] != null && c["reply_to"].Type != JTokenType.Null;
                    var user = Member(Int(c, "user_id"));
                    result.Add(new JObject
                    {
                        ["id"] = Val(c, "id"), ["created_at"] = PulseDate((string)c["created_at"]), ["text"] = text,
                        ["richtext"] = (string)c["richtext"] ?? rich,
                        ["in_reply_doc_richtext"] = reply ? $"<span class='OTCSP_nodeLink' url='{Link(Int(n, "id"))}'>{WebUtility.HtmlEncode((string)n["name"])}</span>" : "",
                        ["in_reply_to_status_id"] = Val(c, "reply_to"), ["data_id"] = Int(n, "id"),
                        ["user"] = new JObject { ["id"] = Int(c, "user_id"), ["name"] = (string)user?["name"] ?? "", ["display_name"] = user != null ? MemberRecord(user)["display_name"] : "" },
                    });
                }
            return result;
        }

        static string PulseDate(string s) =>
            DateTime.TryParseExact(s, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.InvariantCulture) : s;
    }
}
