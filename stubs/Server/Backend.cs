// Backend replacement (stand-in for the app's server): an in-memory HTTP server on 127.0.0.1 that
// answers the app's /proto/... requests, serves the catalog bundles under /AssetsBundles/android/,
// model thumbs, agreement texts and a profile picture. Tests start it in-process (Start/Stop) and
// read its state; only MarkPaymentPaid (called by a test) marks a PayPal payment paid.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;

public class Delivery { public string Country = "", State = "", City = "", Address = "", Zip = "", PhoneCode = "", Phone = ""; }
public class SocialAccount { public string Id, Email; }
public class User
{
    public string Ruid, InstallId, Version, Platform, LastCardName = "", LastEmail = "";
    public readonly List<string> PushIds = new List<string>();
    public readonly List<SocialAccount> SocialAccounts = new List<SocialAccount>();
    public Delivery LastDelivery = new Delivery();
}
public class SavedModel
{
    public string Id, ProjectId, OwnerRuid, Foml, OrderedPurchaseId;
    public byte[] Thumb;
    public int Version;          // foml_version: 1 after the first save, +1 per save
    public long SaveSeq;         // orders models newest first
    public DateTime Created, Updated;
    public bool Ordered;
    public double LastSize;      // cm, from the last purchase/save (0 before any)
}
public class Purchase
{
    public string Id, OwnerRuid, ModelId;
    public DateTime Started;
    public readonly Dictionary<string, string> Fields = new Dictionary<string, string>(); // last saved values
    public int Saves;
    public bool Executed, Cancelled;
}
/// <summary>Fields: the purchase's saved fields merged with the execute form.</summary>
public class Order { public string PurchaseId, ModelId, OwnerRuid, BillingVia, PaymentId; public Dictionary<string, string> Fields; public DateTime At; }
public class CancelRecord { public string PurchaseId, OwnerRuid, Reason; public int CancelId, Step; public DateTime At; }
public class MoreGamesRequest { public string OwnerRuid; public Dictionary<string, string> Fields; public DateTime At; }
public class SentEmail { public string OwnerRuid, ModelId, JsonPath, PngPath; public List<string> To; public bool Selfie; }
public class ApiError : Exception
{
    public readonly string Code, Title, Text;
    public ApiError(string code, string title, string text) : base(code) { Code = code; Title = title; Text = text; }
}

public class Backend
{
    public const string AppHost = "https://app.prod.example";
    public const string AssetsHost = "https://assets.example";
    public const string BundlePrefix = "/AssetsBundles/android/";
    public const string ProfilePicturePath = "/profile/picture.png";
    public const string AddSlotThumbPath = "/thumbs/add.png";
    public const string TermsPath = "/agreements/terms.txt";
    public const string PrivacyPath = "/agreements/privacy.txt";
    public const string VideoUrl = "https://www.youtube.com/watch?v=toy-designer-intro";
    public static readonly string ProjectsUrl = AssetsHost + BundlePrefix + "projects.json";
    public static readonly Dictionary<string, string> CancelReasons = new Dictionary<string, string>
        { { "1", "Too expensive" }, { "2", "Delivery takes too long" }, { "3", "Other reason" } };
    public const double FixedPrice = 10, VolumePrice = 0.5, DeliveryPrice = 5;

    static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly Regex EmailRx = new Regex(@"^[^@\s,;]+@[^@\s,;]+\.[A-Za-z]{2,}$");
    static readonly byte[] AddSlotPng = Png.Make(64, 64, (x, y) =>
        (Math.Abs(x - 32) < 4 && y > 14 && y < 50) || (Math.Abs(y - 32) < 4 && x > 14 && x < 50) ? 0x3C8CDC : 0xE6E6E6);
    static readonly byte[] ProfilePng = Png.Make(64, 64, (x, y) =>
        (x - 32) * (x - 32) + (y - 26) * (y - 26) < 144 || (y > 44 && Math.Abs(x - 32) < y - 30) ? 0xF0C8A0 : 0x5078B4);

    /// <summary>Lock held while a request is handled; hold it when reading state during traffic.</summary>
    public readonly object Sync = new object();
    public readonly Catalog Catalog;
    public readonly string OutboxDir;
    public readonly Dictionary<string, User> Users = new Dictionary<string, User>();          // by ruid
    public readonly Dictionary<string, string> Sessions = new Dictionary<string, string>();   // suid -> ruid
    public readonly Dictionary<string, SavedModel> Models = new Dictionary<string, SavedModel>();
    public readonly Dictionary<string, Purchase> Purchases = new Dictionary<string, Purchase>();
    public readonly List<Order> Orders = new List<Order>();
    public readonly List<CancelRecord> Cancels = new List<CancelRecord>();
    public readonly List<MoreGamesRequest> MoreGamesRequests = new List<MoreGamesRequest>();
    public readonly List<SentEmail> EmailsSent = new List<SentEmail>();
    public readonly HashSet<string> PaidPayments = new HashSet<string>();
    public readonly HashSet<string> UsedPayments = new HashSet<string>();

    HttpListener listener;
    Thread loop;
    int nextModelId = 100, nextPurchaseId = 5000, nextMail;
    long saveSeq;

    public int Port { get; private set; }
    public string BaseUrl => "http://127.0.0.1:" + Port + "/";

    /// <param name="outboxDir">Where shared e-mails are written (default ./outbox).</param>
    /// <param name="catalogDir">Catalog root (default: "catalog" next to the server assembly).</param>
    public Backend(string outboxDir = null, string catalogDir = null)
    {
        OutboxDir = Path.GetFullPath(outboxDir ?? Path.Combine(Directory.GetCurrentDirectory(), "outbox"));
        Catalog = new Catalog(catalogDir ?? Path.Combine(AppContext.BaseDirectory, "catalog"));
    }

    /// <summary>Test hook: the PayPal payment with this id has been received. Nothing else marks payments paid.</summary>
    public void MarkPaymentPaid(string paymentId)
    {
        if (string.IsNullOrEmpty(paymentId)) throw new ArgumentException("payment id required");
        lock (Sync) PaidPayments.Add(paymentId);
    }

    /// <summary>Listens on 127.0.0.1:port; port 0 picks a free port (see Port / BaseUrl).</summary>
    public void Start(int port)
    {
        for (int attempt = 0; ; attempt++)
        {
            int p = port;
            if (p == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start(); p = ((IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
            try { listener.Start(); Port = p; break; }
            catch (HttpListenerException) { listener.Close(); if (port != 0 || attempt > 5) throw; }
        }
        var l = listener;
        loop = new Thread(() =>
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = l.GetContext(); } catch (Exception) { break; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }) { IsBackground = true, Name = "Backend" };
        loop.Start();
    }

    public void Stop()
    {
        if (listener == null) return;
        try { listener.Stop(); listener.Close(); } catch (Exception) { }
        loop.Join(2000);
        listener = null;
    }

    // ---------------------------------------------------------------- dispatch

    void Handle(HttpListenerContext ctx)
    {
        string path = ctx.Request.Url.AbsolutePath;
        try
        {
            if (path.StartsWith("/proto/"))
            {
                JsonObject reply;
                try
                {
                    var f = RequestFields.Read(ctx.Request);
                    lock (Sync) reply = Proto(path.Substring(7).Trim('/'), f);
                }
                catch (ApiError e)
                {
                    reply = new JsonObject { ["error"] = e.Code };
                    if (e.Title != null)
                        reply["show_message"] = new JsonObject { ["title"] = e.Title, ["text"] = e.Text, ["type"] = "error" };
                }
                Send(ctx, 200, "application/json", Encoding.UTF8.GetBytes(reply.ToJsonString(JsonOut)));
                return;
            }
            byte[] body; string type;
            lock (Sync) body = ServeFile(path, out type);
            if (body == null) Send(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not found: " + path));
            else Send(ctx, 200, type, body);
        }
        catch (Exception e)
        {
            Console.Error.WriteLine("Error handling " + path + ": " + e);
            try { Send(ctx, 500, "text/plain", Encoding.UTF8.GetBytes("Internal error")); } catch (Exception) { }
        }
    }

    static void Send(HttpListenerContext ctx, int status, string type, byte[] body)
    {
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = type;
        ctx.Response.Close(body, false);
    }

    JsonObject Proto(string action, RequestFields f) => action switch
    {
        "login" => Login(f), "browse" => Browse(f), "load" => Load(f), "save" => Save(f), "delete" => Delete(f),
        "register/push" => RegisterPush(f), "register/social" => RegisterSocial(f),
        "purchase/init" => PurchaseInit(f), "purchase/save" => PurchaseSave(f),
        "purchase/execute" => PurchaseExecute(f), "purchase/cancel" => PurchaseCancel(f),
        "request" => MoreGames(f), "share/email" => ShareEmail(f),
        _ => throw new ApiError("unknown_action", null, null)
    };

    byte[] ServeFile(string path, out string type)
    {
        type = "image/png";
        if (path == AddSlotThumbPath) return AddSlotPng;
        if (path == ProfilePicturePath) return ProfilePng;
        if (path.StartsWith("/thumbs/") && path.EndsWith(".png"))
        {
            SavedModel m;
            return Models.TryGetValue(path.Substring(8, path.Length - 12), out m) ? m.Thumb : null;
        }
        type = "text/plain; charset=utf-8";
        if (path == TermsPath) return Encoding.UTF8.GetBytes(TermsText);
        if (path == PrivacyPath) return Encoding.UTF8.GetBytes(PrivacyText);
        if (!path.StartsWith(BundlePrefix)) return null;
        string file = Path.GetFullPath(Path.Combine(Catalog.Dir, Uri.UnescapeDataString(path.Substring(BundlePrefix.Length))));
        if (!file.StartsWith(Catalog.Dir + Path.DirectorySeparatorChar) || !File.Exists(file)) return null;
        type = file.EndsWith(".json") ? "application/json" : file.EndsWith(".txt") ? "text/plain; charset=utf-8" : "application/octet-stream";
        return File.ReadAllBytes(file);
    }

    // ---------------------------------------------------------------- helpers

    static JsonObject Ok() => new JsonObject { ["error"] = "no_error" };
    static string YesNo(bool b) => b ? "yes" : "no";
    static ApiError Fail(string code, string title, string text) => new ApiError(code, title, text);

    static string Required(RequestFields f, string name)
    {
        string v = f.Get(name);
        if (string.IsNullOrWhiteSpace(v)) throw Fail("missing_" + name, "Request error", "The field '" + name + "' is missing.");
        return v.Trim();
    }

    static double Number(RequestFields f, string name)
    {
        double d;
        string v = Required(f, name);
        if (!double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out d) || d < 0 || double.IsInfinity(d))
            throw Fail("bad_" + name, "Request error", "The field '" + name + "' must be a number.");
        return d;
    }

    User SessionUser(RequestFields f) => Sessions.TryGetValue(f.Get("suid") ?? string.Empty, out var ruid) ? Users[ruid]
        : throw Fail("unknown_session", "Session expired", "Your session is no longer valid. Please restart the app.");

    SavedModel OwnModel(User u, string mid) => mid != null && Models.TryGetValue(mid, out var m) && m.OwnerRuid == u.Ruid ? m
        : throw Fail("unknown_model", "Model not found", "This model does not exist or was deleted.");

    CatalogProject Project(string pid) =>
        Catalog.ByPid(pid) ?? throw Fail("unknown_project", "Game not found", "This game is not available.");

    Purchase OwnPurchase(User u, string pid) => pid != null && Purchases.TryGetValue(pid, out var p) && p.OwnerRuid == u.Ruid ? p
        : throw Fail("unknown_purchase", "Purchase not found", "This purchase could not be found. Please start again.");

    static void CheckOpen(Purchase p)
    {
        if (p.Executed) throw Fail("purchase_done", "Already ordered", "This purchase has already been completed.");
        if (p.Cancelled) throw Fail("purchase_cancelled", "Purchase cancelled", "This purchase was cancelled. Please start again.");
    }

    JsonObject Entry(SavedModel m)
    {
        var details = new JsonObject
        {
            ["Created"] = m.Created.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            ["Saved"] = m.Updated.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture),
            ["Parts"] = CountParts(m.Foml).ToString(CultureInfo.InvariantCulture)
        };
        if (m.LastSize > 0) details["Size"] = m.LastSize.ToString("0.0", CultureInfo.InvariantCulture) + " cm";
        return new JsonObject
        {
            ["model_id"] = m.Id, ["foml_version"] = m.Version,
            ["status_text"] = m.Ordered ? "Ordered" : "Saved", ["status_icon"] = m.Ordered ? "ordered" : "none",
            ["allow_edit"] = YesNo(!m.Ordered), ["allow_delete"] = YesNo(!m.Ordered), ["finish_purchase"] = YesNo(!m.Ordered),
            ["detailed_text"] = details,
            ["thumb_img_url"] = AppHost + "/thumbs/" + m.Id + ".png?v=" + m.Version
        };
    }

    static int CountParts(string foml)
    {
        try { return JsonNode.Parse(foml)["model"].AsArray().Count; } catch (Exception) { return 0; }
    }

    JsonObject RecentModels(User u, bool withAddSlot)
    {
        var all = new JsonObject();
        foreach (var p in Catalog.Published)
        {
            var list = new JsonArray();
            if (withAddSlot)
                list.Add(new JsonObject
                {
                    ["model_id"] = "0", ["foml_version"] = 0, ["status_text"] = "", ["status_icon"] = "none",
                    ["allow_edit"] = "yes", ["allow_delete"] = "no", ["finish_purchase"] = "no",
                    ["detailed_text"] = new JsonObject(), ["thumb_img_url"] = AppHost + AddSlotThumbPath
                });
            foreach (var m in Models.Values.Where(m => m.OwnerRuid == u.Ruid && m.ProjectId == p.Pid).OrderByDescending(m => m.SaveSeq))
                list.Add(Entry(m));
            all[p.Pid] = list;
        }
        return all;
    }

    // ---------------------------------------------------------------- routes

    JsonObject Login(RequestFields f)
    {
        string ruid = Required(f, "ruid");
        User u;
        if (!Users.TryGetValue(ruid, out u))
            Users[ruid] = u = new User { Ruid = ruid, InstallId = Guid.NewGuid().ToString("N") };
        u.Version = f.Get("ver");
        u.Platform = f.Get("platform");
        string suid = Guid.NewGuid().ToString("N");
        Sessions[suid] = ruid;
        var welcome = new JsonArray(Catalog.Published.Select(p => (JsonNode)p.Pid).Append("0").ToArray());
        return new JsonObject
        {
            ["error"] = "no_error", ["store_suid"] = suid, ["debug_mode"] = "off", ["iid"] = u.InstallId,
            ["youtube_video"] = VideoUrl, ["externalContentURL"] = ProjectsUrl,
            ["recent_models"] = RecentModels(u, false), ["welcome_pack_list"] = welcome
        };
    }

    JsonObject Browse(RequestFields f) => new JsonObject { ["error"] = "no_error", ["recent_models"] = RecentModels(SessionUser(f), true) };

    JsonObject Load(RequestFields f)
    {
        var u = SessionUser(f);
        var project = Project(f.Get("pid"));
        string mid = f.Get("mid") ?? string.Empty;
        var m = mid == "0" || mid == "" ? null : OwnModel(u, mid);
        if (m != null && m.ProjectId != project.Pid) throw Fail("wrong_project", "Model not found", "This model belongs to another game.");
        string foml = m == null ? NewModelFoml(project) : m.Foml;
        // The app turns \" back into " before parsing the FOML, so every quote goes out as \".
        return new JsonObject { ["error"] = "no_error", ["allow_edit"] = YesNo(m == null || !m.Ordered), ["load_foml"] = foml.Replace("\"", "\\\"") };
    }

    static string NewModelFoml(CatalogProject p)
    {
        var post = p.FirstWithTag("postament");
        var chr = p.FirstWithTag("character");
        var holder = post == null ? null : post.Placeholders.FirstOrDefault(ph => ph.Tag == "character");
        if (post == null || chr == null || holder == null)
            throw Fail("catalog_error", "Game not available", "This game has no postament or character.");
        var models = new JsonArray
        {
            FomlEntry(0, -1, post.Uid, "(0, 0, 0)", "(0, 0, 0)", null),
            FomlEntry(1, 0, chr.Uid, holder.Position, holder.Rotation ?? "(0, 0, 0)", holder.Uid)
        };
        return new JsonObject { ["model"] = models, ["version"] = 3 }.ToJsonString(JsonOut);
    }

    static JsonObject FomlEntry(int id, int parent, string uid, string pos, string rot, string placeholder)
    {
        var e = new JsonObject { ["id"] = id, ["parent"] = parent, ["uid"] = uid, ["localPosition"] = pos, ["localRotation"] = rot,
            ["localScale"] = "(1, 1, 1)", ["userRotation"] = "(0, 0, 0)", ["userScale"] = "1" };
        if (placeholder != null) e["parentPlaceholderUid"] = placeholder;
        return e;
    }

    /// <summary>Checks a FOML the app saved: version 3, a postament first, known uids of this game.</summary>
    static void CheckFoml(string foml, CatalogProject p)
    {
        JsonArray models = null;
        try
        {
            var root = JsonNode.Parse(foml);
            if (root["version"] != null && root["version"].ToString() == "3") models = root["model"] as JsonArray;
        }
        catch (Exception) { }
        if (models == null || models.Count < 2)
            throw Fail("bad_foml", "Save failed", "The model data is invalid.");
        for (int i = 0; i < models.Count; i++)
        {
            var uid = models[i]?["uid"]?.GetValueKind() == JsonValueKind.String ? (string)models[i]["uid"] : null;
            var obj = uid == null ? null : p.Find(uid);
            if (obj == null) throw Fail("bad_foml", "Save failed", "The model uses an unknown part: " + uid);
            if (i == 0 && !obj.Tags.Contains("postament")) throw Fail("bad_foml", "Save failed", "The model has no postament.");
        }
    }

    JsonObject Save(RequestFields f)
    {
        var u = SessionUser(f);
        var project = Project(f.Get("pid"));
        string foml = Required(f, "foml");
        byte[] thumb = f.GetBytes("thumb");
        string mid = f.Get("mid") ?? string.Empty;
        SavedModel m = null;
        if (mid != "0" && mid != "")
        {
            m = OwnModel(u, mid);
            if (m.ProjectId != project.Pid) throw Fail("wrong_project", "Save failed", "This model belongs to another game.");
            if (m.Ordered)
            {
                // Leaving the (read-only) editor saves again; an unchanged model is accepted as is.
                if (foml == m.Foml) return SaveReply(m);
                throw Fail("model_locked", "Model ordered", "This model has been ordered and can no longer be changed.");
            }
        }
        CheckFoml(foml, project);
        if (!Png.IsPng(thumb)) throw Fail("bad_thumb", "Save failed", "The model picture is missing or not a PNG image.");
        if (m == null)
            Models.Add((++nextModelId).ToString(CultureInfo.InvariantCulture),
                m = new SavedModel { Id = nextModelId.ToString(CultureInfo.InvariantCulture), ProjectId = project.Pid, OwnerRuid = u.Ruid, Created = DateTime.Now });
        m.Foml = foml;
        m.Thumb = thumb;
        m.Version++;
        m.SaveSeq = ++saveSeq;
        m.Updated = DateTime.Now;
        return SaveReply(m);
    }

    static JsonObject SaveReply(SavedModel m) => new JsonObject { ["error"] = "no_error", ["saved_mid"] = m.Id, ["foml_version"] = m.Version };

    JsonObject Delete(RequestFields f)
    {
        var u = SessionUser(f);
        var m = OwnModel(u, f.Get("mid"));
        if (m.ProjectId != f.Get("pid")) throw Fail("wrong_project", "Delete failed", "This model belongs to another game.");
        if (m.Ordered) throw Fail("model_locked", "Model ordered", "An ordered model cannot be deleted.");
        Models.Remove(m.Id);
        return Ok();
    }

    JsonObject RegisterPush(RequestFields f)
    {
        var u = SessionUser(f);
        string id = Required(f, "regID");
        if (!u.PushIds.Contains(id)) u.PushIds.Add(id);
        return Ok();
    }

    JsonObject RegisterSocial(RequestFields f)
    {
        var u = SessionUser(f);
        string id = Required(f, "saID");
        string email = (f.Get("email") ?? string.Empty).Trim();
        if (email.Length > 0 && !EmailRx.IsMatch(email))
            throw Fail("bad_email", "Sign-in error", "The e-mail address '" + email + "' is not valid.");
        var acc = u.SocialAccounts.FirstOrDefault(a => a.Id == id);
        if (acc == null) u.SocialAccounts.Add(acc = new SocialAccount { Id = id });
        acc.Email = email;
        return Ok();
    }

    JsonObject PurchaseInit(RequestFields f)
    {
        var u = SessionUser(f);
        var m = OwnModel(u, f.Get("mid"));
        if (m.Ordered) throw Fail("model_ordered", "Already ordered", "This model has already been ordered.");
        var p = new Purchase { Id = (++nextPurchaseId).ToString(CultureInfo.InvariantCulture), OwnerRuid = u.Ruid, ModelId = m.Id, Started = DateTime.Now };
        Purchases[p.Id] = p;
        var d = u.LastDelivery;
        var cancel = new JsonObject();
        foreach (var kv in CancelReasons) cancel[kv.Key] = kv.Value;
        return new JsonObject
        {
            ["error"] = "no_error", ["purch_id"] = p.Id, ["model_size"] = m.LastSize, ["display_unit_size"] = "cm",
            ["price"] = new JsonObject { ["fixed_price"] = FixedPrice, ["vup_price"] = VolumePrice, ["delivery_price"] = DeliveryPrice,
                ["currency"] = new JsonObject { ["prefix"] = "$", ["postfix"] = "", ["billing"] = "USD" } },
            ["delivery"] = new JsonObject { ["country"] = d.Country, ["state"] = d.State, ["city"] = d.City, ["address"] = d.Address,
                ["zip"] = d.Zip, ["phone"] = new JsonArray(d.PhoneCode, d.Phone) },
            ["cc"] = new JsonObject { ["name"] = u.LastCardName, ["num"] = "", ["cvv2"] = "", ["exp_mm"] = 0, ["exp_yyyy"] = 0 },
            ["agreements"] = new JsonObject { ["terms"] = AppHost + TermsPath, ["privacy"] = AppHost + PrivacyPath },
            ["cancel"] = cancel
        };
    }

    static readonly string[] DeliveryKeys = { "country", "state", "city", "address", "zip", "phone-code", "phone" };

    JsonObject PurchaseSave(RequestFields f)
    {
        var u = SessionUser(f);
        var p = OwnPurchase(u, f.Get("pid"));
        CheckOpen(p);
        var values = new Dictionary<string, string>();
        foreach (var key in new[] { "price", "volume", "volume_interpolated", "model_size" })
            values[key] = Number(f, key).ToString(CultureInfo.InvariantCulture);
        values["model_type"] = ModelType(f);
        string email = Required(f, "email");
        if (!EmailRx.IsMatch(email)) throw Fail("bad_email", "Invalid e-mail", "The e-mail address '" + email + "' is not valid.");
        values["email"] = email;
        values["name"] = Required(f, "name");
        bool withDelivery = DeliveryKeys.Any(f.Has);
        if (withDelivery)
        {
            foreach (var key in DeliveryKeys)
                if (!f.Has(key)) throw Fail("missing_" + key, "Delivery details", "The delivery field '" + key + "' is missing.");
            foreach (var key in new[] { "city", "address", "zip", "phone" }) Required(f, key);
            foreach (var key in DeliveryKeys) values[key] = f.Get(key).Trim();
        }
        foreach (var kv in values) p.Fields[kv.Key] = kv.Value;
        p.Saves++;
        u.LastEmail = email;
        u.LastCardName = values["name"];
        if (withDelivery)
            u.LastDelivery = new Delivery { Country = values["country"], State = values["state"], City = values["city"],
                Address = values["address"], Zip = values["zip"], PhoneCode = values["phone-code"], Phone = values["phone"] };
        SavedModel m;
        if (Models.TryGetValue(p.ModelId, out m)) m.LastSize = double.Parse(values["model_size"], CultureInfo.InvariantCulture);
        return Ok();
    }

    static string ModelType(RequestFields f) => Required(f, "model_type") is var t && (t == "solid" || t == "hollow") ? t
        : throw Fail("bad_model_type", "Request error", "The model type must be 'solid' or 'hollow'.");

    /// <summary>The payment id in PayPal's reply: the raw text, or response.id / id when it is JSON.</summary>
    static string PaymentId(string res)
    {
        res = (res ?? string.Empty).Trim();
        if (!res.StartsWith("{")) return res;
        try
        {
            var n = JsonNode.Parse(res);
            var id = n["response"]?["id"] ?? n["id"];
            return id == null ? res : (string)id;
        }
        catch (Exception) { return res; }
    }

    JsonObject PurchaseExecute(RequestFields f)
    {
        var u = SessionUser(f);
        var p = OwnPurchase(u, f.Get("pid"));
        CheckOpen(p);
        SavedModel m;
        if (!Models.TryGetValue(p.ModelId, out m))
            throw Fail("unknown_model", "Model not found", "The model of this purchase was deleted.");
        if (!p.Fields.ContainsKey("email") || !p.Fields.ContainsKey("address"))
            throw Fail("purchase_incomplete", "Details missing", "Please fill in your contact and delivery details first.");
        var fields = new Dictionary<string, string>(p.Fields);
        foreach (var key in new[] { "price", "volume", "volume_interpolated" })
            fields[key] = Number(f, key).ToString(CultureInfo.InvariantCulture);
        fields["model_type"] = ModelType(f);
        string via = Required(f, "billing_via");
        if (via != "paypal") throw Fail("billing_unsupported", "Payment error", "Payment via '" + via + "' is not supported.");
        string payment = PaymentId(f.Get("paypal_res"));
        if (payment.Length == 0 || !PaidPayments.Contains(payment))
            throw Fail("payment_not_received", "Payment not received", "We have not received your PayPal payment. Please try again.");
        if (UsedPayments.Contains(payment))
            throw Fail("payment_used", "Payment already used", "This payment was already used for another order.");
        UsedPayments.Add(payment);
        p.Executed = true;
        fields["billing_via"] = via;
        Orders.Add(new Order { PurchaseId = p.Id, ModelId = m.Id, OwnerRuid = u.Ruid, BillingVia = via, PaymentId = payment, Fields = fields, At = DateTime.Now });
        m.Ordered = true;
        m.OrderedPurchaseId = p.Id;
        return new JsonObject { ["error"] = "no_error", ["order_id"] = p.Id };
    }

    JsonObject PurchaseCancel(RequestFields f)
    {
        var u = SessionUser(f);
        var p = OwnPurchase(u, f.Get("pid"));
        if (p.Executed) throw Fail("purchase_done", "Already ordered", "This purchase has already been completed.");
        string cancelId = Required(f, "cancel_id");
        if (!CancelReasons.ContainsKey(cancelId)) throw Fail("bad_cancel_id", "Request error", "Unknown cancel reason.");
        int step;
        if (!int.TryParse(Required(f, "purch_step"), NumberStyles.Integer, CultureInfo.InvariantCulture, out step) || step < 0)
            throw Fail("bad_purch_step", "Request error", "The purchase step is invalid.");
        if (!f.Has("cancel_reason")) throw Fail("missing_cancel_reason", "Request error", "The cancel reason is missing.");
        string reason = f.Get("cancel_reason").Trim();
        if (cancelId == CancelReasons.Keys.Last() && reason.Length == 0)
            throw Fail("missing_cancel_reason", "Cancel reason", "Please tell us why you cancel.");
        p.Cancelled = true;
        Cancels.Add(new CancelRecord { PurchaseId = p.Id, OwnerRuid = u.Ruid, CancelId = int.Parse(cancelId), Step = step, Reason = reason, At = DateTime.Now });
        return Ok();
    }

    JsonObject MoreGames(RequestFields f)
    {
        var u = SessionUser(f);
        var fields = new Dictionary<string, string>();
        try
        {
            foreach (var kv in JsonNode.Parse(f.Get("request") ?? string.Empty).AsObject())
                fields[kv.Key] = kv.Value == null ? string.Empty : kv.Value.GetValueKind() == JsonValueKind.String ? (string)kv.Value : kv.Value.ToJsonString();
        }
        catch (Exception) { fields.Clear(); }
        if (fields.Count == 0 || fields.Values.Any(v => v.Trim().Length == 0))
            throw Fail("empty_request", "Request not sent", "Please fill in all fields.");
        MoreGamesRequests.Add(new MoreGamesRequest { OwnerRuid = u.Ruid, Fields = fields, At = DateTime.Now });
        return Ok();
    }

    JsonObject ShareEmail(RequestFields f)
    {
        var u = SessionUser(f);
        var m = OwnModel(u, f.Get("mid"));
        var to = Regex.Split(f.Get("emails") ?? string.Empty, @"[,;\s]+").Where(s => s.Length > 0).ToList();
        if (to.Count == 0) throw Fail("no_recipients", "Share by e-mail", "Please enter at least one e-mail address.");
        foreach (var a in to)
            if (!EmailRx.IsMatch(a)) throw Fail("bad_email", "Invalid e-mail", "The e-mail address '" + a + "' is not valid.");
        byte[] image = f.GetBytes("thumb");
        if (!Png.IsPng(image)) throw Fail("bad_thumb", "Share by e-mail", "The picture is missing or not a PNG image.");
        bool selfie = f.Get("type") == "selfie";
        Directory.CreateDirectory(OutboxDir);
        string name = "mail-" + DateTime.UtcNow.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture) + "-" + (++nextMail) + "-model" + m.Id;
        string png = Path.Combine(OutboxDir, name + ".png"), json = Path.Combine(OutboxDir, name + ".json");
        var msg = new JsonObject
        {
            ["to"] = new JsonArray(to.Select(a => (JsonNode)a).ToArray()),
            ["subject"] = selfie ? "A selfie with my toy" : "Look at the toy I designed",
            ["model_id"] = m.Id, ["project_id"] = m.ProjectId, ["selfie"] = selfie,
            ["image"] = Path.GetFileName(png), ["thumb_url"] = AppHost + "/thumbs/" + m.Id + ".png?v=" + m.Version
        };
        File.WriteAllBytes(png, image);
        File.WriteAllText(json, msg.ToJsonString(new JsonSerializerOptions(JsonOut) { WriteIndented = true }));
        EmailsSent.Add(new SentEmail { OwnerRuid = u.Ruid, ModelId = m.Id, To = to, Selfie = selfie, JsonPath = json, PngPath = png });
        return Ok();
    }

    const string TermsText = "Terms of Service\n\nYou design the toy; we print it in 3D and deliver it to the address you give. " +
        "Prices are shown before you pay. An order cannot be changed once it is paid.\n";
    const string PrivacyText = "Privacy Agreement\n\nWe keep your models, your delivery address and your e-mail address only " +
        "to print and deliver your orders and to send the e-mails you ask us to send.\n";
}
