/*
 * Draws a horizontally scrolling row of text tabs for a ViewPager, one tab per page, and moves the
 * pager to a page when its tab is tapped. Assigning ViewPager clears the strip and hooks
 * PageSelected. PopulateTabStrip then runs at once and on every page change, and rebuilds only
 * when the pager's adapter differs from the one it last drew.
 */
using Android.Content;
using Android.Support.V4.View;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace PELTAFEN.Android
{
    public class SlidingTabScrollView : HorizontalScrollView
    {
        /// <summary>
        /// The single child of the scroll view; every tab is added here.
        /// </summary>
        private LinearLayout mTabStrip;
        private ViewPager mViewPager;
        /// <summary>
        /// The adapter the strip was last built from. It is set to null whenever a new pager is
        /// assigned, so the next populate always rebuilds.
        /// </summary>
        private PagerAdapter mAdapter;

        public SlidingTabScrollView(Context context) : this(context, null) { }

        public SlidingTabScrollView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            mTabStrip = new LinearLayout(context);
            AddView(mTabStrip);
        }

        public ViewPager ViewPager
        {
            get { return mViewPager; }
            set
            {
                mViewPager = value;
                mAdapter = null;
                mTabStrip.RemoveAllViews();
                if (value != null)
                {
                    // The strip is rechecked on every page change, so a replaced adapter is picked
                    // up the next time the user switches pages.
                    value.PageSelected += (sender, e) => PopulateTabStrip();
                    PopulateTabStrip();
                }
            }
        }

        // The pager adapters share no type; each has a public GetHeaderTitle(int).
        // The strip is rebuilt whenever the pager's adapter has been replaced.
        private void PopulateTabStrip()
        {
            var adapter = mViewPager.Adapter;
            if (adapter == mAdapter)
                return;
            mAdapter = adapter;
            mTabStrip.RemoveAllViews();
            if (adapter == null)
                return;

            var getHeaderTitle = adapter.GetType().GetMethod("GetHeaderTitle", new[] { typeof(int) });
            for (int i = 0; i < adapter.Count; i++)
            {
                // A per-iteration copy of i, so each tab's click handler moves to its own page
                // rather than to the loop's final count.
                var index = i;
                var tab = new TextView(Context);
                tab.Gravity = GravityFlags.Center;
                // If the adapter has no GetHeaderTitle(int), each tab gets an empty title but
                // still switches pages.
                tab.Text = getHeaderTitle == null ? "" : (string)getHeaderTitle.Invoke(adapter, new object[] { i });
                tab.Click += (sender, e) => mViewPager.CurrentItem = index;
                mTabStrip.AddView(tab);
            }
        }
    }
}
