// Stand-in for Xamarin.Forms.Internals (NameScope, ForEach) plus the hooks the headless host (stubs/Device) drives:
// MainThread (the UI thread's queue), UserDialogs (alerts waiting for an answer, opened URIs) and ValueConverters
// (string-to-value conversion used by the XAML loader and by bindings).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms.Internals
{
    /// <summary>Enumerable helpers of Xamarin.Forms.</summary>
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> enumeration, Action<T> action)
        {
            foreach (T item in enumeration)
                action(item);
        }
    }

    public interface INameScope
    {
        object FindByName(string name);
        void RegisterName(string name, object scopedElement);
    }

    /// <summary>The names (x:Name) of a XAML page or template.</summary>
    public class NameScope : INameScope
    {
        public static readonly BindableProperty NameScopeProperty = BindableProperty.CreateAttached("NameScope", typeof(INameScope), typeof(NameScope), null);

        readonly Dictionary<string, object> _names = new Dictionary<string, object>();

        public static INameScope GetNameScope(BindableObject bindable) => (INameScope)bindable.GetValue(NameScopeProperty);

        public static void SetNameScope(BindableObject bindable, INameScope value)
        {
            if (bindable.GetValue(NameScopeProperty) == null)
                bindable.SetValue(NameScopeProperty, value);
        }

        /// <summary>
        /// A null name gives null in this stub, unlike Xamarin.Forms, whose NameScope looks it up
        /// in a dictionary, which throws on null.
        /// </summary>
        public object FindByName(string name) => name != null && _names.TryGetValue(name, out var element) ? element : null;

        public void RegisterName(string name, object scopedElement)
        {
            if (_names.ContainsKey(name))
                throw new ArgumentException($"An element with the name \"{name}\" already exists in this NameScope", nameof(name));
            _names[name] = scopedElement;
        }
    }

    /// <summary>The UI ("main") thread: a queue of actions the host runs. Without a running loop, tests call <see cref="RunPending"/>.</summary>
    public static class MainThread
    {
        static readonly ConcurrentQueue<Action> Queue = new ConcurrentQueue<Action>();
        static readonly SemaphoreSlim Signal = new SemaphoreSlim(0);
        static int _threadId = -1;

        /// <summary>Raised when an action queued on the main thread throws (else the exception is rethrown).</summary>
        public static event Action<Exception> UnhandledException;

        /// <summary>True on the main thread (or anywhere while no thread has claimed it).</summary>
        public static bool IsMainThread => _threadId == -1 || _threadId == Environment.CurrentManagedThreadId;

        /// <summary>Makes the calling thread the main thread, with a synchronization context that posts to the queue.</summary>
        public static void Claim()
        {
            _threadId = Environment.CurrentManagedThreadId;
            SynchronizationContext.SetSynchronizationContext(new MainThreadSynchronizationContext());
        }

        /// <summary>Queues an action for the main thread.</summary>
        public static void Post(Action action)
        {
            if (action == null)
                throw new ArgumentNullException(nameof(action));
            Queue.Enqueue(action);
            Signal.Release();
        }

        /// <summary>Runs every queued action (and those they queue); returns how many ran.</summary>
        public static int RunPending()
        {
            int count = 0;
            while (Queue.TryDequeue(out var action))
            {
                Signal.Wait(0);
                count++;
                Execute(action);
            }
            return count;
        }

        /// <summary>Waits up to a timeout for work and runs it; returns how many actions ran.</summary>
        public static int RunFor(TimeSpan timeout)
        {
            int count = RunPending();
            var end = DateTime.UtcNow + timeout;
            while (DateTime.UtcNow < end)
            {
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero || !Signal.Wait(left))
                    break;
                Signal.Release();
                count += RunPending();
            }
            return count;
        }

        static void Execute(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e) when (UnhandledException != null)
            {
                UnhandledException(e);
            }
        }
    }

    /// <summary>Sends await continuations of the main thread back to its queue.</summary>
    public sealed class MainThreadSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));

        public override void Send(SendOrPostCallback d, object state)
        {
            if (MainThread.IsMainThread)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                MainThread.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;
    }

    public enum DialogKind
    {
        Alert
    }

    /// <summary>An alert, action sheet or prompt waiting for the user's answer.</summary>
    public sealed class PendingDialog
    {
        readonly TaskCompletionSource<string> _answer = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

        internal PendingDialog(DialogKind kind, string title, string message, string accept, string cancel, string destruction, IEnumerable<string> buttons)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Accept = accept;
            Cancel = cancel;
            Destruction = destruction;
            Buttons = (buttons ?? Enumerable.Empty<string>()).Where(b => b != null).ToList();
        }

        public DialogKind Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string Accept { get; }
        public string Cancel { get; }
        public string Destruction { get; }
        /// <summary>The action sheet's buttons (besides Cancel and Destruction).</summary>
        public IReadOnlyList<string> Buttons { get; }
        internal Task<string> Result => _answer.Task;

        /// <summary>Every choice the user has, in display order.</summary>
        public IEnumerable<string> Choices => new[] { Destruction }.Concat(Buttons).Concat(new[] { Accept, Cancel }).Where(b => b != null);

        /// <summary>Answers with a button's text.</summary>
        public void Answer(string text)
        {
            UserDialogs.Remove(this);
            _answer.TrySetResult(text);
        }
    }

    /// <summary>The dialogs pages show and the URIs the app opens, for the host to show and answer.</summary>
    public static class UserDialogs
    {
        static readonly List<PendingDialog> PendingList = new List<PendingDialog>();
        static readonly List<Uri> Opened = new List<Uri>();

        /// <summary>Raised when a dialog is shown.</summary>
        public static event Action<PendingDialog> Shown;

        /// <summary>Raised when the app opens a URI (Device.OpenUri).</summary>
        public static event Action<Uri> UriOpened;

        public static IReadOnlyList<PendingDialog> Pending
        {
            get
            {
                lock (PendingList)
                    return PendingList.ToList();
            }
        }

        /// <summary>The dialog on top (the last shown), or null.</summary>
        public static PendingDialog Current
        {
            get
            {
                lock (PendingList)
                    return PendingList.LastOrDefault();
            }
        }

        /// <summary>The URIs opened so far.</summary>
        public static IReadOnlyList<Uri> OpenedUris
        {
            get
            {
                lock (Opened)
                    return Opened.ToList();
            }
        }

        internal static Task<string> Show(PendingDialog dialog)
        {
            lock (PendingList)
                PendingList.Add(dialog);
            Shown?.Invoke(dialog);
            return dialog.Result;
        }

        internal static void Remove(PendingDialog dialog)
        {
            lock (PendingList)
                PendingList.Remove(dialog);
        }

        internal static void OpenUri(Uri uri)
        {
            lock (Opened)
                Opened.Add(uri);
            UriOpened?.Invoke(uri);
        }
    }

    /// <summary>Turns XAML strings (and bound values) into values of a target type.</summary>
    public static class ValueConverters
    {
        /// <summary>Converts text to a target type: the member's or the type's [TypeConverter], enums, primitives, nullable, TimeSpan, DateTime, Uri, Type, implicit operators.</summary>
        public static object Convert(string text, Type targetType, MemberInfo member)
        {
            var converter = GetConverter(member) ?? GetConverter(targetType);
            if (converter != null)
                return converter.ConvertFromInvariantString(text);
            if (targetType == typeof(string) || targetType == typeof(object))
                return text;
            var underlying = Nullable.GetUnderlyingType(targetType);
            if (underlying != null)
            {
                if (string.IsNullOrWhiteSpace(text) || text.Trim() == "null")
                    return null;
                targetType = underlying;
                converter = GetConverter(targetType);
                if (converter != null)
                    return converter.ConvertFromInvariantString(text);
            }
            var trimmed = text?.Trim() ?? "";
            if (targetType.IsEnum)
            {
                var value = trimmed.Replace('|', ',');
                if (value.StartsWith(targetType.Name + ".", StringComparison.Ordinal))
                    value = value.Substring(targetType.Name.Length + 1);
                return Enum.Parse(targetType, value, true);
            }
            if (targetType == typeof(bool))
                return bool.Parse(trimmed);
            if (targetType == typeof(TimeSpan))
                return TimeSpan.Parse(trimmed, CultureInfo.InvariantCulture);
            if (targetType == typeof(DateTime))
                return DateTime.Parse(trimmed, CultureInfo.InvariantCulture);
            if (targetType == typeof(Uri))
                return new Uri(trimmed, UriKind.RelativeOrAbsolute);
            if (targetType == typeof(Type))
                return FindType(trimmed);
            if (targetType == typeof(char))
                return text.Length > 0 ? text[0] : '\0';
            if (targetType.IsPrimitive || targetType == typeof(decimal))
                return System.Convert.ChangeType(trimmed, targetType, CultureInfo.InvariantCulture);
            var implicitOp = FindImplicit(targetType, typeof(string));
            if (implicitOp != null)
                return implicitOp.Invoke(null, new object[] { text });
            var ctor = targetType.GetConstructor(new[] { typeof(string) });
            if (ctor != null)
                return ctor.Invoke(new object[] { text });
            throw new InvalidOperationException($"Cannot convert \"{text}\" into {targetType}");
        }

        /// <summary>Converts any value to a target type (used by bindings): strings are parsed, numbers changed, implicit operators used.</summary>
        public static object ConvertTo(object value, Type targetType)
        {
            if (value == null || targetType.IsInstanceOfType(value))
                return value;
            if (targetType == typeof(string))
                return value.ToString();
            if (value is string s)
                return Convert(s, targetType, null);
            var underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlying.IsInstanceOfType(value))
                return value;
            if (underlying.IsEnum && (value is int || value is long || value is short || value is byte))
                return Enum.ToObject(underlying, value);
            var op = FindImplicit(underlying, value.GetType());
            if (op != null)
                return op.Invoke(null, new[] { value });
            if (value is IConvertible && (underlying.IsPrimitive || underlying == typeof(decimal)))
                return System.Convert.ChangeType(value, underlying, CultureInfo.CurrentCulture);
            throw new InvalidCastException($"Cannot convert {value.GetType()} into {targetType}");
        }

        /// <summary>Finds a type by full name (or a Xamarin.Forms short name) in the loaded assemblies.</summary>
        public static Type FindType(string name)
        {
            name = name?.Trim();
            if (string.IsNullOrEmpty(name))
                return null;
            var type = Type.GetType(name);
            if (type != null)
                return type;
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = asm.GetType(name) ?? asm.GetType("Xamarin.Forms." + name);
                if (type != null)
                    return type;
            }
            throw new InvalidOperationException($"Type {name} not found");
        }

        static TypeConverter GetConverter(MemberInfo member)
        {
            if (member == null)
                return null;
            var attr = member.GetCustomAttribute<TypeConverterAttribute>(true);
            if (attr != null)
            {
                var type = Type.GetType(attr.ConverterTypeName);
                return type == null ? null : Activator.CreateInstance(type) as TypeConverter;
            }
            return null;
        }

        static MethodInfo FindImplicit(Type targetType, Type fromType)
        {
            foreach (var t in new[] { targetType, fromType })
                foreach (var m in t.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    if (m.Name == "op_Implicit" && m.ReturnType == targetType && m.GetParameters()[0].ParameterType.IsAssignableFrom(fromType))
                        return m;
            return null;
        }
    }
}
