// Stand-in for Xamarin.Forms (not the real library): the XAML loader (Xamarin.Forms.Xaml.Extensions.LoadFromXaml),
// the attributes of Xamarin.Forms.Xaml, and XamlParseException. It builds the element tree of a view from the
// view's embedded .xaml by reflection; whatever it does not know fails loudly, naming the file and the line.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    public enum XamlCompilationOptions
    {
        Skip = 1,
        Compile = 2
    }

    /// <summary>
    /// Nothing in this stub reads this attribute: the loader always parses the embedded XAML at run
    /// time, whereas in Xamarin.Forms XamlCompilationOptions.Compile turns the XAML into IL at
    /// build time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions)
        {
            XamlCompilationOptions = xamlCompilationOptions;
        }

        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }

    public static class Extensions
    {
        static readonly Dictionary<Assembly, Dictionary<string, (string name, XElement root)>> files = new Dictionary<Assembly, Dictionary<string, (string, XElement)>>();

        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            (string name, XElement root) file;
            lock (files)
            {
                if (!files.TryGetValue(callingType.Assembly, out Dictionary<string, (string, XElement)> byClass))
                {
                    byClass = new Dictionary<string, (string, XElement)>();
                    foreach (string resource in callingType.Assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                    {
                        using (Stream stream = callingType.Assembly.GetManifestResourceStream(resource))
                        {
                            XElement root = XDocument.Load(stream, LoadOptions.SetLineInfo).Root;
                            string xClass = (string)root.Attribute(XamlLoader.X + "Class");
                            if (xClass != null)
                            {
                                byClass[xClass] = (resource, root);
                            }
                        }
                    }
                    files[callingType.Assembly] = byClass;
                }
                if (!byClass.TryGetValue(callingType.FullName, out file))
                {
                    throw new XamlParseException("No embedded .xaml in " + callingType.Assembly.GetName().Name + " has x:Class=\"" + callingType.FullName + "\"");
                }
            }
            new XamlLoader(file.name, callingType.Assembly, view).Load(file.root);
            return view;
        }
    }

    class XamlLoader
    {
        public static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string FormsNamespace = "http://xamarin.com/schemas/2014/forms";
        const BindingFlags Members = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        readonly string file;
        readonly Assembly assembly;
        readonly object root;
        readonly Dictionary<string, object> scope = new Dictionary<string, object>();

        public XamlLoader(string file, Assembly assembly, object root)
        {
            this.file = file;
            this.assembly = assembly;
            this.root = root;
        }

        public void Load(XElement element)
        {
            Type type = ResolveType(element);
            if (!type.IsInstanceOfType(root))
            {
                throw Fail(element, root.GetType().FullName + " is not a " + type.FullName);
            }
            if (root is Element rootElement)
            {
                rootElement.NameScope = scope;
            }
            Fill(root, element);
        }

        Exception Fail(XObject item, string message, Exception inner = null)
        {
            return new XamlParseException(file + " line " + ((IXmlLineInfo)item).LineNumber + ": " + message, inner);
        }

        object Create(XElement element)
        {
            Type type = ResolveType(element);
            object instance;
            try
            {
                instance = Activator.CreateInstance(type);
            }
            catch (Exception e)
            {
                throw Fail(element, "cannot create <" + element.Name.LocalName + ">: " + (e.InnerException ?? e).Message, e);
            }
            Fill(instance, element);
            return instance;
        }

        Type ResolveType(XElement element)
        {
            XName name = element.Name;
            string ns = name.NamespaceName;
            Type type = null;
            if (ns == FormsNamespace)
            {
                type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName);
            }
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
            {
                string[] parts = ns.Substring("clr-namespace:".Length).Split(';');
                string fullName = parts[0].Trim() + "." + name.LocalName;
                string assemblyName = parts.Skip(1).Select(p => p.Trim()).Where(p => p.StartsWith("assembly=", StringComparison.Ordinal)).Select(p => p.Substring(9)).FirstOrDefault();
                IEnumerable<Assembly> candidates = assemblyName != null
                    ? new[] { Assembly.Load(assemblyName) }
                    : new[] { assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies());
                type = candidates.Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            }
            if (type == null || type.IsAbstract)
            {
                throw Fail(element, "unknown element <" + name.LocalName + "> (xmlns \"" + ns + "\")");
            }
            return type;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                PropertyInfo property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property;
                }
            }
            return null;
        }

        void Fill(object target, XElement element)
        {
            Type type = target.GetType();
            foreach (XAttribute attribute in element.Attributes())
            {
                if (attribute.IsNamespaceDeclaration)
                {
                    continue;
                }
                string name = attribute.Name.LocalName;
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name")
                    {
                        if (scope.ContainsKey(attribute.Value))
                        {
                            throw Fail(attribute, "x:Name \"" + attribute.Value + "\" is used twice");
                        }
                        scope[attribute.Value] = target;
                        if (target is Element named)
                        {
                            named.StyleId = attribute.Value;
                        }
                        continue;
                    }
                    if (name == "Class" && target == root)
                    {
                        continue;
                    }
                }
                // Only x:Name, and x:Class on the root, are handled; other XAML directives such as
                // x:Key, x:Arguments or x:FactoryMethod fail here, though Xamarin.Forms supports
                // them.
                if (attribute.Name.Namespace != XNamespace.None)
                {
                    throw Fail(attribute, "unknown attribute " + attribute.Name.LocalName + " (xmlns \"" + attribute.Name.NamespaceName + "\") on <" + element.Name.LocalName + ">");
                }
                try
                {
                    SetAttribute(target, type, element, name, attribute.Value.Trim());
                }
                catch (XamlParseException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    throw Fail(attribute, "cannot set " + name + "=\"" + attribute.Value + "\" on <" + element.Name.LocalName + ">: " + (e.InnerException ?? e).Message, e);
                }
            }
            // Inner text fails in this stub, whereas Xamarin.Forms assigns it to the type's
            // content property, for instance Label.Text.
            if (element.Nodes().OfType<XText>().Any(t => !string.IsNullOrWhiteSpace(t.Value)))
            {
                throw Fail(element, "text content in <" + element.Name.LocalName + "> is not supported");
            }
            List<object> content = new List<object>();
            foreach (XElement child in element.Elements())
            {
                int dot = child.Name.LocalName.IndexOf('.');
                if (dot < 0)
                {
                    content.Add(Create(child));
                    continue;
                }
                PropertyInfo property = FindProperty(type, child.Name.LocalName.Substring(dot + 1));
                if (property == null)
                {
                    throw Fail(child, "<" + element.Name.LocalName + "> has no property " + child.Name.LocalName);
                }
                SetContent(target, property, child, child.Elements().Select(Create).ToList());
            }
            if (content.Count > 0)
            {
                // The content property is found by the names Content and then Children, not
                // through ContentPropertyAttribute as in Xamarin.Forms, so a type whose content
                // property has another name takes no child elements.
                PropertyInfo property = FindProperty(type, "Content") ?? FindProperty(type, "Children");
                if (property == null)
                {
                    throw Fail(element, "<" + element.Name.LocalName + "> takes no content");
                }
                SetContent(target, property, element, content);
            }
        }

        void SetContent(object target, PropertyInfo property, XElement element, List<object> values)
        {
            try
            {
                if (values.Count == 1 && property.CanWrite && property.PropertyType.IsInstanceOfType(values[0]))
                {
                    property.SetValue(target, values[0]);
                }
                else if (property.GetValue(target) is IList list)
                {
                    foreach (object value in values)
                    {
                        list.Add(value);
                    }
                }
                else
                {
                    throw new ArgumentException(property.Name + " takes one " + property.PropertyType.Name);
                }
            }
            catch (Exception e)
            {
                throw Fail(element, "cannot put " + string.Join(", ", values.Select(v => v.GetType().Name)) + " into " + property.Name + " of <" + element.Name.LocalName + ">: " + (e.InnerException ?? e).Message, e);
            }
        }

        void SetAttribute(object target, Type type, XElement element, string name, string value)
        {
            int dot = name.IndexOf('.');
            if (dot >= 0)
            {
                // attached property, e.g. Grid.Row="1": the owner's static SetRow(BindableObject, int)
                Type owner = ResolveType(new XElement(element.GetDefaultNamespace() + name.Substring(0, dot)));
                MethodInfo setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (setter == null || setter.GetParameters().Length != 2)
                {
                    throw new XamlParseException(file + " line " + ((IXmlLineInfo)element).LineNumber + ": unknown attached property " + name);
                }
                setter.Invoke(null, new[] { target, Convert(value, setter.GetParameters()[1].ParameterType) });
                return;
            }
            PropertyInfo property = FindProperty(type, name);
            if (property != null && property.CanWrite && property.GetSetMethod() != null)
            {
                property.SetValue(target, Convert(value, property.PropertyType));
                return;
            }
            EventInfo eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                MethodInfo handler = null;
                for (Type t = root.GetType(); t != null && handler == null; t = t.BaseType)
                {
                    handler = t.GetMethod(value, Members);
                }
                if (handler == null)
                {
                    throw new XamlParseException(file + " line " + ((IXmlLineInfo)element).LineNumber + ": " + root.GetType().Name + " has no method " + value + " for " + name);
                }
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, handler));
                return;
            }
            throw new XamlParseException(file + " line " + ((IXmlLineInfo)element).LineNumber + ": <" + element.Name.LocalName + "> has no property or event " + name);
        }

        /// <summary>
        /// Values are converted through this fixed list of types rather than through TypeConverter
        /// attributes, and markup extensions are not parsed: "{Binding Name}" or "{StaticResource
        /// Key}" reaches a string property as that literal text and fails for any other type.
        /// </summary>
        static object Convert(string value, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t == typeof(string) || t == typeof(object))
            {
                return value;
            }
            if (t.IsEnum)
            {
                return Enum.Parse(t, value, true);
            }
            if (t == typeof(bool))
            {
                return bool.Parse(value);
            }
            if (t.IsPrimitive || t == typeof(decimal))
            {
                return System.Convert.ChangeType(value, t, CultureInfo.InvariantCulture);
            }
            if (t == typeof(Color))
            {
                // Names are looked up among the static fields of this stub's Color, so only White,
                // Black and Transparent work; Xamarin.Forms also accepts its other named colours
                // such as Red.
                return value.StartsWith("#", StringComparison.Ordinal) ? Color.FromHex(value) : Named(t, value);
            }
            if (t == typeof(LayoutOptions))
            {
                return Named(t, value);
            }
            if (t == typeof(Thickness))
            {
                double[] n = value.Split(',').Select(Number).ToArray();
                switch (n.Length)
                {
                    case 1:
                        return new Thickness(n[0]);
                    case 2:
                        return new Thickness(n[0], n[1]);
                    case 4:
                        return new Thickness(n[0], n[1], n[2], n[3]);
                }
                throw new FormatException("a Thickness has 1, 2 or 4 values");
            }
            if (t == typeof(GridLength))
            {
                if (value.Equals("Auto", StringComparison.OrdinalIgnoreCase))
                {
                    return GridLength.Auto;
                }
                if (value.EndsWith("*", StringComparison.Ordinal))
                {
                    return new GridLength(value.Length == 1 ? 1 : Number(value.Substring(0, value.Length - 1)), GridUnitType.Star);
                }
                return new GridLength(Number(value));
            }
            if (t == typeof(ImageSource))
            {
                return value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || value.StartsWith("https://", StringComparison.OrdinalIgnoreCase)
                    ? ImageSource.FromUri(new Uri(value))
                    : ImageSource.FromFile(value);
            }
            if (t == typeof(WebViewSource))
            {
                return new UrlWebViewSource { Url = value };
            }
            throw new FormatException("no conversion to " + t.Name);
        }

        static double Number(string value)
        {
            return double.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static object Named(Type type, string value)
        {
            FieldInfo field = type.GetField(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (field == null)
            {
                throw new FormatException("unknown " + type.Name + " " + value);
            }
            return field.GetValue(null);
        }
    }
}
