// Stand-in for Xamarin.Forms.Xaml's markup extension parsing in attributes ("{Binding Path, Mode=TwoWay, Converter=
// {StaticResource X}, StringFormat='{0:dd}'}") and the service provider markup extensions get from the loader.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    internal sealed partial class XamlLoader
    {
        #region Markup extensions

        /// <summary>Parses "{Type positional, Name=value, Name='quoted', Name={Nested ...}}" and provides its value.</summary>
        sealed class MarkupParser
        {
            readonly string _text;
            readonly XElement _context;
            int _pos;

            public MarkupParser(string text, XElement context)
            {
                _text = text;
                _context = context;
            }

            public object Parse(XamlLoader loader, ServiceProvider services)
            {
                var value = ParseExtension(loader, services);
                SkipSpaces();
                if (_pos != _text.Length)
                    throw Error("unexpected text after the markup extension");
                return value;
            }

            object ParseExtension(XamlLoader loader, ServiceProvider services)
            {
                Expect('{');
                SkipSpaces();
                int start = _pos;
                while (_pos < _text.Length && !char.IsWhiteSpace(_text[_pos]) && _text[_pos] != '}' && _text[_pos] != ',')
                    _pos++;
                var typeName = _text.Substring(start, _pos - start);
                int colon = typeName.IndexOf(':');
                var ns = colon < 0 ? _context.GetDefaultNamespace() : _context.GetNamespaceOfPrefix(typeName.Substring(0, colon));
                if (ns == null)
                    throw Error($"undeclared prefix in {typeName}");
                var type = loader.ResolveType(ns.NamespaceName, typeName.Substring(colon + 1), null, _context, true);
                var extension = Activator.CreateInstance(type);
                var inner = new ServiceProvider(loader, extension, null, services.LineInfoSource, services.ParentsOverride);

                SkipSpaces();
                while (_pos < _text.Length && _text[_pos] != '}')
                {
                    var (name, raw, nested) = ParseArgument(loader, inner);
                    name = name ?? ContentPropertyName(type) ?? throw Error($"{typeName} takes no positional argument");
                    var property = FindProperty(type, name) ?? throw Error($"{typeName} has no property {name}");
                    object value = nested ? raw : loader.ConvertText((string)raw, property.PropertyType, property, _context);
                    if (value is DynamicResourceReference dynamic && StaticResourceExtension.TryFind(inner, dynamic.Key, out var resource))
                        value = resource;
                    if (value != null && !property.PropertyType.IsInstanceOfType(value))
                        value = loader.ConvertObject(value, property.PropertyType, property, _context);
                    property.SetValue(extension, value);
                    SkipSpaces();
                    if (_pos < _text.Length && _text[_pos] == ',')
                    {
                        _pos++;
                        SkipSpaces();
                    }
                }
                Expect('}');
                var target = new ServiceProvider(loader, services.TargetObject, services.TargetProperty, services.LineInfoSource, services.ParentsOverride);
                return ((IMarkupExtension)extension).ProvideValue(target);
            }

            (string Name, object Value, bool Nested) ParseArgument(XamlLoader loader, ServiceProvider services)
            {
                string name = null;
                int save = _pos;
                while (_pos < _text.Length && (char.IsLetterOrDigit(_text[_pos]) || _text[_pos] == '_' || _text[_pos] == '.' || _text[_pos] == ':'))
                    _pos++;
                int end = _pos;
                SkipSpaces();
                if (end > save && _pos < _text.Length && _text[_pos] == '=')
                {
                    name = _text.Substring(save, end - save);
                    _pos++;
                    SkipSpaces();
                }
                else
                    _pos = save;
                if (_pos < _text.Length && _text[_pos] == '{')
                {
                    if (_pos + 1 < _text.Length && _text[_pos + 1] == '}')
                    {
                        _pos += 2;
                        return (name, ReadPlain(), false);
                    }
                    return (name, ParseExtension(loader, services), true);
                }
                if (_pos < _text.Length && (_text[_pos] == '\'' || _text[_pos] == '"'))
                    return (name, ReadQuoted(), false);
                return (name, ReadPlain(), false);
            }

            string ReadQuoted()
            {
                char quote = _text[_pos++];
                var sb = new StringBuilder();
                while (_pos < _text.Length && _text[_pos] != quote)
                {
                    if (_text[_pos] == '\\' && _pos + 1 < _text.Length)
                        _pos++;
                    sb.Append(_text[_pos++]);
                }
                Expect(quote);
                return sb.ToString();
            }

            string ReadPlain()
            {
                var sb = new StringBuilder();
                int depth = 0;
                while (_pos < _text.Length)
                {
                    char c = _text[_pos];
                    if (c == '\\' && _pos + 1 < _text.Length)
                    {
                        sb.Append(_text[_pos + 1]);
                        _pos += 2;
                        continue;
                    }
                    if (c == '{')
                        depth++;
                    else if (c == '}')
                    {
                        if (depth == 0)
                            break;
                        depth--;
                    }
                    else if (c == ',' && depth == 0)
                        break;
                    sb.Append(c);
                    _pos++;
                }
                return sb.ToString().Trim();
            }

            void SkipSpaces()
            {
                while (_pos < _text.Length && char.IsWhiteSpace(_text[_pos]))
                    _pos++;
            }

            void Expect(char c)
            {
                if (_pos >= _text.Length || _text[_pos] != c)
                    throw Error($"'{c}' expected at {_pos + 1}");
                _pos++;
            }

            XamlParseException Error(string message) => new XamlParseException($"Invalid markup extension \"{_text}\": {message}", _context);
        }

        /// <summary>What a markup extension may ask for: target, enclosing objects, root, names, types, position.</summary>
        sealed class ServiceProvider : IServiceProvider, IProvideParentValues, IRootObjectProvider, IXamlTypeResolver, IReferenceProvider, IXmlLineInfoProvider
        {
            readonly XamlLoader _loader;

            public ServiceProvider(XamlLoader loader, object targetObject, object targetProperty, IXmlLineInfo where, List<object> parents = null)
            {
                _loader = loader;
                TargetObject = targetObject;
                TargetProperty = targetProperty;
                LineInfoSource = where;
                ParentsOverride = parents ?? new List<object>(loader._parents);
            }

            public object TargetObject { get; }
            public object TargetProperty { get; }
            public IXmlLineInfo LineInfoSource { get; }
            public List<object> ParentsOverride { get; }
            public IXmlLineInfo XmlLineInfo => LineInfoSource;
            public object RootObject => _loader._root;

            XElement Context => LineInfoSource as XElement ?? (LineInfoSource as XAttribute)?.Parent;

            public IEnumerable<object> ParentObjects
            {
                get
                {
                    if (TargetObject != null && (ParentsOverride.Count == 0 || !ReferenceEquals(ParentsOverride[ParentsOverride.Count - 1], TargetObject)))
                        yield return TargetObject;
                    for (int i = ParentsOverride.Count - 1; i >= 0; i--)
                        yield return ParentsOverride[i];
                }
            }

            /// <summary>
            /// A service type this class does not implement gives null in this stub, whereas the
            /// service provider of the Xamarin.Forms loader also supplies others, such as an
            /// IValueConverterProvider.
            /// </summary>
            public object GetService(Type serviceType) => serviceType.IsInstanceOfType(this) ? this : null;

            public Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null) => _loader.ResolveTypeName(qualifiedTypeName, Context);

            public object FindByName(string name)
            {
                for (var loader = _loader; loader != null; loader = loader._outer)
                {
                    var value = loader._scope.FindByName(name);
                    if (value != null)
                        return value;
                }
                return null;
            }
        }

        sealed class LineInfo : IXmlLineInfo
        {
            public LineInfo(int line, int position)
            {
                LineNumber = line;
                LinePosition = position;
            }

            public int LineNumber { get; }
            public int LinePosition { get; }
            public bool HasLineInfo() => true;
        }

        #endregion
    }
}
