/*
 * Lets the user choose the results per page and whether pictures are shown. Opening shows the
 * saved values; the check button saves them and goes back.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using CloudTaobao.Util;

namespace CloudTaobao
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Maps the saved count to a list index; a saved value other than 10, 20 or 40 leaves the
        /// list on its XAML default, and the default 20 selects index 1.
        /// </summary>
        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            AppSettings settings = new AppSettings();
            if (settings.recordsNum == 10)
                this.recordsNum.SelectedIndex = 0;
            else if (settings.recordsNum == 20)
                this.recordsNum.SelectedIndex = 1;
            else if (settings.recordsNum == 40)
                this.recordsNum.SelectedIndex = 2;
            this.isShowPic.IsChecked = settings.isShowPic;
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            AppSettings settings = new AppSettings();
            // With no selection (-1) the default case leaves recordsNum unchanged.
            switch (this.recordsNum.SelectedIndex)
            {
                case 0:
                    settings.recordsNum = 10;
                    break;
                case 1:
                    settings.recordsNum = 20;
                    break;
                case 2:
                    settings.recordsNum = 40;
                    break;
                default:
                    break;
            }
            // IsChecked is a nullable bool, so an unset box saves as false.
            settings.isShowPic = this.isShowPic.IsChecked == true;
            // Both values are already saved by AppSettings at this point, so going back loses
            // nothing.
            this.NavigationService.GoBack();
        }
    }
}
