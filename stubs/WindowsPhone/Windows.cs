// stand-in for the phone: the Silverlight runtime's System.Windows types that the app calls
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Input;
using WindowsPhone;

namespace System.Windows
{
    public class Application
    {
        public static Application Current { get; private set; }

        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        // "/Assembly;component/File.xaml": builds the embedded XAML into the component
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            Xaml.Load(component, Xaml.Read(Assembly.Load(parts[0]), parts[1]));
        }

        // runs what a gesture, a navigation or the dispatcher starts; what it throws goes to UnhandledException
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
                Current?.UnhandledException?.Invoke(Current, args);
                if (!args.Handled)
                {
                    throw;
                }
            }
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    public class DependencyObject
    {
        public Threading.Dispatcher Dispatcher => Threading.Dispatcher.UI;
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;
        public event EventHandler<KeyEventArgs> KeyDown;
        public event EventHandler<KeyEventArgs> KeyUp;

        // focus moving raises LostFocus on the element that had it and GotFocus here
        public bool Focus()
        {
            var old = FocusManager.Focused;
            if (old != this)
            {
                FocusManager.Focused = this;
                Application.Guard(() => old?.LostFocus?.Invoke(old, new RoutedEventArgs()));
                Application.Guard(() => GotFocus?.Invoke(this, new RoutedEventArgs()));
            }
            return true;
        }

        internal void RaiseKey(Key key, bool up)
        {
            (up ? KeyUp : KeyDown)?.Invoke(this, new KeyEventArgs { Key = key });
        }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope;

        public string Name { get; set; }
        public object DataContext { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object found = null;
            NameScope?.TryGetValue(name, out found);
            return found;
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }

    // keeps its XAML; each item it is applied to gets elements of its own
    public class DataTemplate
    {
        internal XElement Markup;
        internal object Root;

        internal object Build(object item)
        {
            return Xaml.Build(Markup, Root, item, new Dictionary<string, object>());
        }
    }

    public enum MessageBoxButton
    {
        OK,
        OKCancel
    }

    public enum MessageBoxResult
    {
        None,
        OK,
        Cancel
    }

    // prints the box and reads the answer as a line from standard input: "ok" is OK, anything else Cancel
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            return Show(messageBoxText, "", MessageBoxButton.OK);
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[{0}] {1}", caption, messageBoxText);
            if (button == MessageBoxButton.OK)
            {
                Console.WriteLine("(ok)");
                return MessageBoxResult.OK;
            }
            Console.Write("(ok / cancel) > ");
            string answer = Console.In.ReadLine();
            Console.WriteLine(answer);
            return answer?.Trim() == "ok" ? MessageBoxResult.OK : MessageBoxResult.Cancel;
        }
    }
}

namespace System.Windows.Threading
{
    // the UI thread's queue; the host runs it, and BackgroundWorkers post their completion to it
    public class Dispatcher : SynchronizationContext
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        internal readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        internal int Running;

        /// <summary>
        /// Returns nothing, while Silverlight's Dispatcher.BeginInvoke returns a
        /// DispatcherOperation. Here the action is only added to Queue.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            Queue.Add(a);
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            BeginInvoke(() => d(state));
        }

        public override void OperationStarted()
        {
            Interlocked.Increment(ref Running);
        }

        public override void OperationCompleted()
        {
            Interlocked.Decrement(ref Running);
        }

        /// <summary>
        /// Hands back this same instance, where the base SynchronizationContext.CreateCopy makes a
        /// new context, so every copy shares Queue and Running.
        /// </summary>
        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}

namespace System.Windows.Media
{
    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }
    }

    public struct Color
    {
        internal string Name;

        /// <summary>
        /// Gives the color's name, such as "Black", where Silverlight's Color.ToString gives an
        /// "#AARRGGBB" hex string.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    public static class Colors
    {
        public static Color Black => new Color { Name = "Black" };
        public static Color Gray => new Color { Name = "Gray" };
    }
}

namespace System.Windows.Input
{
    public enum Key
    {
        Unknown,
        Enter
    }

    public class KeyEventArgs : RoutedEventArgs
    {
        public Key Key { get; internal set; }
    }

    public static class FocusManager
    {
        internal static UIElement Focused;

        public static object GetFocusedElement()
        {
            return Focused;
        }
    }
}

namespace System.Windows.Navigation
{
    /// <summary>
    /// Empty here, unlike Silverlight's NavigationEventArgs, which carries the Uri and Content of
    /// the page reached.
    /// </summary>
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
        public bool Handled { get; set; }
    }

    public sealed class NavigationService
    {
        internal Microsoft.Phone.Controls.PhoneApplicationFrame Frame;

        public bool Navigate(Uri source)
        {
            return Frame.Navigate(source);
        }

        public void GoBack()
        {
            Frame.GoBack();
        }
    }

    public sealed class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();

        internal NavigationContext(Uri uri)
        {
            string[] parts = uri.OriginalString.Split('?', 2);
            foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
            {
                string[] kv = pair.Split('=', 2);
                QueryString[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
            }
        }
    }
}
