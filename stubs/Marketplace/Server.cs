// Stand-in for the marketplace's servers: hosting, data, mobile API, sign-in page, chat and item pages.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Xml.Linq;

namespace Marketplace;

public sealed partial class Server : IDisposable
{
    const string Key = "YOUR_APP_KEY", Dlg = "wangwang.wap.taobao.com/ww/wap_ww_dialog.htm";
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly JsonSerializerOptions Plain = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    WebApplication app;
    Action<string> echo;
    string state;
    Dictionary<string, string>[] Kept => [sessions, tokens, signins];
    readonly string me;
    readonly List<XElement> users, items, trades;
    readonly string[] trace;
    record Msg(string F, string T, DateTime At, string Text);
    readonly List<Msg> msgs = [];
    readonly Dictionary<string, string> sessions = [], tokens = [], keys = [], signins = [], codes = [];

    class Life : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken c) => Task.CompletedTask;
        public Task StopAsync(CancellationToken c) => Task.CompletedTask;
    }

    public int Port { get; private set; }
    public List<string> Log { get; } = [];

    public static Server Start(int port = 0, string user = null) => Start(port, user, null);

    // state: a file that keeps sign-ins, sessions and tokens across restarts (the start command's).
    internal static Server Start(int port, string user, Action<string> echo, string state = null)
    {
        var s = new Server(user) { echo = echo, state = state };
        if (state != null && File.Exists(state))
            foreach (var (d, kv) in JsonSerializer.Deserialize<Dictionary<string, string>[]>(File.ReadAllText(state)).Zip(s.Kept))
                foreach (var p in d) kv[p.Key] = p.Value;
        var b = WebApplication.CreateSlimBuilder();
        b.Logging.ClearProviders();
        b.Services.AddSingleton<IHostLifetime, Life>();
        // Unlike the marketplace's real services, which each answer on their own public host name,
        // this stub listens on one loopback port only. It tells the services apart by the
        // request's Host header in Handle.
        b.WebHost.UseKestrel(o => o.Listen(IPAddress.Loopback, port));
        s.app = b.Build();
        s.app.Run(new RequestDelegate(s.Handle));
        s.app.Start();
        s.Port = new Uri(s.app.Urls.First()).Port;
        return s;
    }

    Server(string user)
    {
        var d = XElement.Load(typeof(Server).Assembly.GetManifestResourceStream("data.xml"));
        users = d.Elements("u").ToList();
        items = users.SelectMany(u => u.Elements("i")).ToList();
        trades = users.SelectMany(u => u.Elements("t")).ToList();
        trace = d.Element("trace").Value.Split('\n');
        me = user ?? A(users[0], "nick");
        if (U(me) == null) throw new ArgumentException("unknown user " + me);
        foreach (var i in items) i.SetAttributeValue("iid", 16800000000 + (long)i.Attribute("id"));
        int k = 0;
        foreach (var t in trades) t.SetAttributeValue("tid", 31000000000 + ++k);
        foreach (var r in items.SelectMany(i => i.Elements("r"))) r.SetAttributeValue("tid", 32000000000 + ++k * 10);
        foreach (var u in users)
            foreach (var c in u.Elements("c"))
                msgs.Add(A(c, "o") == "1" ? new(A(c, "p"), A(u, "nick"), D(c), c.Value) : new(A(u, "nick"), A(c, "p"), D(c), c.Value));
    }

    public void ExpireSessions() { lock (this) sessions.Clear(); }

    public void Dispose()
    {
        app?.StopAsync().Wait();
        app?.DisposeAsync().AsTask().Wait();
        app = null;
    }

    void L(string s)
    {
        lock (Log) Log.Add(s);
        echo?.Invoke(s);
    }

    static string A(XElement e, string n, string def = null) => (string)e.Attribute(n) ?? def;
    XElement U(string nick) => users.FirstOrDefault(u => A(u, "nick") == nick);
    XElement Item(string iid) => items.FirstOrDefault(i => A(i, "iid") == iid);
    static DateTime D(XElement e) => DateTime.Today.AddDays((double)e.Attribute("d")).Add(TimeSpan.Parse(A(e, "h", "10:00")));
    static string T(DateTime t) => t.ToString("yyyy-MM-dd HH:mm:ss", Inv);
    static string M(decimal m) => m.ToString("F2", Inv);
    static string New() => Guid.NewGuid().ToString("N");
    static string H(string s) => WebUtility.HtmlEncode(s);
    static string Html(string body) => $"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>淘宝</title></head><body>{body}</body></html>";
    bool Chatted(string a, string b) => msgs.Any(m => m.F == a && m.T == b || m.F == b && m.T == a);

    // Query strings and form bodies, decoded as forms are: %XX and + for a space.
    static Dictionary<string, string> Q(string raw)
    {
        var d = new Dictionary<string, string>();
        foreach (var p in raw.TrimStart('?').Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int k = p.IndexOf('=');
            string n = k < 0 ? p : p[..k], v = k < 0 ? "" : p[(k + 1)..];
            d.TryAdd(WebUtility.UrlDecode(n), WebUtility.UrlDecode(v));
        }
        return d;
    }

    async Task Handle(HttpContext c)
    {
        var rq = c.Request;
        string body = rq.Method == "POST" ? await new StreamReader(rq.Body).ReadToEndAsync() : null,
            url = rq.Host.Host.ToLowerInvariant() + rq.Path, type = "text/html", text;
        var q = Q(rq.QueryString.Value ?? "");
        int code = 200;
        lock (this)
            if (url == "gw.api.taobao.com/router/rest") { type = "text/xml"; text = "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Api(q).ToString(SaveOptions.DisableFormatting); }
            else if (url == "api.m.taobao.com/rest/api2.do") { type = "application/json"; text = Mobile(q); Keep(); }
            else text = Page(c, url, q, body, ref code);
        var b = Encoding.UTF8.GetBytes(text);
        c.Response.StatusCode = code;
        c.Response.ContentType = type + "; charset=utf-8";
        c.Response.ContentLength = b.Length;
        await c.Response.Body.WriteAsync(b);
    }

    void Keep()
    {
        if (state != null) File.WriteAllText(state, JsonSerializer.Serialize(Kept));
    }

    string Sess(string nick)
    {
        var s = "6" + New();
        sessions[s] = nick;
        return s;
    }

    string Mobile(Dictionary<string, string> q)
    {
        q.TryGetValue("api", out var api);
        JsonElement d = default;
        try { d = JsonDocument.Parse(q["data"]).RootElement; } catch { }
        string J(string n) => d.ValueKind == JsonValueKind.Object && d.TryGetProperty(n, out var v) ? v.ToString() : "";
        object data = new { };
        string ret = "SUCCESS::调用成功", sid, nick, k = New();
        var n = api is "com.taobao.wireless.mtop.getLoginUrl" or "com.taobao.client.mtop.getUserSessionKey" or "com.taobao.client.sys.autologin" ? api.Split('.')[^1] : "";
        if (n == "")
            ret = "FAIL_SYS_API_NOT_FOUNDED::接口不存在";
        else if (n != "autologin" && J("appkey") != Key) ret = "NOT_FOUND_APP::应用不存在";
        else if (n == "getLoginUrl")
        {
            keys[k] = null;
            data = new { key = k, url = "http://login.m.taobao.com/login.htm?key=" + k };
        }
        else if (n == "getUserSessionKey")
        {
            if (!keys.TryGetValue(J("key"), out sid) || sid == null) ret = "NOT_FOUND_USER::用户未登录或未授权";
            else
            {
                tokens[k] = nick = signins[sid];
                data = new { ecode = New(), nick, sid, time = T(DateTime.Now), token = k, topsession = Sess(nick) };
            }
        }
        else if (!tokens.TryGetValue(J("token"), out nick)) ret = "INVALID_TOKEN::身份认证失败";
        else data = new { ecode = New(), logintime = T(DateTime.Now), nick, sid = New(), topsession = Sess(nick) };
        return JsonSerializer.Serialize(new { api, data, ret = new[] { ret }, v = "*" }, Plain);
    }

    string Peer(string b64)
    {
        try
        {
            var p = Encoding.UTF8.GetString(Convert.FromBase64String(b64));
            p = p.StartsWith("cntaobao") ? p[8..] : p;
            return U(p) == null ? null : p;
        }
        catch { return null; }
    }

    string Page(HttpContext c, string url, Dictionary<string, string> q, string body, ref int code)
    {
        string G(string k) => q.GetValueOrDefault(k, "");
        string sid, user, cc, peer;
        XElement it = null;
        switch (url)
        {
            case "login.m.taobao.com/login.htm":
                if (!keys.ContainsKey(G("key"))) return Html("<p>登录链接无效或已过期</p>");
                keys[G("key")] = sid = New();
                signins[sid] = me;
                L("signed in " + me);
                c.Response.Headers.SetCookie = $"cookie2={sid}; Domain=.taobao.com; Path=/";
                c.Response.Headers.Location = "http://login.m.taobao.com/mtop/bind_app_result.htm";
                code = 302;
                return Html("");
            case "login.m.taobao.com/mtop/bind_app_result.htm":
                return Html("<p>授权成功，请返回应用</p>");
            case Dlg when body == null:
                sid = c.Request.Cookies["cookie2"] ?? "";
                if (!signins.TryGetValue(sid, out user)) return Html("<p>请先登录淘宝</p>");
                if ((peer = Peer(G("to_user"))) == null) return Html("<p>对方用户不存在</p>");
                var check = "";
                if (!Chatted(user, peer))
                {
                    codes[sid] = cc = Random.Shared.Next(1000, 10000).ToString();
                    L($"check code for {user} -> {peer}: {cc}");
                    check = $"<p>校验码：<img src=\"http://wangwang.wap.taobao.com/ww/checkcode.htm?sid={sid}\"/><input type=\"text\" name=\"checkCode\"/></p>";
                }
                return Html($"<form method=\"post\" action=\"http://{Dlg}?_input_charset=utf-8&amp;sid={sid}\"><p>{H(user)} 与 {H(peer)} 对话</p>{check}"
                    + "<p><textarea name=\"wwMsg\"></textarea></p><p><input type=\"submit\" value=\"发消息\"/></p></form><p>为了您的账户安全，请勿在旺旺中透露密码、银行卡号等信息。</p>");
            case Dlg:
                var f = Q(body);
                sid = q.GetValueOrDefault("sid") ?? f.GetValueOrDefault("wapCheckId", "");
                if (!signins.TryGetValue(sid, out user)) return Html("<p>会话已失效，请重新登录</p>");
                var msg = f.GetValueOrDefault("wwMsg", "");
                if ((peer = Peer(f.GetValueOrDefault("toUser", ""))) == null || msg == "") return Html("<p>消息未发送</p>");
                if (!Chatted(user, peer) && (!codes.TryGetValue(sid, out cc) || cc != f.GetValueOrDefault("checkCode")))
                {
                    L($"wrong check code for {user} -> {peer}");
                    return Html("<p>校验码错误，消息未发送</p>");
                }
                msgs.Add(new(user, peer, DateTime.Now, msg));
                L($"message {user} -> {peer}: {msg}");
                return Html("<p>消息已发送</p>");
            case "s.click.taobao.com/t":
                it = Item(G("iid"));
                break;
            default:
                if (url.StartsWith("a.m.taobao.com/i") && url.EndsWith(".htm")) it = Item(url[16..^4]);
                break;
        }
        if (it == null) code = 404;
        return Html(it == null ? "<p>页面不存在</p>" : $"<h1>{H(A(it, "t"))}</h1><p>价格：￥{IF(it, "price")}</p><p>卖家：{H(A(it.Parent, "nick"))}</p>");
    }
}
