// Stand-in for the phone SDK's XAML loader (Application.LoadComponent): builds a view's element tree
// from the XAML embedded in the app, hooks its events, registers its names and keeps its bindings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace StandIn
{
    public static class Xaml
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlNs = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] presentationNamespaces = { "System.Windows.Controls", "System.Windows", "System.Windows.Media", "System.Windows.Media.Imaging" };

        internal static void Load(object component, Uri uri)
        {
            string path = uri.OriginalString;
            int at = path.IndexOf(";component/", StringComparison.Ordinal);
            path = at >= 0 ? path.Substring(at + ";component/".Length) : path.TrimStart('/');
            Assembly assembly = component.GetType().Assembly;
            string resource = assembly.GetManifestResourceNames().FirstOrDefault(n => n.Replace('\\', '/') == path)
                ?? throw new IOException("Cannot locate resource '" + path + "'.");
            XElement root;
            using (Stream stream = assembly.GetManifestResourceStream(resource))
                root = XElement.Load(stream);
            var scope = new Dictionary<string, object>();
            if (component is FrameworkElement element)
                element.NameScope = scope;
            Build(root, component, component, scope);
        }

        internal static DependencyObject LoadTemplate(DataTemplate template)
        {
            var scope = new Dictionary<string, object>();
            object content = Create(template.Content);
            if (content is FrameworkElement element)
                element.NameScope = scope;
            Build(template.Content, content, template.Component, scope);
            return (DependencyObject)content;
        }

        private static object Create(XElement e)
        {
            string ns = e.Name.NamespaceName, name = e.Name.LocalName;
            // Only these four CLR namespaces are searched for the default XAML namespace, so
            // controls in others the SDK maps to it, such as System.Windows.Shapes, are reported
            // as not found.
            IEnumerable<string> candidates = ns == Presentation ? presentationNamespaces.Select(n => n + "." + name)
                : ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] + "." + name } : new string[0];
            Type type = candidates.SelectMany(c => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(c))).FirstOrDefault(t => t != null)
                ?? throw new InvalidOperationException("The type '" + e.Name + "' was not found.");
            return Activator.CreateInstance(type);
        }

        private static void Build(XElement e, object target, object component, Dictionary<string, object> scope)
        {
            Type type = target.GetType();
            foreach (XAttribute a in e.Attributes())
            {
                string name = a.Name.LocalName;
                // Attached properties such as Grid.Row are skipped here, where the SDK's parser
                // applies them to the element.
                if (a.IsNamespaceDeclaration || name.Contains('.') || (a.Name.NamespaceName != "" && a.Name.NamespaceName != XamlNs))
                    continue;
                if (name == "Name" && (a.Name.NamespaceName == XamlNs || target is FrameworkElement))
                {
                    scope[a.Value] = target;
                    if (target is FrameworkElement named)
                        named.Name = a.Value;
                    continue;
                }
                if (a.Name.NamespaceName == XamlNs)
                    continue;
                EventInfo ev = type.GetEvent(name);
                if (ev != null)
                {
                    MethodInfo handler = component.GetType().GetMethod(a.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        ?? throw new InvalidOperationException(component.GetType().Name + " has no handler '" + a.Value + "' for " + type.Name + "." + name);
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, handler));
                    continue;
                }
                if (a.Value.StartsWith("{Binding"))
                {
                    // The binding is kept only as its path text and takes effect when
                    // ApplyBindings is called, not on change notification as an SDK binding would.
                    if (target is FrameworkElement bound)
                        bound.Bindings[name] = a.Value.Substring(8).Trim(' ', '}').Replace("Path=", "");
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                // Other markup extensions and unknown attributes are silently ignored, where the
                // SDK's parser would resolve the extension or report the attribute as a parse
                // error.
                if (a.Value.StartsWith("{") || property == null || !property.CanWrite)
                    continue;
                // A value that cannot be converted leaves the property unchanged instead of
                // failing the load.
                if (TryConvert(a.Value, property.PropertyType, out object value))
                    property.SetValue(target, value);
            }
            foreach (XElement child in e.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    PropertyInfo property = type.GetProperty(name.Substring(name.IndexOf('.') + 1));
                    XElement first = child.Elements().FirstOrDefault();
                    if (property == null || first == null)
                        continue;
                    if (property.PropertyType == typeof(DataTemplate))
                        property.SetValue(target, new DataTemplate { Content = first.Elements().First(), Component = component });
                    else
                        property.SetValue(target, BuildNew(first, component, scope));
                    continue;
                }
                ((IAddChild)target).AddChild(BuildNew(child, component, scope));
            }
            if (!e.HasElements && e.Value.Trim() != "" && target is IAddChild container)
                container.AddChild(e.Value.Trim());
        }

        private static object BuildNew(XElement e, object component, Dictionary<string, object> scope)
        {
            object created = Create(e);
            Build(e, created, component, scope);
            return created;
        }

        private static bool TryConvert(string text, Type type, out object value)
        {
            value = null;
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                value = text;
            else if (type == typeof(bool) && bool.TryParse(text, out bool b))
                value = b;
            else if (type == typeof(double) && double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double d))
                value = d;
            else if (type.IsEnum && Enum.TryParse(type, text, true, out object en))
                value = en;
            else if (type == typeof(ImageSource))
                value = new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            else if (type == typeof(Thickness))
            {
                double[] n = text.Split(',', ' ').Where(s => s != "").Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                value = n.Length == 1 ? new Thickness(n[0], n[0], n[0], n[0]) : n.Length == 2 ? new Thickness(n[0], n[1], n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            return value != null;
        }

        // Sets each bound property from its path read against the element's DataContext.
        public static void ApplyBindings(object element)
        {
            if (!(element is FrameworkElement fe))
                return;
            foreach (KeyValuePair<string, string> binding in fe.Bindings)
            {
                object value = fe.DataContext;
                foreach (string part in binding.Value.Split('.').Where(p => p != ""))
                    value = value == null ? null : (object)value.GetType().GetProperty(part)?.GetValue(value) ?? value.GetType().GetField(part)?.GetValue(value);
                PropertyInfo property = fe.GetType().GetProperty(binding.Key);
                if (property == null || !property.CanWrite)
                    continue;
                Type type = property.PropertyType;
                if (value == null || type.IsInstanceOfType(value))
                    property.SetValue(fe, value == null && type.IsValueType ? Activator.CreateInstance(type) : value);
                else if (TryConvert(Convert.ToString(value, CultureInfo.CurrentCulture), type, out object converted))
                    property.SetValue(fe, converted);
            }
            foreach (object child in Children(fe))
                ApplyBindings(child);
        }

        public static IEnumerable<object> Children(object element)
        {
            return element is FrameworkElement fe ? fe.LogicalChildren : Enumerable.Empty<object>();
        }

        // Loaded goes to the page and then to each element in it, every time the page is shown.
        internal static void RaiseLoaded(FrameworkElement element)
        {
            element.RaiseLoaded();
            foreach (FrameworkElement child in Children(element).OfType<FrameworkElement>().ToList())
                RaiseLoaded(child);
        }
    }
}
