// stand-in for the phone: the Windows Phone SDK's shell, scheduler, launchers, store licence and settings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml.Linq;
using WindowsPhone;

namespace Microsoft.Phone.Shell
{
    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }

        public IDictionary<string, object> State { get; internal set; } = new Dictionary<string, object>();
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public PhoneApplicationService()
        {
            Current = this;
        }

        internal void Raise(string lifetimeEvent)
        {
            switch (lifetimeEvent)
            {
                case "Launching": Launching?.Invoke(this, new LaunchingEventArgs()); break;
                case "Activated": Activated?.Invoke(this, new ActivatedEventArgs()); break;
                case "Deactivated": Deactivated?.Invoke(this, new DeactivatedEventArgs()); break;
                case "Closing": Closing?.Invoke(this, new ClosingEventArgs()); break;
            }
        }
    }

    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public List<object> Buttons { get; } = new List<object>();
        public List<object> MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void RaiseClick()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public abstract class ShellTileData
    {
    }

    public class StandardTileData : ShellTileData
    {
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    // the app's one primary tile; it keeps what it was last given so the screen can show it
    public sealed class ShellTile
    {
        internal static readonly ShellTile Primary = new ShellTile();
        internal StandardTileData Data;

        public static IEnumerable<ShellTile> ActiveTiles => new[] { Primary };

        /// <summary>
        /// Any data other than StandardTileData fails this cast with InvalidCastException, though
        /// the SDK's ShellTile.Update accepts any ShellTileData.
        /// </summary>
        public void Update(ShellTileData data)
        {
            Data = (StandardTileData)data;
        }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        public string Name { get; private set; }
        public DateTime BeginTime { get; set; } = DateTime.Now;

        protected ScheduledAction(string name)
        {
            Name = name;
        }
    }

    public sealed class Reminder : ScheduledAction
    {
        public string Title { get; set; }
        public string Content { get; set; }
        public Uri NavigationUri { get; set; }

        public Reminder(string name) : base(name)
        {
        }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        public string Description { get; set; }

        protected ScheduledTask(string name) : base(name)
        {
        }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name)
        {
        }
    }

    public abstract class ScheduledTaskAgent
    {
        internal int Done;

        protected abstract void OnInvoke(ScheduledTask task);

        protected void NotifyComplete()
        {
            if (Interlocked.Exchange(ref Done, 1) == 0)
            {
                Interlocked.Decrement(ref Dispatcher.UI.Running);
            }
        }

        internal void Run(ScheduledTask task)
        {
            try
            {
                OnInvoke(task);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("agent failed: " + e);
            }
            finally
            {
                NotifyComplete();
            }
        }
    }

    // what the phone has scheduled for this app
    public static class ScheduledActionService
    {
        internal static readonly List<ScheduledAction> Actions = new List<ScheduledAction>();

        public static void Add(ScheduledAction action)
        {
            lock (Actions)
            {
                if (Actions.Any(a => a.Name == action.Name))
                {
                    throw new InvalidOperationException("BNS Error: The action is already scheduled: " + action.Name);
                }
                if (action is Reminder && action.BeginTime <= DateTime.Now)
                {
                    throw new InvalidOperationException("BeginTime must be after the current time.");
                }
                Actions.Add(action);
            }
        }

        public static ScheduledAction Find(string name)
        {
            lock (Actions)
            {
                return Actions.FirstOrDefault(a => a.Name == name);
            }
        }

        public static void Remove(string name)
        {
            lock (Actions)
            {
                Actions.RemoveAll(a => a.Name == name);
            }
        }

        public static IEnumerable<T> GetActions<T>() where T : ScheduledAction
        {
            lock (Actions)
            {
                return Actions.OfType<T>().ToList();
            }
        }

        // runs the agent that the app's manifest names for the task, on its own thread
        public static void LaunchForTest(string name, TimeSpan delay)
        {
            XElement agent = Xaml.Read(Application.Current.GetType().Assembly, "WMAppManifest.xml")
                .Descendants("BackgroundServiceAgent").First(a => (string)a.Attribute("Name") == name);
            var task = (ScheduledTask)Find(name);
            var instance = (ScheduledTaskAgent)Activator.CreateInstance(Assembly.Load((string)agent.Attribute("Source")).GetType((string)agent.Attribute("Type"), true));
            Interlocked.Increment(ref Dispatcher.UI.Running);
            // The agent runs inside this process on a background thread after the delay, not in a
            // separate background process as on the phone.
            new Thread(() =>
            {
                Thread.Sleep(delay);
                instance.Run(task);
            }) { IsBackground = true }.Start();
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    // a launcher prints what the phone would open, with every field
    public abstract class PhoneTask
    {
        public void Show()
        {
            Console.WriteLine("-> " + GetType().Name);
            foreach (PropertyInfo property in GetType().GetProperties())
            {
                Console.WriteLine("   {0}: {1}", property.Name, property.GetValue(this));
            }
        }
    }

    public sealed class EmailComposeTask : PhoneTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public sealed class WebBrowserTask : PhoneTask
    {
        public Uri Uri { get; set; }
    }

    public sealed class MarketplaceDetailTask : PhoneTask
    {
    }

    public sealed class MarketplaceReviewTask : PhoneTask
    {
    }

    public sealed class MarketplaceSearchTask : PhoneTask
    {
        public string SearchTerms { get; set; }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // the store stand-in: this copy of the app is never paid for
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    // the app's settings, kept in a file of the app's isolated store
    public sealed class IsolatedStorageSettings
    {
        const string FILE_NAME = "__ApplicationSettings";
        static readonly DataContractSerializer Serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
        static IsolatedStorageSettings _applicationSettings;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings => _applicationSettings ??= new IsolatedStorageSettings();

        IsolatedStorageSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (store.FileExists(FILE_NAME))
                {
                    using (Stream stream = store.OpenFile(FILE_NAME, FileMode.Open))
                    {
                        _values = (Dictionary<string, object>)Serializer.ReadObject(stream);
                    }
                }
            }
        }

        public object this[string key]
        {
            get { return _values[key]; }
            set { _values[key] = value; }
        }

        public bool Contains(string key)
        {
            return _values.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            _values.Add(key, value);
        }

        public bool TryGetValue<T>(string key, out T value)
        {
            bool found = _values.TryGetValue(key, out object stored) && stored is T;
            value = found ? (T)stored : default(T);
            return found;
        }

        /// <summary>
        /// Only this call writes the file, and nothing here saves on closing or deactivation,
        /// whereas the phone also saves these settings when the app exits.
        /// </summary>
        public void Save()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.OpenFile(FILE_NAME, FileMode.Create))
            {
                Serializer.WriteObject(stream, _values);
            }
        }

        internal static void Forget()
        {
            _applicationSettings = null;
        }
    }
}
