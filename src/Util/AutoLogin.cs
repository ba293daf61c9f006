/*
 * Signs in again from a saved token. autoLogin sends the token through LoginClient and raises
 * startLoadingEvent. The response callback parses the JSON reply into AutoLoginInfo and, unless
 * the first ret entry reports INVALID_TOKEN, copies nick, topsession and the token into a new
 * App.sessionInfo map. Every outcome, including exceptions, raises endLoadingEvent; only success
 * then also raises autoLoginFinishedEvent. Events and message boxes are queued on the UI
 * dispatcher because the response arrives on a background thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Net;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows.Threading;
using System.Security.Cryptography;

namespace CloudTaobao.Util
{
    public class AutoLogin
    {
        /// <summary>
        /// Keeps the token from the last autoLogin call so the response handler can store it;
        /// AutoLoginInfo has no field that would carry it back.
        /// </summary>
        private string tokenStatic = "";
        //登录信息
        public AutoLoginInfo auto = new AutoLoginInfo();
        /// <summary>
        /// 登录完成触发的事件
        /// </summary>
        public event AutoLoginFinishedEventHandler autoLoginFinishedEvent;
        /// <summary>
        /// 正在加载触发的事件
        /// </summary>
        public event StartLoadingEventHandler startLoadingEvent;
        /// <summary>
        /// 完成加载触发的事件
        /// </summary>
        public event EndLoadingEventHandler endLoadingEvent;
        /// <summary>
        /// 自动登录的代码
        /// </summary>
        /// <param name="token">send给服务器进行自动登录的参数</param>
        public void autoLogin(string token)
        {
            try
            {
                tokenStatic = token;
                LoginClient client = new LoginClient();
                client.addParameter("api", "com.taobao.client.sys.autologin");
                // The token is inserted into the JSON text as is, without escaping.
                client.addParameter("data", "{\"token\":\"" + token + "\"}");
                // Only the millisecond part of the current time, 0 to 999, is sent, not a full
                // timestamp.
                client.addParameter("t", DateTime.Now.Millisecond.ToString());
                client.sendRequest(new AsyncCallback(HandleAutoLoginResponse));
                // The loading event is queued on the UI thread after the request has already been
                // sent.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    //登录开始，加载对话框
                    startLoadingEvent(this, new StartLoadingEventArgs("正在自动登录"));
                });
            }
            catch (Exception ex)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    endLoadingEvent();
                    MessageBox.Show(ex.Message);
                });
            }
        }
       
        /// <summary>
        /// 处理服务器返回信息的代码
        /// </summary>
        /// <param name="asyncResult">服务器返回的对象</param>
        private void HandleAutoLoginResponse(IAsyncResult asyncResult)
        {
            try
            {
                // Extract the context from the asyncResult
                UpdateState stateInfo = (UpdateState)asyncResult.AsyncState;

                // Get the HttpWebRequest from the context
                HttpWebRequest request = stateInfo.AsyncRequest;

                // Obtains the response from the server
                stateInfo.AsyncResponse = (HttpWebResponse)request.EndGetResponse(asyncResult);

                Stream ReceiveStream = stateInfo.AsyncResponse.GetResponseStream();


                byte[] bytes = new byte[ReceiveStream.Length];
                ReceiveStream.Read(bytes, 0, bytes.Length);
                ReceiveStream.Close();

                MemoryStream stream1 = new MemoryStream(bytes);
                DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(AutoLoginInfo));
                auto = ser.ReadObject(stream1) as AutoLoginInfo;
                // ret entries take the form CODE::message, so Contains finds the code. An empty
                // ret list makes ElementAt throw, and a reply that fails to parse leaves auto
                // null; both cases end in the catch below.
                if (auto.ret.ElementAt(0).Contains("INVALID_TOKEN"))
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        endLoadingEvent();
                        MessageBox.Show("会话已经过期，请返回到主界面重新登录");
                    });
                    return;
                }
                AppSettings appsettings = new AppSettings();
                appsettings.nick = auto.data.nick;
                appsettings.token = tokenStatic;
                appsettings.top_session = auto.data.topsession;
                appsettings.valid = true;
                App app = (Application.Current as App);
                // The session map is replaced rather than updated, so keys from any earlier login
                // are dropped.
                app.sessionInfo = new Dictionary<string, string>();
                app.sessionInfo.Add("nick", auto.data.nick);
                app.sessionInfo.Add("top_session", auto.data.topsession);
                app.sessionInfo.Add("token", tokenStatic);
                
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {

                    // endLoadingEvent runs first, so loading has ended before the finished handler
                    // runs.
                    endLoadingEvent();
                    autoLoginFinishedEvent();
                });
            }
            catch (Exception)
            {
                // Any failure in reading or parsing the reply ends loading and shows a fixed
                // failure message.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    endLoadingEvent();
                    MessageBox.Show("自动登录失败");
                });
            }
        }
        
    }
    /// <summary>
    /// 用于自动登录所需要的信息
    /// </summary>
    public class AutoLoginInfo
    {
        /// <summary>
        /// Starts every field as non-null, with an empty ret list and a new data object.
        /// </summary>
        public AutoLoginInfo()
        {
            this.api = "";
            this.v = "";
            this.ret = new List<string>();
            this.data = new autoLoginDateInfo();
        }
        /// <summary>
        /// 保存生成的字符串所对应的api名字
        /// 如"com.taobao.client.sys.autologin"
        /// </summary>
        public string api;
        //保存Api版本号
        public string v;
        //保存返回的信息"ret"
        //如 ret[0] = "SUCCESS::执行成功"
        //   ret[0] = "INVALID_TOKEN::身份认证失败"
        public List<string> ret;
        /// <summary>
        /// Holds the data part of the reply; HandleAutoLoginResponse reads only its topsession and
        /// nick.
        /// </summary>
        public autoLoginDateInfo data;

    }
    /// <summary>
    /// 存储返回信息的data部分
    /// </summary>
    public class autoLoginDateInfo
    {
        /// <summary>
        /// DataContractJsonSerializer matches these field names to the keys of the reply's data
        /// object; each field starts empty.
        /// </summary>
        public autoLoginDateInfo()
        {
            this.topsession = "";
            this.sid = "";
            this.logintime = "";
            this.ecode = "";
            this.nick = "";
        }
        public string topsession;
        public string sid;
        public string logintime;
        public string ecode;
        public string nick;
    }

}
