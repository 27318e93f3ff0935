/*
 * Lets an admin pick the location for one matchup from a radio list and sends the choice back up
 * to the parent score screen. OnCreate rebuilds its state from intent extras. The matchup, its
 * admin options and the tournament are required, while the selected group, section, group team and
 * venue location id are optional and treated as absent when empty. It then adds one radio button
 * for each location of each venue and pre-checks the matchup's current location. Checking a button
 * writes the choice and all the received state into the parent intent and navigates up, so the
 * parent gets back everything it passed in.
 */
using System;
using System.Linq;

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
using PELTAFEN.Shared.DataObjects.DocDb;
using Matchup = PELTAFEN.Shared.DataObjects.Matchup;
using Xamarin.Auth;
using PELTAFEN.Service;
using Android.Graphics;
using Android.Widget;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;

namespace PELTAFEN.Android
{
    [Activity(
    Label = "Select",
    Theme = "@style/SubTheme",
    ScreenOrientation = ScreenOrientation.Portrait,
    ParentActivity = typeof(AdminScoreTabsContainer))
    ]
    public class AdminLocationField : AppCompatActivity
    {
        /// <summary>
        /// Stays null unless a non-empty "TourneyVenueLocId" extra arrives. It is only passed back
        /// to the parent and does not filter the list.
        /// </summary>
        Guid? selectedTournamentVenueLocId = null;
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        TournamentFull tournament { get; set; }
        Matchup matchup { get; set; }
        MatchupAdmin matchupAdmin { get; set; }
        /// <summary>
        /// These three optional selections are kept only to hand them back to the parent unchanged
        /// when a location is picked.
        /// </summary>
        TournamentGroup selectedTournamentGroup { get; set; }
        TournamentSection selectedTournamentSection { get; set; }
        TournamentGroupTeam selectedTournamentGroupTeam { get; set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            //Get Param
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.PinchZoomListView);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.MyToolbar);
            SetSupportActionBar(mToolbar);
            // Function sets whether the toolbar should show the home
            // affordance as "enabled" or "disabled."
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);

            // Function sets whether the toolbar should show the home
            // caret as "hidden" or "shown."
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // These three extras are required. matchupAdmin supplies the title label and the venue
            // locations, and matchup supplies the current location to pre-check.
            matchupAdmin = JsonConvert.DeserializeObject<MatchupAdmin>(this.Intent.GetStringExtra("MatchupAdmin"));
            matchup = JsonConvert.DeserializeObject<Matchup>(this.Intent.GetStringExtra("Matchup"));
            tournament = JsonConvert.DeserializeObject<TournamentFull>(this.Intent.GetStringExtra("Tourney"));

            var TourneyGroupJson = this.Intent.GetStringExtra("TourneyGroup");
            // An empty or missing extra leaves the field null. The same empty-string convention is
            // used when these values are written back below.
            if (!string.IsNullOrEmpty(TourneyGroupJson))
            {
                selectedTournamentGroup = JsonConvert.DeserializeObject<TournamentGroup>(TourneyGroupJson);
            }
            var TourneySectionJson = this.Intent.GetStringExtra("TourneySection");
            if (!string.IsNullOrEmpty(TourneySectionJson))
            {
                selectedTournamentSection = JsonConvert.DeserializeObject<TournamentSection>(TourneySectionJson);
            }
            var TourneyGroupTeamJson = this.Intent.GetStringExtra("TourneyGroupTeam");
            if (!string.IsNullOrEmpty(TourneyGroupTeamJson))
            {
                selectedTournamentGroupTeam = JsonConvert.DeserializeObject<TournamentGroupTeam>(TourneyGroupTeamJson);
            }
            var tourneyVenueLocId = this.Intent.GetStringExtra("TourneyVenueLocId");
            if (!string.IsNullOrEmpty(tourneyVenueLocId))
            {
                // Guid.Parse throws a FormatException if a non-empty value is not a valid GUID.
                selectedTournamentVenueLocId = Guid.Parse(tourneyVenueLocId);
            }

            
            //Load Locations
            SupportActionBar.Title = "Select " + matchupAdmin.LocationLabel;

            // The buttons go into a RadioGroup, so checking one unchecks whichever was checked
            // before.
            var lvLocations = FindViewById<RadioGroup>(Resource.Id.lvMyOptions);
            // Venues keep the order they are given in, while each venue's locations are sorted by
            // their display value.
            foreach (var tv in matchupAdmin.VenueLocations)
            {
                foreach (var tl in tv.Locations.OrderBy(o=>o.Value))
                {
                    var rb = new RadioButton(this);
                    // The label is "short name | location", e.g. a venue "North" with location
                    // "Field 2" shows "North | Field 2". The tag keeps the location key as a
                    // string for the parent.
                    rb.Text = string.Format("{0} | {1}", tv.ShortName, tl.Value);
                    rb.Tag = tl.Key.ToString();
                    // A button is pre-checked only when the matchup already has a location;
                    // otherwise no button starts checked.
                    if(matchup.TeamMatchupLocationId.HasValue)
                    {
                        if(tl.Key == matchup.TeamMatchupLocationId.Value)
                        {
                            // Checked is set before the CheckedChange handler is attached, so
                            // pre-selecting the current location does not trigger navigation.
                            rb.Checked = true;
                        }
                    }
                    rb.CheckedChange += (sender, e) =>
                    {
                        var cb = (RadioButton)sender;
                        // Only the newly checked button acts. The button the group unchecks also
                        // raises CheckedChange and is ignored here.
                        if (e.IsChecked)
                        {
                            // ParentActivityIntent targets the declared parent,
                            // AdminScoreTabsContainer. The matchup goes back exactly as received,
                            // with the new location only in the "SelectedLoc" and
                            // "SelectedLocLabel" extras.
                            var up = ParentActivityIntent;
                            up.PutExtra("SelectedLoc", cb.Tag.ToString());
                            up.PutExtra("SelectedLocLabel", cb.Text);
                            up.PutExtra("Matchup", JsonConvert.SerializeObject(matchup));
                            up.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(matchupAdmin));
                            up.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                            // A fixed PageIndex of "1" is sent with every pick.
                            up.PutExtra("PageIndex", "1");

                            //these go back to next screens
                            up.PutExtra("TourneyGroup", selectedTournamentGroup == null ? "" : JsonConvert.SerializeObject(selectedTournamentGroup));
                            // Any of these selections that is absent, including TourneyGroup just
                            // above, goes back as an empty string. This matches the IsNullOrEmpty
                            // checks this activity uses when reading the same keys.
                            up.PutExtra("TourneySection", selectedTournamentSection == null ? "" : JsonConvert.SerializeObject(selectedTournamentSection));
                            up.PutExtra("TourneyGroupTeam", selectedTournamentGroupTeam == null ? "" : JsonConvert.SerializeObject(selectedTournamentGroupTeam));
                            up.PutExtra("TourneyVenueLocId", selectedTournamentVenueLocId == null ? "" : selectedTournamentVenueLocId.Value.ToString());
                            
                            NavigateUpTo(up);
                            
                        }
                    };

                    lvLocations.AddView(rb);
                }
            }

            
        }
        //This Method Handles Clicks On The Back Button To Make Sure We Go Back To The List View
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                var upIntent = this.ParentActivityIntent;
                // ClearTop returns to the existing parent. Unlike a location pick, no extras are
                // added here, so the parent receives no selection.
                upIntent.SetFlags(ActivityFlags.ClearTop);

                NavigateUpTo(upIntent);
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
