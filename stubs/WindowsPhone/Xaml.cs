// stand-in for the phone: reads the app's embedded XAML into the stand-in's objects
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;

namespace WindowsPhone
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives" };
        static readonly string[] ContentProperties = { "Children", "Items", "Buttons", "Content", "Child" };

        internal static XElement Read(Assembly assembly, string file)
        {
            Stream stream = assembly.GetManifestResourceStream(file);
            if (stream == null)
            {
                throw new InvalidOperationException(string.Format("No XAML was found at the location '/{0}'.", file));
            }
            using (stream)
            {
                return XElement.Load(stream);
            }
        }

        internal static void Load(object root, XElement markup)
        {
            var names = new Dictionary<string, object>();
            Fill(root, markup, root, null, names);
        }

        // one element and what it holds; events go to the root's methods, bindings to the data context
        internal static object Build(XElement markup, object root, object dataContext, Dictionary<string, object> names)
        {
            if (markup.Name.LocalName == "DataTemplate")
            {
                return new DataTemplate { Markup = markup.Elements().First(), Root = root };
            }
            Type type = TypeOf(markup.Name);
            if (type == null)
            {
                throw new InvalidOperationException("unknown element " + markup.Name.LocalName);
            }
            object element = Activator.CreateInstance(type);
            Fill(element, markup, root, dataContext, names);
            return element;
        }

        static Type TypeOf(XName name)
        {
            string ns = name.NamespaceName;
            var spaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            return spaces.SelectMany(space => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(space + "." + name.LocalName)))
                         .FirstOrDefault(t => t != null);
        }

        static void Fill(object element, XElement markup, object root, object dataContext, Dictionary<string, object> names)
        {
            if (element is FrameworkElement frameworkElement)
            {
                frameworkElement.NameScope = names;
                frameworkElement.DataContext = dataContext;
            }
            foreach (XAttribute attribute in markup.Attributes())
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name == X + "Name")
                {
                    names[attribute.Value] = element;
                    name = "Name";
                }
                else if (attribute.IsNamespaceDeclaration || attribute.Name.Namespace != XNamespace.None || name.Contains('.'))
                {
                    // Attributes with a dot, such as Grid.Row, and prefixed ones other than x:Name
                    // are dropped, whereas Silverlight's XAML parser applies them.
                    continue;
                }
                EventInfo e = element.GetType().GetEvent(name);
                if (e != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (handler == null)
                    {
                        throw new InvalidOperationException(string.Format("{0} has no method {1} for {2}", root.GetType(), attribute.Value, name));
                    }
                    e.AddEventHandler(element, Delegate.CreateDelegate(e.EventHandlerType, root, handler));
                    continue;
                }
                PropertyInfo property = element.GetType().GetProperty(name);
                // An unknown property or a text that does not convert is skipped without error,
                // where Silverlight's parser throws a XamlParseException.
                if (property != null && property.CanWrite && TryValue(attribute.Value, property.PropertyType, root, dataContext, out object value))
                {
                    property.SetValue(element, value);
                }
            }
            foreach (XElement child in markup.Elements())
            {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(element, Build(child, root, dataContext, names));
                    continue;
                }
                PropertyInfo property = element.GetType().GetProperty(name.Substring(dot + 1));
                MethodInfo attached = TypeOf(XName.Get(name.Substring(0, dot), child.Name.NamespaceName))?.GetMethod("Set" + name.Substring(dot + 1));
                foreach (XElement item in property != null || attached != null ? child.Elements() : Enumerable.Empty<XElement>())
                {
                    object value = Build(item, root, dataContext, names);
                    object current = property?.GetValue(element);
                    if (property == null)
                    {
                        attached.Invoke(null, new[] { element, value });
                    }
                    else if (current is IDictionary dictionary)
                    {
                        dictionary[(string)item.Attribute(X + "Key")] = value;
                    }
                    else if (current is IList list)
                    {
                        list.Add(value);
                    }
                    else
                    {
                        property.SetValue(element, value);
                    }
                }
            }
        }

        static void AddContent(object parent, object child)
        {
            PropertyInfo property = ContentProperties.Select(p => parent.GetType().GetProperty(p)).First(p => p != null);
            if (property.GetValue(parent) is IList list)
            {
                list.Add(child);
            }
            else
            {
                property.SetValue(parent, child);
            }
        }

        static bool TryValue(string text, Type type, object root, object dataContext, out object value)
        {
            value = null;
            if (text.StartsWith("{StaticResource "))
            {
                // Looks only in the root's and the application's Resources, not in the elements
                // between them. A missing or mismatched key leaves the property unset instead of
                // throwing, as Silverlight does.
                string key = text.Substring(16).TrimEnd('}').Trim();
                return ((root as FrameworkElement)?.Resources.TryGetValue(key, out value) == true
                        || Application.Current?.Resources.TryGetValue(key, out value) == true)
                       && type.IsInstanceOfType(value);
            }
            if (text.StartsWith("{Binding"))
            {
                // Copies a bare property of the data context once. Unlike a Silverlight Binding,
                // it does not follow later changes, and "Path=" or extra settings find no
                // property.
                string path = text.Substring(8).TrimEnd('}').Trim();
                value = path.Length == 0 ? dataContext : dataContext?.GetType().GetProperty(path)?.GetValue(dataContext);
                if (value == null || type.IsInstanceOfType(value))
                {
                    return true;
                }
                text = value.ToString();
            }
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            try
            {
                if (target == typeof(string) || target == typeof(object))
                {
                    value = text;
                }
                else if (target.IsEnum)
                {
                    value = Enum.Parse(target, text);
                }
                else if (target == typeof(Uri))
                {
                    value = new Uri(text, UriKind.RelativeOrAbsolute);
                }
                else if (target == typeof(Brush))
                {
                    // Keeps the text as a name, where Silverlight parses names and hex values into
                    // ARGB.
                    value = new SolidColorBrush { Color = new Color { Name = text } };
                }
                else
                {
                    value = Convert.ChangeType(text, target, CultureInfo.InvariantCulture);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
