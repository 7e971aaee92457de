// Stand-in for Xamarin.Forms.Xaml's markup extensions and the services they ask the loader for: {Binding},
// {StaticResource}, {DynamicResource}, {x:Static}, {x:Type}, {x:Null}, {x:Reference}, x:Array, {OnPlatform}, {OnIdiom}.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Xamarin.Forms.Xaml
{
    public interface IMarkupExtension
    {
        object ProvideValue(IServiceProvider serviceProvider);
    }

    public interface IMarkupExtension<out T> : IMarkupExtension
    {
        new T ProvideValue(IServiceProvider serviceProvider);
    }

    /// <summary>The object and property a markup extension's value goes to.</summary>
    public interface IProvideValueTarget
    {
        object TargetProperty { get; }
    }

    /// <summary>The objects being built around the target, innermost first (for resource look-up).</summary>
    public interface IProvideParentValues : IProvideValueTarget
    {
        IEnumerable<object> ParentObjects { get; }
    }

    public interface IRootObjectProvider
    {
        object RootObject { get; }
    }

    public interface IXamlTypeResolver
    {
        Type Resolve(string qualifiedTypeName, IServiceProvider serviceProvider = null);
    }

    public interface IReferenceProvider
    {
        object FindByName(string name);
    }

    public interface IXmlLineInfoProvider
    {
        IXmlLineInfo XmlLineInfo { get; }
    }

    /// <summary>{Binding Path, Mode=, Converter=, ConverterParameter=, StringFormat=, Source=, FallbackValue=, TargetNullValue=}.</summary>
    [ContentProperty(nameof(Path))]
    public sealed class BindingExtension : IMarkupExtension<BindingBase>
    {
        public string Path { get; set; } = Binding.SelfPath;
        public BindingMode Mode { get; set; } = BindingMode.Default;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string StringFormat { get; set; }
        public object Source { get; set; }
        public string UpdateSourceEventName { get; set; }
        public object TargetNullValue { get; set; }
        public object FallbackValue { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            var binding = new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source) { UpdateSourceEventName = UpdateSourceEventName };
            if (TargetNullValue != null)
                binding.TargetNullValue = TargetNullValue;
            if (FallbackValue != null)
                binding.FallbackValue = FallbackValue;
            return binding;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>{StaticResource Key}: the enclosing elements' resources, then the root's parents, then the application's.</summary>
    [ContentProperty(nameof(Key))]
    public sealed class StaticResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                throw new XamlParseException("you must specify a key in {StaticResource}", LineInfo(serviceProvider));
            if (TryFind(serviceProvider, Key, out var value))
                return value;
            throw new XamlParseException($"StaticResource not found for key {Key}", LineInfo(serviceProvider));
        }

        internal static bool TryFind(IServiceProvider serviceProvider, string key, out object value)
        {
            Element last = null;
            if (serviceProvider?.GetService(typeof(IProvideParentValues)) is IProvideParentValues parents)
            {
                foreach (var parent in parents.ParentObjects)
                {
                    if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out value))
                        return true;
                    if (parent is Element element)
                    {
                        last = element;
                        if (element.ResourcesOrNull != null && element.ResourcesOrNull.TryGetValue(key, out value))
                            return true;
                    }
                }
            }
            if (last != null)
                return last.TryGetResource(key, out value);
            var resources = Application.Current?.ResourcesOrNull;
            if (resources != null && resources.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }

        internal static IXmlLineInfo LineInfo(IServiceProvider serviceProvider)
            => (serviceProvider?.GetService(typeof(IXmlLineInfoProvider)) as IXmlLineInfoProvider)?.XmlLineInfo;
    }

    /// <summary>{DynamicResource Key}: the loader binds the property to the key (updated when the key becomes reachable).</summary>
    [ContentProperty(nameof(Key))]
    public sealed class DynamicResourceExtension : IMarkupExtension
    {
        public string Key { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (Key == null)
                throw new XamlParseException("DynamicResource markup require a Key", StaticResourceExtension.LineInfo(serviceProvider));
            return new DynamicResourceReference(Key);
        }
    }

    /// <summary>What {DynamicResource} gives the loader.</summary>
    internal sealed class DynamicResourceReference
    {
        public DynamicResourceReference(string key) => Key = key;

        public string Key { get; }
    }

    /// <summary>{x:Static prefix:Type.Member}: a static field, property or constant.</summary>
    [ContentProperty(nameof(Member))]
    public sealed class StaticExtension : IMarkupExtension
    {
        public string Member { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var resolver = serviceProvider?.GetService(typeof(IXamlTypeResolver)) as IXamlTypeResolver;
            int dot = Member?.LastIndexOf('.') ?? -1;
            if (resolver == null || dot < 1)
                throw new XamlParseException("Syntax for x:Static is [Member=][prefix:]typeName.staticMemberName", StaticResourceExtension.LineInfo(serviceProvider));
            var type = resolver.Resolve(Member.Substring(0, dot), serviceProvider);
            var name = Member.Substring(dot + 1);
            for (var t = type; t != null; t = t.BaseType)
            {
                var field = t.GetField(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (field != null)
                    return field.GetValue(null);
                var property = t.GetProperty(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly);
                if (property != null)
                    return property.GetValue(null);
            }
            throw new XamlParseException($"No static member found for {Member}", StaticResourceExtension.LineInfo(serviceProvider));
        }
    }

    /// <summary>{x:Type prefix:TypeName}.</summary>
    [ContentProperty(nameof(TypeName))]
    public sealed class TypeExtension : IMarkupExtension<Type>
    {
        public string TypeName { get; set; }

        public Type ProvideValue(IServiceProvider serviceProvider)
        {
            if (!(serviceProvider?.GetService(typeof(IXamlTypeResolver)) is IXamlTypeResolver resolver))
                throw new ArgumentException("No IXamlTypeResolver in IServiceProvider");
            return resolver.Resolve(TypeName, serviceProvider);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }

    /// <summary>{x:Null}.</summary>
    public sealed class NullExtension : IMarkupExtension
    {
        public object ProvideValue(IServiceProvider serviceProvider) => null;
    }

    /// <summary>{x:Reference Name}: an element named in this XAML (or in the page around a template).</summary>
    [ContentProperty(nameof(Name))]
    public sealed class ReferenceExtension : IMarkupExtension
    {
        public string Name { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            var value = (serviceProvider?.GetService(typeof(IReferenceProvider)) as IReferenceProvider)?.FindByName(Name);
            if (value == null)
                throw new UnresolvedReferenceException($"Can not find the object referenced by `{Name}`", StaticResourceExtension.LineInfo(serviceProvider));
            return value;
        }
    }

    /// <summary>Thrown by x:Reference when the name is not known yet (the loader retries once the file is read).</summary>
    internal sealed class UnresolvedReferenceException : XamlParseException
    {
        public UnresolvedReferenceException(string message, IXmlLineInfo xmlInfo)
            : base(message, xmlInfo)
        {
        }
    }

    /// <summary>&lt;x:Array Type="..."&gt; items &lt;/x:Array&gt;.</summary>
    [ContentProperty(nameof(Items))]
    public sealed class ArrayExtension : IMarkupExtension<Array>
    {
        public Type Type { get; set; }
        public IList Items { get; } = new ArrayList();

        public Array ProvideValue(IServiceProvider serviceProvider)
        {
            if (Type == null)
                throw new InvalidOperationException("Type argument mandatory for x:Array");
            var array = Array.CreateInstance(Type, Items.Count);
            for (int i = 0; i < Items.Count; i++)
                array.SetValue(Items[i], i);
            return array;
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider) => ProvideValue(serviceProvider);
    }
}

namespace Xamarin.Forms
{
    using Xamarin.Forms.Xaml;

    /// <summary>{OnPlatform Android=.., iOS=.., Default=..}: the value for <see cref="Device.RuntimePlatform"/>.</summary>
    [ContentProperty(nameof(Default))]
    public sealed class OnPlatformExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Android { get; set; }
        public object GTK { get; set; }
        public object iOS { get; set; }
        public object macOS { get; set; }
        public object Tizen { get; set; }
        public object UWP { get; set; }
        public object WPF { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            object value;
            switch (Device.RuntimePlatform)
            {
                case "Android": value = Android; break;
                case "GTK": value = GTK; break;
                case "iOS": value = iOS; break;
                case "macOS": value = macOS; break;
                case "Tizen": value = Tizen; break;
                case "UWP": value = UWP; break;
                case "WPF": value = WPF; break;
                default: value = null; break;
            }
            return OnIdiomExtension.Finish(value ?? Default, Converter, ConverterParameter, serviceProvider);
        }
    }

    /// <summary>{OnIdiom Phone=.., Tablet=.., Default=..}: the value for <see cref="Device.Idiom"/>.</summary>
    [ContentProperty(nameof(Default))]
    public sealed class OnIdiomExtension : IMarkupExtension
    {
        public object Default { get; set; }
        public object Phone { get; set; }
        public object Tablet { get; set; }
        public object Desktop { get; set; }
        public object TV { get; set; }
        public object Watch { get; set; }
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            object value;
            switch (Device.Idiom)
            {
                case TargetIdiom.Phone: value = Phone; break;
                case TargetIdiom.Tablet: value = Tablet; break;
                case TargetIdiom.Desktop: value = Desktop; break;
                case TargetIdiom.TV: value = TV; break;
                case TargetIdiom.Watch: value = Watch; break;
                default: value = null; break;
            }
            return Finish(value ?? Default, Converter, ConverterParameter, serviceProvider);
        }

        internal static object Finish(object value, IValueConverter converter, object parameter, IServiceProvider serviceProvider)
        {
            // With no converter, the chosen value is returned as given, so a XAML string such as
            // "10" stays a string. Xamarin.Forms instead converts it to the target property's type
            // with the property's type converter.
            if (converter == null)
                return value;
            var target = (serviceProvider?.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget)?.TargetProperty;
            var targetType = (target as BindableProperty)?.ReturnType ?? (target as PropertyInfo)?.PropertyType ?? typeof(object);
            return converter.Convert(value, targetType, parameter, CultureInfo.CurrentUICulture);
        }
    }
}
