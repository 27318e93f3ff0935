/*
 * Opens a local SQLite store, makes sure a table exists for each cached tournament type, and then
 * builds the sub-managers, each of which gets this object so that they share its HttpClient,
 * connection and error event. The nested DocDbManager POSTs parameterized SQL to a document
 * database REST endpoint, signing each request with a master-key authorization header. It stamps
 * every returned item with ReceivedDate, saves the items locally through Data.SaveAsync, and
 * returns them. It uses the realtime API path instead when the tournament dates are far from now,
 * when the document query yields nothing, or when saving fails. Caught exceptions are passed to
 * OnErrorOccurred rather than rethrown.
 */
using PELTAFEN.Service.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLCrypto;
using SQLite;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using PELTAFEN.Shared.DataObjects;
using Microsoft.AppCenter.Crashes;
using DocDbTournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using DocDbPlacement = PELTAFEN.Shared.DataObjects.DocDb.Placement;
using DocDbSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using DocDbTournamentVenue = PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue;
using DocDbMatchup = PELTAFEN.Shared.DataObjects.DocDb.Matchup;
using DocDbTournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using DocDbTournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using DocDbTournamentDocument = PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument;
using Microsoft.WindowsAzure.MobileServices;
using PELTAFEN.Shared.Settings;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        /// <summary>
        /// Public delegate field that the sub-managers invoke directly with themselves as sender
        /// and, where available, the request parameters; errors they catch surface only through
        /// this.
        /// </summary>
        public System.EventHandler<ErrorEventArgs> OnErrorOccurred;
        /// <summary>
        /// These properties are assigned once in the constructor; the private setters keep the
        /// shared objects fixed for the life of the Manager.
        /// </summary>
        public HttpClient Client { get; private set; }
        public SQLiteAsyncConnection Connection { get; private set; }
        public IDirectoryManager Directory { get; private set; }
        public IAppDetails AppDetails { get; private set; }
        public IDataManager Data { get; private set; }
        public IDocDbManager DocDb { get; private set; }
        public IApiManager Api { get; private set; }
        public ILogicManager Logic { get; private set; }
        /// <summary>
        /// Assignment order matters here: Client is set before DocDbManager is constructed, because
        /// its Init reads Instance.Client and adds default headers to it at construction time.
        /// </summary>
        public Manager(string dbPath, HttpClient client, IDirectoryManager directory, IAppDetails appDetails)
        {
            // ReadWrite with Create opens the file or creates it, and FullMutex serializes access
            // to the connection across threads. The trailing true is the sqlite-net
            // storeDateTimeAsTicks option, so DateTime columns such as ReceivedDate are stored as
            // ticks.
            Connection = new SQLiteAsyncConnection(dbPath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex | SQLiteOpenFlags.ProtectionNone, true);
            // Each Wait blocks the constructor until that table is in place, so no sub-manager can
            // save before the schema exists.
            Connection.CreateTableAsync<MobileDeviceTournament>().Wait();
            Connection.CreateTableAsync<MobileTournamentDocument>().Wait();
            Connection.CreateTableAsync<TournamentVenueLocations>().Wait();
            Connection.CreateTableAsync<ScoreKeeperAccess>().Wait();
            Connection.CreateTableAsync<DocDbTournament>().Wait();
            Connection.CreateTableAsync<DocDbPlacement>().Wait();
            Connection.CreateTableAsync<DocDbSection>().Wait();
            Connection.CreateTableAsync<DocDbMatchup>().Wait();
            Connection.CreateTableAsync<DocDbTournamentGroupTeam>().Wait();
            Connection.CreateTableAsync<DocDbTournamentGroup>().Wait();
            Connection.CreateTableAsync<DocDbTournamentVenue>().Wait();
            Connection.CreateTableAsync<DocDbTournamentDocument>().Wait();
            Client = client;
            Directory = directory;
            AppDetails = appDetails;
            // Every sub-manager receives this instance and reaches Client, Data and Api through
            // it, which is how DocDbManager saves results and falls back to the API.
            Data = new DataManager(this, dbPath);
            DocDb = new DocDbManager(this);
            Api = new ApiManager(this);
            Logic = new LogicManager(this);
        }
        #region Internal Classes

        private partial class DocDbManager : IDocDbManager
        {
            SQLiteAsyncConnection conn;
            private HttpClient client;
            /// <summary>
            /// These request fields are shared by both query helpers, which overwrite them at the
            /// start of every call before the signature is computed.
            /// </summary>
            private string response = string.Empty;
            private string authHeader = string.Empty;
            private string verb = string.Empty;
            private string resourceType = string.Empty;
            private string resourceId = string.Empty;
            private string resourceLink = string.Empty;
            /// <summary>
            /// The database and collection names are combined into both the request link and the
            /// resource id that is signed.
            /// </summary>
            private string databaseId = "fandb";
            private string collectionId = "ebTournaments";

            private Manager Instance { get; set; }

            public DocDbManager(Manager instance)
            {
                Instance = instance;
                Init();
            }

            /// <summary>
            /// The headers are added to the shared client's DefaultRequestHeaders, so every request
            /// sent through that HttpClient carries them. The version header stays fixed, while the
            /// query helpers replace x-ms-date on each call.
            /// </summary>
            private void Init()
            {
                client = Instance.Client;
                client.DefaultRequestHeaders.Add("x-ms-date", utc_date);
                client.DefaultRequestHeaders.Add("x-ms-version", "2015-12-16");
            }

            /// <summary>
            /// Runs a query whose SELECT returns a single alias. Each element of the response's
            /// Documents array is then an object keyed by that alias, so j[joinKey] extracts the
            /// inner object. For example, with SELECT v the result [{"v":{...}},{"v":{...}}] gives
            /// two items. It returns null on a non-success status or on any exception; exceptions
            /// are also reported.
            /// </summary>
            private async Task<List<T>> queryJoinDocumentDb<T>(SqlQuerySpec query, string joinKey)
            {
                verb = "POST";
                resourceType = "docs";
                resourceLink = string.Format("dbs/{0}/colls/{1}/docs", databaseId, collectionId);
                // With idBased the signed resource id is the full collection path,
                // dbs/fandb/colls/ebTournaments; otherwise it is just the lowercased collection
                // id.
                resourceId = idBased ? string.Format("dbs/{0}/colls/{1}", databaseId, collectionId) : collectionId.ToLowerInvariant();
                // RFC1123 text from the "r" format. The same utc_date value is written into the
                // x-ms-date header below, so the signed date and the sent date are the same
                // string.
                utc_date = DateTime.UtcNow.ToString("r");
                authHeader = GenerateMasterKeyAuthorizationSignature(verb, resourceId, resourceType, "YOUR_DOCDB_MASTER_KEY", "master", "1.0");

                try
                {
                    // HttpHeaders.Add appends to an existing header, so each header is removed
                    // first. Without that, repeated calls would pile up several date,
                    // authorization and isquery values on the shared client.
                    client.DefaultRequestHeaders.Remove("x-ms-date");
                    client.DefaultRequestHeaders.Add("x-ms-date", utc_date);
                    client.DefaultRequestHeaders.Remove("authorization");
                    client.DefaultRequestHeaders.Add("authorization", authHeader);
                    client.DefaultRequestHeaders.Remove("x-ms-documentdb-isquery");
                    client.DefaultRequestHeaders.Add("x-ms-documentdb-isquery", "True");
                    // Accept is cleared before adding JSON so that it holds exactly one value
                    // across repeated calls.
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    // StringContent sets a charset of utf-8. The header is then replaced and
                    // CharSet emptied, so the request is sent as plain application/query+json with
                    // no charset parameter.
                    var content = new StringContent(JsonConvert.SerializeObject(query), Encoding.UTF8, "application/query+json");
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/query+json");
                    content.Headers.ContentType.CharSet = "";
                    var response = await client.PostAsync(new Uri(baseUri, resourceLink), content);

                    // A non-success status raises no error event; it simply falls through to the
                    // null return.
                    if (response.IsSuccessStatusCode)
                    {
                        var responseMessage = await response.Content.ReadAsStringAsync();
                        JObject o = JObject.Parse(responseMessage);
                        var rtnList = new List<T>();

                        // If the response has no Documents property, this throws; the general
                        // catch below reports it and the method returns null.
                        foreach (var j in o["Documents"])
                        {
                            rtnList.Add(JsonConvert.DeserializeObject<T>(j[joinKey].ToString()));
                        }

                        return rtnList;
                    }
                }
                catch (WebException webEx)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(webEx));
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                // Null tells the Get methods that the document query gave nothing, which sends
                // them to their realtime counterpart.
                return null;
            }

            /// <summary>
            /// Used for projection queries that select individual fields. Their Documents entries
            /// are flat objects with no alias wrapper, so the whole array is deserialized straight
            /// into T, normally a List. It returns default(T), null for a list, on failure.
            /// </summary>
            private async Task<T> queryDocumentDb<T>(SqlQuerySpec query)
            {
                verb = "POST";
                resourceType = "docs";
                resourceLink = string.Format("dbs/{0}/colls/{1}/docs", databaseId, collectionId);
                resourceId = idBased ? string.Format("dbs/{0}/colls/{1}", databaseId, collectionId) : collectionId.ToLowerInvariant();
                utc_date = DateTime.UtcNow.ToString("r");
                authHeader = GenerateMasterKeyAuthorizationSignature(verb, resourceId, resourceType, "YOUR_DOCDB_MASTER_KEY", "master", "1.0");

                try
                {
                    client.DefaultRequestHeaders.Remove("x-ms-date");
                    client.DefaultRequestHeaders.Add("x-ms-date", utc_date);
                    client.DefaultRequestHeaders.Remove("authorization");
                    client.DefaultRequestHeaders.Add("authorization", authHeader);
                    client.DefaultRequestHeaders.Remove("x-ms-documentdb-isquery");
                    client.DefaultRequestHeaders.Add("x-ms-documentdb-isquery", "True");
                    client.DefaultRequestHeaders.Accept.Clear();
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    var content = new StringContent(JsonConvert.SerializeObject(query), Encoding.UTF8, "application/query+json");
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/query+json");
                    content.Headers.ContentType.CharSet = "";
                    var response = await client.PostAsync(new Uri(baseUri, resourceLink), content);

                    if (response.IsSuccessStatusCode)
                    {
                        var responseMessage = await response.Content.ReadAsStringAsync();
                        JObject o = JObject.Parse(responseMessage);
                        return JsonConvert.DeserializeObject<T>(o["Documents"].ToString());
                    }
                }
                catch (WebException webEx)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(webEx));
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex));
                }

                return default(T);
            }

            /// <summary>
            /// Builds one query from reqParams, checks the tournament date window, then tries the
            /// document database before falling back to GetRealtimeMatchupsAsync.
            /// </summary>
            public async Task<List<DocDbMatchup>> GetMatchupsAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end)
            {
                string queryString = "";

                var query = new SqlQuerySpec();

                // Tournament/Venue Request
                if (reqParams.Keys.Contains("tid"))
                {
                    // A tid matches matchups in which it appears in either m.bti or m.ati, ordered
                    // by m.sdu.
                    queryString = @"SELECT m FROM root m WHERE m.type=@t and (m.bti=@tid or m.ati=@tid) order by m.sdu";
                    query = new SqlQuerySpec { query = queryString };
                    query.parameters.Add(new SqlQueryParams("@t", "matchup"));
                    query.parameters.Add(new SqlQueryParams("@tid", reqParams["tid"]));
                }

                // Division/Pool Team (Group) Request
                if (reqParams.Keys.Contains("gid"))
                {
                    queryString = @"SELECT m FROM root m WHERE m.type=@t and m.gid=@gid order by m.sdu";
                    query = new SqlQuerySpec { query = queryString };
                    query.parameters.Add(new SqlQueryParams("@t", "matchup"));
                    query.parameters.Add(new SqlQueryParams("@gid", reqParams["gid"]));
                }

                // Venue/Court Request
                if (reqParams.Keys.Contains("sid"))
                {
                    queryString = @"SELECT m FROM root m WHERE m.type=@t and m.sid=@sid order by m.sdu";
                    query = new SqlQuerySpec { query = queryString };
                    query.parameters.Add(new SqlQueryParams("@t", "matchup"));
                    query.parameters.Add(new SqlQueryParams("@sid", reqParams["sid"]));
                }

                // The window test applies only when both dates exist and both years are after
                // 2000, which excludes unset defaults such as DateTime.MinValue. With a start on
                // day 10 and an end on day 12, day 7 is before day 8, so it goes realtime; day 9
                // uses the document database; day 15 is after day 14, so it goes realtime.
                if (start.HasValue && end.HasValue)
                {
                    if (start.Value.Year > 2000 && end.Value.Year > 2000)
                    {
                        if (DateTime.Now < start.Value.AddDays(-2) || DateTime.Now > end.Value.AddDays(2))
                        {
                            return await GetRealtimeMatchupsAsync(reqParams);
                        }
                    }
                }

                // The key "m" matches the alias in SELECT m, so each row is unwrapped to the
                // matchup itself.
                List<DocDbMatchup> docDbResult = await queryJoinDocumentDb<DocDbMatchup>(query, "m");

                // A null or empty result skips caching and goes straight to the realtime path at
                // the end.
                if (docDbResult != null && docDbResult.Count > 0)
                {
                    try
                    {
                        var tasks = new List<Task>();

                        // Every matchup gets the same kind of stamp. The saves start together and
                        // are awaited as a group, so one failed save lands in the catch and the
                        // realtime path is used instead of the document result.
                        foreach (var matchup in docDbResult)
                        {
                            matchup.ReceivedDate = DateTime.UtcNow;
                            tasks.Add(Instance.Data.SaveAsync(matchup));
                        }

                        if (tasks.Count > 0)
                            await Task.WhenAll(tasks);

                        return docDbResult;
                    }
                    catch (Exception ex)
                    {
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                    }
                }

                return await GetRealtimeMatchupsAsync(reqParams);
            }

            /// <summary>
            /// reqParams must contain "id"; the indexer throws KeyNotFoundException outside any try
            /// if it is absent. The JOIN yields one row per element of t.f.
            /// </summary>
            public async Task<List<DocDbTournamentDocument>> GetTournamentDocumentsAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end)
            {
                var queryString = @"SELECT f FROM root t JOIN f in t.f WHERE t.id=@id";
                var query = new SqlQuerySpec { query = queryString };
                query.parameters.Add(new SqlQueryParams("@id", reqParams["id"]));

                if (start.HasValue && end.HasValue)
                {
                    if (start.Value.Year > 2000 && end.Value.Year > 2000)
                    {
                        if (DateTime.Now < start.Value.AddDays(-2) || DateTime.Now > end.Value.AddDays(2))
                        {
                            return await GetRealtimeTournamentDocumentsAsync(reqParams);
                        }
                    }
                }

                List<DocDbTournamentDocument> docDbResult = await queryJoinDocumentDb<DocDbTournamentDocument>(query, "f");

                if (docDbResult != null && docDbResult.Count > 0)
                {
                    try
                    {
                        var tasks = new List<Task>();

                        foreach (var doc in docDbResult)
                        {
                            doc.ReceivedDate = DateTime.UtcNow;
                            // Each joined child element is linked to the requested tournament id
                            // before it is saved, so the local rows can be found by tournament.
                            doc.TournamentId = reqParams["id"];
                            tasks.Add(Instance.Data.SaveAsync(doc));
                        }

                        if (tasks.Count > 0)
                            await Task.WhenAll(tasks);

                        return docDbResult;
                    }
                    catch (Exception ex)
                    {
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                    }
                }

                return await GetRealtimeTournamentDocumentsAsync(reqParams);
            }
            
            /// <summary>
            /// Same flow as the documents method, but over t.v, with each venue linked to the
            /// requested tournament id before saving.
            /// </summary>
            public async Task<List<DocDbTournamentVenue>> GetTournamentVenuesAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end)
            {
                var queryString = @"SELECT v FROM root t JOIN v in t.v WHERE t.id=@id";
                var query = new SqlQuerySpec { query = queryString };
                query.parameters.Add(new SqlQueryParams("@id", reqParams["id"]));

                if (start.HasValue && end.HasValue)
                {
                    if (start.Value.Year > 2000 && end.Value.Year > 2000)
                    {
                        if (DateTime.Now < start.Value.AddDays(-2) || DateTime.Now > end.Value.AddDays(2))
                        {
                            return await GetRealtimeTournamentVenuesAsync(reqParams);
                        }
                    }
                }

                List<DocDbTournamentVenue> docDbResult = await queryJoinDocumentDb<DocDbTournamentVenue>(query, "v");
                
                if (docDbResult != null && docDbResult.Count > 0)
                {
                    try
                    {
                        var tasks = new List<Task>();

                        foreach(var venue in docDbResult)
                        {
                            venue.ReceivedDate = DateTime.UtcNow;
                            venue.TournamentId = reqParams["id"];
                            tasks.Add(Instance.Data.SaveAsync(venue));
                        }

                        if (tasks.Count > 0)
                            await Task.WhenAll(tasks);

                        return docDbResult;
                    }
                    catch (Exception ex)
                    {
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                    }
                }

                return await GetRealtimeTournamentVenuesAsync(reqParams);
            }

            /// <summary>
            /// Needs "id" for the group and "t" for the tournament, both read by indexer before any
            /// try. Only the first returned group is used, and only if its Guid Id is not
            /// Guid.Empty; otherwise the realtime path is taken.
            /// </summary>
            public async Task<DocDbTournamentGroup> GetTournamentGroupAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end)
            {
                var queryString = @"SELECT g FROM root t JOIN g in t.g WHERE t.id=@tid AND g.id=@id";
                var query = new SqlQuerySpec { query = queryString };
                query.parameters.Add(new SqlQueryParams("@id", reqParams["id"]));
                query.parameters.Add(new SqlQueryParams("@tid", reqParams["t"]));

                if (start.HasValue && end.HasValue)
                {
                    if (start.Value.Year > 2000 && end.Value.Year > 2000)
                    {
                        if (DateTime.Now < start.Value.AddDays(-2) || DateTime.Now > end.Value.AddDays(2))
                        {
                            return await GetRealtimeTournamentGroupAsync(reqParams);
                        }
                    }
                }

                // NOTE: We currently have the path for TournamentGroups bring back a
                //       JArray, so ... it's not a value-only path 
                List<DocDbTournamentGroup> docDbResult = await queryJoinDocumentDb<DocDbTournamentGroup>(query, "g");

                // Let's not screw around with constructing entity model parents with children
                // by hand, if we get a Group back, process appropriately and return it ...
                if (docDbResult != null && docDbResult.Count > 0 && docDbResult.First().Id != Guid.Empty)
                {
                    DocDbTournamentGroup docDbResultDiv = docDbResult.First();

                    try
                    {
                        // A null GroupSections is replaced with an empty list so callers can
                        // enumerate it; nothing is saved for it.
                        if (docDbResultDiv.GroupSections == null)
                            docDbResultDiv.GroupSections = new List<DocDbSection>();
                        else
                        {
                            var tasks = new List<Task>();

                            foreach (var section in docDbResultDiv.GroupSections)
                            {
                                section.ReceivedDate = DateTime.UtcNow;
                                // Parent ids are written onto each section and each placement
                                // before saving, linking the rows back together locally. The saves
                                // for all sections and all placements are awaited together as one
                                // batch.
                                section.TournamentGroupId = docDbResultDiv.Id;
                                tasks.Add(Instance.Data.SaveAsync(section));

                                foreach(var p in section.Placements)
                                {
                                    p.ReceivedDate = DateTime.UtcNow;
                                    p.TournamentSectionId = section.Id;
                                    tasks.Add(Instance.Data.SaveAsync(p)); 
                                }
                            }

                            if (tasks.Count > 0)
                                await Task.WhenAll(tasks);
                        }

                        // Teams follow the same rule: a null list becomes an empty list, and
                        // otherwise each team is linked to the group id and saved as a batch.
                        if (docDbResultDiv.GroupTeams == null)
                            docDbResultDiv.GroupTeams = new List<DocDbTournamentGroupTeam>();
                        else
                        {
                            var tasks = new List<Task>();

                            foreach (var groupTeam in docDbResultDiv.GroupTeams)
                            {
                                groupTeam.ReceivedDate = DateTime.UtcNow;
                                groupTeam.TournamentGroupId = docDbResultDiv.Id;
                                tasks.Add(Instance.Data.SaveAsync(groupTeam));
                            }
                            
                            if (tasks.Count > 0)
                                await Task.WhenAll(tasks);
                        }

                        // The group itself is saved only after its sections, placements and teams;
                        // a failure in any earlier save skips this and falls back to realtime.
                        docDbResultDiv.ReceivedDate = DateTime.UtcNow;
                        await Instance.Data.SaveAsync(docDbResultDiv);

                        return docDbResultDiv;
                    }
                    catch (Exception ex)
                    {
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                    }
                }

                return await GetRealtimeTournamentGroupAsync(reqParams);
            }

            /// <summary>
            /// Returns null without trying the realtime path when reqParams is null or has no "id".
            /// The projection selects only summary fields of each group, so the rows are flat and
            /// go through queryDocumentDb rather than the join helper.
            /// </summary>
            public async Task<List<DocDbTournamentGroup>> GetTournamentGroupsAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end)
            {
                if (reqParams != null && reqParams.ContainsKey("id"))
                {
                    var queryString = @"SELECT g.id, g.tc, g.tid, g.i, g.n, g.pd, g.sts, g.md FROM root t JOIN g in t.g WHERE t.id=@id";
                    var query = new SqlQuerySpec { query = queryString };
                    query.parameters.Add(new SqlQueryParams("@id", reqParams["id"]));

                    if (start.HasValue && end.HasValue)
                    {
                        if (start.Value.Year > 2000 && end.Value.Year > 2000)
                        {
                            if (DateTime.Now < start.Value.AddDays(-2) || DateTime.Now > end.Value.AddDays(2))
                            {
                                return await GetRealtimeTournamentGroupsAsync(reqParams);
                            }
                        }
                    }

                    List<DocDbTournamentGroup> docDbResult = await queryDocumentDb<List<DocDbTournamentGroup>>(query);

                    if (docDbResult != null && docDbResult.Count > 0)
                    {
                        try
                        {
                            var tasks = new List<Task>();

                            // Each summary group is stamped and saved; the batch is awaited before
                            // the list is returned.
                            foreach (var div in docDbResult)
                            {
                                div.ReceivedDate = DateTime.UtcNow;
                                tasks.Add(Instance.Data.SaveAsync(div));
                            }
                            
                            if (tasks.Count > 0)
                                await Task.WhenAll(tasks);

                            return docDbResult;
                        }
                        catch (Exception ex)
                        {
                            Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                        }
                    }

                    return await GetRealtimeTournamentGroupsAsync(reqParams);
                }

                return null;
            }

            /// <summary>
            /// Tournament Id is a string here, so the empty check compares against
            /// Guid.Empty.ToString(), the all-zero GUID text. Only the first row is cached and
            /// returned.
            /// </summary>
            public async Task<DocDbTournament> GetTournamentAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end)
            {
                var queryString = @"SELECT t.id, t.n, t.sd, t.ed, t.sn, t.si, t.d, t.an, t.ap, t.ae, t.pvi, t.md FROM root t WHERE t.id = @id";
                var query = new SqlQuerySpec { query = queryString };
                query.parameters.Add(new SqlQueryParams("@id", reqParams["id"]));

                if (start.HasValue && end.HasValue)
                {
                    if (start.Value.Year > 2000 && end.Value.Year > 2000)
                    {
                        if (DateTime.Now < start.Value.AddDays(-2) || DateTime.Now > end.Value.AddDays(2))
                        {
                            return await GetRealtimeTournamentAsync(reqParams);
                        }
                    }
                }

                // The projection returns flat tournament rows, so the Documents array is
                // deserialized directly into a list.
                List<DocDbTournament> result = await queryDocumentDb<List<DocDbTournament>>(query);
                
                if (result != null && result.Count > 0 && result.First().Id != Guid.Empty.ToString())
                {
                    try
                    {
                        DocDbTournament docDbTourney = result.First();
                        docDbTourney.ReceivedDate = DateTime.UtcNow;
                        await Instance.Data.SaveAsync(docDbTourney);

                        return docDbTourney;
                    }
                    catch (Exception ex)
                    {
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                    }
                }

                return await GetRealtimeTournamentAsync(reqParams);
            }

            /// <summary>
            /// Asks the API for the "RTScores" data with the same request parameters, caches every
            /// returned matchup, and returns the list. An empty but non-null list is returned as
            /// is. It returns null when the API gives null or when any step fails.
            /// </summary>
            public async Task<List<DocDbMatchup>> GetRealtimeMatchupsAsync(Dictionary<string, string> reqParams)
            {
                try
                {
                    // If we do not receive a response, the below will THROW an exception
                    // so best to wrap and deal with it appropriately ...
                    var rtResult = await Instance.Api.GetApiAsync<List<DocDbMatchup>>("RTScores", reqParams);

                    if (rtResult != null)
                    {
                        try
                        {
                            var tasks = new List<Task>();

                            // Each realtime matchup gets a fresh ReceivedDate and is saved; a
                            // failed save is reported and the method returns null.
                            foreach (var matchup in rtResult)
                            {
                                matchup.ReceivedDate = DateTime.UtcNow;
                                tasks.Add(Instance.Data.SaveAsync(matchup));
                            }

                            if (tasks.Count > 0)
                                await Task.WhenAll(tasks);

                            return rtResult;
                        }
                        catch (Exception ex)
                        {
                            Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                        }
                    }
                }
                catch (MobileServiceInvalidOperationException ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }
                catch (System.Threading.Tasks.TaskCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }

                return null;
            }
        }
        #endregion
    }
}
