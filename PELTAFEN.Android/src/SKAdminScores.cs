/*
 * Lists the matchups a score keeper may edit and opens SKAdminScoreTabsContainer for the tapped
 * one. OnCreate decodes the tournament, access and optional group, section, team and
 * venue-location context from JSON extras. It then loads either the selected group alone or, when
 * none was selected, every tournament group the access allows. Each group's matchups are loaded
 * one after another, merged, sorted by start time and filtered by location and allowed sections. A
 * just-saved matchup passed back in replaces its loaded copy before the list is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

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

using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using DocDbTournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using Matchup = PELTAFEN.Shared.DataObjects.DocDb.Matchup;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;

namespace PELTAFEN.Android
{
    [Activity(Label = "SKAdminScores", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(SKAdminGroupsTabsContainer))]
    public class SKAdminScores : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        TournamentFull tournament;
        ScoreKeeperAccess access;
        TournamentGroup selectedTournamentGroup;
        TournamentSection selectedTournamentSection;
        TournamentGroupTeam selectedTournamentGroupTeam;
        Guid? selectedTournamentVenueLocId;
        /// <summary>
        /// The adapter shows this same list object, so a click position indexes it directly.
        /// </summary>
        List<Matchup> matchups = new List<Matchup>();

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ListMain);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.myToolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            tournament = JsonConvert.DeserializeObject<TournamentFull>(Intent.GetStringExtra("Tourney"));
            access = JsonConvert.DeserializeObject<ScoreKeeperAccess>(Intent.GetStringExtra("Access"));
            var s = Intent.GetStringExtra("TourneyGroup");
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

            // The title uses the most specific context given: team, then section, then group, else
            // "Scores".
            SupportActionBar.Title = selectedTournamentGroupTeam?.Name ?? selectedTournamentSection?.Name ?? selectedTournamentGroup?.Name ?? "Scores";

            // The DocDb load call takes its own tournament type, so only the id and the date range
            // are copied over.
            var docTourney = new DocDbTournament { Id = tournament.Id.ToString(), StartDate = tournament.StartDate, EndDate = tournament.EndDate };
            // Keyed by group id, so a later group with the same id would overwrite an earlier one.
            var groupMatchups = new Dictionary<Guid, List<Matchup>>();

            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            try
            {
                var groups = new List<TournamentGroup>();
                if (selectedTournamentGroup != null)
                {
                    groups.Add(selectedTournamentGroup);
                }
                else
                {
                    //a venue location: the matchups of every group this code allows
                    await MainApplication.Current.Manager.Logic.LoadTournamentGroupsDataAsync(tournament, (obj) =>
                    {
                        // A null result becomes an empty list, and then no matchups are loaded.
                        groups = obj.data ?? new List<TournamentGroup>();
                    }, false);
                    if (!string.IsNullOrEmpty(access.GroupIds))
                    {
                        // GroupIds is a comma-separated list of Guids, and groups not in it are
                        // dropped; an empty GroupIds keeps every group.
                        var groupIds = access.GroupIds.Split(',').Select(g => Guid.Parse(g));
                        groups.RemoveAll(x => !groupIds.Contains(x.Id));
                    }
                }

                foreach (var g in groups)
                {
                    // Loads run one at a time in group order, and a set section or team narrows
                    // each load. An exception stops the loop, keeps the groups already loaded and
                    // shows the busy alert.
                    await MainApplication.Current.Manager.Logic.LoadTournamentMatchesDocDbAsync(docTourney, selectedTournamentSection, selectedTournamentGroupTeam, g, (obj) =>
                    {
                        if (obj.data != null)
                        {
                            groupMatchups[g.Id] = obj.data;
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            AndHUD.Shared.Dismiss(this);

            // Sorting spans all groups: a matchup at 1600 from group B comes before one at 1700
            // from group A.
            matchups = groupMatchups.Values.SelectMany(m => m).OrderBy(m => m.StartDateUnixUTC).ToList();
            if (selectedTournamentVenueLocId.HasValue)
            {
                // Matchups with no location are removed too, because a null id never equals the
                // selected one.
                matchups.RemoveAll(m => m.TeamMatchupLocationId != selectedTournamentVenueLocId);
            }
            //only the sections this code allows
            if (!string.IsNullOrEmpty(access.SectionIds))
            {
                var sectionIds = access.SectionIds.Split(',').Select(x => Guid.Parse(x)).ToList();
                // Whenever the access names sections, matchups without a SectionId are removed.
                matchups.RemoveAll(m => !m.SectionId.HasValue || !sectionIds.Contains(m.SectionId.Value));
            }
            //the matchup just saved
            s = Intent.GetStringExtra("Matchup");
            if (!string.IsNullOrEmpty(s))
            {
                // Only a matchup still in the filtered list is replaced; one filtered out stays
                // out.
                var saved = JsonConvert.DeserializeObject<Matchup>(s);
                var i = matchups.FindIndex(m => m.Id == saved.Id);
                if (i >= 0)
                {
                    matchups[i] = saved;
                }
            }

            var list = FindViewById<ListView>(Resource.Id.listMain);
            list.Adapter = new AdminScores.MatchupsAdapter(this, matchups);
            list.ItemClick += (sender, e) =>
            {
                // No MatchupAdmin extra is sent, so the next screen fetches the metadata itself;
                // empty strings stand for absent context.
                var intent = new Intent(this, typeof(SKAdminScoreTabsContainer));
                intent.PutExtra("Matchup", JsonConvert.SerializeObject(matchups[e.Position]));
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                intent.PutExtra("TourneyGroup", selectedTournamentGroup == null ? "" : JsonConvert.SerializeObject(selectedTournamentGroup));
                intent.PutExtra("TourneySection", selectedTournamentSection == null ? "" : JsonConvert.SerializeObject(selectedTournamentSection));
                intent.PutExtra("TourneyGroupTeam", selectedTournamentGroupTeam == null ? "" : JsonConvert.SerializeObject(selectedTournamentGroupTeam));
                intent.PutExtra("Access", JsonConvert.SerializeObject(access));
                intent.PutExtra("TourneyVenueLocId", selectedTournamentVenueLocId.HasValue ? selectedTournamentVenueLocId.Value.ToString() : "");
                StartActivity(intent);
            };
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }
    }
}
