// Stand-in for Xamarin.Forms' pages and navigation: Page, ContentPage, NavigationPage, MasterDetailPage, TabbedPage,
// MultiPage<T>, INavigation (push/pop stacks, modal stack at the application), Appearing/Disappearing, alerts.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>Navigation: page stacks and the modal stack.</summary>
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PushAsync(Page page);
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
    }

    /// <summary>The navigation of a page: its NavigationPage's stack, and the application's modal stack.</summary>
    sealed class PageNavigation : INavigation
    {
        readonly Page _page;

        public PageNavigation(Page page) => _page = page;

        NavigationPage Host
        {
            get
            {
                for (Element e = _page; e != null; e = e.Parent)
                    if (e is NavigationPage n)
                        return n;
                return null;
            }
        }

        NavigationPage RequireHost() => Host ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

        static Application App => Application.Current ?? throw new InvalidOperationException("No Application");

        public IReadOnlyList<Page> ModalStack => Application.Current?.ModalStack ?? new List<Page>();
        public Task<Page> PopModalAsync() => PopModalAsync(true);
        /// <summary>
        /// The animated argument is ignored in this stub, and the call goes straight to the
        /// application's modal stack; in Xamarin.Forms the flag decides whether the modal page
        /// animates out.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated) => App.PopModalAsync();
        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated) => RequireHost().PushAsync(page, animated);
        public Task PushModalAsync(Page page) => PushModalAsync(page, true);
        /// <summary>
        /// The animated argument is ignored in this stub; in Xamarin.Forms it decides whether the
        /// modal page animates in.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated) => App.PushModalAsync(page);
    }

    /// <summary>A screen.</summary>
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page), null);
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        readonly ElementCollection<ToolbarItem> _toolbarItems;
        bool _hasAppeared;

        public Page()
        {
            _toolbarItems = new ElementCollection<ToolbarItem>(this);
            Navigation = new PageNavigation(this);
        }

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems => _toolbarItems;

        /// <summary>True between Appearing and Disappearing.</summary>
        public bool HasAppeared => _hasAppeared;

        internal override IEnumerable<Element> ContextChildren => LogicalChildren.Concat(_toolbarItems);

        protected virtual void OnAppearing()
        {
        }

        protected virtual void OnDisappearing()
        {
        }

        protected virtual bool OnBackButtonPressed()
        {
            if (!(Parent is Application application) || this == application.MainPage)
                return false;
            application.PopModalAsync(this);
            return true;
        }

        /// <summary>The page is shown: OnAppearing, Appearing, then the page it shows inside.</summary>
        public void SendAppearing()
        {
            if (_hasAppeared)
                return;
            _hasAppeared = true;
            OnAppearing();
            Appearing?.Invoke(this, EventArgs.Empty);
            foreach (var child in ShownChildren)
                child.SendAppearing();
        }

        /// <summary>The page is hidden: the page it shows inside first, then OnDisappearing, Disappearing.</summary>
        public void SendDisappearing()
        {
            if (!_hasAppeared)
                return;
            foreach (var child in ShownChildren)
                child.SendDisappearing();
            _hasAppeared = false;
            OnDisappearing();
            Disappearing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>The user presses Back; true if the page handled it.</summary>
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        /// <summary>The pages shown inside this one (current page of a container).</summary>
        internal virtual IEnumerable<Page> ShownChildren => Enumerable.Empty<Page>();

        public Task DisplayAlert(string title, string message, string cancel)
            => UserDialogs.Show(new PendingDialog(DialogKind.Alert, title, message, null, cancel, null, null));

        public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var answer = await UserDialogs.Show(new PendingDialog(DialogKind.Alert, title, message, accept, cancel, null, null));
            return answer != null && answer == accept;
        }
    }

    /// <summary>A page showing one view.</summary>
    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => { ((ContentPage)b).RemoveChild((View)o); ((ContentPage)b).AddChild((View)n); });

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

        public override IEnumerable<Element> LogicalChildren => Content != null ? new Element[] { Content } : Enumerable.Empty<Element>();
    }

    public class NavigationEventArgs(Page page) : EventArgs
    {
        public Page Page { get; } = page;
    }

    /// <summary>A stack of pages with a navigation bar.</summary>
    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty CurrentPageProperty = BindableProperty.Create(nameof(CurrentPage), typeof(Page), typeof(NavigationPage), null);
        public static readonly BindableProperty RootPageProperty = BindableProperty.Create(nameof(RootPage), typeof(Page), typeof(NavigationPage), null);

        readonly List<Page> _stack = new List<Page>();

        public NavigationPage()
        {
        }

        public NavigationPage(Page root) => PushPage(root);

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => (Page)GetValue(CurrentPageProperty);
        public Page RootPage => (Page)GetValue(RootPageProperty);

        /// <summary>The pages, root first.</summary>
        public IReadOnlyList<Page> Stack => _stack.ToList();

        public override IEnumerable<Element> LogicalChildren => _stack.ToList();

        internal override IEnumerable<Page> ShownChildren => CurrentPage != null ? new[] { CurrentPage } : Enumerable.Empty<Page>();

        /// <summary>
        /// The push happens at once and the returned task is already completed, with animated
        /// ignored, unlike Xamarin.Forms, where the task finishes only after the platform has shown
        /// the page, animated or not as asked.
        /// </summary>
        public Task PushAsync(Page page, bool animated)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            if (_stack.Contains(page))
                throw new InvalidOperationException("Page must not already have a parent.");
            var previous = CurrentPage;
            if (HasAppeared)
                previous?.SendDisappearing();
            PushPage(page);
            if (HasAppeared)
                page.SendAppearing();
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);

        /// <summary>
        /// The pop happens synchronously and the task is already completed, with animated ignored,
        /// unlike Xamarin.Forms, where the task finishes after the platform has removed the page,
        /// animated or not as asked.
        /// </summary>
        public Task<Page> PopAsync(bool animated)
        {
            if (_stack.Count <= 1)
                return Task.FromResult<Page>(null);
            var page = _stack[_stack.Count - 1];
            if (HasAppeared)
                page.SendDisappearing();
            _stack.RemoveAt(_stack.Count - 1);
            RemoveChild(page);
            UpdateCurrent();
            if (HasAppeared)
                CurrentPage?.SendAppearing();
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            if (_stack.Count > 1)
            {
                PopAsync();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        void PushPage(Page page)
        {
            _stack.Add(page);
            AddChild(page);
            UpdateCurrent();
        }

        void UpdateCurrent()
        {
            SetValueCore(CurrentPageProperty, _stack.LastOrDefault(), SetMode.Binding);
            SetValueCore(RootPageProperty, _stack.FirstOrDefault(), SetMode.Binding);
        }
    }

    /// <summary>A page with a master (menu) and a detail page.</summary>
    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false,
            propertyChanged: (b, o, n) => ((MasterDetailPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));
        public static readonly BindableProperty MasterBehaviorProperty = BindableProperty.Create(nameof(MasterBehavior), typeof(MasterBehavior), typeof(MasterDetailPage), MasterBehavior.Default);

        Page _master, _detail;

        public event EventHandler IsPresentedChanged;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public MasterBehavior MasterBehavior { get => (MasterBehavior)GetValue(MasterBehaviorProperty); set => SetValue(MasterBehaviorProperty, value); }

        public Page Master
        {
            get => _master;
            set
            {
                if (value != null && string.IsNullOrEmpty(value.Title))
                    throw new InvalidOperationException("Title property must be set on Master page");
                Replace(ref _master, value);
            }
        }

        public Page Detail
        {
            get => _detail;
            set => Replace(ref _detail, value);
        }

        public override IEnumerable<Element> LogicalChildren => new Element[] { _master, _detail }.Where(p => p != null);

        internal override IEnumerable<Page> ShownChildren => new[] { _master, _detail }.Where(p => p != null);

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented && MasterBehavior != MasterBehavior.Split)
            {
                IsPresented = false;
                return true;
            }
            return _detail?.SendBackButtonPressed() ?? false;
        }

        void Replace(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (field == value)
                return;
            OnPropertyChanging(name);
            var old = field;
            if (old != null)
            {
                if (HasAppeared)
                    old.SendDisappearing();
                RemoveChild(old);
            }
            field = value;
            if (value != null)
            {
                AddChild(value);
                if (HasAppeared)
                    value.SendAppearing();
            }
            OnPropertyChanged(name);
        }
    }

    /// <summary>A page showing one of several child pages.</summary>
    public abstract class MultiPage<T> : Page where T : Page
    {
        readonly ElementCollection<T> _children;
        T _current;

        protected MultiPage()
        {
            _children = new ElementCollection<T>(this);
            _children.CollectionChanged += (s, e) =>
            {
                if (_current == null || !_children.Contains(_current))
                    CurrentPage = _children.FirstOrDefault();
            };
        }

        public event EventHandler CurrentPageChanged;

        public IList<T> Children => _children;

        public T CurrentPage
        {
            get => _current;
            set
            {
                if (_current == value)
                    return;
                OnPropertyChanging();
                var old = _current;
                if (HasAppeared)
                    old?.SendDisappearing();
                _current = value;
                if (HasAppeared)
                    value?.SendAppearing();
                OnPropertyChanged();
                OnCurrentPageChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => _children.ToList();

        internal override IEnumerable<Page> ShownChildren => _current != null ? new Page[] { _current } : Enumerable.Empty<Page>();

        protected virtual void OnCurrentPageChanged() => CurrentPageChanged?.Invoke(this, EventArgs.Empty);

        protected override bool OnBackButtonPressed() => _current?.SendBackButtonPressed() ?? false;
    }

    /// <summary>Tabs of pages.</summary>
    public class TabbedPage : MultiPage<Page>
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(nameof(SelectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);
        public static readonly BindableProperty UnselectedTabColorProperty = BindableProperty.Create(nameof(UnselectedTabColor), typeof(Color), typeof(TabbedPage), Color.Default);

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Color SelectedTabColor { get => (Color)GetValue(SelectedTabColorProperty); set => SetValue(SelectedTabColorProperty, value); }
        public Color UnselectedTabColor { get => (Color)GetValue(UnselectedTabColorProperty); set => SetValue(UnselectedTabColorProperty, value); }
    }
}
