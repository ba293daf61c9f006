/*
 * Passes an asynchronous web request, and optionally its response, to callbacks.
 */
using System.Net;

namespace CloudTaobao.Util
{
    public class UpdateState
    {
        public HttpWebRequest AsyncRequest { get; set; }
        public HttpWebResponse AsyncResponse { get; set; }
    }
}
