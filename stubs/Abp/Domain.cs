// Stand-in for the ABP framework (Volo.Abp.Ddd.Domain, Volo.Abp.MultiTenancy, Volo.Abp.Ddd.Application.Contracts):
// the entity base, the repository contract and the paged result that this module uses.
using System.Linq.Expressions;

namespace Volo.Abp.Domain.Entities.Auditing
{
    /// <summary>Entity base with an id and a creation time, both set by the repository on insert.</summary>
    public abstract class FullAuditedAggregateRoot<TKey>
    {
        public virtual TKey Id { get; set; }

        public virtual DateTime CreationTime { get; set; }

        /// <summary>The soft-delete flag (this stand-in has no soft-delete filter).</summary>
        public virtual bool IsDeleted { get; set; }
    }
}

namespace Volo.Abp.MultiTenancy
{
    /// <summary>An entity that belongs to a tenant (null: the host).</summary>
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }
}

namespace Volo.Abp.Domain.Entities
{
    /// <summary>Thrown when an entity with the given id does not exist.</summary>
    public class EntityNotFoundException : AbpException
    {
        public EntityNotFoundException(Type entityType, object id)
            : base($"There is no such an entity. Entity type: {entityType.FullName}, id: {id}")
        {
        }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    /// <summary>
    /// Repository of one entity type. Every write is saved at once (there is no unit of work), so
    /// autoSave changes nothing.
    /// </summary>
    public interface IRepository<TEntity, TKey> where TEntity : Entities.Auditing.FullAuditedAggregateRoot<TKey>
    {
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default);

        Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default);

        /// <summary>Throws EntityNotFoundException when no entity has this id.</summary>
        Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default);

        Task<IQueryable<TEntity>> GetQueryableAsync();

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false,
            CancellationToken cancellationToken = default);
    }
}

namespace Volo.Abp.Application.Dtos
{
    /// <summary>One page of items with the total count.</summary>
    public class PagedResultDto<T>
    {
        public long TotalCount { get; set; }

        public IReadOnlyList<T> Items { get; set; }
    }
}
