/*
 * Loads tournament information, documents, groups, venues, scores, alerts and device settings from
 * the server, and registers the device and its alert settings. Most public Load*DataAsync methods
 * check their input and the network, build a parameter dictionary keyed "id", call a private
 * *DocDbAsync helper that reaches Instance.DocDb, and pass the result to an optional attach
 * callback wrapped in DataEventArgs. When offline, they pass DataEventArgs built without an item
 * instead. The helpers raise the network activity indicator around the request. Only while their
 * showLoading or showAlert flag stays true do they also show and dismiss a loading view and alert
 * on a null result. The remaining methods call Instance.Api directly, return or store what they
 * get, and report failures through Instance.OnErrorOccurred.
 */
using PELTAFEN.Service.EventArgs;
using PELTAFEN.Shared.DataObjects;
using Microsoft.WindowsAzure.MobileServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using SQLite;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using PELTAFEN.Service.Interfaces;

namespace PELTAFEN.Service
{
	public partial class Manager
	{
		private partial class DataManager : IDataManager
		{
		}

		private partial class LogicManager : ILogicManager
		{
			private const int DataReceivedRefreshMinutes = 10;
			private const int ScoresReceivedRefreshMinutes = 2;

			/// <summary>
			/// The owning Manager, set once by the constructor. Every method reaches network state,
			/// UI helpers, the DocDb and Api clients and the error event through it.
			/// </summary>
			private Manager Instance { get; set; }

			public LogicManager(Manager instance)
			{
				Instance = instance;
			}

			/// <summary>
			/// Fetches one tournament by id within its start and end dates and passes it to attach.
			/// A null tournament returns without a callback, and offline attach gets args with no
			/// item. Online, a null server result shows the busy alert and attach is not called at
			/// all.
			/// </summary>
			public async Task LoadTournamentInfoDataAsync(Tournament tournament, Action<DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.Tournament>> attach)
			{
				if (tournament != null)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Instance.AppDetails.NetworkActivityIndicatorVisible = true;

						Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
						tourneyParams.Add("id", tournament.Id.ToString());

						// This call has no try/catch, so any exception it throws reaches the
						// caller through the awaited task.
						PELTAFEN.Shared.DataObjects.DocDb.Tournament item = await Instance.DocDb.GetTournamentAsync(tourneyParams, tournament.StartDate, tournament.EndDate);

						// Both are reset before the null check, so the indicator is cleared
						// whether or not the fetch produced a tournament.
						Instance.AppDetails.DismissLoading();
						Instance.AppDetails.NetworkActivityIndicatorVisible = false;

						if (item == null)
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
						else
						{
							PELTAFEN.Shared.DataObjects.DocDb.Tournament initTourney = null;

							// The synchronous local database read runs as a separate task and is
							// awaited before the callback is built.
							await Task.Factory.StartNew(() =>
							{
								initTourney = Instance.DbManager.GetTournament(tournament.Id);
							});

							// A tournament missing from the local database becomes an empty
							// instance; the args below still carry the server item.
							if (initTourney == null)
							{
								initTourney = new PELTAFEN.Shared.DataObjects.DocDb.Tournament();
							}

							DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.Tournament> args = new DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.Tournament>(item);

							if (attach != null)
							{
								attach(args);
							}
						}
					}
					else
					{
						// Offline, subscribers receive args created without an item and must
						// handle that case.
						DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.Tournament> args = new DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.Tournament>();

						if (attach != null)
						{
							attach(args);
						}
					}
				}
			}
			/// <summary>
			/// Returns the server copy of the tournament, or null when the tournament is null, the
			/// device is offline or the server returns nothing. This helper shows the loading view
			/// whatever showLoading says; the flag only decides whether a null result raises the
			/// busy alert.
			/// </summary>
			private async Task<PELTAFEN.Shared.DataObjects.DocDb.Tournament> LoadTournamentInfoDocDbAsync(Tournament tournament, Dictionary<string, string> tourneyParams, bool showLoading = true)
			{
				PELTAFEN.Shared.DataObjects.DocDb.Tournament ret = null;

				if (tournament != null)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Instance.AppDetails.NetworkActivityIndicatorVisible = true;
						try
						{
							Instance.AppDetails.ShowLoading();
						}
						catch (Exception ex)
						{
							// If the loading view cannot be shown, the busy alert is suppressed as
							// well and the failure is reported with the request parameters instead
							// of stopping the load.
							showLoading = false;

							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
						}

						ret = await Instance.DocDb.GetTournamentAsync(tourneyParams, tournament.StartDate, tournament.EndDate);

						// DismissLoading runs unconditionally here, matching the unconditional
						// ShowLoading above.
						Instance.AppDetails.DismissLoading();
						Instance.AppDetails.NetworkActivityIndicatorVisible = false;

						if (ret == null)
						{
							if (showLoading == true)
							{
								Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
							}
						}
					}
				}

				return ret;
			}

			/// <summary>
			/// Fetches alert messages for the tournament from the RTAlertMessages endpoint and
			/// returns null when offline or on any failure. tournament.Id is read before the try
			/// block, so the tournament must not be null.
			/// </summary>
			public async Task<List<TournamentAlert>> LoadTournamentAlertsAsync(Tournament tournament)
			{
				List<TournamentAlert> ret = null;

				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Dictionary<string, string> reqParams = new Dictionary<string, string>();
					reqParams.Add("id", tournament.Id.ToString());
					try
					{
						ret = await Instance.Api.GetApiAsync<List<TournamentAlert>>("RTAlertMessages", reqParams);
					}
					catch (MobileServiceInvalidOperationException ex)
					{
						// Service errors and other exceptions are reported with the request
						// parameters, while a cancelled request is ignored without a report; in
						// every failure case ret stays null.
						Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
					}
					catch (TaskCanceledException ex)
					{

					}
					catch (Exception ex)
					{
						Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
					}
				}

				return ret;
			}

			#region Documents

			/// <summary>
			/// Loads the tournament's documents between startDate and endDate and passes them to
			/// attach. Unlike the tournament-info load, attach is called even when the fetch yields
			/// null, so the callback sees a null list on failure.
			/// </summary>
			public async Task LoadTournamentDocumentsDataAsync(string tournamentId, DateTime startDate, DateTime endDate, Action<DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument>>> attach, bool pulled = false)
			{
				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
					tourneyParams.Add("id", tournamentId);

					// With the flag false, only the network indicator appears: there is no loading
					// view and no busy alert, and the callback's null list is the only sign of
					// failure.
					List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument> list = await LoadTournamentDocumentsDocDbAsync(startDate, endDate, tourneyParams, false);

					DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument>>(list);

					if (attach != null)
					{
						attach(args);
					}
				}
				else
				{
					DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument>>();

					if (attach != null)
					{
						attach(args);
					}
				}
			}
			/// <summary>
			/// This is the common shape of the DocDb helpers below: set the indicator, optionally
			/// show the loading view, fetch, clear both, and alert on a null result while the flag
			/// is still true. A ShowLoading failure clears the flag, so that view is neither
			/// dismissed nor followed by an alert.
			/// </summary>
			private async Task<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument>> LoadTournamentDocumentsDocDbAsync(DateTime startDate, DateTime endDate, Dictionary<string, string> tourneyParams, bool showLoading = true)
			{
				List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument> ret = null;

				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = true;

					if (showLoading == true)
					{
						try
						{
							Instance.AppDetails.ShowLoading();
						}
						catch (Exception ex)
						{
							showLoading = false;

							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
						}
					}

					List<PELTAFEN.Shared.DataObjects.DocDb.TournamentDocument> list = await Instance.DocDb.GetTournamentDocumentsAsync(tourneyParams, startDate, endDate);

					// Dismissal depends on the same flag that guarded ShowLoading, so a view that
					// failed to appear is never dismissed.
					if (showLoading == true)
					{
						Instance.AppDetails.DismissLoading();
					}

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;

					if (list == null)
					{
						if (showLoading == true)
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
					}
					else
					{
						ret = list;
					}
				}

				return ret;
			}

			#endregion

			/// <summary>
			/// Fetches this device's settings for the tournament from DeviceTournaments and passes
			/// them to attach. No callback happens when the tournament is null, the device is
			/// offline or the request fails.
			/// </summary>
			public async Task LoadTournamentSettingsAsync(Tournament tournament, Action<DataEventArgs<MobileDeviceTournament>> attach)
			{
				if (tournament != null)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Dictionary<string, string> mdReqParams = new Dictionary<string, string>();
						mdReqParams.Add("id", tournament.Id.ToString());

						try
						{
							// With a default token, the request cannot be cancelled from this
							// method; a TaskCanceledException raised inside the call still reaches
							// the catch below.
							MobileDeviceTournament settings = await Instance.Api.GetApiAsync<MobileDeviceTournament>("DeviceTournaments", mdReqParams, cancellationToken: default(CancellationToken));

							// attach runs inside the try, so an exception thrown by the callback
							// is caught below and reported as a load error with these parameters.
							DataEventArgs<MobileDeviceTournament> args = new DataEventArgs<MobileDeviceTournament>(settings);

							if (attach != null)
							{
								attach(args);
							}
						}
						catch (MobileServiceInvalidOperationException ex)
						{
							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, mdReqParams));
						}
						catch (TaskCanceledException ex)
						{
							// Swallow - If the request timeouts, the current app will crash. Ignore this the next time device is opened it will sync the alert settings.
						}
						catch (Exception ex)
						{
							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, mdReqParams));
						}
					}
				}
			}

			#region Sections

			/// <summary>
			/// This overload takes a full tournament, casts it to Tournament and reuses that
			/// overload, so the id and date range come from the Tournament view of the object.
			/// </summary>
			public async Task LoadTournamentGroupsDataAsync(PELTAFEN.Shared.DataObjects.TournamentFull tournament, Action<DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>> attach, bool pulled = false)
			{
				await LoadTournamentGroupsDataAsync((Tournament)tournament, attach, pulled);
			}

			/// <summary>
			/// Loads the tournament's groups and passes them to attach. A null tournament skips the
			/// callback, offline gives args with no item, and a failed fetch passes a null list.
			/// </summary>
			public async Task LoadTournamentGroupsDataAsync(Tournament tournament, Action<DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>> attach, bool pulled = false)
			{
				if (tournament != null)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
						tourneyParams.Add("id", tournament.Id.ToString());

						List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> list = await LoadTournamentGroupsDocDbAsync(tournament, tourneyParams, false);

						DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>(list);

						if (attach != null)
						{
							attach(args);
						}
					}
					else
					{
						DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>();

						if (attach != null)
						{
							attach(args);
						}
					}
				}
			}


			/// <summary>
			/// Groups helper for Tournament; its twin below takes the DocDb tournament and differs
			/// only in where StartDate and EndDate come from. The callers in this class pass false,
			/// so only the network indicator shows.
			/// </summary>
			private async Task<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>> LoadTournamentGroupsDocDbAsync(Tournament tournament, Dictionary<string, string> tourneyParams, bool showAlert)
			{
				List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> ret = null;

				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = true;

					if (showAlert == true)
					{
						try
						{
							Instance.AppDetails.ShowLoading();
						}
						catch (Exception ex)
						{
							showAlert = false;

							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
						}
					}

					ret = await Instance.DocDb.GetTournamentGroupsAsync(tourneyParams, tournament.StartDate, tournament.EndDate);

					if (showAlert == true)
					{
						Instance.AppDetails.DismissLoading();
					}

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;

					if (ret == null)
					{
						if (showAlert == true)
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
					}
				}

				return ret;
			}



			/// <summary>
			/// Same flow as the Tournament overload, for a tournament already in DocDb form; it
			/// resolves to the DocDb helper overload.
			/// </summary>
			public async Task LoadTournamentGroupsDataAsync(PELTAFEN.Shared.DataObjects.DocDb.Tournament tournament, Action<DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>> attach, bool pulled = false)
			{
				if (tournament != null)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
						tourneyParams.Add("id", tournament.Id.ToString());

						List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> list = await LoadTournamentGroupsDocDbAsync(tournament, tourneyParams, false);

						DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>(list);

						if (attach != null)
						{
							attach(args);
						}
					}
					else
					{
						DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>>();

						if (attach != null)
						{
							attach(args);
						}
					}
				}
			}


			/// <summary>
			/// Reads the date range from the DocDb tournament; otherwise it follows the helper
			/// above step for step.
			/// </summary>
			private async Task<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>> LoadTournamentGroupsDocDbAsync(PELTAFEN.Shared.DataObjects.DocDb.Tournament tournament, Dictionary<string, string> tourneyParams, bool showAlert)
			{
				List<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> ret = null;

				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = true;

					if (showAlert == true)
					{
						try
						{
							Instance.AppDetails.ShowLoading();
						}
						catch (Exception ex)
						{
							showAlert = false;

							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
						}
					}

					ret = await Instance.DocDb.GetTournamentGroupsAsync(tourneyParams, tournament.StartDate, tournament.EndDate);

					if (showAlert == true)
					{
						Instance.AppDetails.DismissLoading();
					}

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;

					if (ret == null)
					{
						if (showAlert == true)
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
					}

				}

				return ret;
			}

			#endregion

			#region Venues

			/// <summary>
			/// Loads venue locations by tournament id. Guid.Empty takes the place of a null check,
			/// and no date range is involved because the realtime call takes only the id and
			/// parameters.
			/// </summary>
			public async Task LoadTournamentVenueLocationsDataAsync(Guid tournamentId, Action<DataEventArgs<List<TournamentVenueLocations>>> attach, bool pulled = false)
			{
				if (tournamentId != Guid.Empty)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
						tourneyParams.Add("id", tournamentId.ToString());

						List<TournamentVenueLocations> venues = await LoadTournamentVenueLocationsDocDbAsync(tournamentId, tourneyParams, false);

						DataEventArgs<List<TournamentVenueLocations>> args = new DataEventArgs<List<TournamentVenueLocations>>(venues);

						if (attach != null)
						{
							attach(args);
						}
					}
					else
					{
						DataEventArgs<List<TournamentVenueLocations>> args = new DataEventArgs<List<TournamentVenueLocations>>();

						if (attach != null)
						{
							attach(args);
						}
					}
				}
			}
			private async Task<List<TournamentVenueLocations>> LoadTournamentVenueLocationsDocDbAsync(Guid tournamentId, Dictionary<string, string> tourneyParams, bool showAlert)
			{
				List<TournamentVenueLocations> venues = null;

				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = true;

					if (showAlert == true)
					{
						try
						{
							Instance.AppDetails.ShowLoading();
						}
						catch (Exception ex)
						{
							showAlert = false;

							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
						}
					}

					// The id is passed twice: as the Guid argument and inside tourneyParams under
					// "id".
					List<TournamentVenueLocations> list = await Instance.DocDb.GetRealtimeTournamentVenueLocationsAsync(tournamentId, tourneyParams);

					if (showAlert == true)
					{
						Instance.AppDetails.DismissLoading();
					}

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;

					if (list == null)
					{
						if (showAlert == true)
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
					}
					else
					{
						venues = list;
					}
				}

				return venues;
			}

			/// <summary>
			/// Loads the tournament's venues for its date range and passes them to attach, with the
			/// same null, offline and failure behaviour as the group loads.
			/// </summary>
			public async Task LoadTournamentVenuesDataAsync(PELTAFEN.Shared.DataObjects.DocDb.Tournament tournament, Action<DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue>>> attach, bool pulled = false)
			{
				if (tournament != null)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
						tourneyParams.Add("id", tournament.Id.ToString());

						List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue> venues = await LoadTournamentVenuesDocDbAsync(tournament, tourneyParams, false);

						DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue>>(venues);

						if (attach != null)
						{
							attach(args);
						}
					}
					else
					{
						DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue>>();

						if (attach != null)
						{
							attach(args);
						}
					}
				}
			}
			private async Task<List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue>> LoadTournamentVenuesDocDbAsync(PELTAFEN.Shared.DataObjects.DocDb.Tournament tournament, Dictionary<string, string> tourneyParams, bool showAlert)
			{
				List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue> venues = null;

				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = true;

					if (showAlert == true)
					{
						try
						{
							Instance.AppDetails.ShowLoading();
						}
						catch (Exception ex)
						{
							showAlert = false;

							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
						}
					}

					List<PELTAFEN.Shared.DataObjects.DocDb.TournamentVenue> list = await Instance.DocDb.GetTournamentVenuesAsync(tourneyParams, tournament.StartDate, tournament.EndDate);

					if (showAlert == true)
					{
						Instance.AppDetails.DismissLoading();
					}

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;

					if (list == null)
					{
						if (showAlert == true)
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
					}
					else
					{
						venues = list;
					}
				}

				return venues;
			}
			#endregion

			#region Sections

			/// <summary>
			/// Reloads a single group. The caller supplies the tournament date range because the
			/// group carries only its TournamentId. realtime chooses the realtime DocDb call over
			/// the date-bounded one.
			/// </summary>
			public async Task LoadTournamentGroupDataAsync(DateTime tournamentStart, DateTime tournamentEnd, PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup group, Action<DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>> attach, bool pulled, bool realtime)
			{
				if (group != null)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
						tourneyParams.Add("id", group.Id.ToString());
						// The group lookup sends both ids: "id" for the group and "t" for its
						// tournament.
						tourneyParams.Add("t", group.TournamentId);

						PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup loadedGroup = await LoadTournamentGroupDocDbAsync(tournamentStart, tournamentEnd, tourneyParams, false, realtime);

						DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> args = new DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>(loadedGroup);

						if (attach != null)
						{
							attach(args);
						}
					}
					else
					{
						DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> args = new DataEventArgs<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup>();

						if (attach != null)
						{
							attach(args);
						}
					}
				}
			}
			private async Task<PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup> LoadTournamentGroupDocDbAsync(DateTime tournamentStart, DateTime tournamentEnd, Dictionary<string, string> tourneyParams, bool showLoading, bool realtime)
			{
				PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup ret = null;

				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = true;

					if (showLoading == true)
					{
						try
						{
							Instance.AppDetails.ShowLoading();
						}
						catch (Exception ex)
						{
							showLoading = false;

							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
						}
					}

					PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup item = null;

					// Realtime reads use only the parameters; the stored read is bounded by
					// tournamentStart and tournamentEnd.
					if (realtime == true)
					{
						item = await Instance.DocDb.GetRealtimeTournamentGroupAsync(tourneyParams);
					}
					else
					{
						item = await Instance.DocDb.GetTournamentGroupAsync(tourneyParams, tournamentStart, tournamentEnd);
					}

					if (showLoading == true)
					{
						Instance.AppDetails.DismissLoading();
					}

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;

					if (item == null)
					{
						if (showLoading == true)
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
					}
					else
					{
						ret = item;
					}
				}

				return ret;
			}

			
			#endregion

			#region TournamentScores

			
			/// <summary>
			/// Loads the matchups for a group and passes them to attach. Only group is null-checked
			/// and supplies the "id" parameter. tournament provides the date range inside the
			/// helper, so it must be non-null whenever the device is online.
			/// </summary>
			public async Task LoadTournamentScoresDataAsync(PELTAFEN.Shared.DataObjects.DocDb.Tournament tournament, PELTAFEN.Shared.DataObjects.DocDb.TournamentGroup group, PELTAFEN.Shared.DataObjects.DocDb.TournamentSection section, PELTAFEN.Shared.DataObjects.DocDb.TournamentGroupTeam groupTeam, Action<DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.Matchup>>> attach, bool pulled = false)
			{
				if (group != null)
				{
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						// The indicator is raised here and again in the helper, which clears it
						// after the fetch.
						Instance.AppDetails.NetworkActivityIndicatorVisible = true;

						Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
						tourneyParams.Add("id", group.Id.ToString());

						List<PELTAFEN.Shared.DataObjects.DocDb.Matchup> list = await LoadTournamentScoresDocDbAsync(tournament, tourneyParams, false);



						DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.Matchup>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.Matchup>>(list);

						if (attach != null)
						{
							attach(args);
						}
					}
					else
					{
						DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.Matchup>> args = new DataEventArgs<List<PELTAFEN.Shared.DataObjects.DocDb.Matchup>>();

						if (attach != null)
						{
							attach(args);
						}
					}
				}
			}

			
			private async Task<List<PELTAFEN.Shared.DataObjects.DocDb.Matchup>> LoadTournamentScoresDocDbAsync(PELTAFEN.Shared.DataObjects.DocDb.Tournament tournament, Dictionary<string, string> tourneyParams, bool showAlert)
			{
				List<PELTAFEN.Shared.DataObjects.DocDb.Matchup> ret = null;

				if (Instance.AppDetails.IsNetworkAvailable)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = true;

					if (showAlert == true)
					{
						try
						{
							Instance.AppDetails.ShowLoading();
						}
						catch (Exception ex)
						{
							showAlert = false;

							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
						}
					}

					// The group id in tourneyParams is combined with the tournament's start and
					// end dates.
					List<PELTAFEN.Shared.DataObjects.DocDb.Matchup> list = await Instance.DocDb.GetMatchupsAsync(tourneyParams, tournament.StartDate, tournament.EndDate);

					if (showAlert == true)
					{
						Instance.AppDetails.DismissLoading();
					}

					

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;

					if (list == null)
					{
						if (showAlert == true)
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
					}
					else
					{
						ret = list;
					}
				}

				return ret;
			}

			#endregion

			/// <summary>
			/// Registers the device with the Device endpoint and stores the id the server returns.
			/// Every key is always sent: a blank store id goes as "0" and missing tokens as "". No
			/// network check is made first.
			/// </summary>
			public async Task RegisterDeviceAsync()
			{
				Dictionary<string, string> deviceParams = new Dictionary<string, string>();

				// if the device id is blank, set the device id to 0
				if (!string.IsNullOrEmpty(Instance.AppDetails.DeviceStoreId))
				{
					deviceParams.Add("i", Instance.AppDetails.DeviceStoreId);
				}
				else
				{
					deviceParams.Add("i", "0");
				}

				// The fixed value "scores" is sent under "a" on every registration.
				deviceParams.Add("a", "scores");

				DeviceInfo deviceInfo = Instance.AppDetails.DeviceInfo(true);
				deviceParams.Add("av", Instance.AppDetails.AppVersionNumber);
				deviceParams.Add("p", deviceInfo.Platform);
				deviceParams.Add("u", deviceInfo.UUID);
				deviceParams.Add("m", deviceInfo.Model);
				deviceParams.Add("v", deviceInfo.Version);
				deviceParams.Add("l", deviceInfo.Locale);
				deviceParams.Add("tz", deviceInfo.TimeZone);

				//if the Firebase token is not empty
				if (!string.IsNullOrEmpty(Instance.AppDetails.FirebaseToken))
				{
					deviceParams.Add("ft", Instance.AppDetails.FirebaseToken);
				}
				else
				{
					deviceParams.Add("ft", "");
				}

				// if the Push token is not empty
				if (!string.IsNullOrEmpty(Instance.AppDetails.PushDeviceToken))
				{
					deviceParams.Add("pt", Instance.AppDetails.PushDeviceToken);
				}
				else
				{
					deviceParams.Add("pt", "");
				}

				try
				{
					HttpResponseMessage resp = await Instance.Api.PostApiAsync("Device", deviceParams);

					// A non-success response leaves DeviceStoreId and LastRegistered unchanged and
					// raises no error event.
					if (resp.IsSuccessStatusCode == true)
					{
						// doing await instead of .Result so it doesn't lock the UI thread while it waits for last to be executed
						string storeId = await resp.Content.ReadAsStringAsync();
						// Every double quote is removed before storing; a body of "abc" including
						// its quote marks is stored as abc.
						Instance.AppDetails.DeviceStoreId = storeId.Replace("\"", "");
						// LastRegistered holds the UTC tick count as a decimal string rather than
						// a DateTime, so readers parse it back as a long.
						Instance.AppDetails.LastRegistered = DateTime.UtcNow.Ticks.ToString();
					}
				}
				catch (Exception ex)
				{
					Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, deviceParams));
				}
			}

			/// <summary>
			/// This fire-and-forget wrapper runs the registration on the thread pool and discards
			/// the task, so the caller cannot await it or see when it finishes. Failures of the
			/// post are still reported by RegisterDeviceAsync's catch.
			/// </summary>
			public void RegisterDevice()
			{
				Task.Run(() => RegisterDeviceAsync());
			}

			/// <summary>
			/// Stamps the settings with the current UTC time and saves them locally first, then
			/// posts them to DeviceTournaments when online. The local save happens even when
			/// offline or when the post later fails.
			/// </summary>
			public async Task BindAlertSettingsAsync(MobileDeviceTournament settings)
			{
				if (settings != null)
				{
					settings.ModifiedDate = DateTime.UtcNow;
					await Instance.Data.UpsertMobileDeviceTournament(settings);

					if (Instance.AppDetails.IsNetworkAvailable)
					{
						Dictionary<string, string> mdParams = new Dictionary<string, string>();
						mdParams.Add("tid", settings.TournamentId.ToString());
						// The flags go through bool.ToString, so the server receives "True" or
						// "False".
						mdParams.Add("aa", settings.AllowAdminPN.ToString());
						mdParams.Add("as", settings.AllowFavPN.ToString());
						mdParams.Add("ss", settings.AllowSilentPN.ToString());
						// A missing device store id is sent as an empty string.
						mdParams.Add("i", Instance.AppDetails.DeviceStoreId ?? "");

						try
						{
							HttpResponseMessage resp = await Instance.Api.PostApiAsync("DeviceTournaments", mdParams);
							// A non-success status becomes an HttpRequestException here, and the
							// general catch reports it like any other failure.
							resp.EnsureSuccessStatusCode();
						}
						catch (TaskCanceledException)
						{
							// Swallow - the settings are kept on the phone and sent again the next time they change.
						}
						catch (Exception ex)
						{
							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, mdParams));
						}
					}
				}
			}

			/// <summary>
			/// Fetches the sections of a group from the Sections endpoint, tagged with the device
			/// UUID, and returns them or null on any failure. There is no network check. The
			/// loading view is shown first and dismissed on every path through the request's try
			/// block.
			/// </summary>
			public async Task<List<PELTAFEN.Shared.DataObjects.TournamentSection>> LoadTournamentSectionsApiAsync(string groupId)
			{
				List<PELTAFEN.Shared.DataObjects.TournamentSection> sections = null;

				try
				{
					// A failure to show the loading view is reported with the group id but does
					// not stop the request.
					Instance.AppDetails.ShowLoading("Loading...", true);
				}
				catch (Exception ex)
				{
					var reqParams = new Dictionary<string, string>();
					reqParams.Add("groupId", groupId);

					Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
				}

				Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
				DeviceInfo deviceInfo = Instance.AppDetails.DeviceInfo(false);
				tourneyParams.Add("id", groupId);
				tourneyParams.Add("u", deviceInfo.UUID);

				try
				{
					sections = await Instance.Api.GetApiAsync<List<PELTAFEN.Shared.DataObjects.TournamentSection>>("Sections", tourneyParams, cancellationToken: default(CancellationToken));

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;
					Instance.AppDetails.DismissLoading();

				}
				catch (MobileServiceInvalidOperationException ex)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = false;
					Instance.AppDetails.DismissLoading();

					Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));

					// A 401 response is shown as a login error; any other unsuccessful status gets
					// the generic busy alert.
					if (!ex.Response.IsSuccessStatusCode)
					{
						if (ex.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
						{
							Instance.AppDetails.ShowAlert("Unauthorized", "Invalid UserId or Password");
						}
						else
						{
							Instance.AppDetails.ShowAlert("Error", "The server is busy, please try again.");
						}
					}

				}
				catch (TaskCanceledException ex)
				{
					// A cancelled request only clears the UI, with no report or alert, and
					// sections stays null.
					Instance.AppDetails.NetworkActivityIndicatorVisible = false;
					Instance.AppDetails.DismissLoading();
				}
				catch (Exception ex)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = false;
					Instance.AppDetails.DismissLoading();

					Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
				}

				return sections;
			}

			/// <summary>
			/// Fetches a tournament's groups from the Groups endpoint and returns null on failure.
			/// Unlike the sections load, service errors are only reported and never shown to the
			/// user, and cancellations are dropped silently.
			/// </summary>
			public async Task<List<PELTAFEN.Shared.DataObjects.TournamentGroup>> LoadTournamentGroupsApiAsync(string tournamentId)
			{
				try
				{
					Instance.AppDetails.ShowLoading("Loading...");
				}
				catch (Exception ex)
				{
					var reqParams = new Dictionary<string, string>();
					reqParams.Add("tourneyId", tournamentId);

					Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
				}

				// The indicator is raised only after the loading view, and each exit path of the
				// request below clears both.
				Instance.AppDetails.NetworkActivityIndicatorVisible = true;

				List<PELTAFEN.Shared.DataObjects.TournamentGroup> groups = null;

				Dictionary<string, string> tourneyParams = new Dictionary<string, string>();
				tourneyParams.Add("id", tournamentId);

				try
				{
					// The request is not cancellable from here; a failure leaves groups null.
					groups = await Instance.Api.GetApiAsync<List<PELTAFEN.Shared.DataObjects.TournamentGroup>>("Groups", tourneyParams, cancellationToken: default(CancellationToken));

					Instance.AppDetails.NetworkActivityIndicatorVisible = false;
					Instance.AppDetails.DismissLoading();
				}
				catch (TaskCanceledException ex)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = false;
					Instance.AppDetails.DismissLoading();
				}
				catch (Exception ex)
				{
					Instance.AppDetails.NetworkActivityIndicatorVisible = false;
					Instance.AppDetails.DismissLoading();

					Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, tourneyParams));
				}

				return groups;
			}
		}

		
	}
}
