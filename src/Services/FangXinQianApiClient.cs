/*
 * Sends signed POST requests to the FangXinQian auth and contract endpoints and unwraps their
 * responses. Each public method joins a configured base URL with a path and hands off to a shared
 * pipeline. That pipeline fetches an access token from the token manager, creates a fresh nonce
 * and signs the request body with both. It then posts an envelope carrying the body, token, nonce
 * and signature. JSON calls are unwrapped from the API response envelope, and a bad result becomes
 * a FangXinQianApiException; downloads return raw bytes.
 */
using Garvedex.AiShop.EContract.FangXinQian.Models.Request;
using Garvedex.AiShop.EContract.FangXinQian.Models.Response;
using Garvedex.AiShop.EContract.FangXinQian.Exceptions;
using Garvedex.AiShop.EContract.FangXinQian.Settings;
using Garvedex.AiShop.Tech.Interfaces.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Garvedex.AiShop.EContract.FangXinQian.Services;

public class FangXinQianApiClient
{
    private readonly IFlurlHttpService _httpService;
    private readonly FangXinQianSignatureHelper _signatureHelper;
    private readonly FangXinQianTokenManager _tokenManager;
    private readonly FangXinQianOptions _options;
    private readonly ILogger<FangXinQianApiClient> _logger;

    public FangXinQianApiClient(
        IFlurlHttpService httpService,
        FangXinQianSignatureHelper signatureHelper,
        FangXinQianTokenManager tokenManager,
        IOptions<FangXinQianOptions> options,
        ILogger<FangXinQianApiClient> logger)
    {
        _httpService = httpService;
        _signatureHelper = signatureHelper;
        _tokenManager = tokenManager;
        _options = options.Value;
        _logger = logger;
    }

    public Task<T> AuthPostAsync<T>(string path, object request, CancellationToken ct = default)
    {
        var url = _options.AuthUrl.TrimEnd('/') + path;
        return ExecuteAsync<T>(url, request, ct);
    }

    public Task<T> ContractPostAsync<T>(string path, object request, CancellationToken ct = default)
    {
        var url = _options.ContractUrl.TrimEnd('/') + path;
        return ExecuteAsync<T>(url, request, ct);
    }

    public Task<byte[]> ContractDownloadAsync(string path, object request, CancellationToken ct = default)
    {
        var url = _options.ContractUrl.TrimEnd('/') + path;
        return ExecuteBytesAsync(url, request, ct);
    }

    private async Task<T> ExecuteAsync<T>(string url, object request, CancellationToken ct)
    {
        // The token is fetched before signing because it is part of the signed source string, and
        // every call gets a new nonce.
        var token = await _tokenManager.GetAccessTokenAsync(ct);
        var nonce = _signatureHelper.GenerateNonce();
        var sign = _signatureHelper.ComputeSignature(request, token, nonce);

        var signedRequest = new FangXinQianSignedRequest
        {
            Body = request,
            Token = token,
            Nonce = nonce,
            Sign = sign
        };

        // Options hold seconds while the HTTP service takes milliseconds, so the default 30
        // becomes 30000.
        var timeoutMs = _options.TimeoutSeconds * 1000;

        _logger.LogDebug("FXQ API call: POST {Url} nonce={Nonce}", url, nonce);

        var response = await _httpService.PostJsonAsync<FangXinQianApiResponse<T>>(url, signedRequest, timeoutMs, ct);

        // A null result means the response body could not be read into the envelope type.
        if (response == null)
        {
            throw new FangXinQianApiException("DESERIALIZE_FAILED", "无法解析放心签接口响应");
        }

        // Only 10000 counts as success. The error text prefers Msg, then Message, then a generic
        // fallback, and the exception carries the request id.
        if (response.Code != 10000)
        {
            throw new FangXinQianApiException(
                response.Code.ToString(),
                response.Msg ?? response.Message ?? "未知错误",
                response.RequestId);
        }

        return response.Data;
    }

    private async Task<byte[]> ExecuteBytesAsync(string url, object request, CancellationToken ct)
    {
        var token = await _tokenManager.GetAccessTokenAsync(ct);
        var nonce = _signatureHelper.GenerateNonce();
        var sign = _signatureHelper.ComputeSignature(request, token, nonce);

        var signedRequest = new FangXinQianSignedRequest
        {
            Body = request,
            Token = token,
            Nonce = nonce,
            Sign = sign
        };

        var timeoutMs = _options.TimeoutSeconds * 1000;

        _logger.LogDebug("FXQ download: POST {Url} nonce={Nonce}", url, nonce);

        // Unlike the JSON path, the returned bytes get no envelope or code check.
        return await _httpService.PostJsonBytesAsync(url, signedRequest, timeoutMs, ct);
    }
}
