/*
 * Calls the marketplace's mobile API (login URL, session key, auto-login). Callers add parameters
 * with addParameter and then call sendRequest once: a GET with the parameters, as given, in the
 * query string; no common fields and no sign. The response goes to the caller's callback through
 * an UpdateState that holds the request.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace CloudTaobao.Util
{
    public class LoginClient
    {
        const string serverUrl = "http://api.m.taobao.com/rest/api2.do";

        Dictionary<string, string> txtParams = new Dictionary<string, string>();

        public void addParameter(string key, string value)
        {
            if (key != null && !key.Equals(""))
            {
                txtParams.Add(key, value);
            }
        }

        private string buildQuery(Dictionary<string, string> parameters)
        {
            string result = "";
            foreach (var p in parameters)
            {
                result += p.Key + "=" + p.Value + "&";
            }
            return result.Substring(0, result.Length - 1);
        }

        public void sendRequest(AsyncCallback callback)
        {
            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                throw new NetException();
            }

            UriBuilder uri = new UriBuilder(serverUrl);
            uri.Query = buildQuery(txtParams);

            HttpWebRequest r = (HttpWebRequest)WebRequest.Create(uri.Uri);
            // 缓冲整个响应：LoginPage和AutoLogin要读响应流的Length
            r.AllowReadStreamBuffering = true;

            UpdateState param = new UpdateState();
            param.AsyncRequest = r;
            r.BeginGetResponse(callback, param);
        }
    }
}
