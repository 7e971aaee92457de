// Stand-in for Xamarin.Forms' VisualElement and View: visibility, sizes, styles, resources, behaviors, triggers,
// focus and animations (which complete at once). No layout maths: Width/Height are the requests or the screen's.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>An element that has a look: size, colour, visibility, styles.</summary>
    public class VisualElement : NavigableElement
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(VisualElement), true,
            propertyChanged: (b, o, n) => ((VisualElement)b).ChangeVisualState());
        public static readonly BindableProperty OpacityProperty = BindableProperty.Create(nameof(Opacity), typeof(double), typeof(VisualElement), 1d);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create(nameof(BackgroundColor), typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create(nameof(WidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create(nameof(HeightRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty TranslationXProperty = BindableProperty.Create(nameof(TranslationX), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty TranslationYProperty = BindableProperty.Create(nameof(TranslationY), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty InputTransparentProperty = BindableProperty.Create(nameof(InputTransparent), typeof(bool), typeof(VisualElement), false);
        public static readonly BindableProperty StyleProperty = BindableProperty.Create(nameof(Style), typeof(Style), typeof(VisualElement), null,
            propertyChanged: (b, o, n) => ((VisualElement)b).OnStyleChanged((Style)o, (Style)n));
        public static readonly BindableProperty IsFocusedProperty = BindableProperty.Create(nameof(IsFocused), typeof(bool), typeof(VisualElement), false,
            propertyChanged: (b, o, n) => ((VisualElement)b).ChangeVisualState());
        public static readonly BindableProperty XProperty = BindableProperty.Create(nameof(X), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty YProperty = BindableProperty.Create(nameof(Y), typeof(double), typeof(VisualElement), 0d);
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(VisualElement), -1d);

        static VisualElement _focused;
        ResourceDictionary _resources;
        Style _implicitStyle;
        readonly AttachedCollection<Behavior> _behaviors;
        readonly AttachedCollection<TriggerBase> _triggers;

        public VisualElement()
        {
            _behaviors = new AttachedCollection<Behavior>(this);
            _triggers = new AttachedCollection<TriggerBase>(this);
        }

        public event EventHandler<FocusEventArgs> Focused;
        public event EventHandler<FocusEventArgs> Unfocused;
        public event EventHandler SizeChanged;

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Opacity { get => (double)GetValue(OpacityProperty); set => SetValue(OpacityProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public static readonly BindableProperty MinimumWidthRequestProperty = BindableProperty.Create(nameof(MinimumWidthRequest), typeof(double), typeof(VisualElement), -1d);
        public static readonly BindableProperty MinimumHeightRequestProperty = BindableProperty.Create(nameof(MinimumHeightRequest), typeof(double), typeof(VisualElement), -1d);
        public double MinimumWidthRequest { get => (double)GetValue(MinimumWidthRequestProperty); set => SetValue(MinimumWidthRequestProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get => (double)GetValue(MinimumHeightRequestProperty); set => SetValue(MinimumHeightRequestProperty, value); }
        public double TranslationX { get => (double)GetValue(TranslationXProperty); set => SetValue(TranslationXProperty, value); }
        public double TranslationY { get => (double)GetValue(TranslationYProperty); set => SetValue(TranslationYProperty, value); }
        public bool InputTransparent { get => (bool)GetValue(InputTransparentProperty); set => SetValue(InputTransparentProperty, value); }
        public Style Style { get => (Style)GetValue(StyleProperty); set => SetValue(StyleProperty, value); }
        public bool IsFocused => (bool)GetValue(IsFocusedProperty);
        public double X => (double)GetValue(XProperty);
        public double Y => (double)GetValue(YProperty);

        /// <summary>The width: the one laid out (LayoutTo), else the request, else the parent's or the screen's.</summary>
        public double Width
        {
            // When no layout has set WidthProperty, this stub falls back to WidthRequest, then the
            // parent's Width, then the screen width. In Xamarin.Forms, Width stays -1 until a
            // layout pass sets it and never reads WidthRequest.
            get
            {
                var w = (double)GetValue(WidthProperty);
                if (w >= 0)
                    return w;
                if (WidthRequest >= 0)
                    return WidthRequest;
                return Parent is VisualElement p ? p.Width : Device.ScreenSize.Width;
            }
        }

        /// <summary>The height: the one laid out (LayoutTo), else the request, else the parent's or the screen's.</summary>
        public double Height
        {
            // Falls back the same way as Width: HeightRequest, then the parent's Height, then the
            // screen height. In Xamarin.Forms, Height stays -1 until laid out.
            get
            {
                var h = (double)GetValue(HeightProperty);
                if (h >= 0)
                    return h;
                if (HeightRequest >= 0)
                    return HeightRequest;
                return Parent is VisualElement p ? p.Height : Device.ScreenSize.Height;
            }
        }

        public IList<Behavior> Behaviors => _behaviors;

        public IList<TriggerBase> Triggers => _triggers;

        public ResourceDictionary Resources
        {
            get => _resources ?? (_resources = NewResources());
            set
            {
                _resources = value;
                if (value != null)
                    value.Changed += (s, e) => OnResourcesReachable();
                OnResourcesReachable();
            }
        }

        internal override ResourceDictionary ResourcesOrNull => _resources;

        ResourceDictionary NewResources()
        {
            var d = new ResourceDictionary();
            d.Changed += (s, e) => OnResourcesReachable();
            return d;
        }

        /// <summary>The element that has the focus, if any.</summary>
        public static VisualElement FocusedElement => _focused;

        /// <summary>Gives the focus to this view (raises Focused; the previous one loses it).</summary>
        public bool Focus()
        {
            // This stub grants focus with no platform: it sets the static _focused and
            // IsFocusedProperty directly. Xamarin.Forms instead raises FocusChangeRequested for
            // the renderer and returns false when nothing handles the request.
            if (IsFocused)
                return true;
            if (!IsEnabled)
                return false;
            var previous = _focused;
            _focused = this;
            previous?.Unfocus();
            SetValueCore(IsFocusedProperty, true, SetMode.Binding);
            Focused?.Invoke(this, new FocusEventArgs(this, true));
            return true;
        }

        /// <summary>Takes the focus away (raises Unfocused).</summary>
        public void Unfocus()
        {
            if (!IsFocused)
                return;
            if (_focused == this)
                _focused = null;
            SetValueCore(IsFocusedProperty, false, SetMode.Binding);
            Unfocused?.Invoke(this, new FocusEventArgs(this, false));
        }

        /// <summary>Places the element (used by LayoutTo).</summary>
        public void Layout(Rectangle bounds)
        {
            SetValueCore(XProperty, bounds.X, SetMode.Binding);
            SetValueCore(YProperty, bounds.Y, SetMode.Binding);
            SetValueCore(WidthProperty, bounds.Width, SetMode.Binding);
            SetValueCore(HeightProperty, bounds.Height, SetMode.Binding);
            // SizeChanged is raised on every call, even when the bounds are unchanged.
            // Xamarin.Forms raises it only when the width or height actually changes.
            SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Goes to the state Normal/Disabled/Focused as Xamarin.Forms does.</summary>
        protected internal virtual void ChangeVisualState()
        {
            if (!IsEnabled)
                VisualStateManager.GoToState(this, VisualStateManager.CommonStates.Disabled);
            else if (IsFocused)
                VisualStateManager.GoToState(this, VisualStateManager.CommonStates.Focused);
            else
                VisualStateManager.GoToState(this, VisualStateManager.CommonStates.Normal);
        }

        internal override void OnResourcesReachable()
        {
            ApplyImplicitStyle();
            base.OnResourcesReachable();
        }

        void ApplyImplicitStyle()
        {
            if (IsManuallySet(StyleProperty) || GetBinding(StyleProperty) != null)
                return;
            Style found = null;
            for (var type = GetType(); type != null && type != typeof(BindableObject); type = type.BaseType)
            {
                if (TryGetResource(type.FullName, out var value) && value is Style s && (type == GetType() || s.ApplyToDerivedTypes))
                {
                    found = s;
                    break;
                }
            }
            if (found == _implicitStyle)
                return;
            _implicitStyle?.Unapply(this);
            _implicitStyle = found;
            found?.Apply(this);
        }

        void OnStyleChanged(Style oldStyle, Style newStyle)
        {
            if (_implicitStyle != null)
            {
                _implicitStyle.Unapply(this);
                _implicitStyle = null;
            }
            oldStyle?.Unapply(this);
            newStyle?.Apply(this);
        }
    }

    /// <summary>An element that can reach the navigation of its page.</summary>
    public class NavigableElement : Element
    {
        INavigation _navigation;

        /// <summary>The navigation of the nearest page (or of the application's main page).</summary>
        public INavigation Navigation
        {
            get
            {
                if (_navigation != null)
                    return _navigation;
                for (Element e = Parent; e != null; e = e.Parent)
                    if (e is NavigableElement n && n._navigation != null)
                        return n._navigation;
                return Application.Current?.NavigationProxy;
            }
            internal set => _navigation = value;
        }
    }

    /// <summary>A view: something laid out in a layout.</summary>
    public class View : VisualElement
    {
        public static readonly BindableProperty MarginProperty = BindableProperty.Create(nameof(Margin), typeof(Thickness), typeof(View), default(Thickness));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);

        readonly ObservableCollection<IGestureRecognizer> _gestures = new ObservableCollection<IGestureRecognizer>();

        public View()
        {
            _gestures.CollectionChanged += (s, e) =>
            {
                if (e.OldItems != null)
                    foreach (var g in e.OldItems.OfType<Element>())
                        RemoveChild(g);
                if (e.NewItems != null)
                    foreach (var g in e.NewItems.OfType<Element>())
                        AddChild(g);
            };
        }

        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }

        public IList<IGestureRecognizer> GestureRecognizers => _gestures;

        internal override IEnumerable<Element> ContextChildren => LogicalChildren.Concat(_gestures.OfType<Element>());
    }

    public class FocusEventArgs(VisualElement visualElement, bool isFocused) : EventArgs
    {
        public VisualElement VisualElement { get; } = visualElement;
        public bool IsFocused { get; } = isFocused;
    }

    /// <summary>A list whose items are attached to (and detached from) an owner: behaviors and triggers.</summary>
    sealed class AttachedCollection<T> : ObservableCollection<T> where T : BindableObject, IAttachedObject
    {
        readonly BindableObject _owner;

        public AttachedCollection(BindableObject owner) => _owner = owner;

        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);
            item.AttachTo(_owner);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            item.DetachFrom(_owner);
        }

        protected override void SetItem(int index, T item)
        {
            this[index].DetachFrom(_owner);
            base.SetItem(index, item);
            item.AttachTo(_owner);
        }

        protected override void ClearItems()
        {
            foreach (var item in this.ToList())
                item.DetachFrom(_owner);
            base.ClearItems();
        }
    }

    /// <summary>Something attached to a bindable object (behaviors, triggers).</summary>
    public interface IAttachedObject
    {
        void AttachTo(BindableObject bindable);
        void DetachFrom(BindableObject bindable);
    }

    /// <summary>Animations: headless, they set the end values at once and complete.</summary>
    public static class ViewExtensions
    {
        /// <summary>
        /// The opacity is set at once and an already completed task is returned. length and easing
        /// are ignored, whereas Xamarin.Forms animates over length milliseconds along the easing
        /// curve.
        /// </summary>
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Both translations jump straight to their end values; length and easing are ignored,
        /// unlike the timed animation in Xamarin.Forms.
        /// </summary>
        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(true);
        }

        /// <summary>
        /// Calls Layout once with the final bounds, where Xamarin.Forms steps through intermediate
        /// rectangles over length milliseconds.
        /// </summary>
        public static Task<bool> LayoutTo(this VisualElement view, Rectangle bounds, uint length = 250, Easing easing = null)
        {
            view.Layout(bounds);
            return Task.FromResult(true);
        }
    }

    /// <summary>Easing functions.</summary>
    public class Easing
    {
        readonly Func<double, double> _f;

        public Easing(Func<double, double> easingFunc) => _f = easingFunc;

        public double Ease(double v) => _f(v);

        public static readonly Easing Linear = new Easing(x => x);
    }
}
