/*
 * Sends a chat message to a seller through the mobile chat page. send pulls the session id out of
 * that page's HTML. If the page shows a verification code, send returns the code image's address.
 * Otherwise it posts the message at once and returns "". It returns null when the page holds no
 * session id or cannot be read, or there is no network. The fields carry the session, recipient,
 * message and item from send to sendMsg, so send must run first. sendMsg can be called again later
 * with the code the user typed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Top.Api.Util;
using System.Net.NetworkInformation;
using System.Windows;

namespace CloudTaobao.Util
{
    public class WangwangTool
    {
        private string sid = "";
        private string toUser = "";
        private string msg = "";
        private string itemId = "";

        /// <summary>
        /// Joins the pairs as key=value&amp;… and then drops the trailing "&amp;". Values are not
        /// escaped. An empty dictionary makes Substring(0, -1) throw.
        /// </summary>
        private string buildQuery(Dictionary<string, string> parameters)
        {
            string result = "";
            foreach (var p in parameters)
            {
                result += p.Key;
                result += "=";
                result += p.Value;
                result += "&";
            }

            result = result.Substring(0, result.Length - 1);
            return result;
        }

        public string send(string html, string uid, string message, string item)
        {
            toUser = uid;
            msg = message;
            itemId = item;

            try
            {
                // The lowercase marker is tried first and the uppercase one second. If neither is
                // found there is no session, and the method returns null.
                int i = html.IndexOf("sid");
                if (i == -1)
                {
                    i = html.IndexOf("SID");   
                    if (i == -1)
                    {
                        return null;
                    }
                }
                    
                string str = html.Substring(i);
                i = str.IndexOf("\"");
                // The id starts four characters after the marker and runs to the next double
                // quote. For example, for sid=ab12" the quote is at index 8, which gives
                // Substring(4, 4) = "ab12".
                sid = str.Substring(4, i - 4);

                // The verification-code text is looked for only after the session id has been
                // read, so a later retry can still post with that sid.
                i = html.IndexOf("校验码");
                if (i != -1)
                {
                    // Only the 200 characters after the marker (fewer at the page's end) are searched.
                    // Substring(5, …) skips the five characters src=" to take the address up to its
                    // closing quote.
                    i = html.IndexOf("src=", i, Math.Min(200, html.Length - i));
                    if (i != -1)
                    {
                        str = html.Substring(i);
                        i = str.IndexOf("\"", 5);
                        return str.Substring(5, i - 5);
                    }
                    
                }
                sendMsg();
                return "";
            }
            catch (Exception)
            {
                return null;
            }
         }

        /// <summary>
        /// Throws NetException when no network is available. Otherwise it returns at once, and the
        /// post and the response both finish later on callbacks; a failed post shows a message.
        /// </summary>
        public void sendMsg(string validcode = "")
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                throw new NetException();
            }

            UriBuilder uri = new UriBuilder("http://wangwang.wap.taobao.com/ww/wap_ww_dialog.htm");
            uri.Query = "_input_charset=utf-8" + "&sid=" + sid;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(uri.Uri);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
                    
            request.BeginGetRequestStream((ar) =>
            {
                Stream postStream = request.EndGetRequestStream(ar);

                // 建立请求
                using (StreamWriter s = new StreamWriter(postStream))
                {
                    // The recipient is sent as Base64 of its UTF-8 bytes; it and the message are
                    // escaped. sid is sent both in the query string and as wapCheckId.
                    string data = "action=wap_ww_action" +
                        "&item_id=" + itemId + "&itemNumId=" + itemId + "&toUser=" + Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(toUser))) +
                        "&firstMsg=false" +
                        "&wwMsg=" + Uri.EscapeDataString(msg) +
                        "&checkCode=" + validcode +
                        "&wapCheckId=" + sid +
                        "&event_submit_do_send_message=%E5%8F%91%E6%B6%88%E6%81%AF";
                    s.Write(data);
                    s.Flush();
                    s.Close();
                }

                // 发送请求
                request.BeginGetResponse((a) =>
                {
                    try
                    {
                        WebResponse res = request.EndGetResponse(a);


                        Stream resStream = res.GetResponseStream();

                        using (StreamReader s = new StreamReader(resStream))
                        {
                            string data = s.ReadToEnd();
                            data += "end";
                        }
                    }
                    catch (Exception)
                    {
                        Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            MessageBox.Show("消息发送失败，请稍后再试");
                        });
                    }
                }, null);

            }, null);
        }


    }
}
