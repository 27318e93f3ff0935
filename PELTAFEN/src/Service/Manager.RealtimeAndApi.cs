/*
 * Fetches live tournament data from the backend API and keeps a local copy of it, and also builds
 * and sends the HTTP requests that API calls use. Each DocDbManager "Realtime" method calls
 * Instance.Api.GetApiAsync<T> with a fixed API name and the caller's parameters. It stamps every
 * returned record with ReceivedDate, plus its parent id where one is known, awaits
 * Instance.Data.SaveAsync for each record, and then returns the fetched data. If an exception is
 * thrown, it is reported through Instance.OnErrorOccurred and the method returns null. ApiManager
 * resolves each request URI against AppSettings.ApiUrl, adds the application-key header and an
 * optional X-Token header, sends the request through Instance.Client, and parses any non-empty
 * JSON body into T.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

using Newtonsoft.Json.Linq;

using PCLCrypto;

using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;

using PELTAFEN.Service.Interfaces;
using PELTAFEN.Shared.DataObjects;
using PELTAFEN.Shared.DataObjects.DocDb;
using Tournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using TournamentGroup = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup;
using TournamentSection = PELTAFEN.Shared.DataObjects.DocDb.TournamentSection;
using TournamentGroupTeam = PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam;
using TournamentVenue = PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue;
using TournamentDocument = PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Microsoft.WindowsAzure.MobileServices;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        #region DocDb Manager
        private partial class DocDbManager : IDocDbManager
        {
            #region Fields
            /// <summary>
            /// Builds a new Uri from AppSettings.DocDbUrl on every read, so a change to that
            /// setting shows up on the next access.
            /// </summary>
            private static Uri baseUri { get { return new Uri(Shared.Settings.AppSettings.DocDbUrl); } }
            /// <summary>
            /// RFC 1123 ("r") UTC timestamp. Being a static field initializer, it is computed once
            /// when the type's static fields are initialized, and
            /// GenerateMasterKeyAuthorizationSignature then puts that same string into every
            /// payload it signs.
            /// </summary>
            private static string utc_date = DateTime.UtcNow.ToString("r");
            private static bool idBased = true;
            #endregion

            /// <summary>
            /// Fetches one group from "RTGroup" and saves its sections, each section's placements,
            /// its teams and then the group itself. The saves for each child list are started
            /// together and awaited as a batch. Returns the group with non-null GroupSections and
            /// GroupTeams lists. Returns null when the API gives nothing back, when the call fails,
            /// or when any save fails.
            /// </summary>
            public async Task<TournamentGroup> GetRealtimeTournamentGroupAsync(Dictionary<string, string> reqParams)
            {
                try
                {
                    // GetApiAsync<T> returns default (null here) for an empty body or for JSON it
                    // cannot parse, so in those cases the method skips all saving and falls
                    // through to return null.
                    var rtResult = await Instance.Api.GetApiAsync<TournamentGroup>("RTGroup", reqParams);
                    if (rtResult != null)
                    {
                        try
                        {
                            // A missing list is replaced with an empty one, so callers can
                            // enumerate GroupSections without a null check. In that case nothing
                            // is saved for sections.
                            if (rtResult.GroupSections == null)
                                rtResult.GroupSections = new List<TournamentSection>();
                            else
                            {
                                // Every SaveAsync is started without being awaited, so all section
                                // and placement saves run at the same time. Task.WhenAll then
                                // waits for all of them and rethrows if any one fails.
                                var tasks = new List<Task>();
                                foreach (var t in rtResult.GroupSections)
                                {
                                    // Each section gets its parent group's Id before saving, so
                                    // the stored section can be linked back to the group. A null
                                    // rtResult.Id would be copied as is.
                                    t.ReceivedDate = DateTime.UtcNow;
                                    t.TournamentGroupId = rtResult.Id;
                                    tasks.Add(Instance.Data.SaveAsync(t));
                                    // Placements is iterated with no null check. A section whose
                                    // Placements is null throws a NullReferenceException, which
                                    // the inner catch reports, and the method then returns null.
                                    foreach (var p in t.Placements)
                                    {
                                        p.ReceivedDate = DateTime.UtcNow;
                                        p.TournamentSectionId = t.Id;
                                        tasks.Add(Instance.Data.SaveAsync(p));
                                    }
                                }
                                // Awaiting the batch here means the team saves and the group save
                                // below only start once every section and placement save has
                                // finished.
                                if (tasks.Count > 0)
                                    await Task.WhenAll(tasks);
                            }
                            // Same rule as for sections: a null list becomes empty, and otherwise
                            // each team gets ReceivedDate and the group Id and is saved
                            // concurrently with the other teams.
                            if (rtResult.GroupTeams == null)
                                rtResult.GroupTeams = new List<TournamentGroupTeam>();
                            else
                            {
                                var tasks = new List<Task>();
                                foreach (var t in rtResult.GroupTeams)
                                {
                                    t.ReceivedDate = DateTime.UtcNow;
                                    t.TournamentGroupId = rtResult.Id;
                                    tasks.Add(Instance.Data.SaveAsync(t));
                                }
                                if (tasks.Count > 0)
                                    await Task.WhenAll(tasks);
                            }
                            rtResult.ReceivedDate = DateTime.UtcNow;
                            // The group is saved last, after all of its children have been stored.
                            // It is saved with the child lists still attached as the API returned
                            // them, apart from the stamps added above.
                            await Instance.Data.SaveAsync(rtResult);
                            return rtResult;
                        }
                        catch (Exception ex)
                        {
                            // Save failures and null collections end up here. The error is
                            // reported with the original request parameters, and control falls
                            // through to the final return null, so the caller never sees a partly
                            // saved group as a result.
                            Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                        }
                    }
                }
                catch (MobileServiceInvalidOperationException ex)
                {
                    // Catch clauses are matched in order. Failed HTTP statuses and missing content
                    // raise this exception type from ApiManager, and it is reported before the
                    // general handler below can take it.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }
                catch (TaskCanceledException tcEx)
                {
                    //do nothing, cancelation requested
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }
                // Reached on every path except success, whether there was no data, an error or a
                // cancellation, so null is the one signal callers get for all of them.
                return null;
            }

            /// <summary>
            /// Fetches a list of groups from "RTGroups", stamps ReceivedDate on each and saves them
            /// concurrently. Unlike the single-group method, it does not touch or save
            /// GroupSections or GroupTeams.
            /// </summary>
            public async Task<List<TournamentGroup>> GetRealtimeTournamentGroupsAsync(Dictionary<string, string> reqParams)
            {
                // The empty list is overwritten by the API result. On failure the method returns
                // null rather than this list, so callers must handle null and not count on an
                // empty list.
                var rtResult = new List<TournamentGroup>();
                try
                {
                    rtResult = await Instance.Api.GetApiAsync<List<TournamentGroup>>("RTGroups", reqParams);
                    if (rtResult != null)
                    {
                        try
                        {
                            var tasks = new List<Task>();
                            foreach (var t in rtResult)
                            {
                                t.ReceivedDate = DateTime.UtcNow;
                                tasks.Add(Instance.Data.SaveAsync(t));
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
                catch (TaskCanceledException tcEx)
                {
                    //do nothing, cancelation requested
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }
                return null;
            }

            /// <summary>
            /// Fetches venue locations from "VenueLocations". Each one is tied to the
            /// caller-supplied tournamentId rather than to anything in reqParams, then stamped and
            /// saved concurrently. Returns null on no data or on any error, like the other fetch
            /// methods.
            /// </summary>
            public async Task<List<TournamentVenueLocations>> GetRealtimeTournamentVenueLocationsAsync(Guid tournamentId, Dictionary<string, string> reqParams)
            {
                var rtResult = new List<TournamentVenueLocations>();
                try
                {
                    rtResult = await Instance.Api.GetApiAsync<List<TournamentVenueLocations>>("VenueLocations", reqParams);
                    if (rtResult != null)
                    {
                        try
                        {
                            var tasks = new List<Task>();
                            foreach (var t in rtResult)
                            {
                                t.TournamentId = tournamentId;
                                t.ReceivedDate = DateTime.UtcNow;
                                tasks.Add(Instance.Data.SaveAsync(t));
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
                catch (TaskCanceledException tcEx)
                {
                    //do nothing, cancelation requested
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }
                return null;
            }

            /// <summary>
            /// Fetches venues from "RTVenues" and saves each one concurrently. Each venue's
            /// tournament link comes from reqParams["id"], so the same dictionary both builds the
            /// query string and supplies the parent id.
            /// </summary>
            public async Task<List<TournamentVenue>> GetRealtimeTournamentVenuesAsync(Dictionary<string, string> reqParams)
            {
                var rtResult = new List<TournamentVenue>();
                try
                {
                    rtResult = await Instance.Api.GetApiAsync<List<TournamentVenue>>("RTVenues", reqParams);
                    if (rtResult != null)
                    {
                        try
                        {
                            var tasks = new List<Task>();
                            foreach (var t in rtResult)
                            {
                                t.ReceivedDate = DateTime.UtcNow;
                                // Precondition: reqParams must contain the key "id". If it does
                                // not, the indexer throws KeyNotFoundException on the first venue,
                                // the inner catch reports it and the method returns null. An empty
                                // result list never reaches this line, so in that case the key is
                                // not needed.
                                t.TournamentId = reqParams["id"];
                                tasks.Add(Instance.Data.SaveAsync(t));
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
                catch (TaskCanceledException tcEx)
                {
                    //do nothing, cancelation requested
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }
                return null;
            }

            /// <summary>
            /// Fetches documents from "RTDocuments" and follows the same pattern as the venue
            /// method: stamp, tie to reqParams["id"], save concurrently, and return null on any
            /// failure.
            /// </summary>
            public async Task<List<TournamentDocument>> GetRealtimeTournamentDocumentsAsync(Dictionary<string, string> reqParams)
            {
                var rtResult = new List<TournamentDocument>();
                try
                {
                    rtResult = await Instance.Api.GetApiAsync<List<TournamentDocument>>("RTDocuments", reqParams);
                    if (rtResult != null)
                    {
                        try
                        {
                            var tasks = new List<Task>();
                            foreach (var t in rtResult)
                            {
                                t.ReceivedDate = DateTime.UtcNow;
                                // Same precondition as for venues: a missing "id" key throws
                                // inside the inner try and turns the call into a reported error
                                // and a null result.
                                t.TournamentId = reqParams["id"];
                                tasks.Add(Instance.Data.SaveAsync(t));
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
                catch (TaskCanceledException tcEx)
                {
                    //do nothing, cancelation requested
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }
                return null;
            }

            /// <summary>
            /// Fetches one tournament from "RTTournament", normalises its dates to UTC, saves it
            /// and returns it. It returns null when there is no data or on error, and a
            /// cancellation is swallowed without being reported.
            /// </summary>
            public async Task<Tournament> GetRealtimeTournamentAsync(Dictionary<string, string> reqParams)
            {
                try
                {
                    var rtTourney = await Instance.Api.GetApiAsync<Tournament>("RTTournament", reqParams);
                    if (rtTourney != null)
                    {
                        try
                        { 
                            rtTourney.ReceivedDate = DateTime.UtcNow;
                            // ToUniversalTime leaves a Utc-kind value unchanged and treats Local
                            // or Unspecified values as local time, so the stored value is always
                            // marked Utc. For example, an Unspecified 10:00 on a machine at UTC+2
                            // becomes 08:00 Utc.
                            rtTourney.StartDate = DateTime.SpecifyKind(rtTourney.StartDate.ToUniversalTime(), DateTimeKind.Utc);
                            rtTourney.EndDate = DateTime.SpecifyKind(rtTourney.EndDate.ToUniversalTime(), DateTimeKind.Utc);
                            await Instance.Data.SaveAsync(rtTourney);
                            return rtTourney;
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
                catch (TaskCanceledException tcEx)
                {
                    //do nothing, cancelation requested
                }
                catch (Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
                }
                return null;
            }

            /// <summary>
            /// Produces a URL-encoded "type=…&amp;ver=…&amp;sig=…" token. The signature is
            /// HMAC-SHA256, keyed with the UTF-8 bytes of key, over a newline-separated payload,
            /// and is Base64-encoded before the whole string is URL-encoded.
            /// </summary>
            private static string GenerateMasterKeyAuthorizationSignature(string verb,
               string resourceId, string resourceType, string key, string keyType, string tokenVersion)
            {
                // Uses the PCLCrypto portable API. The key string is turned into bytes as UTF-8
                // text, not decoded from Base64, so the caller must pass the key in whatever form
                // the verifying side expects as raw bytes.
                var hmacSha256 = WinRTCrypto.MacAlgorithmProvider.OpenAlgorithm(MacAlgorithm.HmacSha256);
                byte[] keyByte = WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(key, Encoding.UTF8);
                ICryptographicKey hmacKey = hmacSha256.CreateKey(keyByte);

                // The payload is the lowercased verb, the lowercased resourceType, resourceId as
                // given, the lowercased utc_date and an empty field, each followed by a newline.
                // For example, "GET", "docs", "dbs/x" produce "get\ndocs\ndbs/x\n<date>\n\n". The
                // resourceId case is kept, so it must match the server's exactly.
                string payload = String.Format(CultureInfo.InvariantCulture, "{0}\n{1}\n{2}\n{3}\n{4}\n",
                        verb.ToLowerInvariant(),
                        resourceType.ToLowerInvariant(),
                        resourceId,
                        utc_date.ToLowerInvariant(),
                        ""
                );

                byte[] hashPayLoadBytes = WinRTCrypto.CryptographicEngine.Sign(hmacKey,
                      WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(payload,Encoding.UTF8));
                // The raw HMAC bytes are Base64-encoded, so the signature may contain '+', '/' and
                // '='. URL-encoding the whole string afterwards also encodes the '=' and '&'
                // separators.
                string signature = WinRTCrypto.CryptographicBuffer.EncodeToBase64String(hashPayLoadBytes);
                return System.Net.WebUtility.UrlEncode(String.Format(CultureInfo.InvariantCulture, "type={0}&ver={1}&sig={2}",
                    keyType,
                    tokenVersion,
                    signature));
            }
        }
        #endregion
        #region API Manager
        private partial class ApiManager : IApiManager
        {
            #region Constants
            /// <summary>
            /// Header names used by buildRequest. The application-key and X-Token headers are the
            /// ones this code adds to requests.
            /// </summary>
            private const string RequestApplicationKeyHeader = "X-ZUMO-APPLICATION";
            private const string RequestInstallationIdHeader = "X-ZUMO-INSTALLATION-ID";
            private const string RequestXTokenHeader = "X-Token";
            #endregion
            #region Properties
            /// <summary>
            /// Owning Manager, which supplies the shared Client that sends every request.
            /// </summary>
            private Manager Instance { get; set; }
            public PELTAFEN.Service.Interfaces.IAppDetails AppDetails { get; set; }
            /// <summary>
            /// The Manager is passed in at construction, so Instance is set before any send method
            /// can run.
            /// </summary>
            public ApiManager(Manager instance)
            {
                Instance = instance;
            }
            #endregion

            /// <summary>
            /// Sends the request and returns the raw response without checking its status. The
            /// caller must inspect the status and owns the response and its content.
            /// </summary>
            public async Task<HttpResponseMessage> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> requestHeaders, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, method, null, null, requestHeaders, null);
                return await Instance.Client.SendAsync(request, cancellationToken);
            }
            /// <summary>
            /// Typed variant: a non-success status goes to ThrowInvalidResponse before any body is
            /// read, and an empty or missing body yields default(T). Malformed JSON makes
            /// JToken.Parse throw to the caller.
            /// </summary>
            public async Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> requestHeaders, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, method, null, null, requestHeaders, null);
                var resp = await Instance.Client.SendAsync(request, cancellationToken);
                if (!resp.IsSuccessStatusCode)
                    await ThrowInvalidResponse(request, resp);

                string responseString = null;
                if (resp.Content != null)
                    responseString = await resp.Content.ReadAsStringAsync();
                // default(T) is null for reference types and, for example, 0 for int, so an empty
                // reply cannot be told apart from a literal zero or null payload.
                if (String.IsNullOrEmpty(responseString))
                    return default(T);
                var o = JToken.Parse(responseString);
                return Deserialize<T>(o);
            }
            /// <summary>
            /// Same as the header-only overload, but it also passes parameters into the query
            /// string. The same status, empty-body and parse rules apply.
            /// </summary>
            public async Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters, IDictionary<string, string> requestHeaders, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, method, parameters, null, requestHeaders, null);
                var resp = await Instance.Client.SendAsync(request, cancellationToken);
                if (!resp.IsSuccessStatusCode)
                    await ThrowInvalidResponse(request, resp);

                string responseString = null;
                if (resp.Content != null)
                    responseString = await resp.Content.ReadAsStringAsync();
                if (String.IsNullOrEmpty(responseString))
                    return default(T);
                var o = JToken.Parse(responseString);
                return Deserialize<T>(o);
            }
            /// <summary>
            /// Raw GET with query parameters and no status check. The response is the caller's to
            /// inspect and dispose.
            /// </summary>
            public async Task<HttpResponseMessage> GetApiAsync(string apiName, IDictionary<string, string> parameters, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Get, parameters, null, null, null);
                return await Instance.Client.SendAsync(request, cancellationToken);
            }
            /// <summary>
            /// Typed GET used by all the DocDbManager fetches. A bad status still goes through
            /// ThrowInvalidResponse, but parse and deserialization errors are swallowed below.
            /// </summary>
            public async Task<T> GetApiAsync<T>(string apiName, IDictionary<string, string> parameters, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Get, parameters, null, null, null);
                var resp = await Instance.Client.SendAsync(request, cancellationToken);
                if (!resp.IsSuccessStatusCode)
                    await ThrowInvalidResponse(request, resp);

                string responseString = null;
                if (resp.Content != null)
                    responseString = await resp.Content.ReadAsStringAsync();
                if (String.IsNullOrEmpty(responseString))
                    return default(T);
                // Any exception from parsing or from the converters becomes default(T). Callers
                // therefore cannot tell malformed JSON from an empty reply, and both lead the
                // DocDb methods to return null without reporting an error.
                try
                {
                    var o = JToken.Parse(responseString);
                    return Deserialize<T>(o);
                }
                catch
                {
                    return default(T);
                }
            }
            /// <summary>
            /// Same as the raw GET but with an auth token, which buildRequest sends as X-Token when
            /// it is non-empty.
            /// </summary>
            public async Task<HttpResponseMessage> GetApiAsync(string apiName, IDictionary<string, string> parameters, string authToken, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Get, parameters, null, null, authToken);
                return await Instance.Client.SendAsync(request, cancellationToken);
            }
            /// <summary>
            /// Typed GET with an auth token. Unlike the token-less overload, malformed JSON is not
            /// swallowed here and reaches the caller as a parse exception.
            /// </summary>
            public async Task<T> GetApiAsync<T>(string apiName, IDictionary<string, string> parameters, string authToken, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Get, parameters, null, null, authToken);
                var resp = await Instance.Client.SendAsync(request, cancellationToken);
                if (!resp.IsSuccessStatusCode)
                    await ThrowInvalidResponse(request, resp);

                string responseString = null;
                if (resp.Content != null)
                    responseString = await resp.Content.ReadAsStringAsync();
                if (String.IsNullOrEmpty(responseString))
                    return default(T);
                var o = JToken.Parse(responseString);
                return Deserialize<T>(o);
            }
            /// <summary>
            /// Raw DELETE with query parameters. The status is left for the caller to check.
            /// </summary>
            public async Task<HttpResponseMessage> DeleteApiAsync(string apiName, IDictionary<string, string> parameters, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Delete, parameters, null, null, null);
                return await Instance.Client.SendAsync(request, cancellationToken);
            }
            /// <summary>
            /// Raw DELETE that also carries the X-Token header when authToken is non-empty.
            /// </summary>
            public async Task<HttpResponseMessage> DeleteApiAsync(string apiName, IDictionary<string, string> parameters, string authToken, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Delete, parameters, null, null, authToken);
                return await Instance.Client.SendAsync(request, cancellationToken);
            }
            /// <summary>
            /// Raw POST that sends only query parameters, with no body and no token.
            /// </summary>
            public async Task<HttpResponseMessage> PostApiAsync(string apiName, IDictionary<string, string> parameters, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Post, parameters, null, null, null);
                return await Instance.Client.SendAsync(request, cancellationToken);
            }
            /// <summary>
            /// Raw POST carrying a body and an optional token. The content object is attached to
            /// the request unchanged.
            /// </summary>
            public async Task<HttpResponseMessage> PostApiAsync(string apiName, IDictionary<string, string> parameters, HttpContent content, string authToken, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Post, parameters, content, null, authToken);
                return await Instance.Client.SendAsync(request, cancellationToken);
            }
            /// <summary>
            /// Typed POST. With ensureResponseContent true, a successful status with no usable body
            /// is still treated as an error, raised as MobileServiceInvalidOperationException.
            /// </summary>
            public async Task<T> PostApiAsync<T>(string apiName, IDictionary<string, string> parameters, HttpContent content, string authToken, bool ensureResponseContent = true, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Post, parameters, content, null, authToken);
                var resp = await Instance.Client.SendAsync(request, cancellationToken);
                if (!resp.IsSuccessStatusCode)
                    await ThrowInvalidResponse(request, resp);
                // ContentLength is a nullable long, and null > 0 is false, so a response whose
                // length is unknown (for example a chunked reply) also throws here even if a body
                // would follow. Pass ensureResponseContent false to accept such replies or empty
                // ones, which then yield default(T).
                if (ensureResponseContent && (resp.Content == null || !(resp.Content.Headers.ContentLength > 0)))
                    throw new MobileServiceInvalidOperationException("The server did not provide a response with the expected content.", request, resp);
                string responseString = null;
                if (resp.Content != null)
                    responseString = await resp.Content.ReadAsStringAsync();
                if (String.IsNullOrEmpty(responseString))
                    return default(T);
                var o = JToken.Parse(responseString);
                return Deserialize<T>(o);
            }
            /// <summary>
            /// Raw POST with body and token but no query parameters. buildRequest receives null
            /// parameters for the query string.
            /// </summary>
            public async Task<HttpResponseMessage> PostApiAsync(string apiName, HttpContent content, string authToken, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Post, null, content, null, authToken);
                return await Instance.Client.SendAsync(request, cancellationToken);
            }
            /// <summary>
            /// Body-only typed POST, with the same content check and parse rules as the overload
            /// that takes parameters.
            /// </summary>
            public async Task<T> PostApiAsync<T>(string apiName, HttpContent content, string authToken, bool ensureResponseContent = true, System.Threading.CancellationToken cancellationToken = default(System.Threading.CancellationToken))
            {
                var request = buildRequest(apiName, HttpMethod.Post, null, content, null, authToken);
                var resp = await Instance.Client.SendAsync(request, cancellationToken);
                if (!resp.IsSuccessStatusCode)
                    await ThrowInvalidResponse(request, resp);
                if (ensureResponseContent && (resp.Content == null || !(resp.Content.Headers.ContentLength > 0)))
                    throw new MobileServiceInvalidOperationException("The server did not provide a response with the expected content.", request, resp);
                string responseString = null;
                if (resp.Content != null)
                    responseString = await resp.Content.ReadAsStringAsync();
                if (String.IsNullOrEmpty(responseString))
                    return default(T);
                var o = JToken.Parse(responseString);
                return Deserialize<T>(o);
            }

            /// <summary>
            /// Builds the HttpRequestMessage used by every send method. It sets the URI, the verb,
            /// the caller's headers, the application key, an optional X-Token and an optional body,
            /// and it performs no I/O.
            /// </summary>
            private HttpRequestMessage buildRequest(string apiName, HttpMethod method, IDictionary<string, string> parameters, HttpContent content, IDictionary<string, string> requestHeaders, string authToken)
            {
                var req = new HttpRequestMessage();
                // A name starting with "/" is used as the path unchanged, and any other name is
                // wrapped as "api/{name}/". For example, "RTGroup" becomes "api/RTGroup/".
                string relativePath = apiName.StartsWith("/", StringComparison.OrdinalIgnoreCase) ? apiName : String.Format(CultureInfo.InvariantCulture, "api/{0}/", apiName);
                string relativeQueryString = GetQueryString(parameters, false);
                // The path and query string are combined, then resolved against AppSettings.ApiUrl
                // by standard relative-URI rules, so the trailing slash on the base and the
                // leading slash on the path affect where the request lands.
                req.RequestUri = new Uri(new Uri(Shared.Settings.AppSettings.ApiUrl), CombinePathAndQuery(relativePath, relativeQueryString));
                req.Method = method;

                if (requestHeaders != null)
                {
                    foreach (var header in requestHeaders)
                    {
                        // Caller headers are added before the application key, so a caller header
                        // with the same name as RequestApplicationKeyHeader would leave that
                        // header with two values.
                        req.Headers.Add(header.Key, header.Value);
                    }
                }

                // Every request carries the application-key header, whatever the verb or auth
                // token.
                req.Headers.Add(RequestApplicationKeyHeader, "YOUR_APPLICATION_KEY");

                // X-Token is sent only for a non-null, non-empty token, so null and "" both mean
                // an unauthenticated request.
                if (!String.IsNullOrEmpty(authToken))
                {
                    req.Headers.Add(RequestXTokenHeader, authToken);
                }

                if (content != null)
                {
                    req.Content = content;
                }

                return req;
            }

            /// <summary>
            /// Parses the token into T with the serializer from GetSerializerFromSettings.
            /// Serialization errors are routed through TransformSerializationException, and result
            /// keeps default(T) only if the lambda never assigns it.
            /// </summary>
            private T Deserialize<T>(JToken json)
            {
                T result = default(T);
                var serializer = GetSerializerFromSettings();
                TransformSerializationException<T>(() => result = json.ToObject<T>(serializer), json);

                return result;
            }

            /// <summary>
            /// Runs the action and lets any JsonSerializationException propagate in both branches.
            /// Exceptions of other types are not caught here at all.
            /// </summary>
            private void TransformSerializationException<T>(Action action, JToken token)
            {
                try
                {
                    action();
                }
                catch (JsonSerializationException ex)
                {
                    if (token is JObject)
                    {
                        throw ex;
                    }

                    throw;
                }
            }

            /// <summary>
            /// Settings write nulls explicitly, and Replace makes deserialization create new
            /// collections and objects instead of adding to ones a constructor already set up.
            /// </summary>
            private JsonSerializerSettings GetSerializerSettings()
            {
                var settings = new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Include,
                    ObjectCreationHandling = ObjectCreationHandling.Replace,
                };
                // The two Mobile Services converters handle dates and numeric values as that
                // client library does, and StringEnumConverter writes enums by name rather than by
                // number.
                settings.Converters.Add(new MobileServiceIsoDateTimeConverter());
                settings.Converters.Add(new MobileServicePrecisionCheckConverter());
                settings.Converters.Add(new StringEnumConverter());

                return settings;
            }

        }
        #endregion
    }
}
