// Stand-in for the Android support libraries (V4/V7) and the Android-only libraries: AndroidHUD, Xamarin.Auth, Plugin.CurrentActivity, Plugin.DeviceInfo, AndroidSwipeLayout, ModernHttpClient, Android.Gms.Ads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App { public class NotificationCompat : Java.Lang.Object { } }
namespace Android.Support.V4.Content { public class ContextCompat : Java.Lang.Object { } }
namespace Android.Support.V4.Widget
{
    public class DrawerLayout : ViewGroup { public DrawerLayout(Context context) : base(context) { } public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { } }
}

namespace Android.Support.V4.View
{
    public abstract class PagerAdapter : Java.Lang.Object
    {
        public const int PositionUnchanged = -1, PositionNone = -2;
        internal ViewPager Pager;
        public abstract int Count { get; }
        public abstract bool IsViewFromObject(Android.Views.View view, Java.Lang.Object @object);
        public virtual Java.Lang.Object InstantiateItem(ViewGroup container, int position) => throw new NotSupportedException("Required method instantiateItem was not overridden");
        public virtual void DestroyItem(ViewGroup container, int position, Java.Lang.Object @object) => throw new NotSupportedException("Required method destroyItem was not overridden");
        public virtual int GetItemPosition(Java.Lang.Object @object) => PositionUnchanged;
        public virtual void StartUpdate(ViewGroup container) { }
        public virtual void FinishUpdate(ViewGroup container) { }
        public virtual void NotifyDataSetChanged() => Pager?.DataSetChanged();
    }

    public class ViewPager : ViewGroup
    {
        PagerAdapter adapter;
        int current;
        bool pending;
        internal readonly SortedDictionary<int, Java.Lang.Object> Pages = new SortedDictionary<int, Java.Lang.Object>();
        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<PageSelectedEventArgs> PageSelected;
        public event EventHandler<PageScrolledEventArgs> PageScrolled;
        public event EventHandler<PageScrollStateChangedEventArgs> PageScrollStateChanged;
        public int OffscreenPageLimit { get; set; } = 1;
        public PagerAdapter Adapter
        {
            get => adapter;
            set
            {
                if (adapter != null)
                {
                    foreach (var kv in Pages.ToList()) adapter.DestroyItem(this, kv.Key, kv.Value);
                    Pages.Clear();
                    adapter.Pager = null;
                }
                adapter = value;
                current = 0;
                if (adapter != null) adapter.Pager = this;
                Populate();
            }
        }
        public int CurrentItem { get => current; set => SetCurrentItem(value, true); }
        /// <summary>
        /// This stub ignores smoothScroll: the page changes at once and the scrolled, selected and
        /// state events fire synchronously in one go, unlike Android, where a smooth scroll
        /// animates and reports scroll progress over time.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            if (adapter == null) return;
            item = Math.Max(0, Math.Min(item, adapter.Count - 1));
            if (item == current) return;
            current = item;
            Populate();
            PageScrolled?.Invoke(this, new PageScrolledEventArgs(item, 0, 0));
            PageSelected?.Invoke(this, new PageSelectedEventArgs(item));
            PageScrollStateChanged?.Invoke(this, new PageScrollStateChangedEventArgs(0));
        }
        internal Java.Lang.Object CurrentPage => Pages.TryGetValue(current, out var o) ? o : null;
        internal bool IsOtherPage(Android.Views.View v) => adapter != null && Pages.Any(kv => kv.Key != current && adapter.IsViewFromObject(v, kv.Value));
        internal void DataSetChanged()
        {
            if (adapter == null) return;
            foreach (var kv in Pages.ToList())
            {
                if (adapter.GetItemPosition(kv.Value) != PagerAdapter.PositionNone) continue;
                Pages.Remove(kv.Key);
                adapter.DestroyItem(this, kv.Key, kv.Value);
            }
            Populate();
        }
        void Populate()
        {
            if (pending) return;
            pending = true;
            Host.Ui.Post(_ =>
            {
                pending = false;
                var a = adapter;
                if (a == null) return;
                int n = a.Count;
                if (current >= n) current = Math.Max(0, n - 1);
                int lo = current - OffscreenPageLimit, hi = current + OffscreenPageLimit;
                a.StartUpdate(this);
                foreach (var kv in Pages.ToList()) if (kv.Key < lo || kv.Key > hi || kv.Key >= n) { Pages.Remove(kv.Key); a.DestroyItem(this, kv.Key, kv.Value); }
                foreach (var i in new[] { current }.Concat(Enumerable.Range(lo, hi - lo + 1)))
                    if (i >= 0 && i < n && !Pages.ContainsKey(i)) Pages[i] = a.InstantiateItem(this, i);
                a.FinishUpdate(this);
            }, null);
        }

        public class PageSelectedEventArgs : EventArgs { public PageSelectedEventArgs(int position) { Position = position; } public int Position { get; } }
        public class PageScrolledEventArgs : EventArgs
        {
            public PageScrolledEventArgs(int position, float positionOffset, int positionOffsetPixels) { Position = position; PositionOffset = positionOffset; PositionOffsetPixels = positionOffsetPixels; }
            public int Position { get; }
            public float PositionOffset { get; }
            public int PositionOffsetPixels { get; }
        }
        public class PageScrollStateChangedEventArgs : EventArgs { public PageScrollStateChangedEventArgs(int state) { State = state; } public int State { get; } }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
        public string Subtitle { get; set; }
    }
}

namespace Android.Support.V7.App
{
    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract string Title { get; set; }
        /// <summary>
        /// These display and visibility calls do nothing in this stub, unlike Android, where they
        /// change which parts of the action bar are shown and Hide or Show removes or restores the
        /// bar.
        /// </summary>
        public virtual void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { }
        public virtual void SetDisplayShowHomeEnabled(bool showHome) { }
        public virtual void SetDisplayShowTitleEnabled(bool showTitle) { }
        public virtual void SetHomeButtonEnabled(bool enabled) { }
        public virtual void Hide() { }
        public virtual void Show() { }
    }

    public class AppCompatActivity : Activity
    {
        sealed class Bar : ActionBar
        {
            readonly AppCompatActivity owner;
            readonly Android.Support.V7.Widget.Toolbar toolbar;
            public Bar(AppCompatActivity a, Android.Support.V7.Widget.Toolbar t) { owner = a; toolbar = t; }
            public override string Title
            {
                get => toolbar != null ? toolbar.Title : owner.Title;
                set { if (toolbar != null) toolbar.Title = value; else owner.Title = value; }
            }
        }
        ActionBar bar;
        public ActionBar SupportActionBar => bar ??= new Bar(this, null);
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            bar = new Bar(this, toolbar);
            if (toolbar != null && toolbar.Title == null) toolbar.Title = Title;
        }
        public void SupportInvalidateOptionsMenu() => InvalidateOptionsMenu();
    }
}

namespace Android.Gms.Ads
{
    public sealed class AdSize : Java.Lang.Object { public static AdSize Banner { get; } = new AdSize(); public static AdSize SmartBanner { get; } = new AdSize(); }
    public sealed class AdRequest : Java.Lang.Object
    {
        /// <summary>
        /// AddTestDevice ignores the device id here, unlike the Google Mobile Ads SDK, which marks
        /// that device to receive test ads.
        /// </summary>
        public sealed class Builder : Java.Lang.Object { public AdRequest Build() => new AdRequest(); public Builder AddTestDevice(string deviceId) => this; }
    }
    public sealed class AdView : ViewGroup
    {
        public AdView(Context context) : base(context) { }
        public AdView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public AdSize AdSize { get; set; }
        public string AdUnitId { get; set; }
        /// <summary>
        /// LoadAd does nothing in this stub, unlike the real AdView, which requests and displays an
        /// ad.
        /// </summary>
        public void LoadAd(AdRequest adRequest) { }
    }
}

namespace AndroidHUD
{
    public enum MaskType { None = 1, Clear = 2, Black = 3 }
    public class AndHUD
    {
        public static AndHUD Shared { get; } = new AndHUD();
        /// <summary>
        /// Only the status text is used here: progress, mask, timeout and callbacks are ignored,
        /// unlike AndroidHUD, which shows an overlay dialog and dismisses it itself when the
        /// timeout passes.
        /// </summary>
        public void Show(Context context, string status = null, int progress = -1, MaskType maskType = MaskType.Black, TimeSpan? timeout = null, Action clickCallback = null, bool centered = true, Action cancelCallback = null)
        {
            Host.Hud = status ?? "";
            Console.WriteLine("[hud] " + (string.IsNullOrEmpty(status) ? "(spinner)" : status));
        }
        public void Dismiss(Context context = null) => Host.Hud = null;
    }
}

namespace Xamarin.Auth
{
    public class Account
    {
        public Account() { }
        public Account(string username) { Username = username; }
        public Account(string username, IDictionary<string, string> properties) { Username = username; if (properties != null) Properties = new Dictionary<string, string>(properties); }
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }

    public abstract class AccountStore
    {
        sealed class FileStore : AccountStore { }
        sealed class Entry { public string Service { get; set; } public string Username { get; set; } public Dictionary<string, string> Properties { get; set; } }
        static string FilePath => Path.Combine(Host.Dir("accounts"), "accounts.json");
        static List<Entry> Load() => File.Exists(FilePath) ? JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(FilePath)) : new List<Entry>();
        static void Store(List<Entry> e) => File.WriteAllText(FilePath, JsonSerializer.Serialize(e));
        public static AccountStore Create(Context context) => new FileStore();
        public static AccountStore Create() => new FileStore();
        public IEnumerable<Account> FindAccountsForService(string serviceId)
        {
            lock (Host.FileLock) return Load().Where(e => e.Service == serviceId).Select(e => new Account(e.Username, e.Properties)).ToList();
        }
        public void Save(Account account, string serviceId)
        {
            lock (Host.FileLock)
            {
                var all = Load();
                all.RemoveAll(e => e.Service == serviceId && e.Username == account.Username);
                all.Add(new Entry { Service = serviceId, Username = account.Username, Properties = new Dictionary<string, string>(account.Properties) });
                Store(all);
            }
        }
        public void Delete(Account account, string serviceId)
        {
            lock (Host.FileLock) { var all = Load(); all.RemoveAll(e => e.Service == serviceId && e.Username == account.Username); Store(all); }
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
        void Init(Application application);
        void Init(Activity activity, Bundle bundle);
    }
    public static class CrossCurrentActivity
    {
        sealed class Impl : ICurrentActivity
        {
            /// <summary>
            /// The setter and both Init methods do nothing in this stub, and Activity always comes
            /// from the host, unlike the plugin, which records the activity it is given and tracks
            /// the current activity through the lifecycle callbacks it registers in Init.
            /// </summary>
            public Activity Activity { get => Host.Front; set { } }
            public void Init(Application application) { }
            public void Init(Activity activity, Bundle bundle) { }
        }
        public static ICurrentActivity Current { get; } = new Impl();
    }
}

namespace Plugin.DeviceInfo.Abstractions
{
    public enum Platform { Unknown, Android, iOS, WindowsPhone, Windows }
    public interface IDeviceInfo
    {
        Platform Platform { get; }
        string Version { get; }
        string Model { get; }
        string Id { get; }
    }
}

namespace Plugin.DeviceInfo
{
    public static class CrossDeviceInfo
    {
        sealed class Impl : Abstractions.IDeviceInfo
        {
            public Abstractions.Platform Platform => Abstractions.Platform.Android;
            /// <summary>
            /// Version and Model are fixed strings in this stub, unlike the plugin, which reads the
            /// running device's OS release and model name.
            /// </summary>
            public string Version => "8.1.0";
            public string Model => "StandIn Phone";
            public string Id => Android.Provider.Settings.Secure.GetString(null, Android.Provider.Settings.Secure.AndroidId);
        }
        public static Abstractions.IDeviceInfo Current { get; } = new Impl();
    }
}

namespace AndroidSwipeLayout
{
    public class SwipeLayout : FrameLayout
    {
        public SwipeLayout(Context context) : base(context) { }
        public SwipeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public bool IsOpen { get; private set; }
        public event EventHandler Opened;
        public event EventHandler Closed;
        /// <summary>
        /// Open and Close switch state at once with no swipe animation, unlike the library, which
        /// animates the surface view.
        /// </summary>
        public void Open() { if (IsOpen) return; IsOpen = true; Opened?.Invoke(this, EventArgs.Empty); }
        public void Close() { if (!IsOpen) return; IsOpen = false; Closed?.Invoke(this, EventArgs.Empty); }
    }
}

namespace AndroidSwipeLayout.Adapters
{
    public abstract class BaseSwipeAdapter : BaseAdapter
    {
        public abstract int GetSwipeLayoutResourceId(int position);
        public abstract View GenerateView(int position, ViewGroup parent);
        public abstract void FillValues(int position, View convertView);
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var v = convertView ?? GenerateView(position, parent);
            FillValues(position, v);
            return v;
        }
    }
}

namespace ModernHttpClient
{
    public delegate void ProgressDelegate(long bytes, long totalBytes, long totalBytesExpected);

    public class NativeMessageHandler : HttpClientHandler
    {
        readonly ConditionalWeakTable<HttpRequestMessage, ProgressDelegate> progress = new ConditionalWeakTable<HttpRequestMessage, ProgressDelegate>();
        public NativeMessageHandler() { }
        /// <summary>
        /// DisableCaching is never read by this stub, unlike ModernHttpClient, where it turns off
        /// response caching in the native HTTP stack it sends requests through.
        /// </summary>
        public bool DisableCaching { get; set; }
        public void RegisterForProgress(HttpRequestMessage request, ProgressDelegate callback) => progress.AddOrUpdate(request, callback);
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var resp = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);
            if (progress.TryGetValue(request, out var cb) && resp.Content != null)
            {
                var inner = await resp.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false);
                var content = new StreamContent(new ProgressStream(inner, cb, resp.Content.Headers.ContentLength ?? -1));
                foreach (var h in resp.Content.Headers) content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                resp.Content = content;
            }
            return resp;
        }

        sealed class ProgressStream : Stream
        {
            readonly Stream inner; readonly ProgressDelegate cb; readonly long expected; long total;
            public ProgressStream(Stream s, ProgressDelegate c, long e) { inner = s; cb = c; expected = e; }
            public override int Read(byte[] buffer, int offset, int count) => Report(inner.Read(buffer, offset, count));
            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken ct) => Report(await inner.ReadAsync(buffer, offset, count, ct).ConfigureAwait(false));
            public override async ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken ct = default) => Report(await inner.ReadAsync(buffer, ct).ConfigureAwait(false));
            int Report(int n) { if (n > 0) { total += n; cb(n, total, expected); } return n; }
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => inner.Length;
            public override long Position { get => total; set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
        }
    }
}
