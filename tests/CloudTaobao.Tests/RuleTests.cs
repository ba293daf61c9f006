/*
 * Checks single rules in isolation: how TOPClient orders and signs request parameters, how the
 * find and chat pages show error answers, credit icons and good-rate math, trade-rate frame
 * pictures, the chat send helper without a sid, and paging at both ends. Send builds a TOPClient
 * request from name-value pairs and blocks until the callback hands back the sent URI and the
 * parsed XML answer.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using CloudTaobao;
using CloudTaobao.Util;
using Xunit;
using static CloudTaobaoTests.D;

namespace CloudTaobaoTests;

public class RuleTests
{
    /// <summary>
    /// The hash comparison below passes only if TOPClient signs with this value.
    /// </summary>
    const string Secret = "YOUR_APP_SECRET";

    /// <summary>
    /// pairs alternates name and value, so its length must be even. The callback ends the request
    /// through the UpdateState carried in AsyncState and completes the TaskCompletionSource;
    /// Task.Result blocks until then.
    /// </summary>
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
    public void TopClient_SortsParameters_SignsMd5OfSecretPairsSecret_NoSessionUnlessSet()
    {
        // The field list is repeated three times so the signed text grows past 128 bytes, which is
        // asserted before hashing.
        string fields = string.Join(",", Enumerable.Repeat("uid,nick,created,buyer_credit,seller_credit,location", 3));
        var (uri, answer) = Send("method", "taobao.user.get", "nick", "云淘小宝", "fields", fields);
        var pairs = uri.Query.TrimStart('?').Split('&').Select(p => p.Split('=', 2))
            .Select(p => (Key: Uri.UnescapeDataString(p[0]), Value: Uri.UnescapeDataString(p[1]))).ToList();
        var signed = pairs.Where(p => p.Key != "sign").ToList();
        // Every parameter but sign must come in ordinal key order, and no session parameter is
        // sent unless one was added.
        Assert.Equal(signed.Select(p => p.Key).OrderBy(k => k, StringComparer.Ordinal), signed.Select(p => p.Key));
        Assert.Contains(("nick", "云淘小宝"), signed);
        Assert.DoesNotContain(signed, p => p.Key == "session");
        // The expected sign is the uppercase hex MD5 of secret, then each sorted key followed by
        // its value, then secret again.
        byte[] text = Encoding.UTF8.GetBytes(Secret + string.Concat(signed.Select(p => p.Key + p.Value)) + Secret);
        Assert.True(text.Length > 128);
        Assert.Equal(Convert.ToHexString(System.Security.Cryptography.MD5.HashData(text)), pairs.Single(p => p.Key == "sign").Value);
        Assert.Equal("user_get_response", answer.Name.LocalName);
    }

    [Fact]
    public void Find_ErrorAnswers_SubMsgShownAsIs_InvalidSessionGivesSessionMessage()
    {
        const string expired = "[message] Session可能已过期，请后退到主界面重新登录";
        // Step 4 looks up an unknown user and shows the server's sub-message unchanged; step 10
        // expires sessions before contacting the seller, and step 14 opens the chat list, both
        // showing the session message.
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
    [InlineData("21", "", "1", "4", 25f)]
    public void Credit_LevelIcon_And_GoodRate(string level, string icon, string good, string total, float rate)
    {
        // Good rate is good_num / total_num × 100 to 3 decimals: 1512 / 1530 gives 98.82353, 1 / 4
        // gives 25, and empty or zero counts give 0. Each level maps to the icon in its row, empty
        // for an empty level or 21.
        var credit = new Credit { level = level, good_num = good, total_num = total };
        Assert.Equal(icon, credit.levelUri);
        Assert.Equal(rate, credit.good_rate, 3);
    }

    [Theory]
    [InlineData("neutral", "yellow", "亲，试试", "Visible")]
    [InlineData("bad", "red", "抱歉", "Visible")]
    public void TradeRate_FramePiecesByResult_ReplyShownOnlyWhenGiven(string result, string colour, string reply, string shown)
    {
        // Result picks the colour of all four frame pictures, neutral to yellow and bad to red;
        // centerPic is an ImageBrush, so its source URI is compared. A given reply makes hasReply
        // Visible.
        var rate = new TradeRate { result = result, reply = reply };
        Assert.Equal(["images/left_" + colour + ".png", "images/top_" + colour + ".png", "images/center_" + colour + ".png", "images/bottom_" + colour + ".png"],
            [rate.leftPic, rate.topPic, ((System.Windows.Media.ImageBrush)rate.centerPic).ImageSource.ToString(), rate.bottomPic]);
        Assert.Equal(shown, rate.hasReply);
    }

    [Fact]
    public void WangwangTool_PageWithoutSid_SendsNothing_ReturnsNull()
    {
        _ = Server;
        // The page is fetched by a fresh HttpClient with no session, so it carries no sid; send
        // then returns null and the server log gets no entry for the text.
        using var stranger = new HttpClient();
        string page = stranger.GetStringAsync("http://wangwang.wap.taobao.com/ww/wap_ww_dialog.htm?to_user=" + Base64("数码港旗舰店")).Result;
        Assert.Null(new WangwangTool().send(page, "数码港旗舰店", "不会发出", ""));
        Assert.DoesNotContain(Log(), l => l.EndsWith(": 不会发出"));
    }

    [Fact]
    public void Paging_PreviousOnFirstPage_NextOnLastPage_DoNothing()
    {
        // Previous on page one keeps the first 10 trades; a second next on the last page keeps 2;
        // previous brings back 10.
        var s = Run(SignedIn(), "tap 云交易", "tap 上一页", "show", "tap 下一页", "tap 下一页", "show", "tap 上一页", "show");
        Assert.Contains("TradeList: 10 item(s)", s[3]);
        Assert.Contains("TradeList: 2 item(s)", s[6]);
        Assert.Contains("TradeList: 10 item(s)", s[8]);
    }
}
