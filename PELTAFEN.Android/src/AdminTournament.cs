/*
 * Acts as the admin hub for one tournament, whose JSON comes from the "Tourney" extra or the last
 * one kept in a static field. Each button opens an admin screen with that JSON. The groups screen
 * gets it under "TourneyFull"; the others get it under "Tourney". Alerts and placement groups are
 * fetched first behind a loading overlay. Errors there are logged to App Center instead of
 * stopping the screen. OpenPlacementGroupsAsync is static, so another activity can run the same
 * fetch-and-open step with its own context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;

using AndroidHUD;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Xamarin.Auth;

using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;

namespace PELTAFEN.Android
{
    [Activity(Label = "Tournament", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(AdminTournaments))]
    public class AdminTournament : AppCompatActivity
    {
        // admin screens go Up here without extras: keep the last tournament
        static string lastTourney;

        global::Android.Support.V7.Widget.Toolbar mToolbar;
        TournamentFull Tourney;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AdminTournament);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // Any incoming extra becomes the new remembered tournament. With neither an extra nor
            // a remembered value, the screen closes at once.
            lastTourney = Intent.GetStringExtra("Tourney") ?? lastTourney;
            if (lastTourney == null)
            {
                Finish();
                return;
            }
            Tourney = JsonConvert.DeserializeObject<TournamentFull>(lastTourney);
            SupportActionBar.Title = Tourney.Name;

            FindViewById<Button>(Resource.Id.btnGroups).Click += (sender, e) =>
            {
                var intent = new Intent(this, typeof(AdminGroups));
                // AdminGroups receives the tournament under "TourneyFull", not "Tourney".
                intent.PutExtra("TourneyFull", JsonConvert.SerializeObject(Tourney));
                StartActivity(intent);
            };

            FindViewById<Button>(Resource.Id.btnEditScores).Click += (sender, e) => Open(typeof(AdminGroupsTabsContainer));

            // Errors are caught inside OpenPlacementGroupsAsync, so this async handler does not
            // throw back into the click.
            FindViewById<Button>(Resource.Id.btnPlacements).Click += async (sender, e) => await OpenPlacementGroupsAsync(this, Tourney);

            FindViewById<Button>(Resource.Id.btnScoreKeepers).Click += (sender, e) => Open(typeof(AdminScoreKeepers));

            FindViewById<Button>(Resource.Id.btnCreateAlert).Click += (sender, e) => Open(typeof(CreateTournamentAlert));

            FindViewById<Button>(Resource.Id.btnAlerts).Click += async (sender, e) =>
            {
                AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
                try
                {
                    var alerts = await MainApplication.Current.Manager.Logic.LoadTournamentAlertsAsync(Tourney);
                    // The overlay is dismissed before navigating. The catch below dismisses it on
                    // the failure path.
                    AndHUD.Shared.Dismiss(this);
                    var intent = new Intent(this, typeof(AdminTournamentAlerts));
                    intent.PutExtra("Tourney", JsonConvert.SerializeObject(Tourney));
                    // A null result is sent as an empty list, so the alerts screen receives "[]"
                    // instead of "null".
                    intent.PutExtra("Alerts", JsonConvert.SerializeObject(alerts ?? new List<TournamentAlert>()));
                    StartActivity(intent);
                }
                catch (Exception ex)
                {
                    AndHUD.Shared.Dismiss(this);
                    Crashes.TrackError(ex);
                }
            };
        }

        // The tournament's placement groups (with the admin's token) open AdminPlacementGroups; the score keeper's menu opens them too.
        internal static async Task OpenPlacementGroupsAsync(Activity activity, TournamentFull tourney)
        {
            // The token is read from the first account stored for "PELTAFEN", property "EBAToken".
            // With no account or no such property, the request is sent with a null token.
            string authToken = null;
            var account = AccountStore.Create(activity).FindAccountsForService("PELTAFEN").FirstOrDefault();
            if (account != null)
            {
                var eBTok = account.Properties.SingleOrDefault(w => w.Key == "EBAToken");
                // A missing key yields the default pair, so comparing against default tells "not
                // found" apart from a real entry.
                if (!eBTok.Equals(default(KeyValuePair<string, string>)))
                {
                    authToken = eBTok.Value;
                }
            }

            AndHUD.Shared.Show(activity, "Loading...", -1, MaskType.Clear);
            try
            {
                var parameters = new Dictionary<string, string> { { "id", tourney.Id.ToString() } };
                // This overload returns the raw HTTP response. The body is read before the status
                // check so both outcomes share one overlay dismissal.
                var resp = await MainApplication.Current.Manager.Api.GetApiAsync("AdminGroupPlacements", parameters, authToken);
                string content = await resp.Content.ReadAsStringAsync();
                AndHUD.Shared.Dismiss(activity);
                if (!resp.IsSuccessStatusCode)
                {
                    // A 401 is reported as bad credentials; every other failure status is reported
                    // as a busy server.
                    if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        UI.ShowAlert("Unauthorized", "Invalid UserId or Password", activity);
                    }
                    else
                    {
                        UI.ShowAlert("Error", "The server is busy, please try again.", activity);
                    }
                    return;
                }

                var intent = new Intent(activity, typeof(AdminPlacementGroups));
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(tourney));
                // The response body is passed on unparsed. AdminPlacementGroups is left to
                // deserialize it.
                intent.PutExtra("PlacementGroups", content);
                activity.StartActivity(intent);
            }
            catch (Exception ex)
            {
                // Network or read failures close the overlay and are logged, with no alert shown.
                AndHUD.Shared.Dismiss(activity);
                Crashes.TrackError(ex);
            }
        }

        void Open(Type screen)
        {
            // Used by the buttons whose screens need only the tournament under "Tourney".
            var intent = new Intent(this, screen);
            intent.PutExtra("Tourney", JsonConvert.SerializeObject(Tourney));
            StartActivity(intent);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var upIntent = ParentActivityIntent;
                // ClearTop returns to an existing AdminTournaments instead of stacking a new one.
                // No extras are needed.
                upIntent.SetFlags(ActivityFlags.ClearTop);
                NavigateUpTo(upIntent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
