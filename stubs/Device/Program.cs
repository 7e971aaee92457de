// Stands in for the phone or tablet that runs the app (the Android host): it launches the app's launcher activity
// (MainActivity) as Android would, runs the main (UI) thread, and takes the user's touches as commands typed one a line
// on standard input; after each command it lets the app work, then prints the screen as text (Screen.cs).
// Usage: Device [--idiom Phone|Tablet]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Activity = Android.App.Activity;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace DeviceHost
{
    /// <summary>
    /// The device: launch, main-thread loop, commands.
    /// </summary>
    public static class Program
    {
        private static readonly TimeSpan Quiet = TimeSpan.FromMilliseconds(300);
        private static readonly TimeSpan SettleLimit = TimeSpan.FromSeconds(20);
        private static readonly List<string> Events = new List<string>();

        /// <summary>
        /// Gets the activity the device launched.
        /// </summary>
        public static Activity Activity { get; private set; }

        public static int Main(string[] args)
        {
            var idiom = TargetIdiom.Phone;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--idiom" && i + 1 < args.Length && Enum.TryParse(args[++i], true, out TargetIdiom value) && (value == TargetIdiom.Phone || value == TargetIdiom.Tablet))
                {
                    idiom = value;
                }
                else
                {
                    Console.Error.WriteLine("usage: Device [--idiom Phone|Tablet]");
                    return 2;
                }
            }

            Console.OutputEncoding = System.Text.Encoding.UTF8;
            Device.SetIdiom(idiom);
            MainThread.Claim();
            MainThread.UnhandledException += e => Print(Error("ERROR", e));
            AppDomain.CurrentDomain.UnhandledException += (s, e) => Print(Error("FATAL", e.ExceptionObject as Exception));
            HostEvents.Raised += OnHostEvent;
            UserDialogs.UriOpened += uri => OnHostEvent("uri", uri.ToString());
            HttpWatch.Start();

            Print("DEVICE " + idiom);
            Launch();
            Settle(SettleLimit);
            Print(Screen.Capture().Render(TakeEvents()));

            var input = new BlockingCollection<string>();
            var reader = new Thread(() =>
            {
                string line;
                while ((line = Console.In.ReadLine()) != null)
                {
                    input.Add(line);
                }
                input.CompleteAdding();
            });
            reader.IsBackground = true;
            reader.Start();

            while (true)
            {
                string line;
                while (!input.TryTake(out line))
                {
                    if (input.IsCompleted)
                    {
                        Stop();
                        return 0;
                    }
                    MainThread.RunFor(TimeSpan.FromMilliseconds(50));
                }
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                Print("> " + line);
                if (line == "quit")
                {
                    Stop();
                    return 0;
                }
                string problem;
                try
                {
                    problem = Commands.Run(line);
                }
                catch (Exception e)
                {
                    problem = null;
                    Print(Error("ERROR", e));
                }
                Settle(SettleLimit);
                Print(problem ?? Screen.Capture().Render(TakeEvents()));
            }
        }

        /// <summary>
        /// Lets queued main-thread work run until the app is quiet (no main-thread work, no HTTP request and no background
        /// work item for 300 ms), within a limit.
        /// </summary>
        public static void Settle(TimeSpan limit)
        {
            var watch = Stopwatch.StartNew();
            var quietSince = TimeSpan.Zero;
            long background = ThreadPool.CompletedWorkItemCount;
            while (watch.Elapsed < limit)
            {
                int ran = MainThread.RunFor(TimeSpan.FromMilliseconds(30));
                long completed = ThreadPool.CompletedWorkItemCount;
                bool working = completed != background || ThreadPool.PendingWorkItemCount > 0;
                background = completed;
                if (ran > 0 || HttpWatch.Active > 0 || working)
                {
                    quietSince = watch.Elapsed;
                }
                else if (watch.Elapsed - quietSince >= Quiet)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Writes a line (or lines) to the screen.
        /// </summary>
        public static void Print(string text)
        {
            lock (Events)
            {
                Console.Out.WriteLine(text);
                Console.Out.Flush();
            }
        }

        /// <summary>
        /// Finds the launcher activity of the app (MainLauncher = true), creates it and starts it on the main thread.
        /// </summary>
        private static void Launch()
        {
            try
            {
                var app = Assembly.Load("TrainingByRalsaro");
                Type[] types;
                try
                {
                    types = app.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                var launcher = types.FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                if (launcher == null)
                {
                    Print("ERROR no activity with MainLauncher = true in " + app.GetName().Name);
                    return;
                }
                Start(launcher, 0);
            }
            catch (Exception e)
            {
                Print(Error("ERROR", e));
            }
        }

        /// <summary>
        /// Starts an activity as Android does for an intent that names its class: the running one pauses (and, with
        /// ClearTop on the same class, is finished); the new one is created and resumed.
        /// </summary>
        public static void Start(Type type, Android.Content.ActivityFlags flags)
        {
            if (Activity != null)
            {
                Activity.PerformPause();
                if (flags.HasFlag(Android.Content.ActivityFlags.ClearTop) && Activity.GetType() == type)
                {
                    Activity.Finish();
                }
            }
            Activity = (Activity)Activator.CreateInstance(type);
            OnHostEvent("activity", "start " + type.Name);
            Activity.PerformCreate(null);
            Activity.PerformResume();
        }

        /// <summary>
        /// The user leaves the app: the activity pauses (the app sleeps and keeps its properties).
        /// </summary>
        private static void Stop()
        {
            try
            {
                Activity?.PerformPause();
                MainThread.RunPending();
            }
            catch (Exception e)
            {
                Print(Error("ERROR", e));
            }
        }

        private static void OnHostEvent(string kind, string text)
        {
            string line;
            switch (kind)
            {
                case "analytics":
                    return;
                case "uri":
                    line = text.StartsWith("tel:") ? "CALL " + Uri.UnescapeDataString(text.Substring(4))
                        : text.StartsWith("mailto:") ? "MAIL " + Uri.UnescapeDataString(text.Substring(7))
                        : text.StartsWith("geo:") ? "MAP " + Uri.UnescapeDataString(text.Substring(4))
                        : "OPEN " + text;
                    break;
                case "alert":
                    line = "DIALOG " + text;
                    break;
                default:
                    line = kind.ToUpperInvariant() + " " + text;
                    break;
            }
            lock (Events)
            {
                Events.Add(Screen.OneLine(line, 300));
            }
        }

        /// <summary>
        /// The events (calls, mails, maps, opened URIs, notifications, toasts, logs) since the last screen.
        /// </summary>
        private static List<string> TakeEvents()
        {
            lock (Events)
            {
                var list = Events.ToList();
                Events.Clear();
                return list;
            }
        }

        /// <summary>
        /// One line for an exception: its innermost cause, message and the method it came from.
        /// </summary>
        public static string Error(string prefix, Exception e)
        {
            while ((e is TargetInvocationException || e is AggregateException) && e.InnerException != null)
            {
                e = e.InnerException;
            }
            if (e == null)
            {
                return prefix;
            }
            var frame = new StackTrace(e).GetFrames().Select(f => f.GetMethod()).FirstOrDefault(m => m != null && m.DeclaringType != null);
            var where = frame == null ? "" : " (at " + frame.DeclaringType.FullName + "." + frame.Name + ")";
            return Screen.OneLine(prefix + " " + e.GetType().Name + ": " + e.Message + where, 400);
        }
    }

    /// <summary>
    /// Counts the HTTP requests in flight (the app is busy while one runs).
    /// </summary>
    internal sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        private static int active;

        /// <summary>
        /// Gets the number of requests sent and not answered yet.
        /// </summary>
        public static int Active => Volatile.Read(ref active);

        public static void Start()
        {
            DiagnosticListener.AllListeners.Subscribe(new HttpWatch());
        }

        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener")
            {
                listener.Subscribe(this, (Predicate<string>)(name => true));
            }
        }

        public void OnNext(KeyValuePair<string, object> value)
        {
            if (value.Key == "System.Net.Http.HttpRequestOut.Start")
            {
                Interlocked.Increment(ref active);
            }
            else if (value.Key == "System.Net.Http.HttpRequestOut.Stop")
            {
                Interlocked.Decrement(ref active);
            }
        }

        public void OnCompleted()
        {
        }

        public void OnError(Exception error)
        {
        }
    }
}
