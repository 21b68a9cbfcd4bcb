// Stand-in for the ABP framework (Volo.Abp.EntityFrameworkCore, Volo.Abp.Data): DbContext base,
// registration of a context with a repository for each of its entities, and the modeling convention.
// The host chooses the database provider through AbpDbContextOptions.Configure.
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Volo.Abp.Data;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Volo.Abp.Data
{
    /// <summary>Names the connection string that a DbContext uses.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class ConnectionStringNameAttribute : Attribute
    {
        public string Name { get; }

        public ConnectionStringNameAttribute(string name) => Name = name;
    }
}

namespace Volo.Abp.EntityFrameworkCore
{
    public class AbpEntityFrameworkCoreModule : AbpModule
    {
    }

    public interface IEfCoreDbContext
    {
    }

    public abstract class AbpDbContext<TDbContext> : DbContext, IEfCoreDbContext where TDbContext : DbContext
    {
        protected AbpDbContext(DbContextOptions<TDbContext> options) : base(options)
        {
        }
    }

    /// <summary>The connection string of a context and the builder that the host configures with it.</summary>
    public record AbpDbContextConfigurationContext(string ConnectionString, DbContextOptionsBuilder DbContextOptions);

    /// <summary>Set by the host: how every context reaches its database.</summary>
    public class AbpDbContextOptions
    {
        internal Action<AbpDbContextConfigurationContext> Configurer { get; private set; }

        public void Configure(Action<AbpDbContextConfigurationContext> configurer) => Configurer = configurer;
    }

    public class AbpDbContextRegistrationOptions
    {
        internal Type RepositoryDbContextType { get; private set; }

        /// <summary>Registers IRepository&lt;TEntity, TKey&gt; for each DbSet of TDefaultRepositoryDbContext.</summary>
        public void AddDefaultRepositories<TDefaultRepositoryDbContext>(bool includeAllEntities = false) =>
            RepositoryDbContextType = typeof(TDefaultRepositoryDbContext);
    }

    /// <summary>
    /// Repository on a DbContext factory: one context per call, so it keeps working after the request
    /// scope that created it has ended.
    /// </summary>
    public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>
        where TDbContext : DbContext
        where TEntity : FullAuditedAggregateRoot<TKey>
    {
        private readonly IDbContextFactory<TDbContext> _dbContextFactory;

        public EfCoreRepository(IDbContextFactory<TDbContext> dbContextFactory) => _dbContextFactory = dbContextFactory;

        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            if (entity is FullAuditedAggregateRoot<Guid> { Id: var id } guidEntity && id == Guid.Empty)
            {
                // A random Guid from Guid.NewGuid. ABP's repository fills an empty Guid key from
                // its IGuidGenerator, which is sequential by default.
                guidEntity.Id = Guid.NewGuid();
            }
            entity.CreationTime = DateTime.Now;
            await SaveAsync(db => db.Add(entity), cancellationToken);
            return entity;
        }

        public async Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            await SaveAsync(db => db.Update(entity), cancellationToken);
            return entity;
        }

        public async Task DeleteAsync(TKey id, bool autoSave = false, CancellationToken cancellationToken = default)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
            var entity = await db.Set<TEntity>().FindAsync(new object[] { id }, cancellationToken);
            if (entity == null) return;
            // Removes the row outright. ABP's repository soft-deletes a FullAuditedAggregateRoot
            // by setting IsDeleted and saving an update.
            db.Remove(entity);
            await db.SaveChangesAsync(cancellationToken);
        }

        public async Task<TEntity> GetAsync(TKey id, bool includeDetails = true, CancellationToken cancellationToken = default)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
            // includeDetails is ignored and FindAsync loads no navigation properties. With
            // includeDetails true, ABP's repository loads the entity's configured details.
            return await db.Set<TEntity>().FindAsync(new object[] { id }, cancellationToken)
                   ?? throw new EntityNotFoundException(typeof(TEntity), id);
        }

        /// <summary>The context lives as long as the query that the caller enumerates.</summary>
        public Task<IQueryable<TEntity>> GetQueryableAsync() =>
            Task.FromResult(_dbContextFactory.CreateDbContext().Set<TEntity>().AsNoTracking());

        public async Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate, bool includeDetails = false,
            CancellationToken cancellationToken = default)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
            return await db.Set<TEntity>().AsNoTracking().Where(predicate).ToListAsync(cancellationToken);
        }

        /// <summary>
        /// Saves in its own context on every call, whatever autoSave says. ABP's repository leaves
        /// the save to the surrounding unit of work unless autoSave is true.
        /// </summary>
        private async Task SaveAsync(Action<TDbContext> change, CancellationToken cancellationToken)
        {
            await using var db = await _dbContextFactory.CreateDbContextAsync(cancellationToken);
            change(db);
            await db.SaveChangesAsync(cancellationToken);
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore.Modeling
{
    /// <summary>
    /// ConfigureByConvention here configures only the key. ABP's version also maps the audit,
    /// soft-delete, concurrency-stamp and extra-properties columns.
    /// </summary>
    public static class AbpEntityTypeBuilderExtensions
    {
        /// <summary>The key is set by the repository on insert, never by the database.</summary>
        public static void ConfigureByConvention(this EntityTypeBuilder b) =>
            b.Property(nameof(FullAuditedAggregateRoot<Guid>.Id)).ValueGeneratedNever();
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    public static class AbpEfCoreServiceCollectionExtensions
    {
        public static IServiceCollection AddAbpDbContext<TDbContext>(this IServiceCollection services,
            Action<AbpDbContextRegistrationOptions> optionsBuilder = null) where TDbContext : DbContext
        {
            services.AddDbContextFactory<TDbContext>((serviceProvider, builder) =>
            {
                var name = typeof(TDbContext).GetCustomAttribute<ConnectionStringNameAttribute>()?.Name ?? "Default";
                var connectionString = serviceProvider.GetRequiredService<IConfiguration>().GetConnectionString(name);
                serviceProvider.GetRequiredService<IOptions<AbpDbContextOptions>>().Value.Configurer?
                    .Invoke(new AbpDbContextConfigurationContext(connectionString, builder));
            });

            var options = new AbpDbContextRegistrationOptions();
            optionsBuilder?.Invoke(options);
            var entityTypes = options.RepositoryDbContextType?.GetProperties()
                .Select(p => p.PropertyType)
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(DbSet<>))
                .Select(t => t.GenericTypeArguments[0]) ?? [];
            foreach (var entityType in entityTypes)
            {
                var keyType = entityType.GetProperty(nameof(FullAuditedAggregateRoot<Guid>.Id))!.PropertyType;
                services.AddTransient(typeof(IRepository<,>).MakeGenericType(entityType, keyType),
                    typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType, keyType));
            }
            return services;
        }
    }
}
