/*
 * Saves a matchup's label, start and end times and location id to the server, and loads a
 * tournament's check-in data and documents, preferring the copy in the local table while it is
 * fresh. SaveMatchupLocation checks the label length, shows loading UI, posts to "AdminScores",
 * turns failing status codes into alerts and returns true only on success. The two loaders hand
 * results to the attach callback instead of returning them. Freshness is judged by each record's
 * ReceivedDate against DataReceivedRefreshMinutes. A failed local read falls back to a remote
 * load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using PELTAFEN.Shared.DataObjects;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;
using PELTAFEN.Service.EventArgs;
using DocDbTournament = PELTAFEN.Shared.DataObjects.DocDb.Tournament;
using TournamentDocument = PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument;

namespace PELTAFEN.Service
{
    public partial class Manager
    {
        private partial class LogicManager : ILogicManager
        {
						/// <summary>
						/// Returns true only when the POST comes back with a success status. A long
						/// label, an error status or an exception all leave it false, so the caller
						/// keeps its modal open.
						/// </summary>
						public async Task<bool> SaveMatchupLocation(Matchup matchup, string authToken)
            {
                var dismissModalController = false;
                // A 51-character label is rejected here, before any loading UI or network call.
                if (matchup.MatchupLabel.Length > 50)
                {
                    Instance.AppDetails.ShowAlert("Invalid", "The title is too long, shorten it down to less than 50 characters.");
                }
                else
                {
                    // If showing the loading UI fails, the error is reported and the save still
                    // goes ahead.
                    try
                    {
                        Instance.AppDetails.ShowLoading("Saving...");
                    }
                    catch (System.Exception ex)
                    {
                        var errorParams = new Dictionary<string, string> { { "matchupId", matchup.Id } };
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, errorParams));
                    }
                    // The indicator is cleared again after the try block, so it is reset on every
                    // path that reaches the network call, including caught exceptions.
                    Instance.AppDetails.NetworkActivityIndicatorVisible = true;

                    // Times are sent in UTC using the round-trip "O" format. For example, a local
                    // 14:00 in a UTC-5 zone is sent as 19:00 with a trailing Z.
                    var urlParamsLoc = new Dictionary<string, string>
                        {
                            { "id", matchup.Id },
                            { "mlbl", matchup.MatchupLabel },
                            { "ed", matchup.EndDateTime.ToUniversalTime().ToString("O") },
                            { "sd", matchup.StartDateTime.ToUniversalTime().ToString("O") },
                            { "tmli", matchup.TeamMatchupLocationId.ToString() }
                        };

                    try
                    {
                        var response = await Instance.Api.PostApiAsync("AdminScores", urlParamsLoc, null, authToken);
                        if (!response.IsSuccessStatusCode)
                        {
                            Instance.AppDetails.DismissLoading();
                            // 401 gets a credentials alert, 403 means a team is already playing a
                            // game from this matchup, and any other status gets a generic busy
                            // message.
                            switch (response.StatusCode)
                            {
                                case HttpStatusCode.Unauthorized:
                                    Instance.AppDetails.ShowAlert("Unauthorized", "Invalid UserId or Password");
                                    break;
                                case HttpStatusCode.Forbidden:
                                    Instance.AppDetails.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.");
                                    break;
                                default:
                                    Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
                                    break;
                            }
                        }
                        else
                        {
                            Instance.AppDetails.DismissLoading();
                            Instance.AppDetails.NetworkActivityIndicatorVisible = false;
                            dismissModalController = true;
                        }
                    }
                    catch (MobileServiceInvalidOperationException msex)
                    {
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(msex, urlParamsLoc));
                        Instance.AppDetails.DismissLoading();
                        if (!msex.Response.IsSuccessStatusCode)
                        {
                            switch (msex.Response.StatusCode)
                            {
                                case HttpStatusCode.Unauthorized:
                                    Instance.AppDetails.ShowAlert("Unauthorized", "Invalid UserId or Password");
                                    break;
                                case HttpStatusCode.Forbidden:
                                    Instance.AppDetails.ShowAlert("Error", "We are unable to save the score. One of the teams is already playing in a game resulting from this matchup.");
                                    break;
                                default:
                                    Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
                                    break;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // Any other exception is only reported; no alert is shown and the method
                        // returns false.
                        Instance.AppDetails.DismissLoading();
                        Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, urlParamsLoc));
                    }
                    Instance.AppDetails.NetworkActivityIndicatorVisible = false;
                }
                return dismissModalController;
            }

						/// <summary>
						/// Delivers exactly one DocDbTournament through attach. It uses the cached
						/// row when the device is offline or the row is fresh, and the remote copy
						/// when nothing is cached, the row is stale or the local read fails.
						/// </summary>
						public async Task GetNetCheckInData(Tournament tournament, Action<DataEventArgs<DocDbTournament>> attach)
            {
                var strTournamentId = tournament.Id.ToString();
                // When no device store id is set, "d" is sent as an empty string rather than null.
                var urlParams = new Dictionary<string, string>
                        {
                            { "id", strTournamentId },
                            { "d", string.IsNullOrEmpty(Instance.AppDetails.DeviceStoreId) ? "" : Instance.AppDetails.DeviceStoreId }
                        };

                DocDbTournament remoteTournament = null;
                try
                {
                    // Looks up the cached tournament by its id as a string, because the local
                    // row's Id is compared with the converted Tournament.Id.
                    var localData = await Instance.Connection.Table<DocDbTournament>().Where(
                                (i) => i.Id == strTournamentId).FirstOrDefaultAsync();
                    if (localData == null)
                    {
                        remoteTournament = await LoadTournamentInfoDocDbAsync(tournament, urlParams);
                        attach(new DataEventArgs<DocDbTournament> { data = remoteTournament });
                    }
                    else//get local first, but then grab from remote
                    {
                        if (Instance.AppDetails.IsNetworkAvailable)
                        {
                            // If DataReceivedRefreshMinutes were 30, a row received 45 minutes ago
                            // is reloaded and one received 10 minutes ago is used as is. The
                            // reload passes false for the extra argument that the other remote
                            // calls leave at its default.
                            if (localData.ReceivedDate < DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes))
                            {
                                remoteTournament = await LoadTournamentInfoDocDbAsync(tournament, urlParams, false);
                                attach(new DataEventArgs<DocDbTournament> { data = remoteTournament });
                            }
                            else
                            {
                                attach(new DataEventArgs<DocDbTournament> { data = localData });
                            }
                        }
                        else//just show local no matter the time as we have no newtork connection
                        {
                            // When offline, the cached row is shown however old it is.
                            attach(new DataEventArgs<DocDbTournament> { data = localData });
                        }
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // An InvalidOperationException from the local query goes straight to a remote
                    // load without being reported.
                    remoteTournament = await LoadTournamentInfoDocDbAsync(tournament, urlParams);
                    attach(new DataEventArgs<DocDbTournament> { data = remoteTournament });
                }
                catch (System.Exception ex)
                {
                    // Any other failure is reported first, then the data is loaded remotely.
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, urlParams));

                    remoteTournament = await LoadTournamentInfoDocDbAsync(tournament, urlParams);
                    attach(new DataEventArgs<DocDbTournament> { data = remoteTournament });
                }
            }

						/// <summary>
						/// Can call attach twice: once with the cached rows, then with a remote
						/// list if a refresh is forced or due. startDate and endDate are used only
						/// by the remote loads.
						/// </summary>
						public async Task GetLatestTournamentDocuments(string tournamentId, DateTime startDate, DateTime endDate, Action<DataEventArgs<List<TournamentDocument>>> attach, bool pulled)
            {
                // Unlike the check-in request, the device store id is passed as is, even when
                // empty.
                var urlParams = new Dictionary<string, string>
                        {
                            { "id", tournamentId },
                            { "d", Instance.AppDetails.DeviceStoreId}
                        };

                List<TournamentDocument> documents = null;
                try
                {
                    documents = await Instance.Connection.Table<TournamentDocument>().Where(w => w.TournamentId == tournamentId).ToListAsync();
                    if (documents == null || documents.Count == 0)
                    {
                        // With nothing cached, only the remote list is delivered, in a single
                        // attach call.
                        documents = await LoadTournamentDocumentsDocDbAsync(startDate, endDate, urlParams);
                        attach(new DataEventArgs<List<TournamentDocument>> { data = documents });
                    }
                    else
                    {
                        // Cached rows are delivered first so the caller can show them at once; a
                        // refresh may follow and replace them.
                        attach(new DataEventArgs<List<TournamentDocument>> { data = documents });
                        // pulled forces a refresh. Otherwise the oldest ReceivedDate decides, so a
                        // single stale document reloads the whole list. Network availability is
                        // not checked here.
                        if (pulled || documents.Min(s => s.ReceivedDate) < DateTime.UtcNow.AddMinutes(-DataReceivedRefreshMinutes))
                        {
                            documents = await LoadTournamentDocumentsDocDbAsync(startDate, endDate, urlParams, false);
                            attach(new DataEventArgs<List<TournamentDocument>> { data = documents });
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, urlParams));
                    // If the failure happened during the refresh, the cached list has already been
                    // delivered, and this remote list replaces it.
                    documents = await LoadTournamentDocumentsDocDbAsync(startDate, endDate, urlParams);
                    attach(new DataEventArgs<List<TournamentDocument>> { data = documents });
                }
            }
        }
    }
}
