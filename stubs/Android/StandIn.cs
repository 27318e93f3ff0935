// Stand-in for the Android runtime itself (UI thread, activity stack, resource inflation) plus the device harness Android.StandIn.Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.StandIn
{
    // The UI thread: runs posted work in order on one thread and counts async-void operations and pending posts.
    sealed class UiContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly object gate = new object();
        int ops, delayed;
        bool busy, stopped;
        internal long Stamp;
        internal readonly Thread Thread;
        public UiContext()
        {
            Thread = new Thread(Loop) { IsBackground = true, Name = "ui" };
            Thread.Start();
        }
        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate) { queue.Enqueue((d, state)); Stamp++; Monitor.PulseAll(gate); }
        }
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == Thread) { d(state); return; }
            ExceptionDispatchInfo err = null;
            using var done = new ManualResetEventSlim();
            Post(_ => { try { d(state); } catch (Exception e) { err = ExceptionDispatchInfo.Capture(e); } finally { done.Set(); } }, null);
            done.Wait();
            err?.Throw();
        }
        public override void OperationStarted() { Interlocked.Increment(ref ops); Interlocked.Increment(ref Stamp); }
        public override void OperationCompleted() { Interlocked.Decrement(ref ops); Interlocked.Increment(ref Stamp); }
        public override SynchronizationContext CreateCopy() => this;
        internal void PostDelayed(Action a, long ms)
        {
            Interlocked.Increment(ref delayed);
            Task.Delay(TimeSpan.FromMilliseconds(ms)).ContinueWith(_ => Post(s => { Interlocked.Decrement(ref delayed); a(); }, null));
        }
        internal bool Idle { get { lock (gate) return queue.Count == 0 && !busy && Volatile.Read(ref ops) <= 0 && Volatile.Read(ref delayed) == 0; } }
        internal void Stop() { lock (gate) { stopped = true; Monitor.PulseAll(gate); } }
        void Loop()
        {
            SetSynchronizationContext(this);
            while (true)
            {
                (SendOrPostCallback d, object s) item;
                lock (gate)
                {
                    while (queue.Count == 0 && !stopped) Monitor.Wait(gate);
                    if (stopped) return;
                    item = queue.Dequeue();
                    busy = true;
                }
                // An exception thrown by posted work is recorded through Host.Crash, and the loop
                // goes on to the next item; on Android, an uncaught exception on the main thread
                // ends the app's process.
                try { item.d(item.s); }
                catch (Exception e) { Host.Crash(e); }
                finally { lock (gate) { busy = false; Stamp++; } }
            }
        }
    }

    sealed class Binder : IBinder { }

    static class Host
    {
        static UiContext ui;
        internal static UiContext Ui { get { lock (FileLock) return ui ??= new UiContext(); } }
        internal static bool OnUiThread => ui != null && Thread.CurrentThread == ui.Thread;
        internal static readonly object FileLock = new object();
        internal static string DataDir = Path.Combine(Path.GetTempPath(), "peltafen-device");
        internal static Application App;
        internal static Assembly AppAssembly;
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Toasts = new List<string>(), Opened = new List<string>(), Loaded = new List<string>(), Printed = new List<string>(), Errors = new List<string>();
        internal static readonly List<(BroadcastReceiver, IntentFilter, Context)> Receivers = new List<(BroadcastReceiver, IntentFilter, Context)>();
        internal static string Hud;
        internal static View Focus;
        internal static readonly IBinder Token = new Binder();

        internal static Activity Front { get { lock (Stack) return Stack.LastOrDefault(); } }
        internal static string Dir(string sub) { var d = Path.Combine(DataDir, sub); Directory.CreateDirectory(d); return d; }
        internal static ActivityAttribute Attr(Type t) => t.GetCustomAttribute<ActivityAttribute>(false);
        internal static string Label(Type t) => Attr(t)?.Label ?? t.Name;
        internal static void Crash(Exception e)
        {
            if (e is TargetInvocationException t && t.InnerException != null) e = t.InnerException;
            lock (Errors) Errors.Add($"crash: {e.GetType().Name}: {e.Message}");
            Console.Error.WriteLine("[crash] " + e);
        }

        internal static void Reset(UiContext next)
        {
            ui?.Stop();
            ui = next;
            lock (Stack) Stack.Clear();
            Dialogs.Clear(); Receivers.Clear(); ClearLog();
            Hud = null; Focus = null; App = null; AppAssembly = null;
        }
        internal static void ClearLog() { Toasts.Clear(); Opened.Clear(); Loaded.Clear(); Printed.Clear(); lock (Errors) Errors.Clear(); }

        internal static IEnumerable<View> Walk(View root)
        {
            if (root == null) yield break;
            var stack = new Stack<View>();
            stack.Push(root);
            while (stack.Count > 0)
            {
                var v = stack.Pop();
                if (v == null) continue;
                yield return v;
                foreach (var k in v.Kids.Reverse()) stack.Push(k);
            }
        }
        internal static View Root(View v) { while (v?.Parent is View p) v = p; return v; }
        // Android's thread rules: views on screen are touched, and dialogs and toasts created, on the UI thread only.
        internal static void Touch(View v)
        {
            if (ui == null || OnUiThread) return;
            var root = Root(v);
            lock (Stack) if (!Stack.Any(a => a.Content == root)) return;
            throw new InvalidOperationException("Only the original thread that created a view hierarchy can touch its views.");
        }
        internal static void Looper()
        {
            // Once the UI context exists, every thread other than the UI thread fails, and before
            // it exists no thread fails. Android fails only on threads without a prepared Looper,
            // and its error is a RuntimeException.
            if (ui != null && !OnUiThread) throw new InvalidOperationException("Can't create handler inside thread that has not called Looper.prepare()");
        }

        // Activity stack
        internal static void StartActivity(Context from, Intent intent, Activity unused, int requestCode = -1)
        {
            // An intent without a component is only recorded as opened and is never matched
            // against any handler, so it always succeeds; Android throws ActivityNotFoundException
            // when nothing can handle an implicit intent.
            if (intent.Component == null)
            {
                Opened.Add(intent.Action == Intent.ActionView ? $"{intent.Data}{(intent.Type != null ? " (" + intent.Type + ")" : "")}" : $"{intent.Action} {intent.Data}");
                return;
            }
            var caller = from as Activity;
            Ui.Post(_ => Launch(intent, caller, requestCode), null);
        }

        static void Launch(Intent intent, Activity caller, int requestCode)
        {
            if ((intent.Flags & ActivityFlags.ClearTop) != 0)
            {
                int idx;
                lock (Stack) idx = Stack.FindLastIndex(a => a.GetType() == intent.Component);
                if (idx >= 0) PopFrom(idx);
            }
            var prev = Front;
            var act = (Activity)Activator.CreateInstance(intent.Component, true);
            act.Intent = intent;
            if (requestCode >= 0) { act.ResultTo = caller; act.RequestCode = requestCode; }
            prev?.Call("pause");
            lock (Stack) Stack.Add(act);
            act.Call("create"); act.Call("start"); act.Call("resume");
            prev?.Call("stop");
            CreateMenu(act);
        }

        static void PopFrom(int idx)
        {
            List<Activity> gone;
            lock (Stack) { gone = Stack.Skip(idx).ToList(); Stack.RemoveRange(idx, gone.Count); }
            foreach (var a in Enumerable.Reverse(gone)) Destroy(a);
        }
        static void Destroy(Activity a)
        {
            if (a.Destroyed) return;
            a.IsFinishing = true;
            a.Call("pause"); a.Call("stop"); a.Call("destroy");
            Dialogs.RemoveAll(d => d.Owner == a);
        }

        internal static void CreateMenu(Activity a)
        {
            if (a.Destroyed) return;
            var m = new Menu();
            if (a.OnCreateOptionsMenu(m)) { a.OnPrepareOptionsMenu(m); a.OptionsMenu = m; }
            else a.OptionsMenu = null;
        }

        internal static void Finish(Activity a)
        {
            a.IsFinishing = true;
            Ui.Post(_ =>
            {
                if (a.Destroyed) return;
                bool front = Front == a;
                lock (Stack) Stack.Remove(a);
                Destroy(a);
                var f = Front;
                if (!front || f == null) return;
                if (a.ResultTo == f && a.RequestCode >= 0) f.ResultFrom(a);
                f.Call("restart"); f.Call("start"); f.Call("resume");
            }, null);
        }

        internal static void NavigateUpTo(Activity a, Intent up)
        {
            a.IsFinishing = true;
            Ui.Post(_ =>
            {
                if (a.Destroyed) return;
                int idx, self;
                lock (Stack) { idx = Stack.FindLastIndex(x => x.GetType() == up.Component && x != a); self = Stack.IndexOf(a); }
                if (idx >= 0) PopFrom(idx);
                else if (self >= 0) PopFrom(self);
                if (up.Component != null) Launch(up, null, -1);
            }, null);
        }

        internal static void SendBroadcast(Intent intent)
        {
            Ui.Post(_ =>
            {
                var hits = Receivers.Where(r => r.Item2.Actions.Contains(intent.Action)).Select(r => (r.Item1, r.Item3)).ToList();
                if (AppAssembly != null)
                    foreach (var t in Types(AppAssembly).Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
                        if (t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                            hits.Add(((BroadcastReceiver)Activator.CreateInstance(t, true), App));
                // A broadcast that no receiver matches is logged as an error here, whereas Android
                // drops it silently.
                if (hits.Count == 0) lock (Errors) Errors.Add("broadcast " + intent.Action + ": no receiver");
                foreach (var (r, c) in hits) r.OnReceive(c ?? App, intent);
            }, null);
        }

        internal static IEnumerable<Type> Types(Assembly a)
        {
            try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null); }
        }

        internal static string IdName(int id) => id == -1 ? null : Layouts.Res(null).IdName(id);
    }

    // Layout and menu inflation from AppContext.BaseDirectory/Resources, names found through the app's generated Resource class.
    static class Layouts
    {
        internal sealed class Table
        {
            internal readonly Dictionary<string, Dictionary<int, string>> ByValue = new Dictionary<string, Dictionary<int, string>>();
            internal readonly Dictionary<string, Dictionary<string, int>> ByName = new Dictionary<string, Dictionary<string, int>>();
            internal Table(Type resource)
            {
                foreach (var kind in new[] { "Layout", "Id", "Menu", "Drawable" })
                {
                    var v = ByValue[kind] = new Dictionary<int, string>();
                    var n = ByName[kind] = new Dictionary<string, int>();
                    var nested = resource?.GetNestedType(kind);
                    if (nested == null) continue;
                    foreach (var f in nested.GetFields(BindingFlags.Public | BindingFlags.Static).Where(f => f.FieldType == typeof(int)))
                    {
                        int value = (int)(f.IsLiteral ? f.GetRawConstantValue() : f.GetValue(null));
                        v.TryAdd(value, f.Name); n[f.Name] = value;
                    }
                }
                foreach (var f in typeof(Android.Resource.Id).GetFields()) { int value = (int)f.GetRawConstantValue(); ByValue["Id"].TryAdd(value, "android:" + f.Name.ToLowerInvariant()); ByName["Id"]["android:" + f.Name.ToLowerInvariant()] = value; }
            }
            internal string Name(string kind, int value) => ByValue[kind].TryGetValue(value, out var n) ? n : null;
            internal string IdName(int id) => Name("Id", id) ?? "#" + id.ToString("x");
            internal int? Find(string kind, string name) => ByName[kind].TryGetValue(name, out var v) ? v : null;
        }

        static readonly Dictionary<Assembly, Table> tables = new Dictionary<Assembly, Table>();
        static Dictionary<string, string> strings;
        static Dictionary<string, Type> viewTypes;

        internal static Table Res(Context ctx)
        {
            var asm = ctx?.GetType().Assembly;
            if (asm == typeof(Host).Assembly) asm = null;
            asm ??= Host.AppAssembly ?? Host.Front?.GetType().Assembly;
            lock (tables)
            {
                if (asm != null && tables.TryGetValue(asm, out var t)) return t;
                var res = asm == null ? null : ResourceType(asm);
                if (res == null)
                    foreach (var a in AppDomain.CurrentDomain.GetAssemblies().Where(a => a != typeof(Host).Assembly && !a.IsDynamic))
                        if ((res = ResourceType(a)) != null) break;
                t = new Table(res);
                if (asm != null && res != null) tables[asm] = t;
                return t;
            }
        }
        static Type ResourceType(Assembly a) => Host.Types(a).FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null && t.GetNestedType("Id") != null);

        static string ResPath(string folder, string name) => Path.Combine(AppContext.BaseDirectory, "Resources", folder, name + ".xml");

        internal static View Inflate(Context ctx, int resource, ViewGroup root, bool attach)
        {
            View v;
            var t = Res(ctx);
            switch (resource)
            {
                case Android.Resource.Layout.SimpleListItem1: case Android.Resource.Layout.SimpleSpinnerItem: case Android.Resource.Layout.SimpleSpinnerDropDownItem:
                case Android.Resource.Layout.SimpleListItemChecked: case Android.Resource.Layout.SimpleListItemSingleChoice:
                    v = new TextView(ctx) { Id = Android.Resource.Id.Text1 };
                    break;
                case Android.Resource.Layout.SimpleListItem2:
                    var g = new LinearLayout(ctx) { Orientation = Orientation.Vertical };
                    g.AddView(new TextView(ctx) { Id = Android.Resource.Id.Text1 });
                    g.AddView(new TextView(ctx) { Id = Android.Resource.Id.Text2 });
                    v = g;
                    break;
                default:
                    // Layouts are read as plain XML from the output folder's Resources directory
                    // and matched to names through the app's Resource class, not through compiled
                    // binary resources.
                    var name = t.Name("Layout", resource) ?? throw new InflateException($"Resource ID #0x{resource:x} is not a layout");
                    var path = ResPath("layout", name);
                    if (!File.Exists(path)) throw new InflateException("Layout file not found: " + path);
                    var el = XDocument.Load(path).Root;
                    if (el.Name.LocalName == "merge")
                    {
                        if (root == null || !attach) throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
                        foreach (var c in el.Elements()) root.AddView(Build(ctx, c, t));
                        return root;
                    }
                    v = Build(ctx, el, t);
                    break;
            }
            if (attach && root != null) { root.AddView(v); return root; }
            return v;
        }

        sealed class Attrs : IAttributeSet
        {
            readonly XAttribute[] a;
            public Attrs(XElement e) { a = e.Attributes().Where(x => !x.IsNamespaceDeclaration).ToArray(); }
            public int AttributeCount => a.Length;
            public string GetAttributeName(int index) => a[index].Name.LocalName;
            public string GetAttributeValue(int index) => a[index].Value;
            public string GetAttributeValue(string namespaceURI, string name) => a.FirstOrDefault(x => x.Name.LocalName == name && (namespaceURI == null || x.Name.NamespaceName == namespaceURI))?.Value;
        }

        static View Build(Context ctx, XElement el, Table t)
        {
            string A(string n) => el.Attributes().FirstOrDefault(x => x.Name.LocalName == n)?.Value;
            var tag = el.Name.LocalName;
            View v;
            if (tag == "include")
            {
                var layout = A("layout") ?? throw new InflateException("<include /> without layout");
                var path = ResPath("layout", layout.Substring(layout.IndexOf('/') + 1));
                // An included file whose root is <merge> is built as a view of its own, a
                // FrameLayout when no type named merge is found, instead of having its children
                // added straight into the parent as Android does.
                v = Build(ctx, XDocument.Load(path).Root, t);
            }
            else
            {
                // An unknown tag falls back to FrameLayout or View rather than failing; Android's
                // LayoutInflater throws an InflateException for a class it cannot find.
                var type = ViewType(tag == "view" ? A("class") : tag) ?? (el.HasElements ? typeof(FrameLayout) : typeof(View));
                var attrs = new Attrs(el);
                var ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet) });
                try
                {
                    if (ctor != null) v = (View)ctor.Invoke(new object[] { ctx, attrs });
                    else if ((ctor = type.GetConstructor(new[] { typeof(Context), typeof(IAttributeSet), typeof(int) })) != null) v = (View)ctor.Invoke(new object[] { ctx, attrs, 0 });
                    else v = (View)Activator.CreateInstance(type, ctx);
                }
                catch (TargetInvocationException e) { throw new InflateException($"Binary XML file: Error inflating class {tag}: {e.InnerException?.Message}"); }
                v.Context ??= ctx;
            }
            // Only the attributes in the switch below are applied, and all others, including every
            // layout_ parameter, are ignored. Attributes on an <include> tag are applied to the
            // included root as well, not just id and visibility as on Android.
            foreach (var at in el.Attributes().Where(x => !x.IsNamespaceDeclaration))
            {
                var val = at.Value;
                switch (at.Name.LocalName)
                {
                    case "id":
                        var n = val.Substring(val.IndexOf('/') + 1);
                        var key = val.StartsWith("@android:") ? "android:" + n.ToLowerInvariant() : n;
                        v.IdName = key;
                        v.Id = t.Find("Id", key) ?? -1;
                        break;
                    case "text": if (v is TextView tv) tv.Text = Text(val); break;
                    case "hint": if (v is TextView th) th.Hint = Text(val); break;
                    case "title": if (v is Android.Support.V7.Widget.Toolbar tb) tb.Title = Text(val); break;
                    case "textOn": if (v is ToggleButton on) on.TextOn = Text(val); break;
                    case "textOff": if (v is ToggleButton off) off.TextOff = Text(val); break;
                    case "visibility": v.Visibility = val == "gone" ? ViewStates.Gone : val == "invisible" ? ViewStates.Invisible : ViewStates.Visible; break;
                    case "checked": if (v is CompoundButton cb) cb.Checked = val == "true"; break;
                    case "enabled": v.Enabled = val != "false"; break;
                    case "tag": v.Tag = Text(val); break;
                    case "src": v.ImageRes = t.Find("Drawable", val.Substring(val.IndexOf('/') + 1)) ?? 0; break;
                    case "orientation": if (v is LinearLayout ll) ll.Orientation = val == "vertical" ? Orientation.Vertical : Orientation.Horizontal; break;
                }
            }
            if (v is ViewGroup vg && tag != "include")
                foreach (var c in el.Elements().Where(c => c.Name.LocalName != "requestFocus")) vg.AddView(Build(ctx, c, t));
            v.OnFinishInflate();
            return v;
        }

        static string Text(string val)
        {
            // Only the \n and \' escapes are turned into characters, so other escapes that Android
            // resources decode, such as \t or \", stay as written here.
            if (!val.StartsWith("@string/")) return val.Replace("\\n", "\n").Replace("\\'", "'");
            if (strings == null)
            {
                var s = new Dictionary<string, string>();
                var dir = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
                if (Directory.Exists(dir))
                    foreach (var f in Directory.GetFiles(dir, "*.xml"))
                        foreach (var e in XDocument.Load(f).Root.Elements("string")) s[(string)e.Attribute("name")] = e.Value;
                strings = s;
            }
            // An unknown @string/ name comes back as the literal reference text instead of failing
            // the way a missing Android resource does.
            return strings.TryGetValue(val.Substring(8), out var r) ? Text(r) : val;
        }

        static readonly Dictionary<string, Type> aliases = new Dictionary<string, Type>
        {
            ["Space"] = typeof(View), ["TwoLineListItem"] = typeof(LinearLayout), ["CheckedTextView"] = typeof(TextView), ["AutoCompleteTextView"] = typeof(EditText),
        };

        internal static Type ViewType(string name)
        {
            if (name == null) return null;
            if (aliases.TryGetValue(name, out var a)) return a;
            lock (aliases)
            {
                // Names are matched in lower case, and a dotted name falls back to its last
                // segment alone, whereas Android loads the exact, case-sensitive class name.
                Type Find() => viewTypes.TryGetValue(name.ToLowerInvariant(), out var t) ? t
                    : !name.Contains('.') ? new[] { "android.widget.", "android.views.", "android.webkit." }.Select(p => viewTypes.GetValueOrDefault(p + name.ToLowerInvariant())).FirstOrDefault(x => x != null)
                    : viewTypes.GetValueOrDefault(name.Substring(name.LastIndexOf('.') + 1).ToLowerInvariant());
                if (viewTypes != null && Find() is Type hit) return hit;
                viewTypes = new Dictionary<string, Type>();
                foreach (var asm in AppDomain.CurrentDomain.GetAssemblies().Where(x => !x.IsDynamic))
                    foreach (var t in Host.Types(asm).Where(t => typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.FullName != null))
                    {
                        viewTypes.TryAdd(t.FullName.ToLowerInvariant(), t);
                        if (asm == typeof(View).Assembly || !viewTypes.ContainsKey(t.Name.ToLowerInvariant())) viewTypes[t.Name.ToLowerInvariant()] = t;
                    }
                return Find();
            }
        }

        internal static void InflateMenu(Context ctx, int menuRes, IMenu menu)
        {
            var t = Res(ctx);
            var name = t.Name("Menu", menuRes) ?? throw new InflateException($"Resource ID #0x{menuRes:x} is not a menu");
            var path = ResPath("menu", name);
            if (!File.Exists(path)) throw new InflateException("Menu file not found: " + path);
            // Every item at any depth, nested submenus included, is added flat to the one menu;
            // Android builds a SubMenu for a nested <menu>. Only id, title and visible are read,
            // so icons, groups, order and showAsAction are ignored.
            foreach (var e in XDocument.Load(path).Root.Descendants().Where(e => e.Name.LocalName == "item"))
            {
                string A(string n) => e.Attributes().FirstOrDefault(x => x.Name.LocalName == n)?.Value;
                var id = A("id");
                var item = menu.Add(0, id == null ? 0 : t.Find("Id", id.Substring(id.IndexOf('/') + 1)) ?? 0, 0, A("title") is string s ? Text(s) : null);
                if (A("visible") == "false") item.SetVisible(false);
            }
        }
    }

    public static class Device
    {
        static readonly int QuietMs = int.TryParse(System.Environment.GetEnvironmentVariable("PELTAFEN_DEVICE_QUIET_MS"), out var q) ? q : 150;
        static readonly int TimeoutMs = int.TryParse(System.Environment.GetEnvironmentVariable("PELTAFEN_DEVICE_TIMEOUT_MS"), out var t) ? t : 30000;

        public static Activity Current => Host.Front;

        public static void Start(Type applicationClass, string dataDir)
        {
            Host.Reset(new UiContext());
            Host.DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(Host.DataDir);
            Host.AppAssembly = applicationClass.Assembly;
            Host.Ui.Send(_ =>
            {
                var app = applicationClass.GetConstructor(Type.EmptyTypes) != null
                    ? (Application)Activator.CreateInstance(applicationClass)
                    : (Application)Activator.CreateInstance(applicationClass, IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer);
                Host.App = app;
                app.OnCreate();
                var launcher = Host.Types(Host.AppAssembly).FirstOrDefault(x => typeof(Activity).IsAssignableFrom(x) && Host.Attr(x)?.MainLauncher == true)
                    ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] in " + Host.AppAssembly.GetName().Name);
                app.StartActivity(new Intent(app, launcher));
            }, null);
            WaitIdle();
        }

        public static void Stop() => Host.Reset(null);

        public static void WaitIdle()
        {
            var ui = Host.Ui;
            var end = DateTime.UtcNow.AddMilliseconds(TimeoutMs);
            long stamp = -1; var since = DateTime.UtcNow;
            while (DateTime.UtcNow < end)
            {
                if (ui.Idle)
                {
                    long s = Interlocked.Read(ref ui.Stamp);
                    if (s != stamp) { stamp = s; since = DateTime.UtcNow; }
                    else if ((DateTime.UtcNow - since).TotalMilliseconds >= QuietMs) return;
                }
                else stamp = -1;
                Thread.Sleep(5);
            }
            lock (Host.Errors) Host.Errors.Add($"device: app still busy after {TimeoutMs} ms");
        }

        public static string Run(string commandLine)
        {
            var line = (commandLine ?? "").Trim();
            if (line.Length == 0) return Screen();
            var words = Split(line);
            if (words[0] == "quit") { Stop(); return "bye"; }
            string error = null;
            Host.Ui.Send(_ =>
            {
                Host.ClearLog();
                try { error = Execute(words[0], words.Skip(1).ToArray(), line); }
                catch (CommandException e) { error = e.Message; }
                catch (Exception e) { Host.Crash(e); }
            }, null);
            WaitIdle();
            return (error != null ? "? " + error + "\n" : "") + Screen();
        }

        sealed class CommandException : Exception { public CommandException(string m) : base(m) { } }
        static Exception Fail(string m) => new CommandException(m);

        static List<string> Split(string line)
        {
            var r = new List<string>(); var sb = new StringBuilder(); bool quoted = false, any = false;
            foreach (var c in line)
            {
                if (c == '"') { quoted = !quoted; any = true; }
                else if (char.IsWhiteSpace(c) && !quoted) { if (any) r.Add(sb.ToString()); sb.Clear(); any = false; }
                else { sb.Append(c); any = true; }
            }
            if (any) r.Add(sb.ToString());
            return r;
        }

        static int Int(string[] a, int i, string what) => i < a.Length && int.TryParse(a[i], out var n) ? n : throw Fail("expected " + what);

        static string Execute(string cmd, string[] a, string line)
        {
            var front = Host.Front ?? throw Fail("no activity is running");
            var dialog = TopDialog();
            bool blocked = dialog != null && cmd != "dialog" && cmd != "back" && cmd != "push";
            if (blocked) throw Fail($"a dialog is open (\"{dialog.TitleText}\"): use dialog BUTTON or back");
            switch (cmd)
            {
                case "tap":
                    {
                        var v = Target(a, a.Length > 1 ? Int(a, 1, "ROW") : (int?)null);
                        if (!v.Enabled) throw Fail(a[0] + " is disabled");
                        if (!v.PerformClick() && !(v is CompoundButton)) return "nothing handles a tap on " + a[0];
                        return null;
                    }
                case "type":
                    {
                        var v = Target(a, null) as TextView;
                        if (!(v is EditText)) throw Fail(a[0] + " is not an EditText");
                        if (!v.Enabled) throw Fail(a[0] + " is disabled");
                        var text = line.Substring(line.IndexOf(a[0], line.IndexOf(' ')) + a[0].Length).Trim();
                        if (text.Length > 1 && text[0] == '"' && text[^1] == '"') text = text[1..^1];
                        v.RequestFocus();
                        v.Text = text;
                        return null;
                    }
                case "pick":
                    {
                        var v = Target(a, null);
                        int row = Int(a, 1, "ROW");
                        if (v is RadioGroup rg)
                        {
                            var radios = rg.Children.OfType<RadioButton>().Where(Shown).ToList();
                            if (row < 0 || row >= radios.Count) throw Fail($"{a[0]} has {radios.Count} options");
                            radios[row].PerformClick();
                            return null;
                        }
                        if (!(v is AdapterView av)) throw Fail(a[0] + " is not a list");
                        if (row < 0 || row >= av.Rows.Count) throw Fail($"{a[0]} has {av.Rows.Count} rows");
                        if (av is Spinner sp) { sp.SetSelection(row); return null; }
                        if (!av.RawAdapter.IsEnabled(row)) return $"row {row} of {a[0]} is not clickable";
                        return av.PerformItemClick(av.Rows[row], row, av.RawAdapter.GetItemId(row)) ? null : "nothing handles a pick on " + a[0];
                    }
                case "page":
                    {
                        var vp = Host.Walk(front.Content).OfType<ViewPager>().FirstOrDefault(Shown) ?? throw Fail("no pager on screen");
                        int n = Int(a, 0, "N");
                        if (vp.Adapter == null || n < 0 || n >= vp.Adapter.Count) throw Fail($"pager has {vp.Adapter?.Count ?? 0} pages");
                        vp.SetCurrentItem(n, true);
                        return null;
                    }
                case "menu":
                    {
                        if (a.Length == 0) throw Fail("expected ID");
                        var id = Layouts.Res(front).Find("Id", a[0]) ?? throw Fail("no id " + a[0]);
                        var item = front.OptionsMenu?.FindItem(id);
                        if (item == null || !item.IsVisible) throw Fail("no menu item " + a[0]);
                        front.OnOptionsItemSelected(item);
                        return null;
                    }
                case "up":
                    if (!front.OnOptionsItemSelected(new MenuItem(Android.Resource.Id.Home, "Up")) && !front.IsFinishing && front.ParentActivityIntent is Intent up)
                        front.NavigateUpTo(up);
                    return null;
                case "back":
                    if (dialog != null) dialog.Cancel(); else front.OnBackPressed();
                    return null;
                case "dialog":
                    {
                        if (dialog == null) throw Fail("no dialog is open");
                        var ad = dialog as AlertDialog;
                        for (int k = a.Length; k >= 1; k--)
                        {
                            var name = string.Join(" ", a.Take(k));
                            var values = a.Skip(k).ToArray();
                            if (ad == null) break;
                            foreach (var b in ad.Buttons)
                                if (string.Equals(b.Value.Text, name, StringComparison.OrdinalIgnoreCase) || string.Equals(name, b.Key == -1 ? "positive" : b.Key == -2 ? "negative" : "neutral", StringComparison.OrdinalIgnoreCase))
                                { ad.Press(b.Key, values); return null; }
                            if (ad.Items != null && k == a.Length)
                            {
                                int i = Array.FindIndex(ad.Items, x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
                                if (i < 0 && int.TryParse(name, out var n) && n >= 0 && n < ad.Items.Length) i = n;
                                if (i >= 0) { ad.Choose(i); return null; }
                            }
                        }
                        throw Fail("dialog has no button or item " + string.Join(" ", a));
                    }
                case "push":
                    {
                        if (a.Length == 0) throw Fail("expected ACTION");
                        var intent = new Intent(a[0]);
                        foreach (var kv in a.Skip(1)) { int eq = kv.IndexOf('='); if (eq < 0) throw Fail("expected key=value: " + kv); intent.PutExtra(kv[..eq], kv[(eq + 1)..]); }
                        front.SendBroadcast(intent);
                        return null;
                    }
                case "drag":
                    {
                        var lv = Target(a, null) as ListView ?? throw Fail(a[0] + " is not a list");
                        int from = Int(a, 1, "FROM"), to = Int(a, 2, "TO");
                        if (from < 0 || to < 0 || from >= lv.Rows.Count || to >= lv.Rows.Count) throw Fail($"{a[0]} has {lv.Rows.Count} rows");
                        // a finger down on row FROM, moved to row TO, lifted
                        Func<MotionEventActions, int, bool> touch = (act, row) => lv.OnTouchEvent(MotionEvent.Obtain(0, 0, act, 0, row * AdapterView.RowHeight + AdapterView.RowHeight / 2, 0));
                        if (!touch(MotionEventActions.Down, from)) throw Fail(a[0] + " does not support dragging");
                        touch(MotionEventActions.Move, to); touch(MotionEventActions.Up, to);
                        return null;
                    }
                case "swipe":
                    {
                        var av = Target(a, null) as AdapterView ?? throw Fail(a[0] + " is not a list");
                        int row = Int(a, 1, "ROW");
                        if (row < 0 || row >= av.Rows.Count) throw Fail($"{a[0]} has {av.Rows.Count} rows");
                        var sl = Host.Walk(av.Rows[row]).OfType<AndroidSwipeLayout.SwipeLayout>().FirstOrDefault() ?? throw Fail($"row {row} has no swipe layout");
                        sl.Open();
                        return null;
                    }
                default:
                    throw Fail("unknown command " + cmd + " (tap|type|pick|page|menu|up|back|dialog|push|drag|swipe|quit)");
            }
        }

        static Dialog TopDialog() { var f = Host.Front; return Host.Dialogs.LastOrDefault(d => d.Owner == f); }

        static string NameOf(View v) => v.IdName ?? (v.Id != -1 ? Host.IdName(v.Id) : null);

        static View Target(string[] a, int? row)
        {
            if (a.Length == 0) throw Fail("expected ID");
            var front = Host.Front;
            var roots = Host.Dialogs.Where(d => d.Owner == front).OfType<AlertDialog>().Select(d => d.CustomView).Reverse().Append(front.Content).Where(r => r != null);
            if (row is int r)
            {
                foreach (var av in roots.SelectMany(Host.Walk).OfType<AdapterView>().Where(Shown))
                    if (r >= 0 && r < av.Rows.Count && Host.Walk(av.Rows[r]).FirstOrDefault(x => NameOf(x) == a[0]) is View hit)
                        return Shown(hit) ? hit : throw Fail($"{a[0]} in row {r} is not visible");
                throw Fail($"no {a[0]} in row {r} of any list");
            }
            var all = roots.SelectMany(Host.Walk).Where(x => NameOf(x) == a[0]).ToList();
            if (all.Count == 0) throw Fail("no view " + a[0] + " on screen");
            return all.FirstOrDefault(Shown) ?? throw Fail(a[0] + " is not visible");
        }

        static bool Shown(View v)
        {
            var front = Host.Front;
            var roots = Host.Dialogs.Where(d => d.Owner == front).OfType<AlertDialog>().Select(d => d.CustomView).Append(front?.Content);
            for (var x = v; x != null; x = x.Parent as View)
            {
                if (x.Visibility != ViewStates.Visible) return false;
                if (x.Parent is ViewPager vp && vp.IsOtherPage(x)) return false;
                if (x.Parent is AndroidSwipeLayout.SwipeLayout sl && !sl.IsOpen && sl.Children.IndexOf(x) < sl.Children.Count - 1) return false;
                if (x.Parent == null) return roots.Contains(x);
            }
            return false;
        }

        public static string Screen()
        {
            if (!Host.OnUiThread && Host.Front != null) { string s = null; Host.Ui.Send(_ => s = Screen(), null); return s; }
            var sb = new StringBuilder();
            var front = Host.Front;
            if (front == null) sb.AppendLine("(no activity)");
            else
            {
                var title = (front as Android.Support.V7.App.AppCompatActivity)?.SupportActionBar.Title ?? front.Title;
                sb.AppendLine($"== {front.GetType().Name} \"{title}\" ==");
                Dump(sb, front.Content);
                var items = (front.OptionsMenu as Menu)?.Items.Where(i => i.IsVisible).ToList();
                if (items?.Count > 0) sb.AppendLine("menu: " + string.Join(", ", items.Select(i => Host.IdName(i.ItemId) + (i.Title != null ? $" \"{i.Title}\"" : ""))));
                foreach (var d in Host.Dialogs.Where(d => d.Owner == front))
                {
                    sb.AppendLine($"dialog \"{d.TitleText}\"");
                    if (!(d is AlertDialog ad)) continue;
                    if (!string.IsNullOrEmpty(ad.MessageText)) sb.AppendLine("  " + Esc(ad.MessageText));
                    if (ad.Extra() is string x) sb.AppendLine("  " + x);
                    if (ad.Items != null) sb.AppendLine("  items: " + string.Join("  ", ad.Items.Select((it, i) => $"({i}){(i == ad.CheckedItem ? "*" : "")} {it}")));
                    if (ad.CustomView != null) Dump(sb, ad.CustomView, "  ");
                    if (ad.Buttons.Count > 0) sb.AppendLine("  buttons: " + string.Join(" ", ad.Buttons.Values.Select(b => $"[{b.Text}]")));
                }
            }
            foreach (var t in Host.Toasts) sb.AppendLine($"toast \"{Esc(t)}\"");
            foreach (var u in Host.Opened) sb.AppendLine("opened: " + u);
            foreach (var u in Host.Loaded) sb.AppendLine("loaded: " + u);
            foreach (var p in Host.Printed) sb.AppendLine("printed: " + p);
            if (Host.Hud != null) sb.AppendLine("hud: " + (Host.Hud.Length > 0 ? Host.Hud : "(spinner)"));
            lock (Host.Errors) foreach (var e in Host.Errors) sb.AppendLine("! " + e);
            return sb.ToString();
        }

        static string Esc(string s) => (s ?? "").Replace("\r", "").Replace("\n", "\\n");

        static string Text(View v) => v switch
        {
            TextView tv => $"\"{Esc(tv.Text)}\"" + (tv.Text.Length == 0 && tv.Hint != null ? $" (hint {tv.Hint})" : ""),
            Android.Support.V7.Widget.Toolbar tb => tb.Title != null ? $"\"{Esc(tb.Title)}\"" : null,
            Android.Webkit.WebView wv => wv.Url,
            ViewPager vp => vp.Adapter != null ? $"page {vp.CurrentItem} of {vp.Adapter.Count}" : null,
            ImageView iv when iv.ImageRes != 0 => "@" + Layouts.Res(null).Name("Drawable", iv.ImageRes),
            _ => null,
        };

        static string Flags(View v) =>
            (v is CompoundButton cb ? (cb.Checked ? "  [x]" : "  [ ]") : "") + (v.Enabled ? "" : "  (disabled)") + (v is AndroidSwipeLayout.SwipeLayout sl && sl.IsOpen ? "  (open)" : "");

        static IEnumerable<View> ShownKids(View v) => v.Kids.Where(k => k != null && k.Visibility == ViewStates.Visible
            && !(v is ViewPager vp && vp.IsOtherPage(k))
            && !(v is AndroidSwipeLayout.SwipeLayout sl && !sl.IsOpen && sl.Children.IndexOf(k) < sl.Children.Count - 1));

        static void Dump(StringBuilder sb, View v, string indent = "")
        {
            if (v == null || v.Visibility != ViewStates.Visible) return;
            var name = NameOf(v);
            var text = Text(v);
            if (name != null || (v is TextView t && t.Text.Length > 0))
                sb.AppendLine($"{indent}{name ?? "-"}  {v.GetType().Name}{(text != null ? "  " + text : "")}{Flags(v)}");
            if (v is AdapterView av)
            {
                for (int i = 0; i < av.Rows.Count; i++)
                    sb.AppendLine($"{indent}  [{i}] {Row(av.Rows[i])}{(av.RawAdapter != null && i < av.RawAdapter.Count && !av.RawAdapter.IsEnabled(i) ? "  (header)" : "")}");
                return;
            }
            if (v is RadioGroup rg)
            {
                int i = 0;
                foreach (var k in ShownKids(v))
                    if (k is RadioButton rb) sb.AppendLine($"{indent}  [{i++}] {Esc(rb.Text)}{Flags(rb)}");
                    else Dump(sb, k, indent);
                return;
            }
            foreach (var k in ShownKids(v)) Dump(sb, k, indent);
        }

        static string Row(View row)
        {
            if (row == null) return "(null)";
            var parts = new List<string>();
            void Visit(View v)
            {
                if (v.Visibility != ViewStates.Visible) return;
                var s = v is TextView tv ? (tv.Text.Length > 0 || v is CompoundButton ? Esc(tv.Text) + Flags(v) : null)
                    : v is ImageView iv && iv.ImageRes != 0 ? Text(iv) : v is AndroidSwipeLayout.SwipeLayout sl && sl.IsOpen ? "(open)" : null;
                if (s != null) parts.Add(s.Trim());
                foreach (var k in ShownKids(v)) Visit(k);
            }
            Visit(row);
            return string.Join(" | ", parts);
        }
    }
}
