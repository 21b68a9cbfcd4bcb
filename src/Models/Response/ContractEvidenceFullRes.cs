using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// 出证-公证申办响应
/// </summary>
public class ContractEvidenceFullRes
{
    /// <summary>
    /// 证书记录ID
    /// </summary>
    [JsonPropertyName("certId")]
    public string CertId { get; set; } = string.Empty;

    /// <summary>
    /// 文档hash
    /// </summary>
    [JsonPropertyName("certHash")]
    public string? CertHash { get; set; }

    /// <summary>
    /// 第三方交易号
    /// </summary>
    [JsonPropertyName("certTransactionId")]
    public string? CertTransactionId { get; set; }

    /// <summary>
    /// 公证处理阶段
    /// </summary>
    [JsonPropertyName("certPhase")]
    public string? CertPhase { get; set; }

    /// <summary>
    /// 最新公证处理时间
    /// </summary>
    [JsonPropertyName("certTime")]
    public string? CertTime { get; set; }
}
