/*
 * Address holder with city, state and zip as strings; the constructor sets each one to empty, so a
 * new instance never returns null for them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CloudTaobao
{
    public class Location
    {
        public Location()
        {
            this.city = "";
            this.state = "";
            this.zip = "";
        }

        public string city
        {
            get; set;
        }
        public string state
        {
            get; set;
        }
        public string zip
        {
            get; set;
        }
    }
}
