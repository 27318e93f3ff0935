/*
 * Creates, checks and deletes tournament alerts on the admin screens, then confirms the result on
 * the public tournament screens reached from the launcher with the tournament id. One test reads
 * the sent alert back through the app's API to check its expiry. Others add alerts to the sample
 * JSON before the device starts, or abort only DELETE requests to test a failed delete. The screen
 * checks rely on each test's fresh server state and device folder from the base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using PELTAFEN.Android;
using PELTAFEN.Shared.DataObjects;
using Xunit;

namespace PELTAFEN.Tests
{
    // The admin's tournament alerts (CreateTournamentAlert, AdminEditAlertExpire, AdminTournamentAlerts) and the public screens.
    public class AlertTests : AppTest
    {
        /// <summary>
        /// Typed into the launcher by OpenPublic and used as the id when reading alerts back, so it
        /// must name the tournament in the sample data.
        /// </summary>
        const string Tid = "10000000-0000-4000-8000-000000000001";

        public AlertTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Ends on the first tournament's menu, where the alert buttons are.
        /// </summary>
        void SignIn() => Run("tap btnAdmin", "type txtEmail admin@peltafen.test", "type txtPassword peltafen1", "tap testButton", "pick listMain 0");

        // from AdminTournament back to the launcher, then the tournament's info tab
        void OpenPublic() => Run("back", "back", "back", "type txtTourneyId " + Tid, "tap btnTournament");

        [Fact]
        public async Task SendAHighOneHourAlert_ShowsOnThePublicScreens()
        {
            SignIn();
            // Each info button opens its web page, and each "up" returns to the alert form.
            Run("tap btnCreateAlert", "tap btnTOC");
            Shows("== WebContainer \"Messaging Terms\"", "loaded: https://www.tourneyhost.example/Mobile/Terms#addenduma");
            Run("up", "tap btnMoreInfoPhone");
            Shows("== WebContainer \"Phone & Tablet Alerts\"", "loaded: https://www.tourneyhost.example/Mobile/Instructions/InfoPhoneTablets");
            Run("up", "tap btnInfoWebApp");
            Shows("== WebContainer \"Web/App Info Page Alerts\"", "loaded: https://www.tourneyhost.example/Mobile/Instructions/InfoWebApp");

            // Expiry option 1 is one hour and the importance dialog sets High. Agree confirms the
            // send, and exactly one POST reaches the server.
            Run("up", "tap ContainerAlertExpires", "pick AE_RadioGroup 1", "tap ContainerMessageImportance", "dialog High");
            Shows("tvAlertExpires  TextView  \"1 Hour\"", "tvMessageImportance  TextView  \"High\"");
            Run("type EditMessageText \"Field 3 closed, games move to Field 2\"", "tap toggleTablet", "tap toggleWebApp", "tap btnCreateAlert", "dialog Agree");
            Shows("== AdminTournament");
            Assert.Single(Server.Seen("POST /api/AdminAlert"));

            var sent = (await MainApplication.Current.Manager.Api.GetApiAsync<List<TournamentAlert>>("RTAlertMessages", new Dictionary<string, string> { ["id"] = Tid }))
                .Single(a => a.AlertMessage == "Field 3 closed, games move to Field 2");
            // The expiry must fall 55 to 61 minutes from the moment of the check. One hour after
            // the send is at most an hour from now, and the lower bound allows up to five minutes
            // between send and check.
            Assert.InRange(sent.ExpireDateUTC.ToUniversalTime(), DateTime.UtcNow.AddMinutes(55), DateTime.UtcNow.AddMinutes(61));

            OpenPublic();
            // The High alert shows with the error icon and sorts above the sample's yellow
            // "Check-in opens" alert.
            Shows("tournament_alert_icon_two  ImageView  @alert_error", "tournament_alert_text_two  TextView  \"Field 3 closed, games move to Field 2\"");
            Run("tap tournament_info_page_layout_alerts");
            Shows("== TournamentAlerts", "[0] @exclamation_red | Field 3 closed, games move to Field 2", "[1] @exclamation_yellow | Check-in opens");
        }

        [Fact]
        public void InputChecks_RefuseAnEmptyMessageAndNoPlaceToShowIt()
        {
            SignIn();
            // With the web toggle on but no message, sending is refused. With a message but the
            // toggle tapped back off, sending is refused for lack of a place to show it.
            Run("tap btnCreateAlert", "tap toggleWebApp", "tap btnCreateAlert");
            Shows("dialog \"Missing Alert\"", "The message is required.");
            Run("dialog Ok", "tap toggleWebApp", "type EditMessageText Lunch at noon", "tap btnCreateAlert");
            Shows("dialog \"No Visibility Selection\"", "You must select how you want to show the message.");
            Run("dialog Ok");
            Shows("== CreateTournamentAlert");
            // Neither refusal sends anything to the alert endpoint.
            Assert.Empty(Server.Seen("AdminAlert"));
        }

        [Fact]
        public void ExpiryScreen_APickKeepsTheAlertBeingWritten_UpGoesBack()
        {
            SignIn();
            // Picking an expiry returns to the form with the message and both toggles as they
            // were, and only the tapped tablet toggle is on.
            Run("tap btnCreateAlert", "type EditMessageText Lunch moved to noon", "tap toggleTablet", "tap ContainerAlertExpires", "pick AE_RadioGroup 1");
            Shows("== CreateTournamentAlert", "EditMessageText  EditText  \"Lunch moved to noon\"", "toggleTablet  ToggleButton  \"\"  [x]", "toggleWebApp  ToggleButton  \"\"  [ ]", "tvAlertExpires  TextView  \"1 Hour\"");
            Run("tap ContainerAlertExpires", "up");
            Shows("== CreateTournamentAlert");
            DoesNotShow("crash");
        }

        [Fact]
        public void DeleteWithTheNetworkDown_TellsTheUser()
        {
            SignIn();
            // Swiping the row reveals its trash button.
            Run("tap btnAlerts", "swipe TournamentAlertsUI 0");
            // Other requests pass to the real server, and only the DELETE has its connection
            // aborted.
            using (Server.Answer((ctx, server) => { if (ctx.Request.Method != "DELETE") return server(); ctx.Abort(); return Task.CompletedTask; }))
                Run("tap trash 0");
            // The list stays open with the busy error, and no hud line remains on the screen.
            Shows("== AdminTournamentAlerts", "dialog \"Error\"", "The server is busy, please try again.");
            DoesNotShow("hud:");
        }

        [Fact]
        public void DeleteAnAlert_GoneFromTheListAndThePublicScreens()
        {
            // Clones the first sample alert twice with new ids and messages, giving three alerts.
            // For k = 2, the id ends in 000000000002.
            var data = JsonNode.Parse(Server.SampleJson);
            foreach (var (k, m) in new[] { (2, "Lunch at noon by the tent."), (3, "Parking lot B is full.") })
            {
                var more = data["alerts"][0].DeepClone();
                more["id"] = "c0000000-0000-4000-8000-00000000000" + k;
                more["m"] = m;
                data["alerts"].AsArray().Add(more);
            }
            Server.Reset(data.ToJsonString());

            SignIn();
            Run("tap btnAlerts");
            Shows("== AdminTournamentAlerts", "[0] @exclamation_yellow | Check-in opens", "[1] @exclamation_yellow | Lunch at noon", "[2] @exclamation_yellow | Parking");
            // Deleting row 0 sends exactly one DELETE and returns to the tournament menu. The
            // trailing space in the check keeps it from matching AdminTournamentAlerts.
            Run("swipe TournamentAlertsUI 0", "tap trash 0");
            Assert.Single(Server.Seen("DELETE /api/AdminAlert"));
            Shows("== AdminTournament ");
            Run("tap btnAlerts");
            // Reopening the list shows only the two added alerts, and the public alert list shows
            // the same two.
            Shows("[0] @exclamation_yellow | Lunch at noon", "[1] @exclamation_yellow | Parking");
            DoesNotShow("Check-in opens", "[2]");

            Run("up");
            OpenPublic();
            Run("tap tournament_info_page_layout_alerts");
            Shows("== TournamentAlerts", "[0] @exclamation_yellow | Lunch at noon", "[1] @exclamation_yellow | Parking");
            DoesNotShow("Check-in opens", "[2]");
        }
    }
}
