// Stand-in for Xamarin.Forms' Application: Current, MainPage, modal stack, Resources, lifecycle and Properties.
// Properties persist to $HOME/.local/share/<app assembly name>/properties.json (read on first use, written on every
// change, on SavePropertiesAsync and on sleep); bool, DateTime, int, long, double, string... come back as such.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Xamarin.Forms
{
    /// <summary>The application: main page, modal pages, resources, lifecycle, persisted properties.</summary>
    public class Application : Element
    {
        static Application _current;

        readonly List<Page> _modalStack = new List<Page>();
        Page _mainPage;
        ResourceDictionary _resources;
        PersistedProperties _properties;

        public Application()
        {
            Current = this;
        }

        public static Application Current
        {
            get => _current;
            set => _current = value;
        }

        /// <summary>Set by the platform when it loads the application.</summary>
        public static void SetCurrentApplication(Application value) => Current = value;

        /// <summary>The root page; setting it shows it (Appearing); replacing it drops the modal pages.</summary>
        public Page MainPage
        {
            get => _mainPage;
            // This stub takes a null main page and only removes the old one, while Xamarin.Forms
            // throws ArgumentNullException when MainPage is set to null.
            set
            {
                if (_mainPage == value)
                    return;
                OnPropertyChanging();
                var old = _mainPage;
                if (old != null)
                {
                    // Modal pages pushed while the first main page was built (a legal notice) stay on top of it.
                    foreach (var modal in _modalStack.ToList())
                    {
                        modal.SendDisappearing();
                        RemoveChild(modal);
                    }
                    _modalStack.Clear();
                    old.SendDisappearing();
                    RemoveChild(old);
                }
                _mainPage = value;
                if (value != null)
                {
                    AddChild(value);
                    value.SendAppearing();
                }
                OnPropertyChanged();
            }
        }

        public ResourceDictionary Resources
        {
            get
            {
                if (_resources == null)
                {
                    _resources = new ResourceDictionary();
                    _resources.Changed += (s, e) => OnResourcesReachable();
                }
                return _resources;
            }
            set
            {
                _resources = value;
                if (value != null)
                    value.Changed += (s, e) => OnResourcesReachable();
                OnResourcesReachable();
            }
        }

        internal override ResourceDictionary ResourcesOrNull => _resources;

        /// <summary>The modal pages, bottom first.</summary>
        public IReadOnlyList<Page> ModalStack => _modalStack.ToList();

        /// <summary>The page on top: the last modal page, else the main page.</summary>
        public Page TopPage => _modalStack.LastOrDefault() ?? _mainPage;

        public override IEnumerable<Element> LogicalChildren => new[] { _mainPage }.Concat(_modalStack).Where(p => p != null).ToList();

        /// <summary>The navigation used by elements outside any page.</summary>
        public INavigation NavigationProxy => TopPage?.Navigation;

        public IDictionary<string, object> Properties => _properties ?? (_properties = new PersistedProperties(PropertiesPath));

        /// <summary>The file the properties are kept in.</summary>
        public string PropertiesPath
        {
            get
            {
                var home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
                return Path.Combine(home, ".local", "share", GetType().Assembly.GetName().Name, "properties.json");
            }
        }

        public Task SavePropertiesAsync()
        {
            _properties?.Save();
            return Task.CompletedTask;
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnSleep()
        {
        }

        protected virtual void OnResume()
        {
        }

        /// <summary>The host starts the app.</summary>
        public void SendStart() => OnStart();

        /// <summary>The host sends the app to the background (properties are saved).</summary>
        public void SendSleep()
        {
            OnSleep();
            _properties?.Save();
        }

        /// <summary>The host brings the app back.</summary>
        public void SendResume() => OnResume();

        internal Task PushModalAsync(Page page)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            TopPage?.SendDisappearing();
            _modalStack.Add(page);
            AddChild(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        internal Task<Page> PopModalAsync(Page page = null)
        {
            if (_modalStack.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            page = page ?? _modalStack[_modalStack.Count - 1];
            bool wasTop = page == TopPage;
            // As Xamarin.Forms: out of the modal stack first, then Disappearing.
            _modalStack.Remove(page);
            page.SendDisappearing();
            RemoveChild(page);
            if (wasTop)
                TopPage?.SendAppearing();
            return Task.FromResult(page);
        }

        /// <summary>Application.Properties: a dictionary written to a JSON file with each value's type.</summary>
        sealed class PersistedProperties : IDictionary<string, object>
        {
            readonly string _path;
            readonly Dictionary<string, object> _values = new Dictionary<string, object>();
            readonly object _lock = new object();

            public PersistedProperties(string path)
            {
                _path = path;
                Load();
            }

            void Load()
            {
                if (!File.Exists(_path))
                    return;
                try
                {
                    var root = JsonConvert.DeserializeObject<JObject>(File.ReadAllText(_path), new JsonSerializerSettings { DateParseHandling = DateParseHandling.None });
                    foreach (var prop in root.Properties())
                    {
                        var entry = (JObject)prop.Value;
                        var type = Type.GetType((string)entry["type"]);
                        var token = entry["value"];
                        object value;
                        if (type == null)
                            value = token.ToString();
                        else if (type == typeof(DateTime))
                            value = DateTime.Parse((string)token, null, System.Globalization.DateTimeStyles.RoundtripKind);
                        else
                            value = token.ToObject(type);
                        _values[prop.Name] = value;
                    }
                }
                catch (JsonException)
                {
                    // A damaged file starts empty, as Xamarin.Forms does.
                }
            }

            /// <summary>
            /// The indexer setter, both Add overloads, Clear and a successful Remove all call Save,
            /// so the file is rewritten on each change. In Xamarin.Forms, changes to Properties
            /// stay in memory until SavePropertiesAsync runs or the app goes to sleep.
            /// </summary>
            public void Save()
            {
                lock (_lock)
                {
                    var root = new JObject();
                    foreach (var pair in _values)
                    {
                        if (pair.Value == null)
                            continue;
                        var type = pair.Value.GetType();
                        var token = pair.Value is DateTime d ? new JValue(d.ToString("o")) : JToken.FromObject(pair.Value);
                        root[pair.Key] = new JObject { ["type"] = type.IsPrimitive || type.Assembly == typeof(object).Assembly ? type.FullName : type.AssemblyQualifiedName, ["value"] = token };
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(_path));
                    var temp = _path + ".tmp";
                    File.WriteAllText(temp, root.ToString(Formatting.Indented));
                    File.Move(temp, _path, true);
                }
            }

            public object this[string key]
            {
                get => _values[key];
                set
                {
                    lock (_lock)
                    {
                        _values[key] = value;
                        Save();
                    }
                }
            }

            public ICollection<string> Keys => _values.Keys;
            public ICollection<object> Values => _values.Values;
            public int Count => _values.Count;
            public bool IsReadOnly => false;

            public void Add(string key, object value)
            {
                lock (_lock)
                {
                    _values.Add(key, value);
                    Save();
                }
            }

            public void Add(KeyValuePair<string, object> item) => Add(item.Key, item.Value);

            public void Clear()
            {
                lock (_lock)
                {
                    _values.Clear();
                    Save();
                }
            }

            public bool Contains(KeyValuePair<string, object> item) => ((ICollection<KeyValuePair<string, object>>)_values).Contains(item);
            public bool ContainsKey(string key) => _values.ContainsKey(key);
            public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) => ((ICollection<KeyValuePair<string, object>>)_values).CopyTo(array, arrayIndex);
            public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => _values.GetEnumerator();
            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            public bool Remove(string key)
            {
                lock (_lock)
                {
                    var removed = _values.Remove(key);
                    if (removed)
                        Save();
                    return removed;
                }
            }

            public bool Remove(KeyValuePair<string, object> item) => Contains(item) && Remove(item.Key);
            public bool TryGetValue(string key, out object value) => _values.TryGetValue(key, out value);
        }
    }
}
