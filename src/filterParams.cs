/*
 * Keeps the shopper's product search filters in the shared App.filterParams dictionary, so every
 * filterParams instance reads and writes the same values. The constructor makes sure all seven
 * keys exist before any property is used. Each property then reads or writes its own key directly.
 */
using System.Windows;

namespace CloudTaobao
{
    public class filterParams
    {

        App app = Application.Current as App;

        /// <summary>
        /// Every key is seeded, so the getters below never hit a missing key. Each key, existing or
        /// missing, is set to "no", except order_by, which is set to "popularity:desc". So every new
        /// instance sorts by popularity.
        /// </summary>
        public filterParams()
        {
            if (app.filterParams.ContainsKey("order_by"))
                app.filterParams["order_by"] = "popularity:desc";
            else
                app.filterParams.Add("order_by", "popularity:desc");
            

            if (app.filterParams.ContainsKey("is_prepay"))
            
                app.filterParams["is_prepay"] = "no";
            else
                app.filterParams.Add("is_prepay", "no");


            if (app.filterParams.ContainsKey("is_cod"))
                app.filterParams["is_cod"] = "no";
            else
                app.filterParams.Add("is_cod", "no");


            if (app.filterParams.ContainsKey("promoted_service"))
                app.filterParams["promoted_service"] = "no";
            else
                app.filterParams.Add("promoted_service", "no");


            if (app.filterParams.ContainsKey("stuff_status"))
                app.filterParams["stuff_status"] = "no";
            else
                app.filterParams.Add("stuff_status", "no");

            if (app.filterParams.ContainsKey("start_price"))
                app.filterParams["start_price"] = "no";
            else
                app.filterParams.Add("start_price", "no");

            if (app.filterParams.ContainsKey("end_price"))
                app.filterParams["end_price"] = "no";
            else
                app.filterParams.Add("end_price", "no");
                

        }

        /// <summary>
        /// Writing a property changes the app-wide dictionary, so the value is seen by every other
        /// filterParams instance and by any other code that reads App.filterParams.
        /// </summary>
        public string order_by
        {
            get { return app.filterParams["order_by"]; }
            set { app.filterParams["order_by"] = value; }
        }

        public string is_prepay
        {
            get { return app.filterParams["is_prepay"]; }
            set { app.filterParams["is_prepay"] = value; }
        }

        public string is_cod
        {
            get { return app.filterParams["is_cod"]; }
            set { app.filterParams["is_cod"] = value; }
        }

        public string promoted_service
        {
            get { return app.filterParams["promoted_service"]; }
            set { app.filterParams["promoted_service"] = value; }
        }

        public string stuff_status
        {
            get { return app.filterParams["stuff_status"]; }
            set { app.filterParams["stuff_status"] = value; }
        }

        public string start_price
        {
            get { return app.filterParams["start_price"]; }
            set { app.filterParams["start_price"] = value; }
        }

        public string end_price
        {
            get { return app.filterParams["end_price"]; }
            set { app.filterParams["end_price"] = value; }
        }

    }
}
