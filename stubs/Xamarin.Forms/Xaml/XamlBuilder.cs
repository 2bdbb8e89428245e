// Stand-in for Xamarin.Forms.Xaml: the XAML loader that builds elements, properties, resources, bindings and templates.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Builds the object tree of a parsed XAML element onto an existing root object, which must
    /// match the root element's type and gets a name scope if it has none. Fill sets each attribute
    /// through Set and places child and property elements, while Build creates nested objects
    /// through Create, either from x:Arguments or from a constructor whose parameters are all given
    /// as attributes. Attribute values in braces are parsed by Extension and resolved by Evaluate.
    /// The shared stack of objects under construction serves StaticResource lookup and the Style
    /// that a Setter belongs to, and scopes serve x:Name and x:Reference. An x:Reference to an
    /// element further on is queued in pending and replayed by Finish with the stack restored, and
    /// any failure is rethrown as a XamlParseException naming the file and line.
    /// </summary>
    sealed class XamlBuilder
    {
        const string Forms = "http://xamarin.com/schemas/2014/forms";
        const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string Mc = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        /// <summary>
        /// Only these two names are accepted as platforms, by both forms of OnPlatform, and any
        /// other name is an error; Xamarin.Forms' OnPlatform also knows other platforms, such as
        /// UWP and macOS.
        /// </summary>
        static readonly string[] Platforms = { "Android", "iOS" };

        readonly object root;
        readonly string file;
        readonly List<object> stack;       // the objects being built, outermost first (resource lookup)
        readonly List<NameScope> scopes;   // name scopes, innermost last (x:Name, x:Reference)
        readonly List<Action> pending = new List<Action>();  // attributes naming an element further on (x:Reference)
        bool finishing;

        XamlBuilder(object root, string file, List<object> stack, List<NameScope> scopes)
        {
            this.root = root;
            this.file = file;
            this.stack = stack;
            this.scopes = scopes;
        }

        public static void Load(object root, string file, XElement e)
        {
            var b = new XamlBuilder(root, file, new List<object>(), new List<NameScope>());
            try
            {
                if (!b.TypeOf(e).IsInstanceOfType(root))
                    throw b.Error(e, $"the root <{e.Name.LocalName}> does not match {root.GetType().FullName}");
                var bindable = (BindableObject)root;
                var scope = NameScope.GetNameScope(bindable);
                if (scope == null)
                    NameScope.SetNameScope(bindable, scope = new NameScope());
                b.scopes.Add(scope);
                b.Fill(root, e, new HashSet<string>());
                b.Finish();
            }
            catch (Exception ex)
            {
                throw b.Wrap(e, ex);
            }
        }

        object Build(XElement e)
        {
            try
            {
                if (e.Name == XName.Get("DataTemplate", Forms))
                    return Template(e);
                if (e.Name == XName.Get("OnPlatform", Forms))
                    return OnPlatform(e);
                var type = TypeOf(e);
                var text = Text(e);
                if (text != null && !e.HasElements && ContentProperty(type) == null)
                {
                    if (e.Attributes().Any(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
                        throw Error(e, $"<{e.Name.LocalName}> with text takes no attributes");
                    return Convert(text, type, e);
                }
                var used = new HashSet<string>();
                var obj = Create(type, e, used);
                Fill(obj, e, used);
                return obj;
            }
            catch (Exception ex)
            {
                throw Wrap(e, ex);
            }
        }

        object Create(Type type, XElement e, HashSet<string> used)
        {
            var args = e.Element(XName.Get("Arguments", X));
            if (args != null)
                return Activator.CreateInstance(type, args.Elements().Select(Build).ToArray());
            // A constructor whose parameters are all given as attributes, e.g. Style(Type targetType), else the plain one.
            foreach (var ctor in type.GetConstructors().Where(c => c.GetParameters().Length > 0).OrderByDescending(c => c.GetParameters().Length))
            {
                var ps = ctor.GetParameters();
                var attrs = ps.Select(p => e.Attributes().FirstOrDefault(a =>
                    a.Name.Namespace == XNamespace.None && string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase))).ToList();
                if (attrs.All(a => a != null))
                {
                    var values = ps.Select((p, i) => ConvertTo(Value(attrs[i]), p.ParameterType, attrs[i].Parent)).ToArray();
                    used.UnionWith(attrs.Select(a => a.Name.LocalName));
                    return ctor.Invoke(values);
                }
            }
            if (type.GetConstructor(Type.EmptyTypes) != null || type.IsValueType)
                return Activator.CreateInstance(type);
            throw Error(e, $"{type.FullName} has no constructor to use");
        }

        void Fill(object obj, XElement e, HashSet<string> used)
        {
            stack.Add(obj);
            try
            {
                var name = (string)e.Attribute(XName.Get("Name", X));
                if (name != null)
                    scopes[scopes.Count - 1].RegisterName(name, obj);
                foreach (var a in e.Attributes())
                {
                    if (a.IsNamespaceDeclaration || used.Contains(a.Name.LocalName) || a.Name.Namespace == Mc)
                        continue;
                    if (a.Name.Namespace == X)
                    {
                        if (a.Name.LocalName != "Class" && a.Name.LocalName != "Name" && a.Name.LocalName != "Key" && a.Name.LocalName != "TypeArguments")
                            throw Error(a, $"unknown attribute x:{a.Name.LocalName}");
                        continue;
                    }
                    SetAttribute(obj, a);
                }
                var content = new List<XElement>();
                foreach (var c in e.Elements())
                {
                    if (c.Name == XName.Get("Arguments", X))
                        continue;
                    var local = c.Name.LocalName;
                    var dot = local.IndexOf('.');
                    if (dot < 0)
                    {
                        content.Add(c);
                        continue;
                    }
                    if (c.Attributes().Any(a => !a.IsNamespaceDeclaration))
                        throw Error(c, $"property element <{local}> takes no attributes");
                    var owner = ResolveType(c.Name.NamespaceName, local.Substring(0, dot), c);
                    Place(obj, owner, local.Substring(dot + 1), c.Elements().ToList(), Text(c), c);
                }
                var text = Text(e);
                if (content.Count == 0 && text == null)
                    return;
                var cp = ContentProperty(obj.GetType());
                if (cp != null)
                    Place(obj, obj.GetType(), cp, content, text, e);
                else if (IsCollection(obj) && text == null)
                    foreach (var c in content)
                        Add(obj, Build(c), c);
                else
                    throw Error(content.Count > 0 ? content[0] : e, $"{obj.GetType().Name} has no content property to place this in");
            }
            finally
            {
                stack.RemoveAt(stack.Count - 1);
            }
        }

        // A property element or the content property: one value set, or each value added to the collection it holds.
        void Place(object obj, Type owner, string name, List<XElement> children, string text, XElement at)
        {
            if (children.Count == 0 && text == null)
                return;
            var pi = owner.IsInstanceOfType(obj) ? FindProperty(owner, name) : null;
            var current = pi != null && pi.CanRead ? pi.GetValue(obj) : null;
            if (IsCollection(current) && text == null)
            {
                foreach (var c in children)
                    Add(current, Build(c), c);
                return;
            }
            if (children.Count + (text == null ? 0 : 1) != 1 || IsCollection(current))
                throw Error(at, $"{owner.Name}.{name} takes a single value{(text == null ? "" : $", not the text '{text}'")}");
            Set(obj, owner, name, text ?? Build(children[0]), at);
        }

        void Add(object collection, object value, XElement at)
        {
            var key = (string)at.Attribute(XName.Get("Key", X));
            if (collection is ResourceDictionary rd)
            {
                if (key != null)
                    rd.Add(key, value);
                else if (value is Style style)
                    rd.Add(style);
                else if (value is ResourceDictionary merged)
                    rd.MergedDictionaries.Add(merged);
                else
                    throw Error(at, "a resource needs an x:Key");
                return;
            }
            ((IList)collection).Add(value);
        }

        void SetAttribute(object obj, XAttribute a)
        {
            try
            {
                var local = a.Name.LocalName;
                var dot = local.IndexOf('.');
                if (dot < 0 && a.Name.Namespace != XNamespace.None)
                    throw Error(a, $"unknown attribute {local} in xmlns '{a.Name.NamespaceName}'");
                var owner = dot < 0 ? obj.GetType()
                    : ResolveType(a.Name.Namespace == XNamespace.None ? a.Parent.GetDefaultNamespace().NamespaceName : a.Name.NamespaceName, local.Substring(0, dot), a.Parent);
                Set(obj, owner, local.Substring(dot + 1), Value(a), a.Parent);
            }
            catch (UnresolvedReference) when (!finishing)
            {
                var saved = stack.ToList();
                pending.Add(() =>
                {
                    stack.Clear();
                    stack.AddRange(saved);
                    SetAttribute(obj, a);
                });
            }
            catch (Exception ex)
            {
                throw Wrap(a, ex);
            }
        }

        // One member of obj: an event (handler on the root object), a CLR property, or a bindable/attached property.
        void Set(object obj, Type owner, string name, object value, XElement at)
        {
            var own = owner.IsInstanceOfType(obj);
            var evt = own ? owner.GetEvent(name) : null;
            if (evt != null)
            {
                var method = value as string;
                var m = FindMethod(root.GetType(), method, evt.EventHandlerType.GetMethod("Invoke").GetParameters().Length);
                if (m == null)
                    throw Error(at, $"no method {method} on {root.GetType().Name} for the event {name}");
                evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, root, m));
                return;
            }
            var pi = own ? FindProperty(owner, name) : null;
            var bp = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty;
            if (value is Binding binding)
            {
                if (bp == null)
                    throw Error(at, $"{owner.Name}.{name} is not a bindable property");
                ((BindableObject)obj).SetBinding(bp, binding);
            }
            else if (obj is Setter setter && name == "Value")
            {
                if (setter.Property == null)
                    throw Error(at, "Setter.Value comes before Setter.Property");
                setter.Value = ConvertTo(value, setter.Property.ReturnType, at);
            }
            else if (pi != null && pi.SetMethod != null && pi.SetMethod.IsPublic)
                pi.SetValue(obj, ConvertTo(value, pi.PropertyType, at));
            else if (bp != null)
                ((BindableObject)obj).SetValue(bp, ConvertTo(value, bp.ReturnType, at));
            else
                throw Error(at, $"{owner.Name} has no settable property or event {name}");
        }

        object ConvertTo(object value, Type type, XElement at)
        {
            if (value == null)
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            if (value is string s && type != typeof(string) && type != typeof(object))
                return Convert(s, type, at);
            if (!type.IsInstanceOfType(value))
                throw Error(at, $"a {value.GetType().Name} cannot be given to a {type.Name}");
            return value;
        }

        object Convert(string s, Type type, XElement at)
        {
            var u = Nullable.GetUnderlyingType(type) ?? type;
            var converter = TypeConverter.Of(u);
            if (converter != null)
                return converter.ConvertFromInvariantString(s);
            if (u == typeof(Type))
                return ResolveName(s, at);
            if (u == typeof(BindableProperty))
                return SetterProperty(s, at);
            if (u.IsEnum)
                return Enum.Parse(u, s, true);
            if (u == typeof(TimeSpan))
                return TimeSpan.Parse(s, CultureInfo.InvariantCulture);
            if (typeof(IConvertible).IsAssignableFrom(u))
                return System.Convert.ChangeType(s, u, CultureInfo.InvariantCulture);
            throw Error(at, $"'{s}' cannot be converted to {type.Name}");
        }

        BindableProperty SetterProperty(string s, XElement at)
        {
            var style = stack.OfType<Style>().LastOrDefault() ?? throw Error(at, "a Setter outside a Style");
            var dot = s.LastIndexOf('.');
            var owner = dot < 0 ? style.TargetType : ResolveName(s.Substring(0, dot), at);
            return owner.GetField(s.Substring(dot + 1) + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty
                ?? throw Error(at, $"{owner.Name} has no bindable property {s.Substring(dot + 1)}");
        }

        object Template(XElement e)
        {
            var content = e.Elements().ToList();
            if (content.Count != 1 || e.Attributes().Any(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
                throw Error(e, "a DataTemplate holds exactly one element and no attributes");
            var outer = stack.ToList();
            var outerScopes = scopes.ToList();
            Func<object> create = () =>
            {
                var scope = new NameScope();
                var b = new XamlBuilder(root, file, outer.ToList(), outerScopes.Concat(new[] { scope }).ToList());
                var o = b.Build(content[0]);
                b.Finish();
                if (o is BindableObject bindable)
                    NameScope.SetNameScope(bindable, scope);
                return o;
            };
            // Xamarin.Forms builds a DataTemplate's content only when CreateContent is called,
            // whereas this stub builds it once here during load and then again on each call to the
            // template.
            create();  // built once now so that what it cannot place fails at load, not at first use
            return new DataTemplate(create);
        }

        // <OnPlatform x:TypeArguments="T" Android="..." /> or with <On Platform="Android" Value="..." /> children: the value for this platform.
        object OnPlatform(XElement e)
        {
            var type = ResolveName((string)e.Attribute(XName.Get("TypeArguments", X)) ?? throw Error(e, "OnPlatform needs x:TypeArguments"), e);
            var platform = Device.RuntimePlatform;
            XAttribute chosen = null;
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.Namespace != X))
            {
                if (a.Name.Namespace != XNamespace.None || !Platforms.Contains(a.Name.LocalName))
                    throw Error(a, $"OnPlatform has no {a.Name.LocalName}");
                if (a.Name.LocalName == platform)
                    chosen = a;
            }
            foreach (var on in e.Elements())
            {
                if (on.Name != XName.Get("On", Forms) || on.Attribute("Platform") == null || on.Attribute("Value") == null || on.Attributes().Count() != 2)
                    throw Error(on, "OnPlatform holds only <On Platform=\"...\" Value=\"...\" />");
                if (on.Attribute("Platform").Value.Split(',').Any(p => p.Trim() == platform))
                    chosen = on.Attribute("Value");
            }
            return ConvertTo(chosen == null ? null : Value(chosen), type, e);
        }

        // An attribute's value: a markup extension's result or the text.
        object Value(XAttribute a)
        {
            var s = a.Value;
            if (!s.StartsWith("{"))
                return s;
            var i = 0;
            var v = Extension(s, ref i, a.Parent);
            if (s.Substring(i).Trim().Length > 0)
                throw Error(a, $"text after the markup extension in '{s}'");
            return v;
        }

        object Extension(string s, ref int i, XElement at)
        {
            i++;
            SkipSpace(s, ref i);
            var start = i;
            while (i < s.Length && !char.IsWhiteSpace(s[i]) && s[i] != ',' && s[i] != '}')
                i++;
            var kind = s.Substring(start, i - start);
            var positional = new List<object>();
            var named = new Dictionary<string, object>();
            while (true)
            {
                SkipSpace(s, ref i);
                if (i >= s.Length)
                    throw Error(at, $"unclosed markup extension in '{s}'");
                if (s[i] == '}')
                {
                    i++;
                    break;
                }
                if (s[i] == ',')
                {
                    i++;
                    continue;
                }
                var j = i;
                while (j < s.Length && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '.' || s[j] == ':'))
                    j++;
                var k = j;
                SkipSpace(s, ref k);
                string key = null;
                if (j > i && k < s.Length && s[k] == '=')
                {
                    key = s.Substring(i, j - i);
                    i = k + 1;
                    SkipSpace(s, ref i);
                }
                var value = ArgValue(s, ref i, at);
                if (key == null)
                    positional.Add(value);
                else
                    named[key] = value;
            }
            return Evaluate(kind, positional, named, at);
        }

        object ArgValue(string s, ref int i, XElement at)
        {
            if (i < s.Length && s[i] == '{')
                return Extension(s, ref i, at);
            var sb = new StringBuilder();
            if (i < s.Length && (s[i] == '\'' || s[i] == '"'))
            {
                var quote = s[i++];
                for (; i < s.Length && s[i] != quote; i++)
                    sb.Append(s[i]);
                if (i++ >= s.Length)
                    throw Error(at, $"unclosed quote in '{s}'");
                return sb.ToString();
            }
            for (; i < s.Length && s[i] != ',' && s[i] != '}'; i++)
                sb.Append(s[i]);
            return sb.ToString().Trim();
        }

        static void SkipSpace(string s, ref int i)
        {
            while (i < s.Length && char.IsWhiteSpace(s[i]))
                i++;
        }

        object Evaluate(string kind, List<object> positional, Dictionary<string, object> named, XElement at)
        {
            var colon = kind.IndexOf(':');
            var ns = colon < 0 ? at.GetDefaultNamespace() : at.GetNamespaceOfPrefix(kind.Substring(0, colon));
            var name = (ns == X ? "x:" : ns == Forms ? "" : "?") + kind.Substring(colon + 1);
            object Arg(string key, bool first = false)
            {
                if (named.TryGetValue(key, out var v))
                {
                    named.Remove(key);
                    return v;
                }
                return first && positional.Count > 0 ? positional[0] : null;
            }
            object result;
            switch (name)
            {
                case "Binding":
                    result = new Binding((string)Arg("Path", true) ?? ".",
                        (BindingMode)ConvertTo(Arg("Mode"), typeof(BindingMode), at),
                        (IValueConverter)Arg("Converter"), Arg("ConverterParameter"), (string)Arg("StringFormat"), Arg("Source"));
                    break;
                case "StaticResource":
                    result = Resource((string)Arg("Key", true) ?? throw Error(at, "StaticResource needs a key"), at);
                    break;
                case "x:Reference":
                    var refName = (string)Arg("Name", true);
                    result = Enumerable.Range(0, scopes.Count).Select(n => scopes[scopes.Count - 1 - n].FindByName(refName)).FirstOrDefault(o => o != null)
                        ?? throw new UnresolvedReference($"x:Reference: no element named {refName}", file, ((IXmlLineInfo)at).LineNumber);
                    break;
                case "OnPlatform":
                    var unknown = named.Keys.FirstOrDefault(k => !Platforms.Contains(k));
                    if (unknown != null || positional.Count > 0)
                        throw Error(at, $"OnPlatform takes only platform names, not '{unknown ?? positional[0]}'");
                    // This stub has no Default value, unlike Xamarin.Forms' OnPlatform: a platform
                    // that is not named gives null, which ConvertTo turns into the default of a
                    // value type.
                    result = Arg(Device.RuntimePlatform);
                    named.Clear();
                    break;
                default:
                    // Only Binding, StaticResource, x:Reference and OnPlatform are handled by this
                    // stub. Xamarin.Forms also provides DynamicResource, x:Static, x:Type, x:Null
                    // and TemplateBinding, and calls ProvideValue on any class that implements
                    // IMarkupExtension; all of these throw here.
                    throw Error(at, $"unknown markup extension {kind}");
            }
            if (named.Count > 0 || positional.Count > 1)
                throw Error(at, $"{kind} does not take '{named.Keys.FirstOrDefault() ?? positional[1]}'");
            return result;
        }

        // {StaticResource}: the resources of the elements being built, outward, then the application's.
        object Resource(string key, XElement at)
        {
            for (var i = stack.Count - 1; i >= 0; i--)
            {
                var rd = stack[i] as ResourceDictionary ?? (stack[i] as VisualElement)?.Resources ?? (stack[i] as Application)?.Resources;
                if (rd != null && rd.TryGetValue(key, out var v))
                    return v;
            }
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out var app))
                return app;
            throw Error(at, $"StaticResource not found for key {key}");
        }

        Type TypeOf(XElement e) => ResolveType(e.Name.NamespaceName, e.Name.LocalName, e);

        // "prefix:Name" or "Name" (default xmlns) as written in an attribute of the element.
        Type ResolveName(string s, XElement at)
        {
            var colon = s.IndexOf(':');
            var ns = colon < 0 ? at.GetDefaultNamespace() : at.GetNamespaceOfPrefix(s.Substring(0, colon));
            if (ns == null)
                throw Error(at, $"no xmlns for '{s}'");
            return ResolveType(ns.NamespaceName, s.Substring(colon + 1), at);
        }

        Type ResolveType(string ns, string name, XElement at)
        {
            Type type;
            if (ns == Forms)
                type = typeof(BindableObject).Assembly.GetType("Xamarin.Forms." + name);
            else if (ns == X)
                type = Type.GetType("System." + name);
            else if (ns.StartsWith("clr-namespace:"))
            {
                var parts = ns.Substring(14).Split(';');
                var assembly = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly="));
                var asm = assembly == null ? root.GetType().Assembly
                    : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assembly.Substring(9))
                      ?? Assembly.Load(new AssemblyName(assembly.Substring(9)));
                type = asm.GetType(parts[0].Trim() + "." + name);
            }
            else
                throw Error(at, $"unknown xmlns '{ns}'");
            return type ?? throw Error(at, $"no type {name} in xmlns '{ns}'");
        }

        static string ContentProperty(Type type) =>
            type.GetCustomAttributes(typeof(ContentPropertyAttribute), true).Cast<ContentPropertyAttribute>().FirstOrDefault()?.Name;

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0)
                    return p;
            }
            return null;
        }

        static MethodInfo FindMethod(Type type, string name, int parameters)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var m = t.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(k => k.Name == name && k.GetParameters().Length == parameters);
                if (m != null)
                    return m;
            }
            return null;
        }

        static bool IsCollection(object o) => o is IList || o is ResourceDictionary;

        static string Text(XElement e)
        {
            var text = string.Concat(e.Nodes().OfType<XText>().Select(t => t.Value)).Trim();
            return text.Length == 0 ? null : text;
        }

        void Finish()
        {
            finishing = true;
            foreach (var set in pending)
                set();
        }

        sealed class UnresolvedReference : XamlParseException
        {
            public UnresolvedReference(string message, string file, int line) : base(message, file, line)
            {
            }
        }

        XamlParseException Error(XObject at, string message) =>
            new XamlParseException(message, file, ((IXmlLineInfo)at).LineNumber);

        // Keeps the innermost XAML error (also one from a nested page's own XAML), else names this file and line.
        Exception Wrap(XObject at, Exception ex)
        {
            while (ex is TargetInvocationException && ex.InnerException != null)
                ex = ex.InnerException;
            return ex as XamlParseException ?? new XamlParseException(ex.Message, file, ((IXmlLineInfo)at).LineNumber, ex);
        }
    }
}
