/*
 * Exception that keeps the provider's error code, message and request ID as separate properties,
 * while the base Message joins the first two as "[code] message".
 */
namespace Garvedex.AiShop.EContract.FangXinQian.Exceptions;

/// <summary>
/// 方信签结构化业务异常
/// 承载 code + message + requestId，便于精确错误提示和问题追踪
/// </summary>
public class FangXinQianApiException : Exception
{
    /// <summary>厂商错误码</summary>
    public string ErrorCode { get; }

    /// <summary>厂商错误描述</summary>
    public string ErrorMessage { get; }

    /// <summary>厂商请求ID（用于日志追踪）</summary>
    public string RequestId { get; }

    public FangXinQianApiException(string errorCode, string errorMessage, string? requestId = null)
        : base($"[{errorCode}] {errorMessage}")
    {
        ErrorCode = errorCode;
        ErrorMessage = errorMessage;
        // Null becomes empty, so RequestId is never null.
        RequestId = requestId ?? string.Empty;
    }
}
