/*
 * Main panorama page. It shows the login state, links to the feature pages, and on panorama item 1
 * loads promoted items through a Find instance. Find raises startLoadingEvent and endLoadingEvent
 * around its fetch; the handlers toggle the progress bar and, when items arrived, fill four fixed
 * image and price slots. isRefreshTaoke gates the fetch: each page load sets it, and it is cleared
 * once the slots are filled, so switching panorama items again does not refetch. The login button
 * doubles as logout, and either way it clears stored and in-memory session data before acting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Net.NetworkInformation;
using System.ComponentModel;
using CloudTaobao.Util;

namespace CloudTaobao
{
    public partial class MainFunctionPage : PhoneApplicationPage
    {
        /// <summary>
        /// Shared by the loading handlers, the panorama fetch and the four item buttons, which all
        /// read fd.taokeItemList.
        /// </summary>
        private Find fd = new Find();

        /// <summary>
        /// True means the next selection of panorama item 1 fetches the promoted items.
        /// </summary>
        private bool isRefreshTaoke = true;
        public MainFunctionPage()
        {
            InitializeComponent();
            //订阅startLoadingEvent事件，添加事件处理器fd_startLoadingEvent
            fd.startLoadingEvent += new StartLoadingEventHandler(fd_startLoadingEvent);
            //订阅endLoadingEvent事件，添加事件处理器fd_endLoadingEvent
            fd.endLoadingEvent += new EndLoadingEventHandler(fd_endLoadingEvent);
        }

        //从主界面后退时退出程序
        protected override void OnBackKeyPress(CancelEventArgs e)
        {
            Utils.Quit();
        }

        /// <summary>
        /// Runs when Find finishes a fetch and hides the progress bar. With an empty taokeItemList
        /// it returns early and isRefreshTaoke stays true, so the next selection of panorama item 1
        /// tries again.
        /// </summary>
        void fd_endLoadingEvent()
        {
            loading.IsIndeterminate = false;
            loading.Visibility = Visibility.Collapsed;
            if (fd.taokeItemList.Count == 0)
            {
                return;
            }

            Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    taokeGrid.Visibility = Visibility.Visible;
                    // The loop visits every item, but the switch handles only indexes 0 to 3. For
                    // example, two items fill img1/price1 and img2/price2 and leave slots 3 and 4
                    // as they were, while a fifth item would be skipped.
                    for (int i = 0; i != fd.taokeItemList.Count; i++)
                    {
                        switch (i)
                        {
                            case 0:
                                this.img1.Source = new BitmapImage(new Uri(fd.taokeItemList.ElementAt(0).pic_url, UriKind.RelativeOrAbsolute));
                                this.price1.Text = fd.taokeItemList.ElementAt(0).price;
                                break;
                            case 1:
                                this.img2.Source = new BitmapImage(new Uri(fd.taokeItemList.ElementAt(1).pic_url, UriKind.RelativeOrAbsolute));
                                this.price2.Text = fd.taokeItemList.ElementAt(1).price;
                                break;
                            case 2:
                                this.img3.Source = new BitmapImage(new Uri(fd.taokeItemList.ElementAt(2).pic_url, UriKind.RelativeOrAbsolute));
                                this.price3.Text = fd.taokeItemList.ElementAt(2).price;
                                break;
                            case 3:
                                this.img4.Source = new BitmapImage(new Uri(fd.taokeItemList.ElementAt(3).pic_url, UriKind.RelativeOrAbsolute));
                                this.price4.Text = fd.taokeItemList.ElementAt(3).price;
                                break;
                        }
                    }
                    // Cleared only after the slots are filled, so later selections reuse the shown
                    // results until the page loads again.
                    this.isRefreshTaoke=false;
                });

        }

        /// <summary>
        /// Shows the indeterminate progress bar when Find starts loading; the event arguments are
        /// not read.
        /// </summary>
        void fd_startLoadingEvent(object source, StartLoadingEventArgs args)
        {
            loading.IsIndeterminate = true;
            loading.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// Reflects the stored login state each time the page becomes active, including when
        /// LoginPage goes back to it. When valid is set, the button reads 退出 and the nick is shown;
        /// otherwise the button reads 登录 and the nick is blank.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            AppSettings isoSettings = new AppSettings();
            if (!isoSettings.valid)
            {
                this.log.Content = "登录";
                this.nickName.Text = "";
                base.OnNavigatedTo(e);
                return;
            }
            this.log.Content = "退出";
            base.OnNavigatedTo(e);
            this.nickName.Text = isoSettings.nick;
        }
        //点找亲友时，跳转到findpage界面
        private void find_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new System.Uri("/FindPage.xaml", UriKind.Relative));
        }

        //点云交易时，跳转到交易界面
        private void trade_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new System.Uri("/TradePage.xaml", UriKind.Relative));
        }

        //点云心语时，跳转到心语界面
        private void wangwang_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new System.Uri("/WangWangPage.xaml", UriKind.Relative));
        }

        //点击登录
        //跳转到登录界面，使用浏览器登录
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Acts as login or logout depending on the button's current label. Either way it first
            // clears the in-memory sessionInfo and resets the stored nick, session and token with
            // valid false. Logging in then requires a network connection and opens LoginPage;
            // logging out only resets the label and nick.
            try
            {
                App app = Application.Current as App;
                // sessionInfo is cleared only when it exists, since it may be null.
                if (app.sessionInfo != null)
                {
                    app.sessionInfo.Clear();
                }
                AppSettings isoSettings = new AppSettings();
                isoSettings.valid = false;
                isoSettings.nick = "";
                isoSettings.top_session = "";
                isoSettings.token = "";
                if (log.Content.Equals("登录"))
                {
                    // With no network a NetException is thrown and caught below, which shows its
                    // message instead of opening LoginPage.
                    if (!NetworkInterface.GetIsNetworkAvailable())
                    {
                        throw new NetException();
                    }
                    this.NavigationService.Navigate(new System.Uri("/LoginPage.xaml", UriKind.Relative));
                }
                else
                {
                    this.nickName.Text = "";
                    log.Content = "登录";
                }
            }
            catch (NetException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        //点击设置
        //跳转到设置界面
        private void Settings_Click(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(new System.Uri("/Settings.xaml", UriKind.Relative));
        }

        //加载时
        //弹出对话框，使用服务条款
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The notice is shown only on a load where first is still true; it is set to false
            // right after the dialog closes.
            AppSettings isoSettings = new AppSettings();
            if (isoSettings.first == true)
            {
                MessageBox.Show("本客户端由 王小明开发并承担全部责任。您可以通过本客户端登录淘宝网使用淘宝网服务，但淘宝网及其所有人（经营人）无需就本客户端向您承担任何责任", "提示", MessageBoxButton.OK);
                isoSettings.first = false;
            }
            // Each page load re-arms the promoted-item fetch, so returning here refreshes the list
            // on the next selection of panorama item 1.
            this.isRefreshTaoke = true;
        }

        /// <summary>
        /// Fetches the promoted items only when the panorama item at index 1 is selected and
        /// isRefreshTaoke is set. An exception thrown synchronously by the fetch is shown as a
        /// message.
        /// </summary>
        private void Panorama_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //if selected item is list:
            if (this.panorama.SelectedIndex == 1)
            {
                if (this.isRefreshTaoke)
                {
                    try
                    {
                        fd.GetTaokeItemList(4);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                    }
                }

            }
        }


        /// <summary>
        /// Each of the four buttons opens the matching slot's wap_detail_url in WebBrowserPage. The
        /// count check ignores a click on a slot with no item; for example, with two items loaded,
        /// Button_Click_3 and Button_Click_4 do nothing.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            if (fd.taokeItemList.Count < 1)
                return;
            UriBuilder uri=new UriBuilder();
            // UriBuilder.Query comes back with a leading ?, so the target becomes
            // /WebBrowserPage.xaml?targetUrl=<url>, which WebBrowserPage.OnNavigatedTo reads back.
            uri.Query="targetUrl="+fd.taokeItemList.ElementAt(0).wap_detail_url;
            this.NavigationService.Navigate(new System.Uri("/WebBrowserPage.xaml"+uri.Query, UriKind.Relative));
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (fd.taokeItemList.Count < 2)
                return;
            UriBuilder uri = new UriBuilder();
            uri.Query = "targetUrl=" + fd.taokeItemList.ElementAt(1).wap_detail_url;
            this.NavigationService.Navigate(new System.Uri("/WebBrowserPage.xaml" + uri.Query, UriKind.Relative));
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            if (fd.taokeItemList.Count < 3)
                return;
            UriBuilder uri = new UriBuilder();
            uri.Query = "targetUrl=" + fd.taokeItemList.ElementAt(2).wap_detail_url;
            this.NavigationService.Navigate(new System.Uri("/WebBrowserPage.xaml" + uri.Query, UriKind.Relative));
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            if (fd.taokeItemList.Count < 4)
                return;
            UriBuilder uri = new UriBuilder();
            uri.Query = "targetUrl=" + fd.taokeItemList.ElementAt(3).wap_detail_url;
            this.NavigationService.Navigate(new System.Uri("/WebBrowserPage.xaml" + uri.Query, UriKind.Relative));
        }

    }
}
