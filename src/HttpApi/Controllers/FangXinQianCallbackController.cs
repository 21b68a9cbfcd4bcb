/*
 * Receives the provider's asynchronous callbacks on two anonymous POST routes, and both routes run
 * through one shared method. That method reads the raw body and copies every request header into a
 * case-insensitive dictionary. It then picks the signature header, and fills timestamp and nonce
 * from the JSON body when the headers lack them. The injected callback handler checks the
 * assembled payload before processing it, and the handler's result decides the HTTP reply.
 */
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Garvedex.AiShop.EContract.Abstractions.Enums;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Models;
using Garvedex.AiShop.EContract.Abstractions.Contracts.Providers;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Garvedex.AiShop.EContract.FangXinQian.Models.Callback;

namespace Garvedex.AiShop.EContract.FangXinQian.HttpApi.Controllers;

/// <summary>
/// 方信签回调控制器（意愿确认短信按钮回调 + H5 人脸识别回调）
/// 注意：回调接口无需认证授权，由签名验证保障安全性
/// </summary>
[Route("api/fxq/callback")]
[AllowAnonymous]
public class FangXinQianCallbackController : ControllerBase
{
    private readonly ICallbackHandler _callbackHandler;
    private readonly ILogger<FangXinQianCallbackController> _logger;

    public FangXinQianCallbackController(
        ICallbackHandler callbackHandler,
        ILogger<FangXinQianCallbackController> logger)
    {
        _callbackHandler = callbackHandler;
        _logger = logger;
    }

    /// <summary>意愿确认短信按钮回调（用户点击短信确认/取消）</summary>
    [HttpPost("willing/sms")]
    public async Task<IActionResult> WillingSmsCallback()
    {
        // Both routes report CallbackType.IntentResult and differ only in the type argument.
        return await HandleCallback<AuthWillingSmsSendCallbackReq>(CallbackType.IntentResult);
    }

    /// <summary>H5 人脸识别回调（用户完成人脸识别或认证失败）</summary>
    [HttpPost("willing/faceh5")]
    public async Task<IActionResult> WillingFaceH5Callback()
    {
        return await HandleCallback<AuthWillingFaceH5CallbackReq>(CallbackType.IntentResult);
    }

    private async Task<IActionResult> HandleCallback<T>(CallbackType callbackType)
    {
        // 读取原始 Body
        string rawBody;
        // The body is kept as the unparsed text that arrived and is handed to the handler as
        // RawBody, instead of being bound to a model.
        using (var reader = new StreamReader(Request.Body))
        {
            rawBody = await reader.ReadToEndAsync();
        }

        // 收集请求头
        var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var header in Request.Headers)
        {
            // A header with several values becomes one comma-joined string, and the
            // case-insensitive comparer puts "Sign" and "sign" on the same key.
            headers[header.Key] = header.Value.ToString();
        }

        // 获取签名
        var signature = headers.GetValueOrDefault("sign")
            ?? headers.GetValueOrDefault("x-sign")
            ?? string.Empty;

        // 尝试从 body 中补全 timestamp 和 nonce（某些厂商可能放在 body 里）
        if (!headers.ContainsKey("timestamp") || !headers.ContainsKey("nonce"))
        {
            try
            {
                using var doc = JsonDocument.Parse(rawBody);
                var root = doc.RootElement;
                if (!headers.ContainsKey("timestamp") && root.TryGetProperty("timestamp", out var ts))
                {
                    headers["timestamp"] = ts.GetString() ?? "";
                }
                if (!headers.ContainsKey("nonce") && root.TryGetProperty("nonce", out var nonce))
                {
                    headers["nonce"] = nonce.GetString() ?? "";
                }
            }
            catch
            {
                // body 非 JSON 格式时忽略
            }
        }

        // 构建回调载荷
        var payload = new CallbackPayload
        {
            Provider = ProviderCode.FangXinQian,
            CallbackType = callbackType,
            RawBody = rawBody,
            Headers = headers,
            Signature = signature,
            RequestId = headers.GetValueOrDefault("x-request-id", Guid.NewGuid().ToString("N")),
        };

        // RequestId comes from the x-request-id header or, failing that, a fresh GUID in
        // 32-hex-digit "N" form, so every log line for one callback shares one ID.
        _logger.LogInformation(
            "FXQ callback received: path={Path}, type={Type}, requestId={RequestId}",
            Request.Path, callbackType, payload.RequestId);

        // 验签
        var verified = _callbackHandler.VerifySignature(payload, signature);
        if (!verified)
        {
            _logger.LogWarning(
                "FXQ callback SIGNATURE FAILED: path={Path}, type={Type}, requestId={RequestId}",
                Request.Path, callbackType, payload.RequestId);
            // 签名失败仍返回 success，避免厂商重试风暴
            return Content(FangXinQianResponseConsts.CallbackSuccess, "text/plain");
        }
        _logger.LogInformation("FXQ callback signature verified: requestId={RequestId}", payload.RequestId);

        // 处理回调
        var result = await _callbackHandler.HandleAsync(payload);

        // 返回响应
        if (result.Success)
        {
            // On success the handler's response text goes back as text/plain with status 200.
            return Content(result.ResponseContent, "text/plain");
        }

        // On failure the handler chooses the status code, and its response text becomes the body.
        return StatusCode(result.HttpStatusCode, result.ResponseContent);
    }
}
