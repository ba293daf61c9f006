// Stand-in for the marketplace's open API gateway (/router/rest): sign, session and the methods the app calls.
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Marketplace;

public sealed partial class Server
{
    class Fail(int code, string msg, string sub) : Exception
    {
        public XElement E => X("error_response", X("code", code), X("msg", msg), X("sub_msg", sub));
    }

    static Fail Bad(string sub, int code = 15, string msg = "Remote service error") => new(code, msg, sub);
    static Fail Arg(string sub) => Bad(sub, 41, "Invalid arguments");
    static XElement X(string n, params object[] c) => new(n, c);

    static IEnumerable<XElement> Pick(IEnumerable<string> fields, Func<string, object> f) =>
        fields.Distinct().Select(n => f(n) is { } v ? X(n, v) : null).ToList();

    static bool SignOk(Dictionary<string, string> q)
    {
        var ps = q.Where(p => p.Key != "sign").OrderBy(p => p.Key, StringComparer.Ordinal);
        // This stub takes only the MD5 form and ignores sign_method, unlike the real gateway,
        // which also accepts an HMAC sign when sign_method asks for one.
        return q.TryGetValue("sign", out var s) && s == Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(
            "YOUR_APP_SECRET" + string.Concat(ps.Select(p => p.Key + p.Value)) + "YOUR_APP_SECRET")));
    }

    static decimal P(XElement i) => decimal.Parse(A(i, "p"), Inv);
    static decimal Com(XElement i) => Math.Round(P(i) * int.Parse(A(i, "cm") ?? A(i.Parent, "cm")) / 100, 2);
    static int Cr(XElement u, string kind, int k) => int.Parse(A(u, kind).Split(',')[k]);
    /// <summary>
    /// Delist time here is derived from the item id and today's date instead of a listing's actual
    /// end time, so delist_time:desc ordering only follows that value.
    /// </summary>
    static DateTime Delist(XElement i) => DateTime.Today.AddHours((int)i.Attribute("id") * 37 % 97 * 2.5);

    static object IF(XElement i, string f)
    {
        var s = i.Parent;
        var id = A(i, "iid");
        bool free = A(i, "fp") == "seller";
        return f switch
        {
            "num_iid" => id,
            "title" => A(i, "t"),
            "nick" => A(s, "nick"),
            "price" => M(P(i)),
            "volume" => A(i, "v"),
            "score" => Cr(s, "seller", 0),
            "is_prepay" => A(i, "pre") == "1" ? "true" : "false",
            "is_cod" => A(i, "cod") == "1" ? "true" : "false",
            "promoted_service" => A(i, "ps", ""),
            "post_fee" => free ? "0.00" : "8.00",
            "express_fee" => free ? "0.00" : "12.00",
            "ems_fee" => free ? "0.00" : "25.00",
            "freight_payer" => free ? "seller" : "buyer",
            "stuff_status" => A(i, "ss", "new"),
            "type" => "fixed",
            "num" => A(i, "n", "50"),
            "pic_url" => $"http://img.taobao.com/bao/{id}.jpg",
            "wap_detail_url" => $"http://a.m.taobao.com/i{id}.htm",
            "click_url" => "http://s.click.taobao.com/t?iid=" + id,
            "location" => new[] { X("city", A(s, "city")), X("state", A(s, "state")) },
            "wap_desc" => i.Element("d")?.Value ?? $"{A(i, "t")}\n\n{A(s, "state")}{A(s, "city")}发货\n\n\n欢迎咨询旺旺：{A(s, "nick")}",
            _ => null
        };
    }

    static object UF(XElement u, string f) => f switch
    {
        "nick" or "uid" or "email" => A(u, f),
        "avatar" => $"http://img.taobao.com/avatar/{A(u, "uid")}.jpg",
        "created" => T(D(u)),
        "location" => new[] { X("zip", A(u, "zip")), X("state", A(u, "state")), X("city", A(u, "city")) },
        "buyer_credit" or "seller_credit" => new[] { "good_num", "level", "score", "total_num" }.Select((n, k) => X(n, Cr(u, f[..^7], "2013"[k] - '0'))),
        _ => null
    };

    object TF(XElement t, string f)
    {
        var i = Item((16800000000 + (int)t.Attribute("i")).ToString());
        return f switch
        {
            "tid" => A(t, "tid"),
            "status" => A(t, "st", "TRADE_FINISHED"),
            "seller_nick" => A(i.Parent, "nick"),
            _ => IF(i, f)
        };
    }

    static (DateTime, DateTime) Range(Func<string, string> G)
    {
        DateTime R(string k, DateTime def) => G(k) is not { } v ? def
            : DateTime.TryParseExact(v, "yyyy-MM-dd", Inv, 0, out var d) ? d : throw Arg("日期格式错误：" + v);
        return (R("start_date", DateTime.MinValue), R("end_date", DateTime.MaxValue.AddDays(-1)).AddDays(1));
    }

    static List<T> Paged<T>(IEnumerable<T> l, Func<string, string> G, int size)
    {
        int n = int.TryParse(G("page_no"), out var a) && a > 0 ? a : 1;
        size = int.TryParse(G("page_size"), out var b) && b > 0 ? Math.Min(b, 200) : size;
        return l.Skip((n - 1) * size).Take(size).ToList();
    }

    XElement Api(Dictionary<string, string> q)
    {
        string G(string k) => q.GetValueOrDefault(k);
        try
        {
            if (G("app_key") != Key) throw Bad("应用不存在：" + G("app_key"), 29, "Invalid app Key");
            if (!SignOk(q)) throw Bad("签名错误", 25, "Invalid signature");
            if (!DateTime.TryParseExact(G("timestamp"), "yyyy-MM-dd HH:mm:ss", Inv, 0, out var at) || Math.Abs((DateTime.Now - at).TotalMinutes) > 10)
                throw Arg("timestamp参数无效：" + G("timestamp"));
            string m = G("method") ?? "", nick = null;
            if (m is "taobao.trades.bought.get" or "taobao.logistics.trace.search" or "taobao.wangwang.eservice.chatpeers.get" or "taobao.wangwang.eservice.chatlog.get"
                && !sessions.TryGetValue(G("session") ?? "", out nick))
                throw Bad("会话无效或已过期，请重新登录", 27, "Invalid session");
            var r = X(m.Replace("taobao.", "").Replace('.', '_') + "_response");
            var fields = (G("fields") ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            XElement i;
            List<XElement> l;
            switch (m)
            {
                case "taobao.user.get":
                    var u = U(G("nick")) ?? throw Bad("用户不存在：" + G("nick"));
                    r.Add(X("user", Pick(fields, f => UF(u, f))));
                    break;
                case "taobao.items.search":
                    var words = (G("q") ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var s = items.Where(x => words.All(w => A(x, "t").Contains(w, StringComparison.OrdinalIgnoreCase)));
                    foreach (var (k, v) in q)
                        s = k switch
                        {
                            "is_prepay" or "is_cod" => s.Where(x => v != "true" || (string)IF(x, k) == "true"),
                            "promoted_service" => s.Where(x => A(x, "ps", "").Split(',').Contains(v)),
                            "stuff_status" => s.Where(x => A(x, "ss", "new") == v),
                            "start_price" or "end_price" => decimal.TryParse(v, Inv, out var p)
                                ? s.Where(x => k[0] == 's' ? P(x) >= p : P(x) <= p) : throw Arg($"{k}参数无效：{v}"),
                            _ => s
                        };
                    l = (G("order_by") switch
                    {
                        "popularity:desc" => s.OrderByDescending(x => int.Parse(A(x, "v")) * Cr(x.Parent, "seller", 0)),
                        "price:asc" => s.OrderBy(P),
                        "seller_credit:desc" => s.OrderByDescending(x => Cr(x.Parent, "seller", 1)),
                        "volume:desc" => s.OrderByDescending(x => int.Parse(A(x, "v"))),
                        "delist_time:desc" => s.OrderByDescending(Delist),
                        var o => throw Arg("order_by参数无效：" + o)
                    }).ToList();
                    r.Add(X("total_results", l.Count));
                    var rx = new Regex(string.Join("|", words.Select(Regex.Escape)), RegexOptions.IgnoreCase);
                    l = Paged(l, G, 40).Select(x => X("item", Pick(fields, f => f == "title" && words.Length > 0 ? rx.Replace(A(x, "t"), "<span class=H>$0</span>") : IF(x, f)))).ToList();
                    if (l.Count > 0) r.Add(X("item_search", X("items", l)));
                    break;
                case "taobao.item.get":
                    i = Item(G("num_iid")) ?? throw Bad("商品不存在：" + G("num_iid"));
                    r.Add(X("item", Pick(fields, f => IF(i, f))));
                    break;
                case "taobao.trades.bought.get":
                    l = trades.Where(t => A(t.Parent, "nick") == nick).OrderByDescending(D).ToList();
                    r.Add(X("total_results", l.Count));
                    var of = fields.Where(f => f.StartsWith("orders.")).Select(f => f[7..]).ToList();
                    l = Paged(l, G, 40).Select(t => X("trade", Pick(fields.Where(f => !f.StartsWith("orders")), f => TF(t, f)),
                        of.Count > 0 ? X("orders", X("order", Pick(of, f => TF(t, f)))) : null)).ToList();
                    if (l.Count > 0) r.Add(X("trades", l));
                    break;
                case "taobao.logistics.trace.search":
                    var tr = trades.FirstOrDefault(t => A(t, "tid") == G("tid") && A(t.Parent, "nick") == nick);
                    if (tr == null || (string)TF(tr, "seller_nick") != G("seller_nick")) throw Bad("交易不存在或卖家不符：" + G("tid"));
                    if (A(tr, "st") is "WAIT_SELLER_SEND_GOODS" or "WAIT_BUYER_PAY") throw Bad("卖家尚未发货，暂无物流信息");
                    var co = A(tr, "co", "圆通速递");
                    var steps = trace.Select(x => x.Split('|')).Select(x => (at: D(tr).AddHours(int.Parse(x[0])),
                        desc: x[1].Replace("{co}", co).Replace("{c}", A(U((string)TF(tr, "seller_nick")), "city")).Replace("{b}", A(tr.Parent, "city"))))
                        .Where((x, k) => k == 0 || x.at <= DateTime.Now).ToList();
                    r.Add(X("out_sid", "8" + A(tr, "tid")), X("company_name", co), X("tid", A(tr, "tid")), X("status", steps.Count == trace.Length ? "已签收" : "运输中"),
                        X("trace_list", steps.Select(x => X("transit_step_info", X("status_time", T(x.at)), X("status_desc", x.desc)))));
                    break;
                case "taobao.taobaoke.items.get":
                    l = items.Where(x => A(x, "t").Contains(G("keyword") ?? "", StringComparison.OrdinalIgnoreCase)).ToList();
                    if (G("sort") == "commissionNum_desc") l = l.OrderByDescending(Com).ToList();
                    r.Add(X("total_results", l.Count));
                    l = Paged(l, G, 40);
                    if (l.Count > 0) r.Add(X("taobaoke_items", l.Select(x => X("taobaoke_item", Pick(fields, f => IF(x, f))))));
                    break;
                case "taobao.traderates.search":
                    i = Item(G("num_iid"));
                    l = i == null || G("seller_nick") is { Length: > 0 } sn && sn != A(i.Parent, "nick") ? [] : i.Elements("r").OrderByDescending(D).ToList();
                    r.Add(X("total_results", l.Count));
                    l = Paged(l, G, 20);
                    // Every rate from this stub has role buyer and valid_score true, and oid is
                    // tid + 1, whereas the real gateway reports each rate's own values.
                    if (l.Count > 0) r.Add(X("trade_rates", l.Select(x => X("trade_rate", X("tid", A(x, "tid")), X("oid", (long)x.Attribute("tid") + 1),
                        X("role", "buyer"), X("nick", A(x, "n")), X("result", A(x, "r")), X("created", T(D(x))), X("rated_nick", A(i.Parent, "nick")),
                        X("item_title", A(i, "t")), X("item_price", M(P(i))), X("content", x.Value), X("reply", A(x, "re", "")), X("valid_score", "true")))));
                    break;
                case "taobao.wangwang.eservice.chatpeers.get":
                case "taobao.wangwang.eservice.chatlog.get":
                    bool log = m.EndsWith("log.get");
                    if (G(log ? "from_id" : "chat_id") != "cntaobao" + nick) throw Arg((log ? "from_id" : "chat_id") + "与当前会话用户不符");
                    var to = G("to_id") ?? "";
                    to = to.StartsWith("cntaobao") ? to[8..] : to;
                    var (a, b) = Range(G);
                    var ms = msgs.Where(x => (x.F == nick && (!log || x.T == to) || x.T == nick && (!log || x.F == to)) && x.At >= a && x.At < b).OrderBy(x => x.At).ToList();
                    var peers = ms.GroupBy(x => x.F == nick ? x.T : x.F).OrderByDescending(g => g.Last().At).ToList();
                    r.Add(X("count", log ? ms.Count : peers.Count));
                    if (ms.Count > 0) r.Add(log ? X("msgs", ms.Select(x => X("msg", X("direction", x.F == nick ? "0" : "1"), X("time", T(x.At)), X("content", x.Text))))
                        : X("chatpeers", peers.Select(g => X("chatpeer", X("uid", "cntaobao" + g.Key), X("date", g.Last().At.ToString("yyyy-MM-dd", Inv))))));
                    break;
                default:
                    throw Bad("方法不存在：" + m, 22, "Invalid method");
            }
            return r;
        }
        catch (Fail f) { return f.E; }
    }
}
