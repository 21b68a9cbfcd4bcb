/*
 * Contract for a real-name verification provider. Callers can check the supported personal and
 * enterprise methods before choosing an AuthType, run one check, and later look up its outcome by
 * the OutTradeNo they supplied.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;

/// <summary>实名认证服务商（个人 + 企业）</summary>
public interface IAuthProvider
{
    PersonalAuthType[] SupportedPersonalAuthTypes { get; }

    EnterpriseAuthType[] SupportedEnterpriseAuthTypes { get; }

    Task<AuthResult> AuthenticatePersonalAsync(PersonalAuthInput input, CancellationToken cancellationToken = default);

    Task<AuthResult> AuthenticateEnterpriseAsync(EnterpriseAuthInput input, CancellationToken cancellationToken = default);

    Task<AuthResult> QueryAuthStatusAsync(string outTradeNo, CancellationToken cancellationToken = default);
}
