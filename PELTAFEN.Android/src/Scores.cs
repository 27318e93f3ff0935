/*
 * Shows the matchups of one tournament group, section or team as a two-line list. OnCreate takes
 * its JSON extras from the launching intent, or from the static lastIntent when that intent has no
 * TourneyGroup extra. It deserializes the DocDb tournament, group, section and team, then asks
 * Logic.LoadTournamentMatchesDocDbAsync for the matchups; the callback binds a ScoresAdapter on
 * the UI thread. Sections of type "b" or "p" get a button that opens WebSingleContainer with the
 * same extras. Up hands the tournament and group extras back to TournamentGroupTabsContainer,
 * whose OnCreate reads them to rebuild itself.
 */
using System;
using System.Collections.Generic;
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
using Matchup = PELTAFEN.Shared.DataObjects.DocDb.Matchup;
using DocDbTournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;

namespace PELTAFEN.Android
{
    [Activity(Label = "Scores", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(TournamentGroupTabsContainer))]
    public class Scores : AppCompatActivity
    {
        // An Up that brings no extras keeps the last ones.
        private static Intent lastIntent;
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        /// <summary>
        /// The intent whose extras this screen runs on: either the launching intent or the stored
        /// lastIntent. Up and the section button read from it later.
        /// </summary>
        Intent extras;
        ListView mListView;
        TextView mNoResult;

        protected override async void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Scores);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // An intent with no TourneyGroup extra is treated as carrying no extras at all.
            // Storing the chosen intent right after means each later visit falls back to the most
            // recent full set.
            extras = Intent.HasExtra("TourneyGroup") ? Intent : lastIntent;
            lastIntent = extras;
            var tourney = JsonConvert.DeserializeObject<DocDbTournament>(extras.GetStringExtra("TourneyDocDb"));
            var group = JsonConvert.DeserializeObject<TournamentGroup>(extras.GetStringExtra("TourneyGroup"));
            var section = JsonConvert.DeserializeObject<TournamentSection>(extras.GetStringExtra("TourneySection"));
            var groupTeam = JsonConvert.DeserializeObject<TournamentGroupTeam>(extras.GetStringExtra("TourneyGroupTeam"));
            // The title goes to the most specific item present. A section wins over a team, and a
            // team wins over the group. With only a group and a team, the team's name is shown.
            SupportActionBar.Title = section != null ? section.Name : groupTeam != null ? groupTeam.Name : group.Name;

            mListView = FindViewById<ListView>(Resource.Id.scoresList);
            mNoResult = FindViewById<TextView>(Resource.Id.scores_noresult);

            var btnSection = FindViewById<Button>(Resource.Id.btnSectionWeb);
            // The button is hidden by default, so it only appears for the two section types tested
            // below.
            btnSection.Visibility = ViewStates.Gone;
            if (section != null && (section.SectionType == "b" || section.SectionType == "p"))
            {
                btnSection.Visibility = ViewStates.Visible;
                // The label follows the type: "b" gives "Bracket", and "p" gives "Placements".
                btnSection.Text = section.SectionType == "b" ? "Bracket" : "Placements";
                btnSection.Click += (sender, e) =>
                {
                    var intent = new Intent(this, typeof(WebSingleContainer));
                    // The web screen gets every extra this screen received, plus the section as
                    // JSON under "Section".
                    intent.PutExtras(extras);
                    intent.PutExtra("Section", JsonConvert.SerializeObject(section));
                    StartActivity(intent);
                };
            }

            // The loading overlay covers the load. It is dismissed after the try/catch, so it goes
            // away both on success and on a caught error.
            AndHUD.Shared.Show(this, "Loading...", -1, MaskType.Black);
            try
            {
                await MainApplication.Current.Manager.Logic.LoadTournamentMatchesDocDbAsync(tourney, section, groupTeam, group, (obj) =>
                {
                    // The adapter and the no-result text are set inside RunOnUiThread, because
                    // Android views may only be touched on the UI thread.
                    RunOnUiThread(() =>
                    {
                        mListView.Adapter = new ScoresAdapter(this, obj.data);
                        // A null or empty list shows "No Scores". The adapter copes with a null
                        // list because its Count is 0.
                        mNoResult.Text = obj.data == null || obj.data.Count == 0 ? "No Scores" : "";
                    });
                });
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // On failure the error is sent to App Center and an alert is shown. The list keeps
                // whatever adapter it had, which is none on a first load.
                UI.ShowAlert("Error", "The server is busy, please try again.", this);
            }
            AndHUD.Shared.Dismiss(this);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                // The parent intent is rebuilt from the kept extras because
                // TournamentGroupTabsContainer deserializes Tourney and TourneyGroup in OnCreate.
                // ClearTop brings back an existing parent instead of stacking a new one, and
                // InfoPageIndex falls back to 0.
                var upIntent = ParentActivityIntent;
                upIntent.PutExtra("Tourney", extras.GetStringExtra("Tourney"));
                upIntent.PutExtra("TourneyDocDb", extras.GetStringExtra("TourneyDocDb"));
                upIntent.PutExtra("TourneyGroup", extras.GetStringExtra("TourneyGroup"));
                upIntent.PutExtra("InfoPageIndex", extras.GetIntExtra("InfoPageIndex", 0));
                upIntent.SetFlags(ActivityFlags.ClearTop);
                NavigateUpTo(upIntent);
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Binds matchups to Android's built-in two-line list row. The first line is the score, and
        /// the second is the label, time, venue and period.
        /// </summary>
        public class ScoresAdapter : BaseAdapter<Matchup>
        {
            List<Matchup> items;
            Context context;

            public ScoresAdapter(Context ctx, List<Matchup> items)
            {
                this.context = ctx;
                this.items = items;
            }

            public override long GetItemId(int position) { return position; }

            public override Matchup this[int position] { get { return items[position]; } }

            /// <summary>
            /// A null list counts as empty, so the ListView draws no rows instead of failing.
            /// </summary>
            public override int Count { get { return items == null ? 0 : items.Count; } }

            public override View GetView(int position, View convertView, ViewGroup parent)
            {
                var m = items[position];
                // A recycled row is reused when the ListView offers one, and a new row is inflated
                // only when it does not.
                View view = convertView ?? LayoutInflater.From(context).Inflate(global::Android.Resource.Layout.SimpleListItem2, null);
                // A missing team name falls back to that side's label. For example, names Hawks
                // and Owls with points 3 and 2 give "Hawks 3 - 2 Owls".
                view.FindViewById<TextView>(global::Android.Resource.Id.Text1).Text = string.Format("{0} {1} - {2} {3}", m.ATeamName ?? m.ALabel, m.LastATeamPoints, m.LastBTeamPoints, m.BTeamName ?? m.BLabel);
                // The UTC start time is shown in local time as short weekday and 12-hour clock,
                // giving something like "Sat 2:05 PM", between the matchup label and the venue and
                // period names.
                view.FindViewById<TextView>(global::Android.Resource.Id.Text2).Text = string.Format("{0} {1:ddd h:mm tt} {2} {3}", m.MatchupLabel, m.StartDateTimeUTC.ToLocalTime(), m.TeamMatchupLocationVenueShortName, m.LastQuarterPeriodName);
                return view;
            }
        }
    }
}
