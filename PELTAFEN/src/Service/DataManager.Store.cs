using System;
using System.Threading.Tasks;
using SQLite;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        private partial class DataManager : IDataManager
        {
            #region Tables: Tournaments (DocDb)

            /// <summary>
            /// Upserts a venue by Id. If no row has that Id, the item is inserted as given.
            /// Otherwise only the fields listed below are copied onto the stored row before it is
            /// updated. A field left out of that list keeps its stored value on update, so a new
            /// column must be added to the list as well.
            /// </summary>
            public async Task StoreTournamentVenueAsync(Shared.DataObjects.DocDb.TournamentVenue item)
            {
                try
                {
                    var savedItem = await Instance.Connection.Table<Shared.DataObjects.DocDb.TournamentVenue>()
                        .Where(w => w.Id == item.Id).FirstOrDefaultAsync();

                    if (savedItem == null)
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                    else
                    {
                        // Fields to Update
                        savedItem.Name = item.Name;
                        savedItem.AddressRegion = item.AddressRegion;
                        savedItem.AddressLocality = item.AddressLocality;
                        savedItem.ShortName = item.ShortName;
                        savedItem.ReceivedDate = item.ReceivedDate;
                        savedItem.ModifiedDate = item.ModifiedDate;
                        savedItem.AddressCountryISO2 = item.AddressCountryISO2;
                        savedItem.AddressLatitude = item.AddressLatitude;
                        savedItem.AddressLongitude = item.AddressLongitude;
                        savedItem.AddressPostalCode = item.AddressPostalCode;
                        savedItem.HasConcessions = item.HasConcessions;
                        savedItem.StreetAddress = item.StreetAddress;
                        savedItem.TournamentId = item.TournamentId;
                        savedItem.VenueNotes = item.VenueNotes;
                        savedItem.VenueType = item.VenueType;
                        // The stored row is written back, not item, so any column not copied above
                        // keeps its saved value.
                        await Instance.Connection.UpdateAsync(savedItem);
                    }
                }
                catch (Exception exception)
                {
                    // The exception is reported here and not rethrown. The returned task completes
                    // normally even when nothing was written, so callers cannot tell a failed
                    // store from a successful one.
                    Instance.CollectCrashData("StoreTournamentVenueAsync", Instance.UpdatedDate, 0, exception);
                }
            }
            /// <summary>
            /// Upserts a group by Id the same way: insert when no row has the Id, otherwise update
            /// only the fields copied below.
            /// </summary>
            public async Task StoreTournamentGroupAsync(Shared.DataObjects.DocDb.TournamentGroup item)
            {
                try
                {
                    var savedItem = await Instance.Connection.Table<Shared.DataObjects.DocDb.TournamentGroup>()
                        .Where(w => w.Id == item.Id).FirstOrDefaultAsync();

                    if (savedItem == null)
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                    else
                    {
                        // Fields to Update
                        savedItem.Name = item.Name;
                        savedItem.PublishDateUTC = item.PublishDateUTC;
                        savedItem.SortIndex = item.SortIndex;
                        savedItem.StatusId = item.StatusId;
                        savedItem.TournamentId = item.TournamentId;
                        savedItem.ReceivedDate = item.ReceivedDate;
                        savedItem.ModifiedDate = item.ModifiedDate;
                        savedItem.TeamCount = item.TeamCount;
                        await Instance.Connection.UpdateAsync(savedItem);
                    }
                }
                catch (Exception exception)
                {
                    // As with venues, a failure is reported and swallowed here.
                    Instance.CollectCrashData("StoreTournamentGroupAsync", Instance.UpdatedDate, 0, exception);
                }
            }
            /// <summary>
            /// Upserts a group team by Id. On update only the fields copied below change.
            /// </summary>
            public async Task StoreTournamentGroupTeamAsync(Shared.DataObjects.DocDb.TournamentGroupTeam item)
            {
                try
                {
                    var savedItem = await Instance.Connection.Table<Shared.DataObjects.DocDb.TournamentGroupTeam>()
                        .Where(w => w.Id == item.Id).FirstOrDefaultAsync();

                    if (savedItem == null)
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                    else
                    {
                        // Fields to Update
                        savedItem.Name = item.Name;
                        savedItem.Number = item.Number;
                        savedItem.ShortName = item.ShortName;
                        savedItem.ReceivedDate = item.ReceivedDate;
                        savedItem.ModifiedDate = item.ModifiedDate;
                        savedItem.LastMatchupRequest = item.LastMatchupRequest;
                        savedItem.TournamentGroupId = item.TournamentGroupId;
                        await Instance.Connection.UpdateAsync(savedItem);
                    }
                }
                catch (Exception exception)
                {
                    // As with venues, a failure is reported and swallowed here.
                    Instance.CollectCrashData("StoreTournamentGroupTeamAsync", Instance.UpdatedDate, 0, exception);
                }
            }

            /// <summary>
            /// Upserts a matchup by Id. Local start and end times are converted to UTC first.
            /// </summary>
            public async Task StoreTournamentScoreboardAsync(Shared.DataObjects.DocDb.Matchup item)
            {
                // Only Local values are converted; Utc and Unspecified values are stored
                // unchanged. This runs before the lookup so that both the insert path and the
                // update path store the converted times. It also changes the caller's item. For
                // example, a Local 14:00 on a machine at UTC+2 becomes 12:00 with Kind Utc.
                try
                {
                    // Fix UTC dates
                    if (item.StartDateTimeUTC.Kind == DateTimeKind.Local)
                        item.StartDateTimeUTC = item.StartDateTimeUTC.ToUniversalTime();
                    if (item.EndDateTimeUTC.Kind == DateTimeKind.Local)
                        item.EndDateTimeUTC = item.EndDateTimeUTC.ToUniversalTime();

                    var savedItem = await Instance.Connection.Table<Shared.DataObjects.DocDb.Matchup>()
                        .Where(w => w.Id == item.Id).FirstOrDefaultAsync();

                    if (savedItem == null)
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                    else
                    {
                        // Fields to Update
                        savedItem.ALabel = item.ALabel;
                        savedItem.APlacement = item.APlacement;
                        savedItem.ASectionTeamId = item.ASectionTeamId;
                        savedItem.ATeamId = item.ATeamId;
                        savedItem.ATeamName = item.ATeamName;
                        savedItem.ATeamRecord = item.ATeamRecord;
                        savedItem.BLabel = item.BLabel;
                        savedItem.BPlacement = item.BPlacement;
                        savedItem.BSectionTeamId = item.BSectionTeamId;
                        savedItem.BTeamId = item.BTeamId;
                        savedItem.BTeamName = item.BTeamName;
                        savedItem.BTeamRecord = item.BTeamRecord;
                        savedItem.EndDateTimeUTC = item.EndDateTimeUTC;
                        // The Unix value is copied as supplied. It is not recomputed from the
                        // converted EndDateTimeUTC above.
                        savedItem.EndDateUnixUTC = item.EndDateUnixUTC;
                        savedItem.LastATeamPoints = item.LastATeamPoints;
                        savedItem.LastBTeamPoints = item.LastBTeamPoints;
                        savedItem.LastInningTopBottom = item.LastInningTopBottom;
                        savedItem.LastQuarterPeriodId = item.LastQuarterPeriodId;
                        savedItem.LastQuarterPeriodName = item.LastQuarterPeriodName;
                        savedItem.MatchupId = item.MatchupId;
                        savedItem.MatchupLabel = item.MatchupLabel;
                        savedItem.Notes = item.Notes;
                        savedItem.OverrideReason = item.OverrideReason;
                        savedItem.SectionId = item.SectionId;
                        savedItem.SectionMatchupId = item.SectionMatchupId;
                        savedItem.ReceivedDate = item.ReceivedDate;
                        savedItem.ModifiedDate = item.ModifiedDate;
                        savedItem.StartDateTimeUTC = item.StartDateTimeUTC;
                        // Like the end time, the Unix start value is copied as supplied and is not
                        // derived from StartDateTimeUTC.
                        savedItem.StartDateUnixUTC = item.StartDateUnixUTC;
                        savedItem.SystemMessage = item.SystemMessage;
                        savedItem.TeamMatchupLocationId = item.TeamMatchupLocationId;
                        savedItem.TeamMatchupLocationName = item.TeamMatchupLocationName;
                        savedItem.TeamMatchupLocationShortName = item.TeamMatchupLocationShortName;
                        savedItem.TeamMatchupLocationVenueShortName = item.TeamMatchupLocationVenueShortName;
                        savedItem.TournamentId = item.TournamentId;
                        savedItem.WinningTeamId = item.WinningTeamId;
                        await Instance.Connection.UpdateAsync(savedItem);
                    }
                }
                catch (Exception exception)
                {
                    // As with venues, a failure is reported and swallowed here, including one from
                    // the date conversion above.
                    Instance.CollectCrashData("StoreTournamentScoreboardAsync", Instance.UpdatedDate, 0, exception);
                }
            }
            /// <summary>
            /// Upserts a section by Id. On update only the fields copied below change.
            /// </summary>
            public async Task StoreTournamentSectionAsync(Shared.DataObjects.DocDb.TournamentSection item)
            {
                try
                {
                    var savedItem = await Instance.Connection.Table<Shared.DataObjects.DocDb.TournamentSection>()
                        .Where(w => w.Id == item.Id).FirstOrDefaultAsync();

                    if (savedItem == null)
                    {
                        await Instance.Connection.InsertAsync(item);
                    }
                    else
                    {
                        // Fields to Update
                        savedItem.Name = item.Name;
                        savedItem.Number = item.Number;
                        savedItem.ParentSectionId = item.ParentSectionId;
                        savedItem.PublishDateUTC = item.PublishDateUTC;
                        savedItem.PublishReferenceLongDate = item.PublishReferenceLongDate;
                        savedItem.PublishReferenceShortDate = item.PublishReferenceShortDate;
                        savedItem.Scope = item.Scope;
                        savedItem.SectionGroupType = item.SectionGroupType;
                        savedItem.SortIndex = item.SortIndex;
                        savedItem.StatusId = item.StatusId;
                        savedItem.TournamentId = item.TournamentId;
                        savedItem.Type = item.Type;
                        savedItem.ReceivedDate = item.ReceivedDate;
                        savedItem.ModifiedDate = item.ModifiedDate;
                        savedItem.ShortName = item.ShortName;
                        await Instance.Connection.UpdateAsync(savedItem);
                    }
                }
                catch (Exception exception)
                {
                    // As with venues, a failure is reported and swallowed here.
                    Instance.CollectCrashData("StoreTournamentSectionAsync", Instance.UpdatedDate, 0, exception);
                }
            }
            #endregion

        }
    }
}
