using Microsoft.Extensions.DependencyInjection;

namespace DrabeRia.Azure.Storage.Blob
{
    public static class StartupExtensions
    {
        /// <summary>
        ///     Allows you to setup a provider (not client) by specifying the storage account connection string.
        /// </summary>
        public static IServiceCollection AddBlobClientProvider(
            this IServiceCollection services,
            string storageAccountConnectionString)
        {
            // Registered as one singleton instance, so every resolution shares this provider and
            // its connection string.
            services.AddSingleton<IBlobClientProvider>(new BlobClientProvider(storageAccountConnectionString));
            return services;
        }

        public static IServiceCollection AddBlobClientProvider<T>(
            this IServiceCollection services,
            T provider) where T : class, IBlobClientProvider
        {
            // Registered under T and under IBlobClientProvider, so either type resolves this instance.
            services.AddSingleton(provider);
            if (typeof(T) != typeof(IBlobClientProvider))
                services.AddSingleton<IBlobClientProvider>(provider);
            return services;
        }

        public static IServiceCollection AddBlobClientProvider(
            this IServiceCollection services,
            IBlobClientProvider provider)
        {
            services.AddSingleton(provider);
            return services;
        }
        public static IServiceCollection AddBlobClientProvider(this IServiceCollection services)
        {
            // This provider has no connection string, so only its SAS and URI-client methods work.
            services.AddSingleton<IBlobClientProvider>(new BlobClientProvider());
            return services;
        }
    }
}
