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
                var i = await Instance.Connection.Table<TournamentSection>().Where(w => w.Id == item.Id).FirstOrDefaultAsync();
                if (i != null)
                {
                    i.Name = item.Name;
                    i.Placements = item.Placements;
                    i.SectionType = item.SectionType;
                    i.SortIndex = item.SortIndex;
                    i.ReceivedDate = item.ReceivedDate;
                    i.LastMatchupRequest = item.LastMatchupRequest;
                    i.ModifiedDate = item.ModifiedDate;
                    i.TournamentGroupId = item.TournamentGroupId;

                    await Instance.Connection.UpdateAsync(i);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            public async Task UpsertPlacement(Placement item)
            {
                var i = await Instance.Connection.Table<Placement>().Where(w => w.Id == item.Id).FirstOrDefaultAsync();
                if (i != null)
                {
                    i.Name = item.Name;
                    i.ReceivedDate = item.ReceivedDate;
                    i.TournamentSectionId = item.TournamentSectionId;
                    i.StatusId = item.StatusId;
                    i.Type = item.Type;
                    await Instance.Connection.UpdateAsync(i);
                }
                else
                {
                    try
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                    catch (SQLiteException ex)
                    {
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
                var i = await Instance.Connection.Table<PELTAFEN.Shared.DataObjects.MobileDeviceTournament>().Where(w => w.TournamentId == item.TournamentId).FirstOrDefaultAsync();
                if (i != null)
                {
                    i.AllowFavPN = item.AllowFavPN;
                    i.AllowAdminPN = item.AllowAdminPN;
                    i.AllowSilentPN = item.AllowSilentPN;
                    i.ModifiedDate = item.ModifiedDate;

                    await Instance.Connection.UpdateAsync(i);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            public async Task UpsertMobileTournamentDocument(PELTAFEN.Shared.DataObjects.MobileTournamentDocument item)
            {
                var i = await Instance.Connection.Table<PELTAFEN.Shared.DataObjects.MobileTournamentDocument>().Where(w => w.DocumentId == item.DocumentId).FirstOrDefaultAsync();
                if (i != null)
                {
                    i.DownloadDate = item.DownloadDate;
                    i.FileExt = item.FileExt;
                    i.FileName = item.FileName;
                    i.TournamentId = item.TournamentId;
                    await Instance.Connection.UpdateAsync(i);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }            

            public async Task UpsertScoreKeeperAccess(PELTAFEN.Shared.DataObjects.ScoreKeeperAccess item)
            {
                var i = await Instance.Connection.Table<PELTAFEN.Shared.DataObjects.ScoreKeeperAccess>().Where(w => w.ScoringAccessId == item.ScoringAccessId).FirstOrDefaultAsync();
                if (i != null)
                {
                    i.Code = item.Code;
                    i.ExpireDate = item.ExpireDate;
                    i.GroupIds = item.GroupIds;
                    i.IsLocations = item.IsLocations;
                    i.IsPlacementOverride = item.IsPlacementOverride;
                    i.IsScores = item.IsScores;
                    i.KeyPin = item.KeyPin;
                    i.SectionIds = item.SectionIds;
                    i.TournamentId = item.TournamentId;
                    await Instance.Connection.UpdateAsync(i);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            public async Task UpsertTournamentVenueLocations(PELTAFEN.Shared.DataObjects.TournamentVenueLocations item)
            {
                try
                {
                    var i = await Instance.Connection.Table<PELTAFEN.Shared.DataObjects.TournamentVenueLocations>().Where(w => w.Id == item.Id).FirstOrDefaultAsync();
                    if (i != null)
                    {
                        i.Name = item.Name;
                        i.TournamentId = item.TournamentId;
                        i.Type = item.Type;
                        await Instance.Connection.UpdateAsync(i);
                    }
                    else
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }
            }
        }
    }
}
