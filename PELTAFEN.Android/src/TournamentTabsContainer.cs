/*
 * Hosts the tournament tabs fragment for one tournament. OnCreate picks the tournament from a
 * TourneyId extra, which it loads through LoadTournamentAsync; failing that, from a Tourney JSON
 * extra; failing both, from the static lastTourney. It stores the chosen tournament as
 * lastTourney, titles the bar with its name, and puts a TournamentTabsFragment holding the
 * tournament and the start page into the container. Up returns to MainActivity without extras.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using AndroidHUD;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using PELTAFEN.Android.Helpers;
using Tournament = PELTAFEN.Shared.DataObjects.Tournament;

namespace PELTAFEN.Android
{
    [Activity(Label = "TournamentTabsContainer", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(MainActivity))]
    public class TournamentTabsContainer : AppCompatActivity
    {
        // Up from TournamentAlerts brings no extras: the last tournament shown is kept.
        private static Tournament lastTourney;
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        /// <summary>
        /// The page the fragment starts on. It is read from InfoPageIndex and is 0 when that extra
        /// is absent.
        /// </summary>
        public int PageIndex;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.TournamentTabsContainer);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Tournament";

            PageIndex = Intent.GetIntExtra("InfoPageIndex", 0);
            var tourneyJson = Intent.GetStringExtra("Tourney");
            var tourneyId = Intent.GetStringExtra("TourneyId");
            Tournament selectedTournament = null;

            // A TourneyId extra takes precedence, and any Tourney JSON sent along with it is
            // ignored.
            if (tourneyId != null)
            {
                selectedTournament = await LoadTournamentAsync(tourneyId);
                // On a null result no fragment is placed, and the bar keeps the title
                // "Tournament".
                if (selectedTournament == null)
                    return; // its error has been shown
            }
            else
            {
                selectedTournament = tourneyJson != null ? JsonConvert.DeserializeObject<Tournament>(tourneyJson) : lastTourney;
            }
            // Whichever source won is stored, so a later launch without extras shows this
            // tournament.
            lastTourney = selectedTournament;
            SupportActionBar.Title = selectedTournament.Name;

            var ft = FragmentManager.BeginTransaction();
            var fragment = new TournamentTabsFragment();
            fragment.Tourney = selectedTournament;
            fragment.PageIndex = PageIndex;
            // Replace rather than Add, so the container holds only this fragment.
            ft.Replace(Resource.Id.tourneyFragmentContainer, fragment);
            ft.Commit();
        }

        /// <summary>
        /// Returns the tournament with the given id, or null. It returns null with a "not found"
        /// alert when the text is not a Guid, and null with an error alert when the call throws. It
        /// also returns null when the callback brings no data.
        /// </summary>
        private async System.Threading.Tasks.Task<Tournament> LoadTournamentAsync(string tourneyId)
        {
            Guid id;
            if (!Guid.TryParse(tourneyId, out id))
            {
                UI.ShowAlert("Tournament Not Found", string.Format("There is no tournament with the id \"{0}\".", tourneyId), this);
                return null;
            }

            // Set inside the callback and read once the await completes. It stays null when no
            // data arrives.
            Tournament ret = null;
            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Black);
            try
            {
                // The info call answers the DocDb tournament; its JSON names are those of the Shared one.
                await MainApplication.Current.Manager.Logic.LoadTournamentInfoDataAsync(new Tournament { Id = id }, (obj) =>
                {
                    if (obj.data != null)
                    {
                        ret = JsonConvert.DeserializeObject<Tournament>(JsonConvert.SerializeObject(obj.data));
                    }
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            // Dismissed after the try/catch, so the overlay goes away in every case past the Guid
            // check.
            AndHUD.Shared.Dismiss(this);
            return ret;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var upIntent = ParentActivityIntent;
                // Up brings no extras; ClearTop returns to an existing MainActivity instance.
                upIntent.SetFlags(ActivityFlags.ClearTop);
                NavigateUpTo(upIntent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
