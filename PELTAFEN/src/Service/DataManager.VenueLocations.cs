/*
 * Saves a tournament venue location to the shared SQLite connection. If a row with the same Id
 * exists, its fields are overwritten and updated; otherwise the item is inserted.
 */
using PELTAFEN.Shared.DataObjects;
using SQLite;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        private partial class DataManager : IDataManager
        {
            public async Task UpdateOrInsertTournamentVenueLocationAsync(TournamentVenueLocations item)
            {
                // Looks up by Id only. FirstOrDefaultAsync returns null when no row matches, which
                // leads to the insert branch.
                var dbItem = await Instance.Connection.Table<TournamentVenueLocations>().Where(w => w.Id == item.Id).FirstOrDefaultAsync();
                if (dbItem != null)
                {
                    // Copies the listed fields onto the stored row, which keeps its own Id.
                    dbItem.AddressLocality = item.AddressLocality;
                    dbItem.AddressRegion = item.AddressRegion;
                    dbItem.LocationsString = item.LocationsString;
                    dbItem.Name = item.Name;
                    dbItem.ReceivedDate = item.ReceivedDate;
                    dbItem.ShortName = item.ShortName;
                    dbItem.TournamentId = item.TournamentId;

                    await Instance.Connection.UpdateAsync(dbItem);
                }
                else
                    await Instance.Connection.InsertAsync(item);
            }
        }
    }
}
