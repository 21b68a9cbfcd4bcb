/*
 * Contract for electronic seals. Separate personal and enterprise create methods share
 * SealCreateInput, and GetListAsync pages through existing seals, optionally filtered by user,
 * tenant and SealType.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;

/// <summary>电子印章服务商</summary>
public interface ISealProvider
{
    Task<SealResult> CreatePersonalSealAsync(SealCreateInput input, CancellationToken cancellationToken = default);

    Task<SealResult> CreateEnterpriseSealAsync(SealCreateInput input, CancellationToken cancellationToken = default);

    Task<SealListResult> GetListAsync(SealQueryInput input, CancellationToken cancellationToken = default);
}
