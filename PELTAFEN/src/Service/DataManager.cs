/*
 * Inserts or updates rows in the local SQLite store through the shared Instance.Connection, one
 * method per record type. Each method looks up an existing row by a key field, copies a fixed set
 * of fields from the incoming item onto that row and writes it back with UpdateAsync; when no row
 * matches, the item is inserted as-is. The key differs per type: Id for sections, placements and
 * venue locations, TournamentId for device settings, DocumentId for documents and ScoringAccessId
 * for scorekeeper access. Only placements and venue locations handle failures; in the other
 * methods database exceptions reach the awaiting caller.
 */
using PELTAFEN.Shared.DataObjects.DocDb;
using SQLite;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        private partial class DataManager : IDataManager
        {
            public async Task UpsertTournamentSection(TournamentSection item)
            {
                // FirstOrDefaultAsync yields null when no row has this Id, which selects the
                // insert branch; if several rows matched, only the first would be updated.
                var existing = await Instance.Connection.Table<TournamentSection>().Where(w => w.Id == item.Id).FirstOrDefaultAsync();
                if (existing != null)
                {
                    // Fields are copied onto the stored row rather than saving the incoming item.
                    // The row keeps its own primary key, and any column not listed here keeps its
                    // stored value.
                    existing.Name = item.Name;
                    existing.Placements = item.Placements;
                    existing.SectionType = item.SectionType;
                    existing.SortIndex = item.SortIndex;
                    existing.ReceivedDate = item.ReceivedDate;
                    existing.LastMatchupRequest = item.LastMatchupRequest;
                    existing.ModifiedDate = item.ModifiedDate;
                    existing.TournamentGroupId = item.TournamentGroupId;

                    // UpdateAsync writes the row by its primary key, so it targets the row just
                    // read.
                    await Instance.Connection.UpdateAsync(existing);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            public async Task UpsertPlacement(Placement item)
            {
                // The lookup and the insert are separate awaits, so a row with the same key can
                // still exist by the time the insert runs; the catch below covers that case.
                var existing = await Instance.Connection.Table<Placement>().Where(w => w.Id == item.Id).FirstOrDefaultAsync();
                if (existing != null)
                {
                    existing.Name = item.Name;
                    existing.ReceivedDate = item.ReceivedDate;
                    existing.TournamentSectionId = item.TournamentSectionId;
                    existing.StatusId = item.StatusId;
                    existing.Type = item.Type;
                    await Instance.Connection.UpdateAsync(existing);
                }
                else
                {
                    try
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                    catch (SQLiteException ex)
                    {
                        // A failed insert whose message contains "constraint" in any letter case,
                        // such as a key that already exists, is retried as an update of the whole
                        // incoming item. Other SQLite errors are sent to App Center Crashes and
                        // swallowed. Exceptions that are not SQLiteException propagate to the
                        // caller.
                        if (ex.Message.IndexOf("constraint", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            await Instance.Connection.UpdateAsync(item);
                        }
                        else
                            Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                    }
                }
            }

            public async Task UpsertMobileDeviceTournament(PELTAFEN.Shared.DataObjects.MobileDeviceTournament item)
            {
                // The lookup key is TournamentId, not a row Id, so this keeps at most one settings
                // row per tournament. The update still goes through the stored row's primary key.
                var existing = await Instance.Connection.Table<PELTAFEN.Shared.DataObjects.MobileDeviceTournament>().Where(w => w.TournamentId == item.TournamentId).FirstOrDefaultAsync();
                if (existing != null)
                {
                    existing.AllowFavPN = item.AllowFavPN;
                    existing.AllowAdminPN = item.AllowAdminPN;
                    existing.AllowSilentPN = item.AllowSilentPN;
                    existing.ModifiedDate = item.ModifiedDate;

                    await Instance.Connection.UpdateAsync(existing);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            public async Task UpsertMobileTournamentDocument(PELTAFEN.Shared.DataObjects.MobileTournamentDocument item)
            {
                // Documents are matched by DocumentId. A document that reappears under a different
                // TournamentId moves to that tournament rather than gaining a second row.
                var existing = await Instance.Connection.Table<PELTAFEN.Shared.DataObjects.MobileTournamentDocument>().Where(w => w.DocumentId == item.DocumentId).FirstOrDefaultAsync();
                if (existing != null)
                {
                    existing.DownloadDate = item.DownloadDate;
                    existing.FileExt = item.FileExt;
                    existing.FileName = item.FileName;
                    existing.TournamentId = item.TournamentId;
                    await Instance.Connection.UpdateAsync(existing);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }            

            public async Task UpsertScoreKeeperAccess(PELTAFEN.Shared.DataObjects.ScoreKeeperAccess item)
            {
                // Matching is on ScoringAccessId. Code, KeyPin and the permission flags are
                // overwritten even when the incoming values are empty or false.
                var existing = await Instance.Connection.Table<PELTAFEN.Shared.DataObjects.ScoreKeeperAccess>().Where(w => w.ScoringAccessId == item.ScoringAccessId).FirstOrDefaultAsync();
                if (existing != null)
                {
                    existing.Code = item.Code;
                    existing.ExpireDate = item.ExpireDate;
                    existing.GroupIds = item.GroupIds;
                    existing.IsLocations = item.IsLocations;
                    existing.IsPlacementOverride = item.IsPlacementOverride;
                    existing.IsScores = item.IsScores;
                    existing.KeyPin = item.KeyPin;
                    existing.SectionIds = item.SectionIds;
                    existing.TournamentId = item.TournamentId;
                    await Instance.Connection.UpdateAsync(existing);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            public async Task UpsertTournamentVenueLocations(PELTAFEN.Shared.DataObjects.TournamentVenueLocations item)
            {
                // Unlike the other methods, this one wraps the lookup, the update and the insert
                // together, so a failure in any of them is caught.
                try
                {
                    var existing = await Instance.Connection.Table<PELTAFEN.Shared.DataObjects.TournamentVenueLocations>().Where(w => w.Id == item.Id).FirstOrDefaultAsync();
                    if (existing != null)
                    {
                        existing.Name = item.Name;
                        existing.TournamentId = item.TournamentId;
                        existing.Type = item.Type;
                        await Instance.Connection.UpdateAsync(existing);
                    }
                    else
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                }
                catch (Exception ex)
                {
                    // The failure is reported through the error event and not rethrown, so the
                    // returned task completes normally whether or not the row was saved.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }
            }
        }
    }
}
