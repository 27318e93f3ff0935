using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using SQLite;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

using PELTAFEN.Service.EventArgs;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using Tournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using TournamentVenue = PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue;

namespace PELTAFEN.Service
{
    public partial class Manager
    {      
        // logic manager interface
        private partial class LogicManager : ILogicManager
        {
            // LOAD TOURNAMENT VENUE LOCATIONS from local db async
            public async Task LoadTournamentVenueLocationsFromLocalDbAsync(Guid tournamentId, Action<DataEventArgs<List<TournamentVenueLocations>>> attach,
                bool pulled = false)
            {
                // get current venue locations
                List<TournamentVenueLocations> data = null;

                // meta data
                Dictionary<string, string> metaData = new Dictionary<string, string>();
                metaData.Add("id", tournamentId.ToString());
                // Unlike the groups loader, DeviceStoreId is added as it stands, so the "d" value
                // can be null.
                metaData.Add("d", Instance.AppDetails.DeviceStoreId);

                try
                {
                    // retrieve data
                    List<TournamentVenueLocations> locations = await Instance.Connection.Table<TournamentVenueLocations>()
                            .Where(w => w.TournamentId == tournamentId).ToListAsync();

                    // No cached locations: a single attach from a forced server load, third
                    // argument true.
                    if (locations == null || locations.Count == 0)
                    {
                        // attach data
                        attach(new DataEventArgs<List<TournamentVenueLocations>>() { data = await LoadTournamentVenueLocationsDocDbAsync(tournamentId, metaData, true) });
                        return; // we don't need to do any other work yet
                    }

                    // retrieve data
                    data = locations;

                    // attach data
                    attach(new DataEventArgs<List<TournamentVenueLocations>>() { data = data });

                    // retrieve updated data from server when pulled or when the oldest item is more than 10 minutes old
                    if ((!pulled && data.Min(s => s.ReceivedDate) >= DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes)) == false)
                    {
                        // Written as a negation: refresh unless not pulled and the oldest row is
                        // within DataReceivedRefreshMinutes. A row received exactly at the cutoff
                        // counts as fresh.
                        attach(new DataEventArgs<List<TournamentVenueLocations>>() { data = await LoadTournamentVenueLocationsDocDbAsync(tournamentId, metaData, false) });
                    }
                }
                catch (Exception ex)
                {
                    // The error may come after local data was already attached, so the caller can
                    // get a second list here.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, metaData));
                    attach(new DataEventArgs<List<TournamentVenueLocations>>() { data = await LoadTournamentVenueLocationsDocDbAsync(tournamentId, metaData, true) });
                }
            }

            // LOAD TOURNAMENT VENUES from local db async - overload
            public async Task LoadTournamentVenuesFromLocalDbAsync(Tournament tournament, Action<DataEventArgs<List<TournamentVenue>>> attach, 
                bool pulled = false)
            {
                // get current venues
                List<TournamentVenue> data = null;

                // meta data
                Dictionary<string, string> metaData = new Dictionary<string, string>();
                // This Tournament is the DocDb type, whose Id is already a string.
                metaData.Add("id", tournament.Id);

                // A failure reading DeviceStoreId is reported and loading continues without the
                // "d" entry.
                try { metaData.Add("d", Instance.AppDetails.DeviceStoreId); }
                catch (Exception ex) { Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, metaData)); }

                try
                {
                    // retrieve data
                    List<TournamentVenue> venues = await Instance.Connection.Table<TournamentVenue>()
                            .Where(w => w.TournamentId == tournament.Id).ToListAsync();

                    if (venues == null || venues.Count == 0)
                    {
                        // attach data
                        attach(new DataEventArgs<List<TournamentVenue>>() { data = await LoadTournamentVenuesDocDbAsync(tournament, metaData, true) });
                        return; // we don't need to do any other work yet
                    }

                    // retrieve data
                    data = venues;

                    // attach data
                    attach(new DataEventArgs<List<TournamentVenue>>() { data = data });

                    // retrieve updated data from server when pulled or when the oldest item is more than 10 minutes old
                    if ((!pulled && data.Min(s => s.ReceivedDate) >= DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes)) == false)
                    {
                        attach(new DataEventArgs<List<TournamentVenue>>() { data = await LoadTournamentVenuesDocDbAsync(tournament, metaData, false) });
                    }
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, metaData));
                    attach(new DataEventArgs<List<TournamentVenue>>() { data = await LoadTournamentVenuesDocDbAsync(tournament, metaData, true) });
                }
            }

            // LOAD TOURNAMENT VENUES from local db async
            private async Task LoadTournamentVenuesFromLocalDbAsync(Tournament tournament, Action<DataEventArgs<List<TournamentVenue>>> attach, 
                Dictionary<string, string> metaData, bool pulled = false)
            {
                // get current venues
                List<TournamentVenue> data = null;

                // This overload also loads Entrances and Obstacles per venue. It attaches the
                // local list even when empty; the refresh condition then always fires for an empty
                // list.
                try
                {
                    // retrieve data
                    List<TournamentVenue> venues = await Instance.Connection.Table<TournamentVenue>()
                            .Where(w => w.TournamentId == tournament.Id).ToListAsync();

                    // retrieve teams
                    foreach (TournamentVenue venue in venues)
                    {
                        // get entrances
                        venue.Entrances = await Instance.Connection.Table<TournamentVenue.Entrance>()
                                .Where(w => w.TournamentVenueId == venue.Id).ToListAsync(); 

                        // get sections
                        venue.Obstacles = await Instance.Connection.Table<TournamentVenue.Obstacle>()
                                .Where(w => w.TournamentVenueId == venue.Id).ToListAsync();
                    }

                    // retrieve data
                    data = venues;
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, metaData));
                    attach(new DataEventArgs<List<TournamentVenue>>() { data = await LoadTournamentVenuesDocDbAsync(tournament, metaData, true)});
                    // Return so the local path does not attach a second time after the fallback.
                    return;
                }

                // attach data
                attach(new DataEventArgs<List<TournamentVenue>>() { data = data });

                // retrieve updated data from server when pulled, when there is none, or when the oldest item is more than 10 minutes old
                if ((!pulled && data.Count > 0 && data.Min(s => s.ReceivedDate) >= DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes)) == false)
                {
                    // The Count > 0 check keeps Min from throwing InvalidOperationException on an
                    // empty list.
                    attach(new DataEventArgs<List<TournamentVenue>>() { data = await LoadTournamentVenuesDocDbAsync(tournament, metaData, false) });
                }
            }
        }
    }
}
