// Stand-in for Xamarin.Forms' services: MessagingCenter, DependencyService, Device (main thread, platform, idiom,
// OpenUri, named sizes), OnPlatform, Command, gesture recognizers, menu and toolbar items.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    /// <summary>Messages between objects: subscribers get what is sent for their message, sender type and argument type.</summary>
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            /// <summary>
            /// The subscriber is held by a strong reference, so it stays alive and keeps receiving
            /// messages until it unsubscribes. Xamarin.Forms holds subscribers by weak reference,
            /// so a subscriber that has been collected gets no more callbacks.
            /// </summary>
            public object Subscriber;
            public Action<object, object> Callback;
        }

        static readonly Dictionary<(string, Type, Type), List<Subscription>> Subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        /// <summary>
        /// This stub has only the overloads without a message argument. Xamarin.Forms also has
        /// Send, Subscribe and Unsubscribe overloads with a TArgs type parameter, which pass an
        /// argument along with the sender.
        /// </summary>
        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null)
                throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), null, sender, null);
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), null, (sender, args) =>
            {
                if (sender is TSender s && (source == null || ReferenceEquals(s, source)))
                    callback(s);
            });
        }

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => InnerUnsubscribe(message, typeof(TSender), null, subscriber);

        static void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            var key = (message, senderType, argType);
            List<Subscription> copy;
            lock (Subscriptions)
            {
                if (!Subscriptions.TryGetValue(key, out var list))
                    return;
                copy = list.ToList();
            }
            foreach (var subscription in copy)
            {
                bool stillThere;
                lock (Subscriptions)
                    stillThere = Subscriptions.TryGetValue(key, out var current) && current.Contains(subscription);
                if (stillThere)
                    subscription.Callback(sender, args);
            }
        }

        static void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, Action<object, object> callback)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            var key = (message, senderType, argType);
            lock (Subscriptions)
            {
                if (!Subscriptions.TryGetValue(key, out var list))
                    Subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = subscriber, Callback = callback });
            }
        }

        static void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            var key = (message, senderType, argType);
            lock (Subscriptions)
            {
                if (!Subscriptions.TryGetValue(key, out var list))
                    return;
                list.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber));
                if (list.Count == 0)
                    Subscriptions.Remove(key);
            }
        }
    }

    /// <summary>Finds platform implementations: registered ones and those named by [assembly: Dependency] in loaded assemblies.</summary>
    public static class DependencyService
    {
        static readonly List<Type> Types = new List<Type>();
        static readonly Dictionary<Type, object> Singletons = new Dictionary<Type, object>();
        static readonly Dictionary<Type, Type> Mapped = new Dictionary<Type, Type>();
        static readonly HashSet<Assembly> Scanned = new HashSet<Assembly>();

        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            lock (Types)
            {
                if (fetchTarget == DependencyFetchTarget.GlobalInstance && Singletons.TryGetValue(typeof(T), out var single))
                    return (T)single;
                var impl = Find(typeof(T));
                if (impl == null)
                {
                    Scan();
                    impl = Find(typeof(T));
                }
                if (impl == null)
                    return null;
                if (fetchTarget == DependencyFetchTarget.NewInstance)
                    return (T)Activator.CreateInstance(impl);
                if (!Singletons.TryGetValue(impl, out var instance))
                    Singletons[impl] = instance = Activator.CreateInstance(impl);
                Singletons[typeof(T)] = instance;
                return (T)instance;
            }
        }

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (Types)
            {
                Mapped[typeof(T)] = typeof(TImpl);
                Singletons.Remove(typeof(T));
            }
        }

        static Type Find(Type service)
        {
            if (Mapped.TryGetValue(service, out var mapped))
                return mapped;
            return Types.FirstOrDefault(service.IsAssignableFrom);
        }

        static void Scan()
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (!Scanned.Add(asm) || asm.IsDynamic)
                    continue;
                foreach (var attr in asm.GetCustomAttributes<DependencyAttribute>())
                    if (!Types.Contains(attr.Implementor))
                        Types.Add(attr.Implementor);
            }
        }
    }

    /// <summary>The device: main thread, timers, platform, idiom, opening URIs, font sizes.</summary>
    public static class Device
    {
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        /// <summary>The platform: Android (the app runs as its Android build) unless the host says otherwise.</summary>
        public static string RuntimePlatform { get; private set; } = Android;

        /// <summary>Set by the platform's Forms.Init.</summary>
        public static void SetRuntimePlatform(string platform) => RuntimePlatform = platform;

        public static TargetIdiom Idiom { get; private set; } = TargetIdiom.Phone;

        /// <summary>The host says whether it is a phone or a tablet.</summary>
        public static void SetIdiom(TargetIdiom value) => Idiom = value;

        /// <summary>A plausible screen size for the idiom (there is no layout).</summary>
        public static Size ScreenSize => Idiom == TargetIdiom.Tablet ? new Size(1280, 800) : new Size(411, 731);

        public static void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);

        /// <summary>Opens a URI: recorded for the host (UserDialogs.OpenedUris).</summary>
        public static void OpenUri(Uri uri) => UserDialogs.OpenUri(uri);

        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);

        /// <summary>The Android sizes of Xamarin.Forms.</summary>
        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Default: return typeof(Button).IsAssignableFrom(targetElementType) ? 14 : typeof(Label).IsAssignableFrom(targetElementType) ? 14 : 18;
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Title: return 24;
                default: throw new ArgumentOutOfRangeException(nameof(size));
            }
        }
    }

    /// <summary>A platform's value in OnPlatform.</summary>
    [ContentProperty(nameof(Value))]
    public sealed class On
    {
        [TypeConverter(typeof(ListStringTypeConverter))]
        public IList<string> Platform { get; set; }
        public object Value { get; set; }
    }

    /// <summary>"Android, UWP" to a list.</summary>
    public sealed class ListStringTypeConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
            => value?.Split(',').Select(p => p.Trim()).Where(p => p.Length > 0).ToList();
    }

    /// <summary>A value per platform; converts to the running platform's (Android) value.</summary>
    [ContentProperty(nameof(Platforms))]
    public class OnPlatform<T>
    {
        bool _hasDefault;
        T _default;

        public OnPlatform() => Platforms = new List<On>();

        public IList<On> Platforms { get; private set; }

        public T Default
        {
            get => _default;
            set
            {
                _hasDefault = true;
                _default = value;
            }
        }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            foreach (var on in onPlatform.Platforms)
            {
                if (on.Platform == null || !on.Platform.Contains(Device.RuntimePlatform))
                    continue;
                return on.Value == null ? default(T) : (T)ValueConverters.ConvertTo(on.Value, typeof(T));
            }
            return onPlatform._hasDefault ? onPlatform._default : default(T);
        }
    }

    /// <summary>A command running an action, with an optional CanExecute.</summary>
    public class Command : ICommand
    {
        readonly Action<object> _execute;
        readonly Func<object, bool> _canExecute;

        public Command(Action<object> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action execute) : this(o => execute())
        {
            if (execute == null)
                throw new ArgumentNullException(nameof(execute));
        }

        public Command(Action<object> execute, Func<object, bool> canExecute) : this(execute)
        {
            _canExecute = canExecute ?? throw new ArgumentNullException(nameof(canExecute));
        }

        /// <summary>
        /// This stub has no ChangeCanExecute method, so CanExecuteChanged is never raised. In
        /// Xamarin.Forms, calling Command.ChangeCanExecute raises this event, so bound controls ask
        /// CanExecute again.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter);

        public void Execute(object parameter) => _execute(parameter);
    }

    /// <summary>A gesture recognizer attached to a view.</summary>
    public interface IGestureRecognizer : System.ComponentModel.INotifyPropertyChanged
    {
    }

    public class GestureRecognizer : Element, IGestureRecognizer
    {
    }

    public class TappedEventArgs(object parameter) : EventArgs
    {
        public object Parameter { get; } = parameter;
    }

    /// <summary>Recognises taps: runs the command, then raises Tapped.</summary>
    public sealed class TapGestureRecognizer : GestureRecognizer
    {
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(TapGestureRecognizer), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(TapGestureRecognizer), null);

        public TapGestureRecognizer()
        {
        }

        public event EventHandler Tapped;

        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        /// <summary>The user taps the view (the sender of Tapped).</summary>
        public void SendTapped(View sender)
        {
            var parameter = CommandParameter;
            var command = Command;
            if (command != null && command.CanExecute(parameter))
                command.Execute(parameter);
            Tapped?.Invoke(sender, new TappedEventArgs(parameter));
        }
    }

    /// <summary>Base of menu items.</summary>
    public abstract class BaseMenuItem : Element
    {
    }

    /// <summary>A menu entry (context action, toolbar item).</summary>
    public class MenuItem : BaseMenuItem
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(MenuItem), null);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuItem), null);
        public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(MenuItem), null);
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(MenuItem), null);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create(nameof(IsEnabled), typeof(bool), typeof(MenuItem), true);

        public event EventHandler Clicked;

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }
        public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }

        /// <summary>The user picks the item: the command runs, then Clicked is raised.</summary>
        public void Activate()
        {
            if (!IsEnabled)
                return;
            if (Command != null && Command.CanExecute(CommandParameter))
                Command.Execute(CommandParameter);
            OnClicked();
        }

        protected virtual void OnClicked() => Clicked?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>An item of a page's toolbar.</summary>
    public class ToolbarItem : MenuItem
    {
        /// <summary>A toolbar item whose click runs <paramref name="activated"/>.</summary>
        public ToolbarItem(string name, string icon, Action activated, ToolbarItemOrder order = ToolbarItemOrder.Default, int priority = 0)
        {
            Text = name;
            if (!string.IsNullOrEmpty(icon))
                IconImageSource = icon;
            if (activated != null)
                Clicked += (sender, e) => activated();
            Order = order;
            Priority = priority;
        }

        public ToolbarItemOrder Order { get; set; }
        public int Priority { get; set; }
    }
}

namespace Xamarin.Forms.PlatformConfiguration
{
    /// <summary>Marks a platform for platform-specifics.</summary>
    public interface IConfigPlatform
    {
    }

    public sealed class Android : IConfigPlatform
    {
    }

    public sealed class iOS : IConfigPlatform
    {
    }
}
