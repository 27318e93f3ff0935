/*
 * Drives the app through its admin scoring screens with device commands, checks the text of the
 * screen each command leaves, and for saved changes reads Game 1 back from the server through the
 * app's own API. Each test begins from the base class's reset server and empty device folder. Most
 * tests sign in with the shared SignIn commands and reach Game 1 through OpenGame1. Canned replies
 * and Server.Answer replace the server's reply only while a single command runs, which drives the
 * error dialogs. One test first calls Server.Reset with edited sample JSON so Game 1 already holds
 * a score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PELTAFEN.Android;
using Xunit;
using D = PELTAFEN.Shared.DataObjects.DocDb;

namespace PELTAFEN.Tests
{
    // On the device: groups, the AdminScores list, score entry, location and time, override and reset.
    public class AdminScoringTests : AppTest
    {
        /// <summary>
        /// Ids compared with what the server returns. ServerGame1's Single throws unless exactly
        /// one returned matchup has Game1's id.
        /// </summary>
        const string PoolA = "50000000-0000-4000-8000-000000000001", Game1 = "90000000-0000-4000-8000-000000000001";
        const string RedHawks = "40000000-0000-4000-8000-000000000001", BlueJays = "40000000-0000-4000-8000-000000000002";
        /// <summary>
        /// Stops after picking the first tournament row, so the callers continue from the
        /// tournament menu.
        /// </summary>
        internal static readonly string[] SignIn = { "tap btnAdmin", "type txtEmail admin@peltafen.test", "type txtPassword peltafen1", "tap testButton", "pick listMain 0" };

        public AdminScoringTests(ServerFixture server) : base(server) { }

        // Signed in: Groups, U12 Boys, Pool A, Game 1 (its Scores tab).
        void OpenGame1() => Run(SignIn.Concat(new[] { "tap btnGroups", "pick listMain 0", "pick list_view 0", "pick listMain 0" }).ToArray());

        // Game 1 as the server holds it now, read through the app's own service.
        static D.Matchup ServerGame1() => Task.Run(() => MainApplication.Current.Manager.Api.GetApiAsync<List<D.Matchup>>("RTScores",
            new Dictionary<string, string> { ["id"] = PoolA, ["sid"] = PoolA })).Result.Single(m => m.Id == Game1);

        [Fact]
        public void Groups_OpenAGroupsSectionsAndTeams_AndASectionsMatchups()
        {
            // The first groups load gets a canned 401. The using block ends that reply after this
            // one command, so the retry reaches the real server.
            Run(SignIn);
            using (Canned(401, "")) Run("tap btnGroups");
            Shows("Unauthorized", "Invalid UserId or Password");
            // Dismisses the dialog, goes back up and loads the groups again, this time with no
            // canned reply.
            Run("dialog Ok", "up", "tap btnGroups");
            Shows("AdminGroups", "U12 Boys | 4 Teams", "U12 Girls | 2 Teams");
            Run("pick listMain 0");
            Shows("AdminGroupTabsContainer \"U12 Boys\"", "[0] Pool A", "[1] Championship");
            // Page 1 of the group's tabs lists its teams and page 0 lists its sections. Picking a
            // section opens its matchups, which show no score yet.
            Run("page 1");
            Shows("[0] Red Hawks", "[3] Gold Bears");
            Run("page 0", "pick list_view 0");
            Shows("AdminScores \"Pool A\"", "[0] Red Hawks  -  Blue Jays", "[1] Green Wolves  -  Gold Bears", "[2] Red Hawks  -  Green Wolves");
        }

        [Fact]
        public void AdminScores_ListsTheMatchupsOfTheChosenTeamOrField()
        {
            // Reaches AdminScores from the menu's edit-scores entry. The list shows only the two
            // matchups of row 4, and no third row.
            Run(SignIn.Concat(new[] { "tap btnEditScores", "page 1", "pick list_view 4" }).ToArray());
            Shows("AdminScores", "[0] Green Wolves  -  Gold Bears", "[1] Silver Foxes  -  Purple Owls");
            DoesNotShow("Red Hawks", "[2]");
            // The same kind of list reached through Groups: row 3 of the teams page is Gold Bears,
            // so only its one matchup is listed.
            Run("up", "up", "tap btnGroups", "pick listMain 0", "page 1", "pick list_view 3");
            Shows("AdminScores \"Gold Bears\"", "[0] Green Wolves  -  Gold Bears");
            DoesNotShow("Red Hawks", "[1]");
            Run("pick listMain 0");
            // The scores screen names its period control "Half" for this matchup.
            Shows("AdminScoreTabsContainer", "adminScoreTeamB  TextView  \"Gold Bears\"", "adminScoreQuarterPeriodLabel  TextView  \"Half\"");
        }

        [Fact]
        public void AMatchupThatFailsToLoad_ShowsTheError_AndTheListStillOpensIt()
        {
            Run(SignIn.Concat(new[] { "tap btnGroups", "pick listMain 0", "pick list_view 0" }).ToArray());
            // A 500 reply still opens the scores screen, but with the busy message. After Ok, no
            // dialog is left on screen.
            using (Canned(500, "")) Run("pick listMain 0");
            Shows("AdminScoreTabsContainer", "The server is busy, please try again.");
            Run("dialog Ok");
            DoesNotShow("dialog \"");
            Run("up");
            // Aborting the connection gives the same busy message with no crash. Opening the
            // matchup afterwards, with no replacement, loads Blue Jays as team B.
            using (Server.Answer((ctx, server) => { ctx.Abort(); return Task.CompletedTask; })) Run("pick listMain 0");
            Shows("AdminScoreTabsContainer", "The server is busy, please try again.");
            DoesNotShow("! crash");
            Run("dialog Ok", "up", "pick listMain 0");
            Shows("adminScoreTeamB  TextView  \"Blue Jays\"");
        }

        [Fact]
        public void AHalfThenAFinal_ShowInTheList_AndOnTheServer()
        {
            OpenGame1();
            // Period option 0 is the half and option 1 the final. The half score of 1 - 0 shows in
            // the row without the "| Final" mark.
            Run("tap adminScoreQuarterPeriodButton", "pick lvMyOptions 0", "type adminScoreTeamAET 1", "type adminScoreTeamBET 0", "tap adminScoreSubmit");
            Shows("AdminScores", "[0] Red Hawks 1 - 0 Blue Jays");
            Run("pick listMain 0", "tap adminScoreQuarterPeriodButton", "pick lvMyOptions 1", "type adminScoreTeamAET 3", "type adminScoreTeamBET 1", "tap adminScoreSubmit");
            Shows("AdminScores", "[0] Red Hawks 3 - 1 Blue Jays | Final");
            var m = ServerGame1();
            // The server keeps the period id "F", the points 3 and 1, and Red Hawks, team A with
            // the higher score, as the winner.
            Assert.Equal(("F", (short?)3, (short?)1, Guid.Parse(RedHawks)), (m.LastQuarterPeriodId, m.LastATeamPoints, m.LastBTeamPoints, m.WinningTeamId.Value));
        }

        [Fact]
        public void TitleDatesTimesAndField_AreSaved_AndShowInTheList()
        {
            OpenGame1();
            // The date picker, the time picker and field option 2. The shown end time of 4:00 PM
            // is ninety minutes after the 2:30 PM start.
            Run("page 1", "tap startsdate", "dialog OK 2026-12-12", "tap startstime", "dialog OK 14:30", "tap adminScoreLocationButton", "pick lvMyOptions 2");
            Shows("startstime  TextView  \"2:30 PM\"", "endstime  TextView  \"4:00 PM\"", "adminScoreLocationSelected  TextView  \"NC - Field A\"");
            // A 51-character title is refused before anything is saved. After Ok, a short title is
            // accepted.
            Run("type title " + new string('x', 51), "tap adminScoreLocTimeSubmit");
            Shows("The title is too long");
            Run("dialog Ok", "type title Opening Game", "tap adminScoreLocTimeSubmit");
            // The row gains the venue, the field and the start time after the empty score part.
            Shows("AdminScores", "[0] Red Hawks  -  Blue Jays | | NC | Field A | Dec 12, 2026 2:30 PM");
            var m = ServerGame1();
            Assert.Equal("Opening Game", m.MatchupLabel);
            Assert.Equal(new DateTime(2026, 12, 12, 14, 30, 0, DateTimeKind.Utc), m.StartDateTimeUTC.ToUniversalTime());
            Assert.Equal(Guid.Parse("80000000-0000-4000-8000-000000000003"), m.TeamMatchupLocationId);
        }

        [Fact]
        public void OverrideTheWinner_ThenReset_ShowInTheList_AndOnTheServer()
        {
            // The sample JSON is edited so Game 1 starts with a saved 1 - 0 first-half score.
            // Replace changes nothing unless the text, including the space after the colon,
            // matches exactly.
            Server.Reset(Server.SampleJson.Replace("\"bsti\": \"" + BlueJays + "\"", "\"bsti\": \"" + BlueJays + "\", \"lqpid\": \"H\", \"lqp\": \"1st Half\", \"latp\": 1, \"lbtp\": 0"));
            OpenGame1();
            // Overriding the winner to team B keeps the 1 - 0 score in the row, while the server
            // stores Blue Jays and the reason.
            Run("tap adminScoreOverride", "tap sTeamB", "type etReason Ineligible player", "tap btnOverrideWinner");
            Shows("AdminScores", "[0] Red Hawks 1 - 0 Blue Jays");
            var m = ServerGame1();
            Assert.Equal((Guid.Parse(BlueJays), "Ineligible player"), (m.WinningTeamId.Value, m.OverrideReason));
            // Resetting and confirming clears the score from the row and clears the period, both
            // point values and the winner on the server.
            Run("pick listMain 0", "tap adminScoreOverride", "tap btnResetScores", "dialog OK");
            Shows("AdminScores", "[0] Red Hawks  -  Blue Jays | |");
            m = ServerGame1();
            Assert.Equal(((string)null, (short?)null, (short?)null, (Guid?)null), (m.LastQuarterPeriodId, m.LastATeamPoints, m.LastBTeamPoints, m.WinningTeamId));
        }

        [Fact]
        public void Checks_RefuseBadInput_AndShowTheServersRefusals()
        {
            OpenGame1();
            // A 2 - 2 final is refused as a tie. A 2 - 1 final is then refused because no halftime
            // score has been entered.
            Run("tap adminScoreQuarterPeriodButton", "pick lvMyOptions 1", "type adminScoreTeamAET 2", "type adminScoreTeamBET 2", "tap adminScoreSubmit");
            Shows("does not allow tie games");
            Run("dialog Ok", "type adminScoreTeamBET 1", "tap adminScoreSubmit");
            Shows("requires you to first enter a halftime score");
            // Switching back to the half period submits the 2 and 1 still in the fields as a half
            // score.
            Run("dialog Ok", "tap adminScoreQuarterPeriodButton", "pick lvMyOptions 0");
            // A 403 and a 200 whose body reads AlreadyInPlay give the same "already playing"
            // error.
            foreach (var (code, body) in new[] { (403, ""), (200, "{\"r\":\"AlreadyInPlay\"}") })
            {
                using (Canned(code, body)) Run("tap adminScoreSubmit");
                Shows("\"Error\"", "One of the teams is already playing");
                Run("dialog Ok");
            }
            // A 200 reply with an empty Placements list asks for an override. OK goes to the
            // tournament menu, and back returns to the scores screen.
            using (Canned(200, "{\"Placements\":[]}")) Run("tap adminScoreSubmit");
            Shows("Override Required", "placements are undetermined");
            Run("dialog OK");
            Shows("AdminTournament \"Peltafen Spring Cup\"");
            Run("back");
            using (Canned(200, "{\"Placements\":[]}")) Run("tap adminScoreSubmit");
            // Choosing Skip instead returns to the Pool A list, which shows the 2 - 1 score.
            Run("dialog Skip");
            Shows("AdminScores \"Pool A\"", "[0] Red Hawks 2 - 1 Blue Jays");

            // A 51-character override reason is refused. A short reason then meets a canned 409
            // and the screen stays on the override.
            Run("pick listMain 0", "tap adminScoreOverride", "tap sTeamB", "type etReason " + new string('r', 51), "tap btnOverrideWinner");
            Shows("The override reason is too long");
            Run("dialog Ok", "type etReason Blue Jays forfeit");
            using (Canned(409, "")) Run("tap btnOverrideWinner");
            Shows("AdminScoreOverride", "Invalid override, please try again.");
            // The 409 came from a canned reply, so the real server never received the override and
            // the winner is still unset.
            Assert.Null(ServerGame1().WinningTeamId);
        }
    }
}
