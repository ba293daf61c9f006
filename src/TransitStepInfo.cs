/*
 * One shipment tracking step: a time, a description and a colour name. The text starts empty and
 * the colour defaults to LightYellow.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace CloudTaobao
{
    public class TransitStepInfo
    {
        public string status_time { get; set; }

        public string status_desc { get; set; }

        public string color { get; set; }

        public TransitStepInfo()
        {
            status_time = "";
            status_desc = "";
            color = "LightYellow";
        }
    }
}
