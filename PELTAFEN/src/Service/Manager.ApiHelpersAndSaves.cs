/*
 * Sends tournament lookups to a remote API, turns failed HTTP responses into exceptions, and
 * stores tournament data in the local SQLite database. The ApiManager helpers build a
 * JsonSerializer from the shared settings, build escaped query strings and join them to paths, and
 * fetch groups through GetApiAsync. Team and section lists come from a single group fetch. Every
 * DataManager SaveAsync follows one upsert pattern: it looks up a stored row by a type-specific
 * key, copies selected fields onto it and calls UpdateAsync, or calls InsertAsync with the
 * incoming item when nothing matches. The cleanup routines remove document records and their
 * device files once they are more than six months old.
 */
namespace PELTAFEN.Service
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;
    using System.Globalization;
    using PELTAFEN.Shared.DataObjects;
    using PELTAFEN.Shared.DataObjects.DocDb;
    using Tournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
    using TournamentDocument = PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument;
    using TournamentVenue = PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue;
    using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
    using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
    using Matchup = PELTAFEN.Shared.DataObjects.DocDb.Matchup;
    using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
    using Placement = PELTAFEN.Shared.DataObjects.DocDb.Placement;
    using SQLite;
    using Microsoft.AppCenter.Crashes;
    using System.Collections;
    using Newtonsoft.Json.Linq;
    using Newtonsoft.Json;

    public partial class Manager
    {
        private partial class ApiManager : IApiManager
        {
            /// <summary>
            /// Copies each option from GetSerializerSettings onto a new JsonSerializer, so code
            /// that uses the serializer directly behaves like code that uses the settings object.
            /// Converters are added in the order of the settings list, and that order matters
            /// because Json.NET uses the first converter whose CanConvert matches. The reference
            /// resolver is copied only when one is set, so the serializer keeps its own default
            /// otherwise. A setting added to GetSerializerSettings later also has to be copied
            /// here, or direct serializer use will ignore it.
            /// </summary>
            private JsonSerializer GetSerializerFromSettings()
            {
                JsonSerializerSettings settings = GetSerializerSettings();
                JsonSerializer serializer = new JsonSerializer();

                if (settings.ReferenceResolver != null)
                {
                    serializer.ReferenceResolver = settings.ReferenceResolver;
                }

                foreach (JsonConverter converter in settings.Converters)
                {
                    serializer.Converters.Add(converter);
                }
                serializer.CheckAdditionalContent = settings.CheckAdditionalContent;
                serializer.ConstructorHandling = settings.ConstructorHandling;
                serializer.Context = settings.Context;
                serializer.ContractResolver = settings.ContractResolver;
                serializer.Culture = settings.Culture;
                serializer.DateFormatHandling = settings.DateFormatHandling;
                serializer.DateParseHandling = settings.DateParseHandling;
                serializer.DateTimeZoneHandling = settings.DateTimeZoneHandling;
                serializer.DefaultValueHandling = settings.DefaultValueHandling;
                // Subscribes the settings' error handler to this serializer's Error event, so
                // deserialization errors reach the same callback the settings object would raise
                // them on.
                serializer.Error += settings.Error;
                serializer.Formatting = settings.Formatting;
                serializer.MaxDepth = settings.MaxDepth;
                serializer.MissingMemberHandling = settings.MissingMemberHandling;
                serializer.NullValueHandling = settings.NullValueHandling;

#pragma warning disable CS0618 // Type or member is obsolete
                serializer.ObjectCreationHandling = settings.ObjectCreationHandling;
#pragma warning restore CS0618 // Type or member is obsolete
                serializer.PreserveReferencesHandling = settings.PreserveReferencesHandling;
                serializer.ReferenceLoopHandling = settings.ReferenceLoopHandling;
                serializer.TraceWriter = settings.TraceWriter;
                serializer.TypeNameHandling = settings.TypeNameHandling;

                return serializer;
            }

            /// <summary>
            /// Returns null when there are no parameters, and an empty string when every pair is
            /// skipped. Keys and values are escaped with Uri.EscapeDataString. For example,
            /// {"id":"a b","t":""} becomes "id=a%20b": the "t" pair is dropped because its value is
            /// empty. With useTableAPIRules set, any key starting with "$" throws. That check runs
            /// before the empty-value check, so "$filter" with an empty value still throws.
            /// </summary>
            private string GetQueryString(IDictionary<string, string> parameters, bool useTableAPIRules = false)
            {
                string queryString = null;
                if (parameters != null && parameters.Count > 0)
                {
                    queryString = string.Empty;
                    // The first emitted pair uses a format without "&", and later pairs switch to
                    // "&{0}={1}". This keeps the string from starting with an ampersand even when
                    // earlier pairs were skipped.
                    string separator = "{0}={1}";
                    foreach (KeyValuePair<string, string> pair in parameters)
                    {
                        if (useTableAPIRules && pair.Key.StartsWith("$", StringComparison.OrdinalIgnoreCase))
                        {
                            throw new ArgumentException("Invalid User Defined Query");
                        }
                        if (!string.IsNullOrEmpty(pair.Key) && !string.IsNullOrEmpty(pair.Value))
                        {
                            string key = Uri.EscapeDataString(pair.Key);
                            string value = Uri.EscapeDataString(pair.Value);
                            queryString += string.Format(CultureInfo.InvariantCulture, separator, key, value);
                            separator = "&{0}={1}";
                        }
                    }
                }
                return queryString;
            }

            /// <summary>
            /// Trims any leading '?' from the query before joining, so "a=1" and "?a=1" both give
            /// "path?a=1". A null or empty query, which GetQueryString returns for no usable
            /// parameters, leaves the path unchanged without a trailing '?'.
            /// </summary>
            private string CombinePathAndQuery(string path, string queryString)
            {
                if (!string.IsNullOrEmpty(queryString))
                {
                    path = string.Format(CultureInfo.InvariantCulture, "{0}?{1}", path, queryString.TrimStart(new char[] { '?' }));
                }
                return path;
            }

            /// <summary>
            /// Passes the arguments to HandleRemoteClientException in the opposite order. That
            /// method always throws, so the returned task always ends faulted with
            /// MobileServiceInvalidOperationException.
            /// </summary>
            private Task ThrowInvalidResponse(HttpRequestMessage request, HttpResponseMessage response)
            {
                return HandleRemoteClientException(response, request);
            }

            /// <summary>
            /// Requests the whole group list of one tournament from the "RTGroups" resource,
            /// sending the tournament id under the key "id".
            /// </summary>
            public Task<List<TournamentGroup>> GetTournamentBracketsAsync(Guid tournamentId)
            {
                return GetApiAsync<List<TournamentGroup>>("RTGroups", new Dictionary<string, string> { { "id", tournamentId.ToString() } });
            }

            /// <summary>
            /// Returns only the team list of the fetched group. If the group fetch yields null, the
            /// null-conditional returns null instead of throwing.
            /// </summary>
            public async Task<List<TournamentGroupTeam>> GetTournamentGroupTeamsAsync(Guid tournamentId, Guid groupId)
            {
                return (await GetTournamentGroupAsync(tournamentId, groupId))?.GroupTeams;
            }

            /// <summary>
            /// Makes its own group request, separate from GetTournamentGroupTeamsAsync, so a caller
            /// that needs both teams and sections issues two requests. A null group gives a null
            /// result.
            /// </summary>
            public async Task<List<TournamentSection>> GetTournamentSectionAsync(Guid tournamentId, Guid groupId)
            {
                return (await GetTournamentGroupAsync(tournamentId, groupId))?.GroupSections;
            }

            private Task<TournamentGroup> GetTournamentGroupAsync(Guid tournamentId, Guid groupId)
            {
                // The "RTGroup" resource is addressed by two keys: "id" carries the group id and
                // "t" carries the tournament id. Swapping them would ask for the wrong record.
                return GetApiAsync<TournamentGroup>("RTGroup", new Dictionary<string, string> { { "id", groupId.ToString() }, { "t", tournamentId.ToString() } });
            }

            /// <summary>
            /// Always ends by throwing MobileServiceInvalidOperationException, carrying the request
            /// and response so callers can inspect the status. The body is read first and is null
            /// when the response has no content. For a failure status the message is chosen in this
            /// order: a bare JSON string, a string "error" property of a JSON object, a string
            /// "description" property, a non-JSON body with a text media type, and finally the
            /// reason phrase. A success status skips the body and uses the reason phrase directly.
            /// </summary>
            private async Task HandleRemoteClientException(HttpResponseMessage response, HttpRequestMessage request)
            {
                string content = response.Content == null ? null : await response.Content.ReadAsStringAsync();
                string message = null;

                // The error is return from the server as JSON.  Retrieve the detailed message
                // from the JSON if it is present.
                if (!response.IsSuccessStatusCode)
                {
                    if (content != null)
                    {
                        // Retrieve the JSON if it is parseable
                        JToken error = null;
                        // A body that is not valid JSON, including an empty one, makes Parse
                        // throw. The exception is swallowed so error stays null and the plain-text
                        // branch below can use the raw body.
                        try
                        {
                            error = JToken.Parse(content);
                        }
                        catch
                        {
                        }

                        // Parse out the message from the JSON, checking for just a JSON string or an object
                        // with a single entry of "error" or "description"
                        if (error != null)
                        {
                            // For a string token, ToString returns the text without JSON quotes,
                            // so a body of "\"Bad id\"" gives the message Bad id.
                            if (error.Type == JTokenType.String)
                            {
                                message = error.ToString();
                            }
                            else if (error.Type == JTokenType.Object)
                            {
                                // For an object body such as {"error":5,"description":"Missing"},
                                // the non-string "error" value is ignored and "Missing" is used. A
                                // missing property indexes to null, which the null check handles.
                                // Arrays and numbers fall through with no message.
                                JToken value = error["error"];
                                if (value != null && value.Type == JTokenType.String)
                                {
                                    message = (string)value;
                                }
                                else
                                {
                                    value = error["description"];
                                    if (value != null && value.Type == JTokenType.String)
                                    {
                                        message = (string)value;
                                    }
                                }
                            }
                        }
                        else if (response.Content.Headers.ContentType != null &&
                            response.Content.Headers.ContentType.MediaType != null &&
                            response.Content.Headers.ContentType.MediaType.Contains("text"))
                        {
                            // Otherwise the content is not JSON, so just return it if it has text in it
                            message = content;
                        }
                    }

                    // if all else fails, use the reason phrase.
                    if (string.IsNullOrWhiteSpace(message))
                    {
                        // Also reached when a text body is empty or whitespace. If ReasonPhrase is
                        // null, string.Format inserts nothing and the message ends with "()".
                        message = string.Format(CultureInfo.InvariantCulture,
                            "The request could not be completed.  ({0})", response.ReasonPhrase);
                    }
                }
                else
                {
                    // A success response that reaches this method still produces an exception, so
                    // callers must route only responses they have already judged invalid to it.
                    message = string.Format(CultureInfo.InvariantCulture,
                        "The request could not be completed.  ({0})", response.ReasonPhrase);
                }

                // Throw an exception of type MobileServiceInvalidOperationException
                // with the message we generated
                throw new MobileServiceInvalidOperationException(message, request, response);
            }
        }

        private partial class DataManager : IDataManager
        {
            /// <summary>
            /// Keeps the owning Manager so every save and cleanup can reach its shared Connection
            /// and Directory. All of this class's database work goes through that one connection.
            /// </summary>
            public DataManager(Manager instance, string dbPath)
            {
                this.Instance = instance;
            }

            /// <summary>
            /// Set once by the constructor and read by every method below.
            /// </summary>
            private Manager Instance { get; set; }

            /// <summary>
            /// Upsert by Id: the stored row is loaded, the listed fields are overwritten, and the
            /// row is updated. Columns not listed keep their stored values, so a new Tournament
            /// column must be added to this copy list or updates will never change it. When no row
            /// has the Id, the incoming object is inserted unchanged.
            /// </summary>
            public async Task SaveAsync(Tournament item)
            {
                var t = await Instance.Connection.Table<Tournament>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.AdminEmail = item.AdminEmail;
                    t.AdminPhone = item.AdminPhone;
                    t.AdminPerson = item.AdminPerson;
                    t.Distance = item.Distance;
                    t.EndDate = item.EndDate;
                    t.EventType = item.EventType;
                    t.HasDocuments = item.HasDocuments;
                    t.ModifiedDate = item.ModifiedDate;
                    t.Name = item.Name;
                    t.PrimaryVenueId = item.PrimaryVenueId;
                    t.ReceivedDate = item.ReceivedDate;
                    t.ShortDescription = item.ShortDescription;
                    t.SportId = item.SportId;
                    t.SportName = item.SportName;
                    t.StartDate = item.StartDate;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Same Id-keyed upsert for document metadata. Only the eight listed fields are
            /// refreshed on an existing row.
            /// </summary>
            public async Task SaveAsync(TournamentDocument item)
            {
                var t = await Instance.Connection.Table<TournamentDocument>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.FileExt = item.FileExt;
                    t.FileName = item.FileName;
                    t.FileSize = item.FileSize;
                    t.SortOrder = item.SortOrder;
                    t.TournamentId = item.TournamentId;
                    t.ReceivedDate = item.ReceivedDate;
                    t.ModifiedDate = item.ModifiedDate;
                    t.SubFolder = item.SubFolder;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// On an existing venue, only Address1 is copied from the incoming item, and every
            /// other stored column is left as it was. A new venue is inserted with all its fields.
            /// </summary>
            public async Task SaveAsync(TournamentVenue item)
            {
                var t = await Instance.Connection.Table<TournamentVenue>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.Address1 = item.Address1;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Same Id-keyed upsert for groups. Nested lists such as GroupTeams and GroupSections
            /// are not copied here, so they are saved only through their own SaveAsync overloads.
            /// </summary>
            public async Task SaveAsync(TournamentGroup item)
            {
                var t = await Instance.Connection.Table<TournamentGroup>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.AdvancingPlayers = item.AdvancingPlayers;
                    t.AdvancingQualification = item.AdvancingQualification;
                    t.EliminatedPlayers = item.EliminatedPlayers;
                    t.EliminatingQualification = item.EliminatingQualification;
                    t.GroupNumber = item.GroupNumber;
                    t.MaxPlayers = item.MaxPlayers;
                    t.MinPlayers = item.MinPlayers;
                    t.Name = item.Name;
                    t.QualifyingHeats = item.QualifyingHeats;
                    t.Round = item.Round;
                    t.SectionId = item.SectionId;
                    t.SortDirection = item.SortDirection;
                    t.SortOrder = item.SortOrder;
                    t.TournamentId = item.TournamentId;
                    t.VenueId = item.VenueId;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Same Id-keyed upsert for the link between a team and a group. The four foreign keys
            /// are the only columns refreshed.
            /// </summary>
            public async Task SaveAsync(TournamentGroupTeam item)
            {
                var t = await Instance.Connection.Table<TournamentGroupTeam>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.GroupId = item.GroupId;
                    t.SectionId = item.SectionId;
                    t.TeamId = item.TeamId;
                    t.TournamentId = item.TournamentId;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Same Id-keyed upsert for matchups, refreshing timing, scoring flags and the
            /// tournament, group, section and venue references.
            /// </summary>
            public async Task SaveAsync(Matchup item)
            {
                var t = await Instance.Connection.Table<Matchup>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.EndDate = item.EndDate;
                    t.GameIndex = item.GameIndex;
                    t.GroupId = item.GroupId;
                    t.HasBeenScored = item.HasBeenScored;
                    t.IsEnded = item.IsEnded;
                    t.MatchupNumber = item.MatchupNumber;
                    t.SectionId = item.SectionId;
                    t.StartDate = item.StartDate;
                    t.TournamentId = item.TournamentId;
                    t.VenueId = item.VenueId;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Same Id-keyed upsert for tournament sections, refreshing naming, ordering and
            /// team-count limits.
            /// </summary>
            public async Task SaveAsync(TournamentSection item)
            {
                var t = await Instance.Connection.Table<TournamentSection>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.Level = item.Level;
                    t.MaxTeams = item.MaxTeams;
                    t.MinTeams = item.MinTeams;
                    t.Name = item.Name;
                    t.SortOrder = item.SortOrder;
                    t.SportEvent = item.SportEvent;
                    t.StartRank = item.StartRank;
                    t.TournamentId = item.TournamentId;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Same Id-keyed upsert for placements, refreshing rank, points, scores and rating
            /// change fields.
            /// </summary>
            public async Task SaveAsync(Placement item)
            {
                var t = await Instance.Connection.Table<Placement>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.MatchupNumber = item.MatchupNumber;
                    t.OutcomeKind = item.OutcomeKind;
                    t.Points = item.Points;
                    t.Rank = item.Rank;
                    t.RatingChanged = item.RatingChanged;
                    t.RatingChangedAmount = item.RatingChangedAmount;
                    t.RatingTypeId = item.RatingTypeId;
                    t.Scores = item.Scores;
                    t.SectionId = item.SectionId;
                    t.SeedingRank = item.SeedingRank;
                    t.TeamId = item.TeamId;
                    t.TournamentId = item.TournamentId;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }            

            /// <summary>
            /// Matched by Id, so the Id assignment on an existing row writes back the value it
            /// already holds. The other listed fields replace the stored device tournament's
            /// values.
            /// </summary>
            public async Task SaveAsync(MobileDeviceTournament item)
            {
                var t = await Instance.Connection.Table<MobileDeviceTournament>()
                    .Where(w => w.Id == item.Id)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.Id = item.Id;
                    t.DeviceId = item.DeviceId;
                    t.Name = item.Name;
                    t.ProtectionStatus = item.ProtectionStatus;
                    t.ReceivedDate = item.ReceivedDate;
                    t.ShortDescription = item.ShortDescription;
                    t.StartDate = item.StartDate;
                    t.EndDate = item.EndDate;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Matched by tournament, file name, extension and subfolder rather than by Id, so one
            /// row is kept per file location. An incoming item whose Id differs from the stored
            /// row's Id updates that row, and the stored Id is kept.
            /// </summary>
            public async Task SaveAsync(MobileTournamentDocument item)
            {
                var t = await Instance.Connection.Table<MobileTournamentDocument>()
                    .Where(w => w.TournamentId == item.TournamentId && w.FileName == item.FileName &&
                                w.FileExt == item.FileExt && w.SubFolder == item.SubFolder)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    // If the item has a new ModifiedDate, then delete the device file - we'll re-encrypt/store later
                    if (t.ModifiedDate != item.ModifiedDate)
                    {
                        // The device file lives in a folder named after the tournament id, and its
                        // name is FileName followed by FileExt, so "rules" and ".pdf" give
                        // "rules.pdf". It is deleted before the row's ModifiedDate is updated, so
                        // the next save compares against the new date.
                        Instance.Directory.DeleteFile( item.TournamentId.ToString(), string.Format("{0}{1}", item.FileName, item.FileExt));
                    }

                    t.DownloadDate = item.DownloadDate;
                    t.FileExt = item.FileExt;
                    t.FileName = item.FileName;
                    t.FileSize = item.FileSize;
                    t.ModifiedDate = item.ModifiedDate;
                    t.ReceivedDate = item.ReceivedDate;
                    t.SortOrder = item.SortOrder;
                    t.SubFolder = item.SubFolder;
                    t.TournamentId = item.TournamentId;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Matched by DeviceId, so saves through this method keep a single row per device. The
            /// stored row's Id is then replaced with the incoming Id before the update.
            /// </summary>
            public async Task SaveAsync(ScoreKeeperAccess item)
            {
                var t = await Instance.Connection.Table<ScoreKeeperAccess>()
                    .Where(w => w.DeviceId == item.DeviceId)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.Id = item.Id;
                    t.AccessCode = item.AccessCode;
                    t.AccessCount = item.AccessCount;
                    t.LastAccess = item.LastAccess;
                    t.TournamentId = item.TournamentId;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Matched on the pair of VenueId and GameIndex. An existing location only gets its
            /// Abbreviation and Color refreshed.
            /// </summary>
            public async Task SaveAsync(TournamentVenueLocations item)
            {
                var t = await Instance.Connection.Table<TournamentVenueLocations>()
                    .Where(w => w.VenueId == item.VenueId && w.GameIndex == item.GameIndex)
                    .FirstOrDefaultAsync();

                if (t != null)
                {
                    t.Abbreviation = item.Abbreviation;
                    t.Color = item.Color;

                    await Instance.Connection.UpdateAsync(t);
                }
                else
                {
                    await Instance.Connection.InsertAsync(item);
                }
            }

            /// <summary>
            /// Clears expired data offline
            /// NOTE: In general, do not call this method.  It will be called on startup
            /// </summary>
            public async Task ClearExpiredDocumentsAsync()
            {
                // Every failure, including file deletion errors, is reported with
                // Crashes.TrackError and swallowed, so startup never sees an exception from here.
                // An exception ends the loop, so documents after it wait for the next run, and
                // delete tasks already started are not awaited.
                try
                {
                    // Loads every document record, not only expired ones. The age filter is
                    // applied in memory below.
                    var expiredDocuments = await Instance.Connection.Table<MobileTournamentDocument>().ToListAsync();
                    if (expiredDocuments == null)
                        return;

                    // Row deletions are collected as tasks and awaited together, while file
                    // deletions run one at a time inside the loop.
                    List<Task> tasks = new List<Task>();
                    foreach (var d in expiredDocuments)
                    {
                        // The cutoff is six months before the current UTC time and is recomputed
                        // for each record. A document downloaded seven months ago is removed, and
                        // one downloaded five months ago is kept.
                        var expireDate = DateTime.UtcNow.AddMonths(-6);

                        if (d.DownloadDate < expireDate)
                        {
                            // Delete actual file
                            Instance.Directory.DeleteFile( d.TournamentId.ToString(), string.Format("{0}{1}", d.FileName, d.FileExt));

                            // The row is removed after its file, so the file delete has already
                            // run by the time the record disappears.
                            tasks.Add(Instance.Connection.DeleteAsync(d));
                        }
                    }

                    // wait for all the tasks if there are awaiters to DB
                    if (tasks.Count > 0)
                        await Task.WhenAll(tasks);
                }
                catch (Exception ex)
                {
                    Crashes.TrackError(ex);
                }
            }

            /// <summary>
            /// Clears expired data offline
            /// NOTE: In general, do not call this method.  It will be called on startup
            /// </summary>
            public Task ClearExpiredDataAsync()
            {
                // Returns the task from DeleteExpiredDataAsync without awaiting it, so any fault
                // stays in the returned task for the caller to observe.
                return DeleteExpiredDataAsync();
            }
        }
    }
}
