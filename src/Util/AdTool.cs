/*
 * Requests an ad by putting a fixed set of parameters into a query string, sending it
 * asynchronously and reading the reply on the callback thread. A static counter and a start time
 * are shared by all instances. The first request sends the app name and version and records when
 * it began. Each later request instead sends how many requests have been made and the whole
 * seconds elapsed since the first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace CloudTaobao.Util{
    public class AdTool
    {

        /// <summary>
        /// Reused for every request: it is cleared and refilled at the start of getAdContent.
        /// </summary>
        private Dictionary<string, string> txtParams=new Dictionary<string, string>();

        private static int requestCount;
        private static int RequestCount
        {
            get
            {
                // Uses pre-increment, so the first read returns 1 and every read counts as a new
                // request.
                return ++requestCount;
            }
        }
        private static long startTime;

        /// <summary>
        /// 将Dictionary连接成String
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private string buildQuery(Dictionary<string, string> parameters)
        {
            // Appends key=value& for each entry, then drops the trailing '&': {pid=a, v=b} gives
            // "pid=a&v=b". Values are not URL-encoded, and an empty map would make Substring
            // throw.
            string result = "";
            foreach (KeyValuePair <string,string> kvp in parameters.ToList())
            {
                result += kvp.Key;
                result += "=";
                result += kvp.Value;
                result += "&";
            }
            result = result.Substring(0, result.Length - 1);
            return result;
        }
        /// <summary>
        /// 请求广告
        /// </summary>
        public void getAdContent()
        {
            // Checked before any state changes, so a failed check neither advances the counter nor
            // sends anything.
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                throw new NetException();
            }

            txtParams.Clear();
            txtParams.Add("pid", "YOUR_AD_PID");
            txtParams.Add("v", "YOUR_AD_CLIENT_KEY");
            txtParams.Add("sdk", "1");
            txtParams.Add("screen_width", "200");
            txtParams.Add("density", "1");
            // Milliseconds since the Unix epoch, sent as seconds with three decimal places: t =
            // 1234567 becomes "1234.567".
            long t = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
            txtParams.Add("t", (t / 1000)+"."+(t%1000).ToString("000"));
            txtParams.Add("so", "l");
           
            // RequestCount is read only once into reqs, because every read increments it.
            int reqs = RequestCount;
            if (reqs>1)
            {
                txtParams.Add("stats[reqs]",reqs+"");
                // Integer division gives whole seconds: 65432 ms after the first request sends 65.
                txtParams.Add("stats[time]", ((t-startTime) / 1000)+"");
            }
            else
            {
                startTime = t;
                txtParams.Add("app[name]", "CloudTaobao");
                txtParams.Add("app[version]", "12");
            }
           
            UriBuilder ub = new UriBuilder("http://m.tanx.com/a");
            ub.Query = buildQuery(txtParams);
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(ub.Uri);
            request.AllowAutoRedirect = true;
            request.ContentType = "application/x-www-form-urlencoded";
            request.UserAgent = "Mozilla/5.0 (Linux; U; Android 2.2;en) AppleWebKit/525.10+ (KHTML, like Gecko) " +
                                                       "Version/3.0.4 Mobile Safari/523.12.2 (TAOBAO-ANDROID-20101013)";
            request.Method = "POST";
            // The state object carries the request into handleGetAds, which needs it to call
            // EndGetResponse.
            UpdateState state = new UpdateState();
            state.AsyncRequest = request;
            request.BeginGetResponse(new AsyncCallback(handleGetAds), state);
        }

        /// <summary>
        /// 请求广告后处理
        /// </summary>
        /// <param name="asyncResult"></param>
        private void handleGetAds(IAsyncResult asyncResult)
        {
            try
            {
                // Extract the context from the asyncResult
                UpdateState stateInfo = (UpdateState)asyncResult.AsyncState;

                // Get the HttpWebRequest from the context
                HttpWebRequest request = stateInfo.AsyncRequest;

                // Obtains the response from the server
                Stream responStream = request.EndGetResponse(asyncResult).GetResponseStream();
                // The whole body is read with a single Read call into a buffer sized from the
                // stream's Length.
                byte[] temparr = new byte[responStream.Length];
                responStream.Read(temparr, 0, (int)responStream.Length);
                responStream.Close();
                string result = System.Text.Encoding.UTF8.GetString(temparr, 0, temparr.Length);
                result = result + "end";
     
            }
            catch (Exception ex)
            {
                // Any failure, whether from the network or from decoding, is caught here, so no
                // exception escapes the callback thread.
                string msg = ex.Message;
               
            }
         }
        
     }
}
