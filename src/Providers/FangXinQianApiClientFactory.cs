/*
 * Builds FangXinQianApiClient instances from dependencies the factory receives once through its
 * constructor. Each Create call returns a new client, but every client shares the same HTTP
 * service, signature helper, token manager, options and logger held here. Any state those objects
 * keep is therefore common to all clients this factory creates.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Garvedex.AiShop.EContract.FangXinQian.Services;
using Garvedex.AiShop.EContract.FangXinQian.Settings;
using Garvedex.AiShop.Tech.Interfaces.Http;
using Volo.Abp.DependencyInjection;

namespace Garvedex.AiShop.EContract.FangXinQian.Providers;

/// <summary>
/// 方信签 API 客户端工厂实现
/// </summary>
public class FangXinQianApiClientFactory : IFangXinQianApiClientFactory
{
    private readonly IFlurlHttpService _httpService;
    private readonly FangXinQianSignatureHelper _signatureHelper;
    private readonly FangXinQianTokenManager _tokenManager;
    private readonly IOptions<FangXinQianOptions> _options;
    /// <summary>
    /// Typed to FangXinQianApiClient rather than to the factory because it is passed straight into
    /// each client, where it sets that client's log category.
    /// </summary>
    private readonly ILogger<FangXinQianApiClient> _logger;

    /// <summary>
    /// 构造函数
    /// </summary>
    public FangXinQianApiClientFactory(
        IFlurlHttpService httpService,
        FangXinQianSignatureHelper signatureHelper,
        FangXinQianTokenManager tokenManager,
        IOptions<FangXinQianOptions> options,
        ILogger<FangXinQianApiClient> logger)
    {
        _httpService = httpService;
        _signatureHelper = signatureHelper;
        _tokenManager = tokenManager;
        _options = options;
        _logger = logger;
    }

    /// <summary>
    /// 创建方信签 API 客户端
    /// </summary>
    /// <returns>API 客户端实例</returns>
    public FangXinQianApiClient Create()
    {
        return new FangXinQianApiClient(_httpService, _signatureHelper, _tokenManager, _options, _logger);
    }
}
