// Stand-in for Xamarin.Forms' bindings: BindingBase, Binding (paths, modes, converters), IValueConverter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>Converts a bound value on its way to the target and back.</summary>
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    /// <summary>Base of bindings.</summary>
    public abstract class BindingBase
    {
        /// <summary>
        /// Mode, StringFormat, FallbackValue and TargetNullValue are plain properties in this stub,
        /// so they can be changed while the binding is applied; Xamarin.Forms throws
        /// InvalidOperationException when a binding is changed while it is applied.
        /// </summary>
        public BindingMode Mode { get; set; }
        public string StringFormat { get; set; }
        public object FallbackValue { get; set; } = BindableProperty.UnsetValue;
        public object TargetNullValue { get; set; } = BindableProperty.UnsetValue;

        internal BindableObject Target { get; private set; }
        internal BindableProperty TargetProperty { get; private set; }
        internal bool IsApplied => Target != null;

        internal BindingMode GetRealizedMode(BindableProperty property)
            => Mode != BindingMode.Default ? Mode : property.DefaultBindingMode;

        internal virtual void Apply(BindableObject target, BindableProperty property)
        {
            Target = target;
            TargetProperty = property;
        }

        internal virtual void Unapply()
        {
            Target = null;
            TargetProperty = null;
        }

        /// <summary>Evaluates again (the binding context changed).</summary>
        internal abstract void Reapply();

        /// <summary>Writes the target's value back to the source (TwoWay, OneWayToSource).</summary>
        internal abstract void ApplyToSource();

        internal abstract BindingBase Clone();
    }

    /// <summary>A binding to a property path of the binding context (or of <see cref="Source"/>).</summary>
    public sealed class Binding : BindingBase
    {
        /// <summary>Returned by a converter to leave the target as it is.</summary>
        public static readonly object DoNothing = new object();

        public const string SelfPath = ".";

        readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> _listeners = new List<(INotifyPropertyChanged, PropertyChangedEventHandler)>();
        bool _sourceSet;
        object _source;
        object _appliedSource;

        public Binding()
        {
        }

        public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter converter = null, object converterParameter = null,
            string stringFormat = null, object source = null)
        {
            // A null, empty or blank path is accepted here and then acts like the self path;
            // Xamarin.Forms' constructor throws ArgumentNullException for a null path and
            // ArgumentException for an empty or whitespace one.
            Path = path;
            Mode = mode;
            Converter = converter;
            ConverterParameter = converterParameter;
            StringFormat = stringFormat;
            if (source != null)
                Source = source;
        }

        /// <summary>
        /// Path, Converter, ConverterParameter and Source can be set while the binding is applied
        /// in this stub; Xamarin.Forms throws InvalidOperationException for that.
        /// </summary>
        public string Path { get; set; } = SelfPath;
        public IValueConverter Converter { get; set; }
        public object ConverterParameter { get; set; }
        public string UpdateSourceEventName { get; set; }

        public object Source
        {
            get => _source;
            set
            {
                _source = value;
                _sourceSet = value != null;
            }
        }

        internal override BindingBase Clone() => new Binding(Path, Mode, Converter, ConverterParameter, StringFormat, Source)
        {
            FallbackValue = FallbackValue,
            TargetNullValue = TargetNullValue,
            UpdateSourceEventName = UpdateSourceEventName
        };

        internal override void Apply(BindableObject target, BindableProperty property)
        {
            base.Apply(target, property);
            Reapply();
        }

        internal override void Unapply()
        {
            Unsubscribe();
            _appliedSource = null;
            base.Unapply();
        }

        object CurrentSource
        {
            get
            {
                if (_sourceSet)
                    return _source;
                return TargetProperty == BindableObject.BindingContextProperty ? Target.InheritedBindingContext : Target.BindingContext;
            }
        }

        internal override void Reapply() => ApplyFrom(CurrentSource);

        /// <summary>Applies the binding to a source: evaluates the path on it and listens to its changes.</summary>
        void ApplyFrom(object source)
        {
            if (Target == null)
                return;
            var mode = GetRealizedMode(TargetProperty);
            _appliedSource = source;
            Unsubscribe();
            if (mode == BindingMode.OneWayToSource)
            {
                Subscribe(source);
                ApplyToSource();
                return;
            }
            if (mode != BindingMode.OneTime)
                Subscribe(source);
            ApplyToTarget(source);
        }

        void ApplyToTarget(object source)
        {
            var target = Target;
            var property = TargetProperty;
            if (target == null)
                return;
            object value;
            bool found = TryEvaluate(source, out value);
            if (!found)
                value = FallbackValue != BindableProperty.UnsetValue ? FallbackValue : property.DefaultValue;
            else
            {
                if (Converter != null)
                    value = Converter.Convert(value, property.ReturnType, ConverterParameter, CultureInfo.CurrentUICulture);
                if (value == DoNothing)
                    return;
                if (value == BindableProperty.UnsetValue)
                    value = FallbackValue != BindableProperty.UnsetValue ? FallbackValue : property.DefaultValue;
                if (value == null && TargetNullValue != BindableProperty.UnsetValue)
                    value = TargetNullValue;
                if (StringFormat != null && value != null)
                    value = string.Format(CultureInfo.CurrentUICulture, StringFormat, value);
            }
            if (!property.TryConvert(ref value))
                value = property.DefaultValue;
            target.SetValueCore(property, value, BindableObject.SetMode.Binding);
        }

        internal override void ApplyToSource()
        {
            var target = Target;
            if (target == null)
                return;
            var mode = GetRealizedMode(TargetProperty);
            if (mode != BindingMode.TwoWay && mode != BindingMode.OneWayToSource)
                return;
            var steps = PathStep.Parse(Path);
            if (steps.Count == 0)
                return;
            // As Xamarin.Forms: to the source the binding was applied to, not a binding context it has not been applied to yet.
            object owner = _appliedSource;
            for (int i = 0; i < steps.Count - 1 && owner != null; i++)
                if (!steps[i].TryGet(owner, out owner))
                    return;
            if (owner == null)
                return;
            var last = steps[steps.Count - 1];
            object value = target.GetValue(TargetProperty);
            var memberType = last.MemberType(owner);
            if (memberType == null)
                return;
            if (Converter != null)
                value = Converter.ConvertBack(value, memberType, ConverterParameter, CultureInfo.CurrentUICulture);
            if (value == DoNothing)
                return;
            try
            {
                if (value != null && !memberType.IsInstanceOfType(value))
                    value = ValueConverters.ConvertTo(value, memberType);
                last.TrySet(owner, value);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
            {
                // Like Xamarin.Forms: a value the source cannot take leaves the source unchanged.
            }
        }

        bool TryEvaluate(object source, out object value)
        {
            value = source;
            foreach (var step in PathStep.Parse(Path))
            {
                if (value == null)
                    return false;
                if (!step.TryGet(value, out value))
                    return false;
            }
            return true;
        }

        void Subscribe(object source)
        {
            object current = source;
            foreach (var step in PathStep.Parse(Path))
            {
                if (current == null)
                    break;
                Listen(current, step.ChangeName);
                if (!step.TryGet(current, out current))
                    break;
            }
        }

        void Listen(object obj, string name)
        {
            if (!(obj is INotifyPropertyChanged npc))
                return;
            PropertyChangedEventHandler handler = (s, e) =>
            {
                // As Xamarin.Forms: evaluated again on the source it was applied to
                if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name || (name == "Item" && e.PropertyName.StartsWith("Item[")))
                    ApplyFrom(_appliedSource);
            };
            npc.PropertyChanged += handler;
            _listeners.Add((npc, handler));
        }

        void Unsubscribe()
        {
            foreach (var (source, handler) in _listeners)
                source.PropertyChanged -= handler;
            _listeners.Clear();
        }

        /// <summary>One step of a binding path: a property name or an indexer.</summary>
        sealed class PathStep
        {
            static readonly Dictionary<string, List<PathStep>> Cache = new Dictionary<string, List<PathStep>>();

            string _name;
            string _index;

            public string ChangeName => _index != null ? (_name ?? "Item") : _name;

            public static List<PathStep> Parse(string path)
            {
                path = path?.Trim() ?? SelfPath;
                lock (Cache)
                {
                    if (Cache.TryGetValue(path, out var steps))
                        return steps;
                    steps = new List<PathStep>();
                    foreach (var raw in path.Split('.'))
                    {
                        var part = raw.Trim();
                        if (part.Length == 0)
                            continue;
                        int bracket = part.IndexOf('[');
                        if (bracket < 0)
                        {
                            steps.Add(new PathStep { _name = part });
                            continue;
                        }
                        if (bracket > 0)
                            steps.Add(new PathStep { _name = part.Substring(0, bracket) });
                        foreach (var idx in part.Substring(bracket).Split(new[] { '[', ']' }, StringSplitOptions.RemoveEmptyEntries))
                            steps.Add(new PathStep { _index = idx.Trim() });
                    }
                    Cache[path] = steps;
                    return steps;
                }
            }

            public bool TryGet(object obj, out object value)
            {
                value = null;
                if (_index == null)
                {
                    var prop = FindProperty(obj.GetType(), _name);
                    if (prop == null || !prop.CanRead)
                        return false;
                    value = prop.GetValue(obj);
                    return true;
                }
                if (obj is Array array)
                {
                    if (!int.TryParse(_index, out int i) || i < 0 || i >= array.Length)
                        return false;
                    value = array.GetValue(i);
                    return true;
                }
                var indexer = FindIndexer(obj.GetType(), out object key);
                if (indexer == null)
                    return false;
                try
                {
                    value = indexer.GetValue(obj, new[] { key });
                    return true;
                }
                catch (TargetInvocationException)
                {
                    return false;
                }
            }

            public Type MemberType(object obj)
            {
                if (_index == null)
                    return FindProperty(obj.GetType(), _name)?.PropertyType;
                if (obj is Array array)
                    return array.GetType().GetElementType();
                return FindIndexer(obj.GetType(), out _)?.PropertyType;
            }

            public void TrySet(object obj, object value)
            {
                if (_index == null)
                {
                    var prop = FindProperty(obj.GetType(), _name);
                    if (prop != null && prop.CanWrite && prop.SetMethod.IsPublic)
                        prop.SetValue(obj, value);
                    return;
                }
                if (obj is Array array && int.TryParse(_index, out int i))
                {
                    array.SetValue(value, i);
                    return;
                }
                var indexer = FindIndexer(obj.GetType(), out object key);
                if (indexer != null && indexer.CanWrite)
                    indexer.SetValue(obj, value, new[] { key });
            }

            static PropertyInfo FindProperty(Type type, string name)
            {
                try
                {
                    return type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
                }
                catch (AmbiguousMatchException)
                {
                    return type.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
                }
            }

            PropertyInfo FindIndexer(Type type, out object key)
            {
                key = null;
                foreach (var prop in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    var pars = prop.GetIndexParameters();
                    if (pars.Length != 1)
                        continue;
                    try
                    {
                        key = ValueConverters.Convert(_index, pars[0].ParameterType, null);
                        return prop;
                    }
                    catch (Exception)
                    {
                        // try the next indexer
                    }
                }
                return null;
            }
        }
    }
}
