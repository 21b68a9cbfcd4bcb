/*
 * Contract for one provider's callbacks: VerifySignature checks a payload against a signature, and
 * HandleAsync turns the payload into the HTTP status and body to answer with.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;

/// <summary>服务商异步回调处理器</summary>
public interface ICallbackHandler
{
    Task<CallbackHandleResult> HandleAsync(CallbackPayload payload, CancellationToken cancellationToken = default);

    bool VerifySignature(CallbackPayload payload, string signature);
}
