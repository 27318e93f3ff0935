/*
 * Runs the public tournament screens end to end against the server fixture: the info page and its
 * push switches, groups and sections, venues, and documents with download, reuse and print. It
 * also covers the alerts banner, push notifications and error paths. Tests open a tournament by
 * typing its id on the launcher. Some first reshape the sample data through Sample and
 * Server.Reset, setting up one case at a time (two alerts, no groups, no files). Server.Seen lists
 * the requests made, which lets tests tell a value reused on the device from a second fetch.
 */
using System.IO;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Print;
using Android.StandIn;
using Android.Widget;
using Newtonsoft.Json.Linq;
using PELTAFEN.Android;
using Xunit;

namespace PELTAFEN.Tests
{
    // The public tournament flow from the launcher's Tournament entry.
    public class PublicFlowTests : AppTest
    {
        /// <summary>
        /// Other is the id given to a copy of the first tournament in the two-alerts test, so a
        /// push can open a different tournament.
        /// </summary>
        const string Tid = "10000000-0000-4000-8000-000000000001", Other = "10000000-0000-4000-8000-000000000002";

        public PublicFlowTests(ServerFixture server) : base(server) { }

        /// <summary>
        /// Returns Run's result so a caller could use it, though the tests here only call it for
        /// its effect.
        /// </summary>
        string Open(string id = Tid) => Run("type txtTourneyId " + id, "tap btnTournament");

        // The sample with a change to its tournament or its alerts.
        string Sample(System.Action<JObject, JObject> change)
        {
            // Parses the fixture's sample JSON string afresh, so the change never touches
            // Server.SampleJson itself. The whole document and its first tournament go to change,
            // and the edited JSON comes back as text for Server.Reset.
            var db = JObject.Parse(Server.SampleJson);
            change(db, (JObject)db["tournaments"][0]);
            return db.ToString();
        }

        [Fact]
        public void TournamentInfo_ShowsNameSportAlertSwitches_AndOpensNotificationInfo()
        {
            Open();
            Shows("TournamentTabsContainer \"Peltafen Spring Cup\"", "\"Info\"", "\"Docs\"", "tournament_info_page_tournament_name  TextView  \"Peltafen Spring Cup\"",
                "\"Soccer - ", "tournament_alert_text  TextView  \"Check-in opens at 8:00", "tournament_info_page_silent_push_switch  ToggleButton  \"\"  [x]");
            // With the sample's single alert, the banner layout that opens the alerts list is
            // absent.
            DoesNotShow("tournament_info_page_layout_alerts");
            // Opening the tournament also sends a request to DeviceTournaments, whose answer fills
            // the push switches.
            Assert.NotEmpty(Server.Seen("/api/DeviceTournaments"));
            Run("tap tournament_info_page_push_button");
            Shows("WebContainer \"Administrator Notifications\"", "DeviceSettingsAdminAlert");
        }

        [Fact]
        public void PushSwitch_IsKeptWhenTheTournamentReopens()
        {
            Open();
            Run("tap tournament_info_page_push_switch", "up");
            Open();
            Shows("tournament_info_page_push_switch  ToggleButton  \"\"  [x]", "tournament_info_page_silent_push_switch  ToggleButton  \"\"  [x]");
            // Exactly one POST to DeviceTournaments across both opens and the toggle. So the
            // switch is shown from what the device kept, not from a second registration.
            Assert.Single(Server.Seen("POST /api/DeviceTournaments"));
        }

        [Fact]
        public void Groups_GroupSectionScores_BracketOpensItsPage()
        {
            Open();
            Run("page 1");
            Shows("[0] U12 Boys", "[1] U12 Girls");
            Run("pick listView 0");
            Shows("TournamentGroupTabsContainer \"U12 Boys\"", "[0] Pool A", "[1] Championship");
            Run("pick sectionsList 1");
            Shows("Scores \"Championship\"", "btnSectionWeb  Button  \"Bracket\"", "1st Pool A  -  2nd Pool A | Championship Final");
            Run("tap btnSectionWeb");
            // The Bracket button loads the section's bracket page, whose path ends with the
            // section id.
            Shows("WebSingleContainer \"Bracket\"", "loaded: ", "/tournament/bracket/50000000-0000-4000-8000-000000000002");
        }

        [Fact]
        public void Venues_ATapOpensTheMap()
        {
            Open();
            Run("page 2");
            Shows("[0] Riverside Park | 1 River Rd", "[1] North Complex");
            Run("pick listView 0");
            // The map is opened with a geo URI built from the venue's coordinates, street and
            // city.
            Shows("opened: geo:44.0462,-123.0220?q=1 River Rd,Springfield,OR");
        }

        [Fact]
        public void Documents_DownloadSaveShowThenReuse_AndPrint()
        {
            Open();
            Run("page 3");
            Shows("[0] Rules");
            Run("pick listView 0");
            var saved = Path.Combine(DataDir, "external", "Download", Tid, "Rules.pdf");
            Shows("WebContainer \"Rules\"", "pdfjs/web/viewer.html?file=file://" + saved);
            // The saved file begins with a PDF header, so the fixture's file was written as
            // served.
            Assert.StartsWith("%PDF-1.4", File.ReadAllText(saved));
            Assert.Single(Server.Seen("/tournamentfiles/" + Tid + "/Rules.pdf"));

            Run("tap WebView1");
            Shows("printed: ");
            // Takes the path after "printed: " up to the end of that line. The printed copy must
            // have the same contents as the saved file.
            var printed = Screen.Substring(Screen.IndexOf("printed: ") + 9).Split('\n')[0].Trim();
            Assert.Equal(File.ReadAllText(saved), File.ReadAllText(printed));
            // A second print from the same page must work too.
            Run("tap WebView1");
            Shows("printed: ");

            Run("up", "pick listView 0");
            Shows("WebContainer \"Rules\"");
            // Reopening the document reuses the saved copy: still one request to /tournamentfiles
            // in total.
            Assert.Single(Server.Seen("/tournamentfiles"));
        }

        /// <summary>
        /// Keeps the message that the print adapter passes to OnWriteFailed, so the test can check
        /// it.
        /// </summary>
        sealed class WriteResult : PrintDocumentAdapter.WriteResultCallback
        {
            public string Failed;
            public override void OnWriteFailed(string error) => Failed = error;
        }

        [Fact]
        public void PrintingAFileThatIsGone_ReportsTheFailure()
        {
            var result = new WriteResult();
            // Prints from a path where no file was written. The adapter must report a failure
            // whose message names the file.
            new FilePrintDocumentAdapter("Rules.pdf", Path.Combine(DataDir, "Rules.pdf")).OnWrite(new[] { PageRange.AllPages }, null, new CancellationSignal(), result);
            Assert.Contains("Rules.pdf", result.Failed);
        }

        [Fact]
        public void TwoAlerts_TheBannerOpensTournamentAlertsWithImportanceIcons()
        {
            Server.Reset(Sample((db, t) =>
            {
                // The second alert is a copy of the first with its own id, text and importance 3.
                // The second tournament is a copy named Autumn Cup under the Other id.
                var second = (JObject)db["alerts"][0].DeepClone();
                second["id"] = "c0000000-0000-4000-8000-000000000002"; second["m"] = "Field 2 is closed."; second["im"] = 3;
                ((JArray)db["alerts"]).Add(second);
                var other = (JObject)t.DeepClone();
                other["id"] = Other; other["n"] = "Autumn Cup";
                ((JArray)db["tournaments"]).Add(other);
            }));
            Open();
            Shows("tournament_alert_text_two  TextView  \"Check-in opens at 8:00");
            Run("tap tournament_info_page_layout_alerts");
            // Importance picks the icon: the sample alert shows the yellow icon, the importance 3
            // alert the red one.
            Shows("TournamentAlerts \"Tournament Alerts\"", "[0] @exclamation_yellow | Check-in opens at 8:00", "[1] @exclamation_red | Field 2 is closed.");

            // a row is reused for an alert of importance 1: no icon
            var alerts = (TournamentAlerts.TournamentAlertsAdapter)Device.Current.FindViewById<ListView>(Resource.Id.AlertsUI).Adapter;
            // Changing the item in place and notifying the adapter rebinds the row. Importance 1
            // must clear the icon that the reused row view still held.
            alerts[1].AlertImportance = 1;
            alerts.NotifyDataSetChanged();
            Device.WaitIdle();
            Screen = Device.Screen();
            Shows("[1] Field 2 is closed.");

            // a push opens another tournament over the alerts; back, then Up returns to this one
            Run("push PELTAFEN_TOURNEY_GCM title=Weather message=Paused tourneyId=" + Other, "dialog Close", "back", "up");
            Shows("TournamentTabsContainer \"Peltafen Spring Cup\"");
        }

        [Fact]
        public void PushAlert_OpensTheTournamentWithGoToClose_GoToOpensItAgain()
        {
            Run("push PELTAFEN_TOURNEY_GCM title=Weather \"message=Games paused for lightning\" tourneyId=" + Tid);
            // A push for the open tournament shows its title and message in a dialog with Go To
            // and Close.
            Shows("TournamentTabsContainer \"Peltafen Spring Cup\"", "dialog \"Weather\"", "Games paused for lightning", "[Go To] [Close]");
            var first = Device.Current;
            Run("dialog \"Go To\"");
            DoesNotShow("dialog \"Weather\"");
            Shows("TournamentTabsContainer \"Peltafen Spring Cup\"", "tournament_info_page_tournament_name");
            Assert.IsType<TournamentTabsContainer>(Device.Current);
            // Go To starts a new TournamentTabsContainer rather than only closing the dialog.
            Assert.NotSame(first, Device.Current);
        }

        [Fact]
        public void Errors_NoPushSettings_TheInfoPageStillShows_OpenedOnVenuesTheyLoad()
        {
            // Every DeviceTournaments request is aborted, while all other requests are passed on
            // to the fixture through server().
            using (Server.Answer((ctx, server) => { if (!ctx.Request.Path.Value.Contains("DeviceTournaments")) return server(); ctx.Abort(); return Task.CompletedTask; }))
                Open();
            // Without push settings the info page still shows, with the push switch off and
            // disabled.
            Shows("tournament_info_page_tournament_name  TextView  \"Peltafen Spring Cup\"", "tournament_info_page_push_switch  ToggleButton  \"\"  [ ]  (disabled)");
            Run("up");

            // Starting the tabs activity directly with InfoPageIndex 2 opens it on the venues
            // page, which must load its list.
            Device.Current.StartActivity(new Intent(Device.Current, typeof(TournamentTabsContainer)).PutExtra("TourneyId", Tid).PutExtra("InfoPageIndex", 2));
            Device.WaitIdle();
            Screen = Device.Screen();
            Shows("[0] Riverside Park | 1 River Rd", "[1] North Complex");
        }

        [Fact]
        public void Errors_UnknownId_NoGroups_DocumentMissingOnTheServer()
        {
            Open("not-a-tournament");
            // The dialog quotes the id as typed.
            Shows("dialog \"Tournament Not Found\"", "There is no tournament with the id \"not-a-tournament\".");
            Run("dialog Ok", "up");

            Server.Reset(Sample((db, t) => t["g"] = new JArray()));
            Open();
            Run("page 1");
            Shows("No Groups");
            // An empty group list shows No Groups, not a connection failure.
            DoesNotShow("No Connection");
            DoesNotShow("U12 Boys");

            Run("page 3");
            Shows("[0] Rules");
            // The file list is emptied after the Rules row is already on screen, so the tap asks
            // for a file the server no longer lists.
            Server.Reset(Sample((db, t) => { t["g"] = new JArray(); t["f"] = new JArray(); }));
            Run("pick listView 0");
            Shows("dialog \"Download Error\"", "There was a problem downloading the file, try again later.");
            // A failed download leaves no file behind at the save path.
            Assert.False(File.Exists(Path.Combine(DataDir, "external", "Download", Tid, "Rules.pdf")));
        }
    }
}
