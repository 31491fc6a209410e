// stand-in for the phone: what the phone itself does to the app (start, tombstone, close) and the user's
// gestures, for the start program and the tests; and the text rendering of the screen
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    public static class Device
    {
        static Assembly _app;
        static List<PhoneApplicationFrame.Entry> _tombstone;
        static IDictionary<string, object> _serviceState;

        public static PhoneApplicationFrame Frame => (PhoneApplicationFrame)Application.Current.GetType().GetProperty("RootFrame").GetValue(Application.Current);

        public static PhoneApplicationPage Page => (PhoneApplicationPage)Frame.Content;

        // launches the app on the first page its manifest names, and runs it until it is idle
        public static void Start(Assembly app)
        {
            _app = app;
            IsolatedStorageSettings.Forget();
            SynchronizationContext.SetSynchronizationContext(Dispatcher.UI);
            string page = (string)Xaml.Read(app, "WMAppManifest.xml").Descendants("DefaultTask").First().Attribute("NavigationPage");
            Create().Raise("Launching");
            Frame.Navigate(new Uri("/" + page, UriKind.Relative));
            Run();
        }

        static PhoneApplicationService Create()
        {
            Activator.CreateInstance(_app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
            return PhoneApplicationService.Current;
        }

        // runs the UI thread's queue until nothing is queued and no worker or agent still runs
        public static void Run()
        {
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (Dispatcher.UI.Queue.Count > 0 || Volatile.Read(ref Dispatcher.UI.Running) > 0)
            {
                if (Dispatcher.UI.Queue.TryTake(out Action work, 50))
                {
                    Application.Guard(work);
                }
                else if (DateTime.Now > deadline)
                {
                    throw new TimeoutException("the app did not become idle");
                }
            }
        }

        // the phone sends the app to the background and tombstones it: only the pages' State and the back stack stay
        public static void Deactivate()
        {
            PhoneApplicationFrame frame = Frame;
            frame.Current.Page.NavigatedFrom();
            PhoneApplicationService.Current.Raise("Deactivated");
            _serviceState = PhoneApplicationService.Current.State;
            _tombstone = frame.BackStack.Append(frame.Current)
                .Select(e => new PhoneApplicationFrame.Entry { Uri = e.Uri, State = e.Page?.State ?? e.State }).ToList();
        }

        // the user comes back: a new app instance gets new pages with the kept State
        public static void Activate()
        {
            PhoneApplicationService service = Create();
            service.State = _serviceState;
            service.Raise("Activated");
            PhoneApplicationFrame frame = Frame;
            frame.BackStack = _tombstone.Take(_tombstone.Count - 1).ToList();
            frame.Run(() => frame.Show(_tombstone.Last(), true));
            Run();
        }

        public static void Close()
        {
            PhoneApplicationService.Current.Raise("Closing");
        }

        // a new phone: no stored files or settings, nothing scheduled, a blank tile
        public static void Reset()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string file in store.GetFileNames("*"))
                {
                    store.DeleteFile(file);
                }
            }
            IsolatedStorageSettings.Forget();
            ScheduledActionService.Actions.Clear();
            ShellTile.Primary.Data = null;
            Popup.Open.Clear();
            FocusManager.Focused = null;
        }

        #region gestures

        public static void Do(Action gesture)
        {
            Application.Guard(gesture);
            Run();
        }

        // a tap on an app bar button or menu item, or on a context menu item
        public static void Click(object item)
        {
            Do(() =>
            {
                if (item is ApplicationBarMenuItem barItem && barItem.IsEnabled)
                {
                    barItem.RaiseClick();
                }
                else if (item is MenuItem menuItem && menuItem.IsEnabled)
                {
                    menuItem.RaiseClick();
                }
            });
        }

        // a key going down and up in the focused element
        public static void Press(UIElement element, Key key)
        {
            Do(() => element.RaiseKey(key, false));
            Do(() => element.RaiseKey(key, true));
        }

        // typing into a text box: it takes focus, its text changes and the last key comes up
        public static void Type(TextBox box, string text)
        {
            Do(() => box.Focus());
            Do(() => box.Text = text);
            Do(() => box.RaiseKey(Key.Unknown, true));
        }

        // tap and hold on a list's item opens its context menu, whose items are then loaded
        public static ContextMenu Hold(ListBox list, int index)
        {
            ContextMenu menu = Tree(list.Built[index]).OfType<DependencyObject>().Select(ContextMenuService.GetContextMenu).First(m => m != null);
            foreach (FrameworkElement item in menu.Items)
            {
                Do(item.RaiseLoaded);
            }
            return menu;
        }

        static IEnumerable<object> Tree(object element)
        {
            return new[] { element }.Concat(Children(element).SelectMany(Tree));
        }

        static IEnumerable<object> Children(object element)
        {
            switch (element)
            {
                case Panel panel: return panel.Children;
                case ContentControl control: return new[] { control.Content };
                case UserControl control: return new[] { control.Content };
                case Popup popup: return new[] { popup.Child };
                case Pivot pivot: return new[] { pivot.SelectedItem };
                case ItemsControl items: return items.Built;
                default: return new object[0];
            }
        }

        #endregion

        #region screen

        // the page's texts, pivot headers, each list's items as their template shows them, the app bar, an open popup, the tile
        public static string Render()
        {
            var screen = new StringBuilder();
            foreach (Popup popup in Popup.Open)
            {
                screen.AppendLine("[popup] " + Line(popup.Child));
            }
            Render(Frame.Content, screen);
            ApplicationBar bar = Page?.ApplicationBar;
            if (bar != null && bar.IsVisible)
            {
                screen.AppendLine("app bar: " + string.Join(" | ", bar.Buttons.Cast<ApplicationBarMenuItem>().Select(b => b.Text + (b.IsEnabled ? "" : " (disabled)"))));
                if (bar.MenuItems.Count > 0)
                {
                    screen.AppendLine("menu: " + string.Join(" | ", bar.MenuItems.Cast<ApplicationBarMenuItem>().Select(b => b.Text)));
                }
            }
            screen.AppendLine(Tile());
            return screen.ToString();
        }

        // the primary tile's count and back, as the start screen shows it
        public static string Tile()
        {
            StandardTileData tile = ShellTile.Primary.Data;
            return tile == null ? "tile: blank" : string.Format("tile: {0} | {1} | {2} | {3}", tile.Count, tile.BackTitle, tile.BackBackgroundImage, tile.BackContent.Replace("\n", " "));
        }

        static string Line(object element)
        {
            var texts = new StringBuilder();
            Render(element, texts);
            return texts.ToString().Trim().Replace(Environment.NewLine, " | ");
        }

        static void Render(object element, StringBuilder screen)
        {
            if (element is UIElement ui && ui.Visibility == Visibility.Collapsed)
            {
                return;
            }
            switch (element)
            {
                case TextBlock text:
                    screen.AppendLine(text.Text + (text.Foreground is SolidColorBrush brush ? " (" + brush.Color + ")" : ""));
                    return;
                case TextBox box:
                    screen.AppendLine("[" + box.Text + "]");
                    return;
                case ToggleSwitch toggle:
                    screen.AppendLine(toggle.Header + ": " + (toggle.IsChecked == true ? "On" : "Off"));
                    return;
                case ListPicker picker:
                    screen.AppendLine(picker.Header + ": " + picker.SelectedItem);
                    return;
                case DatePicker date:
                    screen.AppendLine(date.Header + ": " + date.Value?.ToShortDateString());
                    return;
                case TimePicker time:
                    screen.AppendLine(time.Header + ": " + time.Value?.ToShortTimeString());
                    return;
                case Pivot pivot:
                    screen.AppendLine(pivot.Title?.ToString());
                    screen.AppendLine(string.Join(" | ", pivot.Items.Cast<PivotItem>().Select(i => i == pivot.SelectedItem ? "[" + i.Header + "]" : i.Header)));
                    break;
                case ListBox list:
                    foreach (object item in list.Built)
                    {
                        screen.AppendLine("- " + Line(item));
                    }
                    return;
            }
            foreach (object child in Children(element))
            {
                Render(child, screen);
            }
        }

        #endregion
    }
}
