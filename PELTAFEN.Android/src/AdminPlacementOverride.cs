/*
 * Shows one placement's teams in a reorderable list and saves an admin's override of their order.
 * OnCreate reads the tournament and placement from intent extras as JSON and looks up the stored
 * token. It then awaits SyncAsync, which fetches the full placement into FullPlacement, and gives
 * the teams to the draggable adapter only when that fetch succeeded. Choosing the save menu item
 * starts SaveOverridePlacementsAsync. That method reads the reordered teams and the typed reason
 * back, posts them, and opens the tournament screen on success. The static instance field holds
 * the most recently created activity and is where SyncAsync shows its alerts.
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
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using Xamarin.Auth;
using System.IO;
using Microsoft.AppCenter.Crashes;
using PELTAFEN.Android.Helpers.Models;
using PELTAFEN.Android.Helpers.Converters;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using PELTAFEN.Service;
using System.Threading;

namespace PELTAFEN.Android
{
    [Activity(Label = "Placement Override", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(AdminPlacements))]
    public class AdminPlacementOverride : AppCompatActivity
    {
        private Placement Placement;
        private Tournament Tourney;
        public PlacementFull FullPlacement { get; set; }

        private global::Android.Support.V7.Widget.Toolbar mToolbar;

        private string authToken;

        private AdminPlacementsOverrideListView placementsList;

        public static AdminPlacementOverride instance;

        /// <summary>
        /// Async void so the load can await SyncAsync on the UI thread; the list adapter and the
        /// reason field are filled only after it returns.
        /// </summary>
        protected override async void OnCreate(Bundle savedInstanceState)
        {
            instance = this;

            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.ListViewPlacementDraggableOverride);
            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.my_toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Placements Override";

            // Placement is used below without a null check, and Tourney is passed on to the
            // tournament screen after a save.
            Tourney = JsonConvert.DeserializeObject<Tournament>(Intent.GetStringExtra("Tourney"));
            Placement = JsonConvert.DeserializeObject<Placement>(Intent.GetStringExtra("Placement"));

            //Get User Creds
            Account currentAccount = AccountStore.Create(this).FindAccountsForService("PELTAFEN").FirstOrDefault();

            if (currentAccount != null)
            {

                // SingleOrDefault gives a default pair with a null key when no property is named
                // EBAToken, which the comparison below detects.
                KeyValuePair<string, string> eventJwtSetting = currentAccount.Properties.SingleOrDefault(e => e.Key == "EBAToken");
                if (!eventJwtSetting.Equals(default(KeyValuePair<string, string>)))
                {
                    authToken = eventJwtSetting.Value;
                }

            }

            placementsList = FindViewById<AdminPlacementsOverrideListView>(Resource.Id.placements_list);
            TextView placementNameView = FindViewById<TextView>(Resource.Id.placementNameView);

            // Type "i" marks an individual pool placement and "g" a group one; any other value
            // leaves the heading as the layout defines it.
            if (Placement.Type == "i")
            {
                placementNameView.Text = "Pool Placement Override";
            }

            if (Placement.Type == "g")
            {
                placementNameView.Text = "Group Placement Override";
            }

            TextView placementView = FindViewById<TextView>(Resource.Id.placementView);

            placementView.Text = Placement.Name;

            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            await SyncAsync();
            AndHUD.Shared.Dismiss(this);
            if (FullPlacement == null)
                return; // its error has been shown

            // The field with the id newOrder holds the override reason; it is prefilled with any
            // reason already stored on the server and read back in SaveOverridePlacementsAsync.
            EditText overrideReason = FindViewById<EditText>(Resource.Id.newOrder);

            overrideReason.Text = FullPlacement.OverrideReason;

            // The adapter keeps a reference to FullPlacement.Teams and reorders that list in
            // place, so the save path reads the same list back.
            placementsList.Adapter = new AdminPlacementsDraggableListAdapter(this, FullPlacement.Teams);
        }

        

        public async Task SyncAsync()
        {
            // The id and t query parameters select the placement and its type for the
            // AdminPlacements GET.
            IDictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("id", Placement.Id);
            parameters.Add("t", Placement.Type);

            try
            {
                // On success FullPlacement is replaced; on any caught failure it keeps its
                // previous value, which is null on first load, so OnCreate stops.
                FullPlacement = await MainApplication.Current.Manager.Api.GetApiAsync<PlacementFull>("AdminPlacements", parameters, authToken, new CancellationToken());
            }
            catch (MobileServiceInvalidOperationException msioe)
            {
                Crashes.TrackError(msioe);
                // Only non-success responses get an alert: 401 is reported as a credentials
                // problem, and every other status as a busy server.
                if (!msioe.Response.IsSuccessStatusCode)
                {
                    if (msioe.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        UI.ShowAlert("Unauthorized", "Invalid UserId or Password", AdminPlacementOverride.instance);
                    }
                    else
                    {
                        UI.ShowAlert("Error", "The server is busy, please try again.", AdminPlacementOverride.instance);
                    }
                }
            }
            catch (System.Threading.Tasks.TaskCanceledException ex)
            {
                // A cancelled request is neither tracked nor shown to the user.
                return;
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UI.ShowAlert("Error", "The server is busy, please try again.", AdminPlacementOverride.instance);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Inflates the groups menu; OnOptionsItemSelected handles the save_group_placements id
            // from it.
            this.MenuInflater.Inflate(Resource.Menu.groups, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnPrepareOptionsMenu(IMenu menu)
        {
            return base.OnPrepareOptionsMenu(menu);
        }

        public async Task SaveOverridePlacementsAsync(IMenuItem item)
        {
            List<PlacementTeam> placementTeams= ((AdminPlacementsDraggableListAdapter)placementsList.Adapter).Items;

            // Teams is written back before the reason check, so a rejected save still leaves
            // FullPlacement holding the reordered list.
            FullPlacement.Teams = placementTeams;

            EditText overrideReason = FindViewById<EditText>(Resource.Id.newOrder);

            // An empty reason stops the save before the HUD is shown or anything is sent.
            if (String.IsNullOrEmpty(overrideReason.Text))
            {
                UI.ShowAlert("Invalid", "Missing Override Reason.  A reason is required when overriding the placements.", this);
                return;
            }

            FullPlacement.OverrideReason = overrideReason.Text;

            AndHUD.Shared.Show(this, "Saving...", -1, MaskType.Clear);

            // The whole placement, with team order, placement numbers and reason, is sent as UTF-8
            // JSON.
            HttpContent body = new StringContent(JsonConvert.SerializeObject(FullPlacement), Encoding.UTF8, "application/json");

            try
            {
                IDictionary<string, string> parameters = new Dictionary<string, string>();
                // The empty dictionary means no query parameters are sent; everything travels in
                // the JSON body.
                var resultHttpMessage = await MainApplication.Current.Manager.Api.PostApiAsync("AdminGroupPlacements", parameters, body, authToken, new CancellationToken());
                string result = await resultHttpMessage.Content.ReadAsStringAsync();

                AndHUD.Shared.Dismiss(null);

                // A success response whose body contains AlreadyInPlay counts as a rejection, so
                // the user stays here to change the order.
                if (result.Contains("AlreadyInPlay"))
                {
                    UI.ShowAlert("Invalid", "We are unable to save the placement override. One of the teams is already playing in a game that this placement change will effect.", this);
                    return;
                }

                // Only a save without that marker moves on, passing the tournament as the Tourney
                // extra.
                global::Android.Content.Intent intent = new Intent(this, typeof(AdminTournament));
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(Tourney));
                this.StartActivity(intent);
            }
            catch (MobileServiceInvalidOperationException msioe)
            {
                Crashes.TrackError(msioe);
                AndHUD.Shared.Dismiss(null);

                if (!msioe.Response.IsSuccessStatusCode)
                {
                    if (msioe.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this);
                    }
                    else if(msioe.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                    {
                        UI.ShowAlert("Invalid", "We are unable to save the placement override. One of the teams is already playing in a game that this placement change will effect.", this);
                    }
                    else
                    {
                        UI.ShowAlert("Error", "The server is busy, please try again.", this);
                    }
                }
            }
            catch (Exception ex)
            {
                // Other failures are tracked and the HUD is cleared, but no alert is shown.
                Crashes.TrackError(ex);
                AndHUD.Shared.Dismiss(null);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {

                case global::Android.Resource.Id.Home:
                    {

                        // The parent is AdminPlacements. Copying this activity's extras gives it
                        // back the PlacementGroup and Tourney it reads in OnCreate, and ClearTop
                        // removes activities above an existing parent instance.
                        Intent upIntent = this.ParentActivityIntent;
                        upIntent.PutExtras(Intent);
                        upIntent.SetFlags(ActivityFlags.ClearTop);
                        NavigateUpTo(upIntent);

                        return true;
                    }

                case Resource.Id.save_group_placements:
                    // The save task is started but not awaited, so the handler returns at once
                    // while the request runs; failures are handled by the save method's own catch
                    // blocks.
                    SaveOverridePlacementsAsync(item);
                    return base.OnOptionsItemSelected(item);

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
