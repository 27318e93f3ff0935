/*
 * Shows a two-tab pager for a scorekeeper admin: tab 0 lists tournament groups and tab 1 lists
 * venue locations grouped under venue headers. Before the pager is built, and again on every page
 * change, the data for the selected tab is loaded into the fragment's lists. The nested pager
 * adapter then rebuilds its pages from those lists. Tapping a row starts another activity, passing
 * the tournament, the access record and the chosen item as JSON or string extras. The host must
 * set Tourney, Access and SelectedPagerIndex before the view is created, because loading reads
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Util;
using Android.Views;
using Android.Widget;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using Newtonsoft.Json;

namespace PELTAFEN.Android
{
    public class SKAdminGroupsTabsFragment : Fragment
    {
        /// <summary>
        /// Tab strip that is bound to the pager at the end of OnViewCreated, after the adapter
        /// exists.
        /// </summary>
        SlidingTabScrollView mSlidingTabScrollView;
        ViewPager mViewPager;

        /// <summary>
        /// Which tab (0 = groups, 1 = venue locations) decides both the data that is loaded and the
        /// page that is shown first.
        /// </summary>
        public int SelectedPagerIndex { get; set; }
        public TournamentFull Tourney;
        /// <summary>
        /// Its GroupIds, a comma-separated list of Guids, narrows the groups shown; an empty or
        /// null value keeps them all.
        /// </summary>
        public ScoreKeeperAccess Access;
        /// <summary>
        /// Filled by the load callbacks and read by the pager adapter when it builds a page; stays
        /// null until the first successful load.
        /// </summary>
        List<TournamentGroup> groups { get; set; }
        List<TournamentVenueLocations> venueLocs { get; set; }

        /// <summary>
        /// Kept from OnCreateView so the load methods can use its Context for network checks and
        /// dialogs.
        /// </summary>
        LayoutInflater inflate;

        /// <summary>
        /// The host activity, which receives the page index on each page change.
        /// </summary>
        SKAdminGroupsTabsContainer TabsContainer;


        /// <summary>
        /// The cast requires the host activity to be an SKAdminGroupsTabsContainer; any other host
        /// throws InvalidCastException here.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            inflate = inflater;
            TabsContainer = (SKAdminGroupsTabsContainer)Activity;
            return inflater.Inflate(Resource.Layout.sk_admin_groups_tabs, container, false);
        }

        /// <summary>
        /// Loads the current tab's data first, so the adapter's first InstantiateItem calls find a
        /// filled list instead of null.
        /// </summary>
        public override async void OnViewCreated(View view, Bundle savedInstanceState)
        {
            await OnPageSelected();

            mSlidingTabScrollView = view.FindViewById<SlidingTabScrollView>(Resource.Id.sliding_tabs);
            mViewPager = view.FindViewById<ViewPager>(Resource.Id.viewpager);
            mViewPager.Adapter = new SKAdminGroupsPagerAdapter(inflate, this);
            mViewPager.SetCurrentItem(SelectedPagerIndex, false);
            // On a tab change, store the index here and on the host, reload that tab's data, then
            // notify the adapter; because GetItemPosition returns PositionNone, every page is
            // destroyed and rebuilt with the new data.
            mViewPager.PageSelected += async (sender, e) =>
            {
                SelectedPagerIndex = e.Position;
                TabsContainer.PageIndex = e.Position;
                await OnPageSelected();
                mViewPager.Adapter.NotifyDataSetChanged();
            };

            mSlidingTabScrollView.ViewPager = mViewPager;
        }

        /// <summary>
        /// Dispatches on SelectedPagerIndex; any index other than 0 or 1 loads nothing.
        /// </summary>
        public async Task OnPageSelected()
        {
            switch (SelectedPagerIndex)
            {
                case 0:
                    {
                        await ExecuteLoadTournamentGroupsSync();
                    }
                    break;
                case 1:
                    {
                        await ExecuteLoadTournamentVenueLocationsSync();
                    }
                    break;
            }
        }

        /// <summary>
        /// When offline, shows a dialog instead of loading, and only while the activity is alive
        /// and not finishing. Otherwise it hands the tournament to the shared logic layer and
        /// receives the result through a callback.
        /// </summary>
        async Task ExecuteLoadTournamentGroupsSync()
        {
            if (!Util.IsNetworkAvailable(inflate.Context))
            {
                if (Activity != null && !Activity.IsFinishing)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(inflate.Context);
                    AlertDialog alert = builder.Create();
                    alert.SetTitle("Network Unavailable");
                    // Retrying waits 1.5 seconds and calls this same method again, so a failed
                    // check simply shows a new dialog.
                    alert.SetButton2("Try Again", async (e, o) =>
                    {
                        alert.Dismiss();
                        await Task.Delay(TimeSpan.FromMilliseconds(1500));
                        await ExecuteLoadTournamentGroupsSync();
                    });
                    alert.SetButton("Close", (e, o) =>
                    {
                        alert.Dismiss();
                    });
                    alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
                    alert.Show();
                }
            }
            else
            {
                await MainApplication.Current.Manager.Logic.LoadTournamentGroupsDataAsync(Tourney, (obj) =>
                {
                    // When the app-wide state reports no network, a null result keeps the
                    // previously loaded groups; when online, the result replaces them even if it
                    // is null.
                    if (!MainApplication.Current.Manager.AppDetails.IsNetworkAvailable)
                    {
                        if (obj.data != null)
                        {
                            groups = obj.data;
                        }
                    }
                    else {
                        groups = obj.data;
                    }


                    //get the list of groups that pertain to this users permission view
                    if (!string.IsNullOrEmpty(Access.GroupIds))
                    {
                        // Parses each id with Guid.Parse and removes every group whose Id is not
                        // listed, e.g. GroupIds "A,B" with groups A, B, C leaves A and B; an id
                        // that is not a Guid makes Parse throw.
                        var groupIds = Access.GroupIds.Split(',').Select(s => Guid.Parse(s));
                        groups.RemoveAll(x => !groupIds.Contains(x.Id));
                    }
                }, false);
            }
        }

        /// <summary>
        /// Mirrors the group loader, but passes only the tournament's Id and fills venueLocs
        /// without any access filtering.
        /// </summary>
        async Task ExecuteLoadTournamentVenueLocationsSync()
        {
            if (!Util.IsNetworkAvailable(inflate.Context))
            {
                if (Activity != null && !Activity.IsFinishing)
                {
                    AlertDialog.Builder builder = new AlertDialog.Builder(inflate.Context);
                    AlertDialog alert = builder.Create();
                    alert.SetTitle("Network Unavailable");
                    alert.SetButton2("Try Again", async (e, o) =>
                    {
                        alert.Dismiss();
                        await Task.Delay(TimeSpan.FromMilliseconds(1500));
                        await ExecuteLoadTournamentVenueLocationsSync();
                    });
                    alert.SetButton("Close", (e, o) =>
                    {
                        alert.Dismiss();
                    });
                    alert.SetMessage("The PELTAFEN app requires a connection to the internet.");
                    alert.Show();
                }
            }
            else
            {
                await MainApplication.Current.Manager.Logic.LoadTournamentVenueLocationsDataAsync(Tourney.Id, (obj) =>
                {
                    // Offline with a null result keeps the old venue list; otherwise the result is
                    // taken as is.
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
        /// Page positions match tab indices: 0 builds the group list and 1 builds the sectioned
        /// venue-location list, both from the owning fragment's fields.
        /// </summary>
        public class SKAdminGroupsPagerAdapter : PagerAdapter
        {
            private SKAdminGroupsTabsFragment fragment;
            /// <summary>
            /// Tab titles in page order; the constructor always adds two, so Count is 2.
            /// </summary>
            List<string> items = new List<string>();

            public SKAdminGroupsPagerAdapter(LayoutInflater inflate, SKAdminGroupsTabsFragment fragment)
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
            /// InstantiateItem returns the page view itself as its key, so identity comparison is
            /// enough.
            /// </summary>
            public override bool IsViewFromObject(View view, Java.Lang.Object objectValue)
            {
                return view == objectValue;
            }

            /// <summary>
            /// Reports every page as changed so that NotifyDataSetChanged recreates pages rather
            /// than keeping stale lists.
            /// </summary>
            public override int GetItemPosition(Java.Lang.Object @object)
            {
                return PositionNone;
            }

            /// <summary>
            /// Both positions inflate the same layout and its lstGroup list; when the fragment's
            /// list is still null, an empty page is added so the pager still has a view.
            /// </summary>
            public override Java.Lang.Object InstantiateItem(ViewGroup container, int position)
            {
                View viewLoaded = null;

                if (position == 0)
                {
                    viewLoaded = LayoutInflater.From(container.Context).Inflate(Resource.Layout.view_admin_score_groups, container, false);

                    if (fragment.groups != null)
                    {
                        var listView = viewLoaded.FindViewById<ListView>(Resource.Id.lstGroup);
                        {
                            listView.Adapter = new SKAdminGroupsAdapter(container.Context, fragment.groups);

                            // The click reads fragment.groups at click time; the groups adapter
                            // holds the same list instance, so the positions line up.
                            listView.ItemClick += (sender, e) =>
                            {
                                var intent = new Intent(fragment.Activity, typeof(SKAdminGroupTabsContainer));
                                
                                TournamentGroup group = fragment.groups[e.Position];
                                intent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(group));
                                intent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
                                intent.PutExtra("Access", JsonConvert.SerializeObject(fragment.Access));
                                fragment.StartActivity(intent);
                            };
                        }
                    }
                    container.AddView(viewLoaded);
                }

                if (position == 1)
                {
                    viewLoaded = LayoutInflater.From(container.Context).Inflate(Resource.Layout.view_admin_score_groups, container, false);
                    if (fragment.venueLocs != null)
                    {
                        var listView = viewLoaded.FindViewById<ListView>(Resource.Id.lstGroup);
                        {
                            // Each venue becomes a header row followed by its locations, in the
                            // order the venues were loaded.
                            var adapter = new SKAdminTournamentVenueLocsAdapter(container.Context);

                            foreach (var item in fragment.venueLocs)
                            {
                                adapter.AddSection(item.Name, item.Locations);
                            }

                            listView.Adapter = adapter;

                            // Header rows are disabled by the adapter, so clicks reach only
                            // location rows, whose items are wrapped key/value pairs; the Guid key
                            // is sent as the location id.
                            listView.ItemClick += (sender, e) =>
                            {
                                var intent = new Intent(fragment.Activity, typeof(SKAdminScores));
                                var item = (Helpers.Converters.JavaObjectWrapper<KeyValuePair<Guid, string>>)listView.GetItemAtPosition(e.Position);
                                KeyValuePair<Guid, string> venueLoc = item.Obj;
                                intent.PutExtra("Tourney", JsonConvert.SerializeObject(fragment.Tourney));
                                intent.PutExtra("TourneyVenueLocId", venueLoc.Key.ToString());
                                intent.PutExtra("Access", JsonConvert.SerializeObject(fragment.Access));
                                fragment.StartActivity(intent);
                            };
                        }
                    }
                    container.AddView(viewLoaded);
                }
                return viewLoaded;
            }

            /// <summary>
            /// Returns the title for a tab index; an index outside 0..1 throws.
            /// </summary>
            public string GetHeaderTitle(int position)
            {
                return items[position];
            }

            /// <summary>
            /// Removes the view that InstantiateItem added; together with PositionNone, this is how
            /// pages are rebuilt.
            /// </summary>
            public override void DestroyItem(ViewGroup container, int position, Java.Lang.Object objectValue)
            {
                container.RemoveView((View)objectValue);
            }
        }
    }

    #region Admin Score Groups Adapter 

    /// <summary>
    /// Simple list of group names that shares the list passed in rather than copying it.
    /// </summary>
    public class SKAdminGroupsAdapter : BaseAdapter<TournamentGroup>
    {
        List<TournamentGroup> items;
        Context context;

        public SKAdminGroupsAdapter(Context ctx, List<TournamentGroup> items)
            : base()
        {
            context = ctx;
            this.items = items;
        }

        /// <summary>
        /// Uses the row index as the id, since groups carry no numeric id here.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override TournamentGroup this[int position]
        {
            get
            {
                return items[position];
            }
        }
        public override int Count
        {
            get
            {
                // A null list shows as an empty list instead of throwing.
                if (items != null)
                {
                    return items.Count;
                }
                return 0;
            }
        }

        /// <summary>
        /// Uses the platform's one-line item layout, with the text forced to black.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = items[position];
            View view = convertView; // re-use an existing view, if one is available
            if (view == null) // otherwise create a new one
                view = LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem1, null);

            TextView nameTv = view.FindViewById<TextView>(global::Android.Resource.Id.Text1);
            nameTv.Text = item.Name;
            nameTv.SetTextColor(global::Android.Graphics.Color.Black);

            return view;
        }
    }
    #endregion

    #region Admin Score Tournament Venue Locs 

    /// <summary>
    /// Flattens venues into one row list mixing ListViewHeader objects and location pairs;
    /// sectionHeader records which row indices are headers so the view type, enabled state and item
    /// wrapper can be chosen per row.
    /// </summary>
    public class SKAdminTournamentVenueLocsAdapter : BaseAdapter
    {
        Context context;
        private readonly IList<object> rows = new List<object>();
        private List<int> sectionHeader = new List<int>();
        public SKAdminTournamentVenueLocsAdapter(Context ctx)
        {
            context = ctx;
        }

        /// <summary>
        /// Call once per venue; rows keep call order. E.g. a first venue with 2 locations gives
        /// header 0 and rows 1–2, and the next header lands at index 3.
        /// </summary>
        public void AddSection(string venueName, List<KeyValuePair<Guid, string>> venueLocations)
        {
            // SectionIndex is read before the Add, so it equals the header's own row index.
            this.rows.Add(new Helpers.Models.ListViewHeader { Name = venueName, SectionIndex = rows.Count });
            sectionHeader.Add(rows.Count - 1);

            // Locations within a venue are sorted by their display name, the pair's Value.
            foreach (var o in venueLocations.OrderBy(o => o.Value))
            {
                this.rows.Add(o);
            }
        }

        /// <summary>
        /// Types returned are 1 and 2; a count of 3 keeps both inside the range 0..count-1 that
        /// ListView requires.
        /// </summary>
        public override int ViewTypeCount
        {
            get { return 3; }
        }

        /// <summary>
        /// Headers are type 1 and all other rows are type 2; Contains is a linear scan of the
        /// header indices.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (sectionHeader.Contains(position))
            {
                return 1;
            }
            return 2;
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
        /// Disabling header rows keeps ListView from raising item clicks on them.
        /// </summary>
        public override bool IsEnabled(int position)
        {
            if (sectionHeader.Contains(position))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Wraps the row in a Java object for ListView's API, using the same header test, so
        /// callers can cast by row kind.
        /// </summary>
        public override Java.Lang.Object GetItem(int position)
        {
            switch (GetItemViewType(position))
            {
                case 1:
                    {
                        return new Helpers.Converters.JavaObjectWrapper<Helpers.Models.ListViewHeader>()
                        {
                            Obj = (Helpers.Models.ListViewHeader)rows[position]
                        };
                    }

                case 2:
                    {
                        return new Helpers.Converters.JavaObjectWrapper<KeyValuePair<Guid, string>>()
                        {
                            Obj = (KeyValuePair<Guid, string>)rows[position]
                        };

                    }

                default:
                    return null;
            }
        }

        /// <summary>
        /// ListView recycles views per view type, so a reused convertView already holds the layout
        /// and holder for this row's type.
        /// </summary>
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder holder = null;
            var type = GetItemViewType(position);

            if (convertView == null)
            {
                holder = new ViewHolder();
                switch (type)
                {
                    case 1:
                        convertView = LayoutInflater.From(context).Inflate(Resource.Layout.list_header, null);
                        holder.name = convertView.FindViewById<TextView>(Resource.Id.title);

                        break;

                    case 2:
                        convertView = LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem1, null);
                        holder.name = convertView.FindViewById<TextView>(global::Android.Resource.Id.Text1);
                        break;
                }
                convertView.Tag = holder;
            }
            else
            {
                holder = (ViewHolder)convertView.Tag;
            }

            // The text comes from the row's runtime type; headers show the venue name and
            // locations show their Value.
            object rowObj = rows[position];
            if (rowObj is Helpers.Models.ListViewHeader)
            {
                holder.name.Text = ((Helpers.Models.ListViewHeader)rowObj).Name;
            }
            else
            {
                KeyValuePair<Guid, string> venueLoc = (KeyValuePair<Guid, string>)rowObj;
                holder.name.Text = venueLoc.Value;
            }

            return convertView;
        }
        /// <summary>
        /// Derives from Java.Lang.Object so it can be stored in View.Tag.
        /// </summary>
        class ViewHolder : Java.Lang.Object
        {
            public TextView name { get; set; }
        }


    }

    #endregion



}
