/*
 * Wraps a remote web API for the phone app. Each public Get method fills a Util.TOPClient with a
 * method name, a field list, paging and, where needed, the session from App.sessionInfo. It sends
 * the request with a matching response handler and then raises startLoadingEvent. Each handler
 * loads the XML reply, turns codes 27/25 or a sub_msg element into exceptions, and builds model
 * objects in a temporary collection. That collection is copied into the bound ObservableCollection
 * on the UI dispatcher, replacing the old contents, before endLoadingEvent is raised. App holds
 * the session dictionary that several requests read; it is loaded from Util.AppSettings at
 * startup.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO;
using System.Collections.Generic;

namespace CloudTaobao
{
    /// <summary>
    /// Holds the latest result of each query kind as a bindable collection, plus result totals.
    /// Each query kind writes only its own collection, so a second request of the same kind
    /// replaces the first one's list when its reply arrives.
    /// </summary>
    public class Find
    {
        /// <summary>
        /// Parameter names shared by most requests. GetItem qualifies one as Find.strFields because
        /// its own local strFields variable hides this constant.
        /// </summary>
        private const string strSession = "session";
        private const string strFields = "fields";

        /// <summary>
        /// Result counts parsed from total_results. totalItems, totalTrades and totalTradeRate are
        /// reset to 0 by their handlers before parsing, so a reply without that element reads as
        /// zero results.
        /// </summary>
        public int totalItems = 0;
        public int totalShops = 0;
        public int totalTrades = 0;
        public int totalTradeRate = 0;
        public int currentItemPage = 1;
        public int currentShopPage = 1;
        public int currentTradePage = 1;
        public int currentTradeRatePage = 1;
        /// <summary>
        /// Multiplies the six-day chat log window in GetMessageList. A value of 1 asks for the last
        /// six days; a value of 3 asks for the last eighteen.
        /// </summary>
        public int showMessagePage = 1;
        /// <summary>
        /// Search options read by GetItemList. Any option holding the string "no" is left out of
        /// the request, while order_by is always sent as it is.
        /// </summary>
        public filterParams filter;
        /// <summary>
        /// Its loading and finish events are forwarded through the handlers the constructor
        /// attaches.
        /// </summary>
        private Util.AutoLogin autoLogin = null;

        /// <summary>
        /// Bound result collections. Handlers change their contents only inside
        /// Dispatcher.BeginInvoke, so bindings see each change on the UI thread.
        /// </summary>
        public ObservableCollection<User> userList { get; set; }
        public ObservableCollection<Item> itemList { get; set; }
        public ObservableCollection<TradeRecord> tradeList { get; set; }
        /// <summary>
        /// A single logistics result that is updated in place, never replaced, so bindings to it
        /// and to its transitStepInfos list stay attached across requests.
        /// </summary>
        public TransForm transForm { get; set; }
        public ObservableCollection<Item> taokeItemList { get; set; }
        public ObservableCollection<TradeRate> tradeRateList { get; set; }
        public ObservableCollection<Contactor> recentContactorList { get; set; }
        public ObservableCollection<WangMessage> messageList { get; set; }

        /// <summary>
        /// Raised by HandleGetItemResponse. Which one fires depends on whether the reply carried
        /// wap_desc, not on the flag the caller passed to GetItem.
        /// </summary>
        public event GetItemBriefFinishedEventHandler getItemBriefFinishedEvent;
        public event GetItemDetialFinishedEventHandler getItemDetialFinishedEvent;
        /// <summary>
        /// Loading indicator hooks. Every request that is actually sent raises startLoadingEvent;
        /// the handlers and the two error helpers raise endLoadingEvent on their finishing paths.
        /// </summary>
        public event StartLoadingEventHandler startLoadingEvent;
        public event EndLoadingEventHandler endLoadingEvent;

        /// <summary>
        /// Creates every collection up front so views can bind before any request has run. Then
        /// wires autoLogin's three events to the forwarding handlers below.
        /// </summary>
        public Find()
        {
            this.filter = new filterParams();
            this.autoLogin = new Util.AutoLogin();
            this.userList = new ObservableCollection<User>();
            this.itemList = new ObservableCollection<Item>();
            this.tradeList = new ObservableCollection<TradeRecord>();
            this.taokeItemList = new ObservableCollection<Item>();
            this.tradeRateList = new ObservableCollection<TradeRate>();
            this.recentContactorList = new ObservableCollection<Contactor>();
            this.messageList = new ObservableCollection<WangMessage>();
            this.transForm = new TransForm();

            this.autoLogin.autoLoginFinishedEvent += new AutoLoginFinishedEventHandler(autoLogin_autoLoginFinishedEvent);
            this.autoLogin.startLoadingEvent += new StartLoadingEventHandler(autoLogin_startLoadingEvent);
            this.autoLogin.endLoadingEvent += new EndLoadingEventHandler(autoLogin_endLoadingEvent);
        }

        /// <summary>
        /// Passes the auto-login loading state straight through, so views listening to this Find
        /// see it as an ordinary loading cycle.
        /// </summary>
        private void autoLogin_endLoadingEvent()
        { 
            endLoadingEvent();
        }

        /// <summary>
        /// The args from autoLogin are passed on unchanged, with this Find given as the sender.
        /// </summary>
        private void autoLogin_startLoadingEvent(object source, StartLoadingEventArgs args)
        {
            startLoadingEvent(this, args);
        }

        /// <summary>
        /// MessageBox has to run on the UI thread, so the notice is queued on the dispatcher. It
        /// only asks the user to repeat the action; no request is retried here.
        /// </summary>
        private void autoLogin_autoLoginFinishedEvent()
        { 
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                MessageBox.Show("会话过期--囧rz，已经完成自动重新登录，请重新执行您想做的操作^_^");
            });
        }

        /// <summary>
        /// Shared handler for replies whose code marks the session invalid. On the UI thread it
        /// ends loading, sets valid to false and top_session to empty on a Util.AppSettings
        /// instance, and asks the user to go back and log in again. The in-memory App.sessionInfo
        /// is not touched.
        /// </summary>
        private void handleInValidSessionException()
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                endLoadingEvent();
                Util.AppSettings appSetting = new Util.AppSettings();
                appSetting.valid = false;
                appSetting.top_session = "";
                MessageBox.Show("Session可能已过期，请后退到主界面重新登录");
            });
        }

        /// <summary>
        /// Shared fallback for all other failures: network errors from EndGetResponse, XML that
        /// fails to load, number parsing errors and sub_msg texts turned into exceptions. Loading
        /// ends first, then the exception's Message is shown exactly as it is.
        /// </summary>
        private void handleCommonException(System.Exception e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                endLoadingEvent();
                MessageBox.Show(e.Message);
            });
        }

        /// <summary>
        /// Requests one user's profile by nick, with HandleBasicInfoResponse as the callback. The
        /// session is attached only when one is stored; otherwise the request is still sent, just
        /// without it.
        /// </summary>
        public void GetUserInfo(string nickName)
        {
            App app = Application.Current as App;
            Util.TOPClient client = new Util.TOPClient();
            client.addParameter(strFields, "uid,nick,created,buyer_credit,seller_credit,location,promoted_type,avatar,email");
            client.addParameter("method", "taobao.user.get");
            client.addParameter("nick", nickName);
            // Needs both the key and a non-empty value. App adds the key only when the saved
            // settings were valid, so the key check comes first.
            if (app.sessionInfo.ContainsKey("top_session") == true && app.sessionInfo["top_session"].Equals("") == false)
            {
                client.addParameter(strSession, app.sessionInfo["top_session"]);
            }
            client.sendRequest(new AsyncCallback(HandleBasicInfoResponse));

            this.startLoadingEvent(this, new StartLoadingEventArgs("正在载入用户信息"));
        }

        /// <summary>
        /// Builds a keyword search. Page numbers are sent as text: page 2 with size 20 becomes
        /// page_no "2" and page_size "20". pic_url joins the field list only when isShowPic is
        /// true.
        /// </summary>
        public void GetItemList(string q, int page, int pageSize, bool isShowPic) //  q是搜索关键字，isShowPic决定是否要求返回图片
        {
            Util.TOPClient client = new Util.TOPClient();
            // The leading comma lets the optional field be appended directly to the end of the
            // fixed field list.
            String additionalPic = isShowPic ? ",pic_url" : "";
            client.addParameter(strFields, "num_iid,title,nick,volume,promoted_service,is_prepay,price,post_fee,score" + additionalPic);
            client.addParameter("method", "taobao.items.search");
            client.addParameter("q", q);
            client.addParameter("page_no", "" + page);
            client.addParameter("page_size", "" + pageSize);
            client.addParameter("order_by", this.filter.order_by);

            // A filter value equal to "no" means not set, and its parameter is skipped. Any other
            // value, including an empty string, is sent to the service.
            if (this.filter.is_cod != "no")
                client.addParameter("is_cod", this.filter.is_cod);
            if (this.filter.is_prepay != "no")
                client.addParameter("is_prepay", this.filter.is_prepay);
            if (this.filter.promoted_service != "no")
                client.addParameter("promoted_service", this.filter.promoted_service);
            if (this.filter.stuff_status != "no")
                client.addParameter("stuff_status", this.filter.stuff_status);
            if (this.filter.start_price != "no")
                client.addParameter("start_price", this.filter.start_price);
            if (this.filter.end_price != "no")
                client.addParameter("end_price", this.filter.end_price);

            client.sendRequest(new AsyncCallback(HandleItemListResponse));

            this.startLoadingEvent(this, new StartLoadingEventArgs("正在获取商品列表"));
        }

        /// <summary>
        /// Fetches one item in one of two shapes: the brief field set (with pic_url unless
        /// bIncludePic is false), or only wap_desc. Both shapes share HandleGetItemResponse, which
        /// tells them apart from the reply, so callers wanting the description listen on
        /// getItemDetialFinishedEvent.
        /// </summary>
        public void GetItem(string num_iid, string nick, bool isBreif, bool bIncludePic = true)
        {
            Util.TOPClient client = new Util.TOPClient();
            if (isBreif)
            {
                string picRef = bIncludePic ? ",pic_url" : "";
                // This local hides the class constant, which is why the next line names
                // Find.strFields explicitly.
                string strFields = "wap_detail_url,type,skus,num,stuff_status,location,express_fee,ems_fee,freight_payer,score" + picRef;
                client.addParameter(Find.strFields, strFields);
            }
            else
            {
                client.addParameter(Find.strFields, "wap_desc");
            }
            client.addParameter("method", "taobao.item.get");
            
            client.addParameter("num_iid", num_iid);
            // nick is optional; a null or empty nick leaves it out of the request.
            if(nick != null && nick != ""){
                client.addParameter("nick", nick);
            }
            client.sendRequest(new AsyncCallback(HandleGetItemResponse));
            this.startLoadingEvent(this, new StartLoadingEventArgs("正在获取商品信息"));
        }

        /// <summary>
        /// Lists the logged-in user's bought trades, one page at a time, and needs a session to do
        /// so.
        /// </summary>
        public void GetTradeList(int page, int pageSize) //获得交易记录
        {
            App app = Application.Current as App;
            Util.TOPClient client = new Util.TOPClient();
            client.addParameter(Find.strFields, "tid,orders.title,seller_nick,status,num_iid");
            client.addParameter("method", "taobao.trades.bought.get");
            client.addParameter("page_no", "" + page);
            client.addParameter("page_size", "" + pageSize);
            // The test comes before sendRequest, so with an empty session nothing is sent and
            // startLoadingEvent is not raised; only the queued message appears.
            if (app.sessionInfo["top_session"] == "")
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    MessageBox.Show("Session可能已过期，请后退到主界面重新登录");
                });
                return;
            }
            client.addParameter(Find.strSession, app.sessionInfo["top_session"]);
            client.sendRequest(new AsyncCallback(HandleGetTradeListResponse));
            this.startLoadingEvent(this, new StartLoadingEventArgs("正在获取交易列表"));
        }

        /// <summary>
        /// Resets the shared transForm before anything else, so an old trace does not remain on
        /// screen while the new one loads or after an early return. HandleGetTransFormResponse then
        /// only appends steps and relies on this clear.
        /// </summary>
        public void GetTransFormList(string tid, string seller_nick) // 获得物流信息
        {
            this.transForm.out_sid = "";
            this.transForm.company_name = "";
            this.transForm.status = "";
            this.transForm.transitStepInfos.Clear();
            // Empty ids stop here with a message and no request. A null tid or seller_nick passes
            // this test and is sent as an empty value below.
            if (tid == "" || seller_nick == "")
            {
                MessageBox.Show("交易或卖家不存在");
                return;
            }
            App app = Application.Current as App;
            Util.TOPClient client = new Util.TOPClient();
            client.addParameter("method", "taobao.logistics.trace.search");
            client.addParameter("tid", tid == null ? "" : tid);
            client.addParameter("seller_nick", seller_nick == null ? "" : seller_nick);
            // The session is optional for this call and is added only when non-empty.
            if (app.sessionInfo["top_session"] != "")
                client.addParameter(Find.strSession, app.sessionInfo["top_session"]);
            client.sendRequest(new AsyncCallback(HandleGetTransFormResponse));
            this.startLoadingEvent(this, new StartLoadingEventArgs("正在获取物流信息"));
        }

        /// <summary>
        /// Always loads page 1 of promoted items for the keyword saved in Util.AppSettings.query,
        /// sorted by commissionNum_desc and marked for mobile. Results go to taokeItemList.
        /// </summary>
        public void GetTaokeItemList(int pageSize)
        {
            Util.AppSettings settingInfo = new Util.AppSettings();
            Util.TOPClient client = new Util.TOPClient();
            client.addParameter(Find.strFields, "num_iid,pic_url,click_url,price");
            client.addParameter("method", "taobao.taobaoke.items.get");
            client.addParameter("keyword", settingInfo.query);
            client.addParameter("page_no", "1");
            client.addParameter("page_size", "" + pageSize);
            client.addParameter("nick", "sample_affiliate");
            client.addParameter("sort", "commissionNum_desc");
            client.addParameter("is_mobile", "true");
            client.sendRequest(new AsyncCallback(HandleTaokeItemListResponse));
            this.startLoadingEvent(this, new StartLoadingEventArgs("正在获取商品列表"));
        }

        /// <summary>
        /// Fetches one page of reviews for an item of a given seller, without sending a session.
        /// When there are no reviews, tradeRateList is cleared; see HandleTradeRateListResponse.
        /// </summary>
        public void GetTradeRateList(string seller_nick, string num_iid, int page, int pageSize)
        {
            Util.TOPClient client = new Util.TOPClient();
            client.addParameter("method", "taobao.traderates.search");
            client.addParameter("num_iid", num_iid);
            client.addParameter("page_no", "" + page);
            client.addParameter("page_size", "" + pageSize);
            client.addParameter("seller_nick", seller_nick);
            client.sendRequest(new AsyncCallback(HandleTradeRateListResponse));
            this.startLoadingEvent(this, new StartLoadingEventArgs("正在获取评论列表"));
        }

        /// <summary>
        /// Asks for the logged-in user's chat peers over seven calendar days: start is today minus
        /// six, end is today, both formatted yyyy-MM-dd. For example, a call on day 10 of a month
        /// sends day 4 through day 10.
        /// </summary>
        public void GetRecentContactor()
        {
            App app = Application.Current as App;
            Util.TOPClient client = new Util.TOPClient();
            // Checked before any parameter is added. With an empty session it only queues a
            // message and returns without sending anything.
            if (app.sessionInfo["top_session"] == "")
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    MessageBox.Show("Session可能已过期，请后退到主界面重新登录");
                });
                return;
            }
            client.addParameter(Find.strSession, app.sessionInfo["top_session"]);
            client.addParameter("method", "taobao.wangwang.eservice.chatpeers.get");
            // The chat id is the stored nick with the cntaobao prefix, the same prefix
            // HandleGetRecentContactorListResponse strips from peer uids.
            client.addParameter("chat_id", "cntaobao" + app.sessionInfo["nick"]);
            client.addParameter("start_date", System.DateTime.Now.AddDays(-6).Date.ToString("yyyy-MM-dd"));
            client.addParameter("end_date", System.DateTime.Now.Date.ToString("yyyy-MM-dd"));
            client.sendRequest(new AsyncCallback(HandleGetRecentContactorListResponse));
            this.startLoadingEvent(this, new StartLoadingEventArgs("正在获取联系人列表"));
        }

        /// <summary>
        /// Fetches the chat log between the logged-in user and toUser. toUser is sent as given,
        /// with no prefix added, unlike from_id.
        /// </summary>
        public void GetMessageList(string toUser)
        {
            App app = Application.Current as App;
            Util.TOPClient client = new Util.TOPClient();
            if (app.sessionInfo["top_session"] == "")
            {
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    MessageBox.Show("Session可能已过期，请后退到主界面重新登录");
                });
                return;
            }
            client.addParameter(Find.strSession, app.sessionInfo["top_session"]);
            client.addParameter("method", "taobao.wangwang.eservice.chatlog.get");
            client.addParameter("from_id", "cntaobao" + app.sessionInfo["nick"]);
            client.addParameter("to_id", toUser);
            // The window grows with showMessagePage: page 1 starts 6 days back and page 2 starts
            // 12 days back. The end is always today, so a larger page also covers the newer days
            // again.
            client.addParameter("start_date", System.DateTime.Now.AddDays(-6 * this.showMessagePage).Date.ToString("yyyy-MM-dd"));
            client.addParameter("end_date", System.DateTime.Now.Date.ToString("yyyy-MM-dd"));
            client.sendRequest(new AsyncCallback(HandleGetMessageListResponse));
            this.startLoadingEvent(this, new StartLoadingEventArgs("正在获取消息列表"));
        }

        /// <summary>
        /// Callback for GetUserInfo. Parses the user element into a User, filling only the fields
        /// that are present. Then it replaces userList's contents with that single user on the UI
        /// thread.
        /// </summary>
        private void HandleBasicInfoResponse(IAsyncResult asyncResult) //获取基本信息的响应处理函数
        {
            try
            {
                // The async state is read as the Util.UpdateState holding the request.
                // EndGetResponse throws on HTTP or network failure, and that exception lands in
                // handleCommonException.
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                // Session codes are checked before sub_msg, so a session error reaches
                // handleInValidSessionException instead of being shown as a generic message.
                if (root.Element("code") != null)
                {
                    if ("27".Equals(root.Element("code").Value) || "25".Equals(root.Element("code").Value))
                    {
                        throw (new InValidSessionException());
                    }
                }
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                if (root.Element("user") != null)
                {
                    User tmpUser = new User();
                    // Takes the first user element below the root. The location and credit blocks
                    // further down are also searched from root with Descendants, so the first
                    // match anywhere in the reply is used.
                    XElement userXML = root.Descendants("user").First<XElement>();
                    if (userXML.Element("nick") != null)
                    {
                        tmpUser.nickName = userXML.Element("nick").Value;
                    }
                    if (userXML.Element("created") != null)
                    {
                        tmpUser.Created = userXML.Element("created").Value;
                    }
                    if (userXML.Element("avatar") != null)
                    {
                        tmpUser.Avatar = userXML.Element("avatar").Value;
                    }
                    if (userXML.Element("email") != null)
                    {
                        tmpUser.Email = userXML.Element("email").Value;
                    }
                    if (userXML.Element("uid") != null)
                    {
                        tmpUser.UID = userXML.Element("uid").Value;
                    }
                    if (userXML.Element("location") != null)
                    {
                        XElement locXML = root.Descendants("location").First<XElement>();
                        if (locXML.Element("zip") != null)
                        {
                            // Location, buyerCredit and sellerCredit are written into directly;
                            // they are not created here.
                            tmpUser.Location.zip = locXML.Element("zip").Value;
                        }
                        if (locXML.Element("state") != null)
                        {
                            tmpUser.Location.state = locXML.Element("state").Value;
                        }
                        if (locXML.Element("city") != null)
                        {
                            tmpUser.Location.city = locXML.Element("city").Value;
                        }
                    }
                    if (userXML.Element("buyer_credit") != null)
                    {
                        XElement buyerCreditXML = root.Descendants("buyer_credit").First<XElement>();
                        if (buyerCreditXML.Element("good_num") != null)
                        {
                            tmpUser.buyerCredit.good_num = buyerCreditXML.Element("good_num").Value;
                        }
                        if (buyerCreditXML.Element("level") != null)
                        {
                            tmpUser.buyerCredit.level = buyerCreditXML.Element("level").Value;
                        }
                        if (buyerCreditXML.Element("score") != null)
                        {
                            tmpUser.buyerCredit.score = buyerCreditXML.Element("score").Value;
                        }
                        if (buyerCreditXML.Element("total_num") != null)
                        {
                            tmpUser.buyerCredit.total_num = buyerCreditXML.Element("total_num").Value;
                        }
                    }
                    if (userXML.Element("seller_credit") != null)
                    {
                        XElement userCreditXML = root.Descendants("seller_credit").First<XElement>();
                        if (userCreditXML.Element("good_num") != null)
                        {
                            tmpUser.sellerCredit.good_num = userCreditXML.Element("good_num").Value;
                        }
                        if (userCreditXML.Element("level") != null)
                        {
                            tmpUser.sellerCredit.level = userCreditXML.Element("level").Value;
                        }
                        if (userCreditXML.Element("score") != null)
                        {
                            tmpUser.sellerCredit.score = userCreditXML.Element("score").Value;
                        }
                        if (userCreditXML.Element("total_num") != null)
                        {
                            tmpUser.sellerCredit.total_num = userCreditXML.Element("total_num").Value;
                        }
                    }
                    // The User is built before dispatching, and only the collection change runs on
                    // the UI thread. Clearing first leaves exactly one user in the list.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.userList.Clear();
                        this.userList.Add(tmpUser);
                        endLoadingEvent();
                    });
                }
            }
            catch (InValidSessionException se)
            {
                handleInValidSessionException();
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }
        }

        /// <summary>
        /// Callback for GetItemList. Stores total_results in totalItems, and shows a no-results
        /// message when it is zero or missing. Otherwise it builds Items from item_search/items and
        /// swaps them into itemList.
        /// </summary>
        private void HandleItemListResponse(IAsyncResult asyncResult) // 获得商品列表的响应处理函数
        {
            try
            {
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                // This handler does not test the session codes, so any error reply shows up only
                // through its sub_msg.
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                // Reset first so a reply without total_results counts as zero. Convert.ToInt32
                // throws on non-numeric text, which goes to the common handler.
                this.totalItems = 0;
                if (root.Element("total_results") != null)
                {
                    this.totalItems = Convert.ToInt32(root.Element("total_results").Value);
                }
                // Zero results leave itemList unchanged. The message and endLoadingEvent both run
                // on the UI thread.
                if (this.totalItems == 0)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        MessageBox.Show("没有找到符合搜索条件的商品");
                        this.endLoadingEvent();
                    });
                    return;
                }
                // A non-zero total with no item_search/items block still ends loading, but keeps
                // the previous list.
                if (root.Element("item_search") == null || root.Element("item_search").Element("items") == null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.endLoadingEvent();
                    });
                    return;
                }
                // From here root points at item_search, so the Descendants lookup below searches
                // only inside it.
                root = root.Element("item_search");
                ObservableCollection<Item> tmpItemList = new ObservableCollection<Item>();
                if (root.Element("items") != null)
                {
                    XElement foundItemsXML = root.Descendants("items").First<XElement>();
                    foreach (XElement foundItemXML in foundItemsXML.Descendants("item"))
                    {
                        Item tmpItem = new Item();
                        if (foundItemXML.Element("num_iid") != null)
                        {
                            tmpItem.num_iid = foundItemXML.Element("num_iid").Value;
                        }
                        if (foundItemXML.Element("title") != null)
                        {
                            // Titles go through Util.Utils.filterSpanString; every other field is
                            // stored as received.
                            tmpItem.title = Util.Utils.filterSpanString(foundItemXML.Element("title").Value);
                        }
                        if (foundItemXML.Element("nick") != null)
                        {
                            tmpItem.nick = foundItemXML.Element("nick").Value;
                        }
                        if (foundItemXML.Element("pic_url") != null)
                        {
                            tmpItem.pic_url = foundItemXML.Element("pic_url").Value;
                        }
                        if (foundItemXML.Element("cid") != null)
                        {
                            tmpItem.cid = foundItemXML.Element("cid").Value;
                        }
                        if (foundItemXML.Element("price") != null)
                        {
                            tmpItem.price = foundItemXML.Element("price").Value;
                        }
                        if (foundItemXML.Element("volume") != null)
                        {
                            tmpItem.volume = foundItemXML.Element("volume").Value;
                        }
                        if (foundItemXML.Element("is_prepay") != null)
                        {
                            tmpItem.is_prepay = foundItemXML.Element("is_prepay").Value;
                        }
                        if (foundItemXML.Element("promoted_service") != null)
                        {
                            tmpItem.promoted_service = foundItemXML.Element("promoted_service").Value;
                        }
                        if (foundItemXML.Element("post_fee") != null)
                        {
                            tmpItem.post_fee = foundItemXML.Element("post_fee").Value;
                        }
                        if (foundItemXML.Element("score") != null)
                        {
                            tmpItem.score = foundItemXML.Element("score").Value;
                        }
                        tmpItemList.Add(tmpItem);
                    }

                    // The new page replaces itemList as a whole, so paging shows one page at a
                    // time rather than appending to the list.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.itemList.Clear();
                        foreach (Item tmpItem in tmpItemList)
                        {
                            this.itemList.Add(tmpItem);
                        }
                        endLoadingEvent();
                    });
                }
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }
        }

        /// <summary>
        /// Callback for GetItem. Fills an Item from whichever fields are present and raises the
        /// brief or the detail event depending on wap_desc. endLoadingEvent is queued afterwards,
        /// even when no item element came back.
        /// </summary>
        private void HandleGetItemResponse(IAsyncResult asyncResult)
        {
            try
            {
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                // Starts as brief, and only a present wap_desc element flips it. A reply to a
                // wap_desc request that lacks that element is therefore reported through the brief
                // event.
                bool isBrief = true;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                if (root.Element("item") != null)
                {
                    Item tmpItem = new Item();
                    XElement itemXML = root.Descendants("item").First<XElement>();
                    if (itemXML.Element("wap_detail_url") != null)
                    {
                        tmpItem.wap_detail_url = itemXML.Element("wap_detail_url").Value;
                    }
                    if (itemXML.Element("type") != null)
                    {
                        tmpItem.type = itemXML.Element("type").Value;
                    }
                    if (itemXML.Element("num") != null)
                    {
                        tmpItem.num = itemXML.Element("num").Value;
                    }
                    if (itemXML.Element("stuff_status") != null)
                    {
                        tmpItem.stuff_status = itemXML.Element("stuff_status").Value;
                    }
                    if (itemXML.Element("express_fee") != null)
                    {
                        tmpItem.express_fee = itemXML.Element("express_fee").Value;
                    }
                    if (itemXML.Element("ems_fee") != null)
                    {
                        tmpItem.ems_fee = itemXML.Element("ems_fee").Value;
                    }
                    if (itemXML.Element("freight_payer") != null)
                    {
                        tmpItem.freight_payer = itemXML.Element("freight_payer").Value;
                    }
                    if (itemXML.Element("pic_url") != null)
                    {
                        tmpItem.pic_url = itemXML.Element("pic_url").Value;
                    }
                    if (itemXML.Element("location") != null)
                    {
                        if (itemXML.Element("location").Element("city") != null)
                        {
                            tmpItem.location.city = itemXML.Element("location").Element("city").Value;
                        }
                        if (itemXML.Element("location").Element("state") != null)
                        {
                            tmpItem.location.state = itemXML.Element("location").Element("state").Value;
                        }
                    }
                    if (itemXML.Element("wap_desc") != null)
                    {
                        // Blank lines are removed by Util.Utils.removeEmptyLines before the
                        // description is stored.
                        tmpItem.wap_desc = Util.Utils.removeEmptyLines(itemXML.Element("wap_desc").Value);
                        isBrief = false;
                    }
                    // These events are raised inside the callback, not through the dispatcher, and
                    // before endLoadingEvent is queued.
                    if (isBrief == true)
                        getItemBriefFinishedEvent(this, new GetItemFinishedEventArgs(tmpItem));
                    else
                        getItemDetialFinishedEvent(this, new GetItemFinishedEventArgs(tmpItem));
                }
                // Reached on every path that throws nothing, including a reply without an item
                // element.
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    endLoadingEvent();
                });
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }
        }

        /// <summary>
        /// Callback for GetTradeList. Checks the session codes, reads total_results into
        /// totalTrades and builds TradeRecords from trades/trade. A zero total ends loading with a
        /// message and leaves tradeList as it was.
        /// </summary>
        private void HandleGetTradeListResponse(IAsyncResult asyncResult)
        {
            try
            {
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                // Reset before the error checks, so a failed reply also leaves totalTrades at
                // zero.
                this.totalTrades = 0;
                if (root.Element("code") != null)
                {
                    if ("27".Equals(root.Element("code").Value) || "25".Equals(root.Element("code").Value))
                    {
                        throw (new InValidSessionException());
                    }
                }
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                if (root.Element("total_results") != null)
                {
                    this.totalTrades = Convert.ToInt32(root.Element("total_results").Value);
                }
                if (this.totalTrades == 0)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        endLoadingEvent();
                        MessageBox.Show("没有找到任何交易信息");
                    });
                    return;
                }
                ObservableCollection<TradeRecord> tmpTradeList = new ObservableCollection<TradeRecord>();
                if (root.Element("trades") != null)
                {
                    XElement tradesXML = root.Descendants("trades").First<XElement>();
                    foreach (XElement tradeXML in tradesXML.Descendants("trade"))
                    {
                        TradeRecord record = new TradeRecord();
                        if (tradeXML.Element("tid") != null)
                        {
                            record.tid = tradeXML.Element("tid").Value;
                        }
                        // Only the first order's title is taken, so a trade with several orders
                        // shows one title. Every level of the path is null-checked because any of
                        // them may be missing.
                        if (tradeXML.Element("orders") != null && tradeXML.Element("orders").Element("order") != null && tradeXML.Element("orders").Element("order").Element("title") != null)
                        {
                            record.title = tradeXML.Element("orders").Element("order").Element("title").Value;
                        }
                        if (tradeXML.Element("seller_nick") != null)
                        {
                            record.seller_nick = tradeXML.Element("seller_nick").Value;
                        }
                        if (tradeXML.Element("num_iid") != null)
                        {
                            record.num_iid = tradeXML.Element("num_iid").Value;
                        }
                        if (tradeXML.Element("status") != null)
                        {
                            record.status = tradeXML.Element("status").Value;
                        }
                        tmpTradeList.Add(record);
                    }
                    // The new page replaces tradeList on the UI thread, and loading ends after the
                    // copy.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.tradeList.Clear();
                        foreach (TradeRecord tmpTradeRecord in tmpTradeList)
                        {
                            this.tradeList.Add(tmpTradeRecord);
                        }
                        endLoadingEvent();
                    });
                }
            }
            catch (InValidSessionException e)
            {
                handleInValidSessionException();
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }
        }

        /// <summary>
        /// Callback for GetTransFormList. Builds a fresh TransForm off the UI thread, then copies
        /// its scalar fields into the existing transForm and appends the steps, so bindings to
        /// transForm keep working.
        /// </summary>
        private void HandleGetTransFormResponse(IAsyncResult asyncResult) //快递信息查询结果的响应处理函数
        {
            try
            {
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                if (root.Element("code") != null)
                {
                    if ("27".Equals(root.Element("code").Value) || "25".Equals(root.Element("code").Value))
                    {
                        throw (new InValidSessionException());
                    }
                }
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                TransForm tmpTransForm = new TransForm();
                if (root.Element("out_sid") != null)
                {
                    tmpTransForm.out_sid = root.Element("out_sid").Value;
                }
                if (root.Element("company_name") != null)
                {
                    tmpTransForm.company_name = root.Element("company_name").Value;
                }
                if (root.Element("tid") != null)
                {
                    tmpTransForm.tid = root.Element("tid").Value;
                }
                if (root.Element("status") != null)
                {
                    tmpTransForm.status = root.Element("status").Value;
                }
                if (root.Element("trace_list") != null)
                {
                    XElement traceListXML = root.Descendants("trace_list").First<XElement>();
                    foreach (XElement traceXML in traceListXML.Descendants("transit_step_info"))
                    {
                        TransitStepInfo transitInfo = new TransitStepInfo();
                        // Every step starts LightYellow, and after the loop the last one is made
                        // Orange. For example, three steps give LightYellow, LightYellow, Orange;
                        // a single step is just Orange.
                        transitInfo.color = "LightYellow";
                        if (traceXML.Element("status_time") != null)
                        {
                            transitInfo.status_time = traceXML.Element("status_time").Value;
                        }
                        if (traceXML.Element("status_desc") != null)
                        {
                            transitInfo.status_desc = traceXML.Element("status_desc").Value;
                        }
                        tmpTransForm.transitStepInfos.Add(transitInfo);
                    }
                }
                // Last() needs a non-empty list, hence the count test; with no steps no colour
                // changes.
                if (tmpTransForm.transitStepInfos.Count > 0)
                {
                    tmpTransForm.transitStepInfos.Last().color = "Orange";
                }
                Deployment.Current.Dispatcher.BeginInvoke(delegate()
                {
                    this.transForm.out_sid = tmpTransForm.out_sid;
                    this.transForm.company_name = tmpTransForm.company_name;
                    this.transForm.tid = tmpTransForm.tid;
                    this.transForm.status = tmpTransForm.status;
                    // Steps are appended, not replaced. GetTransFormList cleared the list before
                    // sending, which keeps one trace per request.
                    foreach (TransitStepInfo transitInfo in tmpTransForm.transitStepInfos)
                    {
                        this.transForm.transitStepInfos.Add(transitInfo);
                    }
                    this.endLoadingEvent();
                }); 
            }
            catch (InValidSessionException e)
            {
                handleInValidSessionException();
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }
        }

        /// <summary>
        /// Callback for GetTaokeItemList. Each taobaoke_item becomes an Item holding num_iid,
        /// pic_url, price and click_url, and the list replaces taokeItemList.
        /// </summary>
        private void HandleTaokeItemListResponse(IAsyncResult asyncResult)
        {
            try
            {
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                if (root.Element("code") != null)
                {
                    if ("27".Equals(root.Element("code").Value) || "25".Equals(root.Element("code").Value))
                    {
                        throw (new InValidSessionException());
                    }
                }
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                // A reply without taobaoke_items is not treated as an error: loading ends and
                // taokeItemList keeps its old contents.
                if (root.Element("taobaoke_items") == null)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.endLoadingEvent();
                    });
                    return;
                }

                ObservableCollection<Item> tmpItemList = new ObservableCollection<Item>();
                if (root.Element("taobaoke_items") != null)
                {
                    XElement itemsXML = root.Descendants("taobaoke_items").First<XElement>();
                    foreach (XElement itemXML in itemsXML.Descendants("taobaoke_item"))
                    {
                        Item tmpItem = new Item();
                        if (itemXML.Element("num_iid") != null)
                        {
                            tmpItem.num_iid = itemXML.Element("num_iid").Value;
                        }
                        if (itemXML.Element("pic_url") != null)
                        {
                            tmpItem.pic_url = itemXML.Element("pic_url").Value;
                        }
                        if (itemXML.Element("price") != null)
                        {
                            tmpItem.price = itemXML.Element("price").Value;
                        }
                        if (itemXML.Element("click_url") != null)
                        {
                            // click_url is stored in wap_detail_url, the same property that
                            // GetItem's brief reply fills for ordinary items.
                            tmpItem.wap_detail_url = itemXML.Element("click_url").Value;
                        }
                        tmpItemList.Add(tmpItem);
                    }

                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.taokeItemList.Clear();
                        foreach (Item tmpItem in tmpItemList)
                        {
                            this.taokeItemList.Add(tmpItem);
                        }
                        this.endLoadingEvent();

                    });
                }
            }
            catch (InValidSessionException e)
            {
                handleInValidSessionException();
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }

        }

        /// <summary>
        /// Callback for GetTradeRateList. Reads total_results into totalTradeRate. Zero clears
        /// tradeRateList and shows a no-reviews message; otherwise the trade_rate entries are
        /// parsed and replace the list.
        /// </summary>
        private void HandleTradeRateListResponse(IAsyncResult asyncResult)
        {
            try
            {
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                this.totalTradeRate = 0;
                if (root.Element("total_results") != null)
                {
                    this.totalTradeRate = Convert.ToInt32(root.Element("total_results").Value);
                }
                // Unlike the item and trade handlers, the empty case clears the list, so reviews
                // from a previously shown item do not stay on screen.
                if (this.totalTradeRate == 0)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.tradeRateList.Clear();
                        MessageBox.Show("目前该商品还没有评论");
                        this.endLoadingEvent();
                    });
                    return;
                }

                ObservableCollection<TradeRate> tmpTradeRateList = new ObservableCollection<TradeRate>();
                if (root.Element("trade_rates") != null)
                {
                    XElement tradesXML = root.Descendants("trade_rates").First<XElement>();
                    foreach (XElement tradeXML in tradesXML.Descendants("trade_rate"))
                    {
                        TradeRate record = new TradeRate();
                        if (tradeXML.Element("tid") != null)
                        {
                            record.tid = tradeXML.Element("tid").Value;
                        }
                        if (tradeXML.Element("oid") != null)
                        {
                            record.oid = tradeXML.Element("oid").Value;
                        }
                        if (tradeXML.Element("role") != null)
                        {
                            record.role = tradeXML.Element("role").Value;
                        }
                        if (tradeXML.Element("nick") != null)
                        {
                            record.nick = tradeXML.Element("nick").Value;
                        }
                        if (tradeXML.Element("result") != null)
                        {
                            record.result = tradeXML.Element("result").Value;
                        }
                        if (tradeXML.Element("created") != null)
                        {
                            record.created = tradeXML.Element("created").Value;
                        }
                        if (tradeXML.Element("rated_nick") != null)
                        {
                            record.rated_nick = tradeXML.Element("rated_nick").Value;
                        }
                        if (tradeXML.Element("item_title") != null)
                        {
                            record.item_title = tradeXML.Element("item_title").Value;
                        }
                        if (tradeXML.Element("item_price") != null)
                        {
                            record.item_price = tradeXML.Element("item_price").Value;
                        }
                        if (tradeXML.Element("content") != null)
                        {
                            record.content = tradeXML.Element("content").Value;
                        }
                        if (tradeXML.Element("reply") != null)
                        {
                            record.reply = tradeXML.Element("reply").Value;
                        }
                        // valid_score is true only for the exact text "true"; any other text gives
                        // false, and a missing element leaves the TradeRate default.
                        if (tradeXML.Element("valid_score") != null)
                        {
                            if ("true".Equals(tradeXML.Element("valid_score").Value))
                            {
                                record.valid_score = true;
                            }
                            else
                            {
                                record.valid_score = false;
                            }
                        }
                        tmpTradeRateList.Add(record);
                    }
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.tradeRateList.Clear();
                        foreach (TradeRate tmpTradeRecord in tmpTradeRateList)
                        {
                            this.tradeRateList.Add(tmpTradeRecord);
                        }
                        endLoadingEvent();
                    });
                }
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }
        }

        /// <summary>
        /// Callback for GetRecentContactor. The reply's count decides whether there is anything to
        /// parse. Each chatpeer then becomes a Contactor, and the result replaces
        /// recentContactorList.
        /// </summary>
        private void HandleGetRecentContactorListResponse(IAsyncResult asyncResult)
        {
            try
            {
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                int count = 0;
                if (root.Element("code") != null)
                {
                    if ("27".Equals(root.Element("code").Value) || "25".Equals(root.Element("code").Value))
                    {
                        throw (new InValidSessionException());
                    }
                }
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                // count, not total_results, gates the chat replies; text that is not a number
                // throws and goes to the common handler.
                if (root.Element("count") != null)
                {
                    count = Convert.ToInt32(root.Element("count").Value);
                }

                // A zero or missing count ends loading and leaves the previous contact list in
                // place.
                if (count == 0)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        endLoadingEvent();
                    });
                    return;
                }

                ObservableCollection<Contactor> tmpContactorList = new ObservableCollection<Contactor>();
                if (root.Element("chatpeers") != null)
                {
                    XElement chatpeersXML = root.Descendants("chatpeers").First<XElement>();
                    foreach (XElement chatpeerXML in chatpeersXML.Descendants("chatpeer"))
                    {
                        Contactor tmpPeer = new Contactor();
                        if (chatpeerXML.Element("uid") != null)
                        {
                            tmpPeer.UID = chatpeerXML.Element("uid").Value;
                            // Strips the eight-character cntaobao prefix for display: uid
                            // "cntaobaoabc" gives nick "abc". A uid without the prefix is used
                            // whole.
                            if (tmpPeer.UID.StartsWith("cntaobao"))
                            {
                                tmpPeer.nickName = tmpPeer.UID.Substring(8);
                            }
                            else
                            {
                                tmpPeer.nickName = tmpPeer.UID; //如果不是cntaobao的uid，认为昵称就是uid
                            }
                        }
                        if (chatpeerXML.Element("date") != null)
                        {
                            tmpPeer.LastDate = chatpeerXML.Element("date").Value;
                        }
                        // Contains compares using Contactor's Equals, so duplicates are dropped
                        // only as far as that equality recognises them. The first occurrence keeps
                        // its place.
                        if (tmpContactorList.Contains(tmpPeer) == false)
                        {
                            tmpContactorList.Add(tmpPeer);
                        }
                    }

                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.recentContactorList.Clear();
                        foreach (Contactor tmpPeer in tmpContactorList)
                        {
                            this.recentContactorList.Add(tmpPeer);
                        }
                        endLoadingEvent();
                    });
                }
            }
            catch (InValidSessionException e)
            {
                handleInValidSessionException();
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }
        }

        /// <summary>
        /// Callback for GetMessageList, built the same way as the contact handler: session and
        /// sub_msg checks, then the count gate. Each msg becomes a WangMessage with direction, time
        /// and content, and the result replaces messageList.
        /// </summary>
        private void HandleGetMessageListResponse(IAsyncResult asyncResult)
        {
            try
            {
                Util.UpdateState state = (Util.UpdateState)asyncResult.AsyncState;
                HttpWebRequest req = state.AsyncRequest;
                state.AsyncResponse = (HttpWebResponse)req.EndGetResponse(asyncResult);
                Stream responseStream = state.AsyncResponse.GetResponseStream();
                XElement root = XElement.Load(responseStream);
                int count = 0;
                if (root.Element("code") != null)
                {
                    if ("27".Equals(root.Element("code").Value) || "25".Equals(root.Element("code").Value))
                    {
                        throw (new InValidSessionException());
                    }
                }
                if (root.Element("sub_msg") != null)
                {
                    throw (new System.Exception(root.Element("sub_msg").Value));
                }
                // Parsed the same way as in the contact handler; a missing count stays 0.
                if (root.Element("count") != null)
                {
                    count = Convert.ToInt32(root.Element("count").Value);
                }

                // A zero or missing count keeps the messages already shown and only ends loading.
                if (count == 0)
                {
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        endLoadingEvent();  
                    });
                    return;
                }

                ObservableCollection<WangMessage> tmpMessageList = new ObservableCollection<WangMessage>();
                if (root.Element("msgs") != null)
                {
                    XElement allMsgsXML = root.Descendants("msgs").First<XElement>();
                    foreach (XElement msgXML in allMsgsXML.Descendants("msg"))
                    {
                        WangMessage tmpMessage = new WangMessage();
                        if (msgXML.Element("direction") != null)
                        {
                            tmpMessage.direction = msgXML.Element("direction").Value;
                        }
                        if (msgXML.Element("time") != null)
                        {
                            tmpMessage.time = msgXML.Element("time").Value;
                        }
                        if (msgXML.Element("content") != null)
                        {
                            tmpMessage.content = msgXML.Element("content").Value;
                        }
                        tmpMessageList.Add(tmpMessage);
                    }

                    // The log replaces messageList as a whole. A wider showMessagePage window
                    // still covers today, so the newer messages stay in the replaced list.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate()
                    {
                        this.messageList.Clear();
                        foreach (WangMessage tmpMessage in tmpMessageList)
                        {
                            this.messageList.Add(tmpMessage);
                        }
                        endLoadingEvent();
                    });

                }
            }
            catch (InValidSessionException e)
            {
                handleInValidSessionException();
            }
            catch (System.Exception e)
            {
                handleCommonException(e);
            }
        }
    }

    public partial class App : Application
    {
        // nick, top_session, token
        public Dictionary<string, string> sessionInfo;
        // 搜索过滤条件，见filterParams
        public Dictionary<string, string> filterParams;
        // FindPage选中、ItemPage显示的商品
        public Item tmpItem;

        /// <summary>
        /// Restores the saved login into sessionInfo before the frame is built. The three keys are
        /// added only when Util.AppSettings.valid is true; otherwise sessionInfo stays empty, which
        /// is why GetUserInfo checks ContainsKey before reading top_session.
        /// </summary>
        public App()
        {
            InitializeComponent();

            sessionInfo = new Dictionary<string, string>();
            Util.AppSettings settings = new Util.AppSettings();
            // When valid is false no keys are added at all, not even empty ones.
            if (settings.valid)
            {
                sessionInfo.Add("nick", settings.nick);
                sessionInfo.Add("top_session", settings.top_session);
                sessionInfo.Add("token", settings.token);
            }
            // filterParams starts empty and nothing in this constructor fills it.
            filterParams = new Dictionary<string, string>();

            // The frame becomes the root visual once InitializeComponent and the session restore
            // have run.
            RootVisual = new PhoneApplicationFrame();
        }
    }
}
