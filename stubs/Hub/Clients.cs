// Part of the hub stand-in: the parts of the client the connector calls.
using System.Threading.Tasks;
using Stylelabs.M.Base.Querying;
using Stylelabs.M.Framework.Essentials.LoadConfigurations;
using Stylelabs.M.Sdk.Contracts.Base;
using Stylelabs.M.Sdk.Contracts.Querying;

namespace Stylelabs.M.Sdk
{
    public interface IEntitiesClient
    {
        /// <summary>The entity, or null for an id the hub does not hold.</summary>
        Task<IEntity> GetAsync(long id, EntityLoadConfiguration loadConfiguration);

        /// <summary>Stores the entity (a new one gets a new id) and returns its id.</summary>
        Task<long> SaveAsync(IEntity entity);
    }

    public interface IEntityFactory
    {
        /// <summary>A new, unsaved entity of the named definition.</summary>
        Task<IEntity> CreateAsync(string definitionName);
    }

    public interface IQueryingClient
    {
        Task<IIdQueryResult> QueryIdsAsync(Query query);
    }
}
