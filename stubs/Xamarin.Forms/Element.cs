// Stand-in for Xamarin.Forms' element tree: Element (parent, children, names, resources lookup), NameScopeExtensions.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>A node of the element tree.</summary>
    public abstract class Element : BindableObject
    {
        public static readonly BindableProperty AutomationIdProperty = BindableProperty.Create(nameof(AutomationId), typeof(string), typeof(Element), null);

        Element _parent;

        public event EventHandler<ElementEventArgs> ChildAdded;
        public event EventHandler<ElementEventArgs> ChildRemoved;

        public string AutomationId
        {
            get => (string)GetValue(AutomationIdProperty);
            set => SetValue(AutomationIdProperty, value);
        }


        public string StyleId { get; set; }

        public Guid Id { get; } = Guid.NewGuid();

        public Element Parent
        {
            get => _parent;
            set
            {
                if (_parent == value)
                    return;
                OnPropertyChanging();
                _parent = value;
                OnParentSet();
                OnPropertyChanged();
            }
        }

        /// <summary>The views, pages and cells under this element (what a headless renderer walks).</summary>
        public virtual IEnumerable<Element> LogicalChildren => Enumerable.Empty<Element>();

        /// <summary>Every child that inherits this element's binding context (logical children plus gestures, toolbar items...).</summary>
        internal virtual IEnumerable<Element> ContextChildren => LogicalChildren;

        protected virtual void OnParentSet()
        {
            if (_parent != null)
                SetInheritedBindingContext(this, _parent.BindingContext);
            OnResourcesReachable();
        }

        /// <summary>Called when the resources of the ancestors may have changed (parented, resources added).</summary>
        internal virtual void OnResourcesReachable()
        {
            foreach (var pair in DynamicKeys)
                if (TryGetResource(pair.Value, out var value))
                    SetValueCore(pair.Key, value, SetMode.Binding);
            foreach (var child in ContextChildren.ToList())
                child?.OnResourcesReachable();
        }

        protected override void OnBindingContextChanged()
        {
            foreach (var child in ContextChildren.ToList())
                if (child != null)
                    SetInheritedBindingContext(child, BindingContext);
            base.OnBindingContextChanged();
        }

        /// <summary>Adopts a child: parent, binding context, events.</summary>
        internal void AddChild(Element child)
        {
            if (child == null)
                return;
            child.Parent = this;
            OnChildAdded(child);
        }

        /// <summary>Releases a child.</summary>
        internal void RemoveChild(Element child)
        {
            if (child == null)
                return;
            if (child.Parent == this)
                child.Parent = null;
            OnChildRemoved(child);
        }

        protected virtual void OnChildAdded(Element child) => ChildAdded?.Invoke(this, new ElementEventArgs(child));

        protected virtual void OnChildRemoved(Element child) => ChildRemoved?.Invoke(this, new ElementEventArgs(child));

        /// <summary>Finds an element registered under a name in the nearest name scope.</summary>
        public object FindByName(string name)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var scope = NameScope.GetNameScope(e);
                if (scope != null)
                    return scope.FindByName(name);
            }
            return null;
        }

        /// <summary>Looks a resource up from this element to the application.</summary>
        public bool TryGetResource(string key, out object value)
        {
            for (Element e = this; e != null; e = e.Parent)
            {
                var resources = e.ResourcesOrNull;
                if (resources != null && resources.TryGetValue(key, out value))
                    return true;
                if (e is Application)
                    break;
            }
            var app = Application.Current;
            if (app?.ResourcesOrNull != null && app.ResourcesOrNull.TryGetValue(key, out value))
                return true;
            value = null;
            return false;
        }

        /// <summary>Binds a property to a resource key (DynamicResource): updated when the key becomes reachable.</summary>
        public void SetDynamicResource(BindableProperty property, string key)
        {
            SetDynamicKey(property, key);
            if (TryGetResource(key, out var value))
                SetValueCore(property, value, SetMode.Binding);
        }

        internal virtual ResourceDictionary ResourcesOrNull => null;
    }

    public class ElementEventArgs(Element element) : EventArgs
    {
        public Element Element { get; } = element;
    }

    /// <summary>Name look-up helpers.</summary>
    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name) => (T)element.FindByName(name);
    }
}
