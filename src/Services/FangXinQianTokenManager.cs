/*
 * Obtains a FangXinQian accessToken by posting the configured app key and secret as JSON, and
 * caches it in memory for TokenCacheSeconds. While the token is valid, GetAccessTokenAsync returns
 * it without locking. Otherwise it takes a one-slot semaphore and rechecks before refreshing, so
 * concurrent callers trigger a single refresh. The token and its expiry are instance state, so
 * caching only helps when the same instance serves repeated calls. Invalidate clears both fields
 * to force the next call to refresh.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Garvedex.AiShop.EContract.FangXinQian.Constants;
using Garvedex.AiShop.EContract.FangXinQian.Models.Request;
using Garvedex.AiShop.EContract.FangXinQian.Models.Response;
using Garvedex.AiShop.EContract.FangXinQian.Settings;
using Garvedex.AiShop.Tech.Interfaces.Http;

namespace Garvedex.AiShop.EContract.FangXinQian.Services
{
    /// <summary>
    /// 放心签鉴权令牌（accessToken）管理。
    /// 通过 <see cref="IFlurlHttpService"/> 以 POST JSON 方式获取 token，并内存缓存至过期前。
    /// </summary>
    public class FangXinQianTokenManager
    {
        private readonly IFlurlHttpService _httpService;
        private readonly FangXinQianOptions _options;
        private readonly ILogger<FangXinQianTokenManager> _logger;

        private string? _accessToken;
        /// <summary>
        /// MinValue makes the first call see an expired token; expiry is always compared against
        /// DateTime.UtcNow.
        /// </summary>
        private DateTime _expiresAt = DateTime.MinValue;
        /// <summary>
        /// Initial and maximum count are both 1, so at most one RefreshAsync runs at a time.
        /// </summary>
        private readonly SemaphoreSlim _lock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="httpService">HTTP 服务抽象</param>
        public FangXinQianTokenManager(IFlurlHttpService httpService, IOptions<FangXinQianOptions> options, ILogger<FangXinQianTokenManager> logger)
        {
            _httpService = httpService;
            _options = options.Value;
            _logger = logger;
        }

        /// <summary>
        /// 获取有效的 accessToken。若缓存未过期则直接返回，否则刷新。
        /// </summary>
        public async Task<string?> GetAccessTokenAsync(CancellationToken ct = default)
        {
            if (!string.IsNullOrWhiteSpace(_accessToken) && DateTime.UtcNow < _expiresAt)
            {
                return _accessToken;
            }

            // Waiting can throw OperationCanceledException before the try block is entered, so
            // Release is only called after the semaphore was actually taken.
            await _lock.WaitAsync(ct);
            try
            {
                // Rechecks after acquiring the lock, so a caller that waited while another caller
                // refreshed returns the new token instead of refreshing again.
                if (!string.IsNullOrWhiteSpace(_accessToken) && DateTime.UtcNow < _expiresAt)
                {
                    return _accessToken;
                }

                return await RefreshAsync(ct);
            }
            finally
            {
                _lock.Release();
            }
        }

        // POST /auth/v1/token
        // Body: { "key": "<appKey>", "secret": "<appSecret>" }
        private async Task<string?> RefreshAsync(CancellationToken ct)
        {
            _logger.LogDebug("Refreshing FXQ access token via {Url}", _options.AuthUrl + FangXinQianEndpointConsts.Auth.GetToken);

            var request = new FangXinQianTokenRequest
            {
                Key = _options.AppKey,
                Secret = _options.AppSecret
            };

            var path = _options.AuthUrl.TrimEnd('/') + FangXinQianEndpointConsts.Auth.GetToken;
            // Converts TimeoutSeconds to milliseconds, e.g. 30 becomes 30000.
            var timeoutMs = _options.TimeoutSeconds * 1000;

            var response = await _httpService.PostJsonAsync<FangXinQianTokenResponse>(path, request, timeoutMs, ct);

            // A null response, any Code other than 10000, or a blank Data string throws
            // InvalidOperationException, and the cached token and expiry are left as they were.
            if (response == null || response.Code != 10000 || string.IsNullOrWhiteSpace(response.Data))
            {
                _logger.LogError("FXQ get token failed: code={Code}, msg={Msg}",
                    response?.Code, response?.Msg);
                throw new InvalidOperationException($"获取放心签Token失败: {response?.Msg ?? "未知错误"}");
            }

            _accessToken = response.Data;
            // The lifetime comes from TokenCacheSeconds, not from the response. For example, a
            // setting of 7000 reuses the token for 7000 seconds after this refresh.
            _expiresAt = DateTime.UtcNow.AddSeconds(_options.TokenCacheSeconds);
            _logger.LogDebug("FXQ token refreshed, expires at {ExpiresAt}", _expiresAt);
            return _accessToken;
        }

        /// <summary>
        /// 手动立即使 token 失效，下次调用将强制刷新。
        /// </summary>
        public void Invalidate()
        {
            // Clearing both fields makes the unlocked fast path fail, so the next
            // GetAccessTokenAsync call takes the lock and refreshes.
            _accessToken = null;
            _expiresAt = DateTime.MinValue;
        }
    }
}
