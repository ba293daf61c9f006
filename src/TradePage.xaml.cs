/*
 * Lists the signed-in user's trades ten at a time. When a trade is tapped, its shipment record
 * loads into the second pivot tab. One Find instance holds the trade list, the paging counters and
 * a TransForm: its property changes are copied into text blocks by name, and its step collection
 * is bound directly. Both lists scroll back to the top when their contents change. TradeRate, also
 * defined here, is a feedback record whose getters turn its result into coloured frame images.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.ComponentModel;
using CloudTaobao.Util;

namespace CloudTaobao
{
    public partial class TradePage : PhoneApplicationPage
    {
        Find fd = new Find();
        AppSettings settings = new AppSettings();

        public TradePage()
        {
            InitializeComponent();

            fd.transForm.PropertyChanged += new PropertyChangedEventHandler(transForm_PropertyChanged);
            fd.startLoadingEvent += new StartLoadingEventHandler(fd_startLoadingEvent);
            fd.endLoadingEvent += new EndLoadingEventHandler(fd_endLoadingEvent);
            fd.tradeList.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(tradeList_CollectionChanged);
            fd.transForm.transitStepInfos.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(transitStepInfos_CollectionChanged);
            this.DataContext = fd;
            TradeList.ItemsSource = fd.tradeList;
            TransStepList.ItemsSource = fd.transForm.transitStepInfos;
        }

        /// <summary>
        /// Same rule as the trade list: each change leaving two or more steps returns the view to
        /// the first step.
        /// </summary>
        void transitStepInfos_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (TransStepList.Items.Count == 0 || TransStepList.Items.Count == 1)
                return;
            TransStepList.ScrollIntoView(TransStepList.Items[0]);
            TransStepList.UpdateLayout();
        }

        /// <summary>
        /// Each add or remove returns the trade list to its first row. Lists with fewer than two
        /// rows are left alone, and an empty one has no Items[0].
        /// </summary>
        void tradeList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (TradeList.Items.Count == 0 || TradeList.Items.Count == 1)
                return;
            TradeList.ScrollIntoView(TradeList.Items[0]);
            TradeList.UpdateLayout();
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
        /// These names match the strings TransForm raises, so renaming a property there silently
        /// stops these text blocks from updating. Other names are ignored.
        /// </summary>
        void transForm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ("out_sid".Equals(e.PropertyName))
                this.outId.Text = fd.transForm.out_sid;
            if ("company_name".Equals(e.PropertyName))
                this.companyName.Text = fd.transForm.company_name;
            if ("status".Equals(e.PropertyName))
            {
                this.status.Text = fd.transForm.status;
            }
        }

        /// <summary>
        /// Page size for every trade request, also used by the next-page test.
        /// </summary>
        private const int RECORD_PER_PAGE = 10;

        private void refreshTrades_Click(object sender, EventArgs e)
        {
            try
            {
                // Refresh starts again from page 1 and clears the total. This blocks next-page
                // until a new total is set.
                fd.totalTrades = 0;
                fd.currentTradePage = 1;
                fd.GetTradeList(fd.currentTradePage, RECORD_PER_PAGE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void lastTradesPage_Click(object sender, EventArgs e)
        {
            try
            {
                // Page 1 is the floor. The prefix decrement stores the new page before the request
                // is made.
                if (fd.currentTradePage > 1)
                    fd.GetTradeList(--fd.currentTradePage, RECORD_PER_PAGE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void nextTradesPage_Click(object sender, EventArgs e)
        {
            try
            {
                // With 10 per page and 25 trades, page 2 gives 20 < 25 and loads page 3, while
                // page 3 gives 30 < 25 and stops.
                if (fd.currentTradePage * RECORD_PER_PAGE < fd.totalTrades)
                    fd.GetTradeList(++fd.currentTradePage, RECORD_PER_PAGE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void TradeList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TradeList != null && TradeList.SelectedIndex != -1)
            {
                try
                {
                    // The selected index maps to the same position in tradeList, which is the
                    // list's ItemsSource.
                    TradeRecord tr = fd.tradeList.ElementAt(TradeList.SelectedIndex);
                    if (tr != null)
                        fd.GetTransFormList(tr.tid, tr.seller_nick);
                    // Switches to the second pivot tab only when both the trade id and the seller
                    // nick are non-empty.
                    if (tr.tid != "" && tr.seller_nick != "")
                        pivotContrl.SelectedIndex = 1;
                    TradeList.SelectedIndex = -1;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Read once, when the page is constructed.
        /// </summary>
        App app = Application.Current as App;

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Paging is reset each time Loaded fires, before the login check.
            fd.totalTrades = 0;
            fd.currentTradePage = 1;
            if (!app.sessionInfo.ContainsKey("top_session"))
            {
                if (MessageBox.Show("抱歉^_^您需要登录才能使用此功能,是否转向登录页面？", "缺少登录信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    NavigationService.Navigate(new Uri("/LoginPage.xaml", UriKind.Relative));
                else
                    NavigationService.GoBack();
                return;
            }

            // The title comes from AppSettings rather than from the session dictionary.
            myTitle.Text = settings.nick;
            try
            {
                fd.GetTradeList(fd.currentTradePage, RECORD_PER_PAGE);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }


    /// <summary>
    /// Feedback record whose getters derive display values from result. Across the four frame
    /// pieces, good maps to green, neutral to yellow, and any other value, including the empty
    /// default, to red.
    /// </summary>
    public class TradeRate
    {
        public bool valid_score { get; set; }

        public string tid { get; set; }

        public string oid { get; set; }

        public string role { get; set; }

        public string nick { get; set; }

        public string result { get; set; }

        public string created { get; set; }

        public string rated_nick { get; set; }

        public string item_title { get; set; }

        public string item_price { get; set; }

        public string content { get; set; }

        public string reply { get; set; }

        /// <summary>
        /// Returns the name of a Visibility value; only an empty reply collapses the reply area.
        /// </summary>
        public string hasReply
        {
            get
            {
                if (reply == "")
                    return "Collapsed";
                return "Visible";
            }
        }

        public string leftPic
        {
            get
            {
                if ("good".Equals(result))
                    return "images/left_green.png";
                else if ("neutral".Equals(result))
                    return "images/left_yellow.png";
                return "images/left_red.png";
            }
        }

        public string topPic
        {
            get
            {
                if ("good".Equals(result))
                    return "images/top_green.png";
                else if ("neutral".Equals(result))
                    return "images/top_yellow.png";
                return "images/top_red.png";
            }
        }

        /// <summary>
        /// Unlike the other pieces, this returns a brush rather than a path. A new ImageBrush
        /// stretched with Fill is built on every read.
        /// </summary>
        public object centerPic
        {
            get
            {
                if ("good".Equals(result))
                {
                    ImageBrush brush = new ImageBrush();
                    brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/center_green.png", UriKind.Relative));
                    brush.Stretch = Stretch.Fill;
                    return brush;
                }
                else if ("neutral".Equals(result))
                {
                    ImageBrush brush = new ImageBrush();
                    brush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/center_yellow.png", UriKind.Relative));
                    brush.Stretch = Stretch.Fill;
                    return brush;
                }
                ImageBrush nbrush = new ImageBrush();
                nbrush.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri("images/center_red.png", UriKind.Relative));
                nbrush.Stretch = Stretch.Fill;
                return nbrush;
            }
        }

        public string bottomPic
        {
            get
            {
                if ("good".Equals(result))
                    return "images/bottom_green.png";
                else if ("neutral".Equals(result))
                    return "images/bottom_yellow.png";
                return "images/bottom_red.png";
            }
        }

        /// <summary>
        /// Every string starts empty, so a new record shows red frames and a collapsed reply until
        /// it is filled in.
        /// </summary>
        public TradeRate()
        {
            valid_score = false;
            tid = "";
            oid = "";
            role = "";
            nick = "";
            result = "";
            created = "";
            rated_nick = "";
            item_title = "";
            item_price = "";
            content = "";
            reply = "";
        }
    }
}
