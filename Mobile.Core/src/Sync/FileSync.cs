/*
 * Runs one file-upload pass: warms the SAS client cache, checks for a stop request, then uploads
 * files through the sync service. An _isRunning flag guarded by a lock lets only one pass run at a
 * time; overlapping callers return at once. Stop and network-loss exceptions end the pass
 * silently, while any other failure is logged with access-token and APIM diagnostics and a
 * SyncFail SyncEndedEvent is emitted. The flag is cleared in finally, whatever the outcome.
 */
using System;
using Microsoft.Extensions.Logging;
using Mobile.Common;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Core.Exceptions;
using Mobile.Core.Services;

namespace Mobile.Core.Sync
{
    public class FileSync : IFileSync
    {
        private readonly ILogger _logger;
        private readonly IEventBroker _eventBroker;
        private readonly ISasClient _sasClient;
        private readonly ISyncService _syncService;
        private readonly IAuthService _authService;
	    private readonly ISessionManager _sessionManager;

		private bool _isRunning;
	    private readonly object _isRunningLock = new();

        public FileSync(ILogger<FileSync> logger, IEventBroker eventBroker, ISasClient sasClient, ISyncService syncService, IAuthService authService, ISessionManager sessionManager)
        {
            _logger = logger;
            _eventBroker = eventBroker;
            _sasClient = sasClient;
            _syncService = syncService;
            _authService = authService;
	        _sessionManager = sessionManager;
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

        public void Reset()
        {
            _isRunning = false;
        }

        public  async Task Run(CancellationToken cancellationToken = default)
        {
            // Test and set happen together under the lock, so of two concurrent callers only one
            // proceeds; the other's task completes immediately without waiting for the running
            // pass.
            lock (_isRunningLock)
            {
                if (_isRunning)
                    return;
	            _isRunning = true;
            }

            try
            {
				await _sasClient.InitCache(cancellationToken);

				// Throws StoppingException, which the no-op handler below swallows, so a cancelled
				// pass emits no failure event.
				cancellationToken.ThrowIfStopping();

				await _syncService.UploadFiles(cancellationToken);
			}
			catch (StoppingException)
			{
				// No op
			}
			catch (NetworkLostException){
				// No op
			}
			catch (Exception ex)
			{
				var accessToken = await _authService.GetCurrentAccessToken();

				var hasAccessTokenText = accessToken == null ? "is null" : "exists";
				var now = DateTime.UtcNow;
				var expiresIn = "(null)";
				var accessTokenExpires = await _authService.GetAccessTokenExpiresAtUtc();
				if (accessTokenExpires.HasValue)
				{
					var expires = accessTokenExpires.Value;
					// The "c" format gives a value such as 00:04:30, or -00:01:00 for a token that
					// expired a minute ago.
					expiresIn = (expires - now).ToString("c");
				}

				var apimBaseAddress = _sessionManager.GetApimBaseAddress("SyncService");

				_logger.LogWrappedError(
					"File sync exception",
					$"APIM Base Address = {apimBaseAddress}, Access token {hasAccessTokenText}, Expires in {expiresIn}",
					ex);

				// Only unexpected failures emit an event here; a successful pass emits nothing
				// from this method.
				_eventBroker.Emit(new SyncEndedEvent(Common.Enums.SyncStatusStates.SyncFail));
			}
            finally
            {
                _isRunning = false;
            }
        }
    }
}
