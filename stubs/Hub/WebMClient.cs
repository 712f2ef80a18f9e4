// Part of the hub stand-in: the client over the hub store of one base URI's host. Sign-in is not
// rebuilt, so the credentials are not checked.
using System;
using System.Threading.Tasks;
using Stylelabs.M.Base.Querying;
using Stylelabs.M.Framework.Essentials.LoadConfigurations;
using Stylelabs.M.Sdk.Contracts.Base;
using Stylelabs.M.Sdk.Contracts.Querying;
using Stylelabs.M.Sdk.WebClient.Authentication;

namespace Stylelabs.M.Sdk.WebClient
{
    public interface IWebMClient
    {
        IEntitiesClient Entities { get; }

        IEntityFactory EntityFactory { get; }

        IQueryingClient Querying { get; }
    }

    public static class MClientFactory
    {
        public static IWebMClient CreateMClient(Uri endpoint, OAuthPasswordGrant credentials) =>
            new WebMClient(new HubStore(endpoint ?? throw new ArgumentNullException(nameof(endpoint))));
    }

    internal sealed class WebMClient : IWebMClient, IEntitiesClient, IEntityFactory, IQueryingClient
    {
        private readonly HubStore _store;

        internal WebMClient(HubStore store)
        {
            _store = store;
        }

        public IEntitiesClient Entities => this;

        public IEntityFactory EntityFactory => this;

        public IQueryingClient Querying => this;

        /// <summary>
        /// The load configuration is ignored here and the store's whole entity comes back, whereas
        /// the real client loads only the properties and relations that the configuration asks for.
        /// </summary>
        public Task<IEntity> GetAsync(long id, EntityLoadConfiguration loadConfiguration) => Run(() => _store.Get(id));

        public Task<long> SaveAsync(IEntity entity) => Run(() => _store.Save(
            entity as Entity ?? throw new ArgumentException("Only entities of this client can be saved.", nameof(entity))));

        public Task<IEntity> CreateAsync(string definitionName) => Run(() => _store.Create(definitionName));

        public Task<IIdQueryResult> QueryIdsAsync(Query query) =>
            Run<IIdQueryResult>(() => new IdQueryResult(_store.QueryIds(query)));

        /// <summary>Runs the work at once; a failure comes back in the task, as from a server call.</summary>
        private static Task<T> Run<T>(Func<T> work)
        {
            try
            {
                return Task.FromResult(work());
            }
            catch (Exception ex)
            {
                return Task.FromException<T>(ex);
            }
        }
    }
}

namespace Stylelabs.M.Sdk.WebClient.Authentication
{
    public class OAuthPasswordGrant
    {
        public string ClientId { get; set; }

        public string ClientSecret { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }
    }
}
