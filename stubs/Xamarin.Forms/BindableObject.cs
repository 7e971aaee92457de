// Stand-in for Xamarin.Forms' bindable property system: BindableProperty, BindableObject, BindingMode.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>How a binding moves values.</summary>
    public enum BindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneWayToSource,
        OneTime
    }

    /// <summary>A property whose value, bindings and style live in a <see cref="BindableObject"/>.</summary>
    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate void BindingPropertyChangingDelegate(BindableObject bindable, object oldValue, object newValue);
        public delegate bool ValidateValueDelegate(BindableObject bindable, object value);
        public delegate object CoerceValueDelegate(BindableObject bindable, object value);
        public delegate object CreateDefaultValueDelegate(BindableObject bindable);

        /// <summary>Marker for "no value set" (as in Xamarin.Forms).</summary>
        public static readonly object UnsetValue = new object();

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue, BindingMode defaultBindingMode,
            ValidateValueDelegate validateValue, BindingPropertyChangedDelegate propertyChanged, BindingPropertyChangingDelegate propertyChanging,
            CoerceValueDelegate coerceValue, CreateDefaultValueDelegate defaultValueCreator, bool isAttached)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
            ReturnType = returnType ?? throw new ArgumentNullException(nameof(returnType));
            DeclaringType = declaringType;
            // In this stub, a non-null default whose type differs from the return type goes
            // through ValueConverters.ConvertTo. Xamarin.Forms instead throws ArgumentException
            // when such a default is not an instance of the return type.
            if (defaultValue == null && returnType.IsValueType && Nullable.GetUnderlyingType(returnType) == null)
                defaultValue = Activator.CreateInstance(returnType);
            else if (defaultValue != null && !returnType.IsInstanceOfType(defaultValue))
                defaultValue = ValueConverters.ConvertTo(defaultValue, returnType);
            DefaultValue = defaultValue;
            DefaultBindingMode = defaultBindingMode == BindingMode.Default ? BindingMode.OneWay : defaultBindingMode;
            ValidateValue = validateValue;
            PropertyChanged = propertyChanged;
            PropertyChanging = propertyChanging;
            CoerceValue = coerceValue;
            DefaultValueCreator = defaultValueCreator;
            IsAttached = isAttached;
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }
        public BindingMode DefaultBindingMode { get; }
        internal bool IsAttached { get; }
        internal ValidateValueDelegate ValidateValue { get; }
        internal BindingPropertyChangedDelegate PropertyChanged { get; }
        internal BindingPropertyChangingDelegate PropertyChanging { get; }
        internal CoerceValueDelegate CoerceValue { get; }
        internal CreateDefaultValueDelegate DefaultValueCreator { get; }

        /// <summary>Creates a bindable property.</summary>
        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, false);

        /// <summary>Creates an attached bindable property.</summary>
        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue,
            BindingMode defaultBindingMode = BindingMode.OneWay, ValidateValueDelegate validateValue = null,
            BindingPropertyChangedDelegate propertyChanged = null, BindingPropertyChangingDelegate propertyChanging = null,
            CoerceValueDelegate coerceValue = null, CreateDefaultValueDelegate defaultValueCreator = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, validateValue,
                propertyChanged, propertyChanging, coerceValue, defaultValueCreator, true);

        /// <summary>Converts a value to the property's type, or returns false.</summary>
        internal bool TryConvert(ref object value)
        {
            if (value == null)
                return !ReturnType.IsValueType || Nullable.GetUnderlyingType(ReturnType) != null;
            if (ReturnType.IsInstanceOfType(value))
                return true;
            try
            {
                value = ValueConverters.ConvertTo(value, ReturnType);
                return value == null ? !ReturnType.IsValueType : ReturnType.IsInstanceOfType(value) || Nullable.GetUnderlyingType(ReturnType) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override string ToString() => $"{DeclaringType?.Name}.{PropertyName}";
    }

    /// <summary>An object holding bindable property values, bindings and a binding context.</summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        sealed class Slot
        {
            public object Value;
            public bool IsSet, IsManual, FromStyle, Setting;
            public BindingBase Binding;
            public string DynamicKey;
        }

        readonly Dictionary<BindableProperty, Slot> _slots = new Dictionary<BindableProperty, Slot>();
        object _inheritedContext;

        public static readonly BindableProperty BindingContextProperty = BindableProperty.Create(nameof(BindingContext), typeof(object),
            typeof(BindableObject), null, propertyChanged: (b, o, n) => b.BindingContextChangedCore());

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangingEventHandler PropertyChanging;
        public event EventHandler BindingContextChanged;

        /// <summary>The object bindings read from; inherited from the parent unless set here.</summary>
        public object BindingContext
        {
            get => GetValue(BindingContextProperty);
            set => SetValue(BindingContextProperty, value);
        }

        /// <summary>The binding context the parent hands down.</summary>
        internal object InheritedBindingContext => _inheritedContext;

        public object GetValue(BindableProperty property)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            var slot = GetSlot(property, false);
            if (slot != null && slot.IsSet)
                return slot.Value;
            if (property.DefaultValueCreator != null)
            {
                slot = GetSlot(property, true);
                slot.Value = property.DefaultValueCreator(this);
                // Marking the created default as set makes IsSet return true after a mere read,
                // and lets ClearValueCore treat the value as a local one. In Xamarin.Forms a value
                // made by DefaultValueCreator still counts as the default, so IsSet stays false.
                slot.IsSet = true;
                return slot.Value;
            }
            return property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            if (property == null)
                throw new ArgumentNullException(nameof(property));
            SetValueCore(property, value, SetMode.Manual);
        }

        public bool IsSet(BindableProperty property) => GetSlot(property, false)?.IsSet == true;

        /// <summary>Binds a property to a path of the binding context.</summary>
        public void SetBinding(BindableProperty targetProperty, BindingBase binding)
        {
            if (targetProperty == null)
                throw new ArgumentNullException(nameof(targetProperty));
            if (binding == null)
                throw new ArgumentNullException(nameof(binding));
            var slot = GetSlot(targetProperty, true);
            slot.Binding?.Unapply();
            slot.DynamicKey = null;
            var applied = binding.IsApplied ? binding.Clone() : binding;
            slot.Binding = applied;
            applied.Apply(this, targetProperty);
        }

        public void RemoveBinding(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot?.Binding == null)
                return;
            slot.Binding.Unapply();
            slot.Binding = null;
        }

        /// <summary>Returns the binding set on a property, if any.</summary>
        public BindingBase GetBinding(BindableProperty property) => GetSlot(property, false)?.Binding;

        public static void SetInheritedBindingContext(BindableObject bindable, object value)
        {
            if (bindable == null)
                return;
            bindable._inheritedContext = value;
            var slot = bindable.GetSlot(BindingContextProperty, false);
            if (slot != null && slot.Binding != null)
            {
                slot.Binding.Reapply();
                return;
            }
            if (slot != null && slot.IsManual)
                return;
            bindable.SetValueCore(BindingContextProperty, value, SetMode.Inherited);
        }

        protected void ApplyBindings()
        {
            foreach (var pair in _slots.ToList())
                if (pair.Value.Binding != null && pair.Key != BindingContextProperty)
                    pair.Value.Binding.Reapply();
        }

        protected virtual void OnBindingContextChanged() => BindingContextChanged?.Invoke(this, EventArgs.Empty);

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null)
            => PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(propertyName));

        void BindingContextChangedCore()
        {
            ApplyBindings();
            OnBindingContextChanged();
        }

        internal enum SetMode { Manual, Binding, Style, Inherited, Trigger }

        /// <summary>Sets a value as a binding, style or trigger would (keeps bindings, respects local values for styles).</summary>
        internal void SetValueCore(BindableProperty property, object value, SetMode mode)
        {
            if (!property.TryConvert(ref value))
                throw new ArgumentException($"Value of type {value?.GetType().Name ?? "null"} cannot be converted to {property.ReturnType.Name} for {property.PropertyName}.");
            if (property.ValidateValue != null && !property.ValidateValue(this, value))
                throw new ArgumentException($"Value is an invalid value for {property.PropertyName}", nameof(value));
            if (property.CoerceValue != null)
                value = property.CoerceValue(this, value);

            var slot = GetSlot(property, true);
            if (mode == SetMode.Style && (slot.IsManual || slot.Binding != null))
                return;
            if (mode == SetMode.Manual)
            {
                slot.IsManual = true;
                slot.FromStyle = false;
                slot.DynamicKey = null;
                if (slot.Binding != null && slot.Binding.GetRealizedMode(property) == BindingMode.OneWay)
                {
                    slot.Binding.Unapply();
                    slot.Binding = null;
                }
            }
            else if (mode == SetMode.Style || mode == SetMode.Binding)
                slot.FromStyle = mode == SetMode.Style;

            var original = slot.IsSet ? slot.Value : GetValue(property);
            bool same = property == BindingContextProperty ? ReferenceEquals(original, value) : Equals(original, value);
            if (!same)
            {
                property.PropertyChanging?.Invoke(this, original, value);
                OnPropertyChanging(property.PropertyName);
            }
            slot.Value = value;
            slot.IsSet = true;
            if (same)
                return;
            // As Xamarin.Forms: the binding writes back to its source first, then PropertyChanged, then the property's callback.
            if (slot.Binding != null && mode == SetMode.Manual && !slot.Setting)
            {
                slot.Setting = true;
                try
                {
                    slot.Binding.ApplyToSource();
                }
                finally
                {
                    slot.Setting = false;
                }
            }
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, original, value);
        }

        internal void ClearValueCore(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot == null || !slot.IsSet)
                return;
            var original = slot.Value;
            slot.IsSet = false;
            slot.IsManual = false;
            slot.FromStyle = false;
            slot.Value = null;
            var value = property == BindingContextProperty ? _inheritedContext : GetValue(property);
            if (property == BindingContextProperty)
            {
                slot.Value = value;
                slot.IsSet = value != null;
            }
            if (Equals(original, value))
                return;
            property.PropertyChanging?.Invoke(this, original, value);
            OnPropertyChanging(property.PropertyName);
            OnPropertyChanged(property.PropertyName);
            property.PropertyChanged?.Invoke(this, original, value);
        }

        /// <summary>Clears a value only if a style set it.</summary>
        internal void ClearStyleValue(BindableProperty property)
        {
            var slot = GetSlot(property, false);
            if (slot != null && slot.FromStyle && !slot.IsManual)
                ClearValueCore(property);
        }

        internal bool IsManuallySet(BindableProperty property) => GetSlot(property, false)?.IsManual == true;

        internal void SetDynamicKey(BindableProperty property, string key) => GetSlot(property, true).DynamicKey = key;

        internal IEnumerable<KeyValuePair<BindableProperty, string>> DynamicKeys
            => _slots.Where(p => p.Value.DynamicKey != null).Select(p => new KeyValuePair<BindableProperty, string>(p.Key, p.Value.DynamicKey)).ToList();

        Slot GetSlot(BindableProperty property, bool create)
        {
            if (_slots.TryGetValue(property, out var slot) || !create)
                return slot;
            slot = new Slot();
            _slots[property] = slot;
            return slot;
        }
    }

    /// <summary>Extension helpers of Xamarin.Forms for bindable objects.</summary>
    public static class BindableObjectExtensions
    {
        public static void SetBinding(this BindableObject self, BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default,
            IValueConverter converter = null, string stringFormat = null)
            => self.SetBinding(targetProperty, new Binding(path, mode, converter, stringFormat: stringFormat));
    }
}
