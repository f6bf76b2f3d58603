using Client.Core.Helpers;
using Mobile.Core.Services;

namespace Mobile.Core
{
	/// <summary>
	/// An interface to interact with a user's session for web calls
	/// </summary>
	public class SessionManager : ISessionManager
	{
		private readonly IAuthService _authService;
		private readonly IDeviceService _deviceService;

		public SessionManager(IAuthService authService, IDeviceService deviceService)
		{
			_authService = authService;
			_deviceService = deviceService;
		}

		/// <summary>
		/// Device fields are null when no device row is stored; the auth values are fetched one
		/// after another.
		/// </summary>
		public async Task<SessionInfo> GetSessionInfo()
		{
			var device = _deviceService.GetDbDevice();

			return new SessionInfo
			{
				LoggedIn = await _authService.IsLoggedIn(),
				IsSso = await _authService.IsSso(),
				IsSpecialAccess = await _authService.IsSpecialAccess(),
				ClientId = await _authService.GetClientId(),
				UserId = await _authService.GetUserId(),
				DeviceId = device?.Id,
				UserName = await _authService.GetUserName(),
				Platform = device?.Platform
			};
		}

		/// <summary>
		/// May return null; refreshing is left to the auth service.
		/// </summary>
		public async Task<string?> GetAccessToken()
		{
			return await _authService.GetOrRefreshAccessToken();
		}

		/// <summary>
		/// The component system uses APIM to front some services - all of which are dynamic (localized where necessary)
		/// </summary>
		/// <param name="serviceName"></param>
		/// <returns>Localized base address (ideally more specific)</returns>
		public Uri? GetApimBaseAddress(string serviceName)
		{
			// Resolved on each call from the shared locator rather than injected, so
			// AppStartup.Initialize must have run first.
			var uris = Client.Core.Helpers.Services.Get<Uris>();
			return uris.GetAPIMUrl(serviceName);
		}

		public Uri? GetSyncServiceUrl()
		{
			var uris = Client.Core.Helpers.Services.Get<Uris>();
			return uris.ApiUrl;
		}
	}

	/// <summary>
	/// Snapshot of the current user and device sent with web calls.
	/// </summary>
	public class SessionInfo
	{
		public bool LoggedIn { get; set; }
		public bool IsSso { get; set; }
		public bool IsSpecialAccess { get; set; }
		public Guid ClientId { get; set; }
		public Guid UserId { get; set; }
		public string? UserName { get; set; }
		public Guid? DeviceId { get; set; }
		public string? Platform { get; set; }
	}
}
