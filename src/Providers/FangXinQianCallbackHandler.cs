/*
 * Adapts the ICallbackHandler contract to FangXinQian by handing payload processing to
 * FangXinQianCallbackProcessor and signature checks to FangXinQianSignatureHelper.
 */
using Microsoft.Extensions.Logging;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.FangXinQian.Services;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers
{
    /// <summary>
    /// 放心签回调处理器 — 委托给 <see cref="FangXinQianCallbackProcessor"/>。
    /// </summary>
    public class FangXinQianCallbackHandler : ICallbackHandler
    {
        private readonly FangXinQianCallbackProcessor _processor;
        private readonly FangXinQianSignatureHelper _signatureHelper;

        public FangXinQianCallbackHandler(
            FangXinQianCallbackProcessor processor,
            FangXinQianSignatureHelper signatureHelper)
        {
            _processor = processor;
            _signatureHelper = signatureHelper;
        }

        /// <summary>
        /// Returns the processor's task directly without awaiting it here.
        /// </summary>
        public Task<CallbackHandleResult> HandleAsync(CallbackPayload payload,
            CancellationToken cancellationToken = default)
        {
            // The cancellation token is not used.
            return _processor.ProcessCallbackAsync(payload);
        }

        public bool VerifySignature(CallbackPayload payload, string signature)
        {
            // A null Headers collection, or a missing timestamp or nonce header, becomes an empty
            // string. Verification then still runs over the raw body with those empty values
            // instead of throwing.
            var timestamp = payload.Headers?.GetValueOrDefault("timestamp", "") ?? "";
            var nonce = payload.Headers?.GetValueOrDefault("nonce", "") ?? "";
            return _signatureHelper.VerifyCallbackSign(payload.RawBody, timestamp, nonce, signature);
        }
    }
}
