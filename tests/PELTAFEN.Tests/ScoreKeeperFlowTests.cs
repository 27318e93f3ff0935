/*
 * Exercises the score keeper's side of the app and the admin's Edit Scores By tabs against the
 * server fixture. It covers signing in with a code and PIN, what an access allows, score and
 * location entry, overrides and resets that need an admin token, and a reply that calls for a
 * placement override. Helpers drive the device (SignIn, OpenMatchup, Score), reset the server with
 * a changed first access entry (Sample), and call the API directly (Api, PoolAMatchup). The direct
 * calls check what the server stored, or change it without the app knowing. AdminOnFreshDevice
 * restarts the device with a new data folder, so the admin sees server state only.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Android.StandIn;
using PELTAFEN.Android;
using PELTAFEN.Shared.DataObjects;
using Xunit;

namespace PELTAFEN.Tests
{
    // The admin's Edit Scores By tabs and the score keeper's flow.
    public class ScoreKeeperFlowTests : AppTest
    {
        const string Tid = "10000000-0000-4000-8000-000000000001", Skid = "b0000000-0000-4000-8000-000000000001";
        /// <summary>
        /// One client is shared by every test, for the direct API calls.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();

        public ScoreKeeperFlowTests(ServerFixture server) : base(server) { }

        int Row(string text)
        {
            // Finds the list index shown as [n] before text. The text must be followed by
            // whitespace or the end of the line, so "Field 2" does not match "Field 20".
            var m = Regex.Match(Screen, @"\[(\d+)\] " + Regex.Escape(text) + @"(\s|$)", RegexOptions.Multiline);
            // If no row matches, the test fails with the whole screen in the message.
            Assert.True(m.Success, "no row \"" + text + "\" on screen:\n" + Screen);
            return int.Parse(m.Groups[1].Value);
        }

        void SignIn(string code = "PLTF", string pin = "1234") =>
            Run("tap btnScoreKeeper", "type txtSKCode " + code, "type txtSKPin " + pin, "tap btnSKSignIn");

        // From the score keeper's menu to a matchup of U12 Boys / Pool A.
        void OpenMatchup(int row) => Run("tap btnSKEditScores", "pick lstGroup 0", "pick list_view 0", "pick listMain " + row);

        void Score(int a, int b, string period)
        {
            // Tapping the period layout opens the period picker. The period's row is then found by
            // its text, not by a fixed index.
            Run("type skTeamAScoreET " + a, "type skTeamBScoreET " + b, "tap skAdminScoreQPLayout");
            Run("pick rgSKAdminQuarterPeriod " + Row(period), "tap skScoreButton");
        }

        void AdminSignIn() => Run("tap btnAdmin", "type txtEmail admin@peltafen.test", "type txtPassword peltafen1", "tap testButton", "pick listMain 0");

        // The admin's own phone: a fresh data folder, so nothing cached from the score keeper's; the server state stays.
        void AdminOnFreshDevice()
        {
            // Stops the running app before starting it again in a new folder, so no local storage
            // or sign-in is carried over.
            Device.Stop();
            Device.Start(typeof(MainApplication), Path.Combine(DataDir, "admin"));
            AdminSignIn();
            Run("tap btnEditScores");
        }

        string Sample(Action<JsonObject> access)
        {
            // Parses the sample and passes its first sk entry to access. JsonNode edits are made
            // in place, so the returned text carries the change.
            var d = JsonNode.Parse(Server.SampleJson);
            access(d["sk"][0].AsObject());
            return d.ToJsonString();
        }

        HttpResponseMessage Api(HttpMethod verb, string pathAndQuery, string token = null)
        {
            var req = new HttpRequestMessage(verb, Server.BaseUrl + "/api/" + pathAndQuery);
            // Every call carries the application header. X-Token is added only when a token is
            // given, as the admin calls need.
            req.Headers.Add("X-ZUMO-APPLICATION", "YOUR_APPLICATION_KEY");
            if (token != null) req.Headers.Add("X-Token", token);
            return Http.Send(req);
        }

        /// <summary>
        /// Reads the server's matchups for the Pool A section and returns the one with the given
        /// id. First throws if that id is missing.
        /// </summary>
        JsonNode PoolAMatchup(string id) =>
            JsonNode.Parse(Api(HttpMethod.Get, "RTScores/?id=50000000-0000-4000-8000-000000000001").Content.ReadAsStringAsync().Result)
                .AsArray().First(m => (string)m["id"] == id);

        [Fact]
        public void EditScoresBy_ListsGroups_AndAVenueLocationsMatchups()
        {
            AdminSignIn();
            Run("tap btnEditScores");
            Shows("AdminGroupsTabsContainer", "U12 Boys", "U12 Girls", "Venue Locations");
            Run("pick list_view " + Row("U12 Boys"));
            Shows("AdminGroupTabsContainer", "Pool A", "Championship");
            Run("up", "page 1");
            Run("pick list_view " + Row("Field 2"));
            Shows("AdminScores", "Green Wolves  -  Gold Bears", "Silver Foxes  -  Purple Owls");
            // The venue view lists only the matchups at Field 2.
            DoesNotShow("Blue Jays", "Red Hawks  -  Green Wolves");
        }

        [Fact]
        public void SignIn_StoresTheAccess_AndKeepsItWhenReopened()
        {
            SignIn();
            Shows("SKAdminTournament \"Peltafen Spring Cup\"", "btnSKEditScores");
            DoesNotShow("btnSKPlacements", "txtSKCode");
            // The access is kept in the local database: exactly one entry, with code PLTF.
            var stored = MainApplication.Current.Manager.Connection.Table<ScoreKeeperAccess>().ToListAsync().Result;
            Assert.Equal("PLTF", Assert.Single(stored).Code);

            Run("back", "tap btnScoreKeeper");
            Shows("\"Peltafen Spring Cup\"", "btnSKEditScores");
            // Reopening the score keeper goes straight to the tournament from the kept access,
            // with no code form and no dialog.
            DoesNotShow("txtSKCode", "dialog");
        }

        [Fact]
        public void Refusals_WrongOrExpiredCode_AndACodeDeletedWhileScoring()
        {
            SignIn("NOPE");
            Shows("Invalid code or pin, or the access code is expired or deleted.", "txtSKCode");
            Run("dialog Ok", "back");

            // This ed value makes the sample access count as expired, and sign-in is refused with
            // the same message as a wrong code.
            Server.Reset(Sample(a => a["ed"] = "@-0.5"));
            SignIn();
            Shows("Invalid code or pin, or the access code is expired or deleted.");
            Run("dialog Ok", "back");

            // Reset with no argument brings back the unchanged sample, so the real code signs in
            // again.
            Server.Reset();
            SignIn();
            OpenMatchup(1);
            // Signs the admin in through the API and, with that token, deletes the access while
            // the score keeper is still on a matchup.
            var token = Api(HttpMethod.Post, "Auth/?e=admin@peltafen.test&p=peltafen1").Content.ReadAsStringAsync().Result;
            Assert.True(Api(HttpMethod.Delete, "SKAdmin/?id=" + Tid + "&skid=" + Skid, token).IsSuccessStatusCode);

            Score(1, 0, "1st Half");
            Shows("Invalid Access", "The access code used is expired or deleted.");
            Run("dialog Ok", "page 1", "tap skLocationButton");
            Shows("The access code used is expired or deleted.");
            // Neither the score nor the location was stored: game 2 still has no lqpid.
            Assert.Null(PoolAMatchup("90000000-0000-4000-8000-000000000002")["lqpid"]);

            Run("dialog Ok", "back", "back", "back", "back", "back", "tap btnScoreKeeper");
            // Backing out and reopening the score keeper shows the code form again, since the kept
            // access no longer signs in.
            Shows("Invalid code or pin, or the access code is expired or deleted.", "txtSKCode");
        }

        [Fact]
        public void Browse_OnlyWhatTheAccessAllows()
        {
            // Limits the access to one group and one section and sets bl to false. Every list
            // below then shows only what these allow.
            Server.Reset(Sample(a =>
            {
                a["g"] = "20000000-0000-4000-8000-000000000001";
                a["s"] = "50000000-0000-4000-8000-000000000001";
                a["bl"] = false;
            }));
            SignIn();
            Run("tap btnSKEditScores");
            Shows("SKAdminGroupsTabsContainer", "U12 Boys");
            DoesNotShow("U12 Girls");

            Run("page 1");
            Run("pick lstGroup " + Row("Field 2"));
            Shows("SKAdminScores", "Green Wolves  -  Gold Bears");
            DoesNotShow("Silver Foxes");

            Run("up", "page 0", "pick lstGroup 0");
            Shows("SKAdminGroupTabsContainer \"U12 Boys\"", "Pool A");
            DoesNotShow("Championship");
            Run("page 1");
            Run("pick list_view " + Row("Gold Bears"));
            Shows("SKAdminScores \"Gold Bears\"", "Green Wolves  -  Gold Bears");
            DoesNotShow("Blue Jays");

            Run("up", "page 0", "pick list_view 0");
            Shows("SKAdminScores \"Pool A\"", "Red Hawks  -  Blue Jays", "Red Hawks  -  Green Wolves");
            Run("pick listMain 0");
            Shows("SKAdminScoreTabsContainer", "\"Scores\"", "skScoreButton", "\"Red Hawks\"", "\"Half\"");
            // With bl false there is no Location & Time tab and no location button.
            DoesNotShow("Location & Time", "skLocationButton");
            // Opening the matchup asks the server once for the score keeper's scores.
            Assert.Single(Server.Seen("GET /api/SKScores"));
        }

        [Fact]
        public void ScoreEntry_HalftimeThenFinal_TheAdminSeesIt()
        {
            SignIn();
            OpenMatchup(0);
            Score(3, 1, "Final");
            // A final score before any halftime score is refused.
            Shows("requires you to first enter a halftime score");
            Run("dialog Ok");
            Score(1, 0, "1st Half");
            Shows("SKAdminScores", "Red Hawks 1 - 0 Blue Jays");
            Run("pick listMain 0");
            Score(3, 1, "Final");
            Shows("SKAdminScores", "Red Hawks 3 - 1 Blue Jays | Final");
            // Two POSTs for three Score calls: the refused final was stopped on the device.
            Assert.Equal(2, Server.Seen("POST /api/SKScores").Count);

            AdminOnFreshDevice();
            Run("pick list_view 0", "pick list_view 0");
            // The admin, on a fresh data folder, reads the final score from the server.
            Shows("AdminScores \"Pool A\"", "Red Hawks 3 - 1 Blue Jays | Final");
        }

        [Fact]
        public void PlacementsReply_OverrideMenuWhenAllowed_ElseTheAdminIsAlerted()
        {
            // Inside this block every period-score reply that succeeds comes back as Placements.
            using (PlacementsReply())
            {
                SignIn();
                OpenMatchup(0);
                Score(1, 0, "1st Half");
                Shows("SKAdminScores", "Red Hawks 1 - 0 Blue Jays");
                // Without bp, the Placements reply makes the app post a placement alert for the
                // admin.
                Assert.Single(Server.Seen("POST /api/SKPlacementAlert"));

                // Sets bp to true and restarts in a new data folder, so the earlier sign-in is not
                // reused.
                Server.Reset(Sample(a => a["bp"] = true));
                Device.Stop();
                Device.Start(typeof(MainApplication), Path.Combine(DataDir, "bp"));
                SignIn();
                Shows("btnSKPlacements");
                OpenMatchup(0);
                Score(1, 0, "1st Half");
                Shows("Override Required", "take you to the override menu", "[OK]", "[Skip]");
                Run("dialog OK");
                Shows("SKAdminTournament \"Peltafen Spring Cup\"", "btnSKPlacements");
                // With bp, the same reply leads to the override prompt, and no alert is posted.
                Assert.Empty(Server.Seen("SKPlacementAlert"));
            }
        }

        [Fact]
        public void LocationAndTime_ChangesTheField_TheAdminSeesIt()
        {
            SignIn();
            OpenMatchup(0);
            Run("page 1");
            Shows("sklocationTitleET  EditText  \"Pool A - Game 1\"", "RSP - Field 1");
            Run("type sklocationTitleET Pool A - Game 1 - moved because the grass on Field 1 is wet", "tap skLocationButton");
            // A title this long is refused before anything is sent.
            Shows("The title is too long");
            Run("dialog Ok", "tap skAdminLocationLayout");
            Shows("SKAdminLocationField");
            Run("pick lvMyOptions " + Row("RSP | Field 2"));
            Shows("SKAdminScoreTabsContainer", "RSP - Field 2");
            Run("tap skLocationButton");
            Shows("SKAdminScores", "Field 2");

            AdminOnFreshDevice();
            Run("page 1");
            Run("pick list_view " + Row("Field 2"));
            // The admin's Field 2 list now includes the moved matchup next to Green Wolves against
            // Gold Bears.
            Shows("AdminScores", "Red Hawks  -  Blue Jays", "Green Wolves  -  Gold Bears");
        }

        [Fact]
        public void OverrideAndReset_NeedTheAdminTokenOnTheDevice()
        {
            const string game2 = "90000000-0000-4000-8000-000000000002";
            SignIn();
            OpenMatchup(1);
            Run("tap skOverrideButton", "tap admin_score_contextmenu_item_score_override_s_v_team",
                "type admin_score_contextmenu_item_score_override_reason Forfeit", "tap admin_score_contextmenu_item_score_override_submit");
            // Without an admin token on the device, the override is refused, and the server has no
            // winning team on game 2.
            Shows("SKAdminScoreOverride", "Unauthorized", "Invalid UserId or Password");
            Assert.Null(PoolAMatchup(game2)["wti"]);

            Run("dialog Ok", "back", "back", "back", "back", "back", "back");
            AdminSignIn();
            // After the admin signs in on the same device, the score keeper's screens are opened
            // again, now with the admin token stored.
            Run("back", "back", "back", "tap btnScoreKeeper");
            OpenMatchup(1);
            Run("tap skOverrideButton", "tap admin_score_contextmenu_item_score_override_s_v_team",
                "type admin_score_contextmenu_item_score_override_reason Forfeit", "tap admin_score_contextmenu_item_score_override_submit");
            Shows("AdminScores \"Pool A\"");
            var m = PoolAMatchup(game2);
            // This time the server stores the chosen team as winner and the typed reason.
            Assert.Equal("40000000-0000-4000-8000-000000000004", (string)m["wti"]);
            Assert.Equal("Forfeit", (string)m["orr"]);

            Run("back", "tap skOverrideButton", "tap admin_score_contextmenu_item_score_override_reset", "dialog OK");
            Shows("AdminScores \"Pool A\"");
            // Resetting the override clears the stored winner.
            Assert.Null(PoolAMatchup(game2)["wti"]);
        }

        // Stands between the app and the server and adds "Placements" to a score keeper's period score reply,
        // as the real server does when its tie-breakers (not rebuilt here) cannot settle the placements.
        // The server's reply to a period score, with "Placements" as its placement rules (not rebuilt) would add.
        IDisposable PlacementsReply() => Server.Answer(async (ctx, server) =>
        {
            var rq = ctx.Request;
            // Only POSTs to SKScores that carry an lqpid query value are rewritten. All other
            // requests go to the fixture unchanged.
            if (rq.Method != "POST" || !rq.Path.Value.Contains("/api/SKScores") || !rq.Query.ContainsKey("lqpid")) { await server(); return; }
            // Swaps in a memory stream so that the fixture's reply is held back instead of sent.
            // The original stream is kept so it can be put back.
            var body = ctx.Response.Body;
            var reply = new MemoryStream();
            ctx.Response.Body = reply;
            await server();
            // The real body stream must be back in place before anything is written to the client.
            ctx.Response.Body = body;
            // A status below 300 sends Placements in place of the fixture's body. Any other status
            // sends the held-back body unchanged.
            if (ctx.Response.StatusCode < 300) await ctx.Response.WriteAsync("Placements");
            else await body.WriteAsync(reply.ToArray());
        });
    }
}
