/*
 * Lets an administrator override the winner of one matchup or reset its scores. OnCreate rebuilds
 * the screen's state from JSON intent extras and reads an auth token from the stored account. It
 * then wires two switches that act as a single team choice, plus two buttons that POST form fields
 * to the "AdminScores" endpoint. Results are turned into alerts, either by HTTP status code or by
 * looking for substrings in the response body. On success the screen navigates up to AdminScores
 * and re-sends the same extras so that screen can rebuild its state. A "Placements" reply instead
 * offers a jump to AdminTournament.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using AndroidHUD;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Support.V7.App;
using Xamarin.Auth;
using Android.Views.InputMethods;
using Newtonsoft.Json;
using Android.Views;
using Microsoft.AppCenter.Crashes;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using Matchup = PELTAFEN.Shared.DataObjects.Matchup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using PELTAFEN.Service;
using PELTAFEN.Android.Helpers;
using static Android.Widget.Switch;
using Android.Support.V7.Widget;

namespace PELTAFEN.Android
{
    /// <summary>
    /// Locked to portrait. ParentActivity supplies the ParentActivityIntent that
    /// OnOptionsItemSelected uses for the toolbar's Up button.
    /// </summary>
    [Activity(Label = "Select", Theme = "@style/SubTheme", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait,ParentActivity = typeof(AdminScoreTabsContainer))]
    public class AdminScoreOverride : AppCompatActivity
    {
        private TournamentFull tournament { get; set; }
        private Matchup matchup { get; set; }
        private MatchupAdmin matchupAdmin { get; set; }
        private PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup selectedTournamentGroup { get; set; }
        /// <summary>
        /// Stays null when the "TourneyVenueLocId" extra is missing or empty, and is then written
        /// back as "" when navigating away.
        /// </summary>
        private Guid? selectedTournamentVenueLocId = null;
        private TournamentSection selectedTournamentSection { get; set; }
        private TournamentGroupTeam selectedTournamentGroupTeam { get; set; }
        private global::Android.Support.V7.Widget.Toolbar mToolbar;
        private string authToken;
        /// <summary>
        /// Holds this activity so the click delegates and alert callbacks can pass it as the
        /// context for alerts and the progress HUD.
        /// </summary>
        private AdminScoreOverride instance;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            instance = this;
            SetContentView(Resource.Layout.AdminScoreOverride);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);
            SupportActionBar.Title = "Score Override";

            // These three extras have no empty check, unlike the optional ones below, so callers
            // must supply them; matchup is read right away for the team names.
            matchupAdmin = JsonConvert.DeserializeObject<MatchupAdmin>(this.Intent.GetStringExtra("MatchupAdmin"));
            matchup = JsonConvert.DeserializeObject<Matchup>(this.Intent.GetStringExtra("Matchup"));
            tournament = JsonConvert.DeserializeObject<TournamentFull>(this.Intent.GetStringExtra("Tourney"));


            // Optional extras. This screen itself writes "" for an absent selection when it
            // navigates away, so IsNullOrEmpty treats both a missing extra and an empty one as "no
            // selection".
            var tgSerialized = this.Intent.GetStringExtra("TourneyGroup");
            if (!string.IsNullOrEmpty(tgSerialized))
            {
                selectedTournamentGroup = JsonConvert.DeserializeObject<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>(tgSerialized);
            }

            var tsSerialized = this.Intent.GetStringExtra("TourneySection");
            if (!string.IsNullOrEmpty(tsSerialized))
            {
                selectedTournamentSection = JsonConvert.DeserializeObject<TournamentSection>(tsSerialized);
            }


            var tgtSerialized = this.Intent.GetStringExtra("TourneyGroupTeam");
            if (!string.IsNullOrEmpty(tgtSerialized))
            {
                selectedTournamentGroupTeam = JsonConvert.DeserializeObject<TournamentGroupTeam>(tgtSerialized);
            }

            var vlid = this.Intent.GetStringExtra("TourneyVenueLocId");
            if (!string.IsNullOrEmpty(vlid))
            {
                // Guid.Parse throws FormatException on text that is not a GUID, which would abort
                // OnCreate.
                selectedTournamentVenueLocId = Guid.Parse(vlid);
            }

            // Only the first account stored for the "PELTAFEN" service is consulted; with none,
            // authToken stays null and is still passed to the API calls.
            var storedAccount = AccountStore.Create(this).FindAccountsForService("PELTAFEN").FirstOrDefault();

            if (storedAccount != null)
            {
                // SingleOrDefault returns a default pair (null key and value) when there is no
                // "EBAToken" property, and the comparison on the next line detects exactly that
                // case.
                var keyValPair = storedAccount.Properties.SingleOrDefault(w => w.Key == "EBAToken");
                if (!keyValPair.Equals(new KeyValuePair<string, string>()))
                {
                    authToken = keyValPair.Value;
                }
            }

            var teamAName = FindViewById<TextView>(Resource.Id.teamA);
            var teamBName = FindViewById<TextView>(Resource.Id.teamB);
            var sTeamA = FindViewById<Switch>(Resource.Id.sTeamA);
            var sTeamB = FindViewById<Switch>(Resource.Id.sTeamB);
            var btnOverrideWinner = FindViewById<Button>(Resource.Id.btnOverrideWinner);
            var btnResetScores = FindViewById<Button>(Resource.Id.btnResetScores);
            var etReason = FindViewById<EditText>(Resource.Id.etReason);

            teamAName.Text = matchup.ATeamName;
            teamBName.Text = matchup.BTeamName;

            
            // Keeps the two switches opposite. Checking A unchecks B, and unchecking A checks B.
            // The resulting change on B runs B's handler, which sets A to the value it already
            // has; Android raises no further change event for that, so the chain stops after one
            // hop.
            sTeamA.CheckedChange += delegate(object sender, global::Android.Widget.CompoundButton.CheckedChangeEventArgs e)
            {
                if(e.IsChecked)
                {
                    sTeamB.Checked = false;
                }
                else
                {
                    sTeamB.Checked = true;
                }
            };

            // Mirror of the A handler. Either toggle leaves exactly one switch checked, and the
            // override reads sTeamA.Checked alone to choose the winner.
            sTeamB.CheckedChange += delegate (object sender, global::Android.Widget.CompoundButton.CheckedChangeEventArgs e)
            {
                if (e.IsChecked)
                {
                    sTeamA.Checked = false;
                }
                else
                {
                    sTeamA.Checked = true;
                }
            };

            btnOverrideWinner.Click += async delegate
            {
                // Dismisses the soft keyboard before any alert or the HUD appears, so it does not
                // cover them.
                var imm = (InputMethodManager)GetSystemService(Context.InputMethodService);
                
                imm.HideSoftInputFromWindow(etReason.WindowToken, 0);

                // The reason is required and may be 1 to 50 characters long; for example, 50
                // characters pass and 51 are rejected.
                if (string.IsNullOrEmpty(etReason.Text))
                {
                    UI.ShowAlert("Invalid", "Missing Override Reason.  A reason is required when overriding the winner.", this.instance);
                    return;
                }
                if(etReason.Text.Length > 50)
                {
                    UI.ShowAlert("Invalid", "The override reason is too long.  Shorten your reason to less than 50 characters.", this.instance);
                    return;
                }
                if (sTeamA.Checked)
                {
                    if (!matchup.ASectionTeamId.HasValue)
                    {
                        UI.ShowAlert("Invalid", "The team has not been assigned yet.", this.instance);
                        return;
                    }
                }
                if (sTeamB.Checked)
                {
                    if (!matchup.BSectionTeamId.HasValue)
                    {
                        UI.ShowAlert("Invalid", "The team has not been assigned yet.", this.instance);
                        return;
                    }
                }

                // Sent as "d", with "0" substituted when no device store id is known.
                var deviceStoreId = MainApplication.Current.Manager.AppDetails.DeviceStoreId;

                // Shows an indefinite spinner (-1) with a clear mask. Every path below, success,
                // error status or exception, dismisses it before showing an alert or navigating.
                AndHUD.Shared.Show(this.instance, "Saving...", -1, MaskType.Clear, null, null, true);
                // Form fields for the override. "wti" is A's section-team id when sTeamA is
                // checked, otherwise B's. The last known inning side, period and points are echoed
                // back, with "" or "0" as fallbacks; lqpid is added as-is, even if null.
                var postData = new System.Collections.Generic.Dictionary<string, string>();
                postData.Add("id", matchup.Id);
                postData.Add("wti", sTeamA.Checked ? matchup.ASectionTeamId.Value.ToString() : matchup.BSectionTeamId.Value.ToString());
                postData.Add("orr", etReason.Text);
                postData.Add("litb", string.IsNullOrEmpty(matchup.LastInningTopBottom) ? "" : matchup.LastInningTopBottom );
                postData.Add("lqpid", matchup.LastQuarterPeriodId);
                postData.Add("latp", matchup.LastATeamPoints.HasValue ? matchup.LastATeamPoints.Value.ToString() : "0" );
                postData.Add("lbtp", matchup.LastBTeamPoints.HasValue ? matchup.LastBTeamPoints.Value.ToString() : "0" );
                postData.Add("d", string.IsNullOrEmpty(deviceStoreId) ? "0" : deviceStoreId);

                try
                {
                    // Error status codes are handled twice: here from a returned response, and in
                    // the MobileServiceInvalidOperationException catch from the exception's
                    // Response. Both map 401, 403 and 409 to the same messages.
                    var response = await MainApplication.Current.Manager.Api.PostApiAsync("AdminScores", postData, null, authToken);
                    var data = await response.Content.ReadAsStringAsync();

                    if (!response.IsSuccessStatusCode)
                    {
                        AndHUD.Shared.Dismiss(instance);
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this.instance);
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", this.instance);
                        }
                        else if (response.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            UI.ShowAlert("Error", "Invalid override, please try again.", this.instance);
                        }
                        else
                        {
                            UI.ShowAlert("Error", "The server is busy, please try again.", this.instance);
                        }
                    }
                    else
                    {
                        AndHUD.Shared.Dismiss(instance);

                        // The body is matched by substring, not parsed. "Placements" is tested
                        // first, so a body containing both markers takes this branch.
                        if (data.Contains("Placements"))
                        {
                            var alert = new global::Android.App.AlertDialog.Builder(instance).Create();
                            alert.SetTitle("Override Required");

            
                            // SetButton2 is the negative-position button, labelled "OK" here. It
                            // starts AdminTournament with only the tournament extra and does not
                            // finish this activity.
                            alert.SetButton2("OK", delegate
                            {
                                Intent intent = new Intent(this, typeof(AdminTournament));
                                intent.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                                instance.StartActivity(intent);
                            });

                            // "Skip" leaves placements alone and returns to AdminScores exactly as
                            // a plain success does.
                            alert.SetButton("Skip", (e, o) =>
                            {
                                alert.Dismiss();
                                Intent iScoreUp = new Intent(this, typeof(AdminScores));
                                iScoreUp.PutExtra("Matchup", JsonConvert.SerializeObject(matchup));
                                iScoreUp.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(matchupAdmin));
                                iScoreUp.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                                iScoreUp.PutExtra("TourneyGroup", selectedTournamentGroup != null ? JsonConvert.SerializeObject(selectedTournamentGroup) : "");
                                iScoreUp.PutExtra("TourneySection", selectedTournamentSection != null ? JsonConvert.SerializeObject(selectedTournamentSection) : "");
                                iScoreUp.PutExtra("TourneyGroupTeam", selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(selectedTournamentGroupTeam) : "");
                                // Absent selections are sent as "", which OnCreate here and in the
                                // receiving screen treat as no selection.
                                iScoreUp.PutExtra("TourneyVenueLocId", selectedTournamentVenueLocId != null && selectedTournamentVenueLocId.HasValue ? selectedTournamentVenueLocId.Value.ToString() : "");
                                // NavigateUpTo finishes this activity and returns to AdminScores,
                                // which receives the re-serialized state via the intent.
                                NavigateUpTo(iScoreUp);
                            });

                            // The message is set after the buttons but before Show; the dialog
                            // stays open until one of its two buttons is pressed.
                            alert.SetMessage("Based on the tie breaker rules, the placements are undetermined.  We're going to take you to the override menu.");
                            alert.Show();
                        }
                        else if (data.Contains("AlreadyInPlay"))
                        {
                            // A successful status whose body reports "AlreadyInPlay" is treated
                            // like the 403 case, with the same message.
                            UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", this.instance);
                        }
                        else
                        {
                            // Plain success: the local matchup is passed back unchanged, since the
                            // override does not alter its score fields here.
                            Intent iScoreUp = new Intent(this, typeof(AdminScores));
                            iScoreUp.PutExtra("Matchup", JsonConvert.SerializeObject(matchup));
                            iScoreUp.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(matchupAdmin));
                            iScoreUp.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                            iScoreUp.PutExtra("TourneyGroup", selectedTournamentGroup != null ? JsonConvert.SerializeObject(selectedTournamentGroup) : "");
                            iScoreUp.PutExtra("TourneySection", selectedTournamentSection != null ? JsonConvert.SerializeObject(selectedTournamentSection) : "");
                            iScoreUp.PutExtra("TourneyGroupTeam", selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(selectedTournamentGroupTeam) : "");
                            iScoreUp.PutExtra("TourneyVenueLocId", selectedTournamentVenueLocId != null && selectedTournamentVenueLocId.HasValue ? selectedTournamentVenueLocId.Value.ToString() : "");
                            NavigateUpTo(iScoreUp);
                        }
                    }
                }
                catch (MobileServiceInvalidOperationException ioe)
                {
                    // The error is reported to App Center before the HUD is dismissed. Alerts are
                    // shown only when the attached response is not successful; otherwise the catch
                    // ends silently.
                    Crashes.TrackError(ioe);
                    AndHUD.Shared.Dismiss(instance);
                    if (!ioe.Response.IsSuccessStatusCode)
                    {
                        if (ioe.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this.instance);
                        }
                        else if (ioe.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", this.instance);
                        }
                        else if (ioe.Response.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            UI.ShowAlert("Error", "Invalid override, please try again.", this.instance);
                        }
                        else
                        {
                            UI.ShowAlert("Error", "The server is busy, please try again.", this.instance);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches everything else, such as network or JSON failures, and shows the
                    // generic busy message after logging.
                    AndHUD.Shared.Dismiss(instance);
                    Crashes.TrackError(ex);
                    UI.ShowAlert("Error", "The server is busy, please try again.", this.instance);
                }

            };

            // Reset goes through a confirmation dialog first; nothing is sent until "OK" is
            // pressed.
            btnResetScores.Click += delegate
            {
                var alert = new global::Android.App.AlertDialog.Builder(instance).Create();
                alert.SetTitle("Confirmation");
                // SetButton is the positive-position button; its handler is async so the POST can
                // be awaited inside the dialog callback.
                alert.SetButton("OK", async (e, o) =>
                {
                    AndHUD.Shared.Show(this.instance, "Saving...", -1, MaskType.Clear, null, null, true);
                    var postData = new System.Collections.Generic.Dictionary<string, string>();
                    postData.Add("id", matchup.Id);
                    // A reset request carries only the matchup id and the literal "RESET" in
                    // "lqpid"; that sentinel is what tells it apart from an override on the same
                    // endpoint.
                    postData.Add("lqpid", "RESET");

                    try
                    {
                        var response = await MainApplication.Current.Manager.Api.PostApiAsync("AdminScores", postData, null, authToken);
                        var data = await response.Content.ReadAsStringAsync();

                        // Unlike the override, this path has no Conflict branch, so a 409 here
                        // falls through to the generic busy message.
                        if (!response.IsSuccessStatusCode)
                        {
                            AndHUD.Shared.Dismiss(instance);
                            if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this.instance);
                            }
                            else if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                            {
                                UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", this.instance);
                            }
                            else
                            {
                                UI.ShowAlert("Error", "The server is busy, please try again.", this.instance);
                            }
                        }
                        else
                        {
                            AndHUD.Shared.Dismiss(instance);

                            // Even with a success status, an "AlreadyInPlay" body blocks the reset
                            // and leaves the local matchup untouched.
                            if (data.Contains("AlreadyInPlay"))
                            {
                                UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", this.instance);
                            }
                            else
                            {
                                // Clears the local score and period fields to match the
                                // server-side reset. Without this, AdminScores would receive the
                                // stale pre-reset scores in the "Matchup" extra.
                                matchup.LastATeamPoints = matchup.LastBTeamPoints = null; matchup.LastQuarterPeriodId = matchup.LastQuarterPeriodName = matchup.LastInningTopBottom = null;
                                Intent iScoreUp = new Intent(this, typeof(AdminScores));
                                iScoreUp.PutExtra("Matchup", JsonConvert.SerializeObject(matchup));
                                iScoreUp.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(matchupAdmin));
                                iScoreUp.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                                iScoreUp.PutExtra("TourneyGroup", selectedTournamentGroup != null ? JsonConvert.SerializeObject(selectedTournamentGroup) : "");
                                iScoreUp.PutExtra("TourneySection", selectedTournamentSection != null ? JsonConvert.SerializeObject(selectedTournamentSection) : "");
                                iScoreUp.PutExtra("TourneyGroupTeam", selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(selectedTournamentGroupTeam) : "");
                                iScoreUp.PutExtra("TourneyVenueLocId", selectedTournamentVenueLocId != null && selectedTournamentVenueLocId.HasValue ? selectedTournamentVenueLocId.Value.ToString() : "");
                                NavigateUpTo(iScoreUp);
                            }
                        }
                    }
                    catch (MobileServiceInvalidOperationException ioe)
                    {
                        Crashes.TrackError(ioe);
                        AndHUD.Shared.Dismiss(instance);
                        // This catch branches on the status code directly, without the
                        // IsSuccessStatusCode check used in the override's catch.
                        if (ioe.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            UI.ShowAlert("Unauthorized", "Invalid UserId or Password", this.instance);
                        }
                        else if (ioe.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", this.instance);
                        }
                        else
                        {
                            UI.ShowAlert("Error", "The server is busy, please try again.", this.instance);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers any other failure after the HUD was shown, so the spinner never
                        // stays on screen.
                        AndHUD.Shared.Dismiss(instance);
                        Crashes.TrackError(ex);
                        UI.ShowAlert("Error", "The server is busy, please try again.", this.instance);
                    }
                });
                // Cancel only closes the dialog; no request is made and the matchup is unchanged.
                alert.SetButton2("Cancel", (e, o) =>
                {
                    alert.Dismiss();
                });
                
                // The warning about pool and bracket placements is shown before the admin
                // confirms, because a reset also changes standings derived from the matchup.
                alert.SetMessage("Resets the scores as if the matchup never started. Resetting the scores will alter any pool or bracket placements.");
                alert.Show();
            };
        }
        /// <summary>
        /// Handles only the toolbar's Up button; every other menu item goes to the base
        /// implementation.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case global::Android.Resource.Id.Home:
                    // Built from the ParentActivity in the Activity attribute, so Up returns to
                    // AdminScoreTabsContainer rather than AdminScores. No extras are added here,
                    // unlike the success paths.
                    var upIntent = this.ParentActivityIntent;
                    // ClearTop makes Up return to an existing AdminScoreTabsContainer in the task,
                    // removing the activities above it, instead of stacking a new copy.
                    upIntent.SetFlags(ActivityFlags.ClearTop);
                    NavigateUpTo(upIntent);
                    return true;

                default:
                    return base.OnOptionsItemSelected(item);
            }
        }
    }
}
