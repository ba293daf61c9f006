/*
 * An item from the open API: a search result, a recommended item (its click_url in wap_detail_url)
 * or an item's details.
 */
namespace CloudTaobao
{
    public class Item
    {
        /// <summary>
        /// Every string property starts as "" and location as a new Location, so a field the API
        /// response leaves out reads as empty text rather than null; ItemPage puts
        /// it.location.state, it.wap_desc and the fee fields straight into text blocks without null
        /// checks.
        /// </summary>
        public Item()
        {
            this.num_iid = "";
            this.title = "";
            this.nick = "";
            this.pic_url = "";
            this.cid = "";
            this.price = "";
            this.volume = "";
            this.is_prepay = "";
            this.promoted_service = "";
            this.post_fee = "";
            this.score = "";
            this.wap_detail_url = "";
            this.type = "";
            this.num = "";
            this.stuff_status = "";
            this.express_fee = "";
            this.ems_fee = "";
            this.freight_payer = "";
            this.location = new Location();
            this.wap_desc = "";
        }

        public string num_iid { get; set; }
        public string title { get; set; }
        public string nick { get; set; }
        public string pic_url { get; set; }
        public string cid { get; set; }
        /// <summary>
        /// Prices and counts such as price, volume and num are kept as the text the API sent, so
        /// sorting or adding them needs a parse first; an empty string is only the constructor's
        /// default.
        /// </summary>
        public string price { get; set; }
        public string volume { get; set; }
        public string is_prepay { get; set; }
        public string promoted_service { get; set; }
        public string post_fee { get; set; }
        public string score { get; set; }
        /// <summary>
        /// ItemPage copies this value into its detailUrl and passes it as targetUrl to the browser
        /// page.
        /// </summary>
        public string wap_detail_url { get; set; }
        public string type { get; set; }
        public string num { get; set; }
        public string stuff_status { get; set; }
        public string express_fee { get; set; }
        public string ems_fee { get; set; }
        public string freight_payer { get; set; }
        public Location location { get; set; }
        public string wap_desc { get; set; }
    }
}
