// Stand-in for the phone SDK's System.Windows core (Silverlight for Windows Phone): the element tree,
// the application object, the dispatcher, message boxes, navigation arguments and key input.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using StandIn;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { OK, Cancel }

    public struct Thickness
    {
        public double Left, Top, Right, Bottom;
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
    }

    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; }
    }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; }
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class DependencyObject { }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        /// <summary>
        /// UpdateLayout does nothing in this stub, while the SDK's method runs a measure and
        /// arrange pass before it returns.
        /// </summary>
        public void UpdateLayout() { }
    }

    internal interface IAddChild { void AddChild(object child); }

    public class FrameworkElement : UIElement, IAddChild
    {
        private object dataContext;
        internal Dictionary<string, object> NameScope;
        internal readonly Dictionary<string, string> Bindings = new Dictionary<string, string>();

        public string Name { get; set; }
        public Thickness Margin { get; set; }
        public FrameworkElement Parent { get; internal set; }
        public object DataContext
        {
            get { return dataContext ?? (Parent == null ? null : Parent.DataContext); }
            set { dataContext = value; }
        }
        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
                if (e.NameScope != null)
                    return e.NameScope.TryGetValue(name, out object found) ? found : null;
            return null;
        }

        internal virtual IEnumerable<object> LogicalChildren { get { return Enumerable.Empty<object>(); } }
        internal virtual void AddChild(object child) { throw new InvalidOperationException(GetType().Name + " takes no content"); }
        void IAddChild.AddChild(object child) { AddChild(child); }
        internal void RaiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
        internal void Adopt(object child) { if (child is FrameworkElement e) e.Parent = this; }
    }

    public class DataTemplate
    {
        internal Xml.Linq.XElement Content;
        internal object Component;
        public DependencyObject LoadContent() { return Xaml.LoadTemplate(this); }
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }

        public static void LoadComponent(object component, Uri resourceLocator) { Xaml.Load(component, resourceLocator); }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // This stub writes the message as a line of text to the device output instead of
            // showing a modal dialog.
            Device.Write("[message] " + (string.IsNullOrEmpty(caption) ? "" : caption + ": ") + messageBoxText
                + (button == MessageBoxButton.OKCancel ? " (ok/cancel)" : ""));
            if (button == MessageBoxButton.OK)
                return MessageBoxResult.OK;
            // For OKCancel the answer comes from Device.Answer rather than a tap, and OK alone
            // returns at once, where the SDK's call blocks until the box is dismissed.
            return Device.Answer() ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// This stub returns nothing and hands the action to Device.Post, where the SDK's
        /// BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a) { Device.Post(a); }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}

namespace System.Windows.Input
{
    public enum Key { Back, NumPad0, NumPad1, NumPad2, NumPad3, NumPad4, NumPad5, NumPad6, NumPad7, NumPad8, NumPad9, Unknown }

    public class KeyEventArgs : RoutedEventArgs
    {
        internal KeyEventArgs(Key key) { Key = key; }
        public Key Key { get; }
        public bool Handled { get; set; }
    }

    public enum InputScopeNameValue { TelephoneNumber }

    public class InputScopeName { public InputScopeNameValue NameValue { get; set; } }

    public class InputScope { public IList Names { get; } = new List<InputScopeName>(); }
}

namespace System.Windows.Ink
{
    // Named by the app's usings only.
    public class Stroke { }
}

namespace System.Windows.Documents
{
    // Named by the app's usings only.
    public class Run { }
}

namespace Microsoft.Phone.Info
{
    // Named by the app's usings only.
    public static class DeviceStatus { }
}
