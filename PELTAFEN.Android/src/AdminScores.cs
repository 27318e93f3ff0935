/*
 * Lists the matchups for one filter and opens a matchup's score editor. The filter is a group,
 * section or team, or a venue location, all received as optional JSON or text extras. With a venue
 * id, the screen loads every group of the tournament and keeps only matches at that location.
 * Otherwise one matches query is run with whichever filters are present. A "Matchup" extra, set
 * when returning from the score screens, replaces the loaded copy with the same id. Tapping a row
 * forwards the matchup and the same filter extras to AdminScoreTabsContainer.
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

using PELTAFEN.Shared.DataObjects;
using DocDbTournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using Matchup = PELTAFEN.Shared.DataObjects.DocDb.Matchup;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;

namespace PELTAFEN.Android
{
    [Activity(Label = "AdminScores", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(AdminGroupTabsContainer))]
    public class AdminScores : AppCompatActivity
    {
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        TournamentFull tournament;
        TournamentGroup selectedTournamentGroup;
        TournamentSection selectedTournamentSection;
        TournamentGroupTeam selectedTournamentGroupTeam;
        /// <summary>
        /// Having a value switches loading into venue mode.
        /// </summary>
        Guid? selectedTournamentVenueLocId;
        List<Matchup> matchups = new List<Matchup>();

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.ListMain);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.myToolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Scores";

            tournament = JsonConvert.DeserializeObject<TournamentFull>(Intent.GetStringExtra("Tourney"));
            var json = Intent.GetStringExtra("TourneyGroup");
            // Each filter extra is optional, and an empty string means absent. The title is
            // overwritten in turn, so the most specific one present wins: team, then section, then
            // group. A group plus a section shows the section's name.
            if (!string.IsNullOrEmpty(json))
            {
                selectedTournamentGroup = JsonConvert.DeserializeObject<TournamentGroup>(json);
                if (selectedTournamentGroup != null) SupportActionBar.Title = selectedTournamentGroup.Name;
            }
            json = Intent.GetStringExtra("TourneySection");
            if (!string.IsNullOrEmpty(json))
            {
                selectedTournamentSection = JsonConvert.DeserializeObject<TournamentSection>(json);
                if (selectedTournamentSection != null) SupportActionBar.Title = selectedTournamentSection.Name;
            }
            json = Intent.GetStringExtra("TourneyGroupTeam");
            if (!string.IsNullOrEmpty(json))
            {
                selectedTournamentGroupTeam = JsonConvert.DeserializeObject<TournamentGroupTeam>(json);
                if (selectedTournamentGroupTeam != null) SupportActionBar.Title = selectedTournamentGroupTeam.Name;
            }
            json = Intent.GetStringExtra("TourneyVenueLocId");
            if (!string.IsNullOrEmpty(json))
            {
                // The text must be a GUID, since Guid.Parse throws on anything else. This parse
                // runs before the try block.
                selectedTournamentVenueLocId = Guid.Parse(json);
            }

            var list = FindViewById<ListView>(Resource.Id.listMain);
            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Clear);
            try
            {
                // Only the id and the date range are copied into the DocDb tournament used by the
                // matches queries.
                var docTourney = new DocDbTournament { Id = tournament.Id.ToString(), StartDate = tournament.StartDate, EndDate = tournament.EndDate };
                if (selectedTournamentVenueLocId.HasValue)
                {
                    var groups = new List<TournamentGroup>();
                    // If the group load yields no data, `groups` stays empty and venue mode ends
                    // with no matchups.
                    await MainApplication.Current.Manager.Logic.LoadTournamentGroupsDataAsync(tournament, (obj) => { if (obj.data != null) groups = obj.data; }, false);
                    var byGroup = new Dictionary<Guid, List<Matchup>>();
                    foreach (var g in groups)
                    {
                        // Groups are queried one after another with no section or team filter.
                        // Each group's matches are then cut down to the chosen location.
                        await MainApplication.Current.Manager.Logic.LoadTournamentMatchesDocDbAsync(docTourney, null, null, g, (obj) =>
                        {
                            if (obj.data != null) byGroup[g.Id] = obj.data.Where(m => m.TeamMatchupLocationId == selectedTournamentVenueLocId).ToList();
                        });
                    }
                    // Matches from all groups are merged and sorted by StartDateUnixUTC, earliest
                    // first.
                    matchups = byGroup.Values.SelectMany(m => m).OrderBy(m => m.StartDateUnixUTC).ToList();
                }
                else
                {
                    // Whichever of section, team and group is null is simply passed as null. Only
                    // the filters that are present narrow the query.
                    await MainApplication.Current.Manager.Logic.LoadTournamentMatchesDocDbAsync(docTourney, selectedTournamentSection, selectedTournamentGroupTeam, selectedTournamentGroup, (obj) =>
                    {
                        if (obj.data != null) matchups = obj.data;
                    });
                }

                // back from AdminScoreTabsContainer / AdminScoreOverride: show the matchup as saved
                json = Intent.GetStringExtra("Matchup");
                // The saved copy replaces the entry with the same id. If no entry matches (index
                // −1), it is dropped.
                if (!string.IsNullOrEmpty(json))
                {
                    var saved = JsonConvert.DeserializeObject<Matchup>(json);
                    int i = matchups.FindIndex(m => m.Id == saved.Id);
                    if (i >= 0) matchups[i] = saved;
                }
            }
            catch (Exception ex)
            {
                // On failure the list shows whatever was loaded before the exception, possibly
                // nothing.
                Crashes.TrackError(ex);
            }
            AndHUD.Shared.Dismiss(this);

            // The adapter holds this same list. Row e.Position therefore indexes `matchups`
            // directly in the click handler.
            list.Adapter = new MatchupsAdapter(this, matchups);
            list.ItemClick += (sender, e) =>
            {
                var intent = new Intent(this, typeof(AdminScoreTabsContainer));
                intent.PutExtra("Matchup", JsonConvert.SerializeObject(matchups[e.Position]));
                intent.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                // Absent filters are sent as empty strings, the same form the top of OnCreate
                // treats as absent.
                intent.PutExtra("TourneyGroup", selectedTournamentGroup != null ? JsonConvert.SerializeObject(selectedTournamentGroup) : "");
                intent.PutExtra("TourneySection", selectedTournamentSection != null ? JsonConvert.SerializeObject(selectedTournamentSection) : "");
                intent.PutExtra("TourneyGroupTeam", selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(selectedTournamentGroupTeam) : "");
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

        /// <summary>
        /// Shows each matchup on a two-line built-in row. The row position doubles as the item id.
        /// </summary>
        public class MatchupsAdapter : BaseAdapter<Matchup>
        {
            List<Matchup> items;
            Context context;

            public MatchupsAdapter(Context ctx, List<Matchup> items)
            {
                this.context = ctx;
                this.items = items;
            }

            public override long GetItemId(int position) { return position; }

            public override Matchup this[int position] { get { return items[position]; } }

            public override int Count { get { return items.Count; } }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var m = items[position];
                // Recycled rows are reused. New rows are inflated without a parent.
                View view = convertView ?? LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem2, null);
                // Formatted as team A, both last scores, then team B, for example "Lions 3 - 2
                // Tigers".
                view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = string.Format("{0} {1} - {2} {3}", m.ATeamName, m.LastATeamPoints, m.LastBTeamPoints, m.BTeamName);
                // The start time is formatted as stored, with no time-zone conversion here.
                view.FindViewById<TextView>(global::Android.Resource.Id.Text2).Text = string.Format("{0} | {1} | {2:MMM d, yyyy h:mm tt}", m.LastQuarterPeriodName, m.TeamMatchupLocationVenueShortName, m.StartDateTimeUTC);
                return view;
            }
        }
    }
}
