// Stand-in for Mono.Android's Android.Views, Android.Widget, Android.Text/Graphics/Util/Animation, Android.Webkit, Android.Print, Android.Net, Android.Provider and global::Android.Resource.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Animation;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.StandIn;
using Android.Util;
using Android.Views;

namespace Android
{
    public sealed partial class Resource
    {
        public sealed class Id
        {
            public const int Home = 16908332, Text1 = 16908308, Text2 = 16908309, Content = 16908290, List = 16908298, Empty = 16908292;
        }
        public sealed class Layout
        {
            public const int SimpleListItem1 = 17367043, SimpleListItem2 = 17367044, SimpleListItemChecked = 17367045, SimpleSpinnerItem = 17367048, SimpleSpinnerDropDownItem = 17367049, SimpleListItemSingleChoice = 17367055;
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }
    public interface IAttributeSet
    {
        int AttributeCount { get; }
        string GetAttributeName(int index);
        string GetAttributeValue(int index);
        string GetAttributeValue(string namespaceURI, string name);
    }
    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        /// <summary>
        /// Each Log method writes one line to standard error and always returns 0 in this stub,
        /// whereas Android's Log returns the number of bytes written.
        /// </summary>
        static int Write(string l, string tag, string msg) { Console.Error.WriteLine($"{l}/{tag}: {msg}"); return 0; }
    }
}

namespace Android.Text
{
    public class AfterTextChangedEventArgs : EventArgs { }
}

namespace Android.Graphics
{
    public struct Color
    {
        public byte A, R, G, B;
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Red => new Color(255, 0, 0);
        public static Color Black => new Color(0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Gray => new Color(136, 136, 136);
        public static Color DarkGray => new Color(68, 68, 68);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }
}

namespace Android.Animation
{
    public abstract class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener
        {
            void OnAnimationStart(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationCancel(Animator animation);
            void OnAnimationRepeat(Animator animation);
        }
    }
    public abstract class AnimatorListenerAdapter : Java.Lang.Object, Animator.IAnimatorListener
    {
        public virtual void OnAnimationStart(Animator animation) { }
        public virtual void OnAnimationEnd(Animator animation) { }
        public virtual void OnAnimationCancel(Animator animation) { }
        public virtual void OnAnimationRepeat(Animator animation) { }
    }
}

namespace Android.Views.Animations
{
    public abstract class Animation : Java.Lang.Object { }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public sealed class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }
        /// <summary>
        /// Both methods always return true and change nothing in this stub, unlike Android, whose
        /// result depends on whether the keyboard state was actually changed.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => true;
        public bool ShowSoftInput(View view, int flags) => true;
    }
}

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }
    public class KeyEvent : Java.Lang.Object
    {
        public bool IsPrintingKey { get; }
    }
    public sealed class MotionEvent : Java.Lang.Object
    {
        float x, y;
        public MotionEventActions Action { get; private set; }
        public float GetX() => x;
        public float GetY() => y;
        /// <summary>
        /// Only the action and coordinates are kept in this stub; the down time, event time and
        /// meta state that Android stores are ignored.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent { Action = action, x = x, y = y };
    }
    [Flags] public enum GravityFlags { NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, CenterVertical = 16, Center = 17, Top = 48, Bottom = 80 }
    public enum SoftInput { StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, AdjustResize = 16, AdjustPan = 32 }
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4 }
    public interface IViewParent { }
    public class InflateException : Exception { public InflateException(string message) : base(message) { } }

    public class View : Java.Lang.Object
    {
        internal string IdName;
        internal int ImageRes;
        ViewPropertyAnimator animator;
        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { Context = Host.Front; }
        public Context Context { get; internal set; }
        public int Id { get; set; } = -1;
        public virtual ViewStates Visibility { get => visibility; set { Host.Touch(this); visibility = value; } }
        ViewStates visibility;
        public virtual bool Enabled { get; set; } = true;
        public bool Clickable { get; set; } = true;
        public bool Focusable { get; set; } = true;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public float TranslationX { get; set; }
        public float TranslationY { get; set; }
        public float Alpha { get; set; } = 1;
        /// <summary>
        /// Width and Height are fixed at 1080 and 1920 for every view in this stub, whereas Android
        /// reports each view's measured size, which is 0 before layout.
        /// </summary>
        public int Width => 1080;
        public int Height => 1920;
        public IBinder WindowToken => Host.Token;
        public event EventHandler Click;
        public event EventHandler<KeyEventArgs> KeyPress;
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public virtual bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }
        public bool RequestFocus() { Host.Focus = this; return true; }
        public bool HasFocus => Host.Focus == this;
        public void ClearFocus() { if (Host.Focus == this) Host.Focus = null; }
        public void Invalidate() { }
        public void RequestLayout() { }
        /// <summary>
        /// Background, padding, invalidation and layout requests do nothing in this stub, while
        /// Android redraws or re-measures the view.
        /// </summary>
        public void SetBackgroundColor(Color color) { }
        public void SetBackgroundResource(int resid) { }
        public void SetPadding(int left, int top, int right, int bottom) { }
        public ViewPropertyAnimator Animate() => animator ??= new ViewPropertyAnimator(this);
        public View FindViewById(int id) => Host.Walk(this).FirstOrDefault(v => v.Id == id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public View FindViewWithTag(Java.Lang.Object tag) => tag == null ? null : Host.Walk(this).FirstOrDefault(v => tag.Equals(v.Tag));
        public View RootView => Host.Root(this);
        protected internal virtual void OnFinishInflate() { }
        internal virtual IEnumerable<View> Kids => Enumerable.Empty<View>();

        public class KeyEventArgs : EventArgs
        {
            public bool Handled { get; set; }
            public KeyEvent Event { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ViewGroup(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        internal override IEnumerable<View> Kids => Children;
        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
        public int IndexOfChild(View child) => Children.IndexOf(child);
        public virtual void AddView(View child) => AddView(child, -1);
        public virtual void AddView(View child, ViewGroup.LayoutParams @params) { child.LayoutParameters = @params; AddView(child, -1); }
        public virtual void AddView(View child, int index)
        {
            Host.Touch(this);
            // A child that already has a parent gets InvalidOperationException in this stub; on
            // Android the same call throws Java.Lang.IllegalStateException.
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.Parent = this;
            if (index < 0 || index > Children.Count) Children.Add(child); else Children.Insert(index, child);
            OnChildAdded(child);
        }
        public virtual void RemoveView(View view)
        {
            Host.Touch(this);
            if (view != null && Children.Remove(view)) view.Parent = null;
        }
        public void RemoveViewAt(int index) => RemoveView(GetChildAt(index));
        public virtual void RemoveAllViews() { foreach (var c in Children) c.Parent = null; Children.Clear(); }
        internal virtual void OnChildAdded(View child) { }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1, FillParent = -1, WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }
    }

    public sealed class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View view;
        Animator.IAnimatorListener listener;
        bool pending;
        float? alpha, ty;
        internal ViewPropertyAnimator(View v) { view = v; }
        public ViewPropertyAnimator TranslationY(float value) { ty = value; return Schedule(); }
        public ViewPropertyAnimator Alpha(float value) { alpha = value; return Schedule(); }
        /// <summary>
        /// The duration is ignored and Cancel does nothing in this stub; the targets are applied in
        /// one posted step, unlike Android, which animates over time and can stop partway.
        /// </summary>
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator SetListener(Animator.IAnimatorListener listener) { this.listener = listener; return this; }
        public void Start() => Schedule();
        public void Cancel() { }
        /// <summary>
        /// The listener receives null as the animator in this stub, whereas Android passes the
        /// running Animator; several calls made before the post runs share a single start and end
        /// notification.
        /// </summary>
        ViewPropertyAnimator Schedule()
        {
            if (pending) return this;
            pending = true;
            Host.Ui.Post(_ =>
            {
                pending = false;
                var l = listener;
                l?.OnAnimationStart(null);
                if (alpha.HasValue) view.Alpha = alpha.Value;
                if (ty.HasValue) view.TranslationY = ty.Value;
                alpha = ty = null;
                l?.OnAnimationEnd(null);
            }, null);
            return this;
        }
    }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        bool IsVisible { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetEnabled(bool enabled);
        void SetShowAsAction(ShowAsAction actionEnum);
    }
    public interface IMenu
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
    }

    sealed class MenuItem : IMenuItem
    {
        public MenuItem(int id, string title) { ItemId = id; Title = title; }
        public int ItemId { get; }
        public string Title { get; }
        public bool IsVisible { get; private set; } = true;
        public bool IsEnabled { get; private set; } = true;
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) { }
    }
    sealed class Menu : IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        public IMenuItem Add(int groupId, int itemId, int order, string title) { var i = new MenuItem(itemId, title); Items.Add(i); return i; }
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public void Clear() => Items.Clear();
        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context context;
        public MenuInflater(Context context) { this.context = context; }
        public void Inflate(int menuRes, IMenu menu) => Layouts.InflateMenu(context, menuRes, menu);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot) => Layouts.Inflate(Context, resource, root, attachToRoot);
    }

    public class Window : Java.Lang.Object
    {
        public void SetSoftInputMode(SoftInput mode) { }
    }
}

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string t) { text = t; }
        public static Toast MakeText(Context context, string text, ToastLength duration) { Host.Looper(); return new Toast(text); }
        /// <summary>
        /// Show only records the text in Host.Toasts in this stub, while Android puts the message
        /// on screen for the given length, which is ignored here.
        /// </summary>
        public void Show() => Host.Toasts.Add(text);
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public LinearLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public Orientation Orientation { get; set; }
        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public float Weight { get; set; }
        }
    }
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public FrameLayout(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context) { }
        public TableLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context) { }
        public TableRow(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public HorizontalScrollView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public void SmoothScrollTo(int x, int y) { }
        public void ScrollTo(int x, int y) { }
    }

    public class TextView : View
    {
        string text = "";
        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public TextView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public virtual string Text
        {
            get => text;
            set { Host.Touch(this); text = value ?? ""; AfterTextChanged?.Invoke(this, new Android.Text.AfterTextChangedEventArgs()); }
        }
        public string Hint { get; set; }
        public GravityFlags Gravity { get; set; }
        public float TextSize { get; set; } = 14;
        public event EventHandler<Android.Text.AfterTextChangedEventArgs> AfterTextChanged;
        /// <summary>
        /// Text colour is ignored in this stub, unlike Android, which repaints the text.
        /// </summary>
        public void SetTextColor(Color color) { }
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = size;
        public void SetText(string text) => Text = text;
    }
    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetSelection(int index) { }
        public void SetSelection(int start, int stop) { }
    }
    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public Button(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
    }
    public abstract class CompoundButton : Button
    {
        bool isChecked;
        protected CompoundButton(Context context) : base(context) { }
        protected CompoundButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value) return;
                isChecked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                (Parent as RadioGroup)?.ChildChecked(this, value);
            }
        }
        public virtual void Toggle() => Checked = !Checked;
        public override bool PerformClick() { Toggle(); return base.PerformClick(); }
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }
    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context) { }
        public Switch(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
    public class ToggleButton : CompoundButton
    {
        public ToggleButton(Context context) : base(context) { }
        public ToggleButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public string TextOn { get; set; }
        public string TextOff { get; set; }
    }
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
        public RadioButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public override void Toggle() { if (!Checked) Checked = true; }
    }
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context) { }
        public RadioGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        public int CheckedRadioButtonId => Children.OfType<RadioButton>().FirstOrDefault(r => r.Checked)?.Id ?? -1;
        public void Check(int id) { var r = Children.OfType<RadioButton>().FirstOrDefault(b => b.Id == id); if (r != null) r.Checked = true; else ClearCheck(); }
        public void ClearCheck() { foreach (var r in Children.OfType<RadioButton>()) r.Checked = false; }
        internal override void OnChildAdded(View child) { if (child is RadioButton r && r.Checked) ChildChecked(r, true); }
        internal void ChildChecked(CompoundButton button, bool value)
        {
            if (!value) return;
            foreach (var r in Children.OfType<RadioButton>()) if (r != button) r.Checked = false;
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs(button.Id));
        }
        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(int checkedId) { CheckedId = checkedId; }
            public int CheckedId { get; }
        }
    }
    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetImageResource(int resId) => ImageRes = resId;
    }
    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { }
        public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }
    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
    }

    public interface IAdapter
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
        int ViewTypeCount { get; }
        int GetItemViewType(int position);
    }
    public interface IListAdapter : IAdapter
    {
        bool AreAllItemsEnabled();
        bool IsEnabled(int position);
    }
    public interface ISpinnerAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;
        public BaseAdapter() { }
        public abstract int Count { get; }
        public virtual Java.Lang.Object GetItem(int position) => null;
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual int ViewTypeCount => 1;
        public virtual int GetItemViewType(int position) => 0;
        public virtual bool IsEnabled(int position) => true;
        public virtual bool AreAllItemsEnabled() => true;
        public virtual bool HasStableIds => false;
        public virtual bool IsEmpty => Count == 0;
        public virtual void NotifyDataSetChanged() => Changed?.Invoke();
        public virtual void NotifyDataSetInvalidated() => Changed?.Invoke();
    }
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public BaseAdapter() { }
        public abstract T this[int position] { get; }
    }
    public class ArrayAdapter<T> : BaseAdapter
    {
        readonly Context context;
        readonly int resource;
        readonly IList<T> objects;
        public ArrayAdapter(Context context, int textViewResourceId) : this(context, textViewResourceId, new List<T>()) { }
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : this(context, textViewResourceId, new List<T>(objects)) { }
        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) { this.context = context; resource = textViewResourceId; this.objects = objects; }
        public Context Context => context;
        public override int Count => objects.Count;
        public override Java.Lang.Object GetItem(int position) => objects[position] as Java.Lang.Object ?? new Java.Lang.Object { Value = objects[position] };
        public override long GetItemId(int position) => position;
        public void Add(T item) { objects.Add(item); NotifyDataSetChanged(); }
        public void Clear() { objects.Clear(); NotifyDataSetChanged(); }
        public void SetDropDownViewResource(int resource) { }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var v = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
            var tv = v as TextView ?? v.FindViewById<TextView>(Android.Resource.Id.Text1);
            if (tv != null) tv.Text = objects[position]?.ToString();
            return v;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        internal List<View> Rows = new List<View>();
        readonly List<int> rowTypes = new List<int>();
        bool pending;
        BaseAdapter observed;
        protected AdapterView(Context context) : base(context) { }
        protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected AdapterView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        internal IListAdapter RawAdapter;
        internal override IEnumerable<View> Kids => Children.Concat(Rows);
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;
        public int Count => RawAdapter?.Count ?? 0;
        public int SelectedItemPosition { get; private set; } = -1;
        public Java.Lang.Object GetItemAtPosition(int position) => RawAdapter?.GetItem(position);
        // Rows are laid out top-down, RowHeight pixels each (the stand-in's geometry).
        internal const int RowHeight = 100;
        public int PointToPosition(int x, int y) => y >= 0 && y / RowHeight < Count ? y / RowHeight : -1;
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null) return false;
            ItemClick(this, new ItemClickEventArgs(this, view, position, id));
            return true;
        }
        public virtual void SetSelection(int position)
        {
            SelectedItemPosition = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, Rows.ElementAtOrDefault(position), position, position));
        }
        internal void SetRawAdapter(IListAdapter adapter)
        {
            Host.Touch(this);
            if (observed != null) observed.Changed -= Relayout;
            RawAdapter = adapter;
            observed = adapter as BaseAdapter;
            if (observed != null) observed.Changed += Relayout;
            foreach (var r in Rows) r.Parent = null;
            Rows = new List<View>(); rowTypes.Clear();
            Relayout();
        }
        void Relayout()
        {
            if (pending) return;
            pending = true;
            Host.Ui.Post(_ => { pending = false; BuildRows(); }, null);
        }
        internal void BuildRows()
        {
            var a = RawAdapter;
            var old = Rows; var oldTypes = rowTypes.ToList();
            var rows = new List<View>(); rowTypes.Clear();
            // At most 500 rows are built, and all of them are built at once in this stub, whereas
            // Android's ListView only creates views for the rows on screen.
            int n = a == null ? 0 : Math.Min(a.Count, 500);
            for (int i = 0; i < n; i++)
            {
                int t = a.GetItemViewType(i);
                if (t >= a.ViewTypeCount) throw new IndexOutOfRangeException("length=" + a.ViewTypeCount + "; index=" + t);
                var conv = i < old.Count && oldTypes[i] == t ? old[i] : null;
                if (conv != null) conv.Parent = null;
                var v = a.GetView(i, conv, this);
                if (v != null) { if (v.Parent is ViewGroup g) g.RemoveView(v); v.Parent = this; }
                rows.Add(v); rowTypes.Add(t);
            }
            foreach (var v in old) if (v != null && !rows.Contains(v)) v.Parent = null;
            Rows = rows;
            if (this is Spinner && SelectedItemPosition < 0 && n > 0) SetSelection(0);
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
        public class ItemSelectedEventArgs : ItemClickEventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) : base(parent, view, position, id) { }
        }
    }
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }
        public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ListView(Context context, IAttributeSet attrs, int defStyleAttr) : base(context, attrs, defStyleAttr) { }
        public IListAdapter Adapter { get => RawAdapter; set => SetRawAdapter(value); }
    }
    public class GridView : AdapterView
    {
        public GridView(Context context) : base(context) { }
        public GridView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public IListAdapter Adapter { get => RawAdapter; set => SetRawAdapter(value); }
    }
    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public ISpinnerAdapter Adapter { get => RawAdapter as ISpinnerAdapter; set => SetRawAdapter(value as IListAdapter); }
        public Java.Lang.Object SelectedItem => SelectedItemPosition >= 0 ? GetItemAtPosition(SelectedItemPosition) : null;
    }
}

namespace Android.Webkit
{
    public class JsResult : Java.Lang.Object
    {
        internal bool Done;
        /// <summary>
        /// Confirm and Cancel both just mark the result done in this stub, so the caller cannot
        /// tell which one was chosen, unlike Android, which returns that choice to the page's
        /// script.
        /// </summary>
        public void Confirm() => Done = true;
        public void Cancel() => Done = true;
    }
    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
        public virtual bool ShouldOverrideUrlLoading(WebView view, string url) => false;
    }
    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;
        public virtual void OnProgressChanged(WebView view, int newProgress) { }
    }
    public class WebSettings : Java.Lang.Object
    {
        public enum PluginState { On = 0, OnDemand = 1, Off = 2 }
        public bool JavaScriptEnabled { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public void SetPluginState(PluginState state) { }
    }
    public class WebView : ViewGroup
    {
        WebViewClient client;
        WebChromeClient chrome;
        JsResult alert;
        readonly List<string> history = new List<string>();
        public WebView(Context context) : base(context) { }
        public WebView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public void SetWebViewClient(WebViewClient client) => this.client = client;
        public void SetWebChromeClient(WebChromeClient client) => chrome = client;
        /// <summary>
        /// Nothing is fetched or rendered in this stub: the URL is recorded, and then started,
        /// progress 100 and finished are posted in that order, while Android loads the page and may
        /// report progress in steps or report errors.
        /// </summary>
        public void LoadUrl(string url)
        {
            Url = url; history.Add(url); Host.Loaded.Add(url);
            Host.Ui.Post(_ =>
            {
                client?.OnPageStarted(this, url, null);
                chrome?.OnProgressChanged(this, 100);
                client?.OnPageFinished(this, url);
            }, null);
        }
        public void Reload() { if (Url != null) LoadUrl(Url); }
        public bool CanGoBack() => history.Count > 1;
        /// <summary>
        /// Going back reloads the previous URL through LoadUrl, which records it again in
        /// Host.Loaded and fires the page callbacks once more, whereas Android restores the earlier
        /// entry from its own history.
        /// </summary>
        public void GoBack() { if (CanGoBack()) { history.RemoveAt(history.Count - 1); var u = history[^1]; history.RemoveAt(history.Count - 1); LoadUrl(u); } }
        public void StopLoading() { }
        // Stand-in hook: what a page's JavaScript alert() would raise.
        internal bool JsAlert(string message)
        {
            if (alert?.Done == false) return false;
            alert = new JsResult();
            if (chrome?.OnJsAlert(this, Url, message, alert) == true) return true;
            alert = null;
            return false;
        }
        // A tap on the app's pdf.js viewer page presses its print button, which raises the viewer's print alert.
        public override bool PerformClick() => Url != null && Url.Contains("pdfjs/web/viewer.html") ? JsAlert("PdfViewer_app_scheme:print") : base.PerformClick();
    }
}

namespace Android.Graphics
{
    public sealed class Bitmap : Java.Lang.Object { }
}

namespace Android.Print
{
    public sealed class PrintAttributes : Java.Lang.Object { }
    public sealed class PrintJob : Java.Lang.Object { }
    public enum PrintContentType { Unknown = -1, Document = 0, Photo = 1 }
    public sealed class PageRange : Java.Lang.Object
    {
        public static PageRange AllPages { get; } = new PageRange();
    }
    public sealed class PrintDocumentInfo : Java.Lang.Object
    {
        internal string Name;
        public sealed class Builder : Java.Lang.Object
        {
            readonly PrintDocumentInfo info = new PrintDocumentInfo();
            public Builder(string name) { info.Name = name; }
            /// <summary>
            /// The content type and page count are ignored in this stub, while Android stores them
            /// in the built info.
            /// </summary>
            public Builder SetContentType(PrintContentType type) => this;
            public Builder SetPageCount(int pageCount) => this;
            public PrintDocumentInfo Build() => info;
        }
    }
    public abstract class PrintDocumentAdapter : Java.Lang.Object
    {
        public virtual void OnStart() { }
        public virtual void OnFinish() { }
        public abstract void OnLayout(PrintAttributes oldAttributes, PrintAttributes newAttributes, CancellationSignal cancellationSignal, LayoutResultCallback callback, Bundle extras);
        public abstract void OnWrite(PageRange[] pages, ParcelFileDescriptor destination, CancellationSignal cancellationSignal, WriteResultCallback callback);
        public abstract class LayoutResultCallback : Java.Lang.Object
        {
            public virtual void OnLayoutFinished(PrintDocumentInfo info, bool changed) { }
            public virtual void OnLayoutFailed(string error) { }
            public virtual void OnLayoutCancelled() { }
        }
        public abstract class WriteResultCallback : Java.Lang.Object
        {
            public virtual void OnWriteFinished(PageRange[] pages) { }
            public virtual void OnWriteFailed(string error) { }
            public virtual void OnWriteCancelled() { }
        }
    }
    public sealed class PrintManager : Java.Lang.Object
    {
        sealed class Layout : PrintDocumentAdapter.LayoutResultCallback { public bool Done; public override void OnLayoutFinished(PrintDocumentInfo info, bool changed) => Done = true; }
        sealed class Write : PrintDocumentAdapter.WriteResultCallback { public bool Done; public override void OnWriteFinished(PageRange[] pages) => Done = true; }
        internal PrintManager() { }
        /// <summary>
        /// Print runs the adapter synchronously in this stub (start, layout, write, finish) with
        /// null old attributes and extras, and writes to a file under Host.Dir; Android instead
        /// hands the adapter to the system print dialog and calls it later.
        /// </summary>
        public PrintJob Print(string printJobName, PrintDocumentAdapter documentAdapter, PrintAttributes attributes)
        {
            var signal = new CancellationSignal();
            var layout = new Layout();
            documentAdapter.OnStart();
            documentAdapter.OnLayout(null, attributes ?? new PrintAttributes(), signal, layout, null);
            if (layout.Done)
            {
                var file = System.IO.Path.Combine(Host.Dir("print"), string.Concat((printJobName ?? "job").Split(System.IO.Path.GetInvalidFileNameChars())));
                var write = new Write();
                documentAdapter.OnWrite(new[] { PageRange.AllPages }, new ParcelFileDescriptor(file), signal, write);
                if (write.Done) Host.Printed.Add(file);
            }
            documentAdapter.OnFinish();
            return new PrintJob();
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        readonly string value;
        Uri(string v) { value = v; }
        public static Uri Parse(string uriString) => new Uri(uriString);
        public static Uri FromFile(Java.IO.File file) => new Uri("file://" + file.AbsolutePath);
        public string Scheme => value.Contains(':') ? value.Substring(0, value.IndexOf(':')) : null;
        public override string ToString() => value;
    }
    public class NetworkInfo : Java.Lang.Object
    {
        /// <summary>
        /// Both properties always return true in this stub, whatever the actual network state,
        /// unlike Android, which reports the real connection.
        /// </summary>
        public bool IsConnected => true;
        public bool IsConnectedOrConnecting => true;
    }
    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }
        public NetworkInfo ActiveNetworkInfo => new NetworkInfo();
    }
}

namespace Android.Provider
{
    public sealed class Settings : Java.Lang.Object
    {
        public sealed class Secure : Java.Lang.Object
        {
            public const string AndroidId = "android_id";
            /// <summary>
            /// Only the AndroidId name gives a value in this stub, and it is the same fixed string
            /// every time; other names give null, whereas Android reads the device's own settings.
            /// </summary>
            public static string GetString(ContentResolver resolver, string name) => name == AndroidId ? "5a7e1d0c9b3f4e21" : null;
        }
    }
}
