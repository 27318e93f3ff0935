/*
 * Loads the matchups for a tournament section, a team, or a group and hands them to the caller
 * through the attach callback, up to twice per call. It first reads the stored section or team row
 * to decide whether a server refresh is due, then stamps its LastMatchupRequest. Next it builds
 * request parameters and reads the local matchups, ordered by start time. If none exist it loads
 * scores with the flag set to true; otherwise it attaches the local rows and calls the loader
 * again with false when a refresh is due.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PCLCrypto;
using SQLite;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Net.Http.Headers;
using System.Net.Http;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using PELTAFEN.Service.EventArgs;
using Tournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using Matchup = PELTAFEN.Shared.DataObjects.DocDb.Matchup;
namespace PELTAFEN.Service
{
    public partial class Manager
    {
        private partial class LogicManager : ILogicManager
        {
            public async Task LoadTournamentMatchesDocDbAsync(Tournament tournament, TournamentSection section, TournamentGroupTeam groupTeam, TournamentGroup group, Action<DataEventArgs<List<Matchup>>> attach)
            {
                // Set when the refresh window has passed since the last request for this section
                // or team, forcing a server refresh even when local rows look fresh.
                var pulled = false;

                // Shared by the error reports and the score loader; "d" falls back to an empty
                // string when there is no device store id.
                var additionalParams = new Dictionary<string, string>
                {
                    {"d", Instance.AppDetails.DeviceStoreId ?? ""}
                };

                try
                {
                    // Kept separate so a failed timestamp read or update is only reported, and
                    // loading continues with pulled left as it stood.
                    try
                    {
                        if (section != null)
                        {
                            var fromDb_section = await Instance.Connection.Table<TournamentSection>()
                                .Where(w => w.Id == section.Id)
                                .FirstOrDefaultAsync();

                            // With a 5-minute window, a request 6 minutes ago sets pulled and one
                            // 3 minutes ago does not. The stamp below is written either way, so
                            // repeat calls inside the window never set it.
                            if (!fromDb_section.LastMatchupRequest.HasValue || fromDb_section.LastMatchupRequest.Value < DateTime.UtcNow.AddMinutes(-ScoresReceivedRefreshMinutes))
                                pulled = true;

                            fromDb_section.LastMatchupRequest = DateTime.UtcNow;

                            await Instance.Connection.UpdateAsync(fromDb_section);
                        }

                        if (groupTeam != null)
                        {
                            var fromDb_groupTeam = await Instance.Connection.Table<TournamentGroupTeam>()
                            .Where(w => w.Id == groupTeam.Id)
                            .FirstOrDefaultAsync();

                            if (!fromDb_groupTeam.LastMatchupRequest.HasValue || fromDb_groupTeam.LastMatchupRequest.Value < DateTime.UtcNow.AddMinutes(-ScoresReceivedRefreshMinutes))
                                pulled = true;

                            fromDb_groupTeam.LastMatchupRequest = DateTime.UtcNow;

                            await Instance.Connection.UpdateAsync(fromDb_groupTeam);
                        }
                    }
                    catch (Exception ex)
                    {
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, additionalParams));
                    }

                    // A section wins over a team, and the group is used only when both are null,
                    // so group must then be non-null.
                    if (section != null)
                    {
                        additionalParams.Add("sid", section.Id.ToString());
                        additionalParams.Add("id", section.Id.ToString());
                        additionalParams.Add("pb", section.SectionType);
                    }
                    else if (groupTeam != null)
                    {
                        additionalParams.Add("id", groupTeam.Id.ToString());
                        additionalParams.Add("tid", groupTeam.Id.ToString());
                    }
                    else
                    {
                        additionalParams.Add("id", group.Id.ToString());
                        additionalParams.Add("gid", group.Id.ToString());
                    }

                    additionalParams.Add("rdr", "0");

                    //Check local first
                    var localQuery = section != null
                        ? Instance.Connection.Table<Matchup>().Where(w => w.SectionId == section.Id)
                        : groupTeam != null
                            ? Instance.Connection.Table<Matchup>().Where(w => w.ATeamId == groupTeam.Id || w.BTeamId == groupTeam.Id)
                            : Instance.Connection.Table<Matchup>().Where(w => w.GroupId == group.Id);

                    // Uses the same precedence as the parameters; a team matches as either side A
                    // or side B.
                    var localMatchups = await localQuery.OrderBy(o => o.StartDateUnixUTC).ToListAsync();

                    // With no local rows, only the loader's result is attached, once.
                    if (localMatchups == null || localMatchups.Count == 0)
                    {
                        var data = await LoadTournamentScoresDocDbAsync(tournament, additionalParams, true);
                        attach(new DataEventArgs<List<Matchup>> { data = data });
                        return;
                    }

                    // Cached rows go out first so the caller can show them before any network
                    // wait.
                    attach(new DataEventArgs<List<Matchup>> { data = localMatchups });
                    // Refresh is skipped only if pulled is false and even the oldest ReceivedDate
                    // is inside the window.
                    if (!pulled && localMatchups.Min(s => s.ReceivedDate) >= DateTime.UtcNow.AddMinutes(-ScoresReceivedRefreshMinutes)) return;

                    //We'll need to pull info from server
                    var remoteMatchups = await LoadTournamentScoresDocDbAsync(tournament, additionalParams, false);
                    attach(new DataEventArgs<List<Matchup>> { data = remoteMatchups });
                }
                catch (Exception ex)
                {
                    // After a failure the caller may already hold local rows and then receives
                    // this fallback result as well.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, additionalParams));
                    var data = await LoadTournamentScoresDocDbAsync(tournament, additionalParams, true);
                    attach(new DataEventArgs<List<Matchup>> { data = data });
                }
            }
        }
    }
}
