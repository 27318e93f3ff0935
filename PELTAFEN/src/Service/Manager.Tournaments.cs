/*
 * Loads a device's per-tournament notification settings from the local SQLite store and refreshes
 * them from the web API. A fetch happens when no local row exists or the stored copy is over ten
 * minutes old. It also loads a tournament's bracket groups with their teams and sections from the
 * API. Both methods pass results to the caller's attach callback as DataEventArgs with
 * IsTableRefresh set.
 */
using Microsoft.WindowsAzure.MobileServices;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using PELTAFEN.Shared.DataObjects;
using System.Linq;
using SQLite;

namespace PELTAFEN.Service
{
	public partial class Manager
	{
		partial class LogicManager : ILogicManager
		{
			public async Task GetDeviceTournamentSettingsAsync(Tournament tournament, Action<EventArgs.DataEventArgs<MobileDeviceTournament>> attach)
			{
				// checkNow stays true unless a local row is found, so a missing or unreadable row
				// forces a web fetch. addToLocalSet becomes true only when a default row is
				// inserted, and is passed on as BoolOption.
				var checkNow = true;
				var addToLocalSet = false;
				MobileDeviceTournament record = new MobileDeviceTournament();
				try
				{
					record = await Instance.Connection.Table<MobileDeviceTournament>().Where(w => w.TournamentId == tournament.Id)
						.FirstOrDefaultAsync();
					if (record != null)
					{
						// A row modified at 12:00 is reused alone at 12:05 but refetched at 12:11;
						// the cached row is delivered to attach right away in both cases.
						checkNow = record.ModifiedDate.AddMinutes(10) < DateTime.Now;
						attach(new Service.EventArgs.DataEventArgs<Shared.DataObjects.MobileDeviceTournament>
						{
							data = record,
							IsTableRefresh = true,
							BoolOption = addToLocalSet
						});
					}
					else if (Instance.AppDetails.IsNetworkAvailable)
					{
						// With no row and the network up, a default row is stored with silent
						// pushes on and admin and favourite pushes off. Attach is not called here,
						// so the caller hears only after the web call.
						record = new Shared.DataObjects.MobileDeviceTournament();
						addToLocalSet = true;
						record.TournamentId = tournament.Id;
						record.AllowAdminPN = false;
						record.AllowFavPN = false;
						record.AllowSilentPN = true;
						record.ModifiedDate = DateTime.Now;

						await Instance.Connection.InsertAsync(record);
					}
				}
				catch
				{
					// Repeats the default-row insertion when the local query throws.
					if (Instance.AppDetails.IsNetworkAvailable)
					{
						record = new Shared.DataObjects.MobileDeviceTournament();
						addToLocalSet = true;
						record.TournamentId = tournament.Id;
						record.AllowAdminPN = false;
						record.AllowFavPN = false;
						record.AllowSilentPN = true;
						record.ModifiedDate = DateTime.Now;

						await Instance.Connection.InsertAsync(record);
					}
				}

				if (checkNow)
				{
					// Offline, the method returns here; if no local row existed, attach is never
					// called.
					if (!Instance.AppDetails.IsNetworkAvailable)
						return;

					var reqParams = new Dictionary<string, string>();
					reqParams.Add("t", tournament.Id.ToString());
					#region Call to web
					try
					{
						var deviceStoreId = Instance.AppDetails.DeviceStoreId;
						reqParams.Add("i", String.IsNullOrEmpty(deviceStoreId) ? "" : deviceStoreId);
						var netSettings = await Instance.Api.GetApiAsync<Shared.DataObjects.MobileDeviceTournament>("DeviceTournamentSettings", reqParams);

						record.AllowFavPN = netSettings.AllowFavPN;
						record.AllowAdminPN = netSettings.AllowAdminPN;
						record.AllowSilentPN = netSettings.AllowSilentPN;
						record.ModifiedDate = netSettings.ModifiedDate;
						record.TournamentId = netSettings.TournamentId;

						// The lookup uses the server's TournamentId, and an existing row is
						// updated rather than inserted again, keeping one row per tournament.
						var localResult = await Instance.Connection.Table<Shared.DataObjects.MobileDeviceTournament>()
							.Where(w => w.TournamentId == netSettings.TournamentId).FirstOrDefaultAsync();

						if (localResult == null)
							await Instance.Connection.InsertAsync(record);
						else
						{
							localResult.AllowFavPN = netSettings.AllowFavPN;
							localResult.AllowAdminPN = netSettings.AllowAdminPN;
							localResult.AllowSilentPN = netSettings.AllowSilentPN;
							localResult.ModifiedDate = netSettings.ModifiedDate;
							localResult.TournamentId = netSettings.TournamentId;

							await Instance.Connection.UpdateAsync(localResult);
						}

						// call attachment
						attach(new Service.EventArgs.DataEventArgs<Shared.DataObjects.MobileDeviceTournament>
						{
							data = record,
							IsTableRefresh = true,
							BoolOption = addToLocalSet
						});
					}
					catch (Microsoft.WindowsAzure.MobileServices.MobileServiceInvalidOperationException ex)
					{
						// NotFound means the server holds no settings, so the local or default
						// record is delivered unchanged. Other API errors go to OnErrorOccurred,
						// and cancellations are dropped without a callback.
						if (ex.Response.StatusCode == System.Net.HttpStatusCode.NotFound)
						{
							attach(new Service.EventArgs.DataEventArgs<Shared.DataObjects.MobileDeviceTournament>
							{
								data = record,
								IsTableRefresh = true,
								BoolOption = addToLocalSet

							});
						}
						else
						{
							Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
						}
					}
					catch (TaskCanceledException)
					{
					}
					catch (Exception ex)
					{
						Instance.OnErrorOccurred(this, new ErrorEventArgs(ex, reqParams));
					}
					#endregion
				}
			}

			public async Task RefreshTournamentDataAsync(TournamentFull tournament, Action<EventArgs.DataEventArgs<List<Shared.DataObjects.DocDb.TournamentGroup>>> attach, bool pulled = false)
			{
				// Groups come first. Each group then needs two sequential calls, one for its teams
				// and one for its sections, and attach runs once after all of them. Nothing here
				// catches API exceptions, so they reach the caller.
				List<Shared.DataObjects.DocDb.TournamentGroup> list = await Instance.Api.GetTournamentBracketsAsync(tournament.Id);

				foreach (var g in list)
				{
					g.GroupTeams = await Instance.Api.GetTournamentGroupTeamsAsync(tournament.Id, g.Id);
					g.GroupSections = await Instance.Api.GetTournamentSectionAsync(tournament.Id, g.Id);
				}

				attach(new Service.EventArgs.DataEventArgs<List<Shared.DataObjects.DocDb.TournamentGroup>>
				{
					data = list,
					IsTableRefresh = true,
					BoolOption = pulled
				});
			}
		}
	}	
}
