// Stand-in for Xamarin.Forms' resources and styling: ResourceDictionary, Style, Setter, triggers, behaviors, visual states.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>Keyed resources with merged dictionaries; a style added without a key applies to its target type.</summary>
    public class ResourceDictionary : IDictionary<string, object>
    {
        readonly Dictionary<string, object> _inner = new Dictionary<string, object>();
        readonly ObservableCollection<ResourceDictionary> _merged = new ObservableCollection<ResourceDictionary>();

        public ResourceDictionary()
        {
            _merged.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (ResourceDictionary d in e.NewItems)
                        d.Changed += (s2, e2) => OnChanged();
                OnChanged();
            };
        }

        internal event EventHandler Changed;

        public ICollection<ResourceDictionary> MergedDictionaries => _merged;

        public object this[string key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                    return value;
                throw new KeyNotFoundException($"The resource '{key}' is not present in the dictionary.");
            }
            set
            {
                _inner[key] = value;
                OnChanged();
            }
        }

        public ICollection<string> Keys => _inner.Keys;
        public ICollection<object> Values => _inner.Values;
        public int Count => _inner.Count;
        public bool IsReadOnly => false;

        public void Add(string key, object value)
        {
            if (_inner.ContainsKey(key))
                throw new ArgumentException($"A resource with the key '{key}' is already present in the ResourceDictionary.");
            _inner.Add(key, value);
            OnChanged();
        }

        /// <summary>Adds an implicit style (keyed by its target type).</summary>
        public void Add(Style style)
        {
            // A second implicit style for the same type silently replaces the first here, and a
            // style with a Class is stored alone under its key. Xamarin.Forms throws
            // ArgumentException on a duplicate type key, and keeps a list of all styles added for
            // the same class.
            var key = style.Class != null ? Style.StyleClassPrefix + style.Class : style.TargetType.FullName;
            _inner[key] = style;
            OnChanged();
        }

        /// <summary>Merges a dictionary.</summary>
        public void Add(ResourceDictionary mergedResourceDictionary) => _merged.Add(mergedResourceDictionary);

        public bool ContainsKey(string key) => TryGetValue(key, out _);

        public bool Remove(string key)
        {
            var removed = _inner.Remove(key);
            if (removed)
                OnChanged();
            return removed;
        }

        /// <summary>Finds a key here, then in the merged dictionaries (last merged wins).</summary>
        public bool TryGetValue(string key, out object value)
        {
            if (key != null && _inner.TryGetValue(key, out value))
                return true;
            foreach (var merged in _merged.Reverse())
                if (merged.TryGetValue(key, out value))
                    return true;
            value = null;
            return false;
        }

        public void Clear()
        {
            _inner.Clear();
            OnChanged();
        }

        void ICollection<KeyValuePair<string, object>>.Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);
        bool ICollection<KeyValuePair<string, object>>.Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_inner).Contains(item);
        void ICollection<KeyValuePair<string, object>>.CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_inner).CopyTo(array, arrayIndex);
        bool ICollection<KeyValuePair<string, object>>.Remove(KeyValuePair<string, object> item) => Remove(item.Key);

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        void OnChanged() => Changed?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A set of property values for elements of a target type.</summary>
    [ContentProperty(nameof(Setters))]
    public sealed class Style
    {
        internal const string StyleClassPrefix = "Xamarin.Forms.StyleClass.";

        readonly Dictionary<BindableObject, List<IAttachedObject>> _attached = new Dictionary<BindableObject, List<IAttachedObject>>();

        /// <summary>
        /// This stub's Style can be built with no target type. In Xamarin.Forms, the target type is
        /// a required constructor argument and there is no parameterless constructor.
        /// </summary>
        public Style()
        {
        }

        public Type TargetType { get; set; }
        public Style BasedOn { get; set; }
        public string BaseResourceKey { get; set; }
        public bool ApplyToDerivedTypes { get; set; }
        public string Class { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        /// <summary>
        /// This stub's Style has no Behaviors list. Xamarin.Forms' Style has one and attaches its
        /// behaviors to each target together with its triggers.
        /// </summary>
        public IList<TriggerBase> Triggers { get; } = new List<TriggerBase>();

        internal void Apply(Element target)
        {
            var basedOn = BasedOn;
            if (basedOn == null && BaseResourceKey != null && target.TryGetResource(BaseResourceKey, out var b))
                basedOn = b as Style;
            basedOn?.Apply(target);
            foreach (var setter in Setters)
                setter.Apply(target, BindableObject.SetMode.Style);
            var attached = new List<IAttachedObject>();
            foreach (var trigger in Triggers)
            {
                trigger.AttachTo(target);
                attached.Add(trigger);
            }
            _attached[target] = attached;
        }

        internal void Unapply(Element target)
        {
            if (_attached.TryGetValue(target, out var attached))
            {
                foreach (var a in attached)
                    a.DetachFrom(target);
                _attached.Remove(target);
            }
            foreach (var setter in Setters)
                setter.Unapply(target);
            var basedOn = BasedOn;
            if (basedOn == null && BaseResourceKey != null && target.TryGetResource(BaseResourceKey, out var b))
                basedOn = b as Style;
            basedOn?.Unapply(target);
        }
    }

    /// <summary>A property and the value a style, trigger or visual state gives it.</summary>
    [ContentProperty(nameof(Value))]
    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
        public string TargetName { get; set; }

        BindableObject Resolve(Element target)
            => TargetName == null ? target : target.FindByName(TargetName) as BindableObject;

        internal object GetValueFor(BindableObject target)
        {
            var value = Value;
            if (value is string s && Property.ReturnType != typeof(string) && Property.ReturnType != typeof(object))
                value = ValueConverters.Convert(s, Property.ReturnType, null);
            if (value is VisualStateGroupList groups)
                value = groups.Clone();
            return value;
        }

        internal void Apply(Element element, BindableObject.SetMode mode)
        {
            var target = Resolve(element);
            if (target == null || Property == null)
                return;
            if (Value is BindingBase binding)
            {
                if (mode != BindableObject.SetMode.Style || !target.IsManuallySet(Property))
                    target.SetBinding(Property, binding.Clone());
                return;
            }
            target.SetValueCore(Property, GetValueFor(target), mode);
        }

        internal void Unapply(Element element)
        {
            var target = Resolve(element);
            if (target == null || Property == null)
                return;
            if (Value is BindingBase && !target.IsManuallySet(Property))
                target.RemoveBinding(Property);
            target.ClearStyleValue(Property);
        }
    }

    /// <summary>Base of triggers: setters applied while a condition holds.</summary>
    [ContentProperty(nameof(Setters))]
    public abstract class TriggerBase : BindableObject, IAttachedObject
    {
        readonly Dictionary<BindableObject, Dictionary<BindableProperty, object>> _saved = new Dictionary<BindableObject, Dictionary<BindableProperty, object>>();

        protected TriggerBase(Type targetType) => TargetType = targetType;

        public Type TargetType { get; set; }
        /// <summary>
        /// This stub's TriggerBase has no EnterActions or ExitActions. In Xamarin.Forms, those
        /// actions run each time the trigger's condition starts or stops holding, next to the
        /// setters.
        /// </summary>
        public IList<Setter> Setters { get; } = new List<Setter>();

        public void AttachTo(BindableObject bindable)
        {
            OnAttachedTo(bindable);
            Evaluate(bindable);
        }

        public void DetachFrom(BindableObject bindable)
        {
            OnDetachingFrom(bindable);
            Leave(bindable);
        }

        internal abstract void OnAttachedTo(BindableObject bindable);
        internal abstract void OnDetachingFrom(BindableObject bindable);
        internal abstract bool Holds(BindableObject bindable);

        internal void Evaluate(BindableObject bindable)
        {
            if (Holds(bindable))
                Enter(bindable);
            else
                Leave(bindable);
        }

        void Enter(BindableObject bindable)
        {
            if (_saved.ContainsKey(bindable) || !(bindable is Element element))
                return;
            var saved = new Dictionary<BindableProperty, object>();
            _saved[bindable] = saved;
            foreach (var setter in Setters)
            {
                var target = setter.TargetName == null ? element : element.FindByName(setter.TargetName) as BindableObject;
                if (target == element && setter.Property != null && !saved.ContainsKey(setter.Property))
                    saved[setter.Property] = element.GetValue(setter.Property);
                setter.Apply(element, BindableObject.SetMode.Trigger);
            }
        }

        void Leave(BindableObject bindable)
        {
            if (!_saved.TryGetValue(bindable, out var saved))
                return;
            _saved.Remove(bindable);
            foreach (var pair in saved)
            {
                var binding = bindable.GetBinding(pair.Key);
                if (binding != null)
                    binding.Reapply();
                else
                    bindable.SetValueCore(pair.Key, pair.Value, SetMode.Trigger);
            }
        }

        /// <summary>True when a trigger value (maybe a string from XAML) equals an actual value.</summary>
        internal static bool ValueEquals(object expected, object actual)
        {
            if (Equals(expected, actual))
                return true;
            if (expected == null || actual == null)
                return false;
            if (expected is string s && !(actual is string))
            {
                try
                {
                    return Equals(ValueConverters.Convert(s, actual.GetType(), null), actual);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            return string.Equals(expected.ToString(), actual.ToString(), StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>Applies setters while a property of the element has a value.</summary>
    public sealed class Trigger : TriggerBase
    {
        readonly Dictionary<BindableObject, System.ComponentModel.PropertyChangedEventHandler> _handlers = new Dictionary<BindableObject, System.ComponentModel.PropertyChangedEventHandler>();

        /// <summary>
        /// The target type is left null here. In Xamarin.Forms, a Trigger takes its target type as
        /// a required constructor argument and has no parameterless constructor.
        /// </summary>
        public Trigger() : base(null)
        {
        }

        public BindableProperty Property { get; set; }
        public object Value { get; set; }

        internal override void OnAttachedTo(BindableObject bindable)
        {
            System.ComponentModel.PropertyChangedEventHandler handler = (s, e) =>
            {
                if (Property != null && e.PropertyName == Property.PropertyName)
                    Evaluate(bindable);
            };
            _handlers[bindable] = handler;
            bindable.PropertyChanged += handler;
        }

        internal override void OnDetachingFrom(BindableObject bindable)
        {
            if (_handlers.TryGetValue(bindable, out var handler))
                bindable.PropertyChanged -= handler;
            _handlers.Remove(bindable);
        }

        internal override bool Holds(BindableObject bindable) => Property != null && ValueEquals(Value, bindable.GetValue(Property));
    }

    /// <summary>Applies setters while a binding (on the element's context) has a value.</summary>
    public sealed class DataTrigger : TriggerBase
    {
        static int _count;
        readonly BindableProperty _watch;

        /// <summary>
        /// This parameterless constructor does not exist in Xamarin.Forms, where a DataTrigger must
        /// be given its target type.
        /// </summary>
        public DataTrigger() : this(null)
        {
        }

        public DataTrigger(Type targetType) : base(targetType)
        {
            _watch = BindableProperty.CreateAttached("DataTriggerValue" + ++_count, typeof(object), typeof(DataTrigger), null,
                propertyChanged: (b, o, n) => Evaluate(b));
        }

        public BindingBase Binding { get; set; }
        public object Value { get; set; }

        internal override void OnAttachedTo(BindableObject bindable)
        {
            if (Binding != null)
                bindable.SetBinding(_watch, Binding.Clone());
        }

        internal override void OnDetachingFrom(BindableObject bindable) => bindable.RemoveBinding(_watch);

        internal override bool Holds(BindableObject bindable) => Binding != null && ValueEquals(Value, bindable.GetValue(_watch));
    }

    /// <summary>Base of behaviors: code attached to a bindable object.</summary>
    public abstract class Behavior : BindableObject, IAttachedObject
    {
        internal Behavior(Type associatedType) => AssociatedType = associatedType;

        protected Type AssociatedType { get; }

        void IAttachedObject.AttachTo(BindableObject bindable)
        {
            if (bindable == null)
                throw new ArgumentNullException(nameof(bindable));
            if (!AssociatedType.IsInstanceOfType(bindable))
                throw new InvalidOperationException("bindable not an instance of AssociatedType");
            OnAttachedTo(bindable);
        }

        void IAttachedObject.DetachFrom(BindableObject bindable) => OnDetachingFrom(bindable);

        protected virtual void OnAttachedTo(BindableObject bindable)
        {
        }

        protected virtual void OnDetachingFrom(BindableObject bindable)
        {
        }
    }

    /// <summary>A behavior for views of type T.</summary>
    public abstract class Behavior<T> : Behavior where T : BindableObject
    {
        protected Behavior() : base(typeof(T))
        {
        }

        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            OnAttachedTo((T)bindable);
        }

        protected virtual void OnAttachedTo(T bindable)
        {
        }

        protected override void OnDetachingFrom(BindableObject bindable)
        {
            OnDetachingFrom((T)bindable);
            base.OnDetachingFrom(bindable);
        }

        protected virtual void OnDetachingFrom(T bindable)
        {
        }
    }

    /// <summary>Visual states: named groups of setters an element goes to.</summary>
    public static class VisualStateManager
    {
        public static class CommonStates
        {
            public const string Normal = "Normal";
            public const string Disabled = "Disabled";
            public const string Focused = "Focused";
        }

        public static readonly BindableProperty VisualStateGroupsProperty = BindableProperty.CreateAttached("VisualStateGroups", typeof(IList<VisualStateGroup>),
            typeof(VisualElement), null, propertyChanged: OnGroupsChanged, defaultValueCreator: b => new VisualStateGroupList { Owner = (VisualElement)b });

        public static IList<VisualStateGroup> GetVisualStateGroups(VisualElement visualElement)
            => (IList<VisualStateGroup>)visualElement.GetValue(VisualStateGroupsProperty);

        public static void SetVisualStateGroups(VisualElement visualElement, VisualStateGroupList value)
            => visualElement.SetValue(VisualStateGroupsProperty, value);

        static void OnGroupsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (oldValue is VisualStateGroupList old)
                old.LeaveAll();
            if (newValue is VisualStateGroupList list)
            {
                list.Owner = (VisualElement)bindable;
                ((VisualElement)bindable).ChangeVisualState();
            }
        }

        /// <summary>Moves every group that has a state of this name to it; true if one had.</summary>
        public static bool GoToState(VisualElement visualElement, string name)
        {
            if (!visualElement.IsSet(VisualStateGroupsProperty))
                return false;
            var groups = GetVisualStateGroups(visualElement);
            bool found = false;
            foreach (var group in groups)
            {
                var state = group.States.FirstOrDefault(s => s.Name == name);
                if (state == null)
                    continue;
                found = true;
                if (group.CurrentState == state)
                    continue;
                group.CurrentState?.Leave(visualElement);
                group.CurrentState = state;
                state.Enter(visualElement);
            }
            return found;
        }
    }

    /// <summary>The visual state groups of an element.</summary>
    public class VisualStateGroupList : Collection<VisualStateGroup>
    {
        internal VisualElement Owner { get; set; }

        internal VisualStateGroupList Clone()
        {
            var clone = new VisualStateGroupList();
            foreach (var group in this)
                clone.Add(group.Clone());
            return clone;
        }

        internal void LeaveAll()
        {
            foreach (var group in this)
            {
                if (Owner != null)
                    group.CurrentState?.Leave(Owner);
                group.CurrentState = null;
            }
        }
    }

    /// <summary>A group of mutually exclusive visual states.</summary>
    [ContentProperty(nameof(States))]
    [Xaml.RuntimeNameProperty(nameof(Name))]
    public sealed class VisualStateGroup
    {
        public string Name { get; set; }
        public IList<VisualState> States { get; } = new List<VisualState>();
        public VisualState CurrentState { get; internal set; }
        public Type TargetType { get; set; }

        internal VisualStateGroup Clone()
        {
            var clone = new VisualStateGroup { Name = Name, TargetType = TargetType };
            foreach (var state in States)
                clone.States.Add(state.Clone());
            return clone;
        }
    }

    /// <summary>A named set of setters.</summary>
    [ContentProperty(nameof(Setters))]
    [Xaml.RuntimeNameProperty(nameof(Name))]
    public sealed class VisualState
    {
        readonly Dictionary<BindableProperty, object> _saved = new Dictionary<BindableProperty, object>();

        public string Name { get; set; }
        public IList<Setter> Setters { get; } = new List<Setter>();
        public Type TargetType { get; set; }

        internal VisualState Clone()
        {
            var clone = new VisualState { Name = Name, TargetType = TargetType };
            foreach (var setter in Setters)
                clone.Setters.Add(setter);
            return clone;
        }

        internal void Enter(VisualElement element)
        {
            _saved.Clear();
            foreach (var setter in Setters)
            {
                if (setter.TargetName == null && setter.Property != null && !_saved.ContainsKey(setter.Property))
                    _saved[setter.Property] = element.GetValue(setter.Property);
                setter.Apply(element, BindableObject.SetMode.Trigger);
            }
        }

        internal void Leave(VisualElement element)
        {
            foreach (var pair in _saved)
            {
                var binding = element.GetBinding(pair.Key);
                if (binding != null)
                    binding.Reapply();
                else
                    element.SetValueCore(pair.Key, pair.Value, BindableObject.SetMode.Trigger);
            }
            _saved.Clear();
        }
    }
}
