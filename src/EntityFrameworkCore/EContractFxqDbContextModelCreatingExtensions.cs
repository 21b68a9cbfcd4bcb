/*
 * Maps the module's entities to tables named with the shared prefix inside the module schema. It
 * applies ABP's conventions to each entity and adds the indexes and relations that the entities
 * themselves do not state. The main sign row owns its sign records through a required one-to-many
 * key, and each template is tied one-to-one to a decoration row. All other links, such as
 * AuthRecordId, are plain columns with no foreign key.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.EntityFrameworkCore.Modeling;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;

namespace Garvedex.AiShop.EContract.FangXinQian.EntityFrameworkCore;

/// <summary>
/// EContractFangXinQian DbContext 模型配置扩展
/// </summary>
public static class EContractFxqDbContextModelCreatingExtensions
{
    public static void ConfigureEContractFxq(this ModelBuilder builder)
    {
        // Throws ArgumentNullException if builder is null, before any entity is mapped.
        Check.NotNull(builder, nameof(builder));

        // Every table name below is this prefix followed by a fixed suffix.
        var prefix = EContractFxqDbProperties.DbTablePrefix;
        // All tables go into this one schema.
        var schema = EContractFxqDbProperties.DbSchema;

        builder.Entity<FxqUserSignMain>(b =>
        {
            b.ToTable(prefix + "UserSignMains", schema);
            // Maps ABP's base properties, such as the audit columns, soft delete, the concurrency
            // stamp and extra properties; without it those columns would not be set up by ABP's
            // rules.
            b.ConfigureByConvention();
            b.HasIndex(x => x.UserId);
            // TenantId leads this composite index, so it serves tenant-filtered queries. The
            // HasMany below uses SignMainId as a required foreign key, so a sign record cannot be
            // saved without its main row.
            b.HasIndex(x => new { x.TenantId, x.UserId });
            // 配置一对多关系：FxqUserSignMain 1 -> N FxqUserSignRecord
            b.HasMany(x => x.SignRecords)
                .WithOne()
                .HasForeignKey(x => x.SignMainId)
                .IsRequired();
        });

        builder.Entity<FxqUserSignRecord>(b =>
        {
            b.ToTable(prefix + "UserSignRecords", schema);
            b.ConfigureByConvention();
            // Indexes the foreign key used to load the records of one main row.
            b.HasIndex(x => x.SignMainId);
            b.HasIndex(x => x.UserId);
            // Not unique, so two records with the same trade number are accepted.
            b.HasIndex(x => x.ContractSignTradeNo);
        });

        builder.Entity<FxqUserAuthRecord>(b =>
        {
            b.ToTable(prefix + "UserAuthRecords", schema);
            b.ConfigureByConvention();
            b.HasIndex(x => x.UserId);
            // The composite index follows the same pattern as the main sign table.
            b.HasIndex(x => new { x.TenantId, x.UserId });
        });

        builder.Entity<FxqEnterpriseAuthRecord>(b =>
        {
            b.ToTable(prefix + "EnterpriseAuthRecords", schema);
            b.ConfigureByConvention();
            b.HasIndex(x => x.UserId);
            // Indexes the user alone and within a tenant.
            b.HasIndex(x => new { x.TenantId, x.UserId });
        });

        builder.Entity<FxqUserWillRecord>(b =>
        {
            b.ToTable(prefix + "UserWillRecords", schema);
            b.ConfigureByConvention();
            b.HasIndex(x => x.UserId);
            // Only an index; no relation is set, so the database does not check that the id exists
            // in either auth table.
            b.HasIndex(x => x.AuthRecordId);
        });

        // Templates 配置
        builder.Entity<FxqTemplate>(b =>
        {
            b.ToTable(prefix + "Templates", schema);
            b.ConfigureByConvention();
            // Serves tenant-filtered lookups by business line.
            b.HasIndex(x => new { x.TenantId, x.BizLine });
            b.HasIndex(x => x.MetaType);
            // Speeds up filtering by review status.
            b.HasIndex(x => x.AuditStatus);
                
            // One-to-one with no navigation on either side: the decoration's TemplateId is the
            // required foreign key to the template.
            b.HasOne<FxqTemplateDecoration>()
                .WithOne()
                .HasForeignKey<FxqTemplateDecoration>(x => x.TemplateId)
                .IsRequired();
        });

        builder.Entity<FxqTemplateDecoration>(b =>
        {
            b.ToTable(prefix + "TemplateDecorations", schema);
            b.ConfigureByConvention();
            // The unique index allows at most one decoration row per template.
            b.HasIndex(x => x.TemplateId).IsUnique();
                
        });
        
        // SealRecords 配置
        builder.Entity<FxqSealRecord>(b =>
        {
            b.ToTable(prefix + "SealRecords", schema);
            b.ConfigureByConvention();
            b.HasIndex(x => x.UserId);
            b.HasIndex(x => new { x.TenantId, x.UserId });
            // Indexes the trade number of the seal upload; it is not unique.
            b.HasIndex(x => x.TradeNo);
        });

    }
}
