/*
 * Dialog offering two choices; each button only raises its matching event and leaves any
 * navigation to the subscribers.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace CloudTaobao
{
    public partial class GoToLoginDialog : UserControl
    {
        public event GotoMainPageEventHandler gotomainEvent;
        public event GotoLoginEventHandler gotologinEvent;

        public GoToLoginDialog()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
           
            // Raised with no arguments; a handler must be attached before this button is pressed.
            gotologinEvent.Invoke();
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            gotomainEvent.Invoke();
        }
    }
}
