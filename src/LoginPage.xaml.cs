/*
 * Runs a two-step login. When the page loads it asks the remote API for a login URL and shows that
 * URL in the embedded browser. Once the browser reaches the bind-result page, it exchanges the key
 * from the first response for a session. Both requests go through LoginClient with a callback, and
 * every UI change inside the callbacks goes through the dispatcher. The login field carries the
 * key from the first response into the second request, so the steps depend on that order. On
 * success the nick, token and top session are written to AppSettings and to the App's sessionInfo
 * dictionary, and the page navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using CloudTaobao.Util;
using System.Windows.Navigation;

namespace CloudTaobao
{
    public partial class LoginPage : PhoneApplicationPage
    {
        /// <summary>
        /// Filled by HandleLoginResponse; web_Navigated later reads login.data.key from it for the
        /// session request.
        /// </summary>
        public loginInfo login = new loginInfo();
        public SessionInfo session = new SessionInfo();
        public LoginPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Completes the login-URL request started in PhoneApplicationPage_Loaded. It recovers the
        /// UpdateState passed as the async state, reads the response body into memory, parses it as
        /// loginInfo and points the browser at data.url. Any exception here, including a null parse
        /// result or an empty ret list, ends in the generic failure message on the UI thread.
        /// </summary>
        private void HandleLoginResponse(IAsyncResult asyncResult)
        {
            try
            {
                //uses the userState parameter of the HttpWebRequest.BeginGetResponse method to get our state object back
                UpdateState state = (UpdateState)asyncResult.AsyncState;
                //we then need to retrieve the original request from the state object, and complete the async request
                HttpWebRequest request = state.AsyncRequest;
                //complete the request by getting the response
                state.AsyncResponse = (HttpWebResponse)request.EndGetResponse(asyncResult);

                Stream stream = state.AsyncResponse.GetResponseStream();
                byte[] buf = new byte[stream.Length];
                stream.Read(buf, 0, buf.Length);
                stream.Close();
                MemoryStream jsonstream = new MemoryStream(buf);

                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(loginInfo));
                login = json.ReadObject(jsonstream) as loginInfo;
                
                // Only the first ret entry is checked. A status containing NOT_FOUND_APP stops the
                // flow and leaves the browser unchanged.
                if (login.ret.ElementAt(0).Contains("NOT_FOUND_APP"))
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("获得登录Url失败:NOT_FOUND_APP");
                    });
                    return; 
                }

                // Setting web.Source has to happen on the UI thread. An empty or malformed url
                // makes the Uri constructor throw, and that is caught here because this lambda
                // runs after the outer try has already returned.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        web.Source = new Uri(login.data.url);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("获得登录Url失败，请稍后再试");
                    }
                }
                );
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("获得登录Url失败，请稍后再试");
                }); 
            }
        }

        /// <summary>
        /// Runs after every browser navigation and always hides the progress bar. Only the
        /// bind-result page starts the session request, using the key that HandleLoginResponse
        /// stored in login.
        /// </summary>
        private void web_Navigated(object sender, NavigationEventArgs e)
        {
            loading.IsIndeterminate = false;
            loading.Visibility = Visibility.Collapsed;
            if (e.Uri.AbsolutePath.Equals("/mtop/bind_app_result.htm"))
            {

                try
                {
                    LoginClient Client = new LoginClient();
                    Client.addParameter("api", "com.taobao.client.mtop.getUserSessionKey");
                    // The data parameter is a JSON object built by concatenation; for key abc it
                    // reads {"key":"abc","appkey":...}. The same key is also sent as its own
                    // parameter.
                    Client.addParameter("data", "{\"key\":\"" + login.data.key + "\",\"appkey\":\"" + "YOUR_APP_KEY" + "\"}");
                    Client.addParameter("key", login.data.key);
                    // t is the current local time in the current culture's default format.
                    Client.addParameter("t", DateTime.Now.ToString());
                    Client.sendRequest(new AsyncCallback(HandleGetSessionResponse));

                    // The progress bar is shown after sendRequest returns, and
                    // HandleGetSessionResponse hides it again.
                    loading.IsIndeterminate = true;
                    loading.Visibility = Visibility.Visible;
                }
                catch (Exception exp)
                {
                    MessageBox.Show(exp.Message);
                }
            }
        }

        /// <summary>
        /// Completes the session request. It hides the progress bar, parses the body as
        /// SessionInfo, and on success stores the session both in settings and in memory before
        /// returning to the previous page.
        /// </summary>
        private void HandleGetSessionResponse(IAsyncResult asyncResult)
        {
            try
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    loading.IsIndeterminate = false;
                    loading.Visibility = Visibility.Collapsed;
                });
                //uses the userState parameter of the HttpWebRequest.BeginGetResponse method to get our state object back
                UpdateState state = (UpdateState)asyncResult.AsyncState;
                //we then need to retrieve the original request from the state object, and complete the async request
                HttpWebRequest request = state.AsyncRequest;
                //complete the request by getting the response
                state.AsyncResponse = (HttpWebResponse)request.EndGetResponse(asyncResult);

                Stream stream = state.AsyncResponse.GetResponseStream();
                byte[] buf = new byte[stream.Length];
                stream.Read(buf, 0, buf.Length);
                stream.Close();
                MemoryStream jsonstream = new MemoryStream(buf);

                DataContractJsonSerializer json = new DataContractJsonSerializer(typeof(SessionInfo));
                session = json.ReadObject(jsonstream) as SessionInfo;
                
                // A first ret entry containing NOT_FOUND_USER aborts before anything is written,
                // so AppSettings and sessionInfo keep their prior values.
                if (session.ret.ElementAt(0).Contains("NOT_FOUND_USER"))
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        MessageBox.Show("登录失败:NOT_FOUND_USER");
                    });
                    return; 
                }

                // valid is the flag MainFunctionPage.OnNavigatedTo reads to choose between showing
                // the nick with the logout label and the login label.
                AppSettings isoSettings = new AppSettings();
                App app = Application.Current as App;
                isoSettings.nick = session.data.nick;
                isoSettings.token = session.data.token;
                isoSettings.top_session = session.data.topsession;
                isoSettings.valid = true;
                // A fresh dictionary replaces any earlier one, so repeated logins cannot fail on
                // duplicate keys in Add. MessagePage later reads its top_session and nick entries.
                app.sessionInfo = new Dictionary<string, string>();
                app.sessionInfo.Add("nick", isoSettings.nick);
                app.sessionInfo.Add("top_session", isoSettings.top_session);
                app.sessionInfo.Add("token", isoSettings.token);

                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        loading.IsIndeterminate = false;
                        loading.Visibility = Visibility.Collapsed;
                        // Returns to the page that opened LoginPage; any exception from the
                        // navigation is shown with its message.
                        this.NavigationService.GoBack();
                    }
                    catch (Exception exp)
                    {
                        MessageBox.Show("跳转到主界面错误:" + exp.Message);
                    }
                }
                );
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    MessageBox.Show("登录失败");
                });
            }
        }

        /// <summary>
        /// Starts the flow when the page loads. It requests the login URL from the getLoginUrl API
        /// with HandleLoginResponse as the callback. The indeterminate progress bar stays visible
        /// until the browser completes a navigation.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                LoginClient Client = new LoginClient();
                Client.addParameter("api", "com.taobao.wireless.mtop.getLoginUrl");
                Client.addParameter("data", "{\"appkey\":\"" + "YOUR_APP_KEY" + "\"}");
                Client.addParameter("t", DateTime.Now.ToString());
                Client.sendRequest(new AsyncCallback(HandleLoginResponse));

                loading.IsIndeterminate = true;
                loading.Visibility = Visibility.Visible;
            }
            catch (Exception exp)
            {
                MessageBox.Show(exp.Message);
            }
        }
    }

    /// <summary>
    /// Shape of the login-URL response. ret holds status strings, of which only the first is
    /// inspected, and data carries the key and the url.
    /// </summary>
    public class loginInfo
    {
        public String api;
        public String v;
        public List<string> ret;
        public loginDateInfo data;
        public loginInfo()
        {
            api = "";
            v = "";
            ret = new List<string>();
            data = new loginDateInfo();
        }
    }

    /// <summary>
    /// key is reused in the session request, and url is opened in the browser; an empty url makes
    /// the Uri constructor in HandleLoginResponse throw, which it catches.
    /// </summary>
    public class loginDateInfo
    {
        public string key;
        public string url;
        public loginDateInfo()
        {
            key = "";
            url = "";
        }
    }

    /// <summary>
    /// Same envelope as loginInfo, with data holding the session details returned by
    /// getUserSessionKey.
    /// </summary>
    public class SessionInfo
    {
        public String api;
        public String v;
        public List<string> ret;
        public sessionDateInfo data;
        public SessionInfo()
        {
            api = "";
            v = "";
            ret = new List<string>();
            data = new sessionDateInfo();
        }
    }

    /// <summary>
    /// HandleGetSessionResponse copies nick, token and topsession from here; topsession is stored
    /// under the key top_session.
    /// </summary>
    public class sessionDateInfo
    {
        public string topsession;
        public string sid;
        public string time;
        public string ecode;
        public string nick;
        public string token;
        public sessionDateInfo()
        {
            topsession = "";
            sid = "";
            time = "";
            ecode = "";
            nick = "";
            token = "";
        }
    }

}
