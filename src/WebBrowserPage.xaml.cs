/*
 * Opens the URL passed as the targetUrl query parameter in the page's browser control.
 * OnNavigatedTo stores it, and the browser's Loaded handler navigates to it or shows an error when
 * it is empty.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

using CloudTaobao.Util;

namespace CloudTaobao
{
    public partial class WebBrowserPage : PhoneApplicationPage
    {
        private string targetUrl = "";
        public WebBrowserPage()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            this.targetUrl = NavigationContext.QueryString["targetUrl"];
        }

        private void web_Loaded(object sender, RoutedEventArgs e)
        {
            if (targetUrl != "")
            {
                // The Uri constructor without a UriKind needs an absolute URL, so a relative or
                // malformed targetUrl throws here.
                web.Navigate(new Uri(targetUrl));
            }
            else
            {
                MessageBox.Show("链接错误，请返回");
            }
        }
    }
}
