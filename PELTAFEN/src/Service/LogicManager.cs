#region Using

using PELTAFEN.Service.EventArgs;
using PELTAFEN.Shared.DataObjects.DocDb;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

#endregion Using

namespace PELTAFEN.Service
{
    /// <summary>
    /// Data and Endpoint Manager
    /// </summary>
    public partial class Manager
    {
        /// <summary>
        /// A class for business logic
        /// </summary>
        private partial class LogicManager : ILogicManager
        {
            #region TournamentVenue

            /// <summary>
            /// Pull the venue data for a tournament.
            /// </summary>
            /// <param name="tournament">The tournament to get the venue data for.</param>
            /// <param name="attach">A callback that is triggered when data is pulled that contains the tournament.</param>
            /// <param name="pulled">If set, the data is always pulled again after the local data is returned.</param>
            /// <returns></returns>
            public async Task GetTournamentVenuesAsync(Tournament tournament, Action<DataEventArgs<List<TournamentVenue>>> attach, bool pulled)
            {
                // A null tournament produces a single attach with null data and no lookup.
                if (tournament != null)
                {
                    var parms = new Dictionary<string, string>();
                    parms.Add("id", tournament.Id);
                    // Added as is, so a null DeviceStoreId is sent as null here.
                    // GetTournamentGroupAsync sends "" instead.
                    parms.Add("d", Instance.AppDetails.DeviceStoreId);

                    try
                    {
                        var local = await Instance.Connection.Table<TournamentVenue>().Where(w => w.TournamentId == tournament.Id).ToListAsync();

                        // With nothing stored, the remote load passes true, as the error path
                        // does. The refresh below passes false.
                        if (local == null || local.Count == 0)
                        {
                            var remote = await LoadTournamentVenuesDocDbAsync(tournament, parms, true);
                            attach(new DataEventArgs<List<TournamentVenue>>() { data = remote });
                        }
                        else
                        {
                            // Local data is shown first. The callback must accept a second call
                            // carrying remote data.
                            attach(new DataEventArgs<List<TournamentVenue>>() { data = local });

                            // The oldest row decides staleness. For example, with a limit of 30
                            // minutes at 12:00 UTC, one row received at 11:20 triggers a reload.
                            // ReceivedDate must be stored in UTC for this comparison.
                            if (pulled || local.Min(s => s.ReceivedDate) < DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes))
                            {
                                var remote = await LoadTournamentVenuesDocDbAsync(tournament, parms, false);
                                attach(new DataEventArgs<List<TournamentVenue>>() { data = remote });
                            }
                        }
                    }
                    catch (Exception error)
                    {
                        // After reporting, the method falls back to a remote load. An exception
                        // thrown there is not caught.
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(error, parms));

                        var remote = await LoadTournamentVenuesDocDbAsync(tournament, parms, true);
                        attach(new DataEventArgs<List<TournamentVenue>>() { data = remote });
                    }
                }
                else
                    attach(new DataEventArgs<List<TournamentVenue>>() { data = null });
            }

            #endregion TournamentVenue

            #region TournamentGroup

            /// <summary>
            /// Pull the details of a tournament group.
            /// </summary>
            /// <param name="group">The group to get the details for.</param>
            /// <param name="attach">A callback that is triggered when data is pulled that contains the group.</param>
            /// <param name="tournamentStart">The tournament start time.</param>
            /// <param name="tournamentEnd">The tournament end end time.</param>
            /// <param name="pulled">If set, the data is always pulled again after the local data is returned.</param>
            /// <param name="realtime">If the call is being made for realtime.</param>
            /// <returns></returns>
            public async Task GetTournamentGroupAsync(TournamentGroup group, Action<DataEventArgs<TournamentGroup>> attach, DateTime tournamentStart, DateTime tournamentEnd, bool pulled, bool realtime = false)
            {
                var deviceStoreId = Instance.AppDetails.DeviceStoreId;

                var parms = new Dictionary<string, string>();
                // group must not be null, because it is dereferenced here, outside the try.
                parms.Add("id", group.Id.ToString());
                parms.Add("t", group.TournamentId);
                // A null or empty device id is sent as "".
                parms.Add("d", string.IsNullOrEmpty(deviceStoreId) ? "" : deviceStoreId);

                try
                {
                    TournamentGroup t = null;

                    if (realtime)
                    {
                        // we want real-time data.
                        t = await LoadTournamentGroupDocDbAsync(tournamentStart, tournamentEnd, parms, true, true);
                        attach(new DataEventArgs<TournamentGroup>() { data = t });
                    }
                    else
                    {
                        // get the local data
                        t = await Instance.Connection.Table<TournamentGroup>().Where(w => w.Id == group.Id).FirstOrDefaultAsync();

                        if (t == null)
                        {
                            t = await LoadTournamentGroupDocDbAsync(tournamentStart, tournamentEnd, parms, true, false);
                            attach(new DataEventArgs<TournamentGroup>() { data = t });
                        }
                        else
                        {
                            // Teams and sections live in their own tables, so a stored group row
                            // does not carry them.
                            t.GroupTeams = await Instance.Connection.Table<TournamentGroupTeam>().Where(w => w.TournamentGroupId == t.Id).ToListAsync();

                            t.GroupSections = await Instance.Connection.Table<TournamentSection>().Where(w => w.TournamentGroupId == t.Id).ToListAsync();
                        }

                        // Also reached after the remote load above. A group lacking sections or
                        // teams is fetched and attached again, giving two attaches.
                        if (t == null || t.GroupSections == null || t.GroupSections.Count == 0 || t.GroupTeams == null || t.GroupTeams.Count == 0)
                        {
                            t = await LoadTournamentGroupDocDbAsync(tournamentStart, tournamentEnd, parms, true, false);
                            attach(new DataEventArgs<TournamentGroup>() { data = t });
                        }
                        else
                        {
                            attach(new DataEventArgs<TournamentGroup>() { data = t });

                            // Stale when either the oldest section or the oldest team was received
                            // before the refresh limit, or when the caller forces a pull.
                            if (pulled || t.GroupSections.Min(s => s.ReceivedDate) < DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes) || t.GroupTeams.Min(s => s.ReceivedDate) < DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes))
                            {
                                t = await LoadTournamentGroupDocDbAsync(tournamentStart, tournamentEnd, parms, false, false);
                                attach(new DataEventArgs<TournamentGroup>() { data = t });
                            }
                        }
                    }
                }
                catch (Exception error)
                {
                    // After reporting, the method falls back to a remote load. An exception thrown
                    // there reaches the caller.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(error, parms));

                    var remoteGroup = await LoadTournamentGroupDocDbAsync(tournamentStart, tournamentEnd, parms, true, false);
                    attach(new DataEventArgs<TournamentGroup>() { data = remoteGroup });
                }
            }

            #endregion TournamentGroup
        }
    }
}
