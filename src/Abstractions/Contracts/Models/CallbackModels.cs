/*
 * Carries a provider's asynchronous callback into an ICallbackHandler and its answer back out.
 * CallbackPayload keeps the raw body, headers and signature for verification, and
 * CallbackHandleResult gives the HTTP status and body to return to the provider.
 */
using Garvedex.AiShop.EContract.Abstractions.Enums;

namespace Garvedex.AiShop.EContract.Abstractions.Contracts.Models;

/// <summary>服务商回调载荷</summary>
public class CallbackPayload
{
    public ProviderCode Provider { get; set; }
    public CallbackType CallbackType { get; set; }
    /// <summary>原始请求体</summary>
    public string RawBody { get; set; }
    /// <summary>
    /// Headers has no initializer, so it is null unless the caller fills it.
    /// </summary>
    public Dictionary<string, string> Headers { get; set; }
    public string Signature { get; set; }
    /// <summary>请求编号（去重用）</summary>
    public string RequestId { get; set; }
}

/// <summary>回调处理结果</summary>
public class CallbackHandleResult
{
    public bool Success { get; set; }
    public int HttpStatusCode { get; set; }
    public string Message { get; set; }
    /// <summary>应答服务商的内容</summary>
    public string ResponseContent { get; set; }
}
