/*
 * Declares the service contracts that the shared code and the apps talk through. IDataManager
 * persists entities. IDocDbManager queries the DocDb source, with and without date windows.
 * IApiManager wraps HTTP calls. ILogicManager is the layer the screens call, handing results to an
 * attach callback as DataEventArgs<T>. IAppDetails and IDirectoryManager are device-side services
 * for alerts, loading overlays, tokens, network state and downloaded files. The alias D marks
 * DocDb data objects and S the Shared ones, and several members differ only by which of the two
 * they take.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PELTAFEN.Service.EventArgs;
using S = PELTAFEN.Shared.DataObjects;
using D = PELTAFEN.Shared.DataObjects.DocDb;

namespace PELTAFEN.Service
{
    /// <summary>
    /// Persistence by entity. The SaveAsync overloads are chosen by the argument's static type,
    /// with D and S types going to separate overloads. Store, Upsert and clear calls are separate
    /// members.
    /// </summary>
    public interface IDataManager
    {
        Task SaveAsync(D.Tournament item);
        Task SaveAsync(D.TournamentDocument item);
        Task SaveAsync(D.TournamentVenue item);
        Task SaveAsync(D.TournamentGroup item);
        Task SaveAsync(D.TournamentGroupTeam item);
        Task SaveAsync(D.Matchup item);
        Task SaveAsync(D.TournamentSection item);
        Task SaveAsync(D.Placement item);
        Task SaveAsync(S.MobileDeviceTournament item);
        Task SaveAsync(S.MobileTournamentDocument item);
        Task SaveAsync(S.ScoreKeeperAccess item);
        Task SaveAsync(S.TournamentVenueLocations item);
        /// <summary>
        /// Two clear calls with different names. IDirectoryManager also declares a
        /// ClearExpiredDocumentsAsync of its own.
        /// </summary>
        Task ClearExpiredDocumentsAsync();
        Task ClearExpiredDataAsync();
        Task StoreTournamentVenueAsync(D.TournamentVenue item);
        Task StoreTournamentGroupAsync(D.TournamentGroup item);
        Task StoreTournamentGroupTeamAsync(D.TournamentGroupTeam item);
        Task StoreTournamentScoreboardAsync(D.Matchup item);
        Task StoreTournamentSectionAsync(D.TournamentSection item);
        /// <summary>
        /// Though unsuffixed, every Upsert member returns a Task and must be awaited like the Async
        /// ones.
        /// </summary>
        Task UpsertTournamentSection(D.TournamentSection item);
        Task UpsertPlacement(D.Placement item);
        Task UpsertMobileDeviceTournament(S.MobileDeviceTournament item);
        Task UpsertMobileTournamentDocument(S.MobileTournamentDocument item);
        Task UpsertScoreKeeperAccess(S.ScoreKeeperAccess item);
        Task UpsertTournamentVenueLocations(S.TournamentVenueLocations item);
        /// <summary>
        /// Takes the same S.TournamentVenueLocations as UpsertTournamentVenueLocations; the two are
        /// separate members.
        /// </summary>
        Task UpdateOrInsertTournamentVenueLocationAsync(S.TournamentVenueLocations item);
    }

    /// <summary>
    /// Each query takes its request parameters as a string dictionary. The non-realtime variants
    /// add a nullable start and end date, so either may be null, while the realtime variants take
    /// no dates.
    /// </summary>
    public interface IDocDbManager
    {
        Task<List<D.Matchup>> GetMatchupsAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end);
        Task<List<D.TournamentDocument>> GetTournamentDocumentsAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end);
        Task<List<D.TournamentVenue>> GetTournamentVenuesAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end);
        Task<D.TournamentGroup> GetTournamentGroupAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end);
        Task<List<D.TournamentGroup>> GetTournamentGroupsAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end);
        Task<D.Tournament> GetTournamentAsync(Dictionary<string, string> reqParams, DateTime? start, DateTime? end);
        Task<List<D.Matchup>> GetRealtimeMatchupsAsync(Dictionary<string, string> reqParams);
        Task<D.TournamentGroup> GetRealtimeTournamentGroupAsync(Dictionary<string, string> reqParams);
        Task<List<D.TournamentGroup>> GetRealtimeTournamentGroupsAsync(Dictionary<string, string> reqParams);
        /// <summary>
        /// The only query here that takes the tournament id as a separate Guid and returns Shared
        /// objects rather than DocDb ones.
        /// </summary>
        Task<List<S.TournamentVenueLocations>> GetRealtimeTournamentVenueLocationsAsync(Guid tournamentId, Dictionary<string, string> reqParams);
        Task<List<D.TournamentVenue>> GetRealtimeTournamentVenuesAsync(Dictionary<string, string> reqParams);
        Task<List<D.TournamentDocument>> GetRealtimeTournamentDocumentsAsync(Dictionary<string, string> reqParams);
        Task<D.Tournament> GetRealtimeTournamentAsync(Dictionary<string, string> reqParams);
    }

    /// <summary>
    /// HTTP helpers in pairs. Each operation comes as a raw HttpResponseMessage version and a
    /// version that returns the response as T. Overloads add an auth token, and every cancellation
    /// token defaults to none.
    /// </summary>
    public interface IApiManager
    {
        Task<HttpResponseMessage> InvokeApiAsync(string apiName, HttpMethod method, IDictionary<string, string> requestHeaders, CancellationToken cancellationToken = default(CancellationToken));
        Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> requestHeaders, CancellationToken cancellationToken = default(CancellationToken));
        Task<T> InvokeApiAsync<T>(string apiName, HttpMethod method, IDictionary<string, string> parameters, IDictionary<string, string> requestHeaders, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpResponseMessage> GetApiAsync(string apiName, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken));
        Task<T> GetApiAsync<T>(string apiName, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpResponseMessage> GetApiAsync(string apiName, IDictionary<string, string> parameters, string authToken, CancellationToken cancellationToken = default(CancellationToken));
        Task<T> GetApiAsync<T>(string apiName, IDictionary<string, string> parameters, string authToken, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpResponseMessage> DeleteApiAsync(string apiName, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpResponseMessage> DeleteApiAsync(string apiName, IDictionary<string, string> parameters, string authToken, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpResponseMessage> PostApiAsync(string apiName, IDictionary<string, string> parameters, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpResponseMessage> PostApiAsync(string apiName, IDictionary<string, string> parameters, HttpContent content, string authToken, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// ensureResponseContent defaults to true in both typed POST overloads.
        /// </summary>
        Task<T> PostApiAsync<T>(string apiName, IDictionary<string, string> parameters, HttpContent content, string authToken, bool ensureResponseContent = true, CancellationToken cancellationToken = default(CancellationToken));
        Task<HttpResponseMessage> PostApiAsync(string apiName, HttpContent content, string authToken, CancellationToken cancellationToken = default(CancellationToken));
        Task<T> PostApiAsync<T>(string apiName, HttpContent content, string authToken, bool ensureResponseContent = true, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Typed helpers keyed by Guid rather than by API name and parameters. Sections and teams
        /// also need the group id.
        /// </summary>
        Task<List<D.TournamentGroup>> GetTournamentBracketsAsync(Guid tournamentId);
        Task<List<D.TournamentGroupTeam>> GetTournamentGroupTeamsAsync(Guid tournamentId, Guid groupId);
        Task<List<D.TournamentSection>> GetTournamentSectionAsync(Guid tournamentId, Guid groupId);
    }

    /// <summary>
    /// The loading layer the screens call. Most members deliver results through the attach callback
    /// as DataEventArgs&lt;T&gt;, not as a return value. The Android screens read what their
    /// callback set once the await completes. The optional pulled flag defaults to false wherever
    /// it is optional.
    /// </summary>
    public interface ILogicManager
    {
        /// <summary>
        /// Takes a Shared tournament and hands back the DocDb one. TournamentTabsContainer calls it
        /// with a tournament that has only its Id set.
        /// </summary>
        Task LoadTournamentInfoDataAsync(S.Tournament tournament, Action<DataEventArgs<D.Tournament>> attach);
        Task<List<S.TournamentAlert>> LoadTournamentAlertsAsync(S.Tournament tournament);
        /// <summary>
        /// Unlike IDocDbManager, the dates here are required, not nullable.
        /// </summary>
        Task LoadTournamentDocumentsDataAsync(string tournamentId, DateTime startDate, DateTime endDate, Action<DataEventArgs<List<D.TournamentDocument>>> attach, bool pulled = false);
        Task LoadTournamentSettingsAsync(S.Tournament tournament, Action<DataEventArgs<S.MobileDeviceTournament>> attach);
        /// <summary>
        /// Overloaded on the tournament type, Shared or DocDb, with the same callback type.
        /// </summary>
        Task LoadTournamentGroupsDataAsync(S.Tournament tournament, Action<DataEventArgs<List<D.TournamentGroup>>> attach, bool pulled = false);
        Task LoadTournamentGroupsDataAsync(D.Tournament tournament, Action<DataEventArgs<List<D.TournamentGroup>>> attach, bool pulled = false);
        Task LoadTournamentVenueLocationsDataAsync(Guid tournamentId, Action<DataEventArgs<List<S.TournamentVenueLocations>>> attach, bool pulled = false);
        Task LoadTournamentVenuesDataAsync(D.Tournament tournament, Action<DataEventArgs<List<D.TournamentVenue>>> attach, bool pulled = false);
        /// <summary>
        /// Dates come first here, and both pulled and realtime are required.
        /// GetTournamentGroupAsync takes the same values after the callback, with realtime
        /// optional.
        /// </summary>
        Task LoadTournamentGroupDataAsync(DateTime tournamentStart, DateTime tournamentEnd, D.TournamentGroup group, Action<DataEventArgs<D.TournamentGroup>> attach, bool pulled, bool realtime);
        Task LoadTournamentScoresDataAsync(D.Tournament tournament, D.TournamentGroup group, D.TournamentSection section, D.TournamentGroupTeam groupTeam, Action<DataEventArgs<List<D.Matchup>>> attach, bool pulled = false);
        /// <summary>
        /// Comes as both an awaitable and a plain void member.
        /// </summary>
        Task RegisterDeviceAsync();
        void RegisterDevice();
        Task BindAlertSettingsAsync(S.MobileDeviceTournament settings);
        /// <summary>
        /// Return Shared lists directly rather than through a callback, keyed by id strings.
        /// </summary>
        Task<List<S.TournamentSection>> LoadTournamentSectionsApiAsync(string groupId);
        Task<List<S.TournamentGroup>> LoadTournamentGroupsApiAsync(string tournamentId);
        /// <summary>
        /// Reports its outcome as a bool and needs an auth token.
        /// </summary>
        Task<bool> SaveMatchupLocation(S.Matchup matchup, string authToken);
        Task GetNetCheckInData(S.Tournament tournament, Action<DataEventArgs<D.Tournament>> attach);
        Task GetLatestTournamentDocuments(string tournamentId, DateTime startDate, DateTime endDate, Action<DataEventArgs<List<D.TournamentDocument>>> attach, bool pulled);
        /// <summary>
        /// The argument order is section, groupTeam, group, unlike LoadTournamentScoresDataAsync's
        /// group, section, groupTeam. Because the types are distinct DocDb classes, a reordered
        /// call does not compile. Scores passes whichever of section and groupTeam it has, with the
        /// other null.
        /// </summary>
        Task LoadTournamentMatchesDocDbAsync(D.Tournament tournament, D.TournamentSection section, D.TournamentGroupTeam groupTeam, D.TournamentGroup group, Action<DataEventArgs<List<D.Matchup>>> attach);
        Task LoadTournamentGroupsFromLocalDbAsync(D.Tournament tournament, Action<DataEventArgs<List<D.TournamentGroup>>> attach, bool pulled = false);
        /// <summary>
        /// Takes S.TournamentFull, as RefreshTournamentDataAsync does, rather than S.Tournament.
        /// </summary>
        Task GetTournamentGroupsDocDb(S.TournamentFull tournament, Action<DataEventArgs<List<D.TournamentGroup>>> attach, bool pulled = false);
        Task GetDeviceTournamentSettingsAsync(S.Tournament tournament, Action<DataEventArgs<S.MobileDeviceTournament>> attach);
        Task RefreshTournamentDataAsync(S.TournamentFull tournament, Action<DataEventArgs<List<D.TournamentGroup>>> attach, bool pulled = false);
        Task LoadTournamentVenueLocationsFromLocalDbAsync(Guid tournamentId, Action<DataEventArgs<List<S.TournamentVenueLocations>>> attach, bool pulled = false);
        Task LoadTournamentVenuesFromLocalDbAsync(D.Tournament tournament, Action<DataEventArgs<List<D.TournamentVenue>>> attach, bool pulled = false);
        Task GetTournamentVenuesAsync(D.Tournament tournament, Action<DataEventArgs<List<D.TournamentVenue>>> attach, bool pulled);
        /// <summary>
        /// TournamentGroupTabsContainer passes the Shared tournament's start and end dates and
        /// pulled false, leaving realtime at its default.
        /// </summary>
        Task GetTournamentGroupAsync(D.TournamentGroup group, Action<DataEventArgs<D.TournamentGroup>> attach, DateTime tournamentStart, DateTime tournamentEnd, bool pulled, bool realtime = false);
    }
}

namespace PELTAFEN.Service.Interfaces
{
    /// <summary>
    /// Platform services the shared code uses: alerts, a loading overlay with an optional network
    /// indicator, device information, stored registration tokens and network availability.
    /// </summary>
    public interface IAppDetails
    {
        void ShowAlert(string title, string message);
        void ShowLoading();
        void ShowLoading(bool showNetworkActivityIndicator);
        void ShowLoading(string message);
        void ShowLoading(string message, bool showNetworkActivityIndicator);
        void DismissLoading();
        /// <summary>
        /// A method rather than a property. Passing refresh asks for the information anew, and the
        /// default is false.
        /// </summary>
        S.DeviceInfo DeviceInfo(bool refresh = false);
        string AppVersionNumber { get; }
        string DeviceStoreId { get; set; }
        string LastRegistered { get; set; }
        string FirebaseToken { get; set; }
        string PushDeviceToken { get; set; }
        bool IsNetworkAvailable { get; }
        bool NetworkActivityIndicatorVisible { get; set; }
    }

    /// <summary>
    /// Files are addressed by tournament id plus full file name. Saving and deleting come as
    /// synchronous and asynchronous pairs, and each save returns a string.
    /// </summary>
    public interface IDirectoryManager
    {
        string SaveFile(HttpContent fileContent, string tournamentId, string fullFileName, CancellationToken cancellationToken = default(CancellationToken));
        Task<string> SaveFileAsync(HttpContent fileContent, string tournamentId, string fullFileName, CancellationToken cancellationToken = default(CancellationToken));
        string GetFilePath(string tournamentId, string fullFileName);
        bool DeleteFile(string tournamentId, string fullFileName);
        Task<bool> DeleteFileAsync(string tournamentId, string fullFileName);
        /// <summary>
        /// Takes a full path rather than the tournament id and file name pair that the other
        /// members use.
        /// </summary>
        void ShowDocument(string fullPath);
        Task ClearExpiredDocumentsAsync();
    }
}
