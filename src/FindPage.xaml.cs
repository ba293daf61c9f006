/*
 * Runs the search screen. A query typed into the search box goes either to a paged item search or
 * to a user lookup, depending on the selected pivot tab. One Find instance serves both, and it
 * also backs the DataContext and both lists. Its loading events toggle the progress bar, and each
 * change to the item collection scrolls the list back to the top. The first search fades the
 * search panel out and slides the pivot up, and a separate button reverses this, with three flags
 * keeping the two storyboards from overlapping.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using CloudTaobao.Util;
using Microsoft.Phone.Shell;

namespace CloudTaobao
{
    public partial class FindPage : PhoneApplicationPage
    {
        Find fd = new Find();
        /// <summary>
        /// Last submitted search text. Paging reuses it, so edits in the box take effect only on
        /// the next search, and an empty value blocks paging.
        /// </summary>
        private string query = "";

        public FindPage()
        {
            InitializeComponent();

            fd.startLoadingEvent += new StartLoadingEventHandler(fd_startLoadingEvent);
            fd.endLoadingEvent += new EndLoadingEventHandler(fd_endLoadingEvent);
            fd.itemList.CollectionChanged+=new System.Collections.Specialized.NotifyCollectionChangedEventHandler(itemList_CollectionChanged);;
            this.DataContext = fd;
            UserList.ItemsSource = fd.userList;
            ItemList.ItemsSource = fd.itemList;
        }

        void itemList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Runs on every add or remove, so a new page of results snaps back to the top. With no
            // items there is no Items[0] to scroll to, and a single item is left alone.
            if (ItemList.Items.Count == 0 || ItemList.Items.Count == 1)
                return;
            ItemList.ScrollIntoView(ItemList.Items[0]);
            ItemList.UpdateLayout();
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

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty box is ignored outright, with no animation and no request.
            if (searchbox.Text.Equals(""))
                return;
            query = searchbox.Text;
            try
            {
                // The search panel is hidden only once: this is skipped while the fade-out runs or
                // after it has finished, so repeated searches keep the collapsed layout. The show
                // button is made visible first so its fade-in can be seen and tapped. 5000000
                // ticks is 0.5 s, moving the pivot and progress bar from a top margin of 78 to 22.
                if (!isHideSearchAnimating && !isSearchHidden)
                {
                    ShowSearchButton.Visibility = System.Windows.Visibility.Visible;
                    Storyboard t = new Storyboard();
                    DoubleAnimation ta = Utils.getTransparentAnimation(1.0, 0.0, 0.5, SearchStack);
                    ta.Completed += new EventHandler(ta_Completed);
                    t.Children.Add(ta);
                    t.Children.Add(Utils.getTransparentAnimation(0.0, 1.0, 0.5, ShowSearchButton));
                    t.Children.Add(Utils.getMarginChangeAnimation(new Thickness(0, 78, 0, 0), new Thickness(0, 22, 0, 0), new Duration(TimeSpan.FromTicks(5000000)), pivotContrl));
                    t.Children.Add(Utils.getMarginChangeAnimation(new Thickness(0, 78, 0, 0), new Thickness(0, 22, 0, 0), new Duration(TimeSpan.FromTicks(5000000)), LoadingBar));
                    t.Begin();
                    isHideSearchAnimating = true;
                }
                AppSettings settings = new AppSettings();
                settings.query = query;
                switch (pivotContrl.SelectedIndex)
                {
                    // Tab 0 starts a fresh item search by clearing the total and resetting to page
                    // 1. While totalItems is 0, the next-page test fails.
                    case 0:
                        fd.totalItems = 0;
                        fd.currentItemPage = 1;
                        fd.GetItemList(query, fd.currentItemPage, Utils.getRecordsNum(), Utils.isShowPic());
                        LoadingBar.Visibility = Visibility.Visible;
                        break;
                    // Tab 1 passes the query to GetUserInfo; any other tab does nothing.
                    case 1:
                        fd.GetUserInfo(query);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private bool isHideSearchAnimating = false;
        private bool isShowSearchAnimating = false;
        private bool isSearchHidden = false;
        void ta_Completed(object sender, EventArgs e)
        {
            isHideSearchAnimating = false;
            isSearchHidden = true;
        }

        private void myInfo_Click(object sender, EventArgs e)
        {
            try
            {
                App app = Application.Current as App;
                // Requires a non-empty session token; otherwise the tap does nothing. The
                // signed-in user's nick is then looked up the same way as a user search.
                if (!app.sessionInfo.ContainsKey("top_session") || app.sessionInfo["top_session"] == "")
                    return;
                string nick = app.sessionInfo["nick"];
                if (nick != null)
                        fd.GetUserInfo(nick);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void previousItemPage_Click(object sender, EventArgs e)
        {
            try
            {
                // The prefix decrement stores the new page number before the request is made.
                if (fd.currentItemPage > 1 && query != "")
                    fd.GetItemList(query, --fd.currentItemPage, Utils.getRecordsNum(), Utils.isShowPic());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void nextItemPage_Click(object sender, EventArgs e)
        {
            try
            {
                // Next is allowed while the pages so far hold fewer than the total. With 20 per
                // page and 45 items, page 2 gives 40 < 45 and loads page 3, while page 3 gives 60
                // < 45 and stops.
                if (fd.currentItemPage * Utils.getRecordsNum() < fd.totalItems && query != "")
                    fd.GetItemList(query, ++fd.currentItemPage, Utils.getRecordsNum(), Utils.isShowPic());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void filters_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/FilterSettings.xaml", UriKind.Relative));
        }

        private void itemList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection arrives as null and must not navigate.
            if (ItemList.SelectedItem == null)
                return;
            App app = Application.Current as App;
            // The chosen item reaches ItemPage through the App object, not the URI.
            app.tmpItem = ItemList.SelectedItem as Item;
            // Cleared so that the same item can be tapped again after coming back.
            ItemList.SelectedIndex = -1;
            NavigationService.Navigate(new Uri("/ItemPage.xaml", UriKind.Relative));
        }

        private void ShowSearchButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only reverses a finished hide, and never while a show is already running.
                // 3000000 ticks is 0.3 s, taking the margins from 22 back to 78.
                if (!isShowSearchAnimating && isSearchHidden)
                {
                    Storyboard t = new Storyboard();
                    DoubleAnimation ts = Utils.getTransparentAnimation(0.0, 1.0, 0.3, SearchStack);
                    ts.Completed += new EventHandler(ta_show_Completed);
                    t.Children.Add(ts);
                    t.Children.Add(Utils.getTransparentAnimation(1.0, 0.0, 0.3, ShowSearchButton));
                    t.Children.Add(Utils.getMarginChangeAnimation(new Thickness(0, 22, 0, 0), new Thickness(0, 78, 0, 0), new Duration(TimeSpan.FromTicks(3000000)), pivotContrl));
                    t.Children.Add(Utils.getMarginChangeAnimation(new Thickness(0, 22, 0, 0), new Thickness(0, 78, 0, 0), new Duration(TimeSpan.FromTicks(3000000)), LoadingBar));
                    t.Begin();
                    isShowSearchAnimating = true;
                }
            }
            catch (Exception) { }
        }
        void ta_show_Completed(object sender, EventArgs e)
        {
            // Collapsing the button after its fade keeps it from taking taps while invisible.
            // Focus then returns to the search box for the next query.
            isShowSearchAnimating = false;
            isSearchHidden = false;
            ShowSearchButton.Visibility = System.Windows.Visibility.Collapsed;
            searchbox.Focus();
        }
    }
}
