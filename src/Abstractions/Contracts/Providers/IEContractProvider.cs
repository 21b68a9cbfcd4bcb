/*
 * Facade for one provider. It exposes the provider's code, name and signing capabilities, plus its
 * auth, sign-flow and callback parts, so a caller can reach these through the single object
 * IEContractProviderFactory returns.
 */
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;

/// <summary>电子合同服务商门面</summary>
public interface IEContractProvider
{
    ProviderCode ProviderCode { get; }

    string ProviderName { get; }

    SignMode[] SupportedSignModes { get; }

    bool SupportsApiSign { get; }

    IAuthProvider AuthProvider { get; }

    ISignFlowProvider SignFlowProvider { get; }

    ICallbackHandler CallbackHandler { get; }
}
