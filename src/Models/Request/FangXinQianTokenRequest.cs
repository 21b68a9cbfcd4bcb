using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request;

/// <summary>
/// 获取鉴权令牌 请求
/// </summary>
public class FangXinQianTokenRequest
{
    /// <summary>
    /// 应用 Key
    /// </summary>
    [JsonPropertyName("key")]
    public string Key { get; set; } = string.Empty;

    /// <summary>
    /// 应用密钥
    /// </summary>
    [JsonPropertyName("secret")]
    public string Secret { get; set; } = string.Empty;
}
