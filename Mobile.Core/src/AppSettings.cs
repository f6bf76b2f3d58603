/*
 * Holds the configuration values bound from the app's configuration at startup, with a nested
 * SignalR settings object that starts as an empty instance rather than null.
 */
using Client.Core;

namespace Mobile.Core
{
	/// <summary>
	/// A source of configuration information
	/// </summary>
	public class AppSettings
	{
		public HostingEnvironment? HostingEnvironment { get; set; }
		public Microsoft.Extensions.Logging.LogLevel MinLogLevel { get; set; }
		public int MaxConcurrentDownloads { get; set; }
		public int MaxRecentItems { get; set; }
		public int MaxBatchItems { get; set; }
		public SignalRSettings SignalR { get; set; } = new();
	}

	public class SignalRSettings
	{
		public string? SyncHubPath { get; set; }
	}
}
