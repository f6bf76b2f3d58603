/*
 * Builds the app's dependency-injection container once and publishes it through the static
 * Client.Core.Helpers.Services locator. Initialize binds settings, registers every core service
 * and stores the built provider. InitializeServices must run after it, because it resolves the
 * database from that locator. RegisterCoreServices lets a host's own container forward each core
 * service type to the same locator, so both containers hand out instances from one provider.
 */
using DrabeRia.Common.Utilities;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Client.Core.Helpers;
using Mobile.Common;
using Mobile.Common.Events;
using Mobile.Common.Services;
using Mobile.Common.Sync;
using Mobile.Core.Clients;
using Mobile.Core.Data;
using Mobile.Core.Data.Repositories;
using Mobile.Core.Helpers;
using Mobile.Core.Adapters;
using Mobile.Core.Services;
using Mobile.Core.Sync;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Options;
using IAuthService = Mobile.Core.Services.IAuthService;
using AuthService = Mobile.Core.Services.AuthService;

namespace Mobile.Core
{
	public static class AppStartup
	{
		/// <summary>
		/// Set before any registration work, so a second call throws even when the first one failed
		/// partway through.
		/// </summary>
		private static bool _initialized;
		/// <summary>
		/// Snapshot of the settings values read during Initialize.
		/// </summary>
		private static AppSettings? _appSettings;

		public static void Initialize(IConfiguration configuration)
		{
			if (_initialized)
				throw new InvalidOperationException($"{nameof(AppStartup)}.{nameof(Initialize)} can only be called once.");
			_initialized = true;
			var services = new ServiceCollection();
			// Reads the bound settings from a temporary provider; the options registrations stay
			// in the collection, so the final provider built below also carries them.
			_appSettings = services.ConfigureAppSettings(configuration);
			services.ConfigureLegacyLogger();
			ConfigureServices(services);
			// After this, every Services.Get call, including the factories added by
			// RegisterCoreServices, resolves from this provider.
			Client.Core.Helpers.Services.Set<IServiceProvider>(services.BuildServiceProvider(), false);
		}

		/// <summary>
		/// Depends on Initialize having run; because IDataSourceDb is a singleton, the instance
		/// initialized here is the one every other service receives.
		/// </summary>
		public static async Task InitializeServices()
		{
			var dataSourceDb = Client.Core.Helpers.Services.Get<IDataSourceDb>();
			await dataSourceDb.Initialize();
		}

		/// <summary>
		/// Singletons (scheduler, blob and SignalR clients, database, SAS client, event broker,
		/// blob provider, event adapter) share one instance and its state across the app; every
		/// other registration here is transient and gives a new instance on each resolve.
		/// </summary>
		private static IServiceCollection ConfigureServices(IServiceCollection? services = null)
		{
			services 
				.AddSingleton<ISyncScheduler, SyncScheduler>()
				.AddTransient<IIncrementalSync, IncrementalSync>()
				.AddTransient<IFullSync, FullSync>()
				.AddTransient<ISaveSync, SaveSync>()
				.AddTransient<IFileSync, FileSync>()
				.AddTransient<ISyncService, SyncService>()

				.AddTransient<IZipClient, ZipClient>()
				.AddTransient<ILocalStorageClient, LocalStorageClient>()
				.AddTransient<IConnectionClient, ConnectionClient>()
				.AddTransient<IPermissionUtility, PermissionUtility>()
				.AddTransient<IDownloader, Downloader>()
				.AddTransient<IApimClient, ApimClient>()
				.AddTransient<ISessionManager, SessionManager>()
				.AddTransient<IFileSystemClient, FileSystemClient>()
				.AddSingleton<IDataSourceBlobClient, DataSourceBlobClient>()
				.AddSingleton<ISignalRClient, SignalRClient>()
				.AddSingleton<IDataSourceDb, DataSourceDb>()
				.AddSingleton<ISasClient, SasClient>()
				.AddSingleton<IEventBroker, EventBroker>()
				.AddSingleton<ICustomBlobClientProvider, CustomBlobClientProvider>()

				// Adapters
				.AddTransient<IAlertAdapter, AlertAdapter>()
				.AddTransient<IFormManagerAdapter, FormManagerAdapter>()
				.AddTransient<IDataSourceAdapter, DataSourceAdapter>()
				.AddTransient<IStateAdapter, StateAdapter>()
				.AddTransient<IPermissionAdapter, PermissionAdapter>()
				.AddTransient<ILocalStorageAdapter, LocalStorageAdapter>()
				.AddTransient<IConnectionAdapter, ConnectionAdapter>()
				.AddTransient<IAccountAdapter, AccountAdapter>()
				.AddTransient<IDeviceAdapter, DeviceAdapter>()
				.AddTransient<IAuthAdapter, AuthAdapter>()
				.AddTransient<IFileSystemAdapter, FileSystemAdapter>()
				.AddTransient<IDatabaseAdapter, DatabaseAdapter>()
				.AddSingleton<IEventAdapter, EventAdapter>()

				.AddTransient<IDatabaseService, DatabaseService>()
				.AddTransient<IFileClient, FileClient>()
				.AddTransient<IDataSourceService, DataSourceService>()
				.AddTransient<IItemCollectionService, ItemCollectionService>()
				.AddTransient<IGroupService, GroupService>()
				.AddTransient<IUserSettingsService, UserSettingsService>()
				.AddTransient<IUserService, UserService>()
				.AddTransient<IFolderService, FolderService>()
				.AddTransient<ITagService, TagService>()
				.AddTransient<ITemplateService, TemplateService>()
				.AddTransient<IFormService, FormService>()
				.AddTransient<IAccountService, AccountService>()
				.AddTransient<IAuthService, AuthService>()
				.AddTransient<IDeviceService, DeviceService>()

				.AddTransient<INewDataSourceRepository, NewDataSourceRepository>()
				.AddTransient<IRecentItemsRepository, RecentItemsRepository>()
				.AddTransient<IQueuedFormActionRepository, QueuedFormActionRepository>()
				.AddTransient<IFileManagementFileRepository, FileManagementFileRepository>()
				.AddTransient<IFileRepository, FileRepository>()
				.AddTransient<ISyncRepository, SyncRepository>()
				.AddTransient<IDataSourceRowRepository, DataSourceRowRepository>()
				.AddTransient<IDataSourceRepository, DataSourceRepository>()
				.AddTransient<IItemCollectionRepository, ItemCollectionRepository>()
				.AddTransient<IGroupRepository, GroupRepository>()
				.AddTransient<IUserRepository, UserRepository>()
				.AddTransient<IFolderRepository, FolderRepository>()
				.AddTransient<ITagRepository, TagRepository>()
				.AddTransient<ITemplateVersionRepository, TemplateVersionRepository>()
				.AddTransient<ITemplateRepository, TemplateRepository>()
				.AddTransient<IFormRepository, FormRepository>()
				.AddTransient<IPermissionRepository, PermissionRepository>()
				.AddTransient<ISettingsRepository, SettingsRepository>();
			// Registers a named HttpClient through the HTTP client factory; callers asking the
			// factory for the name "IApimClient" get this configuration.
			services.AddHttpClient("IApimClient");
			return services;
		}

		/// <summary>
		/// Binds the whole configuration root onto AppSettings with default binder options (the
		/// empty lambda), and the "HostingEnvironment" section separately onto HostingEnvironment
		/// options. The returned object holds the values as they are when this runs.
		/// </summary>
		public static AppSettings ConfigureAppSettings(this IServiceCollection services, IConfiguration configuration)
		{
			services.Configure<AppSettings>(configuration, settings => { });

			services.Configure<Client.Core.HostingEnvironment>(configuration.GetSection("HostingEnvironment"));

			var serviceProvider = services.BuildServiceProvider();
			var options = serviceProvider.GetService<IOptions<AppSettings>>();

			return options.Value;
		}

		/// <summary>
		/// Builds a throwaway collection with the same registrations only to read their types and
		/// lifetimes, then adds one factory registration per type to the host collection. The
		/// factories run at resolve time, so Initialize must have published the provider before the
		/// host resolves anything, not before this call.
		/// </summary>
		public static IServiceCollection RegisterCoreServices(this IServiceCollection services)
		{
			var coreServices = new ServiceCollection();
			ConfigureServices(coreServices);

			foreach (var desc in coreServices)
			{
				// Escape hatch for options which are supposedly singleton
				if (desc.ServiceType == typeof(IOptions<>))
				{
					// The break leaves the whole foreach, so descriptors that come after the open
					// generic IOptions<> entry are not forwarded.
					services.AddSingleton<IOptions<AppSettings>>(serviceManager => Client.Core.Helpers.Services.Get<IOptions<AppSettings>>());
					break;
				}

				switch (desc.Lifetime)
				{
					case ServiceLifetime.Transient:
						// Each lambda captures its own iteration's desc, so every forwarded
						// registration resolves its own service type; the instance's actual
						// lifetime follows the core registration, not the host one.
						services.AddTransient(desc.ServiceType, serviceManager => Client.Core.Helpers.Services.Get(desc.ServiceType));
						break;
					case ServiceLifetime.Scoped:
						services.AddScoped(desc.ServiceType, serviceManager => Client.Core.Helpers.Services.Get(desc.ServiceType));
						break;
					case ServiceLifetime.Singleton:
						services.AddSingleton(desc.ServiceType, serviceManager => Client.Core.Helpers.Services.Get(desc.ServiceType));
						break;
				}
			}
			return services;
		}
	}
}
