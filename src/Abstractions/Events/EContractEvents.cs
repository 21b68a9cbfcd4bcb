/*
 * Event payloads for when a real-name check completes, a contract is signed, or a sign flow is
 * exempted or revoked. Each carries TenantId, UserId, the order or flow number and a timestamp,
 * and only the signing event names the provider.
 */
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.Abstractions.Events;

/// <summary>实名认证完成事件</summary>
public class AuthRealNameCompletedEvent
{
    public Guid? TenantId { get; set; }
    public Guid UserId { get; set; }
    public string OutTradeNo { get; set; }
    /// <summary>
    /// Completion does not imply success: Status can be any AuthStatus, Failed included.
    /// </summary>
    public AuthStatus Status { get; set; }
    public DateTime CompleteTime { get; set; }
}

/// <summary>合同签署完成事件</summary>
public class ContractSignedEvent
{
    public Guid? TenantId { get; set; }
    public Guid UserId { get; set; }
    public string FlowNo { get; set; }
    public DateTime SignTime { get; set; }
    public ProviderCode Provider { get; set; }
}

/// <summary>签署流程豁免/撤销事件</summary>
public class SignFlowExemptedEvent
{
    public Guid? TenantId { get; set; }
    public Guid UserId { get; set; }
    public string FlowNo { get; set; }
    /// <summary>
    /// Reason is a free-text string that nothing here initializes, so it may be null.
    /// </summary>
    public string Reason { get; set; }
    public DateTime ExemptedTime { get; set; }
}
