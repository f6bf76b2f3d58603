/*
 * Runs a full sync: it posts the device to the server's "sync/full" endpoint, stores the client,
 * user, permissions, settings and device data that come back, and then downloads resources in two
 * phases before requesting an incremental sync. A flag that is checked and set under a lock stops
 * a second Run from starting while one is in progress. Initialize has to succeed before any
 * download starts, and a revoked device ends the run at that point. Failures are handled by
 * exception type: stops are ignored, login failures request a relogin, a lost network is logged,
 * and unexpected errors emit a failed SyncEndedEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Client.Core.BusinessLayer;

using Microsoft.Extensions.Logging;

using Mobile.Common;
using Mobile.Common.Dbos;
using Mobile.Common.Enums;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Core.Clients;
using Mobile.Core.Data;
using Mobile.Core.Data.Dtos;
using Mobile.Core.Exceptions;
using Mobile.Core.Services;

namespace Mobile.Core.Sync
{
	public class FullSync : IFullSync
	{
		private readonly ILogger _logger;
		private readonly IEventBroker _eventBroker;
		private readonly IApimClient _apimClient;
		private readonly ISyncService _syncService;
		private readonly IAccountService _accountService;
		private readonly IDeviceService _deviceService;
		private readonly IUserService _userService;
		private readonly IUserSettingsService _userSettingsService;
		private readonly IAuthService _authService;

		/// <summary>
		/// Set only inside the lock in Run. It is cleared without the lock in three places: the
		/// finally block, just before the follow-up sync request, and Reset.
		/// </summary>
		private bool _isRunning = false;
		private readonly object _isRunningLock = new object();

		public FullSync(ILogger<FullSync> logger,
						IEventBroker eventBroker,
						IApimClient apimClient,
						ISyncService syncService,
						IAccountService accountService,
						IDeviceService deviceService,
						IUserService userService,
						IUserSettingsService userSettingsService,
						IAuthService authService)
		{
			_logger = logger;
			_apimClient = apimClient;
			_syncService = syncService;
			_accountService = accountService;
			_deviceService = deviceService;
			_userService = userService;
			_eventBroker = eventBroker;
			_userSettingsService = userSettingsService;
			_authService = authService;
		}

		public bool IsRunning
		{
			get
			{
				lock (_isRunningLock)
				{
					return _isRunning;
				}
			}
		}

		/// <summary>
		/// Clears the flag without taking the lock and without stopping a run already in progress,
		/// so the next Run call can start even while that one is still going.
		/// </summary>
		public void Reset()
		{
			_isRunning = false;
		}

		public async Task Run(CancellationToken cancellationToken = new CancellationToken())
		{
			await Run(null, cancellationToken);
		}

		public async Task Run(ExecuteSyncEvent? args, CancellationToken cancellationToken = new CancellationToken())
		{
			if (!_syncService.UseNewSync())
			{
				return;
			}

			// The check and the set happen in one lock, so of two concurrent callers only one gets
			// past this block.
			lock (_isRunningLock)
			{
				if (_isRunning)
				{
					return;
				}

				_isRunning = true;
			}

			try
			{
				_eventBroker.Emit<SyncStartedEvent>();
				// True only for a resume-from-background or periodic trigger. A null args, as
				// passed by the parameterless Run, gives false, and the run is then treated as a
				// login.
				var runWhileLoggedIn = args?.TriggeredBy is SyncTrigger.ResumedFromBackground or SyncTrigger.Periodically;

				if (await Initialize(runWhileLoggedIn, cancellationToken))
				{
					_eventBroker.UpdateSyncText(JargonManager.SYNC_GETTINGACCOUNTRESOURES);

					// A logged-in run always downloads the UI resources again. A login run does so
					// only until the sync service reports that enough has run to show the UI.
					if (runWhileLoggedIn || !_syncService.RanEnoughToDisplayUi())
					{
						await RunEnoughToDisplayUi(runWhileLoggedIn, cancellationToken);
					}

					await RunAfterOkToDisplayUi(runWhileLoggedIn, cancellationToken);

					// Cleared here, ahead of the finally block, so IsRunning already reads false
					// when the follow-up incremental sync request is emitted.
					_isRunning = false;

					_eventBroker.Emit<ExecuteSyncEvent>(new ExecuteSyncEvent
					                                    {
						                                    SyncType = ExecuteSyncType.Incremental,
						                                    TriggeredBy = SyncTrigger.FullSync,
						                                    ForceRunIfNotOnWifi = true
					                                    });
				}
			}
			catch (StoppingException)
			{
				// intentional, placed before network lost since it derives from it
			}
			catch (LoginSyncException e)
			{
				// LoginSyncException is raised by RunEnoughToDisplayUi, which wraps any download
				// failure other than a stop or a lost network.
				await _authService.RequestRelogin();
			}
			catch (NetworkLostException e)
			{
				_logger.LogDebug($"Full sync was interrupted - {e.Message}");
			}
			catch (SyncUnlikelyToBeCompletedException e)
			{
				_logger.LogWrappedError("Full sync unlikely to be completed", e);
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Full sync unhandled exception");
				// Only this catch emits SyncEndedEvent with a failure status; the other catches
				// end quietly or with a log entry.
				_eventBroker.Emit(new SyncEndedEvent(SyncStatusStates.SyncFail));
			}
			finally
			{
				_isRunning = false;
			}
		}

		private async Task<bool> Initialize(bool runWhileLoggedIn, CancellationToken cancellationToken = new CancellationToken())
		{
			var serverResponse = await CallSyncServer(runWhileLoggedIn, cancellationToken);

			// Revoked is nullable, and null counts as not revoked. Returning false makes Run skip
			// every download and the follow-up sync.
			if (serverResponse.Revoked == true)
			{
				_eventBroker.Emit<DeviceRevokedEvent>();

				return false;
			}

			if (runWhileLoggedIn)
			{
				// Marks a logged-in full sync as unfinished. RunAfterOkToDisplayUi clears the mark
				// only after both of its downloads have completed.
				_syncService.SetFullSyncPending(true);
			}

			await SaveSettings(serverResponse, runWhileLoggedIn);
			EmitSyncSettings();

			return true;
		}

		private void EmitSyncSettings()
		{
			// No event is emitted when no client has been saved.
			var client = _accountService.GetClient();

			if (client != null)
			{
				_eventBroker.Emit<SyncSettingsChangedEvent>(new SyncSettingsChangedEvent
				                                            {
					                                            SyncSeconds = client.SyncTimer
				                                            });
			}
		}

		private async Task RunEnoughToDisplayUi(bool runWhileLoggedIn, CancellationToken cancellationToken)
		{
			try
			{
				await _syncService.DownloadMinimalResources(MinimalResource.TemplateService, runWhileLoggedIn, cancellationToken);

				await _syncService.DownloadRecentResources(cancellationToken);

				// Set only when both downloads succeed. Any other failure above, apart from a
				// stop or lost network, is rethrown as LoginSyncException, and Run answers that
				// with a relogin request.
				_syncService.SetOkToShowUi(true);
			} catch (StoppingException)
			{
				throw;
			} catch (NetworkLostException)
			{
				throw;
			} catch (Exception e)
			{
				throw new LoginSyncException(e);
			}
		}

		private async Task RunAfterOkToDisplayUi(bool runWhileLoggedIn, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfStopping();

			// The two downloads run at the same time. If either one fails, WhenAll rethrows and
			// none of the flags below get set.
			await Task.WhenAll(new List<Task>
			                   {
				                   _syncService.DownloadMinimalResources(MinimalResource.AccountService, runWhileLoggedIn, cancellationToken),
				                   _syncService.DownloadMinimalResources(MinimalResource.DataSourceService, runWhileLoggedIn, cancellationToken)
			                   });

			if (runWhileLoggedIn)
			{
				_syncService.HandleNewFormsPendingFullSync();
				_syncService.DeletePending();
				_syncService.SetFullSyncPending(false);
			}

			_syncService.SetFullSyncCompleted(true);
		}

		private async Task<FullSyncResponseDto> CallSyncServer(bool runWhileLoggedIn, CancellationToken cancellationToken = new CancellationToken())
		{
			var device = _deviceService.GetDevice();
			// A run that is not logged in is reported to the server as a login.
			device.LoggingIn = !runWhileLoggedIn;
			var response = await _apimClient.Post<FullSyncResponseDto>("SyncService", "sync/full", device, cancellationToken);

			return response;
		}

		private async Task SaveSettings(FullSyncResponseDto data, bool runWhileLoggedIn)
		{
			var user = data.User.ToDbo();

			// Keys are matched case-insensitively. When nothing matches, FirstOrDefault returns a
			// default pair with a null Key, which the whitespace check catches. The matching
			// feature is removed before the client is saved.
			var useNewSync = data.Client.Features.FirstOrDefault(x => x.Key?.ToLower() == "newsync");
			if (!string.IsNullOrWhiteSpace(useNewSync.Key))
			{
				data.Client.Features.Remove(useNewSync.Key);
			}

			if (runWhileLoggedIn)
			{
				// On logged-in runs only, the data-source feature is also removed from what gets
				// saved.
				var useNewCommunicationServices = data.Client.Features.FirstOrDefault(x => x.Key?.ToLower() == "newdatasourcesync");
				if (!string.IsNullOrWhiteSpace(useNewCommunicationServices.Key))
				{
					data.Client.Features.Remove(useNewCommunicationServices.Key);
				}
			}

			await _accountService.SaveClient(data.Client);
			_syncService.SetCurrentUser(user);
			await _userService.SavePermissions(data.UserPermissions);
			_userService.Save(user);
			_userService.SaveUserGroupIds(data.User.GroupIds);
			_userSettingsService.OverwriteUserSettings(data.User.Settings);
			// A null Revoked is stored as false.
			_deviceService.SaveDbDevice(data.Device.ToDbo(data.Revoked ?? false));
			_deviceService.SaveMaxDeviceData(data.MaxDevices);
			_eventBroker.Emit<PermissionsChangedEvent>();
		}
	}
}
