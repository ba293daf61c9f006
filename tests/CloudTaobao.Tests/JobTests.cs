/*
 * End-to-end scenarios drive the app through scripted steps and check the text each step prints.
 * Run takes a data folder and a list of steps; as the assertions index it, entry 0 holds what
 * appears at startup and entry k the lines printed by the k-th step. A step may be a lambda that
 * runs at its place in the script and returns the command to send, so a test can change server
 * state or read the log mid-script. Reusing one folder across Run calls checks what survives a
 * relaunch. SignedIn gives a folder whose runs start logged in, which is why later tests reach
 * guarded pages without a login prompt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using CloudTaobao;
using CloudTaobao.Util;
using StandIn;
using Xunit;
using static CloudTaobaoTests.D;

namespace CloudTaobaoTests;

public class JobTests
{
    [Fact]
    public void J01_Start_NoticeOnce_MainPanorama_FindPage_BackQuits()
    {
        // The same folder is run twice so the second launch shows whether the startup notice comes
        // back.
        string dir = Dir();
        var s = Run(dir, "show", "tap 找亲友", "show", "back", "show", "back");
        Assert.StartsWith("[message] 提示: 本客户端由", Assert.Single(s[0]));
        Assert.Equal(["== MainFunctionPage", "panorama: [功能] 推荐", "[登录]", "[找亲友/搜索]", "[云交易]", "[云心语]", "[设置]"], s[1]);
        Assert.Equal("== FindPage", s[3][0]);
        Assert.Equal("== MainFunctionPage", s[5][0]);
        // The last back leaves the main page, which ends the run with a QuitException report
        // instead of showing another page.
        Assert.StartsWith("[the app ended: QuitException", Assert.Single(s[6]));
        s = Run(dir, "show");
        Assert.Empty(s[0]);
        Assert.Equal("== MainFunctionPage", s[1][0]);
    }

    [Fact]
    public void J02_LogIn_ThroughSignInPage_LogOut()
    {
        string dir = Dir();
        var s = Run(dir, "tap 登录", "show");
        // Tapping the login button alone completes sign-in; by the show step the main page lists
        // the nick and a logout button in place of the login one.
        Assert.Equal(["== MainFunctionPage", "panorama: [功能] 推荐", "云淘小宝", "[退出]"], s[2][..4]);
        s = Run(dir, "show", "tap 退出", "show");
        Assert.Equal(["云淘小宝", "[退出]"], s[1][2..4]);
        Assert.Equal(["panorama: [功能] 推荐", "[登录]"], s[3][1..3]);
        // A third launch on the same folder confirms the logout was stored, not only applied while
        // running.
        s = Run(dir, "show");
        Assert.Equal(["panorama: [功能] 推荐", "[登录]"], s[1][1..3]);
    }

    [Fact]
    public void J03_Recommended_FourPricesAndPictures_TapOpensClickAddress_EmptyCellDoesNothing()
    {
        // Panorama index 1 is the second header; tapping the price text 4599.00 opens that item's
        // click address in the browser page.
        var s = Run(Dir(), "select panorama 1", "show", "tap 4599.00", "show");
        Assert.Equal("panorama: 功能 [推荐]", s[2][1]);
        Assert.Equal(4, s[2].Count(l => Regex.IsMatch(l, @"^\[\d+\.\d\d\]$")));
        Assert.Equal(4, s[2].Count(l => l.StartsWith("image: http://img.taobao.com/bao/")));
        Assert.Equal(["== WebBrowserPage", "browser: http://s.click.taobao.com/t?iid=16800000008"], s[4]);
        // taoke2 names a cell with no item, so the step leaves the main page in place and step 7
        // still shows the panorama with 398.00 first.
        s = Run(Dir(), "tap 找亲友", "type searchbox 龙井", "tap 搜索", "back", "select panorama 1", "tap taoke2", "show");
        Assert.Equal(["== MainFunctionPage", "panorama: 功能 [推荐]", "[398.00]"], s[7][..3]);
    }

    [Fact]
    public void J04_Search_Paging_NoResult_SearchPanelHideShow()
    {
        // Steps 6 and 8 both ask for the next page: the first moves to the 4-item last page, the
        // second leaves it there, and step 10 returns to the 20-item first page.
        var s = Run(Dir(), "tap 找亲友", "show", "type searchbox 手机", "tap 搜索", "show", "tap 下一页", "show", "tap 下一页", "show",
            "tap 上一页", "show", "tap 显示搜索", "show", "type searchbox 火星探测车", "tap 搜索");
        // Before any search the list is empty and the box blank; after a search the panel
        // collapses to a single 显示搜索 button.
        Assert.Equal(["== FindPage", "searchbox: []", "[搜索]", "pivot: [商品] 用户", "ItemList: 0 item(s)"], s[2][..5]);
        Assert.Empty(s[4]);
        Assert.Equal(["== FindPage", "[显示搜索]", "pivot: [商品] 用户", "ItemList: 20 item(s)"], s[5][..4]);
        Assert.Contains("ItemList: 4 item(s)", s[7]);
        Assert.Contains("ItemList: 4 item(s)", s[9]);
        Assert.Contains("ItemList: 20 item(s)", s[11]);
        // Reopening the panel keeps the last query text.
        Assert.Equal(["== FindPage", "searchbox: [手机]", "[搜索]", "pivot: [商品] 用户"], s[13][..4]);
        Assert.Equal(["[message] 没有找到符合搜索条件的商品"], s[15]);
    }

    [Fact]
    public void J05_Filters_AppliedToSearch_ShownAgain_PriceDigitsOnly()
    {
        // startPrice is typed as 1a0 and later reads 10, so non-digit characters are dropped from
        // price fields.
        var s = Run(Dir(), "tap 找亲友", "tap 筛选", "show", "type startPrice 1a0", "type endPrice 2000", "select isCod 0",
            "select stuffStatus 2", "select orderBy 1", "tap 确定", "type searchbox 手机", "tap 搜索", "show", "tap 筛选", "show");
        Assert.Equal(["startPrice: []", "-", "endPrice: []", "消费者保障: 不限", "货到付款: 不限", "服务: 不限", "新旧程度: 不限", "排序: 人气"], s[3][2..10]);
        Assert.Empty(s[11]);
        Assert.Equal(["ItemList: 1 item(s)",
            "  0: image: http://img.taobao.com/bao/16800000023.jpg | 闲置 三星 Focus i917 手机 全新未拆 | 价格  | 1099.00 | 卖家  | 阿强二手数码 | 销量  | 5"], s[12][3..5]);
        // The chosen indexes reappear as their labels when the filter panel is reopened, so the
        // choices outlive the search.
        Assert.Equal(["startPrice: [10]", "-", "endPrice: [2000]", "消费者保障: 不限", "货到付款: 是", "服务: 不限", "新旧程度: 闲置", "排序: 价格从低到高"], s[14][2..10]);
    }

    [Fact]
    public void J06_UserLookup_And_MyInfo()
    {
        // User search and 我的信息 need no login step here; 我的信息 shows the signed-in account in the
        // same user list layout.
        var s = Run(SignedIn(), "tap 找亲友", "tap 用户", "type searchbox 数码港旗舰店", "tap 搜索", "show", "tap 我的信息", "show");
        Assert.Equal(["UserList: 1 item(s)", "  0: 数码港旗舰店 | 所在地  | 广东 |   | 深圳 | 买家信用  | image: icons/red3.png |  好评率%  | 100 | 卖家信用  | image: icons/king1.png |  好评率%  | 99.50535"], s[5][3..5]);
        Assert.Equal(["UserList: 1 item(s)", "  0: 云淘小宝 | 所在地  | 浙江 |   | 杭州 | 买家信用  | image: icons/zuan1.png |  好评率%  | 98.82353 | 卖家信用  | image: icons/red1.png |  好评率%  | 100"], s[7][3..5]);
    }

    [Fact]
    public void J07_ItemPage_Details_Description_ReviewPages_ContactSeller_OpenItemPage_ReopenFromResults()
    {
        // Steps: search, open the item (5), description (7), reviews (9), next review page (11),
        // previous (13), contact seller (15), item web page (18), then back twice to the results
        // and reopen the item (22).
        var s = Run(SignedIn(), "tap 找亲友", "type searchbox Lumia 800 WP7", "tap 搜索", "tap WP7智能手机", "show", "tap 描述", "show", "tap 评论", "show",
            "tap 下一页", "show", "tap 上一页", "show", "tap 联系卖家", "show", "back", "tap 商品页面", "show", "back", "back", "tap WP7智能手机", "show");
        // The detail pivot prints each label and its value on separate lines.
        Assert.Equal(["== ItemPage", "pivot: [详情] 描述 评论", "诺基亚 Lumia 800 WP7智能手机 黑色 行货", "image: http://img.taobao.com/bao/16800000001.jpg",
            "价格 ", "2799.00", "卖家 ", "数码港旗舰店", "类型 ", "fixed", "数量 ", "35", "新旧程度 ", "new", "所在地 ", "广东 深圳",
            "快递 ", "0.00", "EMS ", "0.00", "运费承担 ", "seller"], s[5][..22]);
        Assert.Equal(["pivot: 详情 [描述] 评论", "诺基亚 Lumia 800 智能手机", "1.4GHz 处理器，3.7英寸 AMOLED 屏幕，800万像素卡尔蔡司镜头。",
            "国行正品，全国联保一年。", "顺丰包邮，当天发货。", "支持七天无理由退换货。"], s[7][1..7]);
        // Review dates are relative to today, so the expected text is built from DateTime.Today.
        Assert.Equal(["TradeRateList: 5 item(s)", "  0: image: images/left_green.png | image: images/top_green.png | t***8 |   | "
            + DateTime.Today.AddDays(-3).ToString("yyyy-MM-dd") + " 10:00:00 | 手机很流畅，WP7系统很漂亮，物流也很快 | 解释： | 感谢支持，欢迎再次光临 | image: images/bottom_green.png"], s[9][2..4]);
        Assert.Equal("TradeRateList: 3 item(s)", s[11][2]);
        Assert.Contains("阿***米", s[11][3]);
        Assert.Equal("TradeRateList: 5 item(s)", s[13][2]);
        Assert.Equal(["== MessagePage", "数码港旗舰店"], s[15][..2]);
        Assert.Contains(s[15], l => l.EndsWith("| 你好，Lumia 800 有现货吗？"));
        Assert.Equal(["== WebBrowserPage", "browser: http://a.m.taobao.com/i16800000001.htm"], s[18]);
        // Reopening from the results starts again on the detail pivot, not the review pivot shown
        // last.
        Assert.Equal(["== ItemPage", "pivot: [详情] 描述 评论"], s[22][..2]);
    }

    [Fact]
    public void J08_Trades_TenThenTwo_TapShowsTrace_AgainAfterSwitchingBack()
    {
        // Ten trades on the first page and two on the second; tapping a trade switches to the
        // logistics pivot, and tapping it again after switching back yields output identical to
        // step 6.
        var s = Run(SignedIn(), "tap 云交易", "show", "tap 下一页", "show", "tap 宜兴紫砂茶壶", "show", "tap 交易记录", "tap 宜兴紫砂茶壶", "show");
        Assert.Equal(["云交易", "云淘小宝", "pivot: [交易记录] 物流信息", "TradeList: 10 item(s)"], s[2][1..5]);
        Assert.Equal(["TradeList: 2 item(s)", "  0: 手机移动电源 5000mAh 充电宝 | 卖家  | 数码港旗舰店 | 状态  | TRADE_FINISHED",
            "  1: 宜兴紫砂茶壶 手工 | 卖家  | 西湖茶庄 | 状态  | TRADE_FINISHED"], s[4][4..7]);
        Assert.Equal(["pivot: 交易记录 [物流信息]", "运单号 ", "831000000012", "物流公司 ", "韵达快递", "状态 ", "已签收", "TransStepList: 5 item(s)"], s[6][3..11]);
        Assert.EndsWith(" | 已签收，签收人：本人", s[6][15]);
        Assert.Equal(s[6], s[9]);
    }

    [Fact]
    public void J09_RecentContacts_ChatLog_Refresh()
    {
        // The lambda runs after step 4: it posts a message to 衣橱小铺 through a separate web session,
        // outside the app, then returns the refresh tap as step 5.
        var s = Run(SignedIn(), "tap 云心语", "show", "tap 衣橱小铺", "show", () =>
        {
            var (web, sid) = Web();
            web.PostAsync("http://wangwang.wap.taobao.com/ww/wap_ww_dialog.htm?sid=" + sid,
                new StringContent("toUser=" + Base64("衣橱小铺") + "&wwMsg=刚才电脑上发的&checkCode=")).Wait();
            return "tap 刷新";
        }, "show");
        Assert.Equal(["== WangWangPage", "云心语 最近联系人", "云淘小宝"], s[2][..3]);
        Assert.Contains(s[2], l => Regex.IsMatch(l, @"^  \d: 数码港旗舰店 \| 最近联系  \| "));
        // Contact times are relative to today, four days back for this contact.
        Assert.Contains(s[2], l => Regex.IsMatch(l, @"^  \d: 衣橱小铺 \| 最近联系  \| " + DateTime.Today.AddDays(-4).ToString("yyyy-MM-dd")));
        Assert.Equal(["== MessagePage", "衣橱小铺", "MessageList: 2 item(s)", "  0: 0 |   | " + DateTime.Today.AddDays(-4).ToString("yyyy-MM-dd") + " 20:11:00 | 这款T恤有XL码吗？",
            "  1: 1 |   | " + DateTime.Today.AddDays(-4).ToString("yyyy-MM-dd") + " 20:15:00 | 有的亲，XL码还有10件"], s[4][..5]);
        // After refresh the chat holds the externally posted line as its third entry.
        Assert.Equal("MessageList: 3 item(s)", s[6][2]);
        Assert.EndsWith(" | 刚才电脑上发的", s[6][5]);
    }

    [Fact]
    public void J10_SendMessage_WithCheckCode_AndWithout()
    {
        // The first send to 西湖茶庄 demands a check code; step 9 reads the latest code from the
        // server log and types it, so step 10 sends. The later send to 数码港旗舰店 goes through without
        // a code.
        var s = Run(SignedIn(), "tap 找亲友", "type searchbox 龙井", "tap 搜索", "tap 西湖龙井", "tap 联系卖家", "type MessageContent 请问有货吗", "tap 发送", "show",
            () => "type ValidCode " + Log().Last(l => l.StartsWith("check code for 云淘小宝 -> 西湖茶庄: ")).Split(": ")[1], "tap 发送", "back", "tap 联系卖家", "show",
            "back", "back", "back", "tap 云心语", "tap 数码港旗舰店", "type MessageContent 黑色&白色各一件，谢谢老板", "tap 发送", "show", "back", "tap 数码港旗舰店", "show");
        Assert.Equal(["== MessagePage", "西湖茶庄", "MessageList: 0 item(s)", "校验码"], s[8][..4]);
        Assert.StartsWith("image: http://wangwang.wap.taobao.com/ww/checkcode.htm?sid=", s[8][4]);
        Assert.Equal(["MessageList: 1 item(s)"], s[13][2..3]);
        Assert.EndsWith(" | 请问有货吗", s[13][3]);
        Assert.DoesNotContain("校验码", s[21]);
        // The & in the text survives sending, on the page and in the log, and the message is still
        // there after leaving and reopening the chat at step 24.
        Assert.EndsWith(" | 黑色&白色各一件，谢谢老板", s[21].Last(l => l.StartsWith("  ")));
        Assert.EndsWith(" | 黑色&白色各一件，谢谢老板", s[24].Last(l => l.StartsWith("  ")));
        Assert.Contains("message 云淘小宝 -> 西湖茶庄: 请问有货吗", Log());
        Assert.Contains("message 云淘小宝 -> 数码港旗舰店: 黑色&白色各一件，谢谢老板", Log());
    }

    [Fact]
    public void J11_Settings_TenPerPage_NoPictures_KeptAcrossRestart()
    {
        string dir = Dir();
        // recordsNum index 0 turns out as 10 per page and tapping 显示图片 clears its checkbox; 确定
        // keeps both.
        var s = Run(dir, "tap 设置", "show", "select recordsNum 0", "tap 显示图片", "tap 确定");
        Assert.Equal(["每页结果数: 20", "[x] 显示图片"], s[2][2..4]);
        // The second launch shows the kept settings: 10 results per page and no image lines in the
        // result list.
        s = Run(dir, "tap 设置", "show", "back", "tap 找亲友", "type searchbox 手机", "tap 搜索", "show");
        Assert.Equal(["每页结果数: 10", "[ ] 显示图片"], s[2][2..4]);
        Assert.Contains("ItemList: 10 item(s)", s[7]);
        Assert.DoesNotContain(s[7], l => l.Contains("image:"));
    }

    [Fact]
    public void J12_LoginPrompts_OkToLogin_CancelBack_ExpiredSession()
    {
        // A guarded action shows this ok/cancel prompt while not logged in.
        const string prompt = "[message] 缺少登录信息: 抱歉^_^您需要登录才能使用此功能,是否转向登录页面？ (ok/cancel)";
        // cancel keeps the current page (ItemPage at step 7, main page at step 12); ok at step 14
        // logs in and lands on the requested chat page; the last step expires all server sessions
        // before tapping 云交易.
        var s = Run(Dir(), "tap 找亲友", "type searchbox 龙井", "tap 搜索", "tap 西湖龙井", "tap 联系卖家", "cancel", "show", "back", "back",
            "tap 云交易", "cancel", "show", "tap 云心语", "ok", "show", "back", () =>
        {
            Server.ExpireSessions();
            return "tap 云交易";
        });
        Assert.Equal([prompt], s[5]);
        Assert.Equal("== ItemPage", s[7][0]);
        Assert.Equal([prompt], s[10]);
        Assert.Equal("== MainFunctionPage", s[12][0]);
        Assert.Equal([prompt], s[13]);
        Assert.Equal(["== WangWangPage", "云心语 最近联系人", "云淘小宝"], s[15][..3]);
        Assert.Contains(s[15], l => l.StartsWith("  0: "));
        // With a stale session the trade page reports expiry instead of prompting to log in.
        Assert.Equal(["[message] Session可能已过期，请后退到主界面重新登录"], s[17]);
    }

    [Fact]
    public void J13_AutoLogin_RestoresSession_BadTokenSaysExpired()
    {
        string dir = SignedIn();
        Run(dir, "show");
        // The old session value is kept to show that auto-login replaces it.
        string token = new AppSettings().token, old = new AppSettings().top_session;
        Server.ExpireSessions();
        // With sessions expired, auto-login on the saved token raises start, end and finished in
        // that order, stores the new session in settings, and the trade list then loads with it.
        var (events, output) = AutoLogin(token);
        Assert.Equal(["start", "end", "finished"], events);
        var app = (App)Application.Current;
        Assert.NotEqual(old, app.sessionInfo["top_session"]);
        Assert.Equal(app.sessionInfo["top_session"], new AppSettings().top_session);
        Assert.Equal("云淘小宝", app.sessionInfo["nick"]);
        Assert.Contains("TradeList: 10 item(s)", Run(dir, "tap 云交易", "show")[2]);
        (events, output) = AutoLogin("no-such-token");
        Assert.Equal(["start", "end"], events);
        Assert.Contains("[message] 会话已经过期，请返回到主界面重新登录", output);
    }

    /// <summary>
    /// Captures the events of one AutoLogin call and everything printed meanwhile: Device.Out
    /// points at a StringWriter, the login runs inside Device.Run, and the lists are read only
    /// after Device.Pump returns.
    /// </summary>
    static (List<string>, string) AutoLogin(string token)
    {
        var events = new List<string>();
        var output = new StringWriter();
        Device.Out = output;
        Device.Run(() =>
        {
            var login = new AutoLogin();
            login.startLoadingEvent += (_, _) => events.Add("start");
            login.endLoadingEvent += () => events.Add("end");
            login.autoLoginFinishedEvent += () => events.Add("finished");
            login.autoLogin(token);
        });
        Device.Pump();
        return (events, output.ToString());
    }

    [Fact]
    public void J14_GoToLoginDialog_ButtonsRaiseTheirEvents()
    {
        var dialog = new GoToLoginDialog();
        var events = new List<string>();
        dialog.gotologinEvent += () => events.Add("login");
        dialog.gotomainEvent += () => events.Add("main");
        // Tree walks the children depth-first, each element before its descendants, so every
        // Button in the dialog is found; ToDictionary keys them by caption and throws if two
        // captions match.
        IEnumerable<object> Tree(object e) => Xaml.Children(e).SelectMany(Tree).Prepend(e);
        var buttons = Tree(dialog).OfType<Button>().ToDictionary(b => (string)b.Content);
        buttons["登录"].OnClick();
        buttons["返回主界面"].OnClick();
        // Each button raises only its own event, in click order.
        Assert.Equal(["login", "main"], events);
    }
}
