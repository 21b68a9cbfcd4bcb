/*
 * Returns the IEContractProvider facade for a ProviderCode asynchronously. FangXinQian is the only
 * code the enum defines.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.Abstractions.Factory;

/// <summary>按服务商编码创建电子合同服务商</summary>
public interface IEContractProviderFactory
{
    Task<IEContractProvider> CreateAsync(ProviderCode provider);
}
