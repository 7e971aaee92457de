// Stand-in for Xamarin.Forms.Xaml's run-time XAML loader (Extensions.LoadFromXaml): builds the tree a XAML file
// describes into an existing instance. Elements (xmlns of Xamarin.Forms, clr-namespace:NS[;assembly=A], x:), attributes
// converted to the property's type, bindable properties (SetValue/SetBinding/SetDynamicResource) else CLR properties,
// attached properties, events wired to the root's methods, property elements, content properties, collections and
// dictionaries, x:Name (root name scope; templates get their own), x:Key, x:Arguments, x:FactoryMethod, x:TypeArguments,
// Style/Setter/Trigger properties resolved against their target type, OnPlatform/OnIdiom elements, deferred DataTemplate
// and ControlTemplate content, and markup extensions in attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    /// <summary>Loads XAML into an object, as the InitializeComponent() that the XAML build generates does.</summary>
    public static class Extensions
    {
        /// <summary>Loads the XAML embedded for <paramref name="callingType"/> (see <see cref="XamlResourceIdAttribute"/>) into <paramref name="view"/>.</summary>
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            var xaml = XamlLoader.GetXamlForType(callingType, out var source)
                ?? throw new XamlParseException($"No embedded XAML found for {callingType.FullName}");
            new XamlLoader(view, callingType.Assembly, source).Load(xaml);
            return view;
        }
    }

    internal sealed partial class XamlLoader
    {
        const string FormsUri = "http://xamarin.com/schemas/2014/forms";
        const string X2009 = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string X2006 = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string McUri = "http://schemas.openxmlformats.org/markup-compatibility/2006";
        const string DesignUri = "http://xamarin.com/schemas/2014/forms/design";
        const string BlendUri = "http://schemas.microsoft.com/expression/blend/2008";

        static readonly Dictionary<string, Type> Primitives = new Dictionary<string, Type>
        {
            ["Object"] = typeof(object), ["String"] = typeof(string), ["Boolean"] = typeof(bool), ["Char"] = typeof(char),
            ["Byte"] = typeof(byte), ["Int16"] = typeof(short), ["Int32"] = typeof(int), ["Int64"] = typeof(long),
            ["Single"] = typeof(float), ["Double"] = typeof(double), ["Decimal"] = typeof(decimal),
            ["TimeSpan"] = typeof(TimeSpan), ["DateTime"] = typeof(DateTime), ["Uri"] = typeof(Uri),
            ["Static"] = typeof(StaticExtension), ["Type"] = typeof(TypeExtension), ["Null"] = typeof(NullExtension),
            ["Reference"] = typeof(ReferenceExtension), ["Array"] = typeof(ArrayExtension)
        };

        static readonly Dictionary<string, Type> TypeCache = new Dictionary<string, Type>();

        readonly object _root;
        readonly Assembly _assembly;
        readonly XamlLoader _outer;
        readonly string _source;
        readonly NameScope _scope = new NameScope();
        readonly List<object> _parents;
        readonly List<Action> _deferred = new List<Action>();
        HashSet<string> _ignorable = new HashSet<string> { DesignUri, BlendUri, McUri };
        bool _final;

        public XamlLoader(object root, Assembly assembly, string source)
        {
            _root = root;
            _assembly = assembly;
            _source = source;
            _parents = new List<object>();
        }

        XamlLoader(XamlLoader outer, List<object> parents)
        {
            _root = outer._root;
            _assembly = outer._assembly;
            _outer = outer;
            _source = outer._source;
            _ignorable = outer._ignorable;
            _parents = parents;
        }

        #region Entry points

        /// <summary>Finds the XAML of a type: the resource its [assembly: XamlResourceId] names, else the .xaml resource whose x:Class is the type.</summary>
        internal static string GetXamlForType(Type type, out string source)
        {
            var assembly = type.Assembly;
            var id = assembly.GetCustomAttributes<XamlResourceIdAttribute>().FirstOrDefault(a => a.Type == type);
            source = id?.Path;
            if (id != null)
                return ReadResource(assembly, id.ResourceId);
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
            {
                var xaml = ReadResource(assembly, name);
                source = name;
                if (xaml != null && xaml.Contains("\"" + type.FullName + "\"") && ClassOf(xaml) == type.FullName)
                    return xaml;
            }
            return null;
        }

        static string ReadResource(Assembly assembly, string name)
        {
            using (var stream = assembly.GetManifestResourceStream(name))
            {
                if (stream == null)
                    return null;
                using (var reader = new StreamReader(stream, Encoding.UTF8, true))
                    return reader.ReadToEnd();
            }
        }

        static string ClassOf(string xaml)
        {
            try
            {
                var root = XDocument.Parse(xaml).Root;
                return XAttr(root, "Class");
            }
            catch (XmlException)
            {
                return null;
            }
        }

        public void Load(string xaml)
        {
            try
            {
                LoadCore(xaml);
            }
            catch (XamlParseException ex) when (_source != null)
            {
                throw InFile(ex);
            }
        }

        /// <summary>The same error, naming the XAML file.</summary>
        XamlParseException InFile(XamlParseException ex)
            => new XamlParseException($"{ex.UnformattedMessage} (in {_source})", ex.XmlInfo, ex.InnerException ?? ex);

        void LoadCore(string xaml)
        {
            XDocument doc;
            try
            {
                doc = XDocument.Parse(xaml, LoadOptions.SetLineInfo);
            }
            catch (XmlException ex)
            {
                throw new XamlParseException(ex.Message, new LineInfo(ex.LineNumber, ex.LinePosition), ex);
            }
            var root = doc.Root;
            var ignorable = root.Attribute(XName.Get("Ignorable", McUri))?.Value;
            if (ignorable != null)
                foreach (var prefix in ignorable.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                    if (root.GetNamespaceOfPrefix(prefix) is XNamespace ns)
                        _ignorable.Add(ns.NamespaceName);
            if (_root is BindableObject bindable)
                bindable.SetValue(NameScope.NameScopeProperty, _scope);
            RegisterName(root, _root);
            Populate(_root, root, null);
            Finish();
        }

        void Finish()
        {
            _final = true;
            foreach (var action in _deferred)
                action();
            _deferred.Clear();
        }

        /// <summary>Builds a template's content: a fresh name scope, the page's resources and handlers.</summary>
        object LoadTemplate(XElement content, List<object> parents)
        {
            if (content == null)
                return null;
            var loader = new XamlLoader(this, new List<object>(parents));
            try
            {
                var value = loader.CreateValue(content, null);
                if (value is BindableObject bindable)
                    NameScope.SetNameScope(bindable, loader._scope);
                loader.Finish();
                return value;
            }
            catch (XamlParseException ex) when (_source != null)
            {
                throw InFile(ex);
            }
        }

        #endregion

        #region Elements

        /// <summary>Creates the value an element describes (an object filled from its attributes and children, or a converted value).</summary>
        object CreateValue(XElement e, Type hint)
        {
            try
            {
                return CreateValueCore(e, hint);
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                var inner = ex is TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex;
                throw new XamlParseException(inner.Message, e, inner);
            }
        }

        object CreateValueCore(XElement e, Type hint)
        {
            var ns = e.Name.NamespaceName;
            var local = e.Name.LocalName;
            if (ns == FormsUri && (local == "OnPlatform" || local == "OnIdiom"))
                return CreateOnValue(e, hint);
            var type = ResolveType(ns, local, XAttr(e, "TypeArguments"), e);
            if (typeof(DataTemplate).IsAssignableFrom(type) && !typeof(DataTemplateSelector).IsAssignableFrom(type))
                return CreateTemplate(e, type);

            var text = e.HasElements ? null : e.Value.Trim();
            bool plain = !e.Attributes().Any(a => !a.IsNamespaceDeclaration && !IsX(a.Name.NamespaceName));
            if (!string.IsNullOrEmpty(text) && plain && (Primitives.ContainsValue(type) || type.IsEnum || HasTypeConverter(type)) && !typeof(IMarkupExtension).IsAssignableFrom(type))
            {
                var converted = ConvertText(text, type, null, e);
                RegisterName(e, converted);
                return converted;
            }
            if (type == typeof(string) && XAttr(e, "FactoryMethod") == null)
                return text ?? "";

            var consumed = new HashSet<XAttribute>();
            var value = Instantiate(type, e, consumed);
            RegisterName(e, value);
            Populate(value, e, consumed);
            if (value is IMarkupExtension extension)
                return extension.ProvideValue(new ServiceProvider(this, value, null, e));
            return value;
        }

        /// <summary>Creates an instance: x:Arguments / x:FactoryMethod, a constructor whose parameters are attributes, or the default one.</summary>
        object Instantiate(Type type, XElement e, HashSet<XAttribute> consumed)
        {
            var argsElement = e.Elements().FirstOrDefault(c => IsX(c.Name.NamespaceName) && c.Name.LocalName == "Arguments");
            var factory = XAttr(e, "FactoryMethod");
            if (argsElement != null || factory != null)
            {
                var args = argsElement?.Elements().Where(c => !IsIgnored(c)).Select(c => CreateValue(c, null)).ToArray() ?? new object[0];
                var candidates = factory != null
                    ? type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == factory).Cast<MethodBase>()
                    : type.GetConstructors();
                foreach (var method in candidates)
                {
                    var pars = method.GetParameters();
                    if (pars.Length != args.Length || !pars.Select((p, i) => Fits(args[i], p.ParameterType)).All(ok => ok))
                        continue;
                    var converted = pars.Select((p, i) => ConvertObject(args[i], p.ParameterType, null, e)).ToArray();
                    return method is ConstructorInfo ctor ? ctor.Invoke(converted) : method.Invoke(null, converted);
                }
                throw new XamlParseException(factory != null
                    ? $"No static method found for {type.FullName}::{factory} ({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))})"
                    : $"No constructor found for {type.FullName} with arguments ({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))})", e);
            }

            var attributes = e.Attributes().Where(a => !a.IsNamespaceDeclaration && a.Name.NamespaceName == "").ToList();
            bool hasDefault = type.IsValueType || type.GetConstructor(Type.EmptyTypes) != null;
            foreach (var ctor in type.GetConstructors().OrderByDescending(c => c.GetParameters().Length))
            {
                var pars = ctor.GetParameters();
                if (pars.Length == 0 || (hasDefault && !pars.All(p => ParameterName(p, out var marked) != null && marked)))
                    continue;
                var matched = pars.Select(p => attributes.FirstOrDefault(a => string.Equals(a.Name.LocalName, ParameterName(p, out _), StringComparison.OrdinalIgnoreCase))).ToList();
                if (matched.Any(a => a == null))
                    continue;
                var args = pars.Select((p, i) => ConvertAttributeValue(matched[i].Value, p.ParameterType, null, e, null)).ToArray();
                foreach (var a in matched)
                    consumed.Add(a);
                return ctor.Invoke(args);
            }
            if (!hasDefault)
                throw new XamlParseException($"No parameterless constructor for {type.FullName}", e);
            return Activator.CreateInstance(type);
        }

        static string ParameterName(ParameterInfo p, out bool marked)
        {
            var attribute = p.GetCustomAttributesData().FirstOrDefault(a => a.AttributeType.Name == "ParameterAttribute");
            marked = attribute != null;
            return attribute?.ConstructorArguments.FirstOrDefault().Value as string ?? p.Name;
        }

        /// <summary>A DataTemplate whose content is built each time it is created.</summary>
        object CreateTemplate(XElement e, Type type)
        {
            var content = e.Elements().FirstOrDefault(c => !IsIgnored(c) && !c.Name.LocalName.Contains("."));
            var parents = new List<object>(_parents);
            Func<object> load = () => LoadTemplate(content, parents);
            var template = Activator.CreateInstance(type, load);
            RegisterName(e, template);
            return template;
        }

        /// <summary>&lt;OnPlatform x:TypeArguments="T"&gt;&lt;On Platform="Android, UWP" Value=".."/&gt; and &lt;OnIdiom Phone=".." Tablet=".."/&gt;.</summary>
        object CreateOnValue(XElement e, Type hint)
        {
            var typeArgs = XAttr(e, "TypeArguments");
            var type = typeArgs != null ? ResolveTypeName(typeArgs, e) : hint ?? typeof(object);
            object value = null;
            bool found = false;
            if (e.Name.LocalName == "OnPlatform")
            {
                foreach (var on in e.Elements(XName.Get("On", FormsUri)))
                {
                    var platforms = (on.Attribute("Platform")?.Value ?? "").Split(',').Select(p => p.Trim());
                    if (!platforms.Contains(Device.RuntimePlatform))
                        continue;
                    found = TryMemberValue(on, "Value", type, out value);
                    if (found)
                        break;
                }
            }
            else
                found = TryMemberValue(e, Device.Idiom.ToString(), type, out value);
            if (!found)
                found = TryMemberValue(e, "Default", type, out value);
            if (!found)
                value = type.IsValueType ? Activator.CreateInstance(type) : null;
            RegisterName(e, value);
            return value;
        }

        bool TryMemberValue(XElement e, string name, Type type, out object value)
        {
            value = null;
            var attribute = e.Attribute(name);
            if (attribute != null)
            {
                value = ConvertAttributeValue(attribute.Value, type, null, e, new ServiceProvider(this, null, null, e));
                return true;
            }
            var element = e.Elements().FirstOrDefault(c => c.Name.LocalName.EndsWith("." + name));
            var child = element?.Elements().FirstOrDefault(c => !IsIgnored(c));
            if (element == null && e.Name.LocalName == "On" && name == "Value")
                child = e.Elements().FirstOrDefault(c => !IsIgnored(c));
            if (child == null)
                return false;
            value = ConvertObject(CreateValue(child, type), type, null, child);
            return true;
        }

        /// <summary>Applies an element's resources, attributes, property elements and content to an object.</summary>
        void Populate(object target, XElement e, HashSet<XAttribute> consumed)
        {
            _parents.Add(target);
            try
            {
                var children = e.Elements().Where(c => !IsIgnored(c) && !(IsX(c.Name.NamespaceName) && c.Name.LocalName == "Arguments")).ToList();
                foreach (var child in children.Where(c => c.Name.LocalName.EndsWith(".Resources")))
                    ApplyPropertyElement(target, child);

                var attributes = e.Attributes()
                    .Where(a => !a.IsNamespaceDeclaration && !IsX(a.Name.NamespaceName) && !_ignorable.Contains(a.Name.NamespaceName)
                        && a.Name.NamespaceName != XNamespace.Xml.NamespaceName && (consumed == null || !consumed.Contains(a)))
                    .OrderBy(a => a.Name.LocalName == "TargetType" ? 0 : a.Name.LocalName == "Property" ? 1 : 2)
                    .ToList();
                foreach (var attribute in attributes)
                    ApplyAttribute(target, e, attribute);

                foreach (var child in children.Where(c => !c.Name.LocalName.EndsWith(".Resources")))
                {
                    if (child.Name.LocalName.Contains("."))
                        ApplyPropertyElement(target, child);
                    else
                        ApplyContent(target, e, child);
                }
                if (children.Count == 0 && !(target is string) && e.Nodes().OfType<XText>().Any(t => t.Value.Trim().Length > 0))
                {
                    var name = ContentPropertyName(target.GetType())
                        ?? throw new XamlParseException($"Can not set the content of {e.Name.LocalName} as it doesn't have a ContentPropertyAttribute", e);
                    ApplyMember(target, e, null, name, e.Value.Trim(), false);
                }
            }
            finally
            {
                _parents.RemoveAt(_parents.Count - 1);
            }
        }

        void ApplyAttribute(object target, XElement e, XAttribute attribute)
        {
            var name = attribute.Name.LocalName;
            Type owner = null;
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                var ns = attribute.Name.NamespaceName == "" ? e.GetDefaultNamespace().NamespaceName : attribute.Name.NamespaceName;
                owner = ResolveType(ns, name.Substring(0, dot), null, e);
                name = name.Substring(dot + 1);
                if (owner.IsInstanceOfType(target))
                    owner = null;
            }
            try
            {
                if (owner == null && FindProperty(target.GetType(), name) == null && FindBindableProperty(target.GetType(), name) == null
                    && target.GetType().GetEvent(name) is EventInfo eventInfo)
                {
                    ConnectEvent(target, eventInfo, attribute.Value, attribute);
                    return;
                }
                ApplyMember(target, attribute, owner, name, attribute.Value, true);
            }
            catch (UnresolvedReferenceException) when (!_final)
            {
                var parents = new List<object>(_parents);
                _deferred.Add(() =>
                {
                    _parents.Clear();
                    _parents.AddRange(parents);
                    ApplyMember(target, attribute, owner, name, attribute.Value, true);
                });
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                var inner = ex is TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex;
                throw new XamlParseException(inner.Message, attribute, inner);
            }
        }

        /// <summary>&lt;Type.Property&gt; children &lt;/Type.Property&gt;: set the value, or add each child to the collection it holds.</summary>
        void ApplyPropertyElement(object target, XElement element)
        {
            var local = element.Name.LocalName;
            int dot = local.IndexOf('.');
            var owner = ResolveType(element.Name.NamespaceName, local.Substring(0, dot), null, element);
            var name = local.Substring(dot + 1);
            if (owner.IsInstanceOfType(target))
                owner = null;
            var items = element.Elements().Where(c => !IsIgnored(c)).ToList();
            try
            {
                if (items.Count == 0)
                {
                    var text = element.Value.Trim();
                    if (text.Length > 0)
                        ApplyMember(target, element, owner, name, text, false);
                    return;
                }
                var member = Describe(target, owner, name, element);
                foreach (var item in items)
                    SetOrAdd(target, element, owner, name, member, item, items.Count == 1);
            }
            catch (Exception ex) when (!(ex is XamlParseException))
            {
                var inner = ex is TargetInvocationException tie && tie.InnerException != null ? tie.InnerException : ex;
                throw new XamlParseException(inner.Message, element, inner);
            }
        }

        /// <summary>A child element that is content: goes to the [ContentProperty], or into the object itself when it is a collection.</summary>
        void ApplyContent(object target, XElement e, XElement child)
        {
            var name = ContentPropertyName(target.GetType());
            if (name == null)
            {
                var value = CreateValue(child, null);
                AddToCollection(target, value, XAttr(child, "Key"), child);
                return;
            }
            SetOrAdd(target, e, null, name, Describe(target, null, name, e), child, false);
        }

        void SetOrAdd(object target, XElement context, Type owner, string name, Member member, XElement item, bool single)
        {
            var value = CreateValue(item, member.Type);
            var key = XAttr(item, "Key");
            var current = member.GetValue(target);
            if (key == null && member.CanSet && member.Type.IsInstanceOfType(value)
                && !(current is ResourceDictionary currentDictionary && currentDictionary.Count > 0 && value is ResourceDictionary))
            {
                ApplyMember(target, context, owner, name, value, false);
                return;
            }
            if (current == null || current is string || !(current is IEnumerable))
            {
                if (!single)
                    throw new XamlParseException($"Property {name} of {target.GetType().Name} is not a collection; it cannot hold several values", item);
                ApplyMember(target, context, owner, name, value, false);
                return;
            }
            AddToCollection(current, value, key, item);
        }

        static void AddToCollection(object collection, object value, string key, XElement e)
        {
            if (collection is ResourceDictionary dictionary)
            {
                if (key != null)
                    dictionary.Add(key, value);
                else if (value is Style style)
                    dictionary.Add(style);
                else if (value is ResourceDictionary merged)
                {
                    foreach (var pair in merged)
                        dictionary[pair.Key] = pair.Value;
                    foreach (var inner in merged.MergedDictionaries)
                        dictionary.MergedDictionaries.Add(inner);
                }
                else
                    throw new XamlParseException("Resources in ResourceDictionary require a x:Key attribute", e);
                return;
            }
            if (key != null && collection is IDictionary map)
            {
                map.Add(key, value);
                return;
            }
            if (collection is IList list && !list.IsFixedSize && !list.IsReadOnly)
            {
                list.Add(value);
                return;
            }
            foreach (var type in new[] { collection.GetType() }.Concat(collection.GetType().GetInterfaces()))
            {
                var add = type.GetMethods().FirstOrDefault(m => m.Name == "Add" && m.GetParameters().Length == 1
                    && (value == null ? !m.GetParameters()[0].ParameterType.IsValueType : m.GetParameters()[0].ParameterType.IsInstanceOfType(value)));
                if (add != null)
                {
                    add.Invoke(collection, new[] { value });
                    return;
                }
            }
            throw new XamlParseException($"Cannot add {value?.GetType().Name ?? "null"} to {collection.GetType().Name}", e);
        }

        void RegisterName(XElement e, object value)
        {
            var name = XAttr(e, "Name");
            if (name == null)
                return;
            var runtimeName = value?.GetType().GetCustomAttribute<RuntimeNamePropertyAttribute>()?.Name;
            if (runtimeName != null)
                value.GetType().GetProperty(runtimeName)?.SetValue(value, name);
            if (value is Element element && element.StyleId == null)
                element.StyleId = name;
            try
            {
                _scope.RegisterName(name, value);
            }
            catch (ArgumentException)
            {
                if (!e.Ancestors().Any(a => a.Name.LocalName == "Style" || a.Name.LocalName.EndsWith(".VisualStateGroups")))
                    throw new XamlParseException($"An element with the name \"{name}\" already exists in this NameScope", e);
            }
        }

        #endregion

        #region Members

        /// <summary>A property as the loader sees it: bindable property, CLR property, attached Get/Set methods.</summary>
        sealed class Member
        {
            public BindableProperty Bindable;
            public PropertyInfo Property;
            public MethodInfo AttachedGetter, AttachedSetter;
            public Type Type;

            public MemberInfo Info => (MemberInfo)Property ?? AttachedGetter ?? AttachedSetter;

            public bool CanSet => Bindable != null || Property?.GetSetMethod() != null || AttachedSetter != null;

            public object GetValue(object target)
            {
                if (Property != null)
                    return Property.GetValue(target);
                if (AttachedGetter != null)
                    return AttachedGetter.Invoke(null, new[] { target });
                if (Bindable != null && target is BindableObject bindable)
                    return bindable.GetValue(Bindable);
                return null;
            }
        }

        Member Describe(object target, Type owner, string name, IXmlLineInfo where)
        {
            var member = new Member { Bindable = FindBindableProperty(owner ?? target.GetType(), name) };
            if (owner == null)
                member.Property = FindProperty(target.GetType(), name);
            else
            {
                member.AttachedGetter = owner.GetMethod("Get" + name, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                member.AttachedSetter = owner.GetMethods(BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)
                    .FirstOrDefault(m => m.Name == "Set" + name && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType.IsInstanceOfType(target));
            }
            member.Type = member.Property?.PropertyType ?? member.Bindable?.ReturnType ?? member.AttachedGetter?.ReturnType
                ?? member.AttachedSetter?.GetParameters()[1].ParameterType;
            if (member.Type == null)
                throw new XamlParseException($"Cannot assign property \"{name}\": Property does not exists, or is not assignable, or mismatching type between value and property", where);
            return member;
        }

        /// <summary>Sets a property from an attribute text (maybe a markup extension) or a built value.</summary>
        void ApplyMember(object target, IXmlLineInfo where, Type owner, string name, object value, bool fromAttribute)
        {
            var context = where as XElement ?? (where as XAttribute)?.Parent;
            var member = Describe(target, owner, name, where);
            var type = member.Type;
            var info = member.Info;
            if (type == typeof(object) && name == "Value" && FindProperty(target.GetType(), "Property")?.GetValue(target) is BindableProperty valueOf)
            {
                type = valueOf.ReturnType;
                info = FindProperty(valueOf.DeclaringType, valueOf.PropertyName)
                    ?? (MemberInfo)valueOf.DeclaringType.GetMethod("Get" + valueOf.PropertyName, BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            }
            if (value is string text)
                value = fromAttribute
                    ? ConvertAttributeValue(text, type, info, context, new ServiceProvider(this, target, (object)member.Bindable ?? member.Property, where))
                    : ConvertText(text, type, info, context);

            if (value is BindingBase binding && !typeof(BindingBase).IsAssignableFrom(member.Type))
            {
                if (member.Bindable == null || !(target is BindableObject bindableTarget))
                {
                    if (member.Type != typeof(object))
                        throw new XamlParseException($"Cannot assign property \"{name}\": it is not a bindable property", where);
                }
                else
                {
                    bindableTarget.SetBinding(member.Bindable, binding);
                    return;
                }
            }
            if (value is DynamicResourceReference dynamic)
            {
                if (member.Bindable != null && target is Element element)
                {
                    element.SetDynamicResource(member.Bindable, dynamic.Key);
                    return;
                }
                if (!StaticResourceExtension.TryFind(new ServiceProvider(this, target, member.Property, where), dynamic.Key, out value))
                    throw new XamlParseException($"DynamicResource not found for key {dynamic.Key}", where);
            }
            value = ConvertObject(value, member.Type, member.Info, where);

            if (member.Bindable != null && target is BindableObject bindable)
                bindable.SetValue(member.Bindable, value);
            else if (member.Property?.GetSetMethod() != null)
                member.Property.SetValue(target, value);
            else if (member.AttachedSetter != null)
                member.AttachedSetter.Invoke(null, new[] { target, value });
            else if (member.GetValue(target) is IEnumerable collection && !(collection is string) && value is IEnumerable items && !(value is string))
            {
                foreach (var item in items)
                    AddToCollection(collection, item, null, context);
            }
            else
                throw new XamlParseException($"Cannot assign property \"{name}\": Property does not exists, or is not assignable, or mismatching type between value and property", where);
        }

        /// <summary>Turns an attribute text into a value: a markup extension's value, or the text converted to the property's type.</summary>
        object ConvertAttributeValue(string text, Type type, MemberInfo info, XElement context, ServiceProvider services)
        {
            if (text.StartsWith("{}", StringComparison.Ordinal))
                return ConvertText(text.Substring(2), type, info, context);
            if (text.StartsWith("{", StringComparison.Ordinal))
            {
                var value = new MarkupParser(text, context).Parse(this, services ?? new ServiceProvider(this, null, null, context));
                return value is string s ? ConvertText(s, type, info, context) : value;
            }
            return ConvertText(text, type, info, context);
        }

        /// <summary>Converts a text to a type, resolving Type names and BindableProperty names with the XAML's prefixes.</summary>
        object ConvertText(string text, Type type, MemberInfo info, XElement context)
        {
            if (type == typeof(string) || type == typeof(object))
                return text;
            if (type == typeof(Type))
                return ResolveTypeName(text, context);
            if (type == typeof(BindableProperty))
                return ResolveBindableProperty(text, context);
            return ValueConverters.Convert(text, type, info);
        }

        /// <summary>Converts a built value (maybe a string from a resource or OnPlatform) to a property's type.</summary>
        object ConvertObject(object value, Type type, MemberInfo info, IXmlLineInfo where)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (value is string s)
                return ConvertText(s, type, info, where as XElement ?? (where as XAttribute)?.Parent);
            return ValueConverters.ConvertTo(value, type);
        }

        static bool Fits(object value, Type type)
            => value == null ? !type.IsValueType || Nullable.GetUnderlyingType(type) != null : type.IsInstanceOfType(value) || value is string || value is IConvertible;

        void ConnectEvent(object target, EventInfo eventInfo, string handlerName, IXmlLineInfo where)
        {
            for (var type = _root.GetType(); type != null; type = type.BaseType)
            {
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(m => m.Name == handlerName))
                {
                    var handler = method.IsStatic
                        ? Delegate.CreateDelegate(eventInfo.EventHandlerType, method, false)
                        : Delegate.CreateDelegate(eventInfo.EventHandlerType, _root, method, false);
                    if (handler != null)
                    {
                        eventInfo.AddEventHandler(target, handler);
                        return;
                    }
                }
            }
            throw new XamlParseException($"No method {handlerName} with correct signature found on type {_root.GetType()}", where);
        }

        static BindableProperty FindBindableProperty(Type type, string name)
        {
            var field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field != null && field.FieldType == typeof(BindableProperty))
                return (BindableProperty)field.GetValue(null);
            var property = type.GetProperty(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            return property?.PropertyType == typeof(BindableProperty) ? (BindableProperty)property.GetValue(null) : null;
        }

        static PropertyInfo FindProperty(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;
            }
            return null;
        }

        static string ContentPropertyName(Type type)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var attribute = t.GetCustomAttribute<ContentPropertyAttribute>(false);
                if (attribute != null)
                    return attribute.Name;
            }
            return null;
        }

        static bool HasTypeConverter(Type type)
            => type.GetCustomAttributes(true).Any(a => a.GetType().Name == "TypeConverterAttribute");

        /// <summary>"Name" against the type the enclosing Style/Trigger/VisualState targets, or "prefix:Type.Name".</summary>
        BindableProperty ResolveBindableProperty(string text, XElement context)
        {
            Type type;
            var name = text.Trim();
            int dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                type = ResolveTypeName(name.Substring(0, dot), context);
                name = name.Substring(dot + 1);
            }
            else
                type = TargetTypeOfParents();
            var property = type == null ? null : FindBindableProperty(type, name);
            return property ?? throw new XamlParseException($"Cannot resolve property \"{text}\" on type \"{type?.Name ?? "(no TargetType)"}\"", context);
        }

        Type TargetTypeOfParents()
        {
            for (int i = _parents.Count - 1; i >= 0; i--)
            {
                var parent = _parents[i];
                if (parent is Element)
                    return parent.GetType();
                if (FindProperty(parent.GetType(), "TargetType")?.GetValue(parent) is Type type)
                    return type;
            }
            return null;
        }

        #endregion

        #region Types

        static bool IsX(string ns) => ns == X2009 || ns == X2006;

        static string XAttr(XElement e, string name)
            => (e.Attribute(XName.Get(name, X2009)) ?? e.Attribute(XName.Get(name, X2006)))?.Value;

        bool IsIgnored(XElement e) => _ignorable.Contains(e.Name.NamespaceName);

        /// <summary>"prefix:Name" (or "Name" in the default xmlns) to a type.</summary>
        internal Type ResolveTypeName(string qualified, XElement context)
        {
            qualified = qualified.Trim();
            int colon = qualified.IndexOf(':');
            var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualified.Substring(0, colon));
            if (ns == null)
                throw new XamlParseException($"Undeclared xmlns prefix in \"{qualified}\"", context);
            return ResolveType(ns.NamespaceName, qualified.Substring(colon + 1), null, context);
        }

        /// <summary>Finds a type from its xmlns and name: Xamarin.Forms (and .Xaml), clr-namespace:NS[;assembly=A], x: primitives and extensions.</summary>
        internal Type ResolveType(string ns, string name, string typeArguments, XElement context, bool extension = false)
        {
            Type[] args = null;
            if (!string.IsNullOrEmpty(typeArguments))
                args = typeArguments.Split(',').Select(a => ResolveTypeName(a, context)).ToArray();
            var key = ns + "|" + name + "|" + (args?.Length ?? 0) + "|" + extension;
            Type type;
            lock (TypeCache)
                TypeCache.TryGetValue(key, out type);
            if (type == null)
            {
                type = FindType(ns, name, args?.Length ?? 0, extension);
                if (type == null)
                    throw new XamlParseException($"Type {name} not found in xmlns {ns}", context);
                lock (TypeCache)
                    TypeCache[key] = type;
            }
            return args != null && type.IsGenericTypeDefinition ? type.MakeGenericType(args) : type;
        }

        Type FindType(string ns, string name, int arity, bool extension)
        {
            var names = extension ? new[] { name + "Extension", name } : new[] { name, name + "Extension" };
            if (arity > 0)
                names = names.Select(n => n + "`" + arity).ToArray();
            if (IsX(ns))
            {
                foreach (var n in names)
                    if (Primitives.TryGetValue(n, out var primitive))
                        return primitive;
                return null;
            }
            string[] namespaces;
            Assembly preferred = null;
            // Only the Xamarin.Forms xmlns, clr-namespace: and using: URIs and the x: namespaces
            // are mapped here, and any other URI gives null and so a "Type ... not found" error,
            // unlike Xamarin.Forms, which also maps URIs that assemblies declare with
            // XmlnsDefinitionAttribute to their CLR namespaces.
            if (ns == FormsUri)
            {
                namespaces = new[] { "Xamarin.Forms", "Xamarin.Forms.Xaml" };
                preferred = typeof(Element).Assembly;
            }
            else if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal) || ns.StartsWith("using:", StringComparison.Ordinal))
            {
                var parts = ns.Substring(ns.IndexOf(':') + 1).Split(';');
                namespaces = new[] { parts[0].Trim() };
                var assemblyName = parts.Skip(1).Select(p => p.Trim()).FirstOrDefault(p => p.StartsWith("assembly=", StringComparison.Ordinal))?.Substring(9);
                if (assemblyName != null)
                {
                    try
                    {
                        preferred = Assembly.Load(assemblyName);
                    }
                    catch (Exception)
                    {
                        preferred = null;
                    }
                }
            }
            else
                return null;

            var assemblies = new List<Assembly>();
            foreach (var a in new[] { preferred, _assembly, typeof(Element).Assembly }.Concat(AppDomain.CurrentDomain.GetAssemblies()))
                if (a != null && !assemblies.Contains(a))
                    assemblies.Add(a);
            var found = Search(assemblies, names, namespaces, extension);
            if (found != null || _assembly == null)
                return found;
            var referenced = new List<Assembly>();
            foreach (var reference in _assembly.GetReferencedAssemblies())
            {
                try
                {
                    referenced.Add(Assembly.Load(reference));
                }
                catch (Exception)
                {
                }
            }
            return Search(referenced, names, namespaces, extension);
        }

        static Type Search(List<Assembly> assemblies, string[] names, string[] namespaces, bool extension)
        {
            foreach (var n in names)
                foreach (var space in namespaces)
                    foreach (var assembly in assemblies)
                    {
                        var type = assembly.GetType(space + "." + n);
                        if (type != null && (!extension || typeof(IMarkupExtension).IsAssignableFrom(type)))
                            return type;
                    }
            return null;
        }

        #endregion
    }
}
