/*
 * Shows a list of the matchup's quarter or period choices as radio buttons and returns the one the
 * user taps to the parent activity. OnCreate reads the matchup, its admin settings, the tournament
 * and the scorekeeper context from JSON intent extras into fields, then builds one radio button
 * per entry in the admin's QuarterPeriods. Checking a button serializes those same fields back
 * into the parent's intent, together with the chosen key and its display text, and navigates up.
 * The toolbar's Home button navigates up with no selection.
 */
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Support.V7.App;
using Android.Runtime;
using Android.Content;
using Android.Content.PM;
using Android.Support.V4.Widget;
using Toolbar = Android.Support.V7.Widget.Toolbar;

using System;
using System.Net.Http;

using Xamarin.Auth;

using Newtonsoft.Json;

using PELTAFEN.Shared.DataObjects;
using Android.Views;
using System.Collections.Generic;

namespace PELTAFEN.Android
{
    [Activity(Label = "Select", Theme = "@style/SubTheme", ScreenOrientation = ScreenOrientation.Portrait, ParentActivity = typeof(SKAdminScoreTabsContainer))]
    public class SKAdminScoreQuarterPeriod : AppCompatActivity
    {
        Toolbar mToolbar;

        /// <summary>
        /// These context objects are only carried through: OnCreate fills them from extras and the
        /// selection handler writes them back out.
        /// </summary>
        private TournamentFull tournament { get; set; }

        private Matchup matchup { get; set; }

        private MatchupAdmin matchupAdmin { get; set; }

        private PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup selectedTournamentGroup { get; set; }

        private PELTAFEN.Shared.DataObjects.DocDb.TournamentSection selectedTournamentSection { get; set; }

        private PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam selectedTournamentGroupTeam { get; set; }

        private PELTAFEN.Shared.DataObjects.ScoreKeeperAccess selectedAccess { get; set; }

        /// <summary>
        /// Nullable because the venue location extra is optional, and an absent or empty extra
        /// leaves it null.
        /// </summary>
        private Guid? selectedTournamentVenueLocId;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.SKAdminScoreQuarterPeriod);

            mToolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            // These five extras are deserialized with no presence check, unlike the section, group
            // team and venue extras below, which may be empty.
            this.matchupAdmin = Newtonsoft.Json.JsonConvert.DeserializeObject<MatchupAdmin>(this.Intent.GetStringExtra("MatchupAdmin"));
            this.matchup = Newtonsoft.Json.JsonConvert.DeserializeObject<Matchup>(this.Intent.GetStringExtra("Matchup"));
            this.tournament = Newtonsoft.Json.JsonConvert.DeserializeObject<TournamentFull>(this.Intent.GetStringExtra("Tourney"));
            this.selectedAccess = Newtonsoft.Json.JsonConvert.DeserializeObject<ScoreKeeperAccess>(this.Intent.GetStringExtra("Access"));
            this.selectedTournamentGroup = Newtonsoft.Json.JsonConvert.DeserializeObject<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>(this.Intent.GetStringExtra("TourneyGroup"));
            string tsJson = this.Intent.GetStringExtra("TourneySection");
            if (!String.IsNullOrEmpty(tsJson))
            {
                this.selectedTournamentSection = Newtonsoft.Json.JsonConvert.DeserializeObject<PELTAFEN.Shared.DataObjects.DocDb.TournamentSection>(tsJson);
            }
            string gtJson = this.Intent.GetStringExtra("TourneyGroupTeam");
            if (!String.IsNullOrEmpty(gtJson))
            {
                this.selectedTournamentGroupTeam = Newtonsoft.Json.JsonConvert.DeserializeObject<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam>(gtJson);
            }
            string tourneyVenueLocId = this.Intent.GetStringExtra("TourneyVenueLocId");
            if (!String.IsNullOrEmpty(tourneyVenueLocId))
            {
                // Guid.Parse throws a FormatException on a non-empty extra that is not a valid
                // Guid.
                this.selectedTournamentVenueLocId = Guid.Parse(tourneyVenueLocId);
            }

            // QuarterPeriodLabel supplies the noun for the title and for the plain entries in the
            // loop below.
            this.SupportActionBar.Title = String.Format("Select {0}", matchupAdmin.QuarterPeriodLabel);

            RadioGroup rgp = FindViewById<RadioGroup>(Resource.Id.rgSKAdminQuarterPeriod);

            foreach (KeyValuePair<string, string> qp in matchupAdmin.QuarterPeriods)
            {
                RadioButton rdo = new RadioButton(this);

                // Keys that start with F in any case, contain OT, or equal H show the value alone;
                // every other key gets the label appended, so value "2" with label "Quarter" reads
                // "2 Quarter".
                if (qp.Key.StartsWith("F", StringComparison.OrdinalIgnoreCase) || qp.Key.Contains("OT") || qp.Key == "H")
                {
                    rdo.Text = qp.Value;
                }
                else
                {
                    rdo.Text = String.Format("{0} {1}", qp.Value, matchupAdmin.QuarterPeriodLabel);
                }
                // The Tag keeps the raw key, which is what the handler sends back as SelectedQP;
                // the Text is only for display.
                rdo.Tag = qp.Key;
                // A new button starts unchecked, so this checks only the button whose key matches
                // the matchup's last period. It runs before the handler is attached, so the
                // preselection does not trigger navigation.
                rdo.Checked |= qp.Key == matchup.LastQuarterPeriodId;
                rdo.CheckedChange += delegate (object sender, CompoundButton.CheckedChangeEventArgs e)
                {
                    RadioButton rbox = (RadioButton)sender;
                    // Checking a button in the group also unchecks the previous one and raises
                    // this event with IsChecked false, so only the newly checked button navigates.
                    if (e.IsChecked)
                    {
                        // ParentActivityIntent targets the ParentActivity in the Activity
                        // attribute, SKAdminScoreTabsContainer.
                        Intent intent = this.ParentActivityIntent;
                        intent.PutExtra("SelectedQP", rbox.Tag.ToString());
                        intent.PutExtra("SelectedQPLabel", rbox.Text);
                        intent.PutExtra("Matchup", Newtonsoft.Json.JsonConvert.SerializeObject(this.matchup));
                        intent.PutExtra("MatchupAdmin", Newtonsoft.Json.JsonConvert.SerializeObject(this.matchupAdmin));
                        intent.PutExtra("Tourney", Newtonsoft.Json.JsonConvert.SerializeObject(this.tournament));
                        intent.PutExtra("TourneyGroup", Newtonsoft.Json.JsonConvert.SerializeObject(this.selectedTournamentGroup));
                        // An empty string stands for no section, matching how OnCreate reads these
                        // optional extras with IsNullOrEmpty.
                        intent.PutExtra("TourneySection", this.selectedTournamentSection != null ? Newtonsoft.Json.JsonConvert.SerializeObject(this.selectedTournamentSection) : "");
                        intent.PutExtra("TourneyGroupTeam", this.selectedTournamentGroupTeam != null ? Newtonsoft.Json.JsonConvert.SerializeObject(this.selectedTournamentGroupTeam) : "");
                        intent.PutExtra("Access", Newtonsoft.Json.JsonConvert.SerializeObject(this.selectedAccess));
                        intent.PutExtra("TourneyVenueLocId", this.selectedTournamentVenueLocId.HasValue ? this.selectedTournamentVenueLocId.Value.ToString() : "");

                        this.NavigateUpTo(intent);
                    }
                };

                rgp.AddView(rdo);

            }

        }
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {
                Intent intent = this.ParentActivityIntent;
                // ClearTop returns to the existing parent instance. This intent carries no
                // selection and none of the context extras.
                intent.SetFlags(ActivityFlags.ClearTop);
                this.NavigateUpTo(intent);
                return true;
            }
            else
            {
                return base.OnOptionsItemSelected(item);
            }
        }

    }
}
