// Stand-in for the phone (the device): starts the app as the phone does and lets a user tap, type and
// read the screen as text lines, one command a line. See README.md for the commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using StandIn;

namespace PhoneHost
{
    public static class Phone
    {
        private static PhoneApplicationFrame frame;
        private static bool closed;

        public static int Main(string[] args)
        {
            string data = args.Length > 1 && args[0] == "--data" ? args[1] : "phone-data";
            Run(Console.In, Console.Out, data);
            return 0;
        }

        // Starts the app in the given assembly (CloudTaobao by default) and runs the commands from input
        // until it ends or the input does.
        public static void Run(TextReader input, TextWriter output, string dataFolder, string appAssembly = "CloudTaobao")
        {
            Device.In = input;
            Device.Out = output;
            Device.DataFolder = dataFolder;
            Device.Reset();
            closed = false;
            Assembly assembly = Assembly.Load(appAssembly);
            try
            {
                Device.Run(() =>
                {
                    XNamespace x = "http://schemas.microsoft.com/winfx/2006/xaml";
                    string appClass = (string)Resource(assembly, "App.xaml").Attribute(x + "Class");
                    var app = (Application)Activator.CreateInstance(assembly.GetType(appClass));
                    frame = (PhoneApplicationFrame)app.RootVisual;
                    string start = (string)Resource(assembly, "WMAppManifest.xml").Descendants("DefaultTask").First().Attribute("NavigationPage");
                    frame.Navigate(new Uri("/" + start, UriKind.Relative));
                });
                Device.Pump();
                string line;
                while ((line = input.ReadLine()) != null)
                {
                    if (line.Trim() == "")
                        continue;
                    Device.Write("> " + line);
                    Device.Run(() => Command(line.Trim()));
                    if (closed)
                        return;
                    Device.Pump();
                }
            }
            catch (AppEndedException e)
            {
                Device.Write("[" + e.Message + "]");
            }
        }

        private static XElement Resource(Assembly assembly, string name)
        {
            using (Stream stream = assembly.GetManifestResourceStream(name))
                return XElement.Load(stream);
        }

        private static PhoneApplicationPage Page { get { return (PhoneApplicationPage)frame.Content; } }

        private static void Command(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3);
            string verb = words[0], target = words.Length > 1 ? words[1] : "";
            switch (verb)
            {
                case "show":
                    Show();
                    break;
                case "tap":
                    Tap(line.Substring(4).Trim());
                    break;
                case "type":
                    if (Page.FindName(target) is TextBox box)
                    {
                        // Emptying the box first makes each type command replace the text, where
                        // keys typed on a device add to what is already there.
                        box.Text = "";
                        box.Type(words.Length > 2 ? words[2] : "");
                    }
                    else
                        Device.Write("no text box " + target);
                    break;
                case "select":
                    if (Page.FindName(target) is Selector selector && words.Length > 2 && int.TryParse(words[2], out int index) && index < selector.Items.Count)
                        selector.SelectedIndex = index;
                    else
                        Device.Write("cannot select " + line.Substring(7));
                    break;
                case "back":
                    if (Page.BackKeyPress())
                        break;
                    if (!frame.CanGoBack)
                    {
                        // With no page to go back to, the command loop stops after this line, as
                        // the device ends the app when Back leaves its first page.
                        Device.Write("[the app closed]");
                        closed = true;
                        break;
                    }
                    frame.GoBack();
                    break;
                case "ok":
                case "cancel":
                    Device.Write("no message box is waiting");
                    break;
                default:
                    Device.Write("commands: show, tap X, type X TEXT, select X N, back, ok, cancel");
                    break;
            }
        }

        // Visible elements of the page, in order, the selected pivot or panorama item only.
        private static IEnumerable<object> Visible(object element)
        {
            if (element is UIElement ui && (ui.Visibility == Visibility.Collapsed || ui.Opacity <= 0))
                yield break;
            yield return element;
            IEnumerable<object> children = element is Pivot || element is Panorama
                ? new[] { ((Selector)element).SelectedItem }.Where(i => i != null) : Xaml.Children(element);
            foreach (object child in children)
                foreach (object e in Visible(child))
                    yield return e;
        }

        private static string Label(object o)
        {
            if (o is ContentControl c)
                return Label(c.Content);
            if (o is TextBlock t)
                return t.Text;
            if (o is FrameworkElement e)
                return string.Join(" ", Visible(e).OfType<TextBlock>().Select(b => b.Text).Where(s => s != ""));
            return o == null ? "" : o.ToString();
        }

        private static List<string> ItemLines(ItemsControl list)
        {
            var lines = new List<string>();
            foreach (object item in list.Items)
            {
                if (list.ItemTemplate == null)
                {
                    lines.Add(Label(item));
                    continue;
                }
                var content = (FrameworkElement)list.ItemTemplate.LoadContent();
                content.DataContext = item;
                Xaml.ApplyBindings(content);
                lines.Add(string.Join(" | ", Visible(content).SelectMany(Lines)));
            }
            return lines;
        }

        private static IEnumerable<string> Lines(object o)
        {
            switch (o)
            {
                case TextBlock t:
                    if (t.Text != "" && !InButton(t))
                        yield return t.Text;
                    break;
                case TextBox t:
                    yield return t.Name + ": [" + t.Text + "]";
                    break;
                case Button b:
                    yield return "[" + Label(b) + "]";
                    break;
                case CheckBox c:
                    yield return "[" + (c.IsChecked == true ? "x" : " ") + "] " + Label(c);
                    break;
                case Image i:
                    if (i.Source != null && i.Source.ToString() != "")
                        yield return "image: " + i.Source;
                    break;
                case ProgressBar _:
                    // Every progress bar is reported as loading, whatever its value or
                    // indeterminate state.
                    yield return "progress: loading";
                    break;
                case WebBrowser w:
                    yield return "browser: " + w.Source;
                    break;
                case ListPicker l:
                    yield return Label(l.Header) + ": " + Label(l.SelectedItem);
                    break;
                case Selector s when s is Pivot || s is Panorama:
                    yield return (s is Pivot ? "pivot: " : "panorama: ") + string.Join(" ", s.Items.Select((item, n) =>
                        n == s.SelectedIndex ? "[" + Label(Header(item)) + "]" : Label(Header(item))));
                    break;
                case ListBox l:
                    List<string> items = ItemLines(l);
                    yield return (l.Name ?? "list") + ": " + items.Count + " item(s)";
                    for (int n = 0; n < items.Count; n++)
                        yield return "  " + n + ": " + items[n];
                    break;
            }
        }

        private static bool InButton(FrameworkElement e)
        {
            for (FrameworkElement p = e.Parent; p != null; p = p.Parent)
                if (p is Button)
                    return true;
            return false;
        }

        private static object Header(object item)
        {
            return item is PivotItem p ? p.Header : item is PanoramaItem q ? q.Header : item;
        }

        private static void Show()
        {
            Xaml.ApplyBindings(Page);
            Device.Write("== " + Page.GetType().Name);
            foreach (string line in Visible(Page).SelectMany(Lines))
                Device.Write(line);
            if (Page.ApplicationBar != null && Page.ApplicationBar.IsVisible)
                Device.Write("appbar: " + string.Join(" ", Page.ApplicationBar.Buttons.Cast<ApplicationBarIconButton>().Select(b => "[" + b.Text + "]")));
        }

        // A control by its x:Name or its text: buttons, check boxes, app-bar buttons, pivot and panorama
        // headers, and list items (by the text their template shows).
        private static void Tap(string what)
        {
            Xaml.ApplyBindings(Page);
            object found = Page.FindName(what);
            List<object> visible = Visible(Page).ToList();
            if (found == null)
                found = visible.FirstOrDefault(e => (e is Button || e is CheckBox) && Label(e) == what)
                    ?? Page.ApplicationBar?.Buttons.Cast<ApplicationBarIconButton>().FirstOrDefault(b => b.Text == what)
                    ?? visible.OfType<Selector>().Where(s => s is Pivot || s is Panorama).SelectMany(s => s.Items).FirstOrDefault(i => Label(Header(i)) == what)
                    ?? visible.FirstOrDefault(e => (e is Button || e is CheckBox) && Label(e).Contains(what));
            if (found == null)
                foreach (ListBox list in visible.OfType<ListBox>())
                {
                    int index = ItemLines(list).FindIndex(l => l.Contains(what));
                    if (index >= 0)
                    {
                        list.SelectedIndex = index;
                        return;
                    }
                }
            switch (found)
            {
                case Button b:
                    // A tap calls OnClick directly, without the pointer press and release events
                    // that a touch on the device raises first.
                    b.OnClick();
                    break;
                case CheckBox c:
                    c.OnClick();
                    break;
                case ApplicationBarIconButton a:
                    a.OnClick();
                    break;
                case FrameworkElement item when item.Parent is Selector s:
                    s.SelectedItem = item;
                    break;
                default:
                    Device.Write("nothing to tap: " + what);
                    break;
            }
        }
    }
}
