/*
 * Lists the placement groups of a tournament and opens the placements of the tapped group. It
 * makes no network call: the tournament and the full placement-group list both arrive as JSON
 * intent extras. The nested adapter shows each group's name with a count of its placements. That
 * count turns red when any placement has the override-conflicted status. A tapped row passes the
 * chosen group, the tournament and the original list JSON on to AdminPlacements.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using Android.Support.V7.Widget;
using PELTAFEN.Android.Helpers;
using Android.Views;
using Android.Widget;
using System.Linq;

namespace PELTAFEN.Android
{
    [Activity(
    Label = "Groups",
    Theme = "@style/SubTheme",
    ScreenOrientation = ScreenOrientation.Portrait,
    ParentActivity = typeof(AdminTournament))
    ]
    public class AdminPlacementGroups : AppCompatActivity
    {
        Tournament Tourney;
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        ListView groupsList;
        /// <summary>
        /// Deserialized once in OnCreate; the adapter and the click handler both index this same
        /// list.
        /// </summary>
        public List<PlacementGroup> PlacementGroups { get; set; }


        /// <summary>
        /// Set to the most recently created instance in OnCreate.
        /// </summary>
        public static AdminPlacementGroups instance;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            
            // Create your application here
            instance = this;
            SetContentView(Resource.Layout.ListMain);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.myToolbar);
            SetSupportActionBar(mToolbar);

            // Function sets whether the toolbar should show the home
            // affordance as "enabled" or "disabled."
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Function sets whether the toolbar should show the home
            // caret as "hidden" or "shown."
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            SupportActionBar.Title = "Tournament Groups";

            Tourney = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            // Both extras must be present for the list to bind.
            PlacementGroups = JsonConvert.DeserializeObject<List<PlacementGroup>>(Intent.GetStringExtra("PlacementGroups"));
            

            groupsList = FindViewById<ListView>(Resource.Id.listMain);
            //Groups
            groupsList.Adapter = new TournamentPlacmentGroupsAdapter(this, PlacementGroups);
            // The tapped position is used directly as an index into PlacementGroups, because the
            // adapter's positions are the list's indexes.
            groupsList.ItemClick += (sender, e) =>
            {
                Intent intent = new Intent(this, typeof(AdminPlacements));
                var plcGrp = PlacementGroups[e.Position];
                intent.PutExtra("PlacementGroup", JsonConvert.SerializeObject(plcGrp));
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(Tourney));
                // The raw JSON string is forwarded as received rather than re-serialized from
                // PlacementGroups.
                intent.PutExtra("PlacementGroups", Intent.GetStringExtra("PlacementGroups"));
                StartActivity(intent);
            };
        }

        //This Method Handles Clicks On The Back Button To Make Sure We Go Back To The List View
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var upIntent = this.ParentActivityIntent;
                // ClearTop returns to an existing parent instance in the back stack instead of
                // stacking a new one on top.
                upIntent.SetFlags(ActivityFlags.ClearTop);

                NavigateUpTo(upIntent);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A read-only adapter over the list it is given, where positions serve as both indexes and
        /// row ids.
        /// </summary>
        public class TournamentPlacmentGroupsAdapter : BaseAdapter<PlacementGroup>
        {
            private List<PlacementGroup> items;
            private Context context;

            public TournamentPlacmentGroupsAdapter(Context ctx, List<PlacementGroup> items) : base()
            {
                this.context = ctx;
                this.items = items;
            }

            public override long GetItemId(int position) { return position; }

            public override PlacementGroup this[int position] { get { return items[position]; } }

            public override int Count { get { return items.Count; } }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = items[position];

                View view = convertView; // re-use an existing view, if one is available
                if (view == null)
                {
                    // Rows use the app's TeamPicker layout, which must contain txtTitle and
                    // txtCount.
                    view = LayoutInflater.From(context).Inflate(Resource.Layout.TeamPicker, null);
                }

                view.FindViewById<TextView>(Resource.Id.txtTitle).Text = item.Name;
                // Counts only the placements whose StatusId equals PlacementOverrideConflicted;
                // every placement still counts toward the total shown.
                int cnt = 0;
                foreach(var p in item.Placements)
                {
                    if(p.StatusId==(int)PlacementStatus.PlacementOverrideConflicted)
                    {
                        cnt++;
                    }
                }
                var countTv = view.FindViewById<TextView>(Resource.Id.txtCount);
                if (cnt > 0)
                {
                    // The color is set in both branches so a recycled row that was red does not
                    // keep the alert color. For example, 2 conflicted out of 5 gives a red "Alert:
                    // 2 of 5 total override sections", and none gives a gray "Total Override
                    // Sections: 5".
                    countTv.SetTextColor(global::Android.Graphics.Color.Red);
                    countTv.Text = string.Format("Alert: {0} of {1} total override sections",cnt, item.Placements.Count);
                }
                else
                {
                    countTv.SetTextColor(global::Android.Graphics.Color.DarkGray);
                    countTv.Text = string.Format("Total Override Sections: {0}", item.Placements.Count);
                }
                return view;
            }
        }
    }
}
