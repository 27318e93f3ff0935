/*
 * Signs a score keeper in with a code and key pin, then shows a menu for the tournament that
 * access belongs to. Sign-in posts to the SKAuth API, saves the returned access with the entered
 * code and pin in the local database, and takes the tournament from it. On start, access and
 * tournament come from extras when present. Otherwise the newest unexpired stored access is used,
 * and it is signed in again when no tournament is known. ShowMenu switches between the login and
 * menu layouts depending on whether both access and tournament are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using AndroidHUD;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Service;
using PELTAFEN.Shared.DataObjects;

namespace PELTAFEN.Android
{
    [Activity(Label = "SKAdminTournament", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SKAdminTournament : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        /// <summary>
        /// The menu shows only when both of these are non-null; the menu buttons send them on to
        /// the next screens.
        /// </summary>
        TournamentFull tournament;
        ScoreKeeperAccess access;
        LinearLayout loginLayout;
        LinearLayout menuLayout;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SKAdminTournament);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(false);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Score Keeper";

            loginLayout = FindViewById<LinearLayout>(Resource.Id.skLoginLayout);
            menuLayout = FindViewById<LinearLayout>(Resource.Id.skMenuLayout);
            EditText txtCode = FindViewById<EditText>(Resource.Id.txtSKCode);
            EditText txtPin = FindViewById<EditText>(Resource.Id.txtSKPin);

            // Handlers are attached before the extras are read, but they read the fields only when
            // clicked.
            FindViewById<Button>(Resource.Id.btnSKSignIn).Click += async (sender, e) =>
            {
                // An empty code or pin is rejected without a server call; whitespace is not
                // trimmed.
                if (string.IsNullOrEmpty(txtCode.Text) || string.IsNullOrEmpty(txtPin.Text))
                {
                    UI.ShowAlert("Invalid", "Enter the code and the key pin.", this);
                    return;
                }
                await SignInAsync(txtCode.Text, txtPin.Text);
            };

            FindViewById<Button>(Resource.Id.btnSKEditScores).Click += (sender, e) =>
            {
                var intent = new Intent(this, typeof(SKAdminGroupsTabsContainer));
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                intent.PutExtra("Access", JsonConvert.SerializeObject(access));
                StartActivity(intent);
            };

            FindViewById<Button>(Resource.Id.btnSKPlacements).Click += async (sender, e) => await AdminTournament.OpenPlacementGroupsAsync(this, tournament);

            var tourneyJson = Intent.GetStringExtra("Tourney");
            if (!string.IsNullOrEmpty(tourneyJson))
            {
                tournament = JsonConvert.DeserializeObject<TournamentFull>(tourneyJson);
            }
            var accessJson = Intent.GetStringExtra("Access");
            if (!string.IsNullOrEmpty(accessJson))
            {
                access = JsonConvert.DeserializeObject<ScoreKeeperAccess>(accessJson);
            }

            if (access == null)
            {
                //the access kept from the last sign in
                try
                {
                    var now = DateTime.UtcNow;
                    // now is captured once so every row is compared with the same instant, and
                    // only accesses whose ExpireDate is later remain.
                    var stored = await MainApplication.Current.Manager.Connection.Table<ScoreKeeperAccess>().Where(w => w.ExpireDate > now).ToListAsync();
                    // When a tournament came in as an extra, only access for that tournament
                    // counts, otherwise any access does; the newest by CreateDate wins.
                    access = stored.Where(w => tournament == null || w.TournamentId == tournament.Id).OrderByDescending(o => o.CreateDate).FirstOrDefault();
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }

                if (access != null && tournament == null)
                {
                    var kept = access;
                    // Cleared first so that a failed sign-in leaves the login layout showing;
                    // SignInAsync calls ShowMenu itself, hence the return.
                    access = null;
                    await SignInAsync(kept.Code, kept.KeyPin);
                    return;
                }
            }

            ShowMenu();
        }

        void ShowMenu()
        {
            bool signedIn = access != null && tournament != null;
            loginLayout.Visibility = signedIn ? ViewStates.Gone : ViewStates.Visible;
            menuLayout.Visibility = signedIn ? ViewStates.Visible : ViewStates.Gone;
            // The placements button appears only for access with IsPlacementOverride; access is
            // non-null whenever signedIn is true.
            FindViewById<Button>(Resource.Id.btnSKPlacements).Visibility = signedIn && access.IsPlacementOverride ? ViewStates.Visible : ViewStates.Gone;
            SupportActionBar.Title = signedIn ? tournament.Name : "Score Keeper";
        }

        async Task SignInAsync(string code, string pin)
        {
            AndHUD.Shared.Show(this, "Signing In...", -1, MaskType.Black);
            var devId = MainApplication.Current.Manager.AppDetails.DeviceStoreId;
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("c", code);
            parameters.Add("p", pin);
            // A missing device store id is sent as "0".
            parameters.Add("d", string.IsNullOrEmpty(devId) ? "0" : devId);
            try
            {
                HttpResponseMessage resp = await MainApplication.Current.Manager.Api.PostApiAsync("SKAuth", parameters);
                string content = await resp.Content.ReadAsStringAsync();
                AndHUD.Shared.Dismiss(this);
                // A 401 means a bad or expired code or pin, and any other failure code gets the
                // busy message; both keep the current state and redraw.
                if (!resp.IsSuccessStatusCode)
                {
                    if (resp.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        UI.ShowAlert("Invalid Access", "Invalid code or pin, or the access code is expired or deleted.", this);
                    }
                    else
                    {
                        UI.ShowAlert("Error", "The server is busy, please try again.", this);
                    }
                    ShowMenu();
                    return;
                }

                access = JsonConvert.DeserializeObject<ScoreKeeperAccess>(content);
                // The entered code and pin are saved with the access so OnCreate can sign in again
                // from the stored row.
                access.Code = code;
                access.KeyPin = pin;
                // Round-tripping through JSON turns the embedded tournament into a TournamentFull.
                tournament = JsonConvert.DeserializeObject<TournamentFull>(JsonConvert.SerializeObject(access.Tournament));
                // If saving fails, access and tournament are already set, so the catch still ends
                // with the menu showing.
                await MainApplication.Current.Manager.Data.UpsertScoreKeeperAccess(access);
            }
            catch (MobileServiceInvalidOperationException ex)
            {
                Crashes.TrackError(ex);
                AndHUD.Shared.Dismiss(this);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            catch (Exception err)
            {
                AndHUD.Shared.Dismiss(this);
                Crashes.TrackError(err);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            // Runs after a success and after a caught exception alike.
            ShowMenu();
        }
    }
}
