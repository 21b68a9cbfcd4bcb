/*
 * Registers the module's EF Core DbContext with ABP and creates default repositories for all of
 * its entities. The context exposes one DbSet for each record type. It hands all table, index and
 * relation setup to ConfigureEContractFxq after ABP's own model setup has run.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Data;
using Volo.Abp.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.EntityFrameworkCore.Modeling;
using Volo.Abp.Modularity;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;

namespace Garvedex.AiShop.EContract.FangXinQian.EntityFrameworkCore;

/// <summary>
/// EContractFangXinQian 模块 EF Core 模块
/// </summary>
[DependsOn(
    typeof(GarvedexAiShopEContractFangXinQianModule),
    typeof(AbpEntityFrameworkCoreModule)
)]
public class EContractFangXinQianEntityFrameworkCoreModule : AbpModule
{
    /// <summary>
    /// Runs during ABP module setup, after the modules listed in DependsOn.
    /// </summary>
    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAbpDbContext<EContractFxqDbContext>(options =>
        {
            // includeAllEntities creates a repository for every mapped entity, not only for
            // aggregate roots. Repositories are resolved through IEContractFxqDbContext rather
            // than the concrete class.
            options.AddDefaultRepositories<IEContractFxqDbContext>(includeAllEntities: true);
        });
    }
}

/// <summary>
/// EContractFangXinQian 数据库上下文
/// </summary>
[ConnectionStringName(EContractFxqDbProperties.ConnectionStringName)]
public class EContractFxqDbContext : AbpDbContext<EContractFxqDbContext>, IEContractFxqDbContext
{
    /// <summary>
    /// null! only silences nullable warnings, because EF Core assigns every DbSet property when the
    /// context is created.
    /// </summary>
    public DbSet<FxqUserSignMain> UserSignMains { get; set; } = null!;
    public DbSet<FxqUserSignRecord> UserSignRecords { get; set; } = null!;
    public DbSet<FxqUserAuthRecord> UserAuthRecords { get; set; } = null!;
    public DbSet<FxqEnterpriseAuthRecord> EnterpriseAuthRecords { get; set; } = null!;
    public DbSet<FxqUserWillRecord> UserWillRecords { get; set; } = null!;
    public DbSet<FxqTemplate> Templates { get; set; } = null!;
    public DbSet<FxqTemplateDecoration> TemplateDecorations { get; set; } = null!;
    public DbSet<FxqSealRecord> SealRecords { get; set; } = null!;

    /// <summary>
    /// Options come from dependency injection, using the connection string named by the
    /// ConnectionStringName attribute.
    /// </summary>
    public EContractFxqDbContext(DbContextOptions<EContractFxqDbContext> options)
        : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Called first so ABP's own model setup runs before this module's mappings.
        base.OnModelCreating(builder);
        // Puts every table, index and relation of this module in one place.
        builder.ConfigureEContractFxq();
    }
}
