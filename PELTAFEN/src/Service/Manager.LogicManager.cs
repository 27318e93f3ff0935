/*
 * Serves a tournament's groups from the local SQLite cache and falls back to or refreshes from a
 * remote load. The caller's callback may run once or twice: first with cached data, then with
 * remote data when the cache is stale or a pull was requested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SQLite;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Service.EventArgs;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http;
using System.Collections.Concurrent;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using PELTAFEN.Shared.DataObjects.DocDb;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
               
        private partial class LogicManager : ILogicManager
        {
            public async Task GetTournamentGroupsDocDb(TournamentFull tournament, Action<DataEventArgs<List<TournamentGroup>>> attach, bool pulled = false)
            {
                List<TournamentGroup> dbGroups = null;
                var tourneyId = tournament.Id.ToString();

                // The same parameters go to every remote load and to each error report.
                Dictionary<string, string> reqParams = new Dictionary<string, string>();
                reqParams.Add("id", tourneyId);
                reqParams.Add("d", Instance.AppDetails.DeviceStoreId);

                try
                {
                    var local = await Instance.Connection.Table<TournamentGroup>().Where(w => w.TournamentId == tourneyId).ToListAsync();
                    // An empty cache skips straight to the remote load, which is passed true here,
                    // unlike the refresh below.
                    if (local == null || local.Count == 0)
                    {
                        dbGroups = await LoadTournamentGroupsDocDbAsync(tournament, reqParams, true);
                        attach(new DataEventArgs<List<TournamentGroup>> { data = dbGroups });
                        return;
                    }

                    try
                    {
                        // Each cached group gets its teams and sections from separate tables by
                        // group Id.
                        foreach (var g in local)
                        {
                            g.GroupTeams = await Instance.Connection.Table<TournamentGroupTeam>().Where(w => w.TournamentGroupId == g.Id).ToListAsync();
                            g.GroupSections = await Instance.Connection.Table<TournamentSection>().Where(w => w.TournamentGroupId == g.Id).ToListAsync();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure while loading children is reported but not rethrown, so the
                        // cached groups are still delivered, possibly with incomplete children.
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                    }

                    dbGroups = local.OrderBy(o => o.SortIndex).ToList();

                    attach(new DataEventArgs<List<TournamentGroup>> { data = dbGroups });

                    // Min is safe because local is non-empty here. The oldest group decides: if
                    // DataReceivedRefreshMinutes were 30, one group received 45 minutes ago
                    // triggers a refresh.
                    if (pulled || dbGroups.Min(s => s.ReceivedDate) < DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes))
                    {
                        var remoteGroups = await LoadTournamentGroupsDocDbAsync(tournament, reqParams, false);
                        attach(new DataEventArgs<List<TournamentGroup>> { data = remoteGroups });
                    }

                }
                catch (Exception ex)
                {
                    // Any exception in the try lands here, including one thrown by the callback or
                    // by the remote refresh. That leads to a further remote load.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                    var remoteGroups = await LoadTournamentGroupsDocDbAsync(tournament, reqParams, true);
                    attach(new DataEventArgs<List<TournamentGroup>> { data = remoteGroups });
                }
            }
        }
    }

}
