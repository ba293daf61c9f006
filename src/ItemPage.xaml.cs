/*
 * Shows one search result (App.tmpItem): its brief and description from taobao.item.get, and its
 * reviews a page at a time. The item events arrive on the network thread, so their handlers move
 * to the UI thread. The app bar pages the reviews, opens a chat with the seller about this item
 * and opens the item's own page in the browser page.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using CloudTaobao.Util;

namespace CloudTaobao
{
    public partial class ItemPage : PhoneApplicationPage
    {
        /// <summary>
        /// This page's own Find: it owns tradeRateList and the review page counters, and it raises
        /// the loading and item events wired up in the constructor.
        /// </summary>
        Find fd = new Find();
        /// <summary>
        /// Null until the first OnNavigatedTo, which fills it from App.tmpItem; the click handlers
        /// read nick and num_iid from it, so they depend on that call having run.
        /// </summary>
        private Item item;
        /// <summary>
        /// Stays empty until the brief arrives, so opening the item page earlier passes an empty
        /// targetUrl.
        /// </summary>
        private string detailUrl = "";

        /// <summary>
        /// Page size for every review request, also used by the next-page test.
        /// </summary>
        private const int RECORD_PER_PAGE = 5;

        public ItemPage()
        {
            InitializeComponent();

            fd.startLoadingEvent += new StartLoadingEventHandler(fd_startLoadingEvent);
            fd.endLoadingEvent += new EndLoadingEventHandler(fd_endLoadingEvent);
            fd.getItemBriefFinishedEvent += new GetItemBriefFinishedEventHandler(fd_getItemBriefFinishedEvent);
            fd.getItemDetialFinishedEvent += new GetItemDetialFinishedEventHandler(fd_getItemDetialFinishedEvent);
            // The review list shows whatever Find puts into tradeRateList; the page never fills it
            // itself.
            TradeRateList.ItemsSource = fd.tradeRateList;
        }

        void fd_endLoadingEvent()
        {
            LoadingBar.IsIndeterminate = false;
            LoadingBar.Visibility = Visibility.Collapsed;
        }

        void fd_startLoadingEvent(object source, StartLoadingEventArgs args)
        {
            LoadingBar.IsIndeterminate = true;
            LoadingBar.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// args.item is taken before BeginInvoke, and every control update runs inside the
        /// dispatched lambda, because controls may only be touched on the UI thread.
        /// </summary>
        void fd_getItemBriefFinishedEvent(object source, GetItemFinishedEventArgs args)
        {
            Item it = args.item;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                detailUrl = it.wap_detail_url;
                itemType.Text = it.type;
                itemNum.Text = it.num;
                stuffStatus.Text = it.stuff_status;
                // State and city are joined with one space, so an item from "Zhejiang" "Hangzhou"
                // shows "Zhejiang Hangzhou".
                itemLocation.Text = it.location.state + " " + it.location.city;
                expressFee.Text = it.express_fee;
                emsFee.Text = it.ems_fee;
                freightPayer.Text = it.freight_payer;
                // An empty pic_url leaves itemPic as it was.
                if (!string.IsNullOrEmpty(it.pic_url))
                    itemPic.Source = new BitmapImage(new Uri(it.pic_url, UriKind.RelativeOrAbsolute));
            });
        }

        void fd_getItemDetialFinishedEvent(object source, GetItemFinishedEventArgs args)
        {
            Item it = args.item;
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                itemDesc.Text = it.wap_desc;
            });
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Coming back from the chat or browser page keeps what is already shown.
            if (item != null)
                return;
            item = (Application.Current as App).tmpItem;
            itemTitle.Text = item.title;
            itemPrice.Text = item.price;
            seller.Text = item.nick;
            try
            {
                // Two taobao.item.get requests: the first (true) brings the brief, with the
                // picture only when the setting allows it, and the second brings the description;
                // each ends in its own event.
                fd.GetItem(item.num_iid, item.nick, true, Utils.isShowPic());
                fd.GetItem(item.num_iid, item.nick, false);
                // Resetting the total to 0 before the first review request keeps the next-page
                // button inert until Find records a real total: with page 1, 1 * 5 < 0 is false.
                fd.totalTradeRate = 0;
                fd.currentTradeRatePage = 1;
                fd.GetTradeRateList(item.nick, item.num_iid, fd.currentTradeRatePage, RECORD_PER_PAGE);
            }
            catch (Exception ex)
            {
                // Any exception from starting the requests is only shown; the fields already
                // filled from the search result stay on the page.
                MessageBox.Show(ex.Message);
            }
        }

        private void previousRatePage_Click(object sender, EventArgs e)
        {
            try
            {
                // Pre-decrement, so the counter already holds the requested page: from page 3 this
                // asks for page 2, and page 1 asks for nothing.
                if (fd.currentTradeRatePage > 1)
                    fd.GetTradeRateList(item.nick, item.num_iid, --fd.currentTradeRatePage, RECORD_PER_PAGE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void nextRatePage_Click(object sender, EventArgs e)
        {
            try
            {
                // Another page exists only while the reviews shown so far fall short of the total:
                // with 12 reviews, page 2 gives 2 * 5 = 10 < 12, so page 3 is fetched; on page 3,
                // 15 < 12 fails.
                if (fd.currentTradeRatePage * RECORD_PER_PAGE < fd.totalTradeRate)
                    fd.GetTradeRateList(item.nick, item.num_iid, ++fd.currentTradeRatePage, RECORD_PER_PAGE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void contact_Click(object sender, EventArgs e)
        {
            UriBuilder builder = new UriBuilder();
            builder.Query = "uid=" + item.nick + "&itemId=" + item.num_iid;
            // UriBuilder.Query returns the query with a leading "?", so this navigates to
            // "/MessagePage.xaml?uid=...&itemId=...".
            NavigationService.Navigate(new Uri("/MessagePage.xaml" + builder.Query, UriKind.Relative));
        }

        private void openItemPage_Click(object sender, EventArgs e)
        {
            UriBuilder uri = new UriBuilder();
            uri.Query = "targetUrl=" + detailUrl;
            // Builds "/WebBrowserPage.xaml?targetUrl=" followed by detailUrl, the same way as
            // contact_Click.
            NavigationService.Navigate(new Uri("/WebBrowserPage.xaml" + uri.Query, UriKind.Relative));
        }
    }
}
