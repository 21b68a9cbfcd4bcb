using System.Text.Json.Serialization;

namespace Garvedex.AiShop.EContract.FangXinQian.Models.Response;

/// <summary>
/// 出证-存证函申办响应
/// </summary>
public class ContractEvidenceLetterRes
{
    /// <summary>
    /// 证书URL
    /// </summary>
    [JsonPropertyName("certUrl")]
    public string CertUrl { get; set; } = string.Empty;
}
