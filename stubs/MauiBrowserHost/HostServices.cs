// Part of the stand-in for the MAUI host of Mobile.UI (see Program.cs): the BlazorWebView's
// services for the components, from the MAUI app's container.
using System.Reflection;
using Microsoft.AspNetCore.Components;

namespace MauiBrowserHost;

/// <summary>
/// Hands the components the services CreateMauiApp registered: every service a component of the
/// app injects that this server does not register itself (as it does the JS runtime, Blazor's
/// navigation and MudBlazor's services) is resolved from the MAUI app's container. A disposable
/// service is handed on once for the whole host, so that the end of a browser's circuit does not
/// dispose the app's own singletons (the database, the notification manager).
/// </summary>
internal static class HostServices
{
    public static void AddFromMauiApp(IServiceCollection services, IServiceProvider mauiServices, Assembly componentAssembly)
    {
        var isService = mauiServices.GetRequiredService<IServiceProviderIsService>();
        var injected = componentAssembly.GetTypes()
            .Where(x => typeof(IComponent).IsAssignableFrom(x))
            .SelectMany(InjectedTypes)
            .Distinct();

        foreach (var serviceType in injected)
        {
            if (services.Any(x => x.ServiceType == serviceType) || !isService.IsService(serviceType))
            {
                continue;
            }
            if (typeof(IDisposable).IsAssignableFrom(serviceType) || typeof(IAsyncDisposable).IsAssignableFrom(serviceType))
            {
                services.AddSingleton(serviceType, _ => mauiServices.GetService(serviceType));
            }
            else
            {
                services.AddTransient(serviceType, _ => mauiServices.GetService(serviceType));
            }
        }
    }

    private static IEnumerable<Type> InjectedTypes(Type componentType)
    {
        for (var type = componentType; type != null && type != typeof(object); type = type.BaseType)
        {
            foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (property.IsDefined(typeof(InjectAttribute), true))
                {
                    yield return property.PropertyType;
                }
            }
        }
    }
}
