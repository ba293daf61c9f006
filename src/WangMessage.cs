/*
 * One chat message; direction "0" is sent by the signed-in user.
 */
namespace CloudTaobao
{
    public class WangMessage
    {
        public WangMessage()
        {
            this.direction = "";
            this.time = "";
            this.content = "";
        }

        public string direction { get; set; }
        public string time { get; set; }
        public string content { get; set; }
    }
}
