// Stand-in for Xamarin.Forms' templates and item views: DataTemplate, DataTemplateSelector, cells, ListView,
// CollectionView, CarouselView and BindableLayout. Item views materialise one cell/view per item (its template with
// the item as BindingContext), keep them while the item stays, and re-materialise when the items change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;

namespace Xamarin.Forms
{
    /// <summary>A template for the items of lists and bindable layouts.</summary>
    public class DataTemplate
    {
        public DataTemplate()
        {
        }

        public DataTemplate(Func<object> loadTemplate) => LoadTemplate = loadTemplate;

        /// <summary>The factory the XAML loader (or code) gives.</summary>
        public Func<object> LoadTemplate { get; set; }

        public IDictionary<BindableProperty, BindingBase> Bindings { get; } = new Dictionary<BindableProperty, BindingBase>();
        public IDictionary<BindableProperty, object> Values { get; } = new Dictionary<BindableProperty, object>();

        public void SetBinding(BindableProperty property, BindingBase binding) => Bindings[property] = binding;

        public void SetValue(BindableProperty property, object value) => Values[property] = value;

        public virtual object CreateContent()
        {
            // No check here stops CreateContent on a DataTemplateSelector, unlike Xamarin.Forms,
            // which throws InvalidOperationException for that; a selector here fails only when its
            // LoadTemplate is null, and otherwise runs it.
            if (LoadTemplate == null)
                throw new InvalidOperationException("LoadTemplate should not be null");
            var content = LoadTemplate();
            if (content is BindableObject bindable)
            {
                foreach (var pair in Values)
                    bindable.SetValue(pair.Key, pair.Value);
                foreach (var pair in Bindings)
                    bindable.SetBinding(pair.Key, pair.Value.Clone());
            }
            return content;
        }

        /// <summary>The template for an item: this one, or what a selector picks.</summary>
        internal DataTemplate Resolve(object item, BindableObject container)
            => this is DataTemplateSelector selector ? selector.SelectTemplate(item, container) : this;
    }

    /// <summary>Picks a template per item.</summary>
    public abstract class DataTemplateSelector : DataTemplate
    {
        public DataTemplate SelectTemplate(object item, BindableObject container)
        {
            var template = OnSelectTemplate(item, container);
            if (template is DataTemplateSelector)
                throw new NotSupportedException("DataTemplateSelector.OnSelectTemplate must not return another DataTemplateSelector");
            return template;
        }

        protected abstract DataTemplate OnSelectTemplate(object item, BindableObject container);
    }

    /// <summary>A row of a ListView.</summary>
    public abstract class Cell : Element
    {
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(Cell), true);

        public event EventHandler Tapped;

        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public double Height { get; set; } = -1;

        /// <summary>The user taps the cell.</summary>
        public void SendTapped() => OnTapped();

        protected virtual void OnTapped() => Tapped?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>A cell showing a view.</summary>
    [ContentProperty(nameof(View))]
    public class ViewCell : Cell
    {
        View _view;

        public View View
        {
            get => _view;
            set
            {
                if (_view == value)
                    return;
                OnPropertyChanging();
                RemoveChild(_view);
                _view = value;
                AddChild(value);
                OnPropertyChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => _view != null ? new Element[] { _view } : Enumerable.Empty<Element>();
    }

    /// <summary>A cell with a text and a detail.</summary>
    public class TextCell : Cell
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(TextCell), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TextCell), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TextCell), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TextCell), null);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Detail { get => (string)GetValue(DetailProperty); set => SetValue(DetailProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        protected override void OnTapped()
        {
            base.OnTapped();
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
        }
    }

    /// <summary>Keeps one element per item of a source: made from the template with the item as BindingContext.</summary>
    sealed class ItemRealizer<T> where T : Element
    {
        readonly Element _owner;
        readonly Func<object, T> _create;
        IEnumerable _source;
        List<KeyValuePair<object, T>> _realized = new List<KeyValuePair<object, T>>();
        bool _dirty = true;

        public ItemRealizer(Element owner, Func<object, T> create)
        {
            _owner = owner;
            _create = create;
        }

        /// <summary>Raised when the items change (the owner may rebuild).</summary>
        public event Action Invalidated;

        public IEnumerable Source
        {
            get => _source;
            set
            {
                if (_source is INotifyCollectionChanged old)
                    old.CollectionChanged -= OnCollectionChanged;
                _source = value;
                if (_source is INotifyCollectionChanged ncc)
                    ncc.CollectionChanged += OnCollectionChanged;
                Invalidate();
            }
        }

        public IReadOnlyList<KeyValuePair<object, T>> Realized
        {
            get
            {
                if (_dirty)
                    Rebuild();
                return _realized;
            }
        }

        public void Invalidate()
        {
            _dirty = true;
            Invalidated?.Invoke();
        }

        /// <summary>Drops every element (the template changed).</summary>
        public void Reset()
        {
            foreach (var pair in _realized)
                _owner.RemoveChild(pair.Value);
            _realized = new List<KeyValuePair<object, T>>();
            Invalidate();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Invalidate();

        void Rebuild()
        {
            _dirty = false;
            var old = _realized;
            var fresh = new List<KeyValuePair<object, T>>();
            var items = _source == null ? new List<object>() : _source.Cast<object>().ToList();
            foreach (var item in items)
            {
                int i = old.FindIndex(p => ReferenceEquals(p.Key, item) || (item != null && item.GetType().IsValueType && item.Equals(p.Key)) || (item is string && Equals(item, p.Key)));
                if (i >= 0)
                {
                    fresh.Add(old[i]);
                    old.RemoveAt(i);
                    continue;
                }
                var element = _create(item);
                if (element == null)
                    continue;
                element.BindingContext = item;
                _owner.AddChild(element);
                fresh.Add(new KeyValuePair<object, T>(item, element));
            }
            foreach (var pair in old)
                _owner.RemoveChild(pair.Value);
            _realized = fresh;
        }
    }

    /// <summary>Base of item views holding visuals of type TVisual.</summary>
    public abstract class ItemsView<TVisual> : View where TVisual : BindableObject
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemsSourceChanged((IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView<TVisual>), null,
            propertyChanged: (b, o, n) => ((ItemsView<TVisual>)b).OnItemTemplateChanged());

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }

        internal abstract void OnItemsSourceChanged(IEnumerable source);
        internal abstract void OnItemTemplateChanged();
    }

    public enum ListViewSelectionMode { None, Single }

    /// <summary>A vertical list of cells, one per item.</summary>
    public class ListView : ItemsView<Cell>
    {
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(ListView), null, BindingMode.OneWayToSource,
            propertyChanged: (b, o, n) => ((ListView)b).OnSelectedItemChanged(n));
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(ListViewSelectionMode), typeof(ListView), ListViewSelectionMode.Single);
        public static readonly BindableProperty HasUnevenRowsProperty = BindableProperty.Create(nameof(HasUnevenRows), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty RowHeightProperty = BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(ListView), -1);
        public static readonly BindableProperty SeparatorColorProperty = BindableProperty.Create(nameof(SeparatorColor), typeof(Color), typeof(ListView), Color.Default);
        public static readonly BindableProperty SeparatorVisibilityProperty = BindableProperty.Create(nameof(SeparatorVisibility), typeof(SeparatorVisibility), typeof(ListView), SeparatorVisibility.Default);
        public static readonly BindableProperty IsPullToRefreshEnabledProperty = BindableProperty.Create(nameof(IsPullToRefreshEnabled), typeof(bool), typeof(ListView), false);
        public static readonly BindableProperty IsRefreshingProperty = BindableProperty.Create(nameof(IsRefreshing), typeof(bool), typeof(ListView), false, BindingMode.TwoWay);
        public static readonly BindableProperty RefreshCommandProperty = BindableProperty.Create(nameof(RefreshCommand), typeof(ICommand), typeof(ListView), null);
        public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(object), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).OnHeaderChanged(o));
        public static readonly BindableProperty HeaderTemplateProperty = BindableProperty.Create(nameof(HeaderTemplate), typeof(DataTemplate), typeof(ListView), null,
            propertyChanged: (b, o, n) => ((ListView)b).OnHeaderChanged(null));

        readonly ItemRealizer<Cell> _cells;
        View _headerView;

        public ListView() => _cells = new ItemRealizer<Cell>(this, CreateCell);

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        public event EventHandler Refreshing;

        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        public ListViewSelectionMode SelectionMode { get => (ListViewSelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public bool HasUnevenRows { get => (bool)GetValue(HasUnevenRowsProperty); set => SetValue(HasUnevenRowsProperty, value); }
        public int RowHeight { get => (int)GetValue(RowHeightProperty); set => SetValue(RowHeightProperty, value); }
        public Color SeparatorColor { get => (Color)GetValue(SeparatorColorProperty); set => SetValue(SeparatorColorProperty, value); }
        public SeparatorVisibility SeparatorVisibility { get => (SeparatorVisibility)GetValue(SeparatorVisibilityProperty); set => SetValue(SeparatorVisibilityProperty, value); }
        public bool IsPullToRefreshEnabled { get => (bool)GetValue(IsPullToRefreshEnabledProperty); set => SetValue(IsPullToRefreshEnabledProperty, value); }
        public bool IsRefreshing { get => (bool)GetValue(IsRefreshingProperty); set => SetValue(IsRefreshingProperty, value); }
        public ICommand RefreshCommand { get => (ICommand)GetValue(RefreshCommandProperty); set => SetValue(RefreshCommandProperty, value); }
        public object Header { get => GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }
        public DataTemplate HeaderTemplate { get => (DataTemplate)GetValue(HeaderTemplateProperty); set => SetValue(HeaderTemplateProperty, value); }
        /// <summary>
        /// A plain settable property that nothing in this stub reads; Xamarin.Forms takes it as a
        /// ListView constructor argument. Its default, 0, has no name in this stub's enum.
        /// </summary>
        public ListViewCachingStrategy CachingStrategy { get; set; }
        public bool RefreshAllowed => IsPullToRefreshEnabled && (RefreshCommand == null || RefreshCommand.CanExecute(null));

        /// <summary>The item last scrolled to (ScrollTo).</summary>
        public object ScrolledToItem { get; private set; }

        /// <summary>One cell per item, materialised from ItemTemplate with the item as BindingContext.</summary>
        public IReadOnlyList<Cell> Cells => _cells.Realized.Select(p => p.Value).ToList();

        /// <summary>The header as a view (a View header, or HeaderTemplate made with Header as context).</summary>
        public View HeaderElement
        {
            get
            {
                if (_headerView != null || (Header == null && HeaderTemplate == null))
                    return _headerView;
                _headerView = Header as View ?? (HeaderTemplate?.CreateContent() as View ?? new Label { Text = Header?.ToString() });
                if (!(Header is View))
                {
                    _headerView.BindingContext = Header;
                    AddChild(_headerView);
                }
                return _headerView;
            }
        }

        public override IEnumerable<Element> LogicalChildren => new Element[] { HeaderElement }.Where(h => h != null).Concat(Cells);

        internal override IEnumerable<Element> ContextChildren => new[] { Header as Element }.Where(h => h != null).Concat(GestureRecognizers.OfType<Element>());

        /// <summary>The user taps an item: selection, the cell's Tapped, then ItemTapped (as Xamarin.Forms does).</summary>
        public void SendItemTapped(object item)
        {
            if (!IsEnabled)
                return;
            var realized = _cells.Realized.ToList();
            int index = realized.FindIndex(p => Equals(p.Key, item));
            var cell = index >= 0 ? realized[index].Value : null;
            if (cell != null && !cell.IsEnabled)
                return;
            if (SelectionMode != ListViewSelectionMode.None)
                SetValueCore(SelectedItemProperty, item, SetMode.Manual);
            cell?.SendTapped();
            ItemTapped?.Invoke(this, new ItemTappedEventArgs(null, item, index));
        }

        /// <summary>Starts a refresh (the user pulls): IsRefreshing, Refreshing, RefreshCommand.</summary>
        public void BeginRefresh()
        {
            if (!RefreshAllowed)
                return;
            SetValueCore(IsRefreshingProperty, true, SetMode.Manual);
            Refreshing?.Invoke(this, EventArgs.Empty);
            RefreshCommand?.Execute(null);
        }

        /// <summary>
        /// Here position and animated are ignored, and the item is only recorded in ScrolledToItem
        /// with no check that it is in the list. Xamarin.Forms instead raises a scroll request for
        /// the platform to carry out.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool animated) => ScrolledToItem = item;

        internal override void OnItemsSourceChanged(IEnumerable source) => _cells.Source = source;

        internal override void OnItemTemplateChanged() => _cells.Reset();

        Cell CreateCell(object item)
        {
            var template = ItemTemplate?.Resolve(item, this);
            if (template == null)
                return new TextCell { Text = item?.ToString() };
            var content = template.CreateContent();
            // Here a View from the template is wrapped in a ViewCell, and any other content gives
            // null, so ItemRealizer skips that item. Xamarin.Forms expects a ListView template to
            // give a Cell and fails otherwise.
            return content as Cell ?? (content is View view ? new ViewCell { View = view } : null);
        }

        void OnHeaderChanged(object old)
        {
            RemoveChild(old as Element ?? _headerView);
            _headerView = null;
            AddChild(Header as Element);
        }

        void OnSelectedItemChanged(object item)
        {
            int index = item == null ? -1 : _cells.Realized.ToList().FindIndex(p => Equals(p.Key, item));
            ItemSelected?.Invoke(this, new SelectedItemChangedEventArgs(item, index));
        }
    }

    public class SelectedItemChangedEventArgs(object selectedItem, int selectedItemIndex) : EventArgs
    {
        public object SelectedItem { get; } = selectedItem;
        public int SelectedItemIndex { get; } = selectedItemIndex;
    }

    public class ItemTappedEventArgs(object group, object item, int itemIndex) : EventArgs
    {
        public object Group { get; } = group;
        public object Item { get; } = item;
        public int ItemIndex { get; } = itemIndex;
    }

    /// <summary>How an items view lays out its items.</summary>
    public interface IItemsLayout
    {
    }

    public class LinearItemsLayout : BindableObject, IItemsLayout
    {
        public LinearItemsLayout()
        {
        }

        public LinearItemsLayout(ItemsLayoutOrientation orientation) => Orientation = orientation;

        public static readonly IItemsLayout Vertical = new LinearItemsLayout(ItemsLayoutOrientation.Vertical);
        public static readonly IItemsLayout Horizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);
        public static readonly IItemsLayout CarouselHorizontal = new LinearItemsLayout(ItemsLayoutOrientation.Horizontal);

        public ItemsLayoutOrientation Orientation { get; set; }
    }

    /// <summary>Base of CollectionView and CarouselView: one view per item.</summary>
    public abstract class ItemsView : View
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b)._items.Source = (IEnumerable)n);
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(ItemsView), null,
            propertyChanged: (b, o, n) => ((ItemsView)b)._items.Reset());
        public static readonly BindableProperty ItemsLayoutProperty = BindableProperty.Create(nameof(ItemsLayout), typeof(IItemsLayout), typeof(ItemsView), LinearItemsLayout.Vertical);

        readonly ItemRealizer<View> _items;

        protected ItemsView()
        {
            _items = new ItemRealizer<View>(this, CreateView);
            _items.Invalidated += OnItemsInvalidated;
        }

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public IItemsLayout ItemsLayout { get => (IItemsLayout)GetValue(ItemsLayoutProperty); set => SetValue(ItemsLayoutProperty, value); }

        /// <summary>The item last scrolled to.</summary>
        public object ScrolledToItem { get; private set; }

        /// <summary>The items with their views (materialised from ItemTemplate with the item as BindingContext).</summary>
        public IReadOnlyList<KeyValuePair<object, View>> RealizedItems => _items.Realized;

        public override IEnumerable<Element> LogicalChildren => _items.Realized.Select(p => p.Value).ToList();

        internal override IEnumerable<Element> ContextChildren => GestureRecognizers.OfType<Element>();

        /// <summary>
        /// Here groupIndex, position and animate are ignored. An index outside the materialised
        /// items, such as 3 with three items, does nothing, and one inside only records that item
        /// through ScrollTo(object). Xamarin.Forms requests a platform scroll instead.
        /// </summary>
        public void ScrollTo(int index, int groupIndex = -1, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
            var items = _items.Realized;
            if (index >= 0 && index < items.Count)
                ScrollTo(items[index].Key, null, position, animate);
        }

        /// <summary>
        /// This only records the item; group, position and animate are ignored, and no scroll
        /// request is raised as Xamarin.Forms does.
        /// </summary>
        public virtual void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
            => ScrolledToItem = item;

        /// <summary>The user taps (or swipes to) an item.</summary>
        public virtual void SendItemTapped(object item)
        {
        }

        protected virtual void OnItemsInvalidated()
        {
        }

        View CreateView(object item)
        {
            var template = ItemTemplate?.Resolve(item, this);
            if (template == null)
                return new Label { Text = item?.ToString() };
            var content = template.CreateContent();
            return content as View ?? (content as ViewCell)?.View;
        }
    }

    /// <summary>A list of item views that can be selected.</summary>
    public class CollectionView : ItemsView
    {
        public static readonly BindableProperty SelectionModeProperty = BindableProperty.Create(nameof(SelectionMode), typeof(SelectionMode), typeof(CollectionView), SelectionMode.None);
        public static readonly BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(CollectionView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CollectionView)b).OnSelectedItemChanged(o, n));

        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public SelectionMode SelectionMode { get => (SelectionMode)GetValue(SelectionModeProperty); set => SetValue(SelectionModeProperty, value); }
        public object SelectedItem { get => GetValue(SelectedItemProperty); set => SetValue(SelectedItemProperty, value); }
        /// <summary>
        /// This is a plain list, so adding to it or removing from it directly raises no
        /// SelectionChanged, unlike Xamarin.Forms' SelectedItems. Only SendItemTapped in Multiple
        /// mode reports changes here.
        /// </summary>
        public IList<object> SelectedItems { get; } = new List<object>();

        public override void SendItemTapped(object item)
        {
            if (!IsEnabled)
                return;
            if (SelectionMode == SelectionMode.Single)
                SelectedItem = item;
            else if (SelectionMode == SelectionMode.Multiple)
            {
                var previous = SelectedItems.ToList();
                if (!SelectedItems.Remove(item))
                    SelectedItems.Add(item);
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(previous, SelectedItems.ToList()));
            }
        }

        void OnSelectedItemChanged(object oldValue, object newValue)
            => SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(oldValue == null ? new object[0] : new[] { oldValue }, newValue == null ? new object[0] : new[] { newValue }));
    }

    public class SelectionChangedEventArgs(IReadOnlyList<object> previousSelection, IReadOnlyList<object> currentSelection) : EventArgs
    {
        public IReadOnlyList<object> PreviousSelection { get; } = previousSelection;
        public IReadOnlyList<object> CurrentSelection { get; } = currentSelection;
    }

    /// <summary>Item views shown one at a time; Position and CurrentItem follow each other.</summary>
    public class CarouselView : ItemsView
    {
        public static readonly BindableProperty PositionProperty = BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselView), 0, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnPositionChanged((int)o, (int)n));
        public static readonly BindableProperty CurrentItemProperty = BindableProperty.Create(nameof(CurrentItem), typeof(object), typeof(CarouselView), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((CarouselView)b).OnCurrentItemChanged(o, n));
        public static readonly BindableProperty PeekAreaInsetsProperty = BindableProperty.Create(nameof(PeekAreaInsets), typeof(Thickness), typeof(CarouselView), default(Thickness));

        bool _syncing;

        public CarouselView() => ItemsLayout = LinearItemsLayout.CarouselHorizontal;

        public event EventHandler<PositionChangedEventArgs> PositionChanged;
        public event EventHandler<CurrentItemChangedEventArgs> CurrentItemChanged;

        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public object CurrentItem { get => GetValue(CurrentItemProperty); set => SetValue(CurrentItemProperty, value); }
        public Thickness PeekAreaInsets { get => (Thickness)GetValue(PeekAreaInsetsProperty); set => SetValue(PeekAreaInsetsProperty, value); }

        public override void SendItemTapped(object item) => CurrentItem = item;

        public override void ScrollTo(object item, object group = null, ScrollToPosition position = ScrollToPosition.MakeVisible, bool animate = true)
        {
            base.ScrollTo(item, group, position, animate);
            CurrentItem = item;
        }

        void OnPositionChanged(int oldValue, int newValue)
        {
            PositionChanged?.Invoke(this, new PositionChangedEventArgs(oldValue, newValue));
            var items = RealizedItems;
            if (!_syncing && newValue >= 0 && newValue < items.Count)
                Sync(() => CurrentItem = items[newValue].Key);
        }

        void OnCurrentItemChanged(object oldValue, object newValue)
        {
            CurrentItemChanged?.Invoke(this, new CurrentItemChangedEventArgs(oldValue, newValue));
            int index = RealizedItems.ToList().FindIndex(p => Equals(p.Key, newValue));
            if (!_syncing && index >= 0)
                Sync(() => Position = index);
        }

        protected override void OnItemsInvalidated()
        {
            if (_syncing || CurrentItem != null || ItemsSource == null)
                return;
            var first = ItemsSource.Cast<object>().Skip(Position).FirstOrDefault();
            if (first != null)
                Sync(() => CurrentItem = first);
        }

        void Sync(Action action)
        {
            _syncing = true;
            try
            {
                action();
            }
            finally
            {
                _syncing = false;
            }
        }
    }

    public class PositionChangedEventArgs(int previousPosition, int currentPosition) : EventArgs
    {
        public int PreviousPosition { get; } = previousPosition;
        public int CurrentPosition { get; } = currentPosition;
    }

    public class CurrentItemChangedEventArgs(object previousItem, object currentItem) : EventArgs
    {
        public object PreviousItem { get; } = previousItem;
        public object CurrentItem { get; } = currentItem;
    }

    /// <summary>Fills a layout's children from items and a template (attached ItemsSource, ItemTemplate).</summary>
    public static class BindableLayout
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.CreateAttached("ItemsSource", typeof(IEnumerable), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => GetController(b).SetSource((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.CreateAttached("ItemTemplate", typeof(DataTemplate), typeof(Layout<View>), null,
            propertyChanged: (b, o, n) => GetController(b).Rebuild());

        static readonly BindableProperty ControllerProperty = BindableProperty.CreateAttached("BindableLayoutController", typeof(Controller), typeof(Layout<View>), null,
            defaultValueCreator: b => new Controller((Layout<View>)b));

        public static IEnumerable GetItemsSource(BindableObject b) => (IEnumerable)b.GetValue(ItemsSourceProperty);
        public static void SetItemsSource(BindableObject b, IEnumerable value) => b.SetValue(ItemsSourceProperty, value);
        public static DataTemplate GetItemTemplate(BindableObject b) => (DataTemplate)b.GetValue(ItemTemplateProperty);
        public static void SetItemTemplate(BindableObject b, DataTemplate value) => b.SetValue(ItemTemplateProperty, value);

        static Controller GetController(BindableObject b) => (Controller)b.GetValue(ControllerProperty);

        sealed class Controller
        {
            readonly Layout<View> _layout;

            public Controller(Layout<View> layout) => _layout = layout;

            public void SetSource(IEnumerable oldSource, IEnumerable newSource)
            {
                if (oldSource is INotifyCollectionChanged oldNcc)
                    oldNcc.CollectionChanged -= OnCollectionChanged;
                if (newSource is INotifyCollectionChanged ncc)
                    ncc.CollectionChanged += OnCollectionChanged;
                Rebuild();
            }

            /// <summary>
            /// Every change, even a single Add, clears and recreates all children here, so each
            /// view is new after any change. Xamarin.Forms applies adds, removes and moves to the
            /// matching children and rebuilds only on a Reset.
            /// </summary>
            void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

            /// <summary>One child per item: the template's content with the item as BindingContext (a Label without template).</summary>
            public void Rebuild()
            {
                var source = GetItemsSource(_layout);
                _layout.Children.Clear();
                if (source == null)
                    return;
                var template = GetItemTemplate(_layout);
                foreach (var item in source.Cast<object>().ToList())
                {
                    var chosen = template?.Resolve(item, _layout);
                    var view = chosen == null ? new Label { Text = item?.ToString() } : chosen.CreateContent() as View;
                    if (view == null)
                        continue;
                    view.BindingContext = item;
                    _layout.Children.Add(view);
                }
            }
        }
    }
}
