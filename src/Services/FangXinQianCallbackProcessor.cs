/*
 * Turns FangXinQian callback payloads into local domain events and builds the HTTP reply sent back
 * to the vendor. ProcessCallbackAsync first checks a process-wide static dictionary of request
 * ids. It then maps the callback type to an auth, signed or exempted event. Finally it records the
 * id, so a repeat delivery is acknowledged without publishing again. Any exception yields a 500
 * result and leaves the id unrecorded, so a later retry is processed in full.
 */
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.Abstractions.Events;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using Volo.Abp.EventBus.Local;

namespace Garvedex.AiShop.EContract.FangXinQian.Services;

public class FangXinQianCallbackProcessor
{
    // 简易内存去重
    private static readonly ConcurrentDictionary<string, DateTime> ProcessedIds = new();

    private readonly FangXinQianSignatureHelper _signatureHelper;
    private readonly ILocalEventBus _localEventBus;
    private readonly ILogger<FangXinQianCallbackProcessor> _logger;

    public FangXinQianCallbackProcessor(
        FangXinQianSignatureHelper signatureHelper,
        ILocalEventBus localEventBus,
        ILogger<FangXinQianCallbackProcessor> logger)
    {
        _signatureHelper = signatureHelper;
        _localEventBus = localEventBus;
        _logger = logger;
    }

    public async Task<CallbackHandleResult> ProcessCallbackAsync(CallbackPayload payload)
    {
        try
        {
            _logger.LogInformation("Processing FXQ callback: type={Type}, requestId={RequestId}",
                payload.CallbackType, payload.RequestId);

            // 去重检查
            if (IsDuplicate(payload.RequestId))
            {
                // A duplicate gets the same success result as a first delivery but publishes
                // nothing.
                _logger.LogWarning("FXQ callback duplicate ignored: requestId={RequestId}", payload.RequestId);
                return SuccessResult();
            }

            _logger.LogInformation("FXQ callback routed to event: type={Type}", payload.CallbackType);

            // Callback types other than these three publish no event, yet they are still marked
            // processed and answered with success.
            switch (payload.CallbackType)
            {
                case CallbackType.Auth:
                    // The payload's RequestId is the only correlation value passed on, and tenant
                    // and user are left empty. onUnitOfWorkComplete defers delivery until the
                    // current unit of work completes.
                    await _localEventBus.PublishAsync(new AuthRealNameCompletedEvent
                    {
                        TenantId = null,
                        UserId = Guid.Empty,
                        OutTradeNo = payload.RequestId,
                        Status = AuthStatus.Verified,
                        CompleteTime = DateTime.UtcNow
                    }, onUnitOfWorkComplete: true);
                    break;

                case CallbackType.SignFlow:
                    await _localEventBus.PublishAsync(new ContractSignedEvent
                    {
                        TenantId = null,
                        UserId = Guid.Empty,
                        FlowNo = payload.RequestId,
                        SignTime = DateTime.UtcNow,
                        Provider = payload.Provider
                    }, onUnitOfWorkComplete: true);
                    break;

                case CallbackType.SignFlowExempted:
                    await _localEventBus.PublishAsync(new SignFlowExemptedEvent
                    {
                        TenantId = null,
                        UserId = Guid.Empty,
                        FlowNo = payload.RequestId,
                        Reason = "厂商回调撤销",
                        ExemptedTime = DateTime.UtcNow
                    }, onUnitOfWorkComplete: true);
                    break;
            }

            // 标记已处理
            MarkProcessed(payload.RequestId);

            return SuccessResult();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "FXQ callback processing failed");
            // The response body is still the success constant; only the status code and the
            // Success flag signal the failure.
            return new CallbackHandleResult
            {
                Success = false,
                HttpStatusCode = 500,
                Message = ex.Message,
                ResponseContent = FangXinQianResponseConsts.CallbackSuccess
            };
        }
    }

    /// <summary>
    /// Blank ids are never treated as duplicates. TryGetValue leaves default(DateTime) on a miss,
    /// so comparing with default tells whether the id was found.
    /// </summary>
    private static bool IsDuplicate(string requestId)
    {
        if (string.IsNullOrWhiteSpace(requestId)) return false;
        ProcessedIds.TryGetValue(requestId, out var processedAt);
        return processedAt != default;
    }

    /// <summary>
    /// Blank ids are not recorded. Pruning runs only once more than 10000 ids are held, and then it
    /// drops ids stamped over an hour ago, so recent ids survive even past that count.
    /// ConcurrentDictionary allows entries to be removed while it is being enumerated.
    /// </summary>
    private static void MarkProcessed(string requestId)
    {
        if (string.IsNullOrWhiteSpace(requestId)) return;
        ProcessedIds[requestId] = DateTime.UtcNow;
        // 清理过期记录（超过1小时）
        if (ProcessedIds.Count > 10000)
        {
            var cutoff = DateTime.UtcNow.AddHours(-1);
            foreach (var kvp in ProcessedIds)
            {
                if (kvp.Value < cutoff) ProcessedIds.TryRemove(kvp.Key, out _);
            }
        }
    }

    /// <summary>
    /// A new object is built on every call, so each caller receives its own result instance.
    /// </summary>
    private static CallbackHandleResult SuccessResult() => new()
    {
        Success = true,
        HttpStatusCode = 200,
        Message = "OK",
        ResponseContent = FangXinQianResponseConsts.CallbackSuccess
    };
}
