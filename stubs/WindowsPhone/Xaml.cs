// Stand-in of Silverlight's XAML parser and binding engine: Application.LoadComponent builds a
// component's elements from its embedded XAML, and bindings keep their targets in step.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Types come by XML namespace (clr-namespace:X is X; the default namespace is the stand-in's
    /// System.Windows namespaces), attributes are property values, markup extensions or handlers of
    /// the component, child elements go to property elements or the content property. Anything it
    /// cannot map is an error.
    /// </summary>
    internal class XamlLoader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "Microsoft.Phone.Controls" };

        private readonly object component;

        private XamlLoader(object component)
        {
            this.component = component;
        }

        internal static void Load(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString;
            path = path.Substring(path.IndexOf(";component/") + ";component/".Length);
            XElement root = ReadResource(component.GetType().Assembly, path);
            if (root == null)
                throw new InvalidOperationException("No XAML resource at " + resourceLocator);
            new XamlLoader(component).Fill(component, root);
        }

        /// <summary>The XAML that the assembly embeds under this path, or null.</summary>
        internal static XElement ReadResource(Assembly assembly, string path)
        {
            using (Stream stream = assembly.GetManifestResourceStream(path))
                return stream == null ? null : XDocument.Load(stream).Root;
        }

        /// <summary>Creates an instance whose constructor's exception comes out unwrapped.</summary>
        internal static object New(Type type)
        {
            return type.GetConstructor(Type.EmptyTypes).Invoke(BindingFlags.DoNotWrapExceptions, null, new object[0], null);
        }

        internal object Create(XElement element)
        {
            Type type = ResolveType(element.Name);
            if (type == typeof(DataTemplate))
                return new DataTemplate(this, element.Elements().Single());
            object o = New(type);
            Fill(o, element);
            return o;
        }

        private void Fill(object o, XElement element)
        {
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration || attribute.Name == X + "Class" || attribute.Name == X + "Key")
                    continue;
                SetMember(o, attribute.Name == X + "Name" ? "Name" : attribute.Name.LocalName, attribute.Value, null);
            }
            foreach (XElement child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    foreach (XElement value in child.Elements())
                        SetMember(o, name.Substring(name.IndexOf('.') + 1), Create(value), (string)value.Attribute(X + "Key"));
                }
                else
                {
                    ContentPropertyAttribute content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(o.GetType(), typeof(ContentPropertyAttribute));
                    if (content == null)
                        throw new InvalidOperationException("XAML: " + o.GetType().Name + " takes no content");
                    SetMember(o, content.Name, Create(child), null);
                }
            }
        }

        private void SetMember(object o, string name, object value, string key)
        {
            Type type = o.GetType();
            EventInfo e = type.GetEvent(name);
            if (e != null)
            {
                MethodInfo handler = component.GetType().GetMethod((string)value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (handler == null)
                    throw new InvalidOperationException("XAML: no handler " + value + " on " + component.GetType().Name);
                e.AddEventHandler(o, Delegate.CreateDelegate(e.EventHandlerType, component, handler));
                return;
            }
            PropertyInfo p = type.GetProperty(name);
            if (p == null)
                throw new InvalidOperationException("XAML: " + type.Name + " has no member " + name);
            string text = value as string;
            if (text != null && text.StartsWith("{"))
            {
                value = Markup(text);
                if (value is Binding)
                {
                    FrameworkElement target = (FrameworkElement)o;
                    target.Bindings.Add(new BindingExpression(target, p, (Binding)value, component as FrameworkElement));
                    return;
                }
            }
            else if (text != null)
            {
                value = FromString(text, p.PropertyType);
            }
            object current = p.GetValue(o);
            if (current is IDictionary)
                ((IDictionary)current).Add(key, value);
            else if (current is IList && !p.PropertyType.IsInstanceOfType(value))
                ((IList)current).Add(value);
            else
                p.SetValue(o, value);
        }

        /// <summary>{StaticResource Key} from the application's resources, or a {Binding …}.</summary>
        private object Markup(string text)
        {
            string[] parts = text.Substring(1, text.Length - 2).Split(new[] { ' ' }, 2);
            // Only the application's resources are searched here. Silverlight's StaticResource
            // looks first in the Resources of the element and its ancestors, and only then in the
            // application's.
            if (parts[0] == "StaticResource")
                return Application.Current.Resources[parts[1].Trim()];
            // Any other markup extension throws in this stub, where Silverlight also understands
            // others such as TemplateBinding.
            if (parts[0] != "Binding")
                throw new InvalidOperationException("XAML: unknown markup " + text);
            Binding binding = new Binding();
            foreach (string setting in parts.Skip(1).SelectMany(s => s.Split(',')))
            {
                string[] pair = setting.Split(new[] { '=' }, 2);
                if (pair.Length == 1)
                {
                    binding.Path = pair[0].Trim();
                    continue;
                }
                PropertyInfo p = typeof(Binding).GetProperty(pair[0].Trim());
                string value = pair[1].Trim();
                p.SetValue(binding, value.StartsWith("{") ? Markup(value) : FromString(value, p.PropertyType));
            }
            return binding;
        }

        private static object FromString(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text);
            if (type == typeof(Uri))
                return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(ImageSource))
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        private static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            // The assembly named after the semicolon is ignored and every loaded assembly is
            // searched, so a type in an assembly not yet loaded is not found. Silverlight takes
            // the type from the named assembly.
            string[] namespaces = ns.StartsWith("clr-namespace:") ? new[] { ns.Substring(14).Split(';')[0] } : DefaultNamespaces;
            foreach (string n in namespaces)
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(n + "." + name.LocalName);
                    if (type != null)
                        return type;
                }
            }
            throw new InvalidOperationException("XAML: unknown type " + name);
        }
    }

    /// <summary>
    /// Keeps one property of an element in step with its binding's source: the element's DataContext
    /// or a named element, along a dotted path whose steps follow INotifyPropertyChanged and
    /// dependency properties. A null on the way, or a source getter that throws, leaves the target
    /// unset. TwoWay writes the target's changes back to the source.
    /// </summary>
    internal class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly Binding binding;
        private readonly FrameworkElement scope;
        private readonly List<Action> unsubscribe = new List<Action>();
        private object leaf;
        private PropertyInfo leafProperty;
        private bool updating;

        internal BindingExpression(FrameworkElement target, PropertyInfo property, Binding binding, FrameworkElement scope)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
            this.scope = scope;
            target.ValueChanged += OnTargetChanged;
            Refresh();
        }

        internal void Refresh()
        {
            foreach (Action action in unsubscribe)
                action();
            unsubscribe.Clear();
            leafProperty = null;
            object value = binding.ElementName != null ? scope.FindName(binding.ElementName) : target.DataContext;
            foreach (string step in (binding.Path ?? "").Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (value == null)
                    return;
                Watch(value, step);
                PropertyInfo p = value.GetType().GetProperty(step);
                if (p == null)
                    return;
                leaf = value;
                leafProperty = p;
                try
                {
                    value = p.GetValue(value);
                }
                catch (TargetInvocationException)
                {
                    return;
                }
            }
            if (binding.Converter != null)
                value = binding.Converter.Convert(value, property.PropertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
            updating = true;
            try
            {
                // A registered property is set as the phone's binding sets it: past its CLR wrapper.
                FieldInfo field = target.GetType().GetField(property.Name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (field != null)
                    target.SetValue((DependencyProperty)field.GetValue(null), value);
                else
                    property.SetValue(target, value);
            }
            finally
            {
                updating = false;
            }
        }

        private void Watch(object source, string step)
        {
            INotifyPropertyChanged notifier = source as INotifyPropertyChanged;
            if (notifier != null)
            {
                PropertyChangedEventHandler handler = (sender, e) => { if (e.PropertyName == step) Refresh(); };
                notifier.PropertyChanged += handler;
                unsubscribe.Add(() => notifier.PropertyChanged -= handler);
            }
            DependencyObject d = source as DependencyObject;
            if (d != null)
            {
                Action<string> handler = name => { if (name == step) Refresh(); };
                d.ValueChanged += handler;
                unsubscribe.Add(() => d.ValueChanged -= handler);
            }
        }

        private void OnTargetChanged(string name)
        {
            if (name != property.Name || updating || binding.Mode != BindingMode.TwoWay || leafProperty == null)
                return;
            object value = property.GetValue(target);
            if (binding.Converter != null)
                value = binding.Converter.ConvertBack(value, leafProperty.PropertyType, binding.ConverterParameter, CultureInfo.CurrentCulture);
            leafProperty.SetValue(leaf, value);
        }
    }
}
