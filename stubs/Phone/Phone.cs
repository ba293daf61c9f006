// Stand-in for the phone SDK's Microsoft.Phone assemblies and the toolkit's ListPicker: pages, the
// frame and its navigation, Pivot, Panorama, the web browser and the application bar.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using StandIn;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public IApplicationBar ApplicationBar { get; set; }
        internal Uri Uri;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal bool BackKeyPress() { var e = new CancelEventArgs(); OnBackKeyPress(e); return e.Cancel; }
    }

    // Navigation is queued to the UI thread, as on the phone; pages going back come from the back stack.
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        public bool CanGoBack { get { return backStack.Count > 0; } }

        public bool Navigate(Uri source)
        {
            Device.Post(() => Show(Open(source), source, true));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack)
                throw new InvalidOperationException("No entries in the back stack");
            Device.Post(() => { PhoneApplicationPage page = backStack.Pop(); Show(page, page.Uri, false); });
        }

        private PhoneApplicationPage Open(Uri source)
        {
            string[] parts = source.OriginalString.Split(new[] { '?' }, 2);
            string name = System.IO.Path.GetFileNameWithoutExtension(parts[0]);
            Type type = Application.Current.GetType().Assembly.GetTypes()
                .FirstOrDefault(t => t.Name == name && typeof(PhoneApplicationPage).IsAssignableFrom(t));
            if (type == null)
                throw new InvalidOperationException("No XAML was found at the location '" + parts[0] + "'.");
            var page = (PhoneApplicationPage)Activator.CreateInstance(type);
            page.Uri = source;
            page.NavigationService = new NavigationService(this);
            page.NavigationContext = new NavigationContext();
            if (parts.Length > 1)
                foreach (string pair in parts[1].Split('&').Where(p => p != ""))
                {
                    string[] kv = pair.Split(new[] { '=' }, 2);
                    page.NavigationContext.QueryString[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
            return page;
        }

        private void Show(PhoneApplicationPage page, Uri uri, bool forward)
        {
            // In this stub the page being left gets no OnNavigatedFrom call, and a page taken from
            // the back stack is shown with no navigation mode. The SDK raises OnNavigatedFrom on
            // the old page and reports the mode in the event arguments.
            if (Content is PhoneApplicationPage old && forward)
                backStack.Push(old);
            Content = page;
            page.NavigatedTo(new NavigationEventArgs(uri));
            Xaml.RaiseLoaded(page);
        }
    }

    public class PanoramaItem : ContentControl { public object Header { get; set; } }
    public class Panorama : Selector
    {
        internal override bool SelectsFirst { get { return true; } }
    }

    public class PivotItem : ContentControl { public object Header { get; set; } }
    public class Pivot : Selector
    {
        internal override bool SelectsFirst { get { return true; } }
    }

    public class ListPickerItem : ContentControl { }
    public class ListPicker : Selector
    {
        public object Header { get; set; }
        internal override bool SelectsFirst { get { return true; } }
    }

    // Fetches pages over HTTP, following redirects, with one cookie store for every browser that is kept
    // in the device's data folder, as the phone's browser keeps its cookies.
    public class WebBrowser : Control
    {
        private static readonly HttpClient client = new HttpClient(new HttpClientHandler { UseCookies = false, AllowAutoRedirect = false });
        private static CookieContainer cookies;
        private static string cookieFile;
        private Uri source;
        private string html = "";

        public event EventHandler<NavigationEventArgs> Navigated;
        public Uri Source { get { return source; } set { Navigate(value); } }
        /// <summary>
        /// In this stub this returns the HTML text exactly as it was received, because no script
        /// runs. The SDK's WebBrowser returns its current document.
        /// </summary>
        public string SaveToString() { return html; }

        private static CookieContainer Cookies()
        {
            string file = System.IO.Path.Combine(Device.DataFolder, "cookies.txt");
            if (file == cookieFile)
                return cookies;
            cookies = new CookieContainer();
            cookieFile = file;
            if (System.IO.File.Exists(file))
                foreach (string[] c in System.IO.File.ReadAllLines(file).Select(l => l.Split('\t')))
                    cookies.Add(new Cookie(c[0], c[1], c[2], c[3]));
            return cookies;
        }

        public void Navigate(Uri uri)
        {
            source = uri;
            // In this stub a failed fetch only writes a line through Device.Work, and no event is
            // raised. The SDK's WebBrowser raises NavigationFailed.
            Device.Work(async () =>
            {
                HttpResponseMessage response;
                for (int hops = 0; ; hops++)
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, uri);
                    lock (client)
                        if (Cookies().GetCookieHeader(uri) != "")
                            request.Headers.Add("Cookie", cookies.GetCookieHeader(uri));
                    response = await client.SendAsync(request);
                    lock (client)
                        if (response.Headers.TryGetValues("Set-Cookie", out IEnumerable<string> set))
                        {
                            foreach (string c in set)
                                Cookies().SetCookies(uri, c);
                            System.IO.Directory.CreateDirectory(Device.DataFolder);
                            System.IO.File.WriteAllLines(cookieFile, cookies.GetAllCookies().Select(c => c.Name + "\t" + c.Value + "\t" + c.Path + "\t" + c.Domain));
                        }
                    if ((int)response.StatusCode / 100 != 3 || response.Headers.Location == null || hops == 10)
                        break;
                    uri = new Uri(uri, response.Headers.Location);
                }
                string text = await response.Content.ReadAsStringAsync();
                Uri final = uri;
                Device.Post(() =>
                {
                    source = final;
                    html = text;
                    Navigated?.Invoke(this, new NavigationEventArgs(final));
                });
            });
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        System.Collections.IList Buttons { get; }
    }

    public class ApplicationBar : IApplicationBar, IAddChild
    {
        public bool IsVisible { get; set; } = true;
        public System.Collections.IList Buttons { get; } = new List<ApplicationBarIconButton>();
        void IAddChild.AddChild(object child) { Buttons.Add(child); }
    }

    public class ApplicationBarIconButton
    {
        public string Text { get; set; }
        public event EventHandler Click;
        internal void OnClick() { Click?.Invoke(this, EventArgs.Empty); }
    }
}
