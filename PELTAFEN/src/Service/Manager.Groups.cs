/*
 * Loads a tournament's groups from the local SQLite cache, passes them to the caller's callback,
 * and may then fetch from the document database and pass that result on as well, so `attach` can
 * run more than once. The public overload builds the error-report metadata itself, while the
 * private one takes it from its caller. Both fill each group's teams and sections from their own
 * tables and sort the groups by SortIndex. A failed local query makes both fall back to
 * LoadTournamentGroupsDocDbAsync with the flag set to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

using PELTAFEN.Shared.DataObjects.DocDb;
using PELTAFEN.Service.EventArgs;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        // logic manager interface
        private partial class LogicManager : ILogicManager
        {
            // LOAD TOURNAMENT GROUPS from local db async - overload
            public async Task LoadTournamentGroupsFromLocalDbAsync(Tournament tournament, Action<DataEventArgs<List<TournamentGroup>>> attach, bool pulled = false)
            {
                // get current groups
                List<TournamentGroup> data = null;

                // meta data
                Dictionary<string, string> metaData = new Dictionary<string, string>();
                // This metadata goes with every error report raised here, so each failure can be
                // tied back to the tournament.
                metaData.Add("id", tournament.Id);

                // The device id is added inside its own try, so a failure reading AppDetails is
                // reported but does not stop the load. In that case the dictionary holds only
                // "id".
                try { metaData.Add("d", Instance.AppDetails.DeviceStoreId); }
                catch(Exception ex) { Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, metaData)); }

                try
                {
                    // retrieve data
                    List<TournamentGroup> groups = await Instance.Connection.Table<TournamentGroup>()
                        .Where(w => w.TournamentId == tournament.Id).ToListAsync();

                    // With an empty cache, only server data is attached, fetched with the true
                    // flag, so the callback fires once.
                    if (groups == null || groups.Count == 0)
                    {
                        // attach data
                        attach(new DataEventArgs<List<TournamentGroup>>() { data = await LoadTournamentGroupsDocDbAsync(tournament, metaData, true) });
                        return; // we don't need to do any other work yet
                    }

                    // Failures while loading teams or sections are reported and swallowed. The
                    // groups are still attached, and some may be left without their children.
                    try
                    {
                        // retrieve teams
                        foreach (TournamentGroup group in groups)
                        {
                            // get teams
                            group.GroupTeams = await Instance.Connection.Table<TournamentGroupTeam>().Where(w => w.TournamentGroupId == group.Id).ToListAsync();

                            // get sections
                            group.GroupSections = await Instance.Connection.Table<TournamentSection>().Where(w => w.TournamentGroupId == group.Id).ToListAsync();
                        }
                    }
                    catch (Exception ex) { Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, metaData)); }

                    // retrieve data
                    data = groups.OrderBy(o => o.SortIndex).ToList();

                    // attach data
                    attach(new DataEventArgs<List<TournamentGroup>>() { data = data });

                    // retrieve updated data from server when pulled or when the oldest item is more than 10 minutes old
                    if ((!pulled && data.Min(s => s.ReceivedDate) >= DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes)) == false)
                    {
                        // The refresh is skipped only when not pulled and the oldest ReceivedDate
                        // is within DataReceivedRefreshMinutes. For example, with a 10-minute
                        // window and an oldest row received 12 minutes ago, the refresh runs. The
                        // list here is never empty, so Min is safe, and the server result becomes
                        // a second callback.
                        attach(new DataEventArgs<List<TournamentGroup>>() { data = await LoadTournamentGroupsDocDbAsync(tournament, metaData, false) });
                    }
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, metaData));
                    // This catch also covers failures after the first attach, such as in the
                    // refresh, so the caller may get another callback.
                    attach(new DataEventArgs<List<TournamentGroup>>() { data = await LoadTournamentGroupsDocDbAsync(tournament, metaData, true) });
                }
            }

            // LOAD TOURNAMENT GROUPS from local db async
            private async Task LoadTournamentGroupsFromLocalDbAsync(Tournament tournament, Action<DataEventArgs<List<TournamentGroup>>> attach, 
                Dictionary<string, string> metaData, bool pulled = false)
            {
                // get current groups
                List<TournamentGroup> data = null;

                // Unlike the public overload, an empty cache is not handled up front here: the
                // empty list is attached, and the check below forces a refresh.
                try
                {
                    // retrieve data
                    List<TournamentGroup> groups = await Instance.Connection.Table<TournamentGroup>()
                        .Where(w => w.TournamentId == tournament.Id).ToListAsync();

                    // retrieve teams
                    foreach (TournamentGroup group in groups)
                    {
                        // get teams
                        group.GroupTeams = await Instance.Connection.Table<TournamentGroupTeam>().Where(w => w.TournamentGroupId == group.Id).ToListAsync();

                        // get sections
                        group.GroupSections = await Instance.Connection.Table<TournamentSection>().Where(w => w.TournamentGroupId == group.Id).ToListAsync();
                    }

                    // retrieve data
                    data = groups.OrderBy(o => o.SortIndex).ToList();
                }
                catch (Exception ex) 
                { 
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, metaData));
                    attach(new DataEventArgs<List<TournamentGroup>>() { data = await LoadTournamentGroupsDocDbAsync(tournament, metaData, true) });
                    // The return prevents the null data below from being attached after the
                    // fallback.
                    return;
                }

                // attach data
                attach(new DataEventArgs<List<TournamentGroup>>() { data = data });

                // retrieve updated data from server when pulled, when there is none, or when the oldest item is more than 10 minutes old
                if ((!pulled && data.Count > 0 && data.Min(s => s.ReceivedDate) >= DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes)) == false)
                {
                    // The Count > 0 check means an empty cache always triggers a refresh, and Min
                    // is never evaluated on an empty list.
                    attach(new DataEventArgs<List<TournamentGroup>>() { data = await LoadTournamentGroupsDocDbAsync(tournament, metaData, false) });
                }
            }
        }
    }
}
