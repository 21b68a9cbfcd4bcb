/*
 * Declares the EF Core context contract for the module's eight entity sets: sign mains and
 * records, personal and enterprise auth, will records, templates with their decorations, and
 * seals.
 */
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;
using Garvedex.AiShop.EContract.FangXinQian.Domain.Entities;

namespace Garvedex.AiShop.EContract.FangXinQian.EntityFrameworkCore;

/// <summary>
/// ABP uses the connection string registered under this name for any context that implements this
/// interface.
/// </summary>
[ConnectionStringName(EContractFxqDbProperties.ConnectionStringName)]
public interface IEContractFxqDbContext : IEfCoreDbContext
{
    DbSet<FxqUserSignMain> UserSignMains { get; set; }
    DbSet<FxqUserSignRecord> UserSignRecords { get; set; }
    DbSet<FxqUserAuthRecord> UserAuthRecords { get; set; }
    DbSet<FxqEnterpriseAuthRecord> EnterpriseAuthRecords { get; set; }
    DbSet<FxqUserWillRecord> UserWillRecords { get; set; }
    DbSet<FxqTemplate> Templates { get; set; }
    DbSet<FxqTemplateDecoration> TemplateDecorations { get; set; }
    DbSet<FxqSealRecord> SealRecords { get; set; }
}
