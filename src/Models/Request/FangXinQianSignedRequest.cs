using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Request;

/// <summary>
/// 方信签签名请求包（业务参数 + token + 随机串 + 签名）
/// </summary>
public class FangXinQianSignedRequest
{
    /// <summary>
    /// 业务请求参数
    /// </summary>
    [JsonPropertyName("body")]
    public object Body { get; set; }

    /// <summary>
    /// 鉴权令牌
    /// </summary>
    [JsonPropertyName("token")]
    public string? Token { get; set; }

    /// <summary>
    /// 随机串
    /// </summary>
    [JsonPropertyName("nonce")]
    public string Nonce { get; set; } = string.Empty;

    /// <summary>
    /// 签名（见 FangXinQianSignatureHelper.ComputeSignature）
    /// </summary>
    [JsonPropertyName("sign")]
    public string Sign { get; set; } = string.Empty;
}
