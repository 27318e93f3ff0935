/*
 * Shows a read-only list of tournament alerts taken from the "Alerts" intent extra. Each alert
 * appears with its message and an icon chosen by importance. Up navigation passes the incoming
 * "Tourney" extra string back to TournamentTabsContainer unchanged, and ClearTop is set so the
 * existing parent is returned to.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PELTAFEN.Android
{
    [Activity(Label = "TournamentAlerts", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SubTheme", ParentActivity = typeof(TournamentTabsContainer))]
    public class TournamentAlerts : AppCompatActivity
    {
        private global::Android.Support.V7.Widget.Toolbar mToolbar;
        private List<TournamentAlert> tournamentAlerts;
        private ListView mListView;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TournamentAlerts);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Tournament Alerts";

            // The "Alerts" extra is required, because the adapter indexes into this list for every
            // row.
            tournamentAlerts = JsonConvert.DeserializeObject<List<TournamentAlert>>(Intent.GetStringExtra("Alerts"));
            mListView = FindViewById<ListView>(Resource.Id.AlertsUI);

            mListView.Adapter = new TournamentAlertsAdapter(this, tournamentAlerts);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var upIntent = ParentActivityIntent;
                // The raw JSON string is forwarded without deserializing, since this screen never
                // uses the tournament itself.
                upIntent.PutExtra("Tourney", Intent.GetStringExtra("Tourney"));
                // With ClearTop, an existing TournamentTabsContainer in the task is brought
                // forward and the activities above it are removed.
                upIntent.SetFlags(ActivityFlags.ClearTop);
                NavigateUpTo(upIntent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A plain list adapter in which row position is both the index into the list and the item
        /// id.
        /// </summary>
        public class TournamentAlertsAdapter : BaseAdapter<TournamentAlert>
        {
            private readonly List<TournamentAlert> items;
            private readonly Context context;

            public TournamentAlertsAdapter(Context ctx, List<TournamentAlert> alerts)
            {
                context = ctx;
                items = alerts;
            }

            public override long GetItemId(int position)
            {
                return position;
            }

            public override TournamentAlert this[int position]
            {
                get { return items[position]; }
            }

            public override int Count
            {
                get { return items.Count; }
            }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var item = items[position];
                // A recycled row is reused, and a new one is inflated only when none is offered.
                var view = convertView;
                if (view == null)
                {
                    view = LayoutInflater.From(context).Inflate(Resource.Layout.TournamentAlertsListView, null);
                }
                view.FindViewById<TextView>(Resource.Id.AlertMessage).Text = item.AlertMessage;
                var alertImage = view.FindViewById<ImageView>(Resource.Id.AlertImportanceImage);
                // The image is reset because a recycled view may still show the previous alert's
                // icon. Importance 2 shows yellow, 3 shows red, and any other value shows nothing.
                alertImage.SetImageResource(0);
                if (item.AlertImportance == 2)
                {
                    alertImage.SetImageResource(Resource.Drawable.exclamation_yellow);
                }
                if (item.AlertImportance == 3)
                {
                    alertImage.SetImageResource(Resource.Drawable.exclamation_red);
                }
                return view;
            }
        }
    }
}
