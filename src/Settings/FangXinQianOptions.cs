/*
 * Settings bound from configuration for the FangXinQian endpoints, app credentials, request
 * timeout and token caching; the defaults apply when keys are absent.
 */
namespace Garvedex.AiShop.EContract.FangXinQian.Settings;

public class FangXinQianOptions
{
    public string AuthUrl { get; set; } = "https://open2.fangxinqian.cn/auth";
    public string ContractUrl { get; set; } = "https://open2.fangxinqian.cn/contract";
    public string RequestUrl { get; set; } = "https://open2.fangxinqian.cn";

    public string AppKey { get; set; } = string.Empty;
    public string AppSecret { get; set; } = string.Empty;
    /// <summary>
    /// Given in seconds; the API client multiplies it by 1000.
    /// </summary>
    public int TimeoutSeconds { get; set; } = 30;
    public int TokenCacheSeconds { get; set; } = 7000;
    public bool IsProduction { get; set; } = false;
}
