/*
 * Builds and signs calls to the marketplace's open API. Callers add method-specific parameters
 * with addParameter and then call sendRequest once. sendRequest adds the common fields, sorts all
 * parameters by key and signs them with the app secret. It then appends the sign and sends a GET
 * with the parameters in the query string. The response goes to the caller's callback through an
 * UpdateState that holds the request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Top.Api.Util;

namespace CloudTaobao.Util
{
    public class TOPClient
    {
        public const string APP_KEY = "app_key";
        public const string FORMAT = "format";
        public const string METHOD = "method";
        public const string TIMESTAMP = "timestamp";
        public const string VERSION = "v";
        public const string SIGN = "sign";
        public const string SIGN_METHOD = "sign_method";
        public const string PARTNER_ID = "partner_id";
        public const string SESSION = "session";
        public const string FORMAT_XML = "xml";
        public const string MD5 = "md5";
        public const string TTID = "ttid";

        const string serverUrl = "http://gw.api.taobao.com/router/rest";
        const string appKey = "YOUR_APP_KEY";
        const string appSecret = "YOUR_APP_SECRET";
        const string ttid = "YOUR_TTID";
        const string format = "xml";

        Dictionary<string, string> txtParams = new Dictionary<string, string>();

        /// <summary>
        /// Null or empty keys are skipped. A duplicate key throws from Dictionary.Add.
        /// </summary>
        public void addParameter(string key, string value)
        {
            if (key != null && !key.Equals(""))
            {
                txtParams.Add(key, value);
            }
        }

        public Dictionary<string, string> getSortedDictionary(Dictionary<string, string> origin)
        {
            // OrderBy uses the default string comparer. buildQuery writes entries in the order the
            // new dictionary enumerates them.
            return origin.OrderBy(entry => entry.Key).ToDictionary(x => x.Key, x => x.Value);
        }

        private string buildQuery(Dictionary<string, string> parameters)
        {
            string result = "";
            foreach (var p in parameters)
            {
                result += p.Key;
                result += "=";
                result += Uri.EscapeDataString(p.Value);
                result += "&";
            }

            result = result.Substring(0, result.Length - 1);
            return result;
        }

        public void sendRequest(AsyncCallback callback)
        {

            if (!System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                throw new NetException();
            }

            // These keys are added without a check. If a caller already added one of them, or
            // sendRequest runs twice on the same instance, Add throws.
            txtParams.Add(VERSION, "2.0");
            txtParams.Add(APP_KEY, appKey);
            txtParams.Add(FORMAT, format);
            txtParams.Add(SIGN_METHOD, MD5);
            txtParams.Add(TIMESTAMP, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            txtParams = getSortedDictionary(txtParams);

            // The sign is added only after sorting, so it is not part of the signed input.
            txtParams.Add(SIGN, TopUtils.SignTopRequest(txtParams, appSecret));

            UriBuilder uri = new UriBuilder(serverUrl);
            uri.Query = buildQuery(txtParams);

            HttpWebRequest r = (HttpWebRequest) WebRequest.Create(uri.Uri);

            UpdateState param = new UpdateState();
            param.AsyncRequest = r;

            // The callback receives param as AsyncState and can reach the request through
            // AsyncRequest to call EndGetResponse.
            r.BeginGetResponse(callback, param);

        }


    }

}
