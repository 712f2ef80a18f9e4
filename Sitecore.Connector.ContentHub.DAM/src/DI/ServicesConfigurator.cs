/*
 * Registers the connector's services with the dependency injection container: one shared Settings
 * instance, and a new MContentController each time one is resolved.
 */
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Connector.ContentHub.DAM.Controllers;
using Sitecore.DependencyInjection;

namespace Sitecore.Connector.ContentHub.DAM.DI
{
    public class ServicesConfigurator : IServicesConfigurator
    {
        public void Configure(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<Settings>();
            serviceCollection.AddTransient(typeof(MContentController));
        }
    }
}
