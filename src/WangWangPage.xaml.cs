/*
 * Shows the signed-in user's recent chat contacts and opens a conversation with the one tapped.
 * Loading starts only after a login check in the Loaded handler, and the progress bar follows the
 * Find instance's loading events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace CloudTaobao
{
    public partial class WangWangPage : PhoneApplicationPage
    {
        public WangWangPage()
        {
            InitializeComponent();

            fd.startLoadingEvent += new StartLoadingEventHandler(fd_startLoadingEvent);
            fd.endLoadingEvent += new EndLoadingEventHandler(fd_endLoadingEvent);
            RecentContactorList.ItemsSource = fd.recentContactorList;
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
        /// Field initializers run before the constructor body, so this instance already exists when
        /// the constructor wires its events.
        /// </summary>
        private Find fd = new Find();

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            App app = Application.Current as App;
            // Only the presence of the session key is checked here. OK leads to the login page and
            // Cancel goes back; either way nothing loads.
            if (!app.sessionInfo.ContainsKey("top_session"))
            {
                if (MessageBox.Show("抱歉^_^您需要登录才能使用此功能,是否转向登录页面？", "缺少登录信息", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                    NavigationService.Navigate(new Uri("/LoginPage.xaml", UriKind.Relative));
                else
                    NavigationService.GoBack();
                return;
            }
            myTitle.Text = app.sessionInfo["nick"];
            try
            {
                fd.GetRecentContactor();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void RecentContactorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RecentContactorList.SelectedItem == null)
                return;
            UriBuilder builder = new UriBuilder();
            // The UriBuilder Query getter adds a leading question mark, so contact 123 yields
            // /MessagePage.xaml?uid=123&itemId= with an empty item id.
            builder.Query = "uid=" + (RecentContactorList.SelectedItem as Contactor).UID + "&itemId=";
            RecentContactorList.SelectedIndex = -1;
            NavigationService.Navigate(new Uri("/MessagePage.xaml"+builder.Query, UriKind.Relative));
        }
    }
}
