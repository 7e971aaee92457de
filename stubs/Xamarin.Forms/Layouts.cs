// Stand-in for Xamarin.Forms' layouts: Layout, Layout<T>, StackLayout, Grid, AbsoluteLayout, FlexLayout, ScrollView,
// ContentView, Frame. They hold children and attached layout values; nothing is measured or drawn.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>A list of child elements that parents what is added to it.</summary>
    public class ElementCollection<T> : ObservableCollection<T> where T : Element
    {
        readonly Element _owner;

        internal ElementCollection(Element owner) => _owner = owner;

        internal event Action<T> Added;
        internal event Action<T> Removed;

        protected override void InsertItem(int index, T item)
        {
            if (item == null)
                throw new ArgumentNullException(nameof(item));
            base.InsertItem(index, item);
            _owner.AddChild(item);
            Added?.Invoke(item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _owner.RemoveChild(item);
            Removed?.Invoke(item);
        }

        protected override void SetItem(int index, T item)
        {
            var old = this[index];
            base.SetItem(index, item);
            _owner.RemoveChild(old);
            Removed?.Invoke(old);
            _owner.AddChild(item);
            Added?.Invoke(item);
        }

        protected override void ClearItems()
        {
            var old = this.ToList();
            base.ClearItems();
            foreach (var item in old)
            {
                _owner.RemoveChild(item);
                Removed?.Invoke(item);
            }
        }
    }

    /// <summary>Base of layouts.</summary>
    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Layout), default(Thickness));
        public static readonly BindableProperty IsClippedToBoundsProperty = BindableProperty.Create(nameof(IsClippedToBounds), typeof(bool), typeof(Layout), false);

        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public bool IsClippedToBounds { get => (bool)GetValue(IsClippedToBoundsProperty); set => SetValue(IsClippedToBoundsProperty, value); }
    }

    /// <summary>A layout of children of type T.</summary>
    [ContentProperty(nameof(Children))]
    public abstract class Layout<T> : Layout where T : View
    {
        readonly ElementCollection<T> _children;

        protected Layout()
        {
            _children = new ElementCollection<T>(this);
            _children.Added += OnAdded;
            _children.Removed += OnRemoved;
        }

        public IList<T> Children => _children;

        public override IEnumerable<Element> LogicalChildren => _children;

        protected virtual void OnAdded(T view)
        {
        }

        protected virtual void OnRemoved(T view)
        {
        }
    }

    /// <summary>Children one after the other.</summary>
    public class StackLayout : Layout<View>
    {
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(StackOrientation), typeof(StackLayout), StackOrientation.Vertical);
        public static readonly BindableProperty SpacingProperty = BindableProperty.Create(nameof(Spacing), typeof(double), typeof(StackLayout), 6d);

        public StackOrientation Orientation { get => (StackOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public double Spacing { get => (double)GetValue(SpacingProperty); set => SetValue(SpacingProperty, value); }
    }

    /// <summary>A grid row.</summary>
    public sealed class RowDefinition : BindableObject
    {
        public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(GridLength), typeof(RowDefinition), GridLength.Star);

        public RowDefinition()
        {
        }

        public RowDefinition(GridLength height) => Height = height;

        public GridLength Height { get => (GridLength)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }
    }

    /// <summary>A grid column.</summary>
    public sealed class ColumnDefinition : BindableObject
    {
        public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(GridLength), typeof(ColumnDefinition), GridLength.Star);

        public ColumnDefinition()
        {
        }

        public ColumnDefinition(GridLength width) => Width = width;

        public GridLength Width { get => (GridLength)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }
    }

    [TypeConverter(typeof(RowDefinitionCollectionTypeConverter))]
    public sealed class RowDefinitionCollection : ObservableCollection<RowDefinition>
    {
        public RowDefinitionCollection()
        {
        }

        public RowDefinitionCollection(params RowDefinition[] definitions) : base(definitions)
        {
        }
    }

    [TypeConverter(typeof(ColumnDefinitionCollectionTypeConverter))]
    public sealed class ColumnDefinitionCollection : ObservableCollection<ColumnDefinition>
    {
        public ColumnDefinitionCollection()
        {
        }

        public ColumnDefinitionCollection(params ColumnDefinition[] definitions) : base(definitions)
        {
        }
    }

    /// <summary>"Auto,*,2*,100" to rows.</summary>
    public sealed class RowDefinitionCollectionTypeConverter : TypeConverter
    {
        /// <summary>
        /// A null value fails with NullReferenceException at Split in this stub, where
        /// Xamarin.Forms throws InvalidOperationException; otherwise each comma-separated part, as
        /// in "Auto,*,2*", becomes one row.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
        {
            var converter = new GridLengthTypeConverter();
            return new RowDefinitionCollection(value.Split(',').Select(p => new RowDefinition((GridLength)converter.ConvertFromInvariantString(p))).ToArray());
        }
    }

    /// <summary>"Auto,*,2*,100" to columns.</summary>
    public sealed class ColumnDefinitionCollectionTypeConverter : TypeConverter
    {
        /// <summary>
        /// A null value fails with NullReferenceException at Split in this stub, where
        /// Xamarin.Forms throws InvalidOperationException.
        /// </summary>
        public override object ConvertFromInvariantString(string value)
        {
            var converter = new GridLengthTypeConverter();
            return new ColumnDefinitionCollection(value.Split(',').Select(p => new ColumnDefinition((GridLength)converter.ConvertFromInvariantString(p))).ToArray());
        }
    }

    /// <summary>The children of a grid, with the Add overloads that place them.</summary>
    public interface IGridList<T> : IList<T> where T : View
    {
        void Add(View view, int left, int top);
        void Add(View view, int left, int right, int top, int bottom);
    }

    /// <summary>Children placed in rows and columns (attached Row, Column, RowSpan, ColumnSpan).</summary>
    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty RowSpanProperty = BindableProperty.CreateAttached("RowSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid), 0, validateValue: (b, v) => (int)v >= 0);
        public static readonly BindableProperty ColumnSpanProperty = BindableProperty.CreateAttached("ColumnSpan", typeof(int), typeof(Grid), 1, validateValue: (b, v) => (int)v >= 1);
        public static readonly BindableProperty RowSpacingProperty = BindableProperty.Create(nameof(RowSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty ColumnSpacingProperty = BindableProperty.Create(nameof(ColumnSpacing), typeof(double), typeof(Grid), 6d);
        public static readonly BindableProperty RowDefinitionsProperty = BindableProperty.Create(nameof(RowDefinitions), typeof(RowDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new RowDefinitionCollection());
        public static readonly BindableProperty ColumnDefinitionsProperty = BindableProperty.Create(nameof(ColumnDefinitions), typeof(ColumnDefinitionCollection), typeof(Grid), null,
            defaultValueCreator: b => new ColumnDefinitionCollection());

        readonly GridList _gridList;

        public Grid() => _gridList = new GridList(this);

        public new IGridList<View> Children => _gridList;

        public RowDefinitionCollection RowDefinitions { get => (RowDefinitionCollection)GetValue(RowDefinitionsProperty); set => SetValue(RowDefinitionsProperty, value); }
        public ColumnDefinitionCollection ColumnDefinitions { get => (ColumnDefinitionCollection)GetValue(ColumnDefinitionsProperty); set => SetValue(ColumnDefinitionsProperty, value); }
        public double RowSpacing { get => (double)GetValue(RowSpacingProperty); set => SetValue(RowSpacingProperty, value); }
        public double ColumnSpacing { get => (double)GetValue(ColumnSpacingProperty); set => SetValue(ColumnSpacingProperty, value); }

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static void SetRowSpan(BindableObject bindable, int value) => bindable.SetValue(RowSpanProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);
        public static int GetColumnSpan(BindableObject bindable) => (int)bindable.GetValue(ColumnSpanProperty);
        public static void SetColumnSpan(BindableObject bindable, int value) => bindable.SetValue(ColumnSpanProperty, value);

        sealed class GridList : Collection<View>, IGridList<View>
        {
            public GridList(Grid grid) : base(((Layout<View>)grid).Children)
            {
            }

            /// <summary>
            /// Negative left or top is not checked here before the attached setters run, unlike
            /// Xamarin.Forms, whose Add throws ArgumentOutOfRangeException for them.
            /// </summary>
            public void Add(View view, int left, int top)
            {
                SetColumn(view, left);
                SetRow(view, top);
                Add(view);
            }

            /// <summary>
            /// This stub clamps bad spans to 1 instead of checking them: Add(v, 2, 2, 0, 3) gives
            /// Column 2, ColumnSpan 1 and RowSpan 3. Xamarin.Forms throws
            /// ArgumentOutOfRangeException when left &gt;= right or top &gt;= bottom, or when left
            /// or top is negative.
            /// </summary>
            public void Add(View view, int left, int right, int top, int bottom)
            {
                SetColumn(view, left);
                SetRow(view, top);
                SetColumnSpan(view, Math.Max(1, right - left));
                SetRowSpan(view, Math.Max(1, bottom - top));
                Add(view);
            }
        }
    }

    /// <summary>Children at given bounds.</summary>
    public class AbsoluteLayout : Layout<View>
    {
    }

    /// <summary>Children flowing in rows or columns.</summary>
    public class FlexLayout : Layout<View>
    {
        /// <summary>
        /// Only JustifyContent exists in this stub; Xamarin.Forms' FlexLayout also has Direction,
        /// Wrap, AlignItems and more, plus attached values such as Grow and Basis.
        /// </summary>
        public static readonly BindableProperty JustifyContentProperty = BindableProperty.Create(nameof(JustifyContent), typeof(FlexJustify), typeof(FlexLayout), FlexJustify.Start);
        public FlexJustify JustifyContent { get => (FlexJustify)GetValue(JustifyContentProperty); set => SetValue(JustifyContentProperty, value); }
    }

    /// <summary>A view holding one content view.</summary>
    [ContentProperty(nameof(Content))]
    public class ContentView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentView), null,
            propertyChanged: (b, o, n) => ((ContentView)b).OnContentChanged((View)o, (View)n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content != null ? new Element[] { Content } : Enumerable.Empty<Element>();

        void OnContentChanged(View oldValue, View newValue)
        {
            RemoveChild(oldValue);
            AddChild(newValue);
        }
    }

    /// <summary>A bordered, maybe shadowed, box around one view.</summary>
    public class Frame : ContentView
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(Frame), Color.Default);
        public static readonly BindableProperty HasShadowProperty = BindableProperty.Create(nameof(HasShadow), typeof(bool), typeof(Frame), true);
        public static readonly BindableProperty CornerRadiusProperty = BindableProperty.Create(nameof(CornerRadius), typeof(float), typeof(Frame), -1f);
        [Obsolete("Use BorderColorProperty")]
        public static readonly BindableProperty OutlineColorProperty = BorderColorProperty;

        public Frame() => Padding = new Thickness(20);

        public Color BorderColor { get => (Color)GetValue(BorderColorProperty); set => SetValue(BorderColorProperty, value); }
        [Obsolete("Use BorderColor")]
        public Color OutlineColor { get => BorderColor; set => BorderColor = value; }
        public bool HasShadow { get => (bool)GetValue(HasShadowProperty); set => SetValue(HasShadowProperty, value); }
        public float CornerRadius { get => (float)GetValue(CornerRadiusProperty); set => SetValue(CornerRadiusProperty, value); }
    }

    /// <summary>A scrollable view around one content view; scrolling completes at once.</summary>
    [ContentProperty(nameof(Content))]
    public class ScrollView : Layout
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ScrollView), null,
            propertyChanged: (b, o, n) => { ((ScrollView)b).RemoveChild((View)o); ((ScrollView)b).AddChild((View)n); });
        public static readonly BindableProperty OrientationProperty = BindableProperty.Create(nameof(Orientation), typeof(ScrollOrientation), typeof(ScrollView), ScrollOrientation.Vertical);

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public ScrollOrientation Orientation { get => (ScrollOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content != null ? new Element[] { Content } : Enumerable.Empty<Element>();
    }
}
