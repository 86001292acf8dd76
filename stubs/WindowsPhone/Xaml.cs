// Stands in for the Windows Phone 7.1 (Silverlight) runtime's XAML reader. Attributes and property
// elements that name a member this stand-in lacks (styles, layout, brushes) are skipped.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace System.Windows
{
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        /// <summary>Reads "/Assembly;component/Name.xaml" from the resources of that loaded assembly.</summary>
        internal static XElement Read(Uri resourceLocator)
        {
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            using var stream = assembly.GetManifestResourceStream(parts[1]);
            return XElement.Load(stream);
        }

        internal static object Build(XElement xml, object component, Dictionary<string, object> scope, List<object> ancestors)
        {
            // Unknown elements throw NotSupportedException here, whereas Silverlight's XAML parser
            // reports a XamlParseException.
            var type = FindType(xml.Name.LocalName) ?? throw new NotSupportedException("XAML element not stood in for: " + xml.Name.LocalName);
            var element = Activator.CreateInstance(type);
            if (element is DataTemplate template)
            {
                template.Xml = xml.Elements().Single();
                template.Component = component;
            }
            else
                Fill(element, xml, component, scope, ancestors);
            return element;
        }

        /// <summary>Sets the element's attributes, hooks its events to the component's methods and adds its children.</summary>
        internal static void Fill(object element, XElement xml, object component, Dictionary<string, object> scope, List<object> ancestors)
        {
            if (element is DependencyObject dependencyObject)
                dependencyObject.Scope = scope;
            ancestors.Add(element);
            foreach (var attribute in xml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName, value = attribute.Value;
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name")
                    {
                        scope[value] = element;
                        if (element is FrameworkElement named)
                            named.Name = value;
                    }
                }
                else if (name.Contains('.'))
                {
                    var owner = name.Split('.');
                    var setter = FindType(owner[0])?.GetMethod("Set" + owner[1]);
                    setter?.Invoke(null, new[] { element, Convert(value, setter.GetParameters()[1].ParameterType) });
                }
                else if (element.GetType().GetEvent(name) is EventInfo handler)
                    handler.AddEventHandler(element, Delegate.CreateDelegate(handler.EventHandlerType, component, value));
                else if (element.GetType().GetProperty(name) is PropertyInfo property)
                {
                    if (value.StartsWith("{Binding "))
                        ((FrameworkElement)element).Bindings.Add(new Binding(element, property, value[9..^1].Trim()));
                    else if (value.StartsWith("{StaticResource "))
                        property.SetValue(element, Resource(value[16..^1].Trim(), ancestors));
                    else
                        property.SetValue(element, Convert(value, property.PropertyType));
                }
            }
            foreach (var child in xml.Elements())
            {
                var name = child.Name.LocalName;
                if (!name.Contains('.'))
                    Add(element, ContentProperty(element), Build(child, component, scope, ancestors), child);
                else if (element.GetType().GetProperty(name.Split('.')[1]) is PropertyInfo property)
                    foreach (var item in child.Elements())
                        Add(element, property, Build(item, component, scope, ancestors), item);
            }
            ancestors.RemoveAt(ancestors.Count - 1);
        }

        private static Type FindType(string name) => typeof(Xaml).Assembly.GetExportedTypes().FirstOrDefault(t => t.Name == name);

        private static PropertyInfo ContentProperty(object element) =>
            new[] { "Children", "Items", "Buttons", "Content" }.Select(element.GetType().GetProperty).First(p => p != null);

        private static void Add(object element, PropertyInfo property, object child, XElement xml)
        {
            if (child is UIElement childElement && element is UIElement parent)
                childElement.Parent = parent;
            var value = property.GetValue(element);
            if (value is ResourceDictionary resources)
                resources[xml.Attribute(X + "Key").Value] = child;
            else if (value is IList list)
                list.Add(child);
            else
                property.SetValue(element, child);
        }

        /// <summary>The element's resources upwards, then the application's.</summary>
        private static object Resource(string key, List<object> ancestors)
        {
            foreach (var ancestor in Enumerable.Reverse(ancestors))
                if (ancestor is FrameworkElement element && element.Resources.TryGetValue(key, out var found))
                    return found;
            return Application.Current.Resources[key];
        }

        private static object Convert(string value, Type type)
        {
            // Values go through Convert.ChangeType alone, so an enum name such as "Collapsed"
            // throws InvalidCastException here, whereas Silverlight turns such text into values
            // through type converters.
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }
    }
}
