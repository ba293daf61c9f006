// Stand-in for the phone SDK's System.Windows.Controls: the controls the app's pages use, with their
// content, items, selection, clicks and key input.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        /// <summary>
        /// In this stub this always returns true. The SDK's Control.Focus returns false when the
        /// control cannot take focus, for instance when it is disabled or not in the visual tree.
        /// </summary>
        public bool Focus() { return true; }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        internal void RaiseKeyDown(KeyEventArgs e) { OnKeyDown(e); }
    }

    public class ContentControl : Control
    {
        private object content;
        public object Content
        {
            get { return content; }
            set { content = value; Adopt(value); }
        }
        internal override IEnumerable<object> LogicalChildren { get { return content is FrameworkElement ? new[] { content } : new object[0]; } }
        internal override void AddChild(object child) { Content = child; }
    }

    public class UserControl : ContentControl { }
    public class ScrollViewer : ContentControl { }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        internal void OnClick() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class CheckBox : ContentControl
    {
        public bool? IsChecked { get; set; } = false;
        /// <summary>
        /// In this stub a click only flips between checked and unchecked. No Click, Checked or
        /// Unchecked event is raised, and there is no three-state cycle through null, unlike the
        /// SDK's CheckBox.
        /// </summary>
        internal void OnClick() { IsChecked = IsChecked != true; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        internal override void AddChild(object child) { Text += child; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
        public InputScope InputScope { get; set; }

        // Each character goes through OnKeyDown first, as the phone's keypad sends it (digits as NumPad keys).
        internal void Type(string text)
        {
            foreach (char c in text)
            {
                Key key = c >= '0' && c <= '9' ? Key.NumPad0 + (c - '0') : Key.Unknown;
                var e = new KeyEventArgs(key);
                RaiseKeyDown(e);
                if (!e.Handled)
                    Text += c;
            }
        }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class UIElementCollection : Collection<UIElement>
    {
        private readonly FrameworkElement owner;
        internal UIElementCollection(FrameworkElement owner) { this.owner = owner; }
        protected override void InsertItem(int index, UIElement item) { owner.Adopt(item); base.InsertItem(index, item); }
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        internal override IEnumerable<object> LogicalChildren { get { return Children; } }
        internal override void AddChild(object child) { Children.Add((UIElement)child); }
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class Border : FrameworkElement
    {
        private UIElement child;
        public UIElement Child { get { return child; } set { child = value; Adopt(value); } }
        internal override IEnumerable<object> LogicalChildren { get { return child == null ? new object[0] : new object[] { child }; } }
        internal override void AddChild(object c) { Child = (UIElement)c; }
    }

    public sealed class ItemCollection : IEnumerable<object>
    {
        private readonly List<object> own = new List<object>();
        internal IEnumerable Source;
        private IEnumerable<object> All { get { return Source == null ? own : Source.Cast<object>(); } }
        public int Count { get { return All.Count(); } }
        public object this[int index] { get { return All.ElementAt(index); } }
        public int IndexOf(object item) { return All.ToList().IndexOf(item); }
        /// <summary>
        /// While ItemsSource is set, this stub adds the item to a hidden list and shows it only
        /// once the source is cleared. The SDK's ItemCollection throws InvalidOperationException in
        /// that case.
        /// </summary>
        public void Add(object item) { own.Add(item); }
        public IEnumerator<object> GetEnumerator() { return All.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ItemsControl : Control
    {
        private IEnumerable itemsSource;
        public ItemCollection Items { get; } = new ItemCollection();
        public DataTemplate ItemTemplate { get; set; }
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old)
                    old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                Items.Source = value;
                if (value is INotifyCollectionChanged now)
                    now.CollectionChanged += SourceChanged;
                OnItemsChanged();
            }
        }
        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) { OnItemsChanged(); }
        internal virtual void OnItemsChanged() { }
        internal override IEnumerable<object> LogicalChildren { get { return Items.OfType<FrameworkElement>(); } }
        internal override void AddChild(object child) { Items.Add(child); Adopt(child); OnItemsChanged(); }
    }

    /// <summary>
    /// This stub carries no AddedItems or RemovedItems, unlike the SDK's class. Handlers can learn
    /// the new selection only from the sender.
    /// </summary>
    public class SelectionChangedEventArgs : RoutedEventArgs { }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : Selector
    {
        /// <summary>
        /// Empty in this stub. The SDK's ListBox scrolls so that the item becomes visible.
        /// </summary>
        public void ScrollIntoView(object item) { }
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;
        // Pivot, Panorama and ListPicker always show one item; a ListBox starts with none selected.
        internal virtual bool SelectsFirst { get { return false; } }
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex || value < -1 || value >= Items.Count)
                    return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        internal override void OnItemsChanged()
        {
            // In this stub, any change to a ListBox's items clears its selection and raises
            // SelectionChanged. The SDK's ListBox keeps a selected item that is still in the list.
            if (SelectsFirst && selectedIndex == -1 && Items.Count > 0)
                selectedIndex = 0;
            else if (!SelectsFirst && selectedIndex != -1)
                SelectedIndex = -1;
        }
    }
}
