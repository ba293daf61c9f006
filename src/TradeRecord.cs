/*
 * One bought trade; title is its first order's title.
 */
namespace CloudTaobao
{
    public class TradeRecord
    {
        /// <summary>
        /// Every field starts as "", so a value the response leaves out reads as empty text, never
        /// null.
        /// </summary>
        public TradeRecord()
        {
            this.tid = "";
            this.title = "";
            this.seller_nick = "";
            this.num_iid = "";
            this.status = "";
        }

        public string tid { get; set; }
        public string title { get; set; }
        public string seller_nick { get; set; }
        public string num_iid { get; set; }
        public string status { get; set; }
    }
}
