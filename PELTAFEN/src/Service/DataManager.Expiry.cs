/*
 * Clears stale rows out of the local database behind Instance.Connection, one table at a time, in
 * ten steps that run strictly one after another. Each step queries the rows older than its cutoff,
 * starts a delete for every row at once and waits for all of them. Mobile device tournament links
 * expire six months after ModifiedDate, score keeper accesses expire once ExpireDate has passed,
 * and seven tournament tables expire fifteen days after ReceivedDate. Tournament rows are purged
 * last. Any step's failure is reported through Instance.OnErrorOccurred and the remaining steps
 * still run.
 */
using PELTAFEN.Shared.DataObjects;
using Newtonsoft.Json;
using PCLCrypto;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Xml.Serialization;
using PELTAFEN.Shared.DataObjects.DocDb;
using Tournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using TournamentDocument = PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument;
using TournamentVenue = PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using Matchup = PELTAFEN.Shared.DataObjects.DocDb.Matchup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using Placement = PELTAFEN.Shared.DataObjects.DocDb.Placement;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        private partial class DataManager : IDataManager
        {
            /// <summary>
            /// The returned task completes only after all ten steps have run. Each step catches its
            /// own exceptions, so one bad table never stops the purge of the tables after it.
            /// </summary>
            private async Task DeleteExpiredDataAsync()
            {
                try
                {
                    // AddMonths keeps the day of month where it can and clamps it to the last
                    // valid day otherwise, so a run on day 31 whose target month has 30 days uses
                    // day 30 as the cutoff.
                    var dtExpire = DateTime.UtcNow.AddMonths(-6);
                    // The comparison is strict, so a row modified exactly at the cutoff survives
                    // this run. Every matching row is loaded into memory before any delete starts.
                    var mdTournaments = await Instance.Connection.Table<MobileDeviceTournament>().Where(w => w.ModifiedDate < dtExpire).ToListAsync();
                    // An empty result yields no tasks and is caught by the count check below.
                    if (mdTournaments != null)
                    {
                        var tasks = new List<Task>();
                        foreach (var mdTournament in mdTournaments)
                        {
                            // The deletes are started without awaiting each one, so they overlap
                            // rather than run in sequence.
                            tasks.Add(Instance.Connection.DeleteAsync(mdTournament));
                        }
                        if (tasks.Count > 0)
                        {
                            // If any delete fails, this await throws one of the failures. Deletes
                            // that already succeeded stay done, and no retry is made.
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is reported and swallowed here, so control falls through to the
                    // score keeper step.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    // This step takes a fresh now rather than reusing the earlier cutoff, and it
                    // removes only accesses whose ExpireDate is strictly before this moment.
                    var dtNow = DateTime.UtcNow;
                    // An access whose ExpireDate equals dtNow is kept until a later run.
                    var scoreKeeperAccesses = await Instance.Connection.Table<ScoreKeeperAccess>().Where(w => w.ExpireDate < dtNow).ToListAsync();
                    if (scoreKeeperAccesses != null)
                    {
                        var tasks = new List<Task>();
                        foreach (var scoreKeeperAccess in scoreKeeperAccesses)
                        {
                            tasks.Add(Instance.Connection.DeleteAsync(scoreKeeperAccess));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The failure is reported and the matchup step still runs.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    // The fifteen day window is measured from when a row was received, not from
                    // any date of play. A matchup received sixteen days ago is removed, and one
                    // received fourteen days ago is kept.
                    var dtExpire = DateTime.UtcNow.AddDays(-15);
                    var matchups = await Instance.Connection.Table<Matchup>().Where(w => w.ReceivedDate < dtExpire).ToListAsync();
                    // Unlike the first two steps, this one also checks the count, so an empty
                    // result skips the task list entirely.
                    if (matchups != null && matchups.Count > 0)
                    {
                        var tasks = new List<Task>();
                        foreach (var matchup in matchups)
                        {
                            // The matchup deletes run concurrently, in the same way as the deletes
                            // in the earlier steps.
                            tasks.Add(Instance.Connection.DeleteAsync(matchup));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed matchup purge does not block the placement purge that follows.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    // Each fifteen day step recomputes its cutoff from the current clock, so later
                    // steps use a cutoff that is slightly later than the one before.
                    var dtExpire = DateTime.UtcNow.AddDays(-15);
                    // Placements are selected by ReceivedDate, with the same strict comparison as
                    // matchups.
                    var placements = await Instance.Connection.Table<Placement>().Where(w => w.ReceivedDate < dtExpire).ToListAsync();
                    if (placements != null && placements.Count > 0)
                    {
                        var tasks = new List<Task>();
                        foreach (var placement in placements)
                        {
                            tasks.Add(Instance.Connection.DeleteAsync(placement));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failed placement purge is reported and the process continues.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    var dtExpire = DateTime.UtcNow.AddDays(-15);
                    // Tournament documents follow the same fifteen day ReceivedDate rule.
                    var tournamentDocuments = await Instance.Connection.Table<TournamentDocument>().Where(w => w.ReceivedDate < dtExpire).ToListAsync();
                    if (tournamentDocuments != null && tournamentDocuments.Count > 0)
                    {
                        var tasks = new List<Task>();
                        foreach (var tournamentDocument in tournamentDocuments)
                        {
                            tasks.Add(Instance.Connection.DeleteAsync(tournamentDocument));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A document failure is reported, and venues are still processed.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    var dtExpire = DateTime.UtcNow.AddDays(-15);
                    // Venue rows older than the cutoff are gathered for deletion.
                    var tournamentVenues = await Instance.Connection.Table<TournamentVenue>().Where(w => w.ReceivedDate < dtExpire).ToListAsync();
                    if (tournamentVenues != null && tournamentVenues.Count > 0)
                    {
                        var tasks = new List<Task>();
                        foreach (var tournamentVenue in tournamentVenues)
                        {
                            tasks.Add(Instance.Connection.DeleteAsync(tournamentVenue));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The venue error is reported, and group teams are processed next.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    var dtExpire = DateTime.UtcNow.AddDays(-15);
                    // Group team rows are selected before their groups are purged further down.
                    var tournamentGroupTeams = await Instance.Connection.Table<TournamentGroupTeam>().Where(w => w.ReceivedDate < dtExpire).ToListAsync();
                    if (tournamentGroupTeams != null && tournamentGroupTeams.Count > 0)
                    {
                        var tasks = new List<Task>();
                        foreach (var tournamentGroupTeam in tournamentGroupTeams)
                        {
                            tasks.Add(Instance.Connection.DeleteAsync(tournamentGroupTeam));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A group team failure does not stop sections or groups from being purged.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    var dtExpire = DateTime.UtcNow.AddDays(-15);
                    // Section rows use the same fifteen day ReceivedDate cutoff.
                    var tournamentSections = await Instance.Connection.Table<TournamentSection>().Where(w => w.ReceivedDate < dtExpire).ToListAsync();
                    if (tournamentSections != null && tournamentSections.Count > 0)
                    {
                        var tasks = new List<Task>();
                        foreach (var tournamentSection in tournamentSections)
                        {
                            tasks.Add(Instance.Connection.DeleteAsync(tournamentSection));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The section error is reported, and the groups step still runs.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    var dtExpire = DateTime.UtcNow.AddDays(-15);
                    // Group rows are purged after their group team rows.
                    var tournamentGroups = await Instance.Connection.Table<TournamentGroup>().Where(w => w.ReceivedDate < dtExpire).ToListAsync();
                    if (tournamentGroups != null && tournamentGroups.Count > 0)
                    {
                        var tasks = new List<Task>();
                        foreach (var tournamentGroup in tournamentGroups)
                        {
                            tasks.Add(Instance.Connection.DeleteAsync(tournamentGroup));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The group error is reported, and the tournament step still runs.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                try
                {
                    // Tournament rows are handled last, after every other tournament-related table
                    // has already been swept in this run.
                    var dtExpire = DateTime.UtcNow.AddDays(-15);
                    // Only the tournament's own ReceivedDate decides here. Whether its related
                    // rows were deleted earlier in this run has no effect.
                    var tournaments = await Instance.Connection.Table<Tournament>().Where(w => w.ReceivedDate < dtExpire).ToListAsync();
                    if (tournaments != null && tournaments.Count > 0)
                    {
                        var tasks = new List<Task>();
                        foreach (var tournament in tournaments)
                        {
                            tasks.Add(Instance.Connection.DeleteAsync(tournament));
                        }
                        if (tasks.Count > 0)
                        {
                            await Task.WhenAll(tasks);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error in this final step is reported, and the method then completes
                    // normally without throwing.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }
            }
        }
    }
}
