using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using CloudTaobao;
using CloudTaobao.Util;
using Xunit;
using static CloudTaobaoTests.D;

namespace CloudTaobaoTests;

public class RuleTests
{
    const string Secret = "YOUR_APP_SECRET";

    static (Uri, XElement) Send(params string[] pairs)
    {
        _ = Server;
        var client = new TOPClient();
        for (int k = 0; k < pairs.Length; k += 2)
            client.addParameter(pairs[k], pairs[k + 1]);
        var sent = new TaskCompletionSource<(Uri, XElement)>();
        client.sendRequest(ar =>
        {
            var request = ((UpdateState)ar.AsyncState).AsyncRequest;
            using var response = request.EndGetResponse(ar);
            sent.SetResult((request.RequestUri, XElement.Load(response.GetResponseStream())));
        });
        return sent.Task.Result;
    }

    [Fact]
    public void TopClient_SortsParameters_SignsMd5OfSecretPairsSecret_SessionOnlyWhenSet()
    {
        string fields = string.Join(",", Enumerable.Repeat("uid,nick,created,buyer_credit,seller_credit,location", 3));
        foreach (string session in new[] { null, "6session" })
        {
            var (uri, answer) = Send(session == null
                ? ["method", "taobao.user.get", "nick", "云淘小宝", "fields", fields]
                : ["method", "taobao.user.get", "nick", "云淘小宝", "fields", fields, "session", session]);
            var pairs = uri.Query.TrimStart('?').Split('&').Select(p => p.Split('=', 2))
                .Select(p => (Key: Uri.UnescapeDataString(p[0]), Value: Uri.UnescapeDataString(p[1]))).ToList();
            var signed = pairs.Where(p => p.Key != "sign").ToList();
            Assert.Equal(signed.Select(p => p.Key).OrderBy(k => k, StringComparer.Ordinal), signed.Select(p => p.Key));
            Assert.Contains(("nick", "云淘小宝"), signed);
            Assert.Equal(session == null ? [] : [session], signed.Where(p => p.Key == "session").Select(p => p.Value));
            byte[] text = Encoding.UTF8.GetBytes(Secret + string.Concat(signed.Select(p => p.Key + p.Value)) + Secret);
            Assert.True(text.Length > 128);
            Assert.Equal(Convert.ToHexString(System.Security.Cryptography.MD5.HashData(text)), pairs.Single(p => p.Key == "sign").Value);
            Assert.Equal("user_get_response", answer.Name.LocalName);
        }
    }

    [Fact]
    public void Find_ErrorAnswers_SubMsgShownAsIs_InvalidSessionGivesSessionMessage()
    {
        const string expired = "[message] Session可能已过期，请后退到主界面重新登录";
        var s = Run(SignedIn(), "tap 找亲友", "tap 用户", "type searchbox 无此人", "tap 搜索", "tap 商品", "tap 显示搜索", "type searchbox 龙井", "tap 搜索",
            "tap 西湖龙井", () =>
            {
                Server.ExpireSessions();
                return "tap 联系卖家";
            }, "back", "back", "back", "tap 云心语");
        Assert.Equal(["[message] 用户不存在：无此人"], s[4]);
        Assert.Equal([expired], s[14]);
        Assert.Equal([expired], s[10]);
    }

    [Theory]
    [InlineData("", "", "", "", 0f)]
    [InlineData("1", "icons/red1.png", "12", "12", 100f)]
    [InlineData("6", "icons/zuan1.png", "1512", "1530", 98.82353f)]
    [InlineData("11", "icons/king1.png", "0", "0", 0f)]
    [InlineData("16", "icons/gold1.png", "", "3", 0f)]
    [InlineData("20", "icons/gold5.png", "3", "", 0f)]
    [InlineData("21", "", "1", "4", 25f)]
    public void Credit_LevelIcon_And_GoodRate(string level, string icon, string good, string total, float rate)
    {
        var credit = new Credit { level = level, good_num = good, total_num = total };
        Assert.Equal(icon, credit.levelUri);
        Assert.Equal(rate, credit.good_rate, 3);
    }

    [Theory]
    [InlineData("good", "green", "", "Collapsed")]
    [InlineData("neutral", "yellow", "亲，试试", "Visible")]
    [InlineData("bad", "red", "抱歉", "Visible")]
    public void TradeRate_FramePiecesByResult_ReplyShownOnlyWhenGiven(string result, string colour, string reply, string shown)
    {
        var rate = new TradeRate { result = result, reply = reply };
        Assert.Equal(["images/left_" + colour + ".png", "images/top_" + colour + ".png", "images/center_" + colour + ".png", "images/bottom_" + colour + ".png"],
            [rate.leftPic, rate.topPic, ((System.Windows.Media.ImageBrush)rate.centerPic).ImageSource.ToString(), rate.bottomPic]);
        Assert.Equal(shown, rate.hasReply);
    }

    [Fact]
    public void WangwangTool_ReadsDialogPage_SidSends_CheckCodeGivesImage_NoSidGivesNothing()
    {
        var (web, sid) = Web();
        using var stranger = new HttpClient();
        string Page(HttpClient client, string peer) => client.GetStringAsync("http://wangwang.wap.taobao.com/ww/wap_ww_dialog.htm?to_user=" + Base64(peer)).Result;
        Assert.Equal("http://wangwang.wap.taobao.com/ww/checkcode.htm?sid=" + sid, new WangwangTool().send(Page(web, "阿强二手数码"), "阿强二手数码", "不会发出", ""));
        Assert.Equal("", new WangwangTool().send(Page(stranger, "数码港旗舰店"), "数码港旗舰店", "不会发出", ""));
        Assert.Equal("", new WangwangTool().send(Page(web, "数码港旗舰店"), "数码港旗舰店", "规则测试消息", "16800000001"));
        for (int n = 0; n < 100 && !Log().Contains("message 云淘小宝 -> 数码港旗舰店: 规则测试消息"); n++)
            Thread.Sleep(50);
        Assert.Contains("message 云淘小宝 -> 数码港旗舰店: 规则测试消息", Log());
        Assert.DoesNotContain(Log(), l => l.EndsWith(": 不会发出"));
    }

    [Fact]
    public void Paging_PreviousOnFirstPage_NextOnLastPage_DoNothing()
    {
        var s = Run(SignedIn(), "tap 找亲友", "type searchbox 手机", "tap 搜索", "tap 上一页", "show", "tap 下一页", "show",
            "back", "tap 云交易", "tap 上一页", "show", "tap 下一页", "tap 下一页", "show", "tap 上一页", "show");
        Assert.Contains("ItemList: 20 item(s)", s[5]);
        Assert.Contains("ItemList: 4 item(s)", s[7]);
        Assert.Contains("TradeList: 10 item(s)", s[11]);
        Assert.Contains("TradeList: 2 item(s)", s[14]);
        Assert.Contains("TradeList: 10 item(s)", s[16]);
    }
}
