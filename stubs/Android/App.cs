// Stand-in for Mono.Android's Android.App, Android.Content, Android.OS and Android.Runtime: activities, fragments, dialogs, intents, preferences.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.StandIn;
using Android.Views;
using Android.Widget;

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
    [AttributeUsage(AttributeTargets.All)]
    public sealed class RegisterAttribute : Attribute { public RegisterAttribute(string name) { } }
}

namespace Android.Database.Sqlite
{
    public sealed class SQLiteDatabase : Java.Lang.Object { }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, Sensor = 4 }
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }
    [Flags] public enum ConfigChanges { Orientation = 128, KeyboardHidden = 32, ScreenSize = 1024 }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();
        public bool ContainsKey(string key) => Map.ContainsKey(key);
        public void PutString(string key, string value) => Map[key] = value;
        public string GetString(string key) => Map.TryGetValue(key, out var v) ? v as string : null;
        public string GetString(string key, string defaultValue) => Map.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public void PutInt(string key, int value) => Map[key] = value;
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Map.TryGetValue(key, out var v) && v is int i ? i : defaultValue;
        public void PutBoolean(string key, bool value) => Map[key] = value;
        public bool GetBoolean(string key, bool defaultValue = false) => Map.TryGetValue(key, out var v) && v is bool b ? b : defaultValue;
        public ICollection<string> KeySet() => Map.Keys;
    }
    public sealed class PersistableBundle : Java.Lang.Object { }
    public interface IBinder { }
    public sealed class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }
        public void Cancel() => IsCanceled = true;
    }
    public class ParcelFileDescriptor : Java.Lang.Object
    {
        internal ParcelFileDescriptor(string path) { FileDescriptor = new Java.IO.FileDescriptor(path); }
        public Java.IO.FileDescriptor FileDescriptor { get; }
        /// <summary>
        /// Does nothing here; on Android, Close releases the underlying file descriptor.
        /// </summary>
        public void Close() { }
    }
    public class Environment : Java.Lang.Object
    {
        public static string DirectoryDownloads => "Download";
        public static string DirectoryDocuments => "Documents";
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(Host.Dir("external"));
    }
    public sealed class Looper : Java.Lang.Object
    {
        public static Looper MainLooper { get; } = new Looper();
        public static Looper MyLooper() => Host.OnUiThread ? MainLooper : null;
    }
    public class Handler : Java.Lang.Object
    {
        /// <summary>
        /// Both constructors post to the host's UI thread. The looper passed in is ignored, and a
        /// Handler made with no arguments does not bind to the calling thread's looper. On Android,
        /// a Handler runs its posts on the thread of its looper.
        /// </summary>
        public Handler() { }
        public Handler(Looper looper) { }
        public bool Post(Action action) { Host.Ui.Post(_ => action(), null); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Host.Ui.PostDelayed(action, delayMillis); return true; }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x4000000, SingleTop = 0x20000000, ClearTask = 0x8000, NoHistory = 0x40000000, ClearWhenTaskReset = 0x80000 }
    public enum FileCreationMode { Private = 0, Append = 32 }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }

    public sealed class ContentResolver : Java.Lang.Object { internal ContentResolver() { } }

    public abstract class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";
        public const string LayoutInflaterService = "layout_inflater";
        public const string PrintService = "print";
        public const string ConnectivityService = "connectivity";
        static readonly ContentResolver resolver = new ContentResolver();

        public virtual Context ApplicationContext => Android.App.Application.Context;
        public virtual ContentResolver ContentResolver => resolver;
        /// <summary>
        /// A fixed name, whereas Android reports the package of the running app.
        /// </summary>
        public virtual string PackageName => "com.peltafen.android";
        public virtual void StartActivity(Intent intent) => Host.StartActivity(this, intent, null);
        public void StartActivity(Type type) => StartActivity(new Intent(this, type));
        /// <summary>
        /// Only the four listed service names give an object here, while Android serves many more;
        /// both give null for a name they don't know.
        /// </summary>
        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case LayoutInflaterService: return LayoutInflater.From(this);
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case PrintService: return new Android.Print.PrintManager();
                default: return null;
            }
        }
        /// <summary>
        /// The mode is ignored, and every call builds a new object that rereads the file on each
        /// read. Android keeps one in-memory instance per name.
        /// </summary>
        public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);
        public virtual Java.IO.File GetExternalFilesDir(string type) => new Java.IO.File(Host.Dir(type == null ? "external" : Path.Combine("external", type)));
        public virtual Java.IO.File FilesDir => new Java.IO.File(Host.Dir("files"));
        public virtual Java.IO.File CacheDir => new Java.IO.File(Host.Dir("cache"));
        public virtual Java.IO.File GetDatabasePath(string name) => new Java.IO.File(Path.Combine(Host.Dir("databases"), name));
        /// <summary>
        /// Always returns null, while Android returns the current sticky broadcast matching the
        /// filter, if there is one.
        /// </summary>
        public virtual Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter) { Host.Receivers.Add((receiver, filter, this)); return null; }
        public virtual void UnregisterReceiver(BroadcastReceiver receiver) => Host.Receivers.RemoveAll(r => r.Item1 == receiver);
        public virtual void SendBroadcast(Intent intent) => Host.SendBroadcast(intent);
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionMain = "android.intent.action.MAIN";
        internal readonly Dictionary<string, object> Map = new Dictionary<string, object>();
        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(string action, Android.Net.Uri uri) { Action = action; Data = uri; }
        public Intent(Context packageContext, Type type) { Component = type; }
        public Intent(Intent o) { Action = o.Action; Data = o.Data; Type = o.Type; Component = o.Component; Flags = o.Flags; foreach (var kv in o.Map) Map[kv.Key] = kv.Value; }
        internal Type Component;
        public Bundle Extras { get { if (Map.Count == 0) return null; var b = new Bundle(); foreach (var kv in Map) b.Map[kv.Key] = kv.Value; return b; } }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; set; }
        public ActivityFlags Flags { get; set; }
        public Intent SetAction(string action) { Action = action; return this; }
        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent PutExtra(string name, string value) { Map[name] = value; return this; }
        public Intent PutExtra(string name, int value) { Map[name] = value; return this; }
        public Intent PutExtra(string name, bool value) { Map[name] = value; return this; }
        public Intent PutExtra(string name, long value) { Map[name] = value; return this; }
        public Intent PutExtras(Intent src) { foreach (var kv in src.Map) Map[kv.Key] = kv.Value; return this; }
        public bool HasExtra(string name) => Map.ContainsKey(name);
        public string GetStringExtra(string name) => Map.TryGetValue(name, out var v) ? v as string : null;
        public int GetIntExtra(string name, int defaultValue) => Map.TryGetValue(name, out var v) && v is int i ? i : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Map.TryGetValue(name, out var v) && v is bool b ? b : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => Map.TryGetValue(name, out var v) && v is long l ? l : defaultValue;
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly List<string> Actions = new List<string>();
        public IntentFilter() { }
        public IntentFilter(string action) { Actions.Add(action); }
        public void AddAction(string action) => Actions.Add(action);
        public int Priority { get; set; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute { public bool Enabled { get; set; } public bool Exported { get; set; } public string Name { get; set; } }

    public interface ISharedPreferences
    {
        ISharedPreferencesEditor Edit();
        string GetString(string key, string defValue);
        bool Contains(string key);
    }
    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    sealed class SharedPreferences : ISharedPreferences
    {
        readonly string file;
        SharedPreferences(string name) { file = Path.Combine(Host.Dir("shared_prefs"), name + ".json"); }
        internal static ISharedPreferences Get(string name) => new SharedPreferences(name);
        Dictionary<string, string> Load() => File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
        public string GetString(string key, string defValue) { lock (Host.FileLock) return Load().TryGetValue(key, out var v) ? v : defValue; }
        public bool Contains(string key) { lock (Host.FileLock) return Load().ContainsKey(key); }
        public ISharedPreferencesEditor Edit() => new Editor(this);
        sealed class Editor : ISharedPreferencesEditor
        {
            readonly SharedPreferences prefs;
            readonly List<Action<Dictionary<string, string>>> edits = new List<Action<Dictionary<string, string>>>();
            public Editor(SharedPreferences p) { prefs = p; }
            public ISharedPreferencesEditor PutString(string key, string value) { edits.Add(d => d[key] = value); return this; }
            public ISharedPreferencesEditor Remove(string key) { edits.Add(d => d.Remove(key)); return this; }
            /// <summary>
            /// Edits run in call order, so a Clear after a PutString wipes that put. Android
            /// applies Clear first, whatever order the editor calls came in.
            /// </summary>
            public ISharedPreferencesEditor Clear() { edits.Add(d => d.Clear()); return this; }
            /// <summary>
            /// Returns true whenever it returns at all, because a failed write throws instead;
            /// Android's Commit returns false when the write fails.
            /// </summary>
            public bool Commit()
            {
                lock (Host.FileLock)
                {
                    var d = prefs.Load();
                    foreach (var e in edits) e(d);
                    edits.Clear();
                    File.WriteAllText(prefs.file, JsonSerializer.Serialize(d));
                }
                return true;
            }
            /// <summary>
            /// Writes synchronously, whereas Android's Apply updates memory at once and writes to
            /// disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Theme { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public Type ParentActivity { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { public string Label { get; set; } public string Icon { get; set; } public string Theme { get; set; } public bool AllowBackup { get; set; } }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public class Application : Context
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
        public static Context Context => Host.App;
        public override Context ApplicationContext => this;
        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }
    }

    public class Activity : Context
    {
        internal View Content;
        internal IMenu OptionsMenu;
        internal Activity ResultTo;
        internal int RequestCode = -1;
        internal Result ResultCode = App.Result.Canceled;
        internal Intent ResultData;
        internal bool Destroyed, Resumed;
        string title;

        public Intent Intent { get; set; }
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed => Destroyed;
        public virtual Application Application => Host.App;
        public string Title { get => title ?? Host.Label(GetType()); set => title = value; }
        public Window Window { get; } = new Window();
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public MenuInflater MenuInflater => new MenuInflater(this);
        public FragmentManager FragmentManager => fragments ??= new FragmentManager(this);
        FragmentManager fragments;
        public View CurrentFocus => Host.Focus != null && Host.Root(Host.Focus) == Content ? Host.Focus : Content;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnNewIntent(Intent intent) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState) { }
        public virtual void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        internal void Call(string what, Intent i = null)
        {
            switch (what)
            {
                // OnCreate always receives a null bundle here, whereas Android passes the saved
                // state when it recreates an activity.
                case "create": OnCreate(null); break;
                case "start": OnStart(); break;
                case "restart": OnRestart(); break;
                case "resume": Resumed = true; OnResume(); break;
                case "pause": if (!Resumed) return; Resumed = false; OnPause(); break;
                case "stop": OnStop(); break;
                case "destroy": Destroyed = true; OnDestroy(); break;
                case "result": OnActivityResult(RequestCode, ResultCode, ResultData); break;
                case "newintent": OnNewIntent(i); break;
            }
        }
        internal void ResultFrom(Activity a) { RequestCode = a.RequestCode; ResultCode = a.ResultCode; ResultData = a.ResultData; Call("result"); }

        public virtual void SetContentView(int layoutResID) { Content = LayoutInflater.Inflate(layoutResID, null); }
        public virtual void SetContentView(View view) { Content = view; }
        public View FindViewById(int id) => Content?.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public Intent ParentActivityIntent => Host.Attr(GetType())?.ParentActivity is Type p ? new Intent(this, p) : null;
        public virtual bool NavigateUpTo(Intent upIntent) { Host.NavigateUpTo(this, upIntent); return true; }
        public virtual void Finish() => Host.Finish(this);
        public void StartActivityForResult(Intent intent, int requestCode) => Host.StartActivity(this, intent, null, requestCode);
        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public void RunOnUiThread(Action action) { if (Host.OnUiThread) action(); else Host.Ui.Post(_ => action(), null); }
        public void InvalidateOptionsMenu() => Host.Ui.Post(_ => Host.CreateMenu(this), null);
    }

    public class Fragment : Java.Lang.Object
    {
        public Activity Activity { get; internal set; }
        public Context Context => Activity;
        public View View { get; internal set; }
        public Bundle Arguments { get; set; }
        public bool IsAdded => Activity != null;
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        public virtual void OnViewStateRestored(Bundle savedInstanceState) { }
        public virtual void OnResume() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public void StartActivity(Intent intent) => Host.StartActivity(Activity, intent, null);
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly Activity activity;
        internal readonly Dictionary<int, Fragment> Added = new Dictionary<int, Fragment>();
        internal FragmentManager(Activity a) { activity = a; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(activity, this);
        public Fragment FindFragmentById(int id) => Added.TryGetValue(id, out var f) ? f : null;
        /// <summary>
        /// Always false here. Android reports true once the activity's state has been saved, and
        /// after that a plain Commit throws.
        /// </summary>
        public bool IsStateSaved => false;
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly Activity activity;
        readonly FragmentManager manager;
        readonly List<(int, Fragment)> ops = new List<(int, Fragment)>();
        internal FragmentTransaction(Activity a, FragmentManager m) { activity = a; manager = m; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { ops.Add((containerViewId, fragment)); return this; }
        /// <summary>
        /// Add goes through Replace, so the container is emptied first; Android's Add keeps the
        /// fragments already in the container.
        /// </summary>
        public FragmentTransaction Add(int containerViewId, Fragment fragment) => Replace(containerViewId, fragment);
        /// <summary>
        /// The name is ignored and nothing is recorded, so Back does not pop this transaction as it
        /// would on Android.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) => this;
        /// <summary>
        /// Returns 0, while Android returns the back-stack entry id after AddToBackStack and a
        /// negative number otherwise.
        /// </summary>
        public int Commit() { Host.Ui.Post(_ => Run(), null); return 0; }
        public int CommitAllowingStateLoss() => Commit();
        void Run()
        {
            if (activity.Destroyed) return;
            foreach (var (id, f) in ops)
            {
                var container = activity.FindViewById<ViewGroup>(id) ?? throw new InvalidOperationException("No view found for fragment container id " + Host.IdName(id));
                container.RemoveAllViews();
                manager.Added[id] = f;
                f.Activity = activity;
                f.OnCreate(null);
                var v = f.OnCreateView(LayoutInflater.From(activity), container, null);
                f.View = v;
                if (v != null && v.Parent == null) container.AddView(v);
                if (v != null) f.OnViewCreated(v, null);
                f.OnActivityCreated(null);
                f.OnViewStateRestored(null);
                f.OnResume();
            }
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal string TitleText;
        internal Activity Owner;
        public Dialog(Context context) { Host.Looper(); Context = context; }
        public Context Context { get; }
        public bool IsShowing { get; private set; }
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public void SetTitle(string title) => TitleText = title;
        /// <summary>
        /// Has no effect here; on Android it stops the Back key from cancelling the dialog.
        /// </summary>
        public void SetCancelable(bool flag) { }
        /// <summary>
        /// On Android, showing a dialog built on the application context fails with a bad-token
        /// error; this stub never fails there.
        /// </summary>
        public virtual void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            // A dialog of the application's context shows over whatever activity is in front once pending launches ran.
            if (Context is Activity a) { Owner = a; Host.Dialogs.Add(this); }
            else Host.Ui.Post(_ => { if (IsShowing) { Owner = Host.Front; Host.Dialogs.Add(this); } }, null);
        }
        public virtual void Dismiss()
        {
            if (!IsShowing) return;
            IsShowing = false;
            Host.Dialogs.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        public void Cancel() { if (IsShowing) CancelEvent?.Invoke(this, EventArgs.Empty); Dismiss(); }
    }

    public class AlertDialog : Dialog
    {
        public const int ButtonPositive = -1, ButtonNegative = -2, ButtonNeutral = -3;
        internal string MessageText;
        internal readonly SortedDictionary<int, (string Text, EventHandler<DialogClickEventArgs> Handler)> Buttons = new SortedDictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        internal string[] Items;
        internal int CheckedItem = -1;
        internal EventHandler<DialogClickEventArgs> ItemHandler;
        internal bool SingleChoice;
        internal View CustomView;
        protected AlertDialog(Context context) : base(context) { }
        public void SetMessage(string message) => MessageText = message;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[ButtonPositive] = (text, handler);
        public void SetButton2(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[ButtonNegative] = (text, handler);
        public void SetButton3(string text, EventHandler<DialogClickEventArgs> handler) => Buttons[ButtonNeutral] = (text, handler);
        public void SetView(View view) => CustomView = view;
        internal virtual void Press(int which, string[] values)
        {
            var h = Buttons.TryGetValue(which, out var b) ? b.Handler : null;
            h?.Invoke(this, new DialogClickEventArgs(which));
            Dismiss();
        }
        internal void Choose(int index)
        {
            if (SingleChoice) CheckedItem = index;
            ItemHandler?.Invoke(this, new DialogClickEventArgs(index));
            if (!SingleChoice) Dismiss();
        }
        internal virtual string Extra() => null;

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog d;
            public Builder(Context context) { d = new AlertDialog(context); }
            public Builder SetTitle(string title) { d.SetTitle(title); return this; }
            public Builder SetMessage(string message) { d.MessageText = message; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton(text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton2(text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { d.SetButton3(text, handler); return this; }
            public Builder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) { d.Items = items; d.CheckedItem = checkedItem; d.ItemHandler = handler; d.SingleChoice = true; return this; }
            public Builder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) { d.Items = items; d.ItemHandler = handler; return this; }
            /// <summary>
            /// Ignored, like Dialog.SetCancelable, whereas Android's builder applies it to the
            /// dialog it creates.
            /// </summary>
            public Builder SetCancelable(bool cancelable) => this;
            public Builder SetView(View view) { d.CustomView = view; return this; }
            public AlertDialog Create() => d;
            public AlertDialog Show() { d.Show(); return d; }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public int Max { get; set; } = 100;
        public int Progress { get; set; }
        internal override string Extra() => $"progress {Progress}/{Max}";
    }

    public class DatePickerDialog : AlertDialog
    {
        DateTime date;
        public DatePickerDialog(Context context, EventHandler<DateSetEventArgs> callBack, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            date = new DateTime(year, monthOfYear + 1, dayOfMonth);
            SetButton("OK", (s, e) => callBack?.Invoke(this, new DateSetEventArgs(date)));
            SetButton2("Cancel", null);
        }
        public void UpdateDate(int year, int monthOfYear, int dayOfMonth) => date = new DateTime(year, monthOfYear + 1, dayOfMonth);
        internal override void Press(int which, string[] values)
        {
            if (values.Length > 0) date = DateTime.ParseExact(values[0], "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);
            base.Press(which, values);
        }
        internal override string Extra() => "date " + date.ToString("yyyy-MM-dd");
        public class DateSetEventArgs : EventArgs
        {
            public DateSetEventArgs(DateTime date) { Date = date; }
            public DateTime Date { get; }
            public int Year => Date.Year;
            public int MonthOfYear => Date.Month - 1;
            public int DayOfMonth => Date.Day;
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        int hour, minute;
        /// <summary>
        /// is24HourView is ignored here; Android uses it to choose between a 24-hour picker and an
        /// AM/PM picker.
        /// </summary>
        public TimePickerDialog(Context context, EventHandler<TimeSetEventArgs> callBack, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            hour = hourOfDay; this.minute = minute;
            SetButton("OK", (s, e) => callBack?.Invoke(this, new TimeSetEventArgs(hour, this.minute)));
            SetButton2("Cancel", null);
        }
        public void UpdateTime(int hourOfDay, int minuteOfHour) { hour = hourOfDay; minute = minuteOfHour; }
        internal override void Press(int which, string[] values)
        {
            if (values.Length > 0) { var t = TimeSpan.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture); hour = t.Hours; minute = t.Minutes; }
            base.Press(which, values);
        }
        internal override string Extra() => $"time {hour:00}:{minute:00}";
        public class TimeSetEventArgs : EventArgs
        {
            public TimeSetEventArgs(int hourOfDay, int minute) { HourOfDay = hourOfDay; Minute = minute; }
            public int HourOfDay { get; }
            public int Minute { get; }
        }
    }
}
