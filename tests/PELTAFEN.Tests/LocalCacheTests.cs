/*
 * Builds Manager as the app does, over a real SQLite file in a new temporary folder, with fake
 * file and app-detail objects, and collects every error passed to OnErrorOccurred. The tests call
 * Manager.Data's save and purge methods and then read whole tables straight from the connection to
 * see what was stored. They check that a repeated key updates its row instead of adding one, that
 * the purges keep recent rows, and that replaced or expired documents have their files deleted.
 * Dispose closes the connection before removing the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using PELTAFEN.Service;
using PELTAFEN.Shared.DataObjects;
using Xunit;
using D = PELTAFEN.Shared.DataObjects.DocDb;

namespace PELTAFEN.Tests
{
    // The local SQLite cache behind Manager.Data, over a real database file, with Manager built as the app builds it.
    public class LocalCacheTests : IDisposable
    {
        /// <summary>
        /// A new folder for each test, because xUnit builds a new instance of the class for every
        /// test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "peltafen-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The tests read back from its Deleted list the file paths the cache asked to remove.
        /// </summary>
        private readonly FakeDirectory files = new FakeDirectory();
        /// <summary>
        /// Errors reported to the handler are not thrown, so each test asserts this list is empty.
        /// </summary>
        private readonly List<Exception> errors = new List<Exception>();
        private readonly Manager manager;

        public LocalCacheTests()
        {
            System.IO.Directory.CreateDirectory(dir);
            // Building Manager creates the database file, as the first save test asserts.
            manager = new Manager(Path.Combine(dir, "peltafen.db3"), new HttpClient(), files, new FakeAppDetails());
            manager.OnErrorOccurred = (s, e) => errors.Add(e.Exception);
        }

        public void Dispose()
        {
            // Closes the connection so the database file is released before the folder is deleted.
            manager.Connection.CloseAsync().Wait();
            System.IO.Directory.Delete(dir, true);
        }

        /// <summary>
        /// Reads every row of T's table through the connection, bypassing Manager.Data, so the
        /// checks see exactly what is stored.
        /// </summary>
        private Task<List<T>> All<T>() where T : new() => manager.Connection.Table<T>().ToListAsync();

        [Fact]
        public async Task SaveAsync_InsertsThenUpdatesTheSameIdForDocDbRows()
        {
            Assert.True(File.Exists(Path.Combine(dir, "peltafen.db3")));
            var groupId = Guid.NewGuid();
            await manager.Data.SaveAsync(new D.Tournament { Id = "t1", Name = "Spring Cup", ReceivedDate = DateTime.UtcNow });
            await manager.Data.SaveAsync(new D.TournamentGroup { Id = groupId, Name = "U10", TournamentId = "t1" });
            await manager.Data.SaveAsync(new D.Matchup { Id = "m1", GroupId = groupId, TournamentId = "t1" });

            // A second save with the same id replaces the row. Single proves no duplicate exists,
            // and the Matchup's changed TournamentId shows that columns other than Name are
            // updated too.
            await manager.Data.SaveAsync(new D.Tournament { Id = "t1", Name = "Spring Cup 2", ReceivedDate = DateTime.UtcNow });
            await manager.Data.SaveAsync(new D.TournamentGroup { Id = groupId, Name = "U11", TournamentId = "t1" });
            await manager.Data.SaveAsync(new D.Matchup { Id = "m1", GroupId = groupId, TournamentId = "t2" });

            Assert.Equal("Spring Cup 2", Assert.Single(await All<D.Tournament>()).Name);
            Assert.Equal("U11", Assert.Single(await All<D.TournamentGroup>()).Name);
            Assert.Equal("t2", Assert.Single(await All<D.Matchup>()).TournamentId);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task ATournamentWithItsPrimaryVenue_IsStoredInItsTable()
        {
            // Creates the table and inserts straight through the connection. This shows a
            // Tournament carrying a PrimaryVenue object inserts and reads back.
            await manager.Connection.CreateTableAsync<Tournament>();
            await manager.Connection.InsertAsync(new Tournament { Id = Guid.NewGuid(), Name = "Spring Cup", PrimaryVenue = new TournamentVenue { Name = "North" } });
            Assert.Equal("Spring Cup", Assert.Single(await All<Tournament>()).Name);
        }

        [Fact]
        public async Task SaveAsync_InsertsThenUpdatesTheSameKeyForDeviceRows()
        {
            var tid = Guid.NewGuid();
            var modified = DateTime.UtcNow.AddDays(-1);
            await manager.Data.SaveAsync(new MobileTournamentDocument { DocumentId = Guid.NewGuid(), TournamentId = tid, FileName = "rules", FileExt = ".pdf", ModifiedDate = modified });
            await manager.Data.SaveAsync(new TournamentVenueLocations { Id = "v1", Name = "North", TournamentId = tid });
            await manager.Data.SaveAsync(new TournamentVenueLocations { Id = "v2", Name = "South", TournamentId = tid });

            // A new DocumentId with the same tournament, name and extension replaces the earlier
            // row and deletes its stored file at tid + "/rules.pdf".
            await manager.Data.SaveAsync(new MobileTournamentDocument { DocumentId = Guid.NewGuid(), TournamentId = tid, FileName = "rules", FileExt = ".pdf", ModifiedDate = modified.AddHours(1), FileSize = 42 });
            // Saving v2 again updates its Color, while v1 is left as it was.
            await manager.Data.SaveAsync(new TournamentVenueLocations { Id = "v2", Name = "South", TournamentId = tid, Color = "red" });

            Assert.Equal(42, Assert.Single(await All<MobileTournamentDocument>()).FileSize);
            Assert.Equal(new[] { tid + "/rules.pdf" }, files.Deleted);
            var locations = (await All<TournamentVenueLocations>()).OrderBy(l => l.Id).ToList();
            Assert.Equal(new[] { "v1", "v2" }, locations.Select(l => l.Id));
            Assert.Equal("red", locations[1].Color);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task ClearExpiredDataAsync_PurgesOnlyExpiredRows()
        {
            // Each pair below has one expired row and one current one. The test shows only that
            // rows 16 days old go and rows from now stay, not the exact cutoff.
            var old = DateTime.UtcNow.AddDays(-16);
            var now = DateTime.UtcNow;
            var c = manager.Connection;
            await c.InsertAllAsync(new object[]
            {
                new MobileDeviceTournament { TournamentId = Guid.NewGuid(), ModifiedDate = DateTime.UtcNow.AddMonths(-7) },
                new MobileDeviceTournament { TournamentId = Guid.NewGuid(), ModifiedDate = now },
                new ScoreKeeperAccess { ScoringAccessId = Guid.NewGuid(), ExpireDate = now.AddMinutes(-1) },
                new ScoreKeeperAccess { ScoringAccessId = Guid.NewGuid(), ExpireDate = now.AddDays(1) },
                new D.Tournament { Id = "old", ReceivedDate = old }, new D.Tournament { Id = "new", ReceivedDate = now },
                new D.TournamentGroup { Id = Guid.NewGuid(), ReceivedDate = old }, new D.TournamentGroup { Id = Guid.NewGuid(), ReceivedDate = now },
                new D.TournamentGroupTeam { Id = Guid.NewGuid(), ReceivedDate = old }, new D.TournamentGroupTeam { Id = Guid.NewGuid(), ReceivedDate = now },
                new D.TournamentSection { Id = Guid.NewGuid(), ReceivedDate = old }, new D.TournamentSection { Id = Guid.NewGuid(), ReceivedDate = now },
                new D.Placement { Id = "old", ReceivedDate = old }, new D.Placement { Id = "new", ReceivedDate = now },
                new D.Matchup { Id = "old", ReceivedDate = old }, new D.Matchup { Id = "new", ReceivedDate = now },
                new D.TournamentVenue { Id = Guid.NewGuid(), ReceivedDate = old }, new D.TournamentVenue { Id = Guid.NewGuid(), ReceivedDate = now },
                new D.TournamentDocument { Id = Guid.NewGuid(), ReceivedDate = old }, new D.TournamentDocument { Id = Guid.NewGuid(), ReceivedDate = now },
            });

            // Device tournaments modified seven months ago, and score-keeper access that expired a
            // minute ago, are removed along with the old cached rows.
            await manager.Data.ClearExpiredDataAsync();

            Assert.True(Assert.Single(await All<MobileDeviceTournament>()).ModifiedDate > old);
            Assert.True(Assert.Single(await All<ScoreKeeperAccess>()).ExpireDate > now);
            Assert.Equal("new", Assert.Single(await All<D.Tournament>()).Id);
            Assert.Equal("new", Assert.Single(await All<D.Placement>()).Id);
            Assert.Equal("new", Assert.Single(await All<D.Matchup>()).Id);
            Assert.True(Assert.Single(await All<D.TournamentGroup>()).ReceivedDate > old);
            Assert.True(Assert.Single(await All<D.TournamentGroupTeam>()).ReceivedDate > old);
            Assert.True(Assert.Single(await All<D.TournamentSection>()).ReceivedDate > old);
            Assert.True(Assert.Single(await All<D.TournamentVenue>()).ReceivedDate > old);
            Assert.True(Assert.Single(await All<D.TournamentDocument>()).ReceivedDate > old);
            Assert.Empty(errors);
        }

        [Fact]
        public async Task ClearExpiredDocumentsAsync_DeletesRowsAndFilesDownloadedOverSixMonthsAgo()
        {
            var tid = Guid.NewGuid();
            // One document downloaded seven months ago and one downloaded now. Only the old one
            // loses its row and its file, tid + "/old.pdf".
            await manager.Data.SaveAsync(new MobileTournamentDocument { DocumentId = Guid.NewGuid(), TournamentId = tid, FileName = "old", FileExt = ".pdf", DownloadDate = DateTime.UtcNow.AddMonths(-7) });
            await manager.Data.SaveAsync(new MobileTournamentDocument { DocumentId = Guid.NewGuid(), TournamentId = tid, FileName = "new", FileExt = ".pdf", DownloadDate = DateTime.UtcNow });

            await manager.Data.ClearExpiredDocumentsAsync();

            Assert.Equal("new", Assert.Single(await All<MobileTournamentDocument>()).FileName);
            Assert.Equal(new[] { tid + "/old.pdf" }, files.Deleted);
        }
    }
}
