/*
 * Shows the edit-matchup screen. It reads the matchup, the tournament and optional selection
 * context from the launching Intent, or from saved state when the activity is recreated. It then
 * gets the matchup admin metadata, either from the Intent or by fetching it from the "AdminScores"
 * API with a token taken from the stored account. Finally it hosts an AdminScoreTabsFragment
 * loaded with all of that data. SyncAsync reads the matchup and tournament ids, so those must be
 * set first, and it reports success only by filling the matchupMetadata field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

using Plugin.CurrentActivity;

using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using Matchup = PELTAFEN.Shared.DataObjects.Matchup;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using PELTAFEN.Service;

using Newtonsoft.Json;

using Xamarin.Auth;

using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

using Android.Support.V7.App;
using Android.Support.V7.Widget;

using AndroidHUD;
using PELTAFEN;

namespace PELTAFEN.Android
{
	[Activity(Label = "AdminScoreTabsContainer", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/SubTheme", ParentActivity = typeof(AdminScores))]
	public class AdminScoreTabsContainer : AppCompatActivity
	{
		global::Android.Support.V7.Widget.Toolbar mToolbar;

		TournamentFull tournament;
        MatchupAdmin matchupMetadata;
        Matchup matchup;

        /// <summary>
        /// Optional selection context from the launching screen; each one is handed to the fragment
        /// only when it was supplied, so otherwise the fragment keeps its own default.
        /// </summary>
        TournamentGroup selectedTournamentGroup = null;
		TournamentSection selectedTournamentSection = null;
		TournamentGroupTeam selectedTournamentGroupTeam = null;
		Guid? selectedTournamentVenueLocId = null;

		/// <summary>
		/// Stays null when no stored account or no "EBAToken" property exists, and is then passed
		/// to the API call as null.
		/// </summary>
		string authToken;
		/// <summary>
		/// Stays 0 unless the "PageIndex" extra is present.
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

			// On recreation only the three objects written by OnSaveInstanceState come back; the
			// selection context and page index keep their field defaults.
			if (savedInstanceState != null)
			{
				matchup = JsonConvert.DeserializeObject<Matchup>(savedInstanceState.GetString("Matchup"));
				matchupMetadata = JsonConvert.DeserializeObject<MatchupAdmin>(savedInstanceState.GetString("MatchupAdmin"));
				tournament = JsonConvert.DeserializeObject<TournamentFull>(savedInstanceState.GetString("Tourney"));
			}
			else
			{
				matchup = JsonConvert.DeserializeObject<Matchup>(Intent.GetStringExtra("Matchup"));
				tournament = JsonConvert.DeserializeObject<TournamentFull>(Intent.GetStringExtra("Tourney"));

				string tourneyGroupJson = this.Intent.GetStringExtra("TourneyGroup");
				if (!string.IsNullOrEmpty(tourneyGroupJson))
				{
					selectedTournamentGroup = JsonConvert.DeserializeObject<TournamentGroup>(tourneyGroupJson);
				}

				string tourneySectionJson = this.Intent.GetStringExtra("TourneySection");
				if ((!string.IsNullOrEmpty(tourneySectionJson)))
				{
					selectedTournamentSection = JsonConvert.DeserializeObject<TournamentSection>(tourneySectionJson);
				}

				string tourneyGroupTeamJson = this.Intent.GetStringExtra("TourneyGroupTeam");
				if ((!string.IsNullOrEmpty(tourneyGroupTeamJson)))
				{
					selectedTournamentGroupTeam = JsonConvert.DeserializeObject<TournamentGroupTeam>(tourneyGroupTeamJson);
				}

                // Guid.Parse throws FormatException if the extra is present but not a valid GUID.
                string tourneyVenueLocId = this.Intent.GetStringExtra("TourneyVenueLocId");
                if ((!string.IsNullOrEmpty(tourneyVenueLocId)))
                {
                    selectedTournamentVenueLocId = Guid.Parse(tourneyVenueLocId);
                }

                var matchupAdminJson = this.Intent.GetStringExtra("MatchupAdmin");
                // A missing "MatchupAdmin" extra means the metadata must be fetched, which needs
                // the stored auth token first.
                if (matchupAdminJson == null)
                {
                    //from admin scores
                    var store = AccountStore.Create(this);
                    var account = store.FindAccountsForService("PELTAFEN").FirstOrDefault();
                    if (account != null)
                    {
                        // Properties is a dictionary, so there is at most one match; with no match
                        // SingleOrDefault returns the default pair, whose key and value are null,
                        // and that is what the Equals check detects.
                        KeyValuePair<string, string> authProp = account.Properties.SingleOrDefault(w => w.Key == "EBAToken");
                        if (!authProp.Equals(default(KeyValuePair<string, string>)))
                        {
                            authToken = authProp.Value;
                        }
                    }

                    AndHUD.Shared.Show(this, "Loading...", maskType: MaskType.Clear);

                    // OnCreate is async void, so the activity may be left or destroyed while this
                    // await is pending; the IsDestroyed check further down covers that.
                    await SyncAsync();

                    AndHUD.Shared.Dismiss(this);
                    // A null result means SyncAsync hit an error and has already shown an alert,
                    // so no fragment is built.
                    if (matchupMetadata == null)
                        return; // its error has been shown
                }
                else
				{
                    //from user's my scores
                    matchupMetadata = JsonConvert.DeserializeObject<MatchupAdmin>(matchupAdminJson);
                }


                string pageIndexExtra = this.Intent.GetStringExtra("PageIndex");
                if (pageIndexExtra != null)
                {
                    // int.Parse throws if the extra is not a plain integer.
                    pageIndex = int.Parse(pageIndexExtra);
                }

                string selectedQP = this.Intent.GetStringExtra("SelectedQP");
                if (selectedQP != null)
                {
                    matchup.LastQuarterPeriodId = selectedQP;
                }

                string selectedQPLabel = this.Intent.GetStringExtra("SelectedQPLabel");
                if (selectedQPLabel != null)
                {
                    // Strips the period label out of the shown text, e.g. "Quarter 2" with
                    // QuarterPeriodLabel "Quarter" becomes "2" after Replace and Trim.
                    matchup.LastQuarterPeriodName = selectedQPLabel.Replace(matchupMetadata.QuarterPeriodLabel, "").Trim();
                }

                string selectedLocId = this.Intent.GetStringExtra("SelectedLoc");
                if (selectedLocId != null)
                {
                    matchup.TeamMatchupLocationId = Guid.Parse(selectedLocId);
                }

                string selectedLocLabel = this.Intent.GetStringExtra("SelectedLocLabel");
                if (selectedLocLabel != null)
                {
                    matchup.TeamMatchupLocationVenueShortName = selectedLocLabel;
                }
            }

			// Skips the fragment transaction if the activity was destroyed during the earlier
			// await.
			if (IsDestroyed) return;
			var ft = this.FragmentManager.BeginTransaction();
			var fragment = new AdminScoreTabsFragment();

			fragment.Matchup = matchup;
			fragment.MatchupMetadata = matchupMetadata;
			fragment.Tourney = tournament;
			if (selectedTournamentGroup != null)
			{
				fragment.selectedTournamentGroup = selectedTournamentGroup;
			}
			if (selectedTournamentGroupTeam != null)
			{
				fragment.selectedTournamentGroupTeam = selectedTournamentGroupTeam;
			}
			if (selectedTournamentSection != null)
			{
				fragment.selectedTournamentSection = selectedTournamentSection;
			}
			fragment.PageIndex = pageIndex;
			if (selectedTournamentVenueLocId.HasValue)
			{
				fragment.selectedTournamentVenueLocId = selectedTournamentVenueLocId;
			}

			ft.Replace(Resource.Id.tourneyFragmentContainer, fragment);
			// Commit throws once the FragmentManager has saved its state, so the loss-tolerant
			// commit is used for recreation or an already-saved state.
			if (savedInstanceState == null && !FragmentManager.IsStateSaved)
			ft.Commit();
			else
			ft.CommitAllowingStateLoss();

			// Keeps the soft keyboard hidden when the screen opens.
			Window.SetSoftInputMode(SoftInput.StateAlwaysHidden);

		}

        /// <summary>
        /// Builds the query from the matchup id ("id") and tournament id ("tid") and stores the
        /// result in matchupMetadata. Every failure leaves that field unchanged and shows an alert,
        /// except a service exception whose response reports success, which shows none.
        /// </summary>
        public async System.Threading.Tasks.Task SyncAsync()
        {
            IDictionary<string, string> param = new Dictionary<string, string>();
            param.Add("id", matchup.Id);
            param.Add("tid", tournament.Id.ToString());
            try
            {
                matchupMetadata = await MainApplication.Current.Manager.Api.GetApiAsync<MatchupAdmin>("AdminScores", param, authToken);
            }
            catch (MobileServiceInvalidOperationException ex)
            {
                Crashes.TrackError(ex);

                // An Unauthorized response gets a credentials message and returns; every other
                // non-success status falls through to the generic busy message.
                if (!ex.Response.IsSuccessStatusCode)
                {
                    if (ex.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this);
                        return;
                    }

                    UI.ShowAlert("Error", "The server is busy, please try again.", this);
                }
            }
            catch (TaskCanceledException)
            {
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            // Written under the same keys that OnCreate reads back when savedInstanceState is
            // non-null.
            outState.PutString("Matchup", JsonConvert.SerializeObject(matchup));
            outState.PutString("MatchupAdmin", JsonConvert.SerializeObject(matchupMetadata));
            outState.PutString("Tourney", JsonConvert.SerializeObject(tournament));

            base.OnSaveInstanceState(outState);
        }

        public override void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            base.OnRestoreInstanceState(savedInstanceState, persistentState);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				// The toolbar Up button just finishes this activity, returning to whatever
				// launched it.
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
