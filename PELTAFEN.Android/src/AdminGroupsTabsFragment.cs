/*
 * Shows an administrator's view of one tournament as two swipeable tabs, groups and venue
 * locations, and opens a detail screen when an entry is tapped. The fragment loads the selected
 * tab's list into its own fields before the pager adapter builds that tab. Each tab change reloads
 * the data and makes the adapter rebuild every page. A flat list adapter mixes venue header rows
 * with location rows and tracks the headers by their positions. A score-keeper activity restores
 * the tournament and access data from JSON, passes them to its own tab fragment and sends them
 * back to the parent screen on up navigation.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Android.Helpers.Converters;
using Android.App;
using PELTAFEN.Shared.DataObjects;
using Android.Support.V4.View;
using PELTAFEN.Shared.DataObjects.DocDb;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using Android.Support.V7.App;
using PELTAFEN.Android.Helpers.Models;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using AlertDialog = Android.App.AlertDialog;

namespace PELTAFEN.Android
{
    /// <summary>
    /// Hosts the tab pager. The hosting activity must be an AdminGroupsTabsContainer, because
    /// OnCreateView casts Activity to that type.
    /// </summary>
    public class AdminGroupsTabsFragment: global::Android.App.Fragment
    {
        private SlidingTabScrollView mSlidingTabScrollView;
        private ViewPager mViewPager;
        /// <summary>
        /// Zero selects the groups tab and one selects the venue locations tab; any other value
        /// loads nothing. Setting it before the view is created makes the pager open on that tab.
        /// </summary>
        public int SelectedPagerIndex { get; set; }

        /// <summary>
        /// Receives the page index on every tab change, so the host activity always knows the
        /// current tab.
        /// </summary>
        private AdminGroupsTabsContainer TabsContainer;
        public TournamentFull Tourney;
        private LayoutInflater inflate;

        /// <summary>
        /// Filled by the load callbacks and read by the pager adapter. It stays null until a load
        /// delivers data, and while it is null the groups page shows an empty list.
        /// </summary>
        private List<TournamentGroup> groups { get; set; }
        /// <summary>
        /// Same role as groups, for the venue locations tab: set by the venue load callback and
        /// read when page 1 is built.
        /// </summary>
        private List<TournamentVenueLocations> venueLocs { get; set; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The stored inflater's Context is later used for the network check and for building
            // the retry dialogs.
            inflate = inflater;
            TabsContainer = (AdminGroupsTabsContainer)Activity;

            return inflater.Inflate(
                Resource.Layout.AdminGroupsTabsLayout, container, false);
        }

        /// <summary>
        /// Loads the current tab's data before creating the adapter, so the first page is built
        /// with that data already in place. This is async void, so no caller awaits it or sees its
        /// exceptions.
        /// </summary>
        public async override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            await OnPageSelected();

            mSlidingTabScrollView = view.FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs);
            mViewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            mViewPager.Adapter = new AdminGroupsPagerAdapter(inflate, this);
            // Passing false jumps straight to the chosen tab without the scroll animation.
            mViewPager.SetCurrentItem(SelectedPagerIndex, false);

            // Both indexes are updated before loading, because OnPageSelected reads
            // SelectedPagerIndex to decide which list to fetch.
            mViewPager.PageSelected += async (sender, e) =>
            {
                SelectedPagerIndex = e.Position;
                TabsContainer.PageIndex = e.Position;
                await OnPageSelected();
                //refresh
                mViewPager.Adapter.NotifyDataSetChanged();
            };

            mSlidingTabScrollView.ViewPager = mViewPager;
        }

        /// <summary>
        /// Dispatches the load for the tab at SelectedPagerIndex. On index 1 only the venue
        /// locations are refreshed, and the groups list keeps its last value.
        /// </summary>
        public async Task OnPageSelected()
        {
            switch (SelectedPagerIndex)
            {
                case 0:
                    await ExecuteLoadTournamentGroupsSync();
                    break;
                case 1:
                    await ExecuteLoadTournamentVenueLocationsSync();
                    break;
            }
        }

        /// <summary>
        /// Without a connection, this shows a retry dialog instead of loading. The dialog is shown
        /// only while the activity exists and is not finishing.
        /// </summary>
        private async Task ExecuteLoadTournamentGroupsSync()
        {
            if (!Util.IsNetworkAvailable(inflate.Context))
            {
                if (this.Activity != null && !this.Activity.IsFinishing)
                {
                    var alert = new AlertDialog.Builder(inflate.Context).Create();
                    alert.SetTitle("Network Unavailable");
                    // Try Again waits 1.5 seconds, runs this same method again, then refreshes the
                    // pager so the page is rebuilt from the new list. If the connection is still
                    // missing, the dialog appears again.
                    alert.SetButton2("Try Again", async (e, o) => {
                        alert.Dismiss();
                        await Task.Delay(TimeSpan.FromMilliseconds(1500));
                        await ExecuteLoadTournamentGroupsSync();
                        mViewPager.Adapter.NotifyDataSetChanged();
                    });
                    alert.SetButton("Close", (e, o) => {
                        alert.Dismiss();
                    });
                    alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
                    alert.Show();
                }
        
            }
            else if (Tourney != null)
            {
                //download
                await MainApplication.Current.Manager.Logic.LoadTournamentGroupsDataAsync(Tourney, (obj) =>
                {
                    // When the app reports no network, a null result is ignored and the previously
                    // loaded groups stay on screen. When the network is available, the result
                    // replaces the list even if it is null.
                    if (!MainApplication.Current.Manager.AppDetails.IsNetworkAvailable)
                    {
                        if (obj.data != null)
                        {
                            groups = obj.data;
                        }
                    }
                    else
                    {
                        groups = obj.data;
                    }

                }, false);        
            }
        }

        /// <summary>
        /// Follows the same flow as the groups load, but fetches the venue locations for
        /// Tourney.Id.
        /// </summary>
        private async Task ExecuteLoadTournamentVenueLocationsSync()
        {
            if (!Util.IsNetworkAvailable(inflate.Context))
            {
                if (this.Activity != null && !this.Activity.IsFinishing)
                {
                    var alert = new AlertDialog.Builder(inflate.Context).Create();
                    alert.SetTitle("Network Unavailable");
                    // Retries this venue load after the same 1.5 second pause, then rebuilds the
                    // pages.
                    alert.SetButton2("Try Again", async (e, o) => {
                        alert.Dismiss();
                        await Task.Delay(TimeSpan.FromMilliseconds(1500));
                        await ExecuteLoadTournamentVenueLocationsSync();
                        mViewPager.Adapter.NotifyDataSetChanged();
                    });
                    alert.SetButton("Close", (e, o) => {
                        alert.Dismiss();
                    });
                    alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
                    alert.Show();
                }

            }
            else if (Tourney != null)
            {
                //download
                await MainApplication.Current.Manager.Logic.LoadTournamentVenueLocationsDataAsync(Tourney.Id, (obj) =>
                {
                    // Same rule as the groups callback: a null result only replaces the list while
                    // the network is reported available.
                    if (!MainApplication.Current.Manager.AppDetails.IsNetworkAvailable)
                    {
                        if (obj.data != null)
                        {
                            venueLocs = obj.data;
                        }
                    }
                    else
                    {
                        venueLocs = obj.data;
                    }

                }, false);
            }
        }

        public override void OnViewStateRestored(Bundle savedInstanceState)
        {
            base.OnViewStateRestored(savedInstanceState);
        }

        /// <summary>
        /// Builds the two tab pages directly from the outer fragment's lists; the adapter holds no
        /// data of its own apart from the tab titles.
        /// </summary>
        public class AdminGroupsPagerAdapter : PagerAdapter
        {
            private AdminGroupsTabsFragment fragment;
            /// <summary>
            /// Tab titles in page order. Indexes 0 and 1 match the cases in OnPageSelected.
            /// </summary>
            private List<string> items = new List<string>();

            public AdminGroupsPagerAdapter(LayoutInflater inflate, AdminGroupsTabsFragment fragment)
            {
                this.fragment = fragment;
                items.Add("Groups");
                items.Add("Venue Locations");
            }
            public override int Count
            {
                get
                {
                    if (items != null)
                    {
                        return items.Count;
                    }

                    return 0;
                }
            }

            /// <summary>
            /// Each page object is the page's view itself, as returned by InstantiateItem.
            /// </summary>
            public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
            {
                return view == objectValue;
            }

            /// <summary>
            /// Returning PositionNone makes every NotifyDataSetChanged destroy and recreate all
            /// pages. This is how freshly loaded lists reach the screen.
            /// </summary>
            public override int GetItemPosition(Java.Lang.Object @object)
            {
                return PositionNone;
            }

            /// <summary>
            /// Both pages inflate the same list layout. If the matching list is still null, the
            /// page is added empty with no click handler. Any position other than 0 or 1 returns
            /// null.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                View view = null;

                if (position == 0)
                {
                    view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.AdminGroupsTabsGroupContentLayout, container, false);

                    if (fragment.groups != null)
                    {
                        var listView = view.FindViewById<ListView>(Resource.Id.list_view);
                        listView.Adapter = new AdminGroupsAdapter(container.Context, fragment.groups);

                        // The tapped group and the tournament are passed as JSON strings, since
                        // intent extras carry simple values. The click position indexes
                        // fragment.groups directly because the adapter shows that list in its
                        // original order.
                        listView.ItemClick += (sender, e) =>
                        {
                            Intent detailsIntent = new Intent(fragment.Activity, typeof(AdminGroupTabsContainer));
                            var row = fragment.groups[e.Position];
                            detailsIntent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(row));
                            detailsIntent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));

                            fragment.StartActivity(detailsIntent);
                        };

                    }
                    container.AddView(view);
                }

                if (position == 1)
                {
                    view = LayoutInflater.From(container.Context).Inflate(Resource.Layout.AdminGroupsTabsGroupContentLayout, container, false);

                    if (fragment.venueLocs != null)
                    {
                        var listView = view.FindViewById<ListView>(Resource.Id.list_view);
                        var listAdapter = new AdminTournamentVenueLocsAdapter(container.Context);

                        // Venues are added in name order, each as a header row followed by its
                        // locations.
                        foreach (var o in fragment.venueLocs.OrderBy(o => o.Name))
                        {
                            listAdapter.AddSection(o.Name, o.Locations);
                        }

                        listView.Adapter = listAdapter;

                        listView.ItemClick += (sender, e) =>
                        {
                            Intent detailsIntent = new Intent(fragment.Activity, typeof(AdminScores));
                            // Headers are disabled in the adapter, so taps reach only location
                            // rows, whose item is a wrapped id-and-name pair. Only the Guid key is
                            // passed on, as a string.
                            var item = (JavaObjectWrapper<KeyValuePair<Guid, string>>)listView.GetItemAtPosition(e.Position);

                            detailsIntent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
                            detailsIntent.PutExtra("TourneyVenueLocId", item.Obj.Key.ToString());

                            fragment.StartActivity(detailsIntent);
                        };
                    }
                    container.AddView(view);
                }

                return view;
            }

            /// <summary>
            /// Returns the title for a tab. The position must be 0 or 1, otherwise the list index
            /// throws.
            /// </summary>
            public string GetHeaderTitle(int position)
            {
                return items[position];
            }

            /// <summary>
            /// Removes the page view that InstantiateItem added to the container.
            /// </summary>
            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                container.RemoveView((View)objectValue);
            }
        }
    }

    /// <summary>
    /// Shows group names as one-line rows in list order. A null list gives a count of zero, so no
    /// rows are requested.
    /// </summary>
    public class AdminGroupsAdapter : BaseAdapter<TournamentGroup>
    {

        List<TournamentGroup> items;
        Context context;
        public AdminGroupsAdapter(Context ctx, List<TournamentGroup> items)
        {
            this.context = ctx;
            this.items = items;
        }
        /// <summary>
        /// The row position serves as the id, since the groups have no numeric key here.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override TournamentGroup this[int position]
        {
            get { return items[position]; }
        }
        public override int Count
        {
            get
            {
                if (items != null)
                {
                    return items.Count;
                }

                return 0;
            }
        }
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            TournamentGroup item = items[position];
            View view = convertView;

            // A recycled row view is reused as it is; a new one is inflated only when none is
            // offered.
            if (view == null)
            {
                view = LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem1, null);
            }

            var txt = view.FindViewById<TextView>(global::Android.Resource.Id.Text1);
            txt.Text = item.Name;
            txt.SetTextColor(global::Android.Graphics.Color.Black);

            return view;
        }
    }

    /// <summary>
    /// Flattens venues and their locations into one row list, where each header is followed by that
    /// venue's locations.
    /// </summary>
    public class AdminTournamentVenueLocsAdapter : BaseAdapter
    {
        Context context;
        /// <summary>
        /// Holds ListViewHeader objects and id/name pairs side by side, so every reader checks or
        /// switches on the type before casting.
        /// </summary>
        readonly IList<Object> rows = new List<Object>();
        /// <summary>
        /// Positions within rows that hold headers. GetItemViewType and IsEnabled look these up.
        /// </summary>
        List<int> sectionHeader = new List<int>();

        public AdminTournamentVenueLocsAdapter(Context ctx)
        {
            this.context = ctx;
        }

        public void AddSection(String venueName, List<KeyValuePair<Guid, String>> venueLocations)
        {
            // The header's SectionIndex is taken before the header is added, so it equals the
            // header's own position. For example, a first venue with two locations fills positions
            // 0 to 2, and the next venue's header lands at 3.
            rows.Add(new ListViewHeader { Name = venueName, SectionIndex = rows.Count });
            sectionHeader.Add(rows.Count - 1);

            // Locations are sorted by their name within each venue.
            foreach (var o in venueLocations.OrderBy(o => o.Value))
            {
                rows.Add(o);
            }
        }

        /// <summary>
        /// ListView expects view type ids below this count. The ids used are 1 and 2, so a count of
        /// 3 covers both while 0 goes unused.
        /// </summary>
        public override int ViewTypeCount
        {
            get { return 3; }
        }

        /// <summary>
        /// A position found among the header positions is a section header; every other position is
        /// a location row.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (sectionHeader.Contains(position))
            {
                return 1;//Section
            }

            return 2;//Row
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get { return rows.Count; }
        }

        /// <summary>
        /// Header rows are not clickable, which keeps the item-click cast in the pager adapter
        /// limited to location rows.
        /// </summary>
        public override bool IsEnabled(int position)
        {
            return !sectionHeader.Contains(position);
        }

        /// <summary>
        /// Wraps the row in a Java object because the Android adapter must return Java.Lang.Object.
        /// Callers cast to the wrapper whose type matches the row's kind.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            switch (GetItemViewType(position))
            {
                case 1:
                    return new JavaObjectWrapper<ListViewHeader>
                    {
                        Obj = (ListViewHeader)rows[position]
                    };
                case 2:
                    return new JavaObjectWrapper<KeyValuePair<Guid, String>>
                    {
                        Obj = (KeyValuePair<Guid, String>)rows[position]
                    };
            }

            return null;
        }

        /// <summary>
        /// ListView only offers a recycled view of the same view type, so the holder's TextView
        /// always fits the kind of row being drawn.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder = null;
            var viewType = GetItemViewType(position);

            if (convertView == null)
            {
                holder = new ViewHolder();

                switch (viewType)
                {
                    case 1:
                        //Section
                        convertView = LayoutInflater.From(context).Inflate(Resource.Layout.RegularSectionLayout, null);
                        holder.name= convertView.FindViewById<TextView>(Resource.Id.vpp_header_title_field);
                        break;
                    case 2:
                        //Row
                        convertView = LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem1, null);
                        holder.name = convertView.FindViewById<TextView>(global::Android.Resource.Id.Text1);
                        break;
                }

                // Storing the holder on the view lets recycled views skip the FindViewById lookup.
                convertView.Tag = holder;
            }
            else
            {
                holder = convertView.Tag as ViewHolder;
            }

            var rowObj = rows[position];

            if (rowObj is ListViewHeader)
            {
                var header = (ListViewHeader)rowObj;
                holder.name.Text = header.Name;
            }
            else
            {
                var venueLoc = (KeyValuePair<Guid, String>)rowObj;
                holder.name.Text = venueLoc.Value;
            }

            return convertView;
        }

        private class ViewHolder : Java.Lang.Object
        {
            public TextView name { get; set; }
        }
    }

    /// <summary>
    /// Score-keeper counterpart of the admin tab host. It is locked to portrait, and its up
    /// navigation returns to SKAdminTournament.
    /// </summary>
    [Activity(Label = "SKAdminGroupsTabsContainer"
        , ScreenOrientation = ScreenOrientation.Portrait
        , Theme = "@style/SubTheme"
        , ParentActivity = typeof(SKAdminTournament)
    )]
    public class SKAdminGroupsTabsContainer : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        private TournamentFull selectedTournament;
        private ScoreKeeperAccess Access;
        public int PageIndex;

        private SKAdminGroupsTabsContainer instance;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            instance = this;
            SetContentView(Resource.Layout.SKAdminGroupsTabsLayout);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar_sk_admin_group_tabs);
            SetSupportActionBar(mToolbar);

            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Edit Scores By:";

            // Saved state takes precedence over the launching intent. Both hold the tournament and
            // access data as JSON strings under the same keys.
            if (savedInstanceState != null)
            {
                selectedTournament = JsonConvert.DeserializeObject<TournamentFull>(savedInstanceState.GetString("Tourney"));
                Access = JsonConvert.DeserializeObject<ScoreKeeperAccess>(savedInstanceState.GetString("Access"));
            }
            else
            {
                selectedTournament = JsonConvert.DeserializeObject<TournamentFull>(this.Intent.GetStringExtra("Tourney"));
                Access = JsonConvert.DeserializeObject<ScoreKeeperAccess>(this.Intent.GetStringExtra("Access"));
            }

            var tx = this.FragmentManager.BeginTransaction();
            var fragment = new SKAdminGroupsTabsFragment();

            // A missing or non-numeric index is ignored, and the fragment keeps its default tab.
            try
            {
                var s = this.Intent.GetStringExtra("SKGroupsPagerIndex");
                if (!String.IsNullOrEmpty(s))
                {
                    fragment.SelectedPagerIndex = int.Parse(s);
                }
            }catch { }

            // The data is assigned before the transaction is committed, so the fragment has it
            // when it is created.
            fragment.Tourney = selectedTournament;
            fragment.Access = Access;
            tx.Replace(Resource.Id.admin_group_tabs_container, fragment);
            // When the activity is being recreated, the commit tolerates state loss instead of
            // throwing if the state has already been saved.
            if (savedInstanceState == null)
            {
                tx.Commit();
            }
            else
            {
                tx.CommitAllowingStateLoss();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {

            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    //Android has an issue with navigating using the parent activity and retaining the bundle data
                    //and that issue is highlighted when wanting to navigate back via the action bar item.
                    //To circumvent this we'll post the data back to the parent intent and navigate there.
                    var upIntent = this.ParentActivityIntent;
                    upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(selectedTournament));
                    upIntent.PutExtra("Access", JsonConvert.SerializeObject(Access));
                    // ClearTop removes the activities above the parent in the task, so navigation
                    // returns to the parent rather than stacking a new copy of it.
                    upIntent.SetFlags(ActivityFlags.ClearTop);
                    this.NavigateUpTo(upIntent);
                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
