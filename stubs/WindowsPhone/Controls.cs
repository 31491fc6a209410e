// stand-in for the phone: Silverlight's controls and the Windows Phone Toolkit's, as the app's pages use them
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using WindowsPhone;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Foreground { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
    }

    public class TextChangedEventArgs : RoutedEventArgs
    {
    }

    public class TextBox : Control
    {
        string _text = "";

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public int SelectionStart { get; set; }

        public string Text
        {
            get { return _text; }
            set
            {
                if (_text != value)
                {
                    _text = value ?? "";
                    TextChanged?.Invoke(this, new TextChangedEventArgs());
                }
            }
        }
    }

    // holds its items, or one built element per item of ItemsSource through ItemTemplate
    public class ItemsControl : Control
    {
        IEnumerable _itemsSource;
        internal List<object> Built = new List<object>();

        public List<object> Items { get; } = new List<object>();
        public DataTemplate ItemTemplate { get; set; }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            // Setting the source clears any items added directly and builds the templates only at
            // this moment, so an ItemTemplate set afterwards or later changes to the collection
            // are not picked up; Silverlight instead throws when Items is not empty and follows
            // collection-change notifications.
            set
            {
                _itemsSource = value;
                Items.Clear();
                Items.AddRange(value?.Cast<object>() ?? new object[0]);
                Built = ItemTemplate == null ? new List<object>() : Items.Select(ItemTemplate.Build).ToList();
            }
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public class ListBox : Selector
    {
    }
}

namespace System.Windows.Controls.Primitives
{
    public class Selector : ItemsControl
    {
        int _selectedIndex = -1;

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get { return _selectedIndex < Items.Count ? _selectedIndex : -1; }
            // Any value is stored without a check, and an index at or past the item count reads
            // back as -1; Silverlight instead throws ArgumentOutOfRangeException for an index
            // outside the items.
            set
            {
                if (_selectedIndex != value)
                {
                    _selectedIndex = value;
                    SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
                }
            }
        }

        public object SelectedItem
        {
            get { return SelectedIndex < 0 ? null : Items[SelectedIndex]; }
            set { SelectedIndex = Items.IndexOf(value); }
        }
    }

    public class Popup : FrameworkElement
    {
        internal static readonly List<Popup> Open = new List<Popup>();

        public UIElement Child { get; set; }

        public bool IsOpen
        {
            get { return Open.Contains(this); }
            set
            {
                Open.Remove(this);
                if (value)
                {
                    Open.Add(this);
                }
            }
        }
    }
}

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : UserControl
    {
        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public NavigationContext NavigationContext { get; internal set; }
        public NavigationService NavigationService { get; internal set; }
        public ApplicationBar ApplicationBar { get; set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo()
        {
            OnNavigatedTo(new NavigationEventArgs());
        }

        internal void NavigatedFrom()
        {
            OnNavigatedFrom(new NavigationEventArgs());
        }
    }

    // resolves a page by the x:Class of the app's embedded XAML; keeps the earlier pages for GoBack
    public class PhoneApplicationFrame : ContentControl
    {
        internal class Entry
        {
            public Uri Uri;
            public PhoneApplicationPage Page;
            public IDictionary<string, object> State;
        }

        internal Entry Current;
        internal List<Entry> BackStack = new List<Entry>();
        readonly Queue<Action> _pending = new Queue<Action>();
        bool _navigating;

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public Uri Source
        {
            get { return Current?.Uri; }
            set { Navigate(value); }
        }

        /// <summary>
        /// The new page is built and its OnNavigatedTo runs before this returns, and true comes
        /// back in every case, whereas on the phone navigation completes asynchronously.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Run(() => Show(new Entry { Uri = source }, true));
            return true;
        }

        public void GoBack()
        {
            Run(() =>
            {
                Entry previous = BackStack.Last();
                BackStack.Remove(previous);
                Show(previous, false);
            });
        }

        // a navigation asked for while one runs waits for it to finish
        internal void Run(Action navigation)
        {
            _pending.Enqueue(navigation);
            if (_navigating)
            {
                return;
            }
            _navigating = true;
            try
            {
                while (_pending.Count > 0)
                {
                    Application.Guard(_pending.Dequeue());
                }
            }
            finally
            {
                _navigating = false;
            }
        }

        internal void Show(Entry next, bool forward)
        {
            if (next.Page == null)
            {
                try
                {
                    var app = Application.Current.GetType().Assembly;
                    string file = next.Uri.OriginalString.Split('?')[0].TrimStart('/');
                    string type = (string)Xaml.Read(app, file).Attribute(Xaml.X + "Class");
                    next.Page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(type, true));
                }
                catch (Exception e)
                {
                    var args = new NavigationFailedEventArgs { Exception = e.InnerException ?? e };
                    NavigationFailed?.Invoke(this, args);
                    if (!args.Handled)
                    {
                        throw;
                    }
                    return;
                }
                next.Page.State = next.State ?? next.Page.State;
            }
            if (Current != null)
            {
                Current.Page.NavigatedFrom();
                if (forward)
                {
                    BackStack.Add(Current);
                }
            }
            Current = next;
            Content = next.Page;
            next.Page.NavigationContext = new NavigationContext(next.Uri);
            next.Page.NavigationService = new NavigationService { Frame = this };
            next.Page.NavigatedTo();
            Navigated?.Invoke(this, new NavigationEventArgs());
            next.Page.RaiseLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame
    {
    }

    // a pivot always shows one of its items, at first the first
    public class Pivot : Selector
    {
        public Pivot()
        {
            SelectedIndex = 0;
        }

        public object Title { get; set; }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class ListPicker : Selector
    {
        public object Header { get; set; }
    }

    public class DateTimeValueChangedEventArgs : EventArgs
    {
    }

    public class DateTimePickerBase : Control
    {
        DateTime? _value = DateTime.Now;

        public object Header { get; set; }
        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;

        public DateTime? Value
        {
            get { return _value; }
            set
            {
                if (_value != value)
                {
                    _value = value;
                    ValueChanged?.Invoke(this, new DateTimeValueChangedEventArgs());
                }
            }
        }
    }

    public class DatePicker : DateTimePickerBase
    {
    }

    public class TimePicker : DateTimePickerBase
    {
    }

    public class ToggleSwitch : ContentControl
    {
        bool? _isChecked = false;

        public object Header { get; set; }
        public event RoutedEventHandler Checked;
        public event RoutedEventHandler Unchecked;

        public bool? IsChecked
        {
            get { return _isChecked; }
            set
            {
                if (_isChecked != value)
                {
                    // A null value raises Unchecked here, whereas the toolkit's ToggleSwitch
                    // raises its Indeterminate event.
                    _isChecked = value;
                    (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
                }
            }
        }
    }

    public static class ContextMenuService
    {
        static readonly ConditionalWeakTable<DependencyObject, ContextMenu> _menus = new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            _menus.AddOrUpdate(element, value);
        }

        public static ContextMenu GetContextMenu(DependencyObject element)
        {
            _menus.TryGetValue(element, out ContextMenu menu);
            return menu;
        }
    }

    public class ContextMenu : ItemsControl
    {
    }

    public class MenuItem : Control
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }
}
