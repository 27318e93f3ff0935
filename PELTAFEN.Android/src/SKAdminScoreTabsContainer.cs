/*
 * Hosts the matchup-editing fragment for a score keeper and fills it with everything it needs.
 * OnCreate decodes the matchup, tournament, access and optional group, section, team and
 * venue-location context from JSON extras. The admin metadata either arrives as a MatchupAdmin
 * extra, as when returning from SKAdminLocationField, or is fetched by SyncAsync when that extra
 * is missing, as when opened from SKAdminScores. Optional selection extras then overwrite fields
 * on the matchup before a new SKAdminScoreTabsFragment is filled and swapped in. If the fetch
 * leaves no metadata, no fragment is shown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.Views;
using Android.OS;
using Android.Support.V7.App;

using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Service;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using AndroidHUD;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;

namespace PELTAFEN.Android
{
    [Activity(Label = "SKAdminScoreTabsContainer", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SubTheme", ParentActivity = typeof(SKAdminScores))]
    public class SKAdminScoreTabsContainer : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;

        TournamentFull tournament;
        MatchupAdmin matchupMetadata;
        Matchup matchup;
        ScoreKeeperAccess access;

        /// <summary>
        /// Null unless a non-empty extra arrives; they are passed to the fragment unchanged.
        /// </summary>
        TournamentGroup selectedTournamentGroup = null;
        TournamentSection selectedTournamentSection = null;
        TournamentGroupTeam selectedTournamentGroupTeam = null;
        Guid? selectedTournamentVenueLocId = null;

        /// <summary>
        /// Stays 0 unless a PageIndex extra is present; SKAdminLocationField sends "1".
        /// </summary>
        int pageIndex;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.AdminScoreTabsContainer);

            mToolbar = (global::Android.Support.V7.Widget.Toolbar)FindViewById(Resource.Id.sub_toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Edit Matchup";

            matchup = JsonConvert.DeserializeObject<Matchup>(Intent.GetStringExtra("Matchup"));
            tournament = JsonConvert.DeserializeObject<TournamentFull>(Intent.GetStringExtra("Tourney"));
            access = JsonConvert.DeserializeObject<ScoreKeeperAccess>(Intent.GetStringExtra("Access"));

            string s = Intent.GetStringExtra("TourneyGroup");
            if (!string.IsNullOrEmpty(s))
            {
                selectedTournamentGroup = JsonConvert.DeserializeObject<TournamentGroup>(s);
            }
            s = Intent.GetStringExtra("TourneySection");
            if (!string.IsNullOrEmpty(s))
            {
                selectedTournamentSection = JsonConvert.DeserializeObject<TournamentSection>(s);
            }
            s = Intent.GetStringExtra("TourneyGroupTeam");
            if (!string.IsNullOrEmpty(s))
            {
                selectedTournamentGroupTeam = JsonConvert.DeserializeObject<TournamentGroupTeam>(s);
            }
            s = Intent.GetStringExtra("TourneyVenueLocId");
            if (!string.IsNullOrEmpty(s))
            {
                selectedTournamentVenueLocId = Guid.Parse(s);
            }

            var matchupAdminJson = Intent.GetStringExtra("MatchupAdmin");
            // Only a missing extra triggers the fetch: SKAdminScores sends no MatchupAdmin, while
            // SKAdminLocationField always sends one.
            if (matchupAdminJson == null)
            {
                //from score keeper scores
                AndHUD.Shared.Show(this, "Loading...", maskType: MaskType.Clear);
                await SyncAsync();
                AndHUD.Shared.Dismiss(this);
                // SyncAsync has already shown an alert on failure, so the screen stops here with
                // only the toolbar.
                if (matchupMetadata == null)
                {
                    return;
                }
            }
            else
            {
                matchupMetadata = JsonConvert.DeserializeObject<MatchupAdmin>(matchupAdminJson);
            }

            string pageIndexExtra = Intent.GetStringExtra("PageIndex");
            if (pageIndexExtra != null)
            {
                // int.Parse throws if the extra is not a number.
                pageIndex = int.Parse(pageIndexExtra);
            }

            string selectedQP = Intent.GetStringExtra("SelectedQP");
            if (selectedQP != null)
            {
                matchup.LastQuarterPeriodId = selectedQP;
            }

            string selectedQPLabel = Intent.GetStringExtra("SelectedQPLabel");
            if (selectedQPLabel != null)
            {
                // The label's prefix is stripped to leave the period name: a label of "Quarter 3"
                // with a QuarterPeriodLabel of "Quarter" gives "3". matchupMetadata is set by this
                // point on both paths.
                matchup.LastQuarterPeriodName = selectedQPLabel.Replace(matchupMetadata.QuarterPeriodLabel, "").Trim();
            }

            string selectedLocId = Intent.GetStringExtra("SelectedLoc");
            if (selectedLocId != null)
            {
                // Overrides the location loaded with the matchup; SKAdminLocationField sends the
                // location key as a string.
                matchup.TeamMatchupLocationId = Guid.Parse(selectedLocId);
            }

            string selectedLocLabel = Intent.GetStringExtra("SelectedLocLabel");
            if (selectedLocLabel != null)
            {
                // The whole radio text, venue short name and location together, becomes the short
                // name shown for the matchup.
                matchup.TeamMatchupLocationVenueShortName = selectedLocLabel;
            }

            var ft = this.FragmentManager.BeginTransaction();
            // A new fragment is made on every OnCreate and given its data through fields, so a
            // recreated activity fills it again from the same extras.
            var fragment = new SKAdminScoreTabsFragment();

            fragment.Matchup = matchup;
            fragment.MatchupMetadata = matchupMetadata;
            fragment.Tourney = tournament;
            fragment.Access = access;
            fragment.selectedTournamentGroup = selectedTournamentGroup;
            fragment.selectedTournamentSection = selectedTournamentSection;
            fragment.selectedTournamentGroupTeam = selectedTournamentGroupTeam;
            fragment.selectedTournamentVenueLocId = selectedTournamentVenueLocId;
            fragment.PageIndex = pageIndex;

            ft.Replace(Resource.Id.tourneyFragmentContainer, fragment);
            // On a recreated activity, CommitAllowingStateLoss does not throw if the activity's
            // state has already been saved by this point.
            if (savedInstanceState == null)
                ft.Commit();
            else
                ft.CommitAllowingStateLoss();

            // Keeps the soft keyboard hidden when the screen gains focus.
            Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);
        }

        /// <summary>
        /// Fetches the matchup's admin metadata from the SKScores API using the matchup id,
        /// tournament id and score-keeper access id. On failure it only reports the error:
        /// matchupMetadata keeps its old value, which is null on the first load, and OnCreate uses
        /// that to stop.
        /// </summary>
        public async Task SyncAsync()
        {
            IDictionary<string, string> param = new Dictionary<string, string>();
            param.Add("id", matchup.Id);
            param.Add("tid", tournament.Id.ToString());
            param.Add("skid", access.ScoringAccessId.ToString());
            try
            {
                matchupMetadata = await MainApplication.Current.Manager.Api.GetApiAsync<MatchupAdmin>("SKScores", param);
            }
            catch (MobileServiceInvalidOperationException ex)
            {
                Crashes.TrackError(ex);

                // A 400 Bad Request is read as an expired or deleted access code, and other
                // failure codes show the busy message; a success code with this exception shows
                // nothing.
                if (!ex.Response.IsSuccessStatusCode)
                {
                    if (ex.Response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        UI.ShowAlert("Invalid Access", "The access code used is expired or deleted.", this);
                        return;
                    }

                    UI.ShowAlert("Error", "The server is busy, please try again.", this);
                }
            }
            catch (TaskCanceledException)
            {
                // A cancelled request, such as an HttpClient timeout, is only alerted and not sent
                // to crash reporting.
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // Home finishes this screen and returns to whatever is below it instead of
                // building the declared parent.
                case global::Android.Resource.Id.Home:
                    this.Finish();
                    return true;
                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
