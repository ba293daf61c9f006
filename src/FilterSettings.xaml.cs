/*
 * Edits the shared search filter kept in the application's filterParams map. When the page loads,
 * each stored string is turned into a list index or box text for its control. When the app-bar
 * button is clicked, the controls are read back, the matching strings are written, and the page
 * navigates back. The string "no" marks a filter as off. The value-to-index tables in the two
 * handlers must stay in the same order as each other and as the list items in the page markup, or
 * a saved choice reloads as a different one.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace CloudTaobao
{
    public partial class FilterSettings : PhoneApplicationPage
    {
        /// <summary>
        /// Writes go to the application object itself, not to a copy owned by the page, so they
        /// remain after this page closes.
        /// </summary>
        private App app = (Application.Current as App);
        public FilterSettings()
        {
            InitializeComponent();
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            // A stored value that matches none of these strings leaves the list at whatever index
            // the markup set.
            if (app.filterParams["order_by"].Equals("popularity:desc"))
                this.orderBy.SelectedIndex = 0;
            else if (app.filterParams["order_by"].Equals("price:asc"))
                this.orderBy.SelectedIndex = 1;
            else if (app.filterParams["order_by"].Equals("seller_credit:desc"))
                this.orderBy.SelectedIndex = 2;
            else if (app.filterParams["order_by"].Equals("volume:desc"))
                this.orderBy.SelectedIndex = 3;
            else if (app.filterParams["order_by"].Equals("delist_time:desc"))
                this.orderBy.SelectedIndex = 4;

            // The off choice is stored as "no" rather than "false", for both this option and
            // is_cod.
            if (app.filterParams["is_prepay"].Equals("true"))
                this.isPrepay.SelectedIndex = 0;
            else if (app.filterParams["is_prepay"].Equals("no"))
                this.isPrepay.SelectedIndex = 1;

            if (app.filterParams["is_cod"].Equals("true"))
                this.isCod.SelectedIndex = 0;
            else if (app.filterParams["is_cod"].Equals("no"))
                this.isCod.SelectedIndex = 1;

            // promoted_service holds codes "2" and "4" at indexes 0 and 1, with "no" last.
            if (app.filterParams["promoted_service"].Equals("2"))
                this.promotedService.SelectedIndex = 0;
            else if (app.filterParams["promoted_service"].Equals("4"))
                this.promotedService.SelectedIndex = 1;
            else if (app.filterParams["promoted_service"].Equals("no"))
                this.promotedService.SelectedIndex = 2;

            if (app.filterParams["stuff_status"].Equals("new"))
                this.stuffStatus.SelectedIndex = 0;
            else if (app.filterParams["stuff_status"].Equals("second"))
                this.stuffStatus.SelectedIndex = 1;
            else if (app.filterParams["stuff_status"].Equals("unused"))
                this.stuffStatus.SelectedIndex = 2;
            else if (app.filterParams["stuff_status"].Equals("no"))
                this.stuffStatus.SelectedIndex = 3;

            // "no" is shown as an empty box; any other stored value, numeric or not, is shown
            // exactly as stored.
            if (app.filterParams["start_price"].Equals("no"))
                this.startPrice.Text = "";
            else
                this.startPrice.Text = app.filterParams["start_price"];

            if (app.filterParams["end_price"].Equals("no"))
                this.endPrice.Text = "";
            else
                this.endPrice.Text = app.filterParams["end_price"];
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            // An index of −1, meaning nothing is selected, falls to default and keeps the previous
            // value.
            switch (this.orderBy.SelectedIndex)
            {
                case 0:
                    app.filterParams["order_by"] = "popularity:desc";
                    break;
                case 1:
                    app.filterParams["order_by"] = "price:asc";
                    break;
                case 2:
                    app.filterParams["order_by"] = "seller_credit:desc";
                    break;
                case 3:
                    app.filterParams["order_by"] = "volume:desc";
                    break;
                case 4:
                    app.filterParams["order_by"] = "delist_time:desc";
                    break;
                default:
                    break;
            }
            switch (this.isPrepay.SelectedIndex)
            {
                case 0:
                    app.filterParams["is_prepay"] = "true";
                    break;
                case 1:
                    app.filterParams["is_prepay"] = "no";
                    break;
                default:
                    break;
            }
            switch (this.isCod.SelectedIndex)
            {
                case 0:
                    app.filterParams["is_cod"] = "true";
                    break;
                case 1:
                    app.filterParams["is_cod"] = "no";
                    break;
                default:
                    break;
            }
            // With no default branch, an index outside 0–2 also leaves the stored value untouched;
            // the stuffStatus switch below behaves the same way.
            switch (this.promotedService.SelectedIndex)
            {
                case 0:
                    app.filterParams["promoted_service"] = "2";
                    break;
                case 1:
                    app.filterParams["promoted_service"] = "4";
                    break;
                case 2:
                    app.filterParams["promoted_service"] = "no";
                    break;
            }
            switch (this.stuffStatus.SelectedIndex)
            {
                case 0:
                    app.filterParams["stuff_status"] = "new";
                    break;
                case 1:
                    app.filterParams["stuff_status"] = "second";
                    break;
                case 2:
                    app.filterParams["stuff_status"] = "unused";
                    break;
                case 3:
                    app.filterParams["stuff_status"] = "no";
                    break;
            }
            // An empty box is stored as "no". The text is not checked for being a number here, so
            // whatever the box holds is saved.
            if (this.startPrice.Text == "")
                app.filterParams["start_price"] = "no";
            else
                app.filterParams["start_price"] = this.startPrice.Text;
            if (this.endPrice.Text == "")
                app.filterParams["end_price"] = "no";
            else
                app.filterParams["end_price"] = this.endPrice.Text;
            // Navigation back happens only after every key has been written.
            this.NavigationService.GoBack();
        }
    }
}
