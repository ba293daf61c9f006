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
        /// <summary>
        /// The sizes offered, in the order of the picker's items.
        /// </summary>
        private static readonly int[] sizes = { 10, 20, 40 };

        public Settings()
        {
            InitializeComponent();
        }

        private void LayoutRoot_Loaded(object sender, RoutedEventArgs e)
        {
            AppSettings settings = new AppSettings();
            // A saved size that is not offered shows the default, 20.
            int i = Array.IndexOf(sizes, settings.recordsNum);
            this.recordsNum.SelectedIndex = i < 0 ? 1 : i;
            this.isShowPic.IsChecked = settings.isShowPic;
        }

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            AppSettings settings = new AppSettings();
            if (this.recordsNum.SelectedIndex >= 0)
                settings.recordsNum = sizes[this.recordsNum.SelectedIndex];
            settings.isShowPic = this.isShowPic.IsChecked == true;
            this.NavigationService.GoBack();
        }
    }
}
