/*
 * Chat page for one contact. It loads the conversation history through Find into the bound
 * messageList and sends new messages through a hidden browser and WangwangTool. Sending has two
 * phases: the hidden browser opens the dialog page for the contact, and its Navigated handler
 * passes the page HTML to WangwangTool.send. That call either fails, sends directly, or returns a
 * verification image URL. In the image case the verification panel appears, and the next Send
 * click submits the typed code; each sent message is appended locally with direction 0.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using CloudTaobao.Util;
using Microsoft.Phone.Controls;


namespace CloudTaobao
{
    public partial class MessagePage : PhoneApplicationPage
    {
        /// <summary>
        /// Set from the navigation query string; may or may not carry the cntaobao prefix.
        /// </summary>
        private string uid;
        private string itemId;
        private CloudTaobao.Find fd = new CloudTaobao.Find();
        private WangwangTool wwtool = new WangwangTool();
        public MessagePage()
        {
            InitializeComponent();

            uid = "";
            itemId = "";

            // Subscribed before ItemsSource is set, so every added message triggers the
            // scroll-to-bottom handler.
            fd.messageList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(messageList_CollectionChanged);

            fd.startLoadingEvent += new CloudTaobao.StartLoadingEventHandler(fd_startLoadingEvent);
            fd.endLoadingEvent += new CloudTaobao.EndLoadingEventHandler(fd_endLoadingEvent);
            this.MessageList.ItemsSource = fd.messageList;
        }

        /// <summary>
        /// Keeps the newest message in view after each change; it is skipped while the list holds
        /// zero or one entry.
        /// </summary>
        void messageList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (this.MessageList.Items.Count != 0 && this.MessageList.Items.Count != 1)
            {
                this.MessageList.ScrollIntoView(this.MessageList.Items[this.MessageList.Items.Count - 1]);
                this.MessageList.UpdateLayout();
            }
        }

        void fd_endLoadingEvent()
        {
            LoadingBar.IsIndeterminate = false;
            LoadingBar.Visibility = Visibility.Collapsed;
        }

        void fd_startLoadingEvent(object source, CloudTaobao.StartLoadingEventArgs args)
        {
            LoadingBar.IsIndeterminate = true;
            LoadingBar.Visibility = Visibility.Visible;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // The QueryString indexer throws when a key is missing, so navigation to this page has
            // to pass both uid and itemId, though itemId may be empty.
            uid = NavigationContext.QueryString["uid"];
            itemId = NavigationContext.QueryString["itemId"];
        }

        /// <summary>
        /// Requires a stored session whose top_session and nick are both non-empty; otherwise the
        /// user chooses between LoginPage and going back. ContainsKey is checked only for
        /// top_session, so reading nick relies on both keys being added together, as
        /// HandleGetSessionResponse does.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            if (!app.sessionInfo.ContainsKey("top_session") || app.sessionInfo["top_session"] == "" ||
                app.sessionInfo["nick"] == "")
            {
                if (MessageBox.Show("抱歉^_^您需要登录才能使用此功能,是否转向登录页面？", "缺少登录信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    this.NavigationService.Navigate(new System.Uri("/LoginPage.xaml", UriKind.Relative));
                }
                else
                {
                    this.NavigationService.GoBack();
                }
                return;
            }

            fd.showMessagePage = 1;

            // The title drops the 8-character cntaobao prefix, while the fetch always uses it. For
            // example, uid cntaobaoabc shows abc and fetches cntaobaoabc, and uid abc also shows
            // abc and fetches cntaobaoabc.
            if (uid.StartsWith("cntaobao"))
            {
                PageTitle.Text = uid.Substring(8);
            }
            else
            {
                PageTitle.Text = uid;
            }

            try
            {                
                if (uid.StartsWith("cntaobao"))
                {
                    fd.GetMessageList(uid);
                }
                else
                {
                    fd.GetMessageList("cntaobao" + uid);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Empty text is ignored. With the verification panel hidden, a click starts the dialog
        /// session. With it shown, the click submits the code, hides the panel and appends the
        /// message, unless the code is empty.
        /// </summary>
        private void Send_Click(object sender, RoutedEventArgs e)
        {
            if (MessageContent.Text == "")
            {
                return;
            }
            if (ValidPanel.Visibility == Visibility.Collapsed)
            {
                initSession();
            }
            else
            {
                if (ValidCode.Text == "")
                {
                    return;
                }
                wwtool.sendMsg(ValidCode.Text);
                ValidCode.Text = "";
                ValidPanel.Visibility = Visibility.Collapsed;
                addToMessageList();
            }
        }

        /// <summary>
        /// Records the text still in MessageContent as a local message with direction 0 and the
        /// current time, then clears the input. It must run before the box is cleared elsewhere.
        /// </summary>
        private void addToMessageList()
        {

            WangMessage wangMessage = new WangMessage();
            wangMessage.direction = "0";
            wangMessage.content = MessageContent.Text;
            wangMessage.time = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            fd.messageList.Add(wangMessage);
            MessageContent.Text = "";
        }

        /// <summary>
        /// Builds the dialog URL. The item parameter is added only when itemId is set; with an
        /// empty itemId the query starts with &amp;to_user. to_user is the uid as UTF-8,
        /// Base64-encoded and then URI-escaped, since Base64 output can contain +, / and =.
        /// </summary>
        private void initSession()
        {
            string str = "http://wangwang.wap.taobao.com/ww/wap_ww_dialog.htm?";
            if (itemId != "")
            {
                str += "itemNumId=";
                str += itemId;
            }
            str += "&to_user=";
            str += Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(uid)));
            hiddenWeb.Navigate(new System.Uri(str));
        }

        /// <summary>
        /// Reacts only to the dialog page and ignores any other navigation of the hidden browser.
        /// send returns null on failure, a non-empty verification image URL when a code is needed,
        /// and an empty string when the message went out.
        /// </summary>
        private void hiddenWeb_Navigated(object sender, NavigationEventArgs e)
        {
            if (e.Uri.AbsolutePath.Equals("/ww/wap_ww_dialog.htm"))
            {
                string html = hiddenWeb.SaveToString();
                string imgUrl= wwtool.send(html, uid, MessageContent.Text, itemId);
                if (imgUrl == null)
                {
                    MessageBox.Show("消息发送失败，请稍后再试");
                }
                else if (imgUrl != "")
                {
                    ValidImg.Source = new BitmapImage(new Uri(imgUrl, UriKind.RelativeOrAbsolute));
                    ValidPanel.Visibility = Visibility.Visible;
                }
                else
                {
                    addToMessageList();
                }
            }
        }

        /// <summary>
        /// Reloads the history using the same cntaobao prefix rule as PhoneApplicationPage_Loaded.
        /// </summary>
        private void refresh_Click(object sender, EventArgs e)
        {
            try
            {
                fd.GetMessageList(uid.StartsWith("cntaobao") ? uid : "cntaobao" + uid);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

    }

}
