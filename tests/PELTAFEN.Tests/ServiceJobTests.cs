/*
 * Runs the service layer's Manager against the shared in-process server, with each test starting
 * from a fresh server state and its own local database file in a new temp folder. Reads go through
 * m.Logic loaders that hand their result to a callback as a.data. Tests count the requests the
 * server saw to tell which route served a read: "/docs" document queries or the RT API calls. Some
 * tests sign in first for a token, and one wraps the server's replies with Answer to read request
 * headers. Most tests end by checking that FakeAppDetails recorded no alerts and that
 * OnErrorOccurred reported no errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using PELTAFEN.Service;
using PELTAFEN.Shared.DataObjects;
using Xunit;
using D = PELTAFEN.Shared.DataObjects.DocDb;

namespace PELTAFEN.Tests
{
    // The service layer's reads and writes through Manager as the app builds it, against the replacement server.
    [Collection("Server")]
    public class ServiceJobTests : IDisposable
    {
        /// <summary>
        /// Ids the tests expect to find in the sample data: Tid is the tournament, and Boys is the
        /// group that BoysGroup and GroupMatchups use.
        /// </summary>
        const string Tid = "10000000-0000-4000-8000-000000000001", Boys = "20000000-0000-4000-8000-000000000001";
        /// <summary>
        /// Game1 is the matchup the score and location tests write to, and Field2 is the location
        /// id it is moved to, which is read back as "Field 2".
        /// </summary>
        const string Game1 = "90000000-0000-4000-8000-000000000001", Field2 = "80000000-0000-4000-8000-000000000002";
        private readonly ServerFixture server;
        /// <summary>
        /// Each test instance gets its own folder, so local rows never carry over between tests,
        /// and Dispose deletes the folder.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peltafen-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Network availability is turned on here because FakeAppDetails leaves it off by default.
        /// </summary>
        private readonly FakeAppDetails app = new FakeAppDetails { IsNetworkAvailable = true };
        /// <summary>
        /// Collects the exceptions passed to OnErrorOccurred, and most tests assert at the end that
        /// it stayed empty.
        /// </summary>
        private readonly List<Exception> errors = new List<Exception>();
        private readonly Manager m;

        public ServiceJobTests(ServerFixture server)
        {
            this.server = server;
            // The fixture is shared by the whole "Server" collection, so Reset drops changes made
            // by earlier tests and clears Requests, leaving Seen to count only this test's calls.
            server.Reset();
            Directory.CreateDirectory(dir);
            m = new Manager(Path.Combine(dir, "peltafen.db3"), new HttpClient(), new FakeDirectory(), app);
            m.OnErrorOccurred = (s, e) => errors.Add(e.Exception);
        }

        public void Dispose()
        {
            // The connection is closed before the recursive delete so that the database file is
            // not held open while its folder is removed.
            m.Connection.CloseAsync().Wait();
            Directory.Delete(dir, true);
        }

        // The tournament as the screens hold it (sd/ed are its JSON names), dated relative to now.
        static Tournament Tour(string id, int fromDays, int toDays) => JsonConvert.DeserializeObject<Tournament>(JsonConvert.SerializeObject(new Dictionary<string, object>
            { ["id"] = id, ["sd"] = DateTime.Now.AddDays(fromDays).ToString("s"), ["ed"] = DateTime.Now.AddDays(toDays).ToString("s") }));
        /// <summary>
        /// The DocDb form of the same tournament, with Tid and the dates set directly rather than
        /// through JSON.
        /// </summary>
        static D.Tournament DocTour(int fromDays, int toDays) => new D.Tournament { Id = Tid, StartDate = DateTime.Now.AddDays(fromDays), EndDate = DateTime.Now.AddDays(toDays) };
        /// <summary>
        /// Only the group's Id and TournamentId are set, and they are the filter for the matchup
        /// loads below.
        /// </summary>
        static D.TournamentGroup BoysGroup => new D.TournamentGroup { Id = Guid.Parse(Boys), TournamentId = Tid };

        async Task<List<List<D.Matchup>>> GroupMatchups(D.Tournament t, D.TournamentSection section = null, D.TournamentGroupTeam team = null)
        {
            // Every callback is kept, not only the last, because a load can call back more than
            // once: the stale test expects two calls, cached rows then fresh ones.
            var calls = new List<List<D.Matchup>>();
            await m.Logic.LoadTournamentMatchesDocDbAsync(t, section, team, BoysGroup, a => calls.Add(a.data));
            return calls;
        }

        /// <summary>
        /// Signs in as the sample admin. The reply body is a JSON string, so its quotes are
        /// stripped to leave the bare token.
        /// </summary>
        async Task<string> SignIn()
        {
            var resp = await m.Api.PostApiAsync("Auth", new Dictionary<string, string> { ["e"] = "admin@peltafen.test", ["p"] = "peltafen1", ["d"] = "0" });
            Assert.True(resp.IsSuccessStatusCode);
            return (await resp.Content.ReadAsStringAsync()).Replace("\"", "");
        }

        [Fact]
        public async Task Tournament_ComesThroughDocumentDbInsideTheWindow_AndRTTournamentOutsideItOrWhenDocumentDbHasNothing()
        {
            D.Tournament got = null;
            // A window from yesterday to two days ahead brings the tournament from one "/docs"
            // query with no RTTournament call, and the row is also stored locally.
            await m.Logic.LoadTournamentInfoDataAsync(Tour(Tid, -1, 2), a => got = a.data);
            Assert.Equal("Peltafen Spring Cup", got.Name);
            Assert.Equal("Alex Admin", got.AdminPerson);
            Assert.Single(server.Seen("/docs"));
            Assert.Empty(server.Seen("RTTournament"));
            Assert.Equal("Peltafen Spring Cup", (await m.Connection.Table<D.Tournament>().FirstAsync(t => t.Id == Tid)).Name);

            got = null;
            // A window that ended 20 days ago goes to RTTournament instead, so the "/docs" count
            // stays at one.
            await m.Logic.LoadTournamentInfoDataAsync(Tour(Tid, -30, -20), a => got = a.data);
            Assert.Equal("Peltafen Spring Cup", got.Name);
            Assert.Equal("Tournament", got.EventType);
            Assert.Single(server.Seen("/docs"));
            Assert.Single(server.Seen("GET /api/RTTournament/"));

            got = null;
            // An id the server does not know, inside the window: the document query finds nothing
            // and the RTTournament call fails, so no data arrives and the busy alert is shown.
            // Each route's count rises by one.
            await m.Logic.LoadTournamentInfoDataAsync(Tour(Guid.NewGuid().ToString(), -1, 2), a => got = a.data);
            Assert.Null(got);
            Assert.Equal(2, server.Seen("/docs").Count);
            Assert.Equal(2, server.Seen("RTTournament").Count);
            Assert.Contains("Error: The server is busy, please try again.", app.Alerts);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task GroupsGroupVenuesDocumentsAndMatchups_ComeThroughDocumentDbInsideTheWindow_AndRTCallsOutside(bool outside)
        {
            // With false the window runs from yesterday to two days ahead; with true it ended 20
            // days ago.
            int from = outside ? -30 : -1, to = outside ? -20 : 2;
            var t = DocTour(from, to);

            List<D.TournamentGroup> groups = null;
            await m.Logic.LoadTournamentGroupsDataAsync(Tour(Tid, from, to), a => groups = a.data);
            Assert.Equal(new[] { "U12 Boys", "U12 Girls" }, groups.OrderBy(g => g.SortIndex).Select(g => g.Name));
            Assert.Equal(4, groups.Single(g => g.Name == "U12 Boys").TeamCount);

            D.TournamentGroup group = null;
            await m.Logic.LoadTournamentGroupDataAsync(t.StartDate, t.EndDate, groups.Single(g => g.Name == "U12 Boys"), a => group = a.data, false, false);
            Assert.Equal(new[] { "Red Hawks", "Blue Jays", "Green Wolves", "Gold Bears" }, group.GroupTeams.Select(x => x.Name));
            Assert.Equal(new[] { "Pool A", "Championship" }, group.GroupSections.Select(s => s.Name));
            Assert.Equal("Bracket seeding", group.GroupSections[1].Placements.Single().Name);
            // The group load also stores both sections, Pool A and Championship, locally.
            Assert.Equal(2, await m.Connection.Table<D.TournamentSection>().CountAsync());

            List<D.TournamentVenue> venues = null;
            await m.Logic.LoadTournamentVenuesDataAsync(t, a => venues = a.data);
            Assert.Equal("1 River Rd", venues.Single(v => v.Name == "Riverside Park").StreetAddress);
            Assert.All(venues, v => Assert.Equal(Tid, v.TournamentId));

            List<D.TournamentDocument> docs = null;
            await m.Logic.LoadTournamentDocumentsDataAsync(Tid, t.StartDate, t.EndDate, a => docs = a.data);
            Assert.Equal("Rules.pdf", docs.Single().FullFileName);
            Assert.True(docs.Single().FileSize > 0);

            // Filtering by the Pool A section gives all three of its games, and filtering by the
            // first team gives only the two it plays.
            var bySection = await GroupMatchups(t, section: group.GroupSections[0]);
            Assert.Equal(new[] { "Pool A - Game 1", "Pool A - Game 2", "Pool A - Game 3" }, bySection.Last().Select(x => x.MatchupLabel));
            var byTeam = await GroupMatchups(t, team: group.GroupTeams[0]);
            Assert.Equal(new[] { "Pool A - Game 1", "Pool A - Game 3" }, byTeam.Last().Select(x => x.MatchupLabel));

            // Inside the window there are six document queries: groups, group, venues, documents
            // and the two matchup loads. Outside there are none, and instead each RT route is
            // called once and RTScores twice, once per matchup load.
            Assert.Equal(outside ? 0 : 6, server.Seen("/docs").Count);
            foreach (var rt in new[] { "RTGroups", "RTGroup/", "RTVenues", "RTDocuments" }) Assert.Equal(outside ? 1 : 0, server.Seen(rt).Count);
            Assert.Equal(outside ? 2 : 0, server.Seen("RTScores").Count);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task DocumentDbQueries_EachCarryTheirOwnDate_AndOneQueryHeader()
        {
            var seen = new List<(string date, string isQuery)>();
            using (server.Answer((ctx, reply) =>
            {
                // Only document queries are recorded, and every request is still answered with the
                // server's own reply, unchanged.
                if (ctx.Request.Path.Value.EndsWith("/docs")) seen.Add((ctx.Request.Headers["x-ms-date"], ctx.Request.Headers["x-ms-documentdb-isquery"]));
                return reply();
            }))
            {
                // With nothing stored yet, the first matchup load calls back once, with all four
                // games.
                Assert.Equal(4, (await GroupMatchups(DocTour(-1, 2))).Single().Count);
                // The wait is longer than a second so that the second query's x-ms-date, which has
                // whole-second precision, can be later than the first.
                await Task.Delay(1100);
                List<D.TournamentVenue> venues = null;
                await m.Logic.LoadTournamentVenuesDataAsync(DocTour(-1, 2), a => venues = a.data);
                Assert.Equal(2, venues.Count);
            }
            Assert.Equal(2, seen.Count);
            Assert.True(DateTime.Parse(seen[1].date) > DateTime.Parse(seen[0].date));
            Assert.All(seen, s => Assert.Equal("True", s.isQuery));
            Assert.Empty(errors);
        }

        [Fact]
        public async Task GroupMatchups_ComeLocallyFirst_ThenFromTheServerOnceStale()
        {
            var t = DocTour(-1, 2);
            var first = await GroupMatchups(t);
            // The first load comes from the server and gives the four Boys games in this order.
            Assert.Equal(new[] { "1001", "1002", "1003", "1005" }, first.Single().Select(x => x.MatchupId));

            var cached = await GroupMatchups(t);
            Assert.Equal(4, cached.Single().Count);
            // The second load is answered from local rows, so the server still saw only one
            // document query.
            Assert.Single(server.Seen("/docs"));

            // The server's data now differs from the stored rows, so a refresh can be told apart
            // from the cached copy.
            server.Reset(server.SampleJson.Replace("Pool A - Game 1", "Pool A - Game 1 moved"));
            var rows = await m.Connection.Table<D.Matchup>().ToListAsync();
            // Backdating ReceivedDate by five minutes makes the stored rows stale, so the next
            // load delivers the cached rows first and then the server's.
            rows.ForEach(r => r.ReceivedDate = DateTime.UtcNow.AddMinutes(-5));
            await m.Connection.UpdateAllAsync(rows);

            var refreshed = await GroupMatchups(t);
            Assert.Equal(2, refreshed.Count);
            Assert.Equal("Pool A - Game 1", refreshed[0][0].MatchupLabel);
            Assert.Equal("Pool A - Game 1 moved", refreshed[1][0].MatchupLabel);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task InfoTabLoads_VenueLocationsAlertsSettingsAndTournamentId()
        {
            var tid = Guid.Parse(Tid);
            List<TournamentVenueLocations> locations = null;
            // Riverside Park lists Field 1 and Field 2, and two location rows are stored for the
            // tournament.
            await m.Logic.LoadTournamentVenueLocationsDataAsync(tid, a => locations = a.data);
            Assert.Equal(new[] { "Field 1", "Field 2" }, locations.Single(l => l.Name == "Riverside Park").Locations.Select(l => l.Value));
            Assert.Equal(2, await m.Connection.Table<TournamentVenueLocations>().Where(l => l.TournamentId == tid).CountAsync());

            var alert = Assert.Single(await m.Logic.LoadTournamentAlertsAsync(Tour(Tid, -1, 2)));
            Assert.StartsWith("Check-in opens", alert.AlertMessage);
            Assert.Equal(2, alert.AlertImportance);

            MobileDeviceTournament settings = null;
            await m.Logic.LoadTournamentSettingsAsync(Tour(Tid, -1, 2), a => settings = a.data);
            Assert.Equal(tid, settings.TournamentId);
            Assert.True(settings.AllowSilentPN);

            // The settings are fetched twice, but only one DeviceTournamentSettings request is
            // made. The first callback has BoolOption and IsTableRefresh set, and the second,
            // answered from the local table, has BoolOption cleared.
            var ids = new List<Service.EventArgs.DataEventArgs<MobileDeviceTournament>>();
            await m.Logic.GetDeviceTournamentSettingsAsync(Tour(Tid, -1, 2), ids.Add);
            await m.Logic.GetDeviceTournamentSettingsAsync(Tour(Tid, -1, 2), ids.Add);
            Assert.Equal(2, ids.Count);
            Assert.True(ids[0].BoolOption && ids[0].IsTableRefresh);
            Assert.False(ids[1].BoolOption);
            Assert.All(ids, a => Assert.Equal(tid, a.data.TournamentId));
            Assert.Single(server.Seen("DeviceTournamentSettings"));
            Assert.Equal(tid, (await m.Connection.Table<MobileDeviceTournament>().FirstAsync()).TournamentId);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task PostedScore_ReadsBack_AndACallWithoutTheTokenTakesThe401Branch()
        {
            var token = await SignIn();
            // The first post records 1-0 for period H; the second overwrites it with 2-1 for
            // period F.
            var score = new Dictionary<string, string> { ["id"] = Game1, ["lqpid"] = "H", ["latp"] = "1", ["lbtp"] = "0" };
            Assert.True((await m.Api.PostApiAsync("AdminScores", score, null, token)).IsSuccessStatusCode);
            var admin = await m.Api.GetApiAsync<MatchupAdmin>("AdminScores", new Dictionary<string, string> { ["id"] = Game1, ["tid"] = Tid }, token);
            Assert.Empty(admin.RequiredPeriods);
            Assert.Equal("Field", admin.LocationLabel);

            score["lqpid"] = "F"; score["latp"] = "2"; score["lbtp"] = "1";
            Assert.True((await m.Api.PostApiAsync("AdminScores", score, null, token)).IsSuccessStatusCode);
            var game = (await GroupMatchups(DocTour(-1, 2))).Last().Single(x => x.Id == Game1);
            Assert.Equal("F", game.LastQuarterPeriodId);
            Assert.Equal((short)2, game.LastATeamPoints);
            Assert.Equal((short)1, game.LastBTeamPoints);
            // With the A team on 2 and the B team on 1, the winner is the A section team.
            Assert.Equal(game.ASectionTeamId, game.WinningTeamId);

            // No token and a stale token both throw with 401, and an unknown id with a valid token
            // throws with 404. None of these three calls adds an alert.
            var noToken = await Assert.ThrowsAsync<MobileServiceInvalidOperationException>(() => m.Api.GetApiAsync<MatchupAdmin>("AdminScores", score));
            Assert.Equal(HttpStatusCode.Unauthorized, noToken.Response.StatusCode);
            var staleToken = await Assert.ThrowsAsync<MobileServiceInvalidOperationException>(() => m.Api.GetApiAsync<MatchupAdmin>("AdminScores", score, "stale"));
            Assert.Equal(HttpStatusCode.Unauthorized, staleToken.Response.StatusCode);
            var unknown = await Assert.ThrowsAsync<MobileServiceInvalidOperationException>(() => m.Api.GetApiAsync<MatchupAdmin>("AdminScores", new Dictionary<string, string> { ["id"] = Guid.NewGuid().ToString() }, token));
            Assert.Equal(HttpStatusCode.NotFound, unknown.Response.StatusCode);
            // With a null token the save returns false and adds the one unauthorized alert that
            // Alerts holds afterwards.
            Assert.False(await m.Logic.SaveMatchupLocation(new Matchup { Id = Game1, MatchupLabel = "Game 1" }, null));
            Assert.Equal(new[] { "Unauthorized: Invalid UserId or Password" }, app.Alerts);
            Assert.Equal(HttpStatusCode.Unauthorized, (await m.Api.PostApiAsync("Auth", new Dictionary<string, string> { ["e"] = "admin@peltafen.test", ["p"] = "wrong" })).StatusCode);
        }

        [Fact]
        public async Task Sections_AFailedCall_TurnsTheNetworkIndicatorOff_AndSaysTheServerIsBusy()
        {
            // The indicator is set on first so that the check below shows the failed call turned
            // it off.
            app.NetworkActivityIndicatorVisible = true;
            // A random id that the server does not know makes the sections call fail and return
            // null.
            Assert.Null(await m.Logic.LoadTournamentSectionsApiAsync(Guid.NewGuid().ToString()));
            Assert.False(app.NetworkActivityIndicatorVisible);
            Assert.Equal(new[] { "Error: The server is busy, please try again." }, app.Alerts);
        }

        [Fact]
        public async Task WriteCalls_SaveMatchupLocationAndRegisterDevice_AreKeptByTheServer()
        {
            var token = await SignIn();
            // 15:00 UTC today, one hour long, moved to Field 2.
            var start = DateTime.UtcNow.Date.AddHours(15);
            var moved = new Matchup { Id = Game1, MatchupLabel = "Pool A - Game 1 late", StartDateTime = start, EndDateTime = start.AddHours(1), TeamMatchupLocationId = Guid.Parse(Field2) };
            Assert.True(await m.Logic.SaveMatchupLocation(moved, token));
            // A 51-character label is refused with an alert and never reaches the server, which is
            // why AdminScores is seen only once.
            Assert.False(await m.Logic.SaveMatchupLocation(new Matchup { Id = Game1, MatchupLabel = new string('x', 51) }, token));
            Assert.Equal(new[] { "Invalid: The title is too long, shorten it down to less than 50 characters." }, app.Alerts);
            Assert.Single(server.Seen("AdminScores"));

            var game = (await GroupMatchups(DocTour(-1, 2))).Last().Single(x => x.Id == Game1);
            Assert.Equal("Pool A - Game 1 late", game.MatchupLabel);
            Assert.Equal("Field 2", game.TeamMatchupLocationName);
            // Times are compared through the Unix fields, which is the form the read-back matchup
            // gives.
            Assert.Equal(moved.StartDateUnixUTC, game.StartDateUnixUTC);
            Assert.Equal(moved.EndDateUnixUTC, game.EndDateUnixUTC);

            // The first registration stores a device id and sets LastRegistered to ticks from the
            // last minute. The second keeps the same id, and both registrations post to the
            // server.
            await m.Logic.RegisterDeviceAsync();
            var id = app.DeviceStoreId;
            Assert.False(string.IsNullOrEmpty(id));
            Assert.True(long.Parse(app.LastRegistered) > DateTime.UtcNow.AddMinutes(-1).Ticks);
            await m.Logic.RegisterDeviceAsync();
            Assert.Equal(id, app.DeviceStoreId);
            Assert.Equal(2, server.Seen("POST /api/Device/").Count);
            Assert.Empty(errors);
        }
    }
}
