/*
 * Loads a tournament's groups for a caller-supplied callback, preferring the local SQLite cache
 * and falling back to, or refreshing from, a remote load. Cached groups get their teams and
 * sections filled in from two child tables and are delivered sorted by SortIndex. A remote load
 * may then deliver a second result through the same callback. Errors are reported through the
 * instance's error event, and a failure in the cached path leads to a remote load.
 */
using PELTAFEN.Service.EventArgs;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using PCLCrypto;
using SQLite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        #region Private Classes

        private partial class LogicManager : ILogicManager
        {
            /// <summary>
            /// The attach callback runs once with cached data, and again with remote data when
            /// pulled is true or the cache is stale; with no cached rows it runs once with the
            /// remote result.
            /// </summary>
            private async Task LoadTournamentGroups(PELTAFEN.Shared.DataObjects.Tournament tournament, Action<DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>> attach, bool pulled)
            {
                string tourneyId = tournament.Id.ToString();

                Dictionary<string, string> reqParams = new Dictionary<string, string>();
                reqParams.Add("id", tourneyId);
                // When DeviceStoreId is null or empty, an empty string is sent, so the "d" key is
                // always present.
                reqParams.Add("d", String.IsNullOrEmpty(this.Instance.AppDetails.DeviceStoreId)?"":this.Instance.AppDetails.DeviceStoreId);

                List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> localList = null;

                try
                {
                    List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> items = (await this.Instance.Connection.Table<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>().Where(w => w.TournamentId == tourneyId).ToListAsync());

                    if (items == null || items.Count == 0)
                    {
                        // Nothing is cached for this tournament, so the remote result is delivered
                        // once and no staleness check follows.
                        localList = await this.LoadTournamentGroupsDocDbAsync(tournament, reqParams, true);

                        attach(new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>() { data = localList });

                    }
                    else
                    {
                        // we have localdata, take it first cause its quicker then so we can load up gui

                        try
                        {
                            foreach (PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup g in items)
                            {
                                // Each group costs two more queries. If one throws, the remaining
                                // groups are left unfilled, but the cached list is still
                                // delivered, because the catch below only reports the error.
                                g.GroupTeams = await this.Instance.Connection.Table<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam>().Where(w => w.TournamentGroupId == g.Id).ToListAsync();
                                g.GroupSections = await this.Instance.Connection.Table<PELTAFEN.Shared.DataObjects.DocDb.TournamentSection>().Where(w => w.TournamentGroupId == g.Id).ToListAsync();
                            }
                        }
                        catch (Exception loadEx)
                        {
                            this.Instance.OnErrorOccurred(this, new ErrorEventArgs(loadEx, reqParams));
                        }

                        localList = items.OrderBy(o => o.SortIndex).ToList();

                        attach(new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>() { data = localList });

                        // The oldest ReceivedDate decides staleness; with
                        // DataReceivedRefreshMinutes at 10, one group received 15 minutes ago
                        // forces a reload even if the others are fresh. Min cannot see an empty
                        // list here, because items is non-empty on this branch.
                        if (pulled == true || localList.Min(s => s.ReceivedDate) < DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes))
                        {
                            List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> remoteList = (await this.LoadTournamentGroupsDocDbAsync(tournament, reqParams, false));

                            attach(new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>() { data = remoteList });

                        }
                    }

                }
                catch (Exception ex)
                {
                    this.Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));

                    // This covers failures in the query, the callback, or the refresh load. An
                    // exception thrown here reaches the caller.
                    List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> remoteList = (await this.LoadTournamentGroupsDocDbAsync(tournament, reqParams, true));

                    attach(new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>() { data = remoteList });
                }
            }
        }

        #endregion

        #region Embedded Classes

        #endregion

        #region Components



        #endregion

        #region Properties

        #endregion

        #region Events

        #endregion

        #region Constructors

        #endregion
    }

}
