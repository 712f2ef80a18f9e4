/*
 * Registers the connector's services with Sitecore's container. Settings and the two helpers are
 * plain singletons, while factory methods build the Content Hub client, the converter mapper, the
 * memory cache and the ID table provider. Sitecore's BaseFactory builds the mapper and the ID
 * table provider from configuration paths held in CmpSettings, so configuration chooses their
 * concrete classes. The client is built from the Content Hub connection string.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Sitecore.Abstractions;
using Sitecore.Connector.CMP.Conversion;
using Sitecore.Connector.CMP.Helpers;
using Sitecore.DependencyInjection;
using Sitecore.Data.IDTables;
using Sitecore.Diagnostics;
using Stylelabs.M.Sdk.WebClient;
using Stylelabs.M.Sdk.WebClient.Authentication;
using System;

namespace Sitecore.Connector.CMP.DI
{
    /// <summary>
    /// Defines the services configurator class.
    /// </summary>
    public class ServicesConfigurator : IServicesConfigurator
    {
        /// <summary>
        /// Configures all required services.
        /// </summary>
        /// <param name="serviceCollection">The service collection.</param>
        public void Configure(IServiceCollection serviceCollection)
        {
            serviceCollection.AddSingleton<CmpSettings>();
            serviceCollection.AddSingleton<CmpHelper>();
            serviceCollection.AddSingleton<SitecoreHelper>();
            // Transient, so each resolution builds a new client from the current connection
            // string.
            serviceCollection.Add(new ServiceDescriptor(typeof(IWebMClient), CreateMClient, ServiceLifetime.Transient));
            serviceCollection.Add(new ServiceDescriptor(typeof(ICmpConverterMapper), CreateConverterMapper, ServiceLifetime.Singleton));
            serviceCollection.Add(new ServiceDescriptor(typeof(IMemoryCache), CreateMemoryCache, ServiceLifetime.Singleton));
            serviceCollection.Add(new ServiceDescriptor(typeof(IDTableProvider), CreateIDTable, ServiceLifetime.Singleton));
        }

        internal static IDTableProvider CreateIDTable(IServiceProvider provider)
        {
            var factory = provider.GetService<BaseFactory>();
            // The configuration path comes from CmpSettings, and the object built there must be an
            // IDTableProvider or the assertion fails.
            var obj = factory.CreateObject(provider.GetService<CmpSettings>().IDTableName, true);
            var idTableProvider = obj as IDTableProvider;
            Assert.IsNotNull(idTableProvider, "IDTableProvider is not configured properly.");
            return idTableProvider;
        }

        internal static IMemoryCache CreateMemoryCache(IServiceProvider provider)
        {
            // With SizeLimit set, every entry added to this cache must declare a Size or
            // MemoryCache throws, and the declared sizes together cannot exceed 1024.
            var options = new MemoryCacheOptions
            {
                SizeLimit = 1024

            };
            var cache = new MemoryCache(options);
            return cache;
        }

        internal static ICmpConverterMapper CreateConverterMapper(IServiceProvider provider)
        {
            var factory = provider.GetService<BaseFactory>();
            // The object built from the configured mapper path must implement ICmpConverterMapper,
            // or the assertion below fails.
            var obj = factory.CreateObject(provider.GetService<CmpSettings>().FieldConverterMapperName, true);
            var converter = obj as ICmpConverterMapper;
            Assert.IsNotNull(converter, "ICmpConverterMapper is not configured properly.");
            return converter;
        }

        private static IWebMClient CreateMClient(IServiceProvider provider)
        {
            var connectionString = provider.GetService<CmpSettings>().ContentHubConnectionString;
            // The connection string must parse into a dictionary with a non-null URI entry. A
            // malformed URI makes the Uri constructor throw UriFormatException.
            var dict = connectionString?.ToConnectionDictionary();
            Assert.IsNotNull(dict, "Dictionary from content hub connection string cannot be null. (see the CMP.ContentHub connection string).");
            Assert.IsTrue(dict.TryGetValue("URI", out var sUri), "Cannot get URI from the CMP.ContentHub connection string.");
            Assert.IsNotNull(sUri, "Content Hub URI cannot be null. (see the CMP.ContentHub connection string).");
            // The OAuth password-grant credentials are read from the same dictionary.
            OAuthPasswordGrant oAuthSettings = dict.GetOAuthCredentials();
            return MClientFactory.CreateMClient(new Uri(sUri), oAuthSettings);
        }
    }
}
