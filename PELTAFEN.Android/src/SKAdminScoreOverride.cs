/*
 * Shows an admin screen for a single matchup where the user either resets its scores or overrides
 * its winner, sending the request to the "AdminScores" API. OnCreate rebuilds the matchup,
 * tournament, group, section, team, access and venue-location state from JSON intent extras and
 * reads an auth token from the stored account. The click handlers it wires up send that token with
 * each post. On success the same state is serialized back into an intent for AdminScores and
 * handed to NavigateUpTo, and failures become alerts chosen by HTTP status. The toolbar Up button
 * goes back to the declared parent activity instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidHUD;
using PELTAFEN.Shared;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using PELTAFEN.Android.Helpers;
using PELTAFEN.Shared.DataObjects;
using Plugin.CurrentActivity;
using Xamarin.Auth;
using PELTAFEN.Shared.DataObjects.DocDb;
using Matchup = PELTAFEN.Shared.DataObjects.Matchup;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using PELTAFEN.Service;
using Android.Net;
using Android.Support.V4.Widget;

namespace PELTAFEN.Android
{
    /// <summary>
    /// ParentActivity here is what ParentActivityIntent resolves to in OnOptionsItemSelected, so
    /// the Up button returns to SKAdminScoreTabsContainer.
    /// </summary>
    [Activity(Label = "Select", ParentActivity = typeof(SKAdminScoreTabsContainer), Theme = "@style/SubTheme", ScreenOrientation = global::Android.Content.PM.ScreenOrientation.Portrait)]
    public class SKAdminScoreOverride : AppCompatActivity
    {
        /// <summary>
        /// Stays null when the "TourneyVenueLocId" extra is missing or empty, and it is written
        /// back as "" in that case so the next screen sees the same empty value.
        /// </summary>
        Guid? selectedTournamentVenueLocId = null;
        global::Android.Support.V7.Widget.Toolbar mToolbar;
        /// <summary>
        /// Read from the stored account in OnCreate and sent with every post. It stays null when no
        /// account or no "EBAToken" property is found.
        /// </summary>
        String authToken;
        /// <summary>
        /// Set at the start of OnCreate so the click and dialog lambdas can reach the activity, its
        /// fields and its context.
        /// </summary>
        SKAdminScoreOverride instance;
        /// <summary>
        /// These properties are filled once from intent extras in OnCreate and later re-serialized,
        /// unchanged, into the intents that return to AdminScores.
        /// </summary>
        private TournamentFull tournament { get; set; }
        private Matchup matchup { get; set; }
        private MatchupAdmin matchupAdmin { get; set; }
        private TournamentGroup selectedTournamentGroup { get; set; }
        private TournamentSection selectedTournamentSection { get; set; }
        private TournamentGroupTeam selectedTournamentGroupTeam { get; set; }
        private ScoreKeeperAccess selectedAccess { get; set; }
        /// <summary>
        /// Every step happens here: the layout is inflated, the state is restored from the
        /// launching intent, the token is loaded, and the switch, reset and submit handlers are
        /// attached. Nothing is fetched from the server until a button is pressed.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            instance = this;

            SetContentView(Resource.Layout.admin_score_override);

            mToolbar = FindViewById<global::Android.Support.V7.Widget.Toolbar>(Resource.Id.admin_score_override_sts);
            SetSupportActionBar(mToolbar);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            SupportActionBar.SetDisplayShowHomeEnabled(true);

            SupportActionBar.Title = "Score Override";
            // These extras are deserialized without a check, so the caller must always supply
            // them. Section, group-team and venue-location are optional and are skipped when
            // empty, which matches the "" this class itself writes when they are null.
            matchupAdmin = JsonConvert.DeserializeObject<MatchupAdmin>(this.Intent.GetStringExtra("MatchupAdmin"));
            matchup = JsonConvert.DeserializeObject<Matchup>(this.Intent.GetStringExtra("Matchup"));
            tournament = JsonConvert.DeserializeObject<TournamentFull>(this.Intent.GetStringExtra("Tourney"));
            selectedAccess = JsonConvert.DeserializeObject<ScoreKeeperAccess>(this.Intent.GetStringExtra("Access"));
            selectedTournamentGroup = JsonConvert.DeserializeObject<TournamentGroup>(this.Intent.GetStringExtra("TourneyGroup"));
            var selectedTournamentSectionString = this.Intent.GetStringExtra("TourneySection");
            if (!String.IsNullOrEmpty(selectedTournamentSectionString))
            {
                selectedTournamentSection = JsonConvert.DeserializeObject<TournamentSection>(selectedTournamentSectionString);
            }
            var selectedTournamentGroupTeamString = this.Intent.GetStringExtra("TourneyGroupTeam");
            if (!String.IsNullOrEmpty(selectedTournamentGroupTeamString))
            {
                selectedTournamentGroupTeam = JsonConvert.DeserializeObject<TournamentGroupTeam>(selectedTournamentGroupTeamString);
            }

            var tempTourneyVenueLocId = this.Intent.GetStringExtra("TourneyVenueLocId");
            if (!String.IsNullOrEmpty(tempTourneyVenueLocId))
            {
                // Guid.Parse accepts only a well-formed GUID string, and any other text makes it
                // throw during OnCreate.
                selectedTournamentVenueLocId = Guid.Parse(tempTourneyVenueLocId);
            }
            // Uses the first account saved under the "PELTAFEN" service, if there is one.
            var account = AccountStore.Create(this).FindAccountsForService("PELTAFEN").FirstOrDefault();
            if (account != null)
            {
                var keyValuePair = account.Properties.SingleOrDefault(w => w.Key == "EBAToken");
                // A default KeyValuePair has a null Key and Value, so equality with default is how
                // "no EBAToken property" is detected.
                if (!keyValuePair.Equals(default(KeyValuePair<string, string>)))
                {
                    authToken = keyValuePair.Value;
                }
            }

            var HTeam = FindViewById<TextView>(Resource.Id.admin_score_contextmenu_item_score_override_h_team_tv);
            var VTeam = FindViewById<TextView>(Resource.Id.admin_score_contextmenu_item_score_override_v_team_tv);
            Switch sTeamA = FindViewById<Switch>(Resource.Id.admin_score_contextmenu_item_score_override_s_h_team);
            Switch sTeamB = FindViewById<Switch>(Resource.Id.admin_score_contextmenu_item_score_override_s_v_team);
            Button resetButton = FindViewById<Button>(Resource.Id.admin_score_contextmenu_item_score_override_reset);
            Button submitButton = FindViewById<Button>(Resource.Id.admin_score_contextmenu_item_score_override_submit);
            EditText etReason = FindViewById<EditText>(Resource.Id.admin_score_contextmenu_item_score_override_reason);

            // The A team is shown in the H view and the B team in the V view, and the switches
            // below follow the same pairing.
            HTeam.Text = matchup.ATeamName;
            VTeam.Text = matchup.BTeamName;

            // The two switch handlers keep the switches opposite each other. If the user checks A,
            // B is set to false. B's handler then sets A to true, and because A is already true no
            // further change event fires, which ends the chain.
            sTeamA.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
            {
                if (e.IsChecked)
                {
                    sTeamB.Checked = false;
                }
                else
                {
                    sTeamB.Checked = true;
                }
            };

            sTeamB.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs e) =>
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
            
            // Reset asks for confirmation first. Only the OK button posts to the server.
            resetButton.Click += (sender, e) =>
            {
                global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder(instance);
                global::Android.App.AlertDialog alert = builder.Create();
                alert.SetTitle("Confirmation");
                alert.SetButton("OK", async (c, ev) =>
                {
                    AndHUD.Shared.Show(instance, "Saving...", maskType: MaskType.Clear);

                    // A reset sends only the matchup id and lqpid "RESET", with no winner, reason
                    // or scores.
                    IDictionary<String, String> param = new Dictionary<string, string>();
                    param.Add("id", instance.matchup.Id);
                    param.Add("lqpid", "RESET");

                    try
                    {
                        // The third argument is passed as null and the stored token goes last. The
                        // body is read before the status is checked because a successful response
                        // can still report a refusal in its text.
                        System.Net.Http.HttpResponseMessage webResponse = await MainApplication.Current.Manager.Api.PostApiAsync("AdminScores", param, null, instance.authToken);
                        String responseBody = await webResponse.Content.ReadAsStringAsync();

                        if (webResponse.IsSuccessStatusCode)
                        {
                            AndHUD.Shared.Dismiss(instance);

                            // Even with a success status, a body containing "AlreadyInPlay" is
                            // treated as a refusal, and the user stays on this screen.
                            if (responseBody.Contains("AlreadyInPlay"))
                            {
                                UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", instance);
                                return;
                            }
                            // Every restored field is passed back, using the same keys and
                            // empty-string conventions as the incoming extras, so AdminScores can
                            // rebuild itself from this intent.
                            Intent intent = new Intent(this, typeof(AdminScores));
                            intent.PutExtra("Matchup", JsonConvert.SerializeObject(matchup));
                            intent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(matchupAdmin));
                            intent.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                            intent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(selectedTournamentGroup));
                            intent.PutExtra("TourneySection", selectedTournamentSection != null ? JsonConvert.SerializeObject(selectedTournamentSection) : "");
                            intent.PutExtra("TourneyGroupTeam", selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(selectedTournamentGroupTeam) : "");
                            intent.PutExtra("Access", JsonConvert.SerializeObject(selectedAccess));
                            intent.PutExtra("TourneyVenueLocId", selectedTournamentVenueLocId.HasValue ? selectedTournamentVenueLocId.Value.ToString() : "");

                            NavigateUpTo(intent);
                        }
                        else
                        {
                            AndHUD.Shared.Dismiss(instance);

                            // Status mapping for reset: 401 gives a credentials alert, 403 gives
                            // the "already playing" alert, and any other failure gives the generic
                            // "server is busy" alert.
                            if (webResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                            {
                                UI.ShowAlert("Unauthorized", "Invalid UserId or Password", instance);
                                return;
                            }

                            if (webResponse.StatusCode == System.Net.HttpStatusCode.Forbidden)
                            {
                                UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", instance);
                                return;
                            }

                            UI.ShowAlert("Error", "The server is busy, please try again.", instance);
                            return;
                        }
                    }
                    catch (MobileServiceInvalidOperationException msioe)
                    {
                        Crashes.TrackError(msioe);

                        AndHUD.Shared.Dismiss(instance);

                        if (msioe.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            UI.ShowAlert("Unauthorized", "Invalid UserId or Password", instance);
                            return;
                        }

                        if (msioe.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", instance);
                            return;
                        }

                        UI.ShowAlert("Error", "The server is busy, please try again.", instance);
                        return;
                    }
                    catch(Exception ex)
                    {
                        AndHUD.Shared.Dismiss(instance);
                        Crashes.TrackError(ex);
                        UI.ShowAlert("Error", "The server is busy, please try again.", instance);
                        return;
                    }
                });
                // The second (negative) button only closes the dialog, and nothing is posted.
                alert.SetButton2("Cancel", (c, ev) => { alert.Dismiss(); });

                alert.SetMessage("Resets the scores as if the matchup never started. Resetting the scores will alter any pool or bracket placements.");

                alert.Show();
            };

            // Submit checks its input locally before sending. The keyboard is hidden first so the
            // alerts are not covered.
            submitButton.Click += async (sender, e) =>
            {
                InputMethodManager mgr = (InputMethodManager)instance.GetSystemService(Context.InputMethodService);
                mgr.HideSoftInputFromWindow(etReason.WindowToken, 0);

                // A reason is required. Empty text stops the submit before any request is made.
                if (string.IsNullOrEmpty(etReason.Text))
                {
                    UI.ShowAlert("Invalid", "Missing Override Reason.  A reason is required when overriding the winner.", instance);
                    return;
                }

                // The check allows 50 characters and rejects 51 or more.
                if (etReason.Text.Length > 50)
                {
                    UI.ShowAlert("Invalid", "The override reason is too long.  Shorten your reason to less than 50 characters.", instance);
                    return;
                }

                // The checked side must already have a section team id, because that id becomes
                // the winner value. Without it, the .Value read further down would fail.
                if (sTeamA.Checked)
                {
                    if (!instance.matchup.ASectionTeamId.HasValue)
                    {
                        UI.ShowAlert("Invalid", "The team has not been assigned yet.", instance);
                        return;
                    }
                }

                if (sTeamB.Checked)
                {
                    if (!instance.matchup.BSectionTeamId.HasValue)
                    {
                        UI.ShowAlert("Invalid", "The team has not been assigned yet.", instance);
                        return;
                    }
                }

                var manager = MainApplication.Current.Manager;

                var deviceId = manager.AppDetails.DeviceStoreId;

                // The HUD uses MaskType.Clear while the request runs. Every path below dismisses
                // it before showing an alert or navigating.
                AndHUD.Shared.Show(instance, "Saving...", maskType: MaskType.Clear);

                IDictionary<String, String> param = new Dictionary<string, string>();
                param.Add("id", instance.matchup.Id);
                // wti carries the section team id of the A team when its switch is checked, and of
                // the B team otherwise.
                param.Add("wti", sTeamA.Checked ? instance.matchup.ASectionTeamId.Value.ToString() : instance.matchup.BSectionTeamId.Value.ToString());
                param.Add("orr", etReason.Text); // Override Reason
                // Nullable or empty matchup values get defaults before being sent. For example,
                // LastATeamPoints of null gives latp "0" and 7 gives "7", and an empty device
                // store id gives d "0".
                param.Add("litb", String.IsNullOrEmpty(instance.matchup.LastInningTopBottom) ? "" : instance.matchup.LastInningTopBottom);
                param.Add("lqpid", instance.matchup.LastQuarterPeriodId);
                param.Add("latp", instance.matchup.LastATeamPoints.HasValue ? instance.matchup.LastATeamPoints.Value.ToString() : "0");
                param.Add("lbtp", instance.matchup.LastBTeamPoints.HasValue ? instance.matchup.LastBTeamPoints.Value.ToString() : "0");
                param.Add("d", String.IsNullOrEmpty(deviceId) ? "0" : deviceId);

                try
                {
                    System.Net.Http.HttpResponseMessage webResponse = await MainApplication.Current.Manager.Api.PostApiAsync("AdminScores", param, null, instance.authToken);
                    String responseBody = await webResponse.Content.ReadAsStringAsync();

                    if (webResponse.IsSuccessStatusCode)
                    {
                        AndHUD.Shared.Dismiss(instance);

                        // "Placements" is checked before "AlreadyInPlay". When present, the winner
                        // was accepted but placements are still undetermined, so the user is
                        // offered a route to the tournament admin screen.
                        if (responseBody.Contains("Placements"))
                        {
                            global::Android.App.AlertDialog.Builder builder = new global::Android.App.AlertDialog.Builder(instance);
                            global::Android.App.AlertDialog alert = builder.Create();
                            alert.SetTitle("Override Required");
                            // OK sits in the negative-button slot and opens AdminTournament with
                            // only the tournament extra, using StartActivity rather than
                            // navigating up.
                            alert.SetButton2("OK", (c, ev) =>
                            {
                                Intent intent = new Intent(instance, typeof(AdminTournament));
                                intent.PutExtra("Tourney", JsonConvert.SerializeObject(instance.tournament));
                                instance.StartActivity(intent);
                            });
                            // Skip sits in the positive-button slot and returns to AdminScores
                            // with the full state, the same way a plain success does.
                            alert.SetButton("Skip", (c, ev) =>
                            {
                                alert.Dismiss();
                                Intent intent = new Intent(instance, typeof(AdminScores));
                                intent.PutExtra("Matchup", JsonConvert.SerializeObject(instance.matchup));
                                intent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(instance.matchupAdmin));
                                intent.PutExtra("Tourney", JsonConvert.SerializeObject(instance.tournament));
                                intent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(instance.selectedTournamentGroup));
                                intent.PutExtra("TourneySection", instance.selectedTournamentSection != null ? JsonConvert.SerializeObject(instance.selectedTournamentSection) : "");
                                intent.PutExtra("TourneyGroupTeam", instance.selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(instance.selectedTournamentGroupTeam) : "");
                                intent.PutExtra("Access", JsonConvert.SerializeObject(instance.selectedAccess));
                                intent.PutExtra("TourneyVenueLocId", instance.selectedTournamentVenueLocId.HasValue ? instance.selectedTournamentVenueLocId.Value.ToString() : "");

                                // Called on the activity, not on instance. Both refer to the same
                                // object because instance is assigned this in OnCreate.
                                NavigateUpTo(intent);
                            });

                            alert.SetMessage("Based on the tie breaker rules, the placements are undetermined.  We're going to take you to the override menu.");

                            alert.Show();
                            return;
                        }

                        // A success status whose body contains "AlreadyInPlay" is still treated as
                        // a refusal.
                        if (responseBody.Contains("AlreadyInPlay"))
                        {
                            UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", instance);
                            return;
                        }

                        // Plain success: return to AdminScores carrying the same state that was
                        // received.
                        Intent scoresIntent = new Intent(this, typeof(AdminScores));
                        scoresIntent.PutExtra("Matchup", JsonConvert.SerializeObject(matchup));
                        scoresIntent.PutExtra("MatchupAdmin", JsonConvert.SerializeObject(matchupAdmin));
                        scoresIntent.PutExtra("Tourney", JsonConvert.SerializeObject(tournament));
                        scoresIntent.PutExtra("TourneyGroup", JsonConvert.SerializeObject(selectedTournamentGroup));
                        scoresIntent.PutExtra("TourneySection", selectedTournamentSection != null ? JsonConvert.SerializeObject(selectedTournamentSection) : "");
                        scoresIntent.PutExtra("TourneyGroupTeam", selectedTournamentGroupTeam != null ? JsonConvert.SerializeObject(selectedTournamentGroupTeam) : "");
                        scoresIntent.PutExtra("Access", JsonConvert.SerializeObject(selectedAccess));
                        scoresIntent.PutExtra("TourneyVenueLocId", selectedTournamentVenueLocId.HasValue ? selectedTournamentVenueLocId.Value.ToString() : "");
                        NavigateUpTo(scoresIntent);
                    }
                    else
                    {
                        AndHUD.Shared.Dismiss(instance);

                        if (webResponse.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            UI.ShowAlert("Unauthorized", "Invalid UserId or Password", instance);
                            return;
                        }


                        if (webResponse.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", instance);
                            return;
                        }

                        // Only the submit path maps 409 Conflict, which it reports as an invalid
                        // override. The reset path sends that status to the generic message.
                        if (webResponse.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            UI.ShowAlert("Error", "Invalid override, please try again.", instance);
                            return;
                        }

                        UI.ShowAlert("Error", "The server is busy, please try again.", instance);
                        return;

                    }
                }
                catch(MobileServiceInvalidOperationException msioe)
                {
                    Crashes.TrackError(msioe);

                    AndHUD.Shared.Dismiss(instance);
                    // When the wrapped response reports success, the HUD is dismissed and no alert
                    // is shown.
                    if (!msioe.Response.IsSuccessStatusCode)
                    {
                        if (msioe.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                        {
                            UI.ShowAlert("Unauthorized", "Invalid UserId or Password", instance);
                            return;
                        }


                        if (msioe.Response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            UI.ShowAlert("Error", "We are unable to override. One of the teams is already playing in a game resulting from this matchup.", instance);
                            return;
                        }

                        if (msioe.Response.StatusCode == System.Net.HttpStatusCode.Conflict)
                        {
                            UI.ShowAlert("Error", "Invalid override, please try again.", instance);
                            return;
                        }

                        UI.ShowAlert("Error", "The server is busy, please try again.", instance);
                        return;
                    }
                }
                catch(Exception ex)
                {
                    AndHUD.Shared.Dismiss(instance);
                    Crashes.TrackError(ex);
                    UI.ShowAlert("Error", "The server is busy, please try again.", instance);
                    return;
                }
            };
        }

        /// <summary>
        /// Handles only the toolbar Home item and passes every other item to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == global::Android.Resource.Id.Home)
            {

                var upIntent = this.ParentActivityIntent;
                // ClearTop makes navigation reuse the parent activity already on the back stack,
                // dropping the screens above it, rather than stacking a new copy.
                upIntent.SetFlags(ActivityFlags.ClearTop);

                this.NavigateUpTo(upIntent);

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
