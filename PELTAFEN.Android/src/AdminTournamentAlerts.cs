/*
 * Lets an admin view a tournament's alerts and delete them by swiping a row. The activity reads
 * the tournament and the alert list from the "Tourney" and "Alerts" intent extras and hands the
 * list to a swipe adapter. Tapping a row's trash button calls ExpireAlertAsync. That method takes
 * the stored account token, sends a delete request, and on success navigates up to AdminTournament
 * with the tournament re-serialized. The local alert list is never edited. After a delete the
 * screen is left rather than refreshed.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using System.Collections.Generic;
using PELTAFEN.Service;
using Microsoft.AppCenter.Crashes;
using PELTAFEN.Android.Helpers;
using AndroidSwipeLayout.Adapters;
using AndroidSwipeLayout;
using System.Threading.Tasks;
using System;
using AndroidHUD;
using Xamarin.Auth;
using System.Linq;

namespace PELTAFEN.Android
{
    [Activity(Label = "AdminTournamentAlerts", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SubTheme", ParentActivity = typeof(AdminTournament))]
    public class AdminTournamentAlerts : AppCompatActivity
    {
        private global::Android.Support.V7.Widget.Toolbar mToolbar;
        private List<TournamentAlert> alerts;
        /// <summary>
        /// Public because the adapter reads it to rebuild the "Tourney" extra when it navigates up
        /// after a successful delete.
        /// </summary>
        public Tournament SelectedTournament;
        private ListView mListView;
        private AdminTournamentAlertsAdapter adapter;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AdminTournamentAlerts);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Tournament Alerts";

            // Both extras are required, since the title bar, the list and the up navigation all
            // depend on the deserialized objects.
            SelectedTournament = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            alerts = JsonConvert.DeserializeObject<List<TournamentAlert>>(Intent.GetStringExtra("Alerts"));
            // The adapter keeps this same list instance, so rows index directly into what came
            // from the intent.
            adapter = new AdminTournamentAlertsAdapter(this, alerts);
            mListView = FindViewById<ListView>(Resource.Id.TournamentAlertsUI);

            mListView.Adapter = adapter;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // Home is the action bar's up arrow. It is handled by hand so the parent receives the
            // tournament again as a "Tourney" extra.
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var upIntent = ParentActivityIntent;
                upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(SelectedTournament));
                NavigateUpTo(upIntent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }

    /// <summary>
    /// BaseSwipeAdapter splits row work in two. GenerateView builds a row and wires its click
    /// handler, and FillValues binds a row to a position, possibly on a recycled view.
    /// </summary>
    public class AdminTournamentAlertsAdapter : BaseSwipeAdapter
    {
        AdminTournamentAlerts context;
        List<TournamentAlert> alerts;
        /// <summary>
        /// Holds the token most recently read from the account store. ExpireAlertAsync overwrites
        /// it on each call.
        /// </summary>
        string authToken;

        public AdminTournamentAlertsAdapter(AdminTournamentAlerts ctx, List<TournamentAlert> items)
        {
            context = ctx;
            alerts = items;
        }

        /// <summary>
        /// Every row uses the same layout, so the swipe container id is the same for all positions.
        /// </summary>
        public override int GetSwipeLayoutResourceId(int position)
        {
            return Resource.Id.swipe;
        }

        public override View GenerateView(int position, ViewGroup parent)
        {
            // The click handler is attached once per inflated view, so it cannot capture a
            // position. It reads view.Tag, which FillValues updates. For example, a row recycled
            // from position 0 to 5 gets Tag 5, so a tap deletes alerts[5].
            View view = LayoutInflater.From(context).Inflate(Resource.Layout.AdminTournamentAlertsListView, null);

            SwipeLayout swipeLayout = view.FindViewById<SwipeLayout>(GetSwipeLayoutResourceId(position));
            view.FindViewById(Resource.Id.trash).Click += async (object sender, EventArgs e) =>
            {
                int tag = (int)view.Tag;
                var alert = alerts[tag];
                // The row is closed before the request, so the swipe menu is already hidden when
                // the HUD appears.
                swipeLayout.Close();
                await ExpireAlertAsync(alert);
            };

            return view;
        }

        /// <summary>
        /// Looks up the stored login token, then asks the server to delete the alert by its Id. A
        /// missing account or token shows a "log out and back in" message, and a failed request
        /// shows a retry message. Success navigates up instead of updating the list.
        /// </summary>
        public async Task ExpireAlertAsync(TournamentAlert alert)
        {
            var store = AccountStore.Create(context);
            // Only the first account stored for the "PELTAFEN" service is used.
            var allAccounts = store.FindAccountsForService("PELTAFEN");
            var account = allAccounts.FirstOrDefault();
            if (account != null)
            {
                // Account properties are a dictionary, so at most one entry matches. When none
                // does, SingleOrDefault returns a default pair, which the check below detects.
                var sAuthToken = account.Properties.SingleOrDefault(w => w.Key == "EBAToken");
                // Do we have a valid token?
                if (!sAuthToken.Equals(default(KeyValuePair<string, string>)))
                {
                    authToken = sAuthToken.Value;
                    // Once shown, the HUD is dismissed on each outcome below: success, a
                    // non-success status, and both exception handlers.
                    AndHUD.Shared.Show(context, "Deleting...", -1, MaskType.Clear);
                    try
                    {
                        IDictionary<string, string> values = new Dictionary<string, string>();
                        // The server identifies the alert to delete by the "id" parameter.
                        values.Add("id", alert.Id);
                        var result = await MainApplication.Current.Manager.Api.DeleteApiAsync("AdminAlert", values, authToken);
                        // A non-success status keeps the user on this screen with a retry message.
                        if (!result.IsSuccessStatusCode)
                        {
                            AndHUD.Shared.Dismiss(context);
                            UI.ShowAlert("Error", "The server is busy, please try again.", context);
                            return;
                        }
                        AndHUD.Shared.Dismiss(context);
                        // On success the activity is left for its parent, carrying the tournament,
                        // and the deleted row is not removed from this adapter.
                        var upIntent = context.ParentActivityIntent;
                        upIntent.PutExtra("Tourney", JsonConvert.SerializeObject(context.SelectedTournament));
                        context.NavigateUpTo(upIntent);
                    }
                    catch (MobileServiceInvalidOperationException ex)
                    {
                        Crashes.TrackError(ex);
                        AndHUD.Shared.Dismiss(context);
                        // This exception carries the HTTP response. The retry message appears only
                        // when that response is not a success.
                        var response = ex.Response;
                        if (!response.IsSuccessStatusCode)
                        {
                            UI.ShowAlert("Error", "The server is busy, please try again.", context);
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        AndHUD.Shared.Dismiss(context);
                        UI.ShowAlert("Error", "The server is busy, please try again.", context);
                    }
                }
                else
                {
                    // A stored account without the token gets the same advice as having no account
                    // at all.
                    UI.ShowAlert("Error", "We are unable to delete this alert.  Try logging out and back in.", context);
                }
            }
            else
            {
                UI.ShowAlert("Error", "We are unable to delete this alert.  Try logging out and back in.", context);
            }
        }

        /// <summary>
        /// Stores the position in the view's Tag so the trash handler from GenerateView knows which
        /// alert the row currently shows.
        /// </summary>
        public override void FillValues(int position, View convertView)
        {
            var item = alerts[position];
            convertView.Tag = position;
            ((TextView)convertView.FindViewById(Resource.Id.message)).Text = item.AlertMessage;
            var alertImage = (ImageView)convertView.FindViewById(Resource.Id.image);
            // Clearing first matters because rows are reused. A row that showed red for importance
            // 3 and is rebound to importance 1 ends up with no icon. Values other than 2 or 3 show
            // none.
            alertImage.SetImageResource(0);
            if (item.AlertImportance == 2)
            {
                alertImage.SetImageResource(Resource.Drawable.exclamation_yellow);
            }
            if (item.AlertImportance == 3)
            {
                alertImage.SetImageResource(Resource.Drawable.exclamation_red);
            }
        }

        public override int Count
        {
            get { return alerts.Count; }
        }

        public override Java.Lang.Object GetItem(int position)
        {
            return null;
        }

        public override long GetItemId(int position)
        {
            // A row's id is simply its position in the list.
            return position;
        }
    }
}
