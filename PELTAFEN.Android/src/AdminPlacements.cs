/*
 * Lists a placement group's placements under section headings and opens the override screen for
 * the one tapped. OnCreate reads the tournament and group from intent extras and splits the
 * placements by type into individual pool and group lists. It adds each non-empty list to
 * PlacementsAdapter as a headed section. The adapter flattens headers and placements into one row
 * list and records which row indices are headers; that record drives view types, click enabling
 * and item wrapping. Tapping a row forwards this activity's extras, plus the chosen placement and
 * the tournament, to AdminPlacementOverride.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database.Sqlite;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Util;
using AndroidHUD;
using Android.Support.V7.App;
using Android.Webkit;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Microsoft.AppCenter.Analytics;
using Xamarin.Auth;
using Microsoft.AppCenter.Crashes;
using PELTAFEN.Android.Helpers.Models;
using PELTAFEN.Android.Helpers.Converters;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using System.Net.Http;
using PELTAFEN.Service;

namespace PELTAFEN.Android
{
    [Activity(Label = "Placement", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(AdminPlacementGroups))]
    public class AdminPlacements : AppCompatActivity
    {
        private Tournament Tourney;

        private global::Android.Support.V7.Widget.Toolbar mToolbar;
        private ListView groupsList;
        public PlacementGroup PlacementGroup { get; set; }

        public static AdminPlacements instance;

        PlacementsAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            instance = this;

            SetContentView(Resource.Layout.ListViewPlacementsNonDraggable);
            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.my_toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Placements Override";

            // Both extras come from the launching intent; PlacementGroup is iterated below, so it
            // must be present.
            Tourney = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            PlacementGroup = JsonConvert.DeserializeObject<PlacementGroup>(Intent.GetStringExtra("PlacementGroup"));

            adapter = new PlacementsAdapter(this);
            groupsList = FindViewById<ListView>(Resource.Id.groupList);
            groupsList.Adapter = adapter;

            // Empties the adapter before sections are added, so rows and header indices start from
            // zero.
            adapter.Clear();

            int groupPlacements = 0;
            int individualPlacements = 0;


            List<Placement> individualPlacementsList = new List<Placement>();
            List<Placement> groupPlacementsList = new List<Placement>();

            // Placements with a type other than "i" or "g" fall into neither list and are not
            // shown.
            foreach (Placement placement in PlacementGroup.Placements)
            {
                if(placement.Type == "i")
                {
                    individualPlacements++;
                    individualPlacementsList.Add(placement);
                }

                if (placement.Type == "g")
                {
                    groupPlacements++;
                    groupPlacementsList.Add(placement);
                }
            }

            // Empty sections get no header; when both exist, individual pool placements come
            // before group placements.
            if(individualPlacementsList.Count > 0)
            {
                adapter.AddSection("Individual Pool Placements", individualPlacementsList);
            }

            if (groupPlacementsList.Count > 0)
            {
                adapter.AddSection("Group Placements", groupPlacementsList);
            }

            // Tells the ListView that the row list changed once both sections are added.
            RunOnUiThread(() =>
            {
                adapter.NotifyDataSetChanged();
            });

            groupsList.ItemClick += (sender, e) =>
            {
                global::Android.Content.Intent intent = new Intent(this, typeof(AdminPlacementOverride));

                // GetItemAtPosition returns the adapter's wrapper; the cast to a Placement wrapper
                // holds because header rows are disabled and cannot be clicked.
                Placement placement = ((JavaObjectWrapper<Placement>)groupsList.GetItemAtPosition(e.Position)).Obj;

                // Copying this intent's extras first carries PlacementGroup on to the override
                // screen, which hands it back on Up navigation; Placement and Tourney are then set
                // explicitly.
                intent.PutExtras(Intent);
                intent.PutExtra("Placement", JsonConvert.SerializeObject(placement));
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(Tourney));
                this.StartActivity(intent);
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    {

                        // Up goes to AdminPlacementGroups with this activity's extras copied
                        // across; ClearTop removes activities above an existing parent instance.
                        Intent upIntent = this.ParentActivityIntent;
                        upIntent.PutExtras(Intent);
                        upIntent.SetFlags(ActivityFlags.ClearTop);
                        NavigateUpTo(upIntent);

                        return true;
                    }
                default:
                    return base.OnOptionsItemSelected(item);
            }
        }

        /// <summary>
        /// A flat sectioned adapter: rows mixes ListViewHeader and Placement objects in display
        /// order, and sectionHeader lists the row indices that are headers. For an individual
        /// section of two placements followed by a group section of one, rows is [header, p, p,
        /// header, p] and sectionHeader is [0, 3].
        /// </summary>
        public class PlacementsAdapter : BaseAdapter
        {
            /// <summary>
            /// Caches a row's single TextView in the view's Tag, so recycled rows skip
            /// FindViewById.
            /// </summary>
            class ViewHolder : Java.Lang.Object
            {
                public TextView name { get; set; }

            }

            /// <summary>
            /// The view type values must stay between 0 and ViewTypeCount - 1, because ListView
            /// uses them to sort views for recycling.
            /// </summary>
            const int TypeSectionHeader = 1;
            const int TypeSectionBody = 0;
            private global::Android.Views.LayoutInflater mInflater;
            private readonly IList<object> rows = new List<object>();
            private List<int> sectionHeader = new List<int>();

            public PlacementsAdapter(Activity context)
            {
                mInflater = (global::Android.Views.LayoutInflater)context.GetSystemService(Activity.LayoutInflaterService);
            }

            public void Clear()
            {
                rows.Clear();
                sectionHeader.Clear();
            }

            /// <summary>
            /// SectionIndex is set to rows.Count before the header is added, so it equals the
            /// header's own row index, the same value stored in sectionHeader.
            /// </summary>
            public void AddSection(string section, List<Placement> placements)
            {
                ListViewHeader headerView = new ListViewHeader()
                {
                    Name = section,
                    SectionIndex = this.rows.Count
                };

                rows.Add(headerView);


                sectionHeader.Add(rows.Count - 1);

                foreach (Placement placement in placements)
                {
                    rows.Add(placement);
                }
            }

            /// <summary>
            /// Two types let ListView recycle header and body views separately, so GetView receives
            /// a convertView of the row's own layout.
            /// </summary>
            public override int ViewTypeCount
            {
                get { return 2; }
            }

            /// <summary>
            /// With sectionHeader [0, 3], position 3 is a header and position 4 is a body row.
            /// </summary>
            public override int GetItemViewType(int position)
            {
                if (!sectionHeader.Contains(position))
                    return TypeSectionBody;

                return TypeSectionHeader;
            }

            public override long GetItemId(int position)
            {
                return position;
            }


            public override int Count
            {
                get
                {
                    return rows.Count;
                }
            }

            /// <summary>
            /// Returning false makes ListView ask IsEnabled for each row, which disables the header
            /// rows.
            /// </summary>
            public override bool AreAllItemsEnabled()
            {
                return false;
            }

            public override bool IsEnabled(int position)
            {
                return !sectionHeader.Contains(position);
            }

            /// <summary>
            /// Rows are wrapped because GetItem must return a Java object; callers unwrap Obj by
            /// casting to the matching wrapper type.
            /// </summary>
            public override Java.Lang.Object GetItem(int position)
            {
                switch (GetItemViewType(position))
                {
                    case TypeSectionBody:
                        return new JavaObjectWrapper<Placement>
                        {
                            Obj = (Placement)rows[position]
                        };
                    case TypeSectionHeader:
                        return new JavaObjectWrapper<ListViewHeader>
                        {
                            Obj = (ListViewHeader)rows[position]
                        };

                    default:
                        return null;
                }

            }

            /// <summary>
            /// New views are inflated for their type and their TextView is cached in a holder;
            /// reused views take the holder from Tag.
            /// </summary>
            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                ViewHolder holder = null;

                int type = GetItemViewType(position);
                if (convertView == null)
                {
                    holder = new ViewHolder();
                    switch (type)
                    {
                        case TypeSectionBody:
                            convertView = mInflater.Inflate(global::Android.Resource.Layout.SimpleListItem1, null);
                            holder.name = (TextView)convertView.FindViewById(global::Android.Resource.Id.Text1);
                            break;
                        case TypeSectionHeader:
                            convertView = mInflater.Inflate(Resource.Layout.ListViewHeader, null);
                            holder.name = (TextView)convertView.FindViewById(Resource.Id.header_label);
                            break;
                    }
                    convertView.Tag = holder;
                }
                else
                {
                    holder = (ViewHolder)convertView.Tag;
                }

                object rowItem = rows[position];

                // Header rows show only their name.
                if (rowItem is ListViewHeader)
                {
                    holder.name.Text = ((ListViewHeader)rowItem).Name;
                }
                else
                {
                    Placement placement = ((Placement)rowItem);

                    // The text colour is set on every bind because a recycled row keeps the colour
                    // of its previous placement; conflicted overrides show in red.
                    if (placement.StatusId == (int)PlacementStatus.PlacementOverrideConflicted)
                    {
                        holder.name.SetTextColor(global::Android.Graphics.Color.Red);
                    }
                    else
                    {
                        holder.name.SetTextColor(global::Android.Graphics.Color.Black);
                    }

                    holder.name.Text = placement.Name;

                }

                return convertView;
            }
        }
    }
}
